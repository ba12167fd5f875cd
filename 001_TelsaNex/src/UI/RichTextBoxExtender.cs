/*
 * Skins a RichTextBox through an IRichTextBoxRenderer, taking over its border and scroll bars via
 * the scrollable-control base and remapping its colours. The fore and back colours captured at
 * construction are the originals: UpdateControlColors maps the system colours among them to the
 * renderer's palette, and RestoreControlColors writes them back. The back colour is applied with
 * EM_SETBKGNDCOLOR rather than through BackColor. Scroll-bar visibility is kept in the window's
 * WS_VSCROLL and WS_HSCROLL bits, which OnNcCalcLayout reads back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using TelsaNex.Drawing;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;

namespace TelsaNex.UI
{
	internal sealed class RichTextBoxExtender : ScrollableControlExtender, IPaletteControl
	{
		private IRichTextBoxRenderer _renderer;
		private RichTextBox _control;
		/// <summary>
		/// Original colours from construction; nothing here updates them, so later changes to
		/// BackColor or ForeColor are not seen by the mapping.
		/// </summary>
		private Color _backColor;
		private Color _foreColor;

		public RichTextBoxExtender(RichTextBox control) : base(control, new ScrollableControlLayout())
		{
			_control = control;
			_backColor = _control.BackColor;
			_foreColor = _control.ForeColor;
		}

		/// <summary>
		/// In design mode a mouse-down still gets normal handling. Non-client mouse messages, moves
		/// and button-up skip both the extender and the control and go straight to the default
		/// window procedure.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			if (DesignMode)
			{
				switch (m.Msg)
				{
					case NativeMethods.WM_LBUTTONDOWN:
						break;
					case NativeMethods.WM_NCMOUSEMOVE:
					case NativeMethods.WM_NCLBUTTONDOWN:
					case NativeMethods.WM_NCLBUTTONUP:
					case NativeMethods.WM_NCLBUTTONDBLCLK:
					case NativeMethods.WM_NCRBUTTONDOWN:
					case NativeMethods.WM_NCRBUTTONUP:
					case NativeMethods.WM_MOUSEMOVE:
					case NativeMethods.WM_LBUTTONUP:
						DefWndProc(ref m);
						return;
				}
			}

			switch (m.Msg)
			{
				case NativeMethods.WM_ENABLE:
					WmEnable(ref m);
					break;
				default:
					base.WndProc(ref m);
					break;
			}
		}

		/// <summary>
		/// Colours are mapped again because the enabled and disabled states use different renderer
		/// colours.
		/// </summary>
		private void WmEnable(ref Message m)
		{
			base.WndProc(ref m);
			UpdateControlColors();
			Invalidate();
		}

		public override object Renderer
		{
			get { return _renderer; }
			set
			{
				_renderer = (IRichTextBoxRenderer)value;
				base.Renderer = value;
			}
		}

		public override void Refresh()
		{
			base.Refresh();

			if (IsExtended)
				UpdateControlColors();
		}

		void IPaletteControl.UpdateControlColors()
		{
			UpdateControlColors();
		}

		void IPaletteControl.RestoreControlColors()
		{
			RestoreControlColors();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && !IsDisposed)
			{
				_control = null;
				_renderer = null;
			}
			base.Dispose(disposing);
		}

		protected override void InitializeControl(IntPtr handle)
		{
			base.InitializeControl(handle);
			UpdateNCMetrics();
			UpdateControlColors();
		}

		protected override void RestoreControl(IntPtr handle)
		{
			base.RestoreControl(handle);
			UpdateNCMetrics();
			RestoreControlColors();
			Invalidate();
		}

		private void UpdateControlColors()
		{
			GDIColor foreColor = new GDIColor(_foreColor);
			GDIColor backColor = new GDIColor(_backColor);

			// WindowText and Window map to the renderer's own text and back colours. Other system
			// colours map through the renderer's system table, and custom colours are left alone.
			if (_control.Enabled)
			{
				if (foreColor.ColorIndex == KnownColor.WindowText)
					_control.ForeColor = _renderer.TextColor.ToColor();
				else if (foreColor.IsSystemColor)
					_control.ForeColor = ((IRendererContext)_renderer).GetSystemColor(foreColor.ColorIndex).ToColor();

				if (backColor.ColorIndex == KnownColor.Window)
					NativeMethods.SendMessageW(this.Handle, NativeMethods.EM_SETBKGNDCOLOR, 0, _renderer.BackColor.Value);
				else if (backColor.IsSystemColor)
					NativeMethods.SendMessageW(this.Handle, NativeMethods.EM_SETBKGNDCOLOR, 0, ((IRendererContext)_renderer).GetSystemColor(backColor.ColorIndex).Value);
			}
			else
			{
				// Disabled text always uses GrayText, whatever the original colour.
				_control.ForeColor = ((IRendererContext)_renderer).GetSystemColor(SystemColorIndex.GrayText).ToColor();
				if (backColor.ColorIndex == KnownColor.Window)
					NativeMethods.SendMessageW(this.Handle, NativeMethods.EM_SETBKGNDCOLOR, 0, _renderer.DisabledBackColor.Value);
				else if (backColor.IsSystemColor)
					NativeMethods.SendMessageW(this.Handle, NativeMethods.EM_SETBKGNDCOLOR, 0, ((IRendererContext)_renderer).GetSystemColor(backColor.ColorIndex).Value);
			}
		}

		private void RestoreControlColors()
		{
			if (this.IsHandleCreated)
			{
				_control.BackColor = _backColor;
				// The colour table still holds the skin's colours here, so the window colour is restored
				// as the system's own (wParam 1).
				GDIColor backColor = new GDIColor(_backColor);
				if (backColor.ColorIndex == KnownColor.Window)
					NativeMethods.SendMessageW(this.Handle, NativeMethods.EM_SETBKGNDCOLOR, 1, 0);
				else
					NativeMethods.SendMessageW(this.Handle, NativeMethods.EM_SETBKGNDCOLOR, 0, backColor.Value);
				_control.ForeColor = _foreColor;
			}
		}

		/// <summary>
		/// A bar counts as visible when PagePos is above zero, no greater than Maximum, and the
		/// range is not empty; for example, Minimum 0, Maximum 100 and PagePos 120 hides it. Style
		/// bits change only outside an active scroll, and the non-client area is then recomputed. A
		/// disabled control always disables the bar.
		/// </summary>
		protected override void OnScroll(IScrollBarLayout scrollBar)
		{
			bool visible = scrollBar.PagePos > 0 && scrollBar.PagePos <= scrollBar.Maximum && (scrollBar.Minimum != scrollBar.Maximum);

			if (!this.IsScrolling && (visible != scrollBar.Visible))
			{
				scrollBar.Visible = visible;

				int styleBit = (scrollBar.Type == ScrollBarType.Vertical) ? WindowStyles.WS_VSCROLL : WindowStyles.WS_HSCROLL;

				int styles = NativeHelper.GetWindowLongInt(Handle, GWL.STYLE);
				if (visible)
					styles |= styleBit;
				else
					styles &= ~styleBit;
				NativeHelper.SetWindowLong(Handle, GWL.STYLE, styles);

				UpdateNCMetrics();
			}
			scrollBar.Enabled = _control.Enabled ? visible : false;
		}

		/// <summary>
		/// Border widths must match what OnNcPaint draws: the renderer's size for Fixed3D, 1 pixel
		/// for FixedSingle, and none otherwise.
		/// </summary>
		protected override void OnNcCalcLayout(IScrollableControlLayout layout)
		{
			base.OnNcCalcLayout(layout);

			uint dwStyle = NativeHelper.GetWindowLongUInt(Handle, GWL.STYLE);
			layout.VScrollBar.Visible = ((dwStyle & (uint)WindowStyles.WS_VSCROLL) != 0);
			layout.HScrollBar.Visible = ((dwStyle & (uint)WindowStyles.WS_HSCROLL) != 0);

			if (_control.BorderStyle == BorderStyle.Fixed3D)
				layout.BorderWidth = _renderer.BorderSize;
			else if (_control.BorderStyle == BorderStyle.FixedSingle)
				layout.BorderWidth = 1;
			else
				layout.BorderWidth = 0;
		}

		protected override void OnNcPaint(GDISurface surface, RectangleX bounds, IntPtr region)
		{
			if (_control.BorderStyle == BorderStyle.Fixed3D)
				_renderer.DrawBorder(surface, bounds, RichTextBoxStates.Normal);
			else if (_control.BorderStyle == BorderStyle.FixedSingle)
				surface.DrawRectangle(bounds, GDIColor.Black);

			base.OnNcPaint(surface, bounds, region);
		}
	}
}
