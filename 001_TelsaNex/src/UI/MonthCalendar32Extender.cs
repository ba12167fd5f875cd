/*
 * Lets the native month calendar paint itself, then draws over its previous and next buttons with
 * the renderer's look. WM_SIZE rebuilds the button layout from the new client size, and each mouse
 * move records which button lies under the cursor. A button press or release redraws just that
 * button as pressed or normal.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms;

using TelsaNex.Drawing;
using TelsaNex.VisualStyles;
using TelsaNex.UI.Interop;
		
namespace TelsaNex.UI
{
	internal sealed class MonthCalendar32Extender : Win32ExtenderControl
	{
		#region Constants

		/// <summary>
		/// Pixels by which a button rectangle is inflated before its background is filled and
		/// copied, so the native arrow around the drawn button is covered.
		/// </summary>
		private const int	DEFAULT_BUTTON_MARGINS = 7;
		private const int	SIZE_RESTORED = 0;
		#endregion 

		#region Fields

		private IMonthCalendarRenderer	_renderer;
		private MonthCalendarLayout			_layout;
		private MouseState						_mouseState;
		private UpDownHitCode 					_hitCode;

		#endregion // Fields

		#region Constructors

		public MonthCalendar32Extender(IntPtr hWnd)
			: base(hWnd)
		{
			_layout			= new MonthCalendarLayout();
		}

		#endregion // Constructors

		#region Win32ExtenderControl Overrides

		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
			case WinMessages.WM_PAINT:
				WmPaint(ref m);
				break;
			case WinMessages.WM_SIZE:
				WmSize(ref m);
				break;
			case WinMessages.WM_MOUSEMOVE:
				WmMouseMove(ref m);
				break;
			case WinMessages.WM_LBUTTONUP:
				WmLButtonUp(ref m);
				break;
			// A double click is handled like a press, so a fast second click still shows the
			// button pressed.
			case WinMessages.WM_LBUTTONDBLCLK:
				WmLButtonDown(ref m);
				break;
			case WinMessages.WM_LBUTTONDOWN:
				WmLButtonDown(ref m);
				break;
			default:
				base.WndProc (ref m);
				break;
			}
		}

		/// <summary>
		/// Default painting finishes first, so the buttons are drawn over the native output
		/// straight to a window DC.
		/// </summary>
		private void WmPaint(ref Message m)
		{
			base.WndProc (ref m);
			GDISurface	surface = ((IRendererContext)_renderer).GetSurface(_layout.Bounds.Size);
			DrawControl(surface);
		}

		private void WmSize(ref Message m)
		{
			// Only SIZE_RESTORED with a positive width and height rebuilds the layout. Other
			// resize kinds keep the last layout.
			if(NativeHelper.TOINT32(m.WParam) == SIZE_RESTORED)
			{
				PointX	pt = NativeHelper.MAKEPOINTS(m.LParam);
				if(pt.X > 0 && pt.Y > 0)
				{
					// For example, a client height of 150 gives (int)(26.1) - 2 = 24.
					_layout.HeaderHeight	= (int)(pt.Y * .174f) - 2;
					_layout.PerformLayout(new RectangleX(pt));
				}
			}
			base.WndProc (ref m);
		}

		/// <summary>
		/// The hit code changes only on mouse moves, so press and release use the button found by
		/// the last move.
		/// </summary>
		private void WmMouseMove(ref Message m)
		{
			base.WndProc (ref m);
			PointX loc		= NativeHelper.MAKEPOINTS(m.LParam);
			_hitCode			= _layout.HitTest(loc);
		}

		private void WmLButtonDown(ref Message m)
		{
			base.WndProc (ref m);
			_mouseState	|= MouseState.Pressed;
			if(_hitCode != UpDownHitCode.NoWhere)
				RedrawControl(_hitCode, UpDownButtonStates.Pressed);
		}

		private void WmLButtonUp(ref Message m)
		{
			base.WndProc (ref m);
			_mouseState	&= ~MouseState.Pressed;
			if(_hitCode != UpDownHitCode.NoWhere)
				RedrawControl(_hitCode, UpDownButtonStates.Normal);
		}

		#endregion

		#region WindowExtender Overrides

		public override object Renderer
		{
			get{return _renderer;}
			set
			{
				_renderer	= (IMonthCalendarRenderer)value;
				base.Renderer = value;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && !this.IsDisposed)
			{
				_layout		= null;
				_renderer	= null;
			}
			base.Dispose (disposing);
		}

		protected override void InitializeControl(IntPtr handle)
		{
			base.InitializeControl (handle);
		}

		#endregion

		#region Drawing

		/// <summary>
		/// For each button, fills the inflated rectangle, draws the button in its normal state at
		/// the uninflated rectangle, and copies the inflated area. The DC is released after both.
		/// </summary>
		private void DrawControl(GDISurface surface)
		{
			IntPtr hdc				= NativeMethods.GetDC(this.Handle);
			RectangleX rect		= _layout.LeftButton;
			RectangleX draw		= _layout.LeftButton;

			rect.Inflate(DEFAULT_BUTTON_MARGINS);
			surface.FillRectangle(rect, _renderer.BkgrdBrush);
			_renderer.DrawPrevButton(surface, draw, UpDownButtonStates.Normal);
			surface.BitBlt(hdc, rect);

			rect = _layout.RightButton;
			draw = _layout.RightButton;
			rect.Inflate(DEFAULT_BUTTON_MARGINS);
			surface.FillRectangle(rect, _renderer.BkgrdBrush);
			_renderer.DrawNextButton(surface, draw, UpDownButtonStates.Normal);
			surface.BitBlt(hdc, rect);

			NativeMethods.ReleaseDC(this.Handle, hdc);

		}

		/// <summary>
		/// Redraws one button: the left button for DownLeftArrow, and the right button for any
		/// other hit code.
		/// </summary>
		private void RedrawControl(UpDownHitCode hitCode, UpDownButtonStates state)
		{
			IntPtr hdc				= NativeMethods.GetDC(this.Handle);
			GDISurface surface	= ((IRendererContext)_renderer).GetSurface(_layout.Bounds.Size);
			RectangleX rect;

			if(hitCode == UpDownHitCode.DownLeftArrow)
				rect		= _layout.LeftButton;
			else
				rect		= _layout.RightButton;
			
			rect.Inflate(DEFAULT_BUTTON_MARGINS);
			surface.FillRectangle(rect, _renderer.BkgrdBrush);

			if(hitCode == UpDownHitCode.DownLeftArrow)
				_renderer.DrawPrevButton(surface, _layout.LeftButton, state);
			else
				_renderer.DrawNextButton(surface, _layout.RightButton, state);

			surface.BitBlt(hdc, rect);
			NativeMethods.ReleaseDC(this.Handle, hdc);
		}

		#endregion //Drawing
	}
}
