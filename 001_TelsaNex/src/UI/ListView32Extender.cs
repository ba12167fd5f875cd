/*
 * Themes a native list view window by pushing the renderer's background and text colours into it
 * with list view messages and by drawing its border in the non-client area. The window styles are
 * read once when the control is initialized, and they then decide both the non-client border width
 * and how the border is painted. A reflected custom draw notification is answered with a fixed
 * result.
 */
using System;
using System.Windows.Forms;
using TelsaNex.VisualStyler.Hook;
using TelsaNex.Drawing;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;

namespace TelsaNex.UI
{
	using WM = NativeMethods.WM;

	sealed class ListView32Extender : ScrollableControl32Extender, IPaletteControl
	{
		const int SM_REFLECT_NMCUSTOMDRAW = 0x9400;
		const uint WM_SYSCOLORCHANGE = 0x0015;

		IListViewRenderer _renderer;
		/// <summary>
		/// Cached in InitializeControl; the layout and border code read these copies, not the live
		/// styles.
		/// </summary>
		int _style, _exStyle;

		public ListView32Extender(IntPtr hWnd)
			: base(hWnd, new ScrollableControlLayout())
		{}

		protected override void WndProc(ref Win32ExtenderControl.Message m)
		{
			switch (m.Msg)
			{
				case SM_REFLECT_NMCUSTOMDRAW:
					SmReflectNmCustomDraw(ref m);
					break;
				default:
					base.WndProc(ref m);
					break;
			}
		}
		void SmReflectNmCustomDraw(ref Win32ExtenderControl.Message m)
		{
			m.Result = new IntPtr(0x01000000);
		}

		public override object Renderer
		{
			get { return _renderer; }
			set
			{
				_renderer = (IListViewRenderer)value;
				base.Renderer = value;
			}
		}

		void IPaletteControl.UpdateControlColors()
		{
			UpdateControlColors();
		}

		void IPaletteControl.RestoreControlColors()
		{}

		protected override void Dispose(bool disposing)
		{
			if (disposing && !IsDisposed)
			{
				_renderer = null;
			}
			base.Dispose(disposing);
		}

		protected override void InitializeControl(IntPtr handle)
		{
			base.InitializeControl(handle);
			_style = NativeHelper.GetWindowLongInt(handle, GWL.STYLE);
			_exStyle = NativeHelper.GetWindowLongInt(handle, GWL.EXSTYLE);
			UpdateControlColors();
			// Posted rather than sent, so the list view handles it after initialization returns,
			// ahead of the repaint that Invalidate queues.
			NativeMethods.PostMessageW(handle, WM_SYSCOLORCHANGE, 0, 0);
			Invalidate();
		}

		private void UpdateControlColors()
		{
			if (IsHandleCreated)
			{
				// The text background uses the control background colour, so item text has no
				// separate band behind it.
				NativeMethods.SendMessageW(Handle, ListViewMessage.LVM_SETBKCOLOR, 0, _renderer.BackColor.Value);
				NativeMethods.SendMessageW(Handle, ListViewMessage.LVM_SETTEXTCOLOR, 0, _renderer.TextColor.Value);
				NativeMethods.SendMessageW(Handle, ListViewMessage.LVM_SETTEXTBKCOLOR, 0, _renderer.BackColor.Value);
			}
		}

		protected override void OnNcCalcLayout(IScrollableControlLayout layout)
		{
			base.OnNcCalcLayout(layout);
			// A client or static edge gives a themed border of the renderer's width; a plain
			// WS_BORDER gives one pixel, matching the black frame OnNcPaint draws; otherwise there
			// is no border.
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
				_renderer.DrawBorder(surface, bounds, ListViewStates.Normal);
			else if ((_style & WindowStyle.WS_BORDER) != 0)
				surface.DrawRectangle(bounds, GDIColor.Black);
			base.OnNcPaint(surface, bounds, region);
		}
	}
}
