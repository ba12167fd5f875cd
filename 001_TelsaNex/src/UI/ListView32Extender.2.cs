/*
 * Lets a renderer colour and border a native list view while the native control keeps drawing its
 * own items. InitializeControl caches the window style and extended style, pushes the renderer's
 * colours into the control, and then asks it to repaint. The cached style bits decide both the
 * border width reserved during non-client layout and how that border is painted, so those two
 * methods stay consistent. The renderer must be assigned before the handle is initialized.
 */
using System;
using TelsaNex.UI;
using TelsaNex.UI.Interop;
using TelsaNex.Drawing;
using TelsaNex.VisualStyles;

namespace TelsaNex.UI
{
	internal sealed class ListView32Extender : ScrollableControl32Extender, IPaletteControl
	{
		// Fields
		private IListViewRenderer _renderer;
		private int _style;
		private int _exStyle;


		// Constructor
		public ListView32Extender(IntPtr hWnd) : base(hWnd, new ScrollableControlLayout())
		{ }

		protected override void WndProc(ref Win32ExtenderControl.Message m)
		{
			switch (m.Msg)
			{
				// Answered with a fixed result and not passed to the base procedure.
				case 0x9400:
					SmReflectNmCustomDraw(ref m);
					break;
				default:
					base.WndProc(ref m);
					break;
			}
		}

		private void SmReflectNmCustomDraw(ref Win32ExtenderControl.Message m)
		{
			m.Result = new IntPtr(0x1000000);
		}

		// Properties
		public override object Renderer
		{
			get { return _renderer; }
			set
			{
				_renderer = (IListViewRenderer)value;
				base.Renderer = value;
			}
		}

		#region IPaletteControl Members
		void IPaletteControl.UpdateControlColors()
		{
			this.UpdateControlColors();
		}

		void IPaletteControl.RestoreControlColors()
		{ }

		#endregion



		protected override void Dispose(bool disposing)
		{
			if (disposing && !this.IsDisposed)
			{
				_renderer = null;
			}
			base.Dispose(disposing);
		}

		protected override void InitializeControl(IntPtr handle)
		{
			base.InitializeControl(handle);

			_style = NativeHelper.GetWindowLongInt(
				handle, NativeMethods.GWL_STYLE);
			_exStyle = NativeHelper.GetWindowLongInt(
				handle, NativeMethods.GWL_EXSTYLE);

			this.UpdateControlColors();

			// Posted, not sent, so the control handles the colour change after initialization
			// returns.
			NativeMethods.PostMessageW(handle, NativeMethods.WM_SYSCOLORCHANGE, 0, 0);
			this.Invalidate();
		}

		private void UpdateControlColors()
		{
			if (this.IsHandleCreated)
			{
				NativeMethods.SendMessageW(
					this.Handle, NativeMethods.LVM_SETBKCOLOR, 0, _renderer.BackColor.Value);
				NativeMethods.SendMessageW(
					this.Handle, NativeMethods.LVM_SETTEXTCOLOR, 0, _renderer.TextColor.Value);
				NativeMethods.SendMessageW(
					this.Handle, NativeMethods.LVM_SETTEXTBKCOLOR, 0, _renderer.BackColor.Value);
			}
		}

		protected override void OnNcCalcLayout(IScrollableControlLayout layout)
		{
			base.OnNcCalcLayout(layout);
			// An edge style takes the renderer's border size, a plain WS_BORDER reserves 1 pixel,
			// and anything else reserves none; OnNcPaint follows the same order.
			if ((_exStyle & (NativeMethods.WS_EX_CLIENTEDGE | NativeMethods.WS_EX_STATICEDGE)) != 0)
				layout.BorderWidth = _renderer.BorderSize;
			else if ((_style & NativeMethods.WS_BORDER) != 0)
				layout.BorderWidth = 1;
			else
				layout.BorderWidth = 0;
		}

		protected override void OnNcPaint(GDISurface surface, RectangleX bounds, IntPtr region)
		{
			if ((_exStyle & (NativeMethods.WS_EX_CLIENTEDGE | NativeMethods.WS_EX_STATICEDGE)) != 0)
			{
				_renderer.DrawBorder(surface, bounds, ListViewStates.Normal);
			}
			else if ((_style & NativeMethods.WS_BORDER) != 0)
			{
				surface.DrawRectangle(bounds, GDIColor.Black);
			}
			base.OnNcPaint(surface, bounds, region);
		}
	}
}
