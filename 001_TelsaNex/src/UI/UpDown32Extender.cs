/*
 * Paints a native up-down window itself: the border and frame fill on WM_NCPAINT, and the two
 * arrow buttons double-buffered on WM_PAINT, all through an IUpDownRenderer. An UpDownLayout,
 * created at initialization from UDS_HORZ and resized on every WM_NCCALCSIZE, supplies the button
 * rectangles and the hit test. Mouse messages keep _hitCode and _mouseState current, and a change
 * of arrow or a mouse leave invalidates, so WmPaint redraws the button under the cursor as hot or
 * pressed. When the window is hidden at initialization, a private message is posted to run
 * UpdateBounds later.
 */
using System;
using System.Windows.Forms;
using TelsaNex.Drawing;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;

namespace TelsaNex.UI
{
	#region UpDown32Extender
	internal sealed class UpDown32Extender : Win32ExtenderControl
	{
		private IUpDownRenderer		_renderer	= null;
		/// <summary>
		/// Created in InitializeControl and laid out again on each WM_NCCALCSIZE; painting and
		/// WmMouseMove use it, so neither may run before initialization.
		/// </summary>
		private UpDownLayout		_layout		= null;
		/// <summary>
		/// Arrow under the cursor; WmPaint gives hitButtonState only to the arrow named here, and
		/// mouse leave resets it to NoWhere.
		/// </summary>
		private UpDownHitCode		_hitCode	= UpDownHitCode.NoWhere;
		/// <summary>
		/// Hot and Pressed flags; None means the cursor is outside, and the next mouse move sets
		/// Hot again.
		/// </summary>
		private MouseState			_mouseState	= MouseState.None;
		/// <summary>
		/// True when the parent is a DateTimePicker, which turns off the 2-pixel left inset in
		/// WmNcCalcSize.
		/// </summary>
		private bool				_isDatePicker = false;
		private int					_style		= 0;
		/// <summary>
		/// Whether a TME_LEAVE request is outstanding; a leave request yields one WM_MOUSELEAVE, so
		/// the flag is cleared there and the next move re-arms tracking.
		/// </summary>
		private bool				_mouseTrack	= false;

		public UpDown32Extender(IntPtr hWND) : base (hWND)
		{
		}
		public override object Renderer
		{
			get
			{
				return _renderer;
			}

			set
			{
				_renderer = (IUpDownRenderer)value;
				base.Renderer = value;
			}
		}
		#region WndProc
		protected override void WndProc(ref Message m)
		{
			// In the designer the listed mouse messages go straight to DefWndProc, so press
			// tracking and the base handling are skipped there.
			if (DesignMode)
			{
				switch (m.Msg)
				{
					case NativeConstants.WM_MOUSEFIRST:
					case NativeConstants.WM_LBUTTONDOWN:
					case NativeConstants.WM_LBUTTONUP:
					case NativeConstants.WM_LBUTTONDBLCLK:
						DefWndProc(ref m);
						return;
				}
			}

			switch (m.Msg)
			{
				case NativeConstants.WM_NCPAINT:
					WmNcPaint (ref m);
					break;

				case NativeConstants.WM_NCCALCSIZE:
					WmNcCalcSize (ref m);
					break;

				case NativeConstants.WM_PAINT:
					WmPaint (ref m);
					break;

				case NativeConstants.WM_ERASEBKGND:
					WmEraseBkgrd (ref m);
					break;

				case NativeConstants.WM_MOUSEMOVE:
					WmMouseMove (ref m);
					break;

				case NativeConstants.WM_LBUTTONUP:
					WmLButtonUp (ref m);
					break;

				case NativeConstants.WM_LBUTTONDOWN:
				case NativeConstants.WM_LBUTTONDBLCLK:
					WmLButtonDown (ref m);
					break;

				case NativeConstants.WM_MOUSELEAVE:
					WmMouseLeave (ref m);
					break;

				// Posted by InitializeControl when the window was not visible yet, so UpdateBounds
				// runs once the queue reaches it.
				case NativeConstants.TELSANEXWARE_UPDOWN_UPDATEBOUNDS:
					SmUpdateFrame (ref m);
					break;

				default:
					base.WndProc (ref m);
					break;
			}
		}
		#endregion

		#region Message Handlers
		private void WmNcCalcSize (ref Message m)
		{
			NativeMethods.NCCALCSIZE_PARAMS calcSize = new NativeMethods.NCCALCSIZE_PARAMS ();
			// WParam zero means LParam points to a single RECT, otherwise to a full
			// NCCALCSIZE_PARAMS; only the first rectangle is changed, and it is written back in
			// the same shape it arrived in.
			if (m.WParam == IntPtr.Zero)
				calcSize.rgrc1 = (NativeMethods.RECT)System.Runtime.InteropServices.Marshal.PtrToStructure (m.LParam, typeof(NativeMethods.RECT));
			else
				calcSize = (NativeMethods.NCCALCSIZE_PARAMS)System.Runtime.InteropServices.Marshal.PtrToStructure (m.LParam, typeof(NativeMethods.NCCALCSIZE_PARAMS));
            
			// A standalone control loses 2 pixels on the left, so the width given to the layout is
			// 2 less; inside a DateTimePicker the full width is kept.
			if (_isDatePicker == false)
				calcSize.rgrc1.left += 2;

			_layout.PerformLayout (new RectangleX(calcSize.rgrc1.Width, calcSize.rgrc1.Height));

			if (m.WParam == IntPtr.Zero)
				System.Runtime.InteropServices.Marshal.StructureToPtr (calcSize.rgrc1, m.LParam, false);
			else
				System.Runtime.InteropServices.Marshal.StructureToPtr (calcSize, m.LParam, false);

			// After the adjusted rectangle is written back, the message still passes to the base
			// procedure.
			base.WndProc (ref m);
		}

		private void WmPaint(ref Message m)
		{
			// Get the area to be painted.
			NativeMethods.PAINTSTRUCT ps;
			// BeginPaint validates the update region; EndPaint must pair with it even when nothing
			// is drawn, which is why it sits outside the IsValid test.
			IntPtr hdc = NativeMethods.BeginPaint(m.HWnd, out ps);
			RectangleX rect = NativeHelper.ToRectangle(ps.rcPaint);

			// Update only if necessary.
			if (rect.IsValid)
			{
				// Get the window dimensions.
				RectangleX clientRect = NativeHelper.GetClientRect(m.HWnd);
				
				// Create our double buffering surface.
				GDISurface surface = _renderer.GetSurface(clientRect.Size);

				// Clip the region based on the PAINTSTRUCT
				surface.SelectClip (rect);

				// If the control is enabled then determine the state of the up/down arrows.
				bool isEnabled = NativeMethods.IsWindowEnabled (m.HWnd);
				// Only the arrow under the cursor takes hitButtonState, and Pressed outranks Hot:
				// with _mouseState Hot|Pressed over the up arrow, Up draws Pressed and Down draws
				// Normal. A disabled window draws both as Disabled.
				UpDownButtonStates hitButtonState	= UpDownButtonStates.Normal;
				UpDownButtonStates otherButtonState	= UpDownButtonStates.Normal;
				if (isEnabled == false)
				{
					hitButtonState		= UpDownButtonStates.Disabled;
					otherButtonState	= UpDownButtonStates.Disabled;
				}
				else if ((_mouseState & MouseState.Pressed) == MouseState.Pressed)
				{
					hitButtonState = UpDownButtonStates.Pressed;
				}
				else if ((_mouseState & MouseState.Hot) != 0)
				{
					hitButtonState = UpDownButtonStates.Hot;
				}

				// Paint the background image.
				if (isEnabled)
					surface.FillRectangle (clientRect, _renderer.BkgrdBrush);
				else
					surface.FillRectangle (clientRect, _renderer.DisabledBkgrdBrush);
				// Vertical layouts draw the Up/Down parts and horizontal ones UpHorz/DownHorz,
				// into the same UpRight and DownLeft rectangles.
				if (_layout.Orientation == UpDownType.Vertical)
				{
					_renderer.DrawButton (surface, _layout.UpRight,		UpDownParts.Up,		((_hitCode==UpDownHitCode.UpRightArrow)?hitButtonState:otherButtonState));
					_renderer.DrawButton (surface, _layout.DownLeft,	UpDownParts.Down,	((_hitCode==UpDownHitCode.DownLeftArrow)?hitButtonState:otherButtonState));
				}
				else
				{
					_renderer.DrawButton (surface, _layout.UpRight,		UpDownParts.UpHorz,	((_hitCode==UpDownHitCode.UpRightArrow)?hitButtonState:otherButtonState));
					_renderer.DrawButton (surface, _layout.DownLeft,	UpDownParts.DownHorz,	((_hitCode==UpDownHitCode.DownLeftArrow)?hitButtonState:otherButtonState));
				}

				// Copies just the invalid rectangle from the buffer to the paint DC.
				surface.BitBlt (hdc, rect);
			}
			
			NativeMethods.EndPaint(m.HWnd, ref ps);
			m.Result = IntPtr.Zero;
		}

		/// <summary>
		/// Reporting the background as erased leaves WmPaint's fill of the client area as the only
		/// background painting.
		/// </summary>
		private void WmEraseBkgrd(ref Message m)
		{
			// Trap & quash so we don't always paint our entire EditWindow when there's no need.
			m.Result = new IntPtr(1);
		}
		
		private void WmNcPaint(ref Message m)
		{
			// Retrieve the Window's Device Context
			IntPtr hdc = NativeMethods.GetDCEx(m.HWnd, IntPtr.Zero, NativeMethods.DCX_WINDOW | NativeMethods.DCX_CACHE);

			// Create our double buffering surface.
			RectangleX windowRect	= NativeHelper.GetWindowBounds(m.HWnd);
			RectangleX clientRect	= NativeHelper.GetClientBounds(m.HWnd);
			// Both rectangles become window-relative, with windowRect at 0,0; a window at (100,50)
			// with its client at (102,50) gives clientRect an offset of (2,0), the inset made by
			// WmNcCalcSize.
			clientRect.Offset(-windowRect.X, -windowRect.Y);
			windowRect.Offset(-windowRect.X, -windowRect.Y);

			// Exclude the ClientRect from everying we draw (including hittest)
			NativeMethods.ExcludeClipRect (hdc, clientRect.Left, clientRect.Top, clientRect.Right, clientRect.Bottom);

			// Create the surface
			GDISurface surface = _renderer.GetSurface(windowRect.Size);
			// The surface draws into the window DC between Attach and Detach; the clip reset and
			// ReleaseDC must come after Detach.
			surface.Attach (hdc);

			// Paint the background image.
			_renderer.DrawBorder(surface, windowRect, UpDownStates.Normal);
			
			if (NativeMethods.IsWindowEnabled (m.HWnd))
				surface.FillRectangle (clientRect, _renderer.BkgrdBrush);
			else
				surface.FillRectangle (clientRect, _renderer.DisabledBkgrdBrush);
			
			// Detach the hdc since we're using it directly.
			surface.Detach (hdc);

			// Restore the clip region
			NativeMethods.SelectClipRgn (hdc, IntPtr.Zero);
			NativeMethods.ReleaseDC(m.HWnd, hdc);
			
			m.Result = IntPtr.Zero;
		}

		private void WmMouseMove (ref Message m)
		{
			base.WndProc (ref m);

			// WM_MOUSEMOVE carries client coordinates in LParam.
			PointX pt = NativeHelper.MAKEPOINTS (m.LParam);
			UpDownHitCode oldHit = _hitCode;
			_hitCode = _layout.HitTest(pt);
			// Repaints only when the cursor moves onto another arrow or off both.
			if (_hitCode != oldHit)
				Invalidate();

			// The first move after entering sets Hot, plus Pressed if the left button is already
			// held, as when dragging in from outside.
			if (_mouseState == MouseState.None)
			{
				_mouseState = MouseState.Hot;
				if ((NativeHelper.TOINT32(m.WParam) & NativeConstants.MK_LBUTTON) != 0)
					_mouseState |= MouseState.Pressed;
			}

			// Setup the Mouse-Leave trap.
			if (_mouseTrack == false)
			{
				// Without this request Hot would stay set after the cursor leaves, since no
				// WM_MOUSELEAVE would arrive.
				NativeMethods.TRACKMOUSEEVENT tme = new NativeMethods.TRACKMOUSEEVENT();
				tme.cbSize		= (uint)System.Runtime.InteropServices.Marshal.SizeOf(typeof(NativeMethods.TRACKMOUSEEVENT));
				tme.hwndTrack	= m.HWnd;
				tme.dwFlags		= NativeConstants.TME_LEAVE;
				tme.dwHoverTime	= 0;
				NativeMethods.TrackMouseEvent (ref tme);
				_mouseTrack = true;
			}
		}

		private void WmLButtonDown (ref Message m)
		{
			// Set on both down and double-click; Hot is left as it was.
			_mouseState |= MouseState.Pressed;
			base.WndProc (ref m);
		}

		private void WmLButtonUp (ref Message m)
		{
			// Clears only Pressed, so the button falls back to Hot while the cursor stays over it.
			_mouseState &= (~MouseState.Pressed);
			base.WndProc (ref m);
		}
		
		private void WmMouseLeave (ref Message m)
		{
			// Resets all mouse state and the tracking flag, so the next move starts fresh, then
			// repaints both buttons unhighlighted.
			_mouseState = MouseState.None;
			_mouseTrack = false;
			_hitCode = UpDownHitCode.NoWhere;
			Invalidate();
		}
		
		private void SmUpdateFrame (ref Message m)
		{
			UpdateBounds();
			m.Result = IntPtr.Zero;
		}

		#endregion

		#region Overrides

		protected override void Dispose(bool disposing)
		{
			if (disposing && !IsDisposed)
			{
				_renderer = null;
				_layout = null;
			}
			base.Dispose (disposing);
		}

		protected override void InitializeControl(IntPtr handle)
		{
			base.InitializeControl (handle);

			//Get parent
			IntPtr parentHWND	= NativeMethods.GetParent (handle);
			// Control.FromHandle returns null for a parent that no WinForms control wraps, which
			// keeps the 2-pixel inset.
			Control realParent	= Control.FromHandle (parentHWND);

			if (realParent != null && realParent is DateTimePicker)
				_isDatePicker	= true;

			_style	= NativeHelper.GetWindowLongInt (handle, NativeConstants.GWL_STYLE);

			// The orientation is fixed for the extender's lifetime; later changes to UDS_HORZ are
			// not picked up.
			if ((_style & NativeConstants.UDS_HORZ) == 0)
			{
				_layout = new UpDownLayout(UpDownType.Vertical);
			}
			else
			{
				_layout = new UpDownLayout(UpDownType.Horizontal);
			}

			// A visible window updates its bounds now; a hidden one defers the update through the
			// posted message.
			if (NativeMethods.IsWindowVisible (handle))
				UpdateBounds ();
			else
				NativeMethods.PostMessageW (handle, NativeConstants.TELSANEXWARE_UPDOWN_UPDATEBOUNDS, 0, 0);
		}
		
		protected override void RestoreControl(IntPtr handle)
		{
			base.RestoreControl (handle);

			// When hidden, the window is only invalidated instead of updating its bounds.
			if (NativeMethods.IsWindowVisible (handle))
				UpdateBounds ();
			else
				Invalidate ();
		}

		#endregion
	}
	#endregion
}
