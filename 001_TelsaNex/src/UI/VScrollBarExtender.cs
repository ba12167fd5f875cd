/*
 * Draws a Windows Forms vertical scroll bar itself and turns mouse input into WM_VSCROLL messages
 * sent to the parent window. A private layout object holds range, position, page and part
 * rectangles; scroll info messages and resizes update it, and painting and hit testing read it.
 * Painting goes through the renderer into an off-screen surface, which is then copied to the
 * window. The fields _hitCode, _mouseButtons and _dragPos carry mouse state between the move,
 * press, release and timer handlers. The renderer must be set before InitializeControl or any
 * paint, because both use it without a null check.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;
using TelsaNex.Drawing;

namespace TelsaNex.UI {
	/// <summary>
	/// Extender that paints and drives a vertical scroll bar.
	/// </summary>
	internal sealed class VScrollBarExtender : WinFormsExtenderControl {
		// **************************** Private constants ****************	
		private const int SCROLLBAR_TIMER_ID = 0x1967;
		/// <summary>
		/// Milliseconds from pressing an arrow or track until the first repeated scroll step.
		/// </summary>
		private const int SCROLLBAR_MOUSE_DELAY = 280;
		/// <summary>
		/// Milliseconds between repeated scroll steps once the first delay has passed.
		/// </summary>
		private const int SCROLLBAR_MOUSE_REPEAT = 90;
		private const int MAXIMUM_HITCODES = 6;

		// ***************************** Private variables ********************
		private VScrollBar _control;
		private IVScrollBarRenderer _renderer;
		private VScrollBarLayout _VScrollLayout;
		private ScrollBarHitCode _hitCode;
		private MouseButtons _mouseButtons;
		private MouseState _mouseState;
		private PointX _dragPos;
		private bool _dragging;
		/// <summary>
		/// Last thumb position sent while dragging; it starts at -1 so the first drag step to a
		/// position of 0 or more is sent.
		/// </summary>
		private int _thumbPos;
		private bool _focused;
		private bool _mouseTrack;

		// ************************ Constructor/destructor *********************
		/// <summary>
		/// Constructor for VScrollBar extender class
		/// </summary>
		public VScrollBarExtender(VScrollBar control) : base(control) {
			_control = control;
			_thumbPos = -1;
			_VScrollLayout = new VScrollBarLayout();
		}

		// ************************************** Overriden Methods *****************
		/// <summary>
		/// Overriden - Message loop for this control
		/// </summary>
		/// <param name="m"></param>
		protected override void WndProc(ref Message m) {
			// In the designer, focus and left mouse messages go to the base procedure, so the
			// designer handles clicks and the bar does not scroll.
			if (DesignMode) {
				switch (m.Msg) {
					case NativeConstants.WM_KILLFOCUS:
					case NativeConstants.WM_SETFOCUS:
					case NativeConstants.WM_LBUTTONDOWN:
					case NativeConstants.WM_LBUTTONUP:
					case NativeConstants.WM_MOUSEMOVE:
					case NativeConstants.WM_LBUTTONDBLCLK:
						base.WndProc(ref m);
						return;
				}
			}
			switch (m.Msg) {
				case NativeConstants.WM_PAINT:
					WmPaint(ref m);
					break;

				case NativeConstants.WM_PRINTCLIENT:
					WmPrintClient(ref m);
					break;

				case NativeConstants.SBM_SETSCROLLINFO:
					SbmSetScrollInfo(ref m);
					break;

				case NativeConstants.SBM_GETSCROLLINFO:
					SbmGetScrollInfo(ref m);
					break;

				case NativeConstants.WM_ERASEBKGND:
					WmEraseBkgrd(ref m);
					break;

				case NativeConstants.WM_TIMER:
					WmTimer(ref m);
					break;

				case NativeConstants.WM_SIZE:
					WmSize(ref m);
					break;

				case NativeConstants.WM_SETFOCUS:
					WmSetFocus(ref m);
					break;

				case NativeConstants.WM_KILLFOCUS:
					WmKillFocus(ref m);
					break;

				case NativeConstants.WM_MOUSEMOVE:
					WmMouseMove(ref m);
					break;

				case NativeConstants.WM_MOUSELEAVE:
					WmMouseLeave(ref m);
					break;

				case NativeConstants.WM_LBUTTONUP:
					WmLButtonUp(ref m);
					break;

				case NativeConstants.WM_LBUTTONDOWN:
					WmLButtonDown(ref m);
					break;

				// A double click is handled as another press, so fast clicks on an arrow keep
				// scrolling.
				case NativeConstants.WM_LBUTTONDBLCLK:
					WmLButtonDown(ref m);
					break;

				default:
					base.WndProc(ref m);
					break;
			}
		}

		// ***************************** Handles WM_PAINT *************************
		/// <summary>
		/// Handles paint message for scroll bar
		/// </summary>
		/// <param name="m"></param>
		private void WmPaint(ref Message m) {
			// A device context passed in wParam gets the whole client area painted into it;
			// otherwise the normal BeginPaint/EndPaint pair is used.
			if (m.WParam != IntPtr.Zero) {
				WmPaint(m.WParam);
			} else {
				if (CustomPaint) {
					DefWndProc(ref m);
				}
				NativeMethods.PAINTSTRUCT ps;
				IntPtr hDC = NativeMethods.BeginPaint(m.HWnd, out ps);
				RectangleX relative = NativeHelper.ToRectangle(ps.rcPaint);

				// Painting is skipped when the update rectangle is invalid, but EndPaint always
				// runs so the BeginPaint call is paired.
				if (relative.IsValid) {
					RectangleX client = NativeHelper.GetClientRect(m.HWnd);
					GDISurface surface = _renderer.GetSurface(client.Size);
					// Clipping keeps drawing inside the invalid rectangle, and only that rectangle
					// is copied to the window.
					surface.SelectClip(relative);
					OnPaint(surface, client, relative);
					surface.BitBlt(hDC, relative);
				}
				NativeMethods.EndPaint(m.HWnd, ref ps);

				// Overlays are invalidated after the bar is painted so they are drawn over it.
				if (DesignOverlay != null) {
					DesignOverlay.InvalidateOverlays(relative);
				}
			}
			m.Result = IntPtr.Zero;
		}

		private void WmPrintClient(ref Message m) {
			IntPtr hDC = m.WParam;
			if (hDC != IntPtr.Zero) {
				WmPaint(hDC);
			}
			m.Result = IntPtr.Zero;
		}

		private void WmPaint(IntPtr hDC) {
			RectangleX client = NativeHelper.GetClientRect(Handle);
			GDISurface surface = _renderer.GetSurface(client.Size);
			OnPaint(surface, client, client);
			surface.BitBlt(hDC, client);
		}
		/// <summary>
		/// Disable the erase background message
		/// </summary>
		/// <param name="m"></param>
		private void WmEraseBkgrd(ref Message m) {
			// A non-zero result reports the background as erased, so Windows does not clear it
			// before the paint covers the whole client area.
			m.Result = new IntPtr(1);
		}

		/// <summary>
		/// Sets the scroll bar information
		/// </summary>
		/// <param name="m"></param>
		private void SbmSetScrollInfo(ref Message m) {
			// Only fields flagged in fMask replace the layout's current values; for example,
			// SIF_POS with nPos 40 keeps min, max and page and sets only the position to 40. The
			// message is not passed on, so the layout alone holds the state that is painted.
			SCROLLINFO si = (SCROLLINFO) Marshal.PtrToStructure(m.LParam, typeof(SCROLLINFO));

            int minimum = _VScrollLayout.Minimum;
            int maximum = _VScrollLayout.Maximum;
            int position = _VScrollLayout.Position;
            int page = _VScrollLayout.Page;

            if ((si.fMask & NativeConstants.SIF_POS) != 0) {
				position = si.nPos;
			}
			if ((si.fMask & NativeConstants.SIF_PAGE) != 0) {
				page = si.nPage;
			}
			if ((si.fMask & NativeConstants.SIF_RANGE) != 0) {
				minimum = si.nMin;
				maximum = si.nMax;
			}
			_VScrollLayout.SetScrollInfo(minimum, maximum, position, page);
			// The thumb is not redrawn as Normal while it is the hot or pressed part, so that
			// state stays visible.
			if (_hitCode != ScrollBarHitCode.Thumb) {
				RedrawScrollBar(ScrollBarHitCode.Thumb, ScrollBarStates.Normal);
			} 
			// Returns the position as the layout holds it after the update.
			m.Result = new IntPtr(_VScrollLayout.Position);
		}

		/// <summary>
		/// Retrieves the scroll bar info
		/// </summary>
		/// <param name="m"></param>
		private void SbmGetScrollInfo(ref Message m) {
			// Only nTrackPos is filled, with the layout's thumb position; the other fields are
			// written back as the caller passed them.
			SCROLLINFO si = (SCROLLINFO) Marshal.PtrToStructure(m.LParam, typeof(SCROLLINFO));
			if ((si.fMask & NativeConstants.SIF_TRACKPOS) != 0) {
				si.nTrackPos = _VScrollLayout.ThumbPosition;
			}
			Marshal.StructureToPtr(si, m.LParam, false);
			m.Result = new IntPtr(1);
		}

		/// <summary>
		/// Handles the scroll repeat timer
		/// </summary>
		/// <param name="m"></param>
		private void WmTimer(ref Message m) {
			// A press starts this timer with the 280 ms delay; each tick re-arms it at 90 ms and
			// scrolls one step for the part under the mouse. When the left button is no longer
			// recorded as down, the timer is killed instead.
			int nTimerID = NativeHelper.TOINT32(m.WParam);
			if (nTimerID == SCROLLBAR_TIMER_ID) {
				if ((_mouseButtons & MouseButtons.Left) == 0) {
					NativeMethods.KillTimer(m.HWnd, new UIntPtr(SCROLLBAR_TIMER_ID));
				} else {
					NativeMethods.SetTimer(m.HWnd, new UIntPtr(SCROLLBAR_TIMER_ID), SCROLLBAR_MOUSE_REPEAT, IntPtr.Zero);
					ExecScrollCommand(_hitCode, false);
				}
			} else {
				base.WndProc(ref m);
			}
		}

		/// <summary>
		/// Plays around with the layout manager when the control resizes
		/// </summary>
		/// <param name="m"></param>
		private void WmSize(ref Message m) {
			// The base procedure runs first so the native control resizes. The low and high words
			// of lParam give the new width and height, and the layout is rebuilt over a rectangle
			// at the origin of that size.
			base.WndProc(ref m);
			System.Drawing.Size size = (System.Drawing.Size) NativeHelper.MAKEPOINTS(m.LParam);
			_VScrollLayout.PerformLayout(new RectangleX(size));
		}

		/// <summary>
		/// Handles focused gained for the scroll bar
		/// </summary>
		/// <param name="m"></param>
		private void WmSetFocus(ref Message m) {
			base.WndProc(ref m);
			_focused = true;
		}

		/// <summary>
		/// Handles focused lost for the scroll bar
		/// </summary>
		/// <param name="m"></param>
		private void WmKillFocus(ref Message m) {
			base.WndProc(ref m);
			_focused = false; 
		}

		/// <summary>
		/// Handle the mouse move behaviour for scroll bar
		/// </summary>
		/// <param name="m"></param>
		private void WmMouseMove(ref Message m) {
			PointX mouse = NativeHelper.MAKEPOINTS(m.LParam);
			ScrollBarHitCode hitCode = _VScrollLayout.HitTest(mouse);
			// On the first move after entering, the part becomes hot; if the left button was
			// already down when the mouse entered, the move is treated as a press.
			if (_mouseState == MouseState.None) {
				// Mouse just enter the veiwport area
				_mouseState = MouseState.Hot;
				if ((NativeHelper.TOINT32(m.WParam) & NativeConstants.MK_LBUTTON) != 0) {
					_mouseState |= MouseState.Pressed;
					_mouseButtons = MouseButtons.Left;
				}
			}

			// Check for mouse default events
			if (!_mouseTrack) {
				TrackMouseEvent(NativeConstants.TME_LEAVE);
				_mouseTrack = true;
			}

			// Ordinary mouse move event
			if (_mouseButtons == MouseButtons.None) {
				// User is actually moving the mouse
				if (hitCode != _hitCode) {
					if (_hitCode != ScrollBarHitCode.NoWhere) {
						RedrawScrollBar(_hitCode, ScrollBarStates.Normal);
					}

					// Redraw the hitTest
					_hitCode = hitCode;
					RedrawScrollBar(_hitCode, ScrollBarStates.Hot);
				}
			} else {
				// Dragging the thumb
				if (_dragging && _mouseButtons == MouseButtons.Left) {
                    _VScrollLayout.ScrollThumb(mouse - (Size)_dragPos);
					RedrawScrollBar(ScrollBarHitCode.Thumb, ScrollBarStates.Pressed);
					int position = _VScrollLayout.ThumbPosition;
					if (position != _thumbPos) {
						_thumbPos = position;
						ExecScrollCommand(ScrollBarHitCode.Thumb, false);
					}
				} else if (hitCode == ScrollBarHitCode.NoWhere && _mouseButtons == MouseButtons.Left) {
					NativeMethods.KillTimer(m.HWnd, new UIntPtr(SCROLLBAR_TIMER_ID));
				}
			}
		}

		/// <summary>
		/// Handles the left button down event
		/// </summary>
		/// <param name="m"></param>
		private void WmLButtonDown(ref Message m) {
			// Capturing the mouse keeps moves and the release coming here even outside the bar.
			// The part acted on is _hitCode from the last mouse move, not a hit test of this press
			// point.
			PointX mouse = NativeHelper.MAKEPOINTS(m.LParam);
			_mouseState |= MouseState.Pressed;
			_mouseButtons = MouseButtons.Left;

			NativeMethods.SetCapture(m.HWnd);

			// Verify that the thumb is pressed
			if (_hitCode != ScrollBarHitCode.Thumb) {
				RedrawScrollBar(_hitCode, ScrollBarStates.Pressed);
				ExecScrollCommand(_hitCode, false);
				NativeMethods.SetTimer(m.HWnd, new UIntPtr(SCROLLBAR_TIMER_ID), SCROLLBAR_MOUSE_DELAY, IntPtr.Zero);
			} else {
                _dragPos = mouse - (Size)_VScrollLayout.Thumb.Location;
				_dragging = true;
				ExecScrollCommand(_hitCode, false);
			}
		}

		/// <summary>
		/// Handles the left button up event
		/// </summary>
		/// <param name="m"></param>
		private void WmLButtonUp(ref Message m) {
			// Clearing _mouseButtons lets the next timer tick kill the timer.
			_mouseState &= ~MouseState.Pressed;
			_mouseButtons = MouseButtons.None;
			NativeMethods.ReleaseCapture();
			// The drag is ended before the thumb command, so the final message is
			// SB_THUMBPOSITION rather than SB_THUMBTRACK.
			if (_dragging) {
				_dragPos = PointX.Empty;
				_dragging = false;
				if (_hitCode == ScrollBarHitCode.Thumb) {
					ExecScrollCommand(_hitCode, false);
				}
			}
			// SB_ENDSCROLL is sent on every release, whichever part was pressed.
			ExecScrollCommand(_hitCode, true);
			RedrawScrollBar(_hitCode, ScrollBarStates.Hot);
		}

		/// <summary>
		/// On mouse leave
		/// </summary>
		/// <param name="m"></param>
		private void WmMouseLeave(ref Message m) {
			// Resetting the state makes the next move count as a fresh enter and request leave
			// tracking again; the current part is drawn Normal before it is forgotten.
			base.WndProc(ref m);
			_mouseState = MouseState.None;
			_mouseTrack = false;
			RedrawScrollBar(_hitCode, ScrollBarStates.Normal);
			_hitCode = ScrollBarHitCode.NoWhere; // Set the no where
		}

		// ************************************ Public properties ***************
		/// <summary>
		/// Gets/Sets the renderer for this control
		/// </summary>
		public override object Renderer {
			get {
				return _renderer;
			}
			set {
				// The value must implement IVScrollBarRenderer or the cast throws. The arrow size
				// is copied into the layout so arrow rectangles match the renderer's arrow height.
				_renderer = (IVScrollBarRenderer) value;
				_VScrollLayout.ArrowSize = _renderer.ScrollArrowHeight; // Just a hack
				base.Renderer = value;
			}
		}

		// ****************************** Methods *******************************
		/// <summary>
		/// Releases the renderer and layout
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing) {
			// References are dropped only on the first disposing call; the base always runs.
			if (disposing && !IsDisposed) {
				_renderer = null;
				_VScrollLayout = null;
				_control = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// On paint method of control
		/// </summary>
		/// <param name="surface"></param>
		/// <param name="client"></param>
		/// <param name="clip"></param>
		private void OnPaint(GDISurface surface, RectangleX client, RectangleX clip) {
			// A full paint draws every part in one state, Normal or Disabled, so hot and pressed
			// looks come only from RedrawScrollBar. The focus rectangle goes on the thumb only
			// when the thumb has a size.
			ScrollBarStates state = ScrollBarStates.Normal;
			if (!_control.Enabled) {
				state = ScrollBarStates.Disabled;
			}
			_renderer.DrawScrollBar(surface, _VScrollLayout.UpLeftArrow, ScrollBarPart.UpLeftArrow, state);
			_renderer.DrawScrollBar(surface, _VScrollLayout.DownRightArrow, ScrollBarPart.DownRightArrow, state);
			_renderer.DrawScrollBar(surface, _VScrollLayout.UpLeftTrack, ScrollBarPart.UpLeftTrack, state);
			_renderer.DrawScrollBar(surface, _VScrollLayout.DownRightTrack, ScrollBarPart.DownRightTrack, state);
			_renderer.DrawScrollBar(surface, _VScrollLayout.Thumb, ScrollBarPart.Thumb, state);

			// Draw the focus rectangle
			if (_focused) {
				if (!_VScrollLayout.Thumb.IsEmpty) {
					_renderer.DrawFocusRectangle(surface, _VScrollLayout.Thumb);
				}
			}
		}

		/// <summary>
		/// Extender initialize
		/// </summary>
		/// <param name="handle"></param>
        protected override void InitializeControl(IntPtr handle) {
			base.InitializeControl(handle);

			// The arrow size is set before PerformLayout because the part rectangles depend on it;
			// the control's LargeChange serves as the page size.
			_VScrollLayout.ArrowSize = _renderer.ScrollArrowHeight; // Just a hack
			_VScrollLayout.SetScrollInfo(_control.Minimum, _control.Maximum, _control.Value, _control.LargeChange);
			_VScrollLayout.PerformLayout((RectangleX) _control.ClientRectangle);

			// Update the focus state
			_focused = _control.Focused;
			// Forces a full repaint so the bar is drawn from the new layout.
			Invalidate();
		}

		/// <summary>
		/// Restore the control's state
		/// </summary>
		protected override void RestoreControl(IntPtr handle) {
			base.RestoreControl(handle);
			Invalidate();
		}

		/// <summary>
		/// Redraws the scroll bar
		/// </summary>
		/// <param name="hitCode"></param>
		/// <param name="state"></param>
		private void RedrawScrollBar(ScrollBarHitCode hitCode, ScrollBarStates state) {
			// Draws outside WM_PAINT through a window device context: only the parts affected by
			// the hit code are rendered into the shared surface, and only their rectangle is
			// copied. A thumb or track code redraws the whole track, because the thumb sits on it.
			// The device context is always released.
			IntPtr hDC = NativeMethods.GetDC(_control.Handle);
			GDISurface surface = _renderer.GetSurface(_control.ClientRectangle.Size);
            RectangleX redraw = RectangleX.Empty; 

			switch (hitCode) {
				case ScrollBarHitCode.UpLeftArrow:
					redraw = _VScrollLayout.UpLeftArrow;
					_renderer.DrawScrollBar(surface, redraw, ScrollBarPart.UpLeftArrow, state);
					break;
				case ScrollBarHitCode.DownRightArrow:
					redraw = _VScrollLayout.DownRightArrow;
					_renderer.DrawScrollBar(surface, redraw, ScrollBarPart.DownRightArrow, state);
					break;
				case ScrollBarHitCode.Thumb:
					redraw = _VScrollLayout.Track;
					_renderer.DrawScrollBar(surface, _VScrollLayout.UpLeftTrack, ScrollBarPart.UpLeftTrack, ScrollBarStates.Normal);
					_renderer.DrawScrollBar(surface, _VScrollLayout.DownRightTrack, ScrollBarPart.DownRightTrack, ScrollBarStates.Normal);
					_renderer.DrawScrollBar(surface, _VScrollLayout.Thumb, ScrollBarPart.Thumb, state);
					break;
				case ScrollBarHitCode.UpLeftTrack:
				case ScrollBarHitCode.DownRightTrack:
					redraw = _VScrollLayout.Track;
					_renderer.DrawScrollBar(surface, _VScrollLayout.UpLeftTrack, ScrollBarPart.UpLeftTrack, state);
					_renderer.DrawScrollBar(surface, _VScrollLayout.DownRightTrack, ScrollBarPart.DownRightTrack, state);
					_renderer.DrawScrollBar(surface, _VScrollLayout.Thumb, ScrollBarPart.Thumb, ScrollBarStates.Normal);
					break;
			}
			surface.BitBlt(hDC, redraw);
			NativeMethods.ReleaseDC(_control.Handle, hDC);
		}

		/// <summary>
		/// Executes the scrolling command
		/// </summary>
		/// <param name="hitCode"></param>
		private void ExecScrollCommand(ScrollBarHitCode hitCode, bool endScroll) {
			// Each part maps to a scroll code sent to the parent as WM_VSCROLL, with the bar's
			// handle in lParam so the parent can tell which bar sent it. For the thumb, the
			// position goes in the high word: ThumbPosition 25 gives 25 << 16 = 1638400 added to
			// the code.
			if (endScroll) {
				NativeMethods.SendMessageW(_control.Parent.Handle, NativeConstants.WM_VSCROLL, NativeConstants.SB_ENDSCROLL, _control.Handle);
			} else {
				switch (hitCode) {
					case ScrollBarHitCode.UpLeftArrow:
						NativeMethods.SendMessageW(_control.Parent.Handle, NativeConstants.WM_VSCROLL, NativeConstants.SB_LINEUP, _control.Handle);
						break;
					case ScrollBarHitCode.DownRightArrow:
						NativeMethods.SendMessageW(_control.Parent.Handle, NativeConstants.WM_VSCROLL, NativeConstants.SB_LINEDOWN, _control.Handle);
						break;
					case ScrollBarHitCode.UpLeftTrack:
						NativeMethods.SendMessageW(_control.Parent.Handle, NativeConstants.WM_VSCROLL, NativeConstants.SB_PAGEUP, _control.Handle);
						break;
					case ScrollBarHitCode.DownRightTrack:
						NativeMethods.SendMessageW(_control.Parent.Handle, NativeConstants.WM_VSCROLL, NativeConstants.SB_PAGEDOWN, _control.Handle);
						break;
					case ScrollBarHitCode.Thumb:
						if (_dragging) {
							NativeMethods.SendMessageW(_control.Parent.Handle, NativeConstants.WM_VSCROLL, NativeConstants.SB_THUMBTRACK + (_VScrollLayout.ThumbPosition << 16), _control.Handle);
						} else {
							NativeMethods.SendMessageW(_control.Parent.Handle, NativeConstants.WM_VSCROLL, NativeConstants.SB_THUMBPOSITION + (_VScrollLayout.ThumbPosition << 16), _control.Handle);
						}
						break;
				}
			}
		}
	} // End class
} // End namespace
