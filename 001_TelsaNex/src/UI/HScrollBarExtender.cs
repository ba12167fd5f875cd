/*
 * Draws a Windows Forms horizontal scroll bar itself and turns mouse input into WM_HSCROLL
 * messages sent to the parent window, as VScrollBarExtender does for the vertical bar. A private
 * layout holds range, position, page and part rectangles; scroll info messages and resizes update
 * it, and painting and hit testing read it. The renderer must be set before InitializeControl or
 * any paint.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;
using TelsaNex.Drawing;

namespace TelsaNex.UI {
	internal sealed class HScrollBarExtender : WinFormsExtenderControl {
		/// <summary>
		/// Marks the auto-repeat timer in WmTimer; WM_TIMER messages with any other ID go to the
		/// base procedure.
		/// </summary>
		private const int SCROLLBAR_TIMER_ID = 0x1968;
		/// <summary>
		/// Milliseconds before the first repeat and between later repeats. Holding an arrow for 500
		/// ms sends SB_LINEUP at 0, 280, 370 and 460 ms: four commands.
		/// </summary>
		private const int SCROLLBAR_MOUSE_DELAY = 280;
		private const int SCROLLBAR_MOUSE_REPEAT = 90;

		private HScrollBar _control;
		private IHScrollBarRenderer _renderer;
		private HScrollBarControlLayout _HScrollLayout;
		/// <summary>
		/// The part found by the last WM_MOUSEMOVE. WmLButtonDown acts on this value and does not
		/// hit-test the click point itself.
		/// </summary>
		private ScrollBarHitCode _hitCode;
		/// <summary>
		/// Left while the button is held and None otherwise. WmTimer stops the repeat timer once it
		/// sees None.
		/// </summary>
		private MouseButtons _mouseButtons;
		private MouseState _mouseState;
		/// <summary>
		/// Offset of the grab point from the thumb's top-left corner, so the thumb keeps its place
		/// under the cursor rather than jumping to put its corner there.
		/// </summary>
		private PointX _dragPos;
		private bool _dragging;
		/// <summary>
		/// Starts at -1. During a drag, SB_THUMBTRACK is sent only when ThumbPosition differs from
		/// this value, and the value is then updated.
		/// </summary>
		private int _thumbPos;
		private bool _focused;
		/// <summary>
		/// Makes sure TrackMouseEvent is requested once per entry. WM_MOUSELEAVE clears it so the
		/// next move asks again.
		/// </summary>
		private bool _mouseTrack;

		public HScrollBarExtender(HScrollBar control) : base(control) {
			_control = control;
			_thumbPos = -1;
			_hitCode = ScrollBarHitCode.NoWhere;
			_HScrollLayout = new HScrollBarControlLayout();
		}

		protected override void WndProc(ref Message m) {
			// In the designer, focus and left mouse messages go to the base procedure.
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
					// WM_PRINTCLIENT carries the target DC in wParam; a zero DC paints nothing but
					// the message is still answered.
					if (m.WParam != IntPtr.Zero)
						WmPaint(m.WParam);
					m.Result = IntPtr.Zero;
					break;
				case NativeConstants.SBM_SETSCROLLINFO:
					SbmSetScrollInfo(ref m);
					break;
				case NativeConstants.SBM_GETSCROLLINFO:
					SbmGetScrollInfo(ref m);
					break;
				// A nonzero result tells Windows the background is erased, so nothing is filled in
				// before the extender paints every part itself.
				case NativeConstants.WM_ERASEBKGND:
					m.Result = new IntPtr(1);
					break;
				case NativeConstants.WM_TIMER:
					WmTimer(ref m);
					break;
				case NativeConstants.WM_SIZE:
					base.WndProc(ref m);
					// lParam holds the new width in the low word and the height in the high word.
					// MAKEPOINTS reads them as a point, which is then cast to a Size.
					_HScrollLayout.PerformLayout(new RectangleX((Size)NativeHelper.MAKEPOINTS(m.LParam)));
					break;
				case NativeConstants.WM_SETFOCUS:
				case NativeConstants.WM_KILLFOCUS:
					base.WndProc(ref m);
					// Read by OnPaint, which draws the focus rectangle on the thumb. Nothing is
					// repainted here.
					_focused = m.Msg == NativeConstants.WM_SETFOCUS;
					break;
				case NativeConstants.WM_MOUSEMOVE:
					WmMouseMove(ref m);
					break;
				case NativeConstants.WM_MOUSELEAVE:
					base.WndProc(ref m);
					_mouseState = MouseState.None;
					_mouseTrack = false;
					// The last hot part is drawn Normal before _hitCode is cleared, so the next
					// entry repaints whichever part is then under the mouse.
					RedrawScrollBar(_hitCode, ScrollBarStates.Normal);
					_hitCode = ScrollBarHitCode.NoWhere;
					break;
				case NativeConstants.WM_LBUTTONUP:
					WmLButtonUp(ref m);
					break;
				case NativeConstants.WM_LBUTTONDOWN:
				// A double-click is handled as another press, so quick clicks on an arrow each
				// scroll a line.
				case NativeConstants.WM_LBUTTONDBLCLK:
					WmLButtonDown(ref m);
					break;
				default:
					base.WndProc(ref m);
					break;
			}
		}

		private void WmPaint(ref Message m) {
			// A DC in wParam is painted directly, without BeginPaint or the invalid rectangle.
			if (m.WParam != IntPtr.Zero) {
				WmPaint(m.WParam);
			} else {
				if (CustomPaint) {
					DefWndProc(ref m);
				}
				NativeMethods.PAINTSTRUCT ps;
				IntPtr hDC = NativeMethods.BeginPaint(m.HWnd, out ps);
				RectangleX relative = NativeHelper.ToRectangle(ps.rcPaint);
				// An empty update rectangle draws nothing, but EndPaint still runs.
				if (relative.IsValid) {
					RectangleX client = NativeHelper.GetClientRect(m.HWnd);
					// The renderer's surface is sized to the client area and clipped to the update
					// rectangle, and only that rectangle is copied to the screen.
					GDISurface surface = _renderer.GetSurface(client.Size);
					surface.SelectClip(relative);
					OnPaint(surface, client, relative);
					surface.BitBlt(hDC, relative);
				}
				NativeMethods.EndPaint(m.HWnd, ref ps);
				// Runs after EndPaint so the designer's overlays are drawn again over the fresh
				// paint.
				if (DesignOverlay != null) {
					DesignOverlay.InvalidateOverlays(relative);
				}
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
		/// Only fields flagged in fMask replace the layout's values; the layout alone holds the
		/// state that is painted, and the position it keeps is returned.
		/// </summary>
		private void SbmSetScrollInfo(ref Message m) {
			SCROLLINFO si = (SCROLLINFO)Marshal.PtrToStructure(m.LParam, typeof(SCROLLINFO));
			int minimum = _HScrollLayout.Minimum;
			int maximum = _HScrollLayout.Maximum;
			int position = _HScrollLayout.Position;
			int page = _HScrollLayout.Page;

			// For example, fMask with only SIF_POS and nPos 30, on a layout of 0 to 100 with page
			// 10, gives SetScrollInfo(0, 100, 30, 10).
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
			_HScrollLayout.SetScrollInfo(minimum, maximum, position, page);
			// While the thumb is the hit part, the thumb is not drawn Normal here, so its hot or
			// pressed look stays until the mouse handlers redraw it.
			if (_hitCode != ScrollBarHitCode.Thumb) {
				RedrawScrollBar(ScrollBarHitCode.Thumb, ScrollBarStates.Normal);
			}
			m.Result = new IntPtr(_HScrollLayout.Position);
		}

		private void SbmGetScrollInfo(ref Message m) {
			SCROLLINFO si = (SCROLLINFO)Marshal.PtrToStructure(m.LParam, typeof(SCROLLINFO));
			// Only nTrackPos is filled in; every other field goes back to the sender as it came,
			// and the result 1 reports success.
			if ((si.fMask & NativeConstants.SIF_TRACKPOS) != 0) {
				si.nTrackPos = _HScrollLayout.ThumbPosition;
			}
			Marshal.StructureToPtr(si, m.LParam, false);
			m.Result = new IntPtr(1);
		}

		private void WmTimer(ref Message m) {
			if (NativeHelper.TOINT32(m.WParam) != SCROLLBAR_TIMER_ID) {
				base.WndProc(ref m);
			} else if ((_mouseButtons & MouseButtons.Left) == 0) {
				NativeMethods.KillTimer(m.HWnd, new UIntPtr(SCROLLBAR_TIMER_ID));
			} else {
				// Setting the timer again under the same ID replaces the 280 ms first delay with
				// the 90 ms repeat.
				NativeMethods.SetTimer(m.HWnd, new UIntPtr(SCROLLBAR_TIMER_ID), SCROLLBAR_MOUSE_REPEAT, IntPtr.Zero);
				ExecScrollCommand(_hitCode, false);
			}
		}

		/// <summary>
		/// Without a button the part under the mouse turns hot; with the left button held on the
		/// thumb the thumb follows the mouse and each new position is sent as ThumbTrack.
		/// </summary>
		private void WmMouseMove(ref Message m) {
			PointX mouse = NativeHelper.MAKEPOINTS(m.LParam);
			ScrollBarHitCode hitCode = _HScrollLayout.HitTest(mouse);
			// The first move after entering sets Hot. If the left button is already down, the
			// press is recorded as well.
			if (_mouseState == MouseState.None) {
				_mouseState = MouseState.Hot;
				if ((NativeHelper.TOINT32(m.WParam) & NativeConstants.MK_LBUTTON) != 0) {
					_mouseState |= MouseState.Pressed;
					_mouseButtons = MouseButtons.Left;
				}
			}
			if (!_mouseTrack) {
				TrackMouseEvent(NativeConstants.TME_LEAVE);
				_mouseTrack = true;
			}

			if (_mouseButtons == MouseButtons.None) {
				if (hitCode != _hitCode) {
					if (_hitCode != ScrollBarHitCode.NoWhere) {
						RedrawScrollBar(_hitCode, ScrollBarStates.Normal);
					}
					_hitCode = hitCode;
					RedrawScrollBar(_hitCode, ScrollBarStates.Hot);
				}
			} else if (_dragging && _mouseButtons == MouseButtons.Left) {
				// For example, a thumb at x 40 grabbed at x 47 gives a 7-pixel offset, so a move
				// to x 60 places the thumb at 53.
				_HScrollLayout.ScrollThumb(mouse - (Size)_dragPos);
				RedrawScrollBar(ScrollBarHitCode.Thumb, ScrollBarStates.Pressed);
				int position = _HScrollLayout.ThumbPosition;
				if (position != _thumbPos) {
					_thumbPos = position;
					ExecScrollCommand(ScrollBarHitCode.Thumb, false);
				}
			} else if (hitCode == ScrollBarHitCode.NoWhere && _mouseButtons == MouseButtons.Left) {
				NativeMethods.KillTimer(m.HWnd, new UIntPtr(SCROLLBAR_TIMER_ID));
			}
		}

		private void WmLButtonDown(ref Message m) {
			PointX mouse = NativeHelper.MAKEPOINTS(m.LParam);
			_mouseState |= MouseState.Pressed;
			_mouseButtons = MouseButtons.Left;

			// Capture brings moves and the button-up here even when the mouse is off the bar.
			NativeMethods.SetCapture(m.HWnd);

			if (_hitCode != ScrollBarHitCode.Thumb) {
				RedrawScrollBar(_hitCode, ScrollBarStates.Pressed);
				// One command is sent at once; the timer then repeats it after the first delay.
				ExecScrollCommand(_hitCode, false);
				NativeMethods.SetTimer(m.HWnd, new UIntPtr(SCROLLBAR_TIMER_ID), SCROLLBAR_MOUSE_DELAY, IntPtr.Zero);
			} else {
				_dragPos = mouse - (Size)_HScrollLayout.Thumb.Location;
				_dragging = true;
				// _dragging is already true, so this sends SB_THUMBTRACK with the current
				// position.
				ExecScrollCommand(_hitCode, false);
			}
		}

		private void WmLButtonUp(ref Message m) {
			_mouseState &= ~MouseState.Pressed;
			_mouseButtons = MouseButtons.None;
			NativeMethods.ReleaseCapture();
			if (_dragging) {
				_dragPos = PointX.Empty;
				// _dragging is cleared before the call below, so the thumb's final message is
				// SB_THUMBPOSITION, not SB_THUMBTRACK.
				_dragging = false;
				if (_hitCode == ScrollBarHitCode.Thumb) {
					ExecScrollCommand(_hitCode, false);
				}
			}
			// SB_ENDSCROLL follows every button-up, whatever part was hit. The repeat timer is
			// left for WmTimer to stop, which it does once it sees no button.
			ExecScrollCommand(_hitCode, true);
			RedrawScrollBar(_hitCode, ScrollBarStates.Hot);
		}

		public override object Renderer {
			get {
				return _renderer;
			}
			set {
				_renderer = (IHScrollBarRenderer)value;
				// The renderer's arrow width is copied into the layout here, so a new renderer
				// changes the arrow size.
				_HScrollLayout.ArrowSize = _renderer.ScrollArrowWidth;
				base.Renderer = value;
			}
		}

		protected override void Dispose(bool disposing) {
			if (disposing && !IsDisposed) {
				_renderer = null;
				_HScrollLayout = null;
				_control = null;
			}
			base.Dispose(disposing);
		}

		private void OnPaint(GDISurface surface, RectangleX client, RectangleX clip) {
			// All five parts get the same state. Hot and pressed looks come only from
			// RedrawScrollBar, so a full paint shows them Normal.
			ScrollBarStates state = _control.Enabled ? ScrollBarStates.Normal : ScrollBarStates.Disabled;
			_renderer.DrawScrollBar(surface, _HScrollLayout.UpLeftArrow, ScrollBarPart.UpLeftArrow, state);
			_renderer.DrawScrollBar(surface, _HScrollLayout.DownRightArrow, ScrollBarPart.DownRightArrow, state);
			_renderer.DrawScrollBar(surface, _HScrollLayout.UpLeftTrack, ScrollBarPart.UpLeftTrack, state);
			_renderer.DrawScrollBar(surface, _HScrollLayout.DownRightTrack, ScrollBarPart.DownRightTrack, state);
			_renderer.DrawScrollBar(surface, _HScrollLayout.Thumb, ScrollBarPart.Thumb, state);

			if (_focused && !_HScrollLayout.Thumb.IsEmpty) {
				_renderer.DrawFocusRectangle(surface, _HScrollLayout.Thumb);
			}
		}

		protected override void InitializeControl(IntPtr handle) {
			base.InitializeControl(handle);

			// Reads ScrollArrowWidth, so Renderer must be set before the handle is initialised.
			// LargeChange is used as the page.
			_HScrollLayout.ArrowSize = _renderer.ScrollArrowWidth;
			_HScrollLayout.SetScrollInfo(_control.Minimum, _control.Maximum, _control.Value, _control.LargeChange);
			_HScrollLayout.PerformLayout((RectangleX)_control.ClientRectangle);

			_focused = _control.Focused;
			Invalidate();
		}

		protected override void RestoreControl(IntPtr handle) {
			base.RestoreControl(handle);
			Invalidate();
		}

		/// <summary>
		/// Draws outside WM_PAINT only the parts the hit code affects; a thumb or track code
		/// redraws the whole track, because the thumb sits on it.
		/// </summary>
		private void RedrawScrollBar(ScrollBarHitCode hitCode, ScrollBarStates state) {
			// GetDC is paired with ReleaseDC below. For NoWhere, redraw stays empty and the BitBlt
			// copies nothing.
			IntPtr hDC = NativeMethods.GetDC(_control.Handle);
			GDISurface surface = _renderer.GetSurface(_control.ClientRectangle.Size);
			RectangleX redraw = RectangleX.Empty;

			switch (hitCode) {
				case ScrollBarHitCode.UpLeftArrow:
					redraw = _HScrollLayout.UpLeftArrow;
					_renderer.DrawScrollBar(surface, redraw, ScrollBarPart.UpLeftArrow, state);
					break;
				case ScrollBarHitCode.DownRightArrow:
					redraw = _HScrollLayout.DownRightArrow;
					_renderer.DrawScrollBar(surface, redraw, ScrollBarPart.DownRightArrow, state);
					break;
				case ScrollBarHitCode.Thumb:
				case ScrollBarHitCode.UpLeftTrack:
				case ScrollBarHitCode.DownRightTrack:
					// A thumb code draws the two track pieces Normal and the thumb in state; a
					// track code draws both track pieces in state and the thumb Normal.
					bool thumb = hitCode == ScrollBarHitCode.Thumb;
					redraw = _HScrollLayout.Track;
					_renderer.DrawScrollBar(surface, _HScrollLayout.UpLeftTrack, ScrollBarPart.UpLeftTrack, thumb ? ScrollBarStates.Normal : state);
					_renderer.DrawScrollBar(surface, _HScrollLayout.DownRightTrack, ScrollBarPart.DownRightTrack, thumb ? ScrollBarStates.Normal : state);
					_renderer.DrawScrollBar(surface, _HScrollLayout.Thumb, ScrollBarPart.Thumb, thumb ? state : ScrollBarStates.Normal);
					break;
			}
			surface.BitBlt(hDC, redraw);
			NativeMethods.ReleaseDC(_control.Handle, hDC);
		}

		/// <summary>
		/// Sends the part's scroll code to the parent as WM_HSCROLL with the bar's handle in
		/// lParam; the left/right codes share the values of the up/down ones. The thumb position
		/// goes in the high word.
		/// </summary>
		private void ExecScrollCommand(ScrollBarHitCode hitCode, bool endScroll) {
			int code;
			if (endScroll) {
				code = NativeConstants.SB_ENDSCROLL;
			} else {
				switch (hitCode) {
					case ScrollBarHitCode.UpLeftArrow: code = NativeConstants.SB_LINEUP; break;
					case ScrollBarHitCode.DownRightArrow: code = NativeConstants.SB_LINEDOWN; break;
					case ScrollBarHitCode.UpLeftTrack: code = NativeConstants.SB_PAGEUP; break;
					case ScrollBarHitCode.DownRightTrack: code = NativeConstants.SB_PAGEDOWN; break;
					case ScrollBarHitCode.Thumb:
						// The code goes in the low word and the position in the high word. For
						// example, dragging at position 25 gives SB_THUMBTRACK (5) + (25 << 16) =
						// 0x190005.
						code = (_dragging ? NativeConstants.SB_THUMBTRACK : NativeConstants.SB_THUMBPOSITION) + (_HScrollLayout.ThumbPosition << 16);
						break;
					// NoWhere and any other code send nothing unless endScroll is set.
					default: return;
				}
			}
			// _control.Parent is read without a check, so the bar needs a parent whenever a
			// command is sent.
			NativeMethods.SendMessageW(_control.Parent.Handle, NativeConstants.WM_HSCROLL, code, _control.Handle);
		}
	}
}
