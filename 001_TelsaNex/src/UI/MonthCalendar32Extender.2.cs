/*
 * Draws skinned previous and next arrow buttons over the native month calendar's own buttons, and
 * leaves the rest of the calendar to the native control. Each intercepted message is also passed
 * to the default handler, so this class only adds drawing. WmSize keeps the button rectangles in
 * MonthCalendarLayout current. WmMouseMove stores in _hitCode which button the cursor is over. The
 * button-down and button-up handlers use that stored code to redraw just that button, pressed or
 * normal, through a DC taken with GetDC.
 */
using System;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;
using TelsaNex.Drawing;
using Win32ExtenderControl = TelsaNex.UI.Win32SubclassedWindow;
using Message = TelsaNex.UI.Win32SubclassedWindow.Message;

namespace TelsaNex.UI
{
	internal sealed class MonthCalendar32Extender : Win32ExtenderControl
	{
		private const int DEFAULT_BUTTON_MARGINS = 7;
		IMonthCalendarRenderer _renderer;
		MonthCalendarLayout _layout;
		/// <summary>
		/// Holds the Pressed flag from a button-down until the next button-up.
		/// </summary>
		MouseState _mouseState;
		/// <summary>
		/// Holds the hit-test result of the latest mouse move. Button messages use it rather than
		/// testing their own coordinates.
		/// </summary>
		UpDownHitCode _hitCode;

		//==========================================================================
		public MonthCalendar32Extender(IntPtr hWnd)
			:base(hWnd)
		{
			_layout = new MonthCalendarLayout();
		}

		#region Message Handlers
		//==========================================================================
		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				case 15: WmPaint(ref m); break;
				case 5: WmSize(ref m); break;
				case 512: WmMouseMove(ref m); break;
				case 514: WmLButtonUp(ref m); break;
				case 513: WmLButtonDown(ref m); break;
				// Both 513 and 515 lead to WmLButtonDown, so either message draws the pressed
				// state.
				case 515: WmLButtonDown(ref m); break;
				default:
					base.WndProc(ref m);
					break;
			}
		}

		//==========================================================================
		private void WmPaint(ref Message m)
		{
			// The native calendar paints first, and the skinned buttons are then drawn over its
			// output.
			base.WndProc(ref m);

			GDISurface surface = ((IRendererContext)_renderer).GetSurface(_layout.Bounds.Size);
			DrawControl(surface);
		}

		//==========================================================================
		private void WmSize(ref Message m)
		{
			// layout up/down buttons
			if (NativeHelper.TOINT32(m.WParam) == 0/*SIZE_RESTORED*/)
			{
				PointX size = NativeHelper.MAKEPOINTS(m.LParam);
				// A zero or negative size leaves the previous layout in place.
				if (size.X > 0 && size.Y > 0)
				{
					// Header height scales with client height. For example, with size.Y 200: 0.174
					// * 200 = 34.8, truncated to 34, minus 2 gives 32.
					_layout.HeaderHeight =  (int)(0.174f * size.Y) - 2;
					_layout.PerformLayout(new RectangleX(size));
				}
			}
			base.WndProc(ref m);
		}

		//==========================================================================
		private void WmMouseMove(ref Message m)
		{
			base.WndProc(ref m);

			PointX cursorPos = NativeHelper.MAKEPOINTS(m.LParam);
			_hitCode = _layout.HitTest(cursorPos);
		}

		//==========================================================================
		private void WmLButtonDown(ref Message m)
		{
			base.WndProc(ref m);

			_mouseState |= MouseState.Pressed;

			// A press away from both buttons changes only the flag, and nothing is redrawn.
			if (_hitCode != UpDownHitCode.NoWhere)
			{
				// redraw button
				RedrawControl(_hitCode, UpDownButtonStates.Pressed);
			}
		}

		//==========================================================================
		private void WmLButtonUp(ref Message m)
		{
			base.WndProc(ref m);

			_mouseState &= ~MouseState.Pressed;

			if (_hitCode != UpDownHitCode.NoWhere)
			{
				// redraw button
				RedrawControl(_hitCode, UpDownButtonStates.Normal);
			}
		}
		#endregion

		#region Public Interface
		//==========================================================================
		public override object Renderer
		{
			get {  return _renderer; }
			set
			{
				_renderer = (IMonthCalendarRenderer)value;
				base.Renderer = value;
			}
		}
		#endregion

		// cleanup
		//==========================================================================
		protected override void Dispose(bool disposing)
		{
			if (disposing && !IsDisposed)
			{
				_layout = null; _renderer = null;
			}
			base.Dispose(disposing);
		}

		#region Window Extender
		//==========================================================================
		protected override void InitializeControl(IntPtr handle)
		{
			base.InitializeControl(handle);

			bool isVista = Platform.IsWinVistaPlus;
		}
		#endregion

		#region Paint
		//==========================================================================
		private void DrawControl(GDISurface surface)
		{
			// A DC from GetDC is used because this drawing happens after the native paint has
			// returned, and it must be released with ReleaseDC below.
			IntPtr hDC = NativeMethods.GetDC(Handle);

			// draw up/down arrows
			RectangleX clipBounds = _layout.LeftButton;
			RectangleX buttonRect = _layout.LeftButton;
			// The cleared and blitted area is the button grown by DEFAULT_BUTTON_MARGINS. A band
			// around the button is refilled with the background brush, while the button itself
			// draws at its own rectangle.
			clipBounds.Inflate(DEFAULT_BUTTON_MARGINS);
			surface.FillRectangle(clipBounds, _renderer.BkgrdBrush);
			_renderer.DrawPrevButton(surface, buttonRect, UpDownButtonStates.Normal);
			surface.BitBlt(hDC, clipBounds);

			clipBounds = _layout.RightButton;
			buttonRect = _layout.RightButton;
			clipBounds.Inflate(DEFAULT_BUTTON_MARGINS);
			surface.FillRectangle(clipBounds, _renderer.BkgrdBrush);
			_renderer.DrawNextButton(surface, buttonRect, UpDownButtonStates.Normal);
			surface.BitBlt(hDC, clipBounds);

			NativeMethods.ReleaseDC(Handle, hDC);
		}

		//==========================================================================
		private void RedrawControl(UpDownHitCode hitCode, UpDownButtonStates state)
		{
			IntPtr hDC = NativeMethods.GetDC(Handle);

			// draw up/down arrows
			GDISurface surface = ((IRendererContext)_renderer).GetSurface(_layout.Bounds.Size);
			RectangleX rect;
			// Any hit code other than DownLeftArrow is treated as the right button.
			if (hitCode == UpDownHitCode.DownLeftArrow)
				rect = _layout.LeftButton;
			else
				rect = _layout.RightButton;

			rect.Inflate(DEFAULT_BUTTON_MARGINS);
			surface.FillRectangle(rect, _renderer.BkgrdBrush);
			if (hitCode == UpDownHitCode.DownLeftArrow)
				_renderer.DrawPrevButton(surface, _layout.LeftButton, state);
			else
				_renderer.DrawNextButton(surface, _layout.RightButton, state);

			surface.BitBlt(hDC, rect);
			NativeMethods.ReleaseDC(Handle, hDC);
		}
		#endregion
	}
}
