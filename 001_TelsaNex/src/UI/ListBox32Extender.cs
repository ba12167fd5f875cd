/*
 * Themes a native list box by answering its reflected colour request with the renderer's colours
 * and brush, and by drawing a themed or plain border in the non-client area, sized from styles
 * cached at initialization. It also keeps the WS_VSCROLL and WS_HSCROLL style bits in step with
 * whether each scroll bar has anything to scroll, and it recomputes bounds when a bar appears or
 * disappears.
 */
using System;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using TelsaNex.VisualStyler.Hook;
using TelsaNex.VisualStyles;
using TelsaNex.Drawing;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
	using WM = NativeMethods.WM;

	sealed class ListBox32Extender : ScrollableControl32Extender
	{
		const int SM_REFLECT_CTLCOLORLISTBOX = 0x9134;

		IListBoxRenderer _renderer;
		int _style, _exStyle;

		public ListBox32Extender(IntPtr hWnd)
			: base(hWnd, new ScrollableControlLayout())
		{}

		protected override void WndProc(ref Win32ExtenderControl.Message m)
		{
			switch (m.Msg)
			{
				case SM_REFLECT_CTLCOLORLISTBOX:
					SmReflectCtlColorListBox(ref m);
					break;
				default:
					base.WndProc(ref m);
					break;
			}
		}

		public override object Renderer
		{
			get { return _renderer; }
			set
			{
				_renderer = (IListBoxRenderer)value;
				base.Renderer = value;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && !IsDisposed)
			{
				_renderer = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// WParam is the list box's device context; the returned brush paints its background and
		/// belongs to the renderer, so it is neither created nor freed here.
		/// </summary>
		void SmReflectCtlColorListBox(ref Win32ExtenderControl.Message m)
		{
			IntPtr hDc = m.WParam;
			// A disabled list box gets only the disabled background colour and brush; its text
			// colour is left as it is.
			if (!NativeMethods.IsWindowEnabled(Handle))
			{
				NativeMethods.SetBkColor(hDc, _renderer.DisabledBackColor.Value);
				m.Result = _renderer.DisabledBkgrdBrush.Handle;
			}
			else
			{
				NativeMethods.SetTextColor(hDc, _renderer.TextColor.Value);
				NativeMethods.SetBkColor(hDc, _renderer.BackColor.Value);
				m.Result = _renderer.BkgrdBrush.Handle;
			}
		}

		protected override void InitializeControl(IntPtr handle)
		{
			base.InitializeControl(handle);
			_style = NativeHelper.GetWindowLongInt(handle, GWL.STYLE);
			_exStyle = NativeHelper.GetWindowLongInt(handle, GWL.EXSTYLE);
		}

		protected override void OnNcCalcLayout(IScrollableControlLayout layout)
		{
			base.OnNcCalcLayout(layout);
			// Same rule as the border drawing below: edge styles take the renderer's border size,
			// and a plain WS_BORDER takes one pixel.
			if ((_exStyle & (WindowExStyle.WS_EX_CLIENTEDGE | WindowExStyle.WS_EX_STATICEDGE)) != 0)
				layout.BorderWidth = _renderer.BorderSize;
			else if ((_style & WindowStyle.WS_BORDER) != 0)
				layout.BorderWidth = 1;
			else
				layout.BorderWidth = 0;
		}

		protected override void OnNcPaint(GDISurface surface, RectangleX bounds, IntPtr region)
		{
			if ((_exStyle & (WindowExStyle.WS_EX_CLIENTEDGE | WindowExStyle.WS_EX_STATICEDGE)) != 0)
				_renderer.DrawBorder(surface, bounds, ListBoxStates.Normal);
			else if ((_style & WindowStyle.WS_BORDER) != 0)
				surface.DrawRectangle(bounds, GDIColor.Black);
			base.OnNcPaint(surface, bounds, region);
		}

		protected override void OnScroll(IScrollBarLayout scrollBar)
		{
			// Nothing is changed while IsScrolling is set.
			if (!IsScrolling)
			{
				int style = NativeHelper.GetWindowLongInt(Handle, GWL.STYLE);
				// A bar is needed only when PagePos is below Maximum: with Maximum 100, a PagePos
				// of 40 keeps it visible and a PagePos of 100 hides it.
				bool visible = scrollBar.PagePos < scrollBar.Maximum;
				if (visible != scrollBar.Visible)
				{
					scrollBar.Visible = visible;
					int mask = (scrollBar.Type == ScrollBarType.Vertical ? WindowStyle.WS_VSCROLL : WindowStyle.WS_HSCROLL);
					if (visible)
						style |= mask;
					else
						style &= ~mask;
					// The style bit is written first, so UpdateBounds recomputes the non-client
					// layout with the bar added or removed; nothing happens when the visibility
					// already matches.
					NativeHelper.SetWindowLong(Handle, GWL.STYLE, style);
					UpdateBounds();
				}
			}
		}
	}
}
