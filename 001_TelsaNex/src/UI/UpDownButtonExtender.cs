/*
 * Takes over painting and mouse feedback for the two arrow buttons of an up-down control: an
 * UpDownLayout splits the client area into up and down rectangles, an IUpDownRenderer draws them
 * on an off-screen surface that is copied to the screen, and mouse messages track which arrow is
 * under the cursor and whether the left button is held. The layout is recomputed on WM_SIZE and at
 * initialization, and hover changes repaint only the affected arrow through RedrawButton. Hover
 * state in _mouseState, _hitCode and _mouseTrack is reset when WM_MOUSELEAVE arrives.
 */
namespace TelsaNex.UI {
	using System;
	using System.Windows.Forms;
	using System.Drawing;
	using TelsaNex.Drawing;
	using TelsaNex.VisualStyles;
	using TelsaNex.UI.Interop;

	internal sealed class UpDownButtonExtender : WinFormsExtenderControl {
		private Control _control;
		private UpDownLayout _layout = null;
		private IUpDownRenderer _renderer = null;
		private UpDownHitCode _hitCode = UpDownHitCode.NoWhere;
		private MouseState _mouseState = MouseState.None;		//Mouse state on the owner windows
		private bool _mouseTrack = false;				//Flags of the mouse tracking

		//REMARK: Must make sure UpDownButtonExtender is for UpDownBase
		public UpDownButtonExtender(Control control) : base(control) {
			_control = control;

			if(_control.Parent != null) {
				// The control takes its parent's Tag, overwriting its own.
				_control.Tag = _control.Parent.Tag;
			}
			
			_layout = new UpDownLayout(UpDownType.Vertical);
		}

		protected override void WndProc(ref Message m) {
			// In design mode the mouse messages skip the hover and press handlers and go straight
			// to the base class; painting and sizing still run through this code.
			if(DesignMode) {
				switch(m.Msg) {
					case(int)Win32.Msg.WM_MOUSEMOVE:
					case(int)Win32.Msg.WM_LBUTTONDOWN:
					case(int)Win32.Msg.WM_LBUTTONUP:
					case(int)Win32.Msg.WM_LBUTTONDBLCLK:
					case(int)Win32.Msg.WM_MOUSELEAVE:
						base.WndProc(ref m);
						return;
				}
			}

			switch(m.Msg) {
				case(int)Win32.Msg.WM_PAINT : 
					WmPaint(ref m);
					return;

				case(int)Win32.Msg.WM_PRINTCLIENT :
					WmPrintClient(ref m);
					return;

				case(int)Win32.Msg.WM_ERASEBKGND :
					WmEraseBkgrd(ref m);
					return;

				case(int)Win32.Msg.WM_SIZE :
					WmSize(ref m);
					return;

				case(int)Win32.Msg.WM_MOUSEMOVE :
					WmMouseMove(ref m);
					return;

				case(int)Win32.Msg.WM_MOUSELEAVE :
					WmMouseLeave(ref m);
					return;

				case(int)Win32.Msg.WM_LBUTTONUP :
					WmLButtonUp(ref m);
					return;

				case(int)Win32.Msg.WM_LBUTTONDOWN :
					WmLButtonDown(ref m);
					return;

				case(int)Win32.Msg.WM_LBUTTONDBLCLK :
					// A double-click sets the Pressed bit like a press; the button-up that follows
					// clears it.
					WmLButtonDown(ref m);
					return;
			} 
			base.WndProc (ref m);
		}

		/// <summary>
		/// Draws into a renderer surface sized to the client area, clipped to the invalid
		/// rectangle, and copies only that rectangle to the screen; BeginPaint and EndPaint stay
		/// paired even when the rectangle is empty.
		/// </summary>
		private void WmPaint(ref Message m) {
			NativeMethods.PAINTSTRUCT ps;
			IntPtr hDC = NativeMethods.BeginPaint(m.HWnd, out ps);
			RectangleX paintRect = NativeHelper.ToRectangle(ps.rcPaint);
	
			if(paintRect.IsValid) {
				RectangleX clientRect = NativeHelper.GetClientRect(m.HWnd);
				GDISurface surface = _renderer.GetSurface(clientRect.Size);
				surface.SelectClip(paintRect);
				OnPaint(surface, clientRect, paintRect);
				surface.BitBlt(hDC, paintRect);
			}

			NativeMethods.EndPaint(m.HWnd, ref ps);
			m.Result = IntPtr.Zero;
		}

		private void WmPrintClient(ref Message m) {
			IntPtr hDC = m.WParam;
			// The full client area is drawn into the DC given in WParam; nothing is drawn when it
			// is null.
			if(hDC != IntPtr.Zero) {
				WmPaint(hDC);
			}
			m.Result = IntPtr.Zero;
		}

		private void WmPaint(IntPtr hDC) {
			//Get Destination rectangle
			RectangleX rect = NativeHelper.GetClientRect(this.Handle);

			//Get memory surface for painting
			GDISurface surface = _renderer.GetSurface(rect.Size);

			//Paint icon and background
			OnPaint(surface, rect, rect);

			//Bit blt to the screen
			surface.BitBlt(hDC, rect);
		}

		

		private void WmEraseBkgrd(ref Message m) {
			// The background is reported as erased without drawing, since OnPaint fills both
			// button rectangles itself.
			m.Result = new IntPtr(1);
		}

		private void WmSize(ref Message m) {
			// The base handler runs first; LParam then carries the new client width and height,
			// which become the layout rectangle.
			base.WndProc(ref m);
			Size size = (Size)NativeHelper.MAKEPOINTS(m.LParam);
			
			//Re-adjust layout
			_layout.PerformLayout(new RectangleX(size));
		}

		private void WmMouseMove(ref Message m) {
			base.WndProc(ref m);

			//First mouse entry ?
			if(_mouseState == MouseState.None) {
				_mouseState = MouseState.Hot;
			}

			//Need to track mouse leaving
			if(!_mouseTrack) {
				TrackMouseEvent(
						(uint)(
							Win32.TrackMouseEvent.TME_LEAVE
							)
						);
				_mouseTrack = true;
			}

			//Test if button pressed down ?
			if((NativeHelper.TOINT32(m.WParam) & NativeConst.MK_LBUTTON) == 0) {
				PointX pt = NativeHelper.MAKEPOINTS(m.LParam);

				UpDownHitCode hitCode = _layout.HitTest(pt);

				// When the arrow under the cursor changes, the old one is repainted normal and the
				// new one hot; moving onto neither gives NoWhere, for which RedrawButton draws no
				// button.
				if(hitCode != _hitCode) {
					if(_hitCode != UpDownHitCode.NoWhere) {
						RedrawButton(_hitCode, UpDownButtonStates.Normal);
					}

					_hitCode = hitCode;
					RedrawButton(_hitCode, UpDownButtonStates.Hot);
				}
			}
		}

		private void WmLButtonDown(ref Message m) {
			// Only the Pressed bit changes; the Hot bit set on mouse move is kept.
			_mouseState |= MouseState.Pressed;
			base.WndProc(ref m);
		}

		private void WmLButtonUp(ref Message m) {
			_mouseState &= ~MouseState.Pressed;
			base.WndProc(ref m);
		}

		private void WmMouseLeave(ref Message m) {
			_mouseState = MouseState.None;
			_mouseTrack = false;

			RedrawButton(_hitCode, UpDownButtonStates.Normal);
			_hitCode = UpDownHitCode.NoWhere;
		}

		public override object Renderer {
			get { return _renderer; }
			set {
				_renderer = (IUpDownRenderer)value;
				base.Renderer = value;
			}
		}

		protected override void Dispose(bool disposing) {
			if(disposing) {
				if(!base.IsDisposed) {
					_layout = null;
					_renderer = null;
					_control = null;
				}
			}
			base.Dispose(disposing);
		}

	
		private void OnPaint(
				GDISurface surface, 
				RectangleX client, 
				RectangleX clip) {
			// A disabled control shows both arrows disabled on the disabled brush. Otherwise the
			// state from the mouse flags, Pressed taking precedence over Hot, goes only to the
			// arrow named by _hitCode, and the other arrow is drawn normal.
			if(!_control.Enabled) {
				surface.FillRectangle(_layout.UpRight, _renderer.DisabledBkgrdBrush);
				surface.FillRectangle(_layout.DownLeft, _renderer.DisabledBkgrdBrush);

				_renderer.DrawButton(
					surface,					
					_layout.UpRight,
					UpDownParts.Up,
					UpDownButtonStates.Disabled
					);

				_renderer.DrawButton(
					surface,					
					_layout.DownLeft,
					UpDownParts.Down,
					UpDownButtonStates.Disabled
					);
			}
			else {
				UpDownButtonStates buttonState;

				if((_mouseState & MouseState.Pressed) != 0) {
					buttonState = UpDownButtonStates.Pressed;
				}
				else if((_mouseState & MouseState.Hot) != 0) {
					buttonState = UpDownButtonStates.Hot;
				}
				else {
					buttonState = UpDownButtonStates.Normal;
				}

				surface.FillRectangle(_layout.UpRight, _renderer.BkgrdBrush);
				surface.FillRectangle(_layout.DownLeft, _renderer.BkgrdBrush);

				_renderer.DrawButton(
					surface,					
					_layout.UpRight,
					UpDownParts.Up,
					(_hitCode == UpDownHitCode.UpRightArrow) ? buttonState : UpDownButtonStates.Normal
					);

				_renderer.DrawButton(
					surface,					
					_layout.DownLeft,
					UpDownParts.Down,
					(_hitCode == UpDownHitCode.DownLeftArrow) ? buttonState : UpDownButtonStates.Normal
					);
			}
		}

		protected override void InitializeControl(IntPtr handle) {
			base.InitializeControl (handle);

			//Reinitializing layout
			_layout.PerformLayout(_control.ClientRectangle);
			Invalidate();
		}

		protected override void RestoreControl(IntPtr handle) {
			base.RestoreControl (handle);
			Invalidate();
		}

		/// <summary>
		/// Repaints one arrow on a window DC outside WM_PAINT: only that button is drawn on the
		/// surface and only its rectangle copied, without refilling the background; GetDC and
		/// ReleaseDC stay paired.
		/// </summary>
		private void RedrawButton(UpDownHitCode hitCode, UpDownButtonStates state) {
			IntPtr hDC = NativeMethods.GetDC(_control.Handle);
			GDISurface surface = _renderer.GetSurface(_control.ClientRectangle.Size);
			RectangleX rect = RectangleX.Empty;

			if(hitCode == UpDownHitCode.UpRightArrow) {
				rect = _layout.UpRight;
				_renderer.DrawButton(surface, rect, UpDownParts.Up, state);
			}
			else if(hitCode == UpDownHitCode.DownLeftArrow) {
				rect = _layout.DownLeft;
				_renderer.DrawButton(surface, rect, UpDownParts.Down, state);
			}

			surface.BitBlt(hDC, rect);
			NativeMethods.ReleaseDC(_control.Handle, hDC);
		}

	}
}
