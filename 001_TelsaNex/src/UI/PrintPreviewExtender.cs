/*
 * Skins a PrintPreviewControl: its scroll bars and frame are drawn with the renderer, and its
 * BackColor, when a system colour, is set to the palette colour of the same known colour. The
 * control sets its scroll ranges through the scroll-bar API, which the base class keeps in its
 * layouts, so OnScroll shows or hides each bar and its style bit as the range requires.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TelsaNex.Drawing;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
	internal sealed class PrintPreviewExtender : ScrollableControlExtender, IPaletteControl
	{
		private PrintPreviewControl _control;
		private IScrollableControlRenderer _renderer;
		private Color _backColor;

		public PrintPreviewExtender(PrintPreviewControl control) : base(control, new ScrollableControlLayout())
		{
			_control = control;
			_backColor = control.BackColor;
		}

		public override object Renderer
		{
			get { return _renderer; }
			set
			{
				_renderer = (IScrollableControlRenderer)value;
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
			UpdateControlColors();
			UpdateNCMetrics();
		}

		protected override void RestoreControl(IntPtr handle)
		{
			base.RestoreControl(handle);
			RestoreControlColors();
			UpdateNCMetrics();
		}

		private void UpdateControlColors()
		{
			if (_renderer.OverrideControlColors && _backColor.IsSystemColor)
				_control.BackColor = _renderer.GetSystemColor(_backColor.ToKnownColor()).ToColor();
		}

		private void RestoreControlColors()
		{
			if (_backColor.IsSystemColor)
				_control.BackColor = _backColor;
		}

		/// <summary>
		/// A bar is needed while its page starts inside the range; the style bit follows so the
		/// frame is recalculated with the bar added or removed.
		/// </summary>
		protected override void OnScroll(IScrollBarLayout scrollBar)
		{
			if (!IsScrolling)
			{
				bool visible = scrollBar.PagePos > 0 && scrollBar.PagePos <= scrollBar.Maximum;
				if (visible != scrollBar.Visible)
				{
					scrollBar.Visible = visible;

					int styleBit = scrollBar.Type == ScrollBarType.Vertical ? NativeMethods.WS_VSCROLL : NativeMethods.WS_HSCROLL;
					int style = NativeHelper.GetWindowLongInt(Handle, NativeMethods.GWL_STYLE);
					NativeHelper.SetWindowLong(Handle, NativeMethods.GWL_STYLE, visible ? style | styleBit : style & ~styleBit);
					UpdateNCMetrics();
				}
			}
		}

		protected override void OnNcCalcLayout(IScrollableControlLayout layout)
		{
			base.OnNcCalcLayout(layout);

			int style = NativeHelper.GetWindowLongInt(Handle, NativeMethods.GWL_STYLE);
			layout.VScrollBar.Visible = (style & NativeMethods.WS_VSCROLL) != 0;
			layout.HScrollBar.Visible = (style & NativeMethods.WS_HSCROLL) != 0;

			int exStyle = NativeHelper.GetWindowLongInt(Handle, NativeMethods.GWL_EXSTYLE);
			layout.BorderWidth = (exStyle & NativeMethods.WS_EX_CLIENTEDGE) != 0 ? SystemInformation.Border3DSize.Width : 0;
		}

		protected override void OnNcPaint(GDISurface surface, RectangleX bounds, IntPtr region)
		{
			int exStyle = NativeHelper.GetWindowLongInt(Handle, NativeMethods.GWL_EXSTYLE);
			if ((exStyle & NativeMethods.WS_EX_CLIENTEDGE) != 0)
				_renderer.DrawBorder(surface, bounds, SystemBorderStyle.ClientEdge);

			base.OnNcPaint(surface, bounds, region);
		}
	}
}
