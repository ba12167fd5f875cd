/*
 * Paints a native child dialog, such as a property sheet page inside a tab control, as a tab
 * page body from an ITabPageRenderer: its background erase and WM_PRINTCLIENT draw the body, its
 * WM_CTLCOLORDLG is answered with the renderer's background brush, and a child's request to paint
 * its parent's background (message 0x3900 carrying a PaintParentBkgrdEventArgs) draws the body
 * into the child's surface.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TelsaNex.Drawing;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;

namespace TelsaNex.UI
{
	internal sealed class TabPage32Extender : Win32ExtenderControl
	{
		private const int WM_ERASEBKGND = 0x0014;
		private const int WM_CTLCOLORDLG = 0x0136;
		private const int WM_PRINTCLIENT = 0x0318;
		private const int SM_PAINTPARENTBKGRD = 0x3900;

		private ITabPageRenderer _renderer;

		public TabPage32Extender(IntPtr hWnd) : base(hWnd) { }

		protected override void WndProc(ref Win32ExtenderControl.Message m)
		{
			switch (m.Msg)
			{
				case WM_ERASEBKGND:
					WmEraseBkgrd(ref m);
					break;
				case WM_PRINTCLIENT:
					if (m.WParam != IntPtr.Zero)
					{
						RectangleX client = NativeHelper.GetClientRect(Handle);
						GDISurface surface = _renderer.GetSurface(client.Size);
						_renderer.DrawBody(surface, client, client, TabBodyStates.Normal, TabAlignment.Top);
						surface.BitBlt(m.WParam, client);
					}
					m.Result = IntPtr.Zero;
					break;
				case WM_CTLCOLORDLG:
					m.Result = _renderer.BkgrdBrush.Handle;
					break;
				case SM_PAINTPARENTBKGRD:
					PaintParentBkgrdEventArgs e = ((GCHandle)m.LParam).Target as PaintParentBkgrdEventArgs;
					if (e != null)
						_renderer.DrawBody(e.Surface, NativeHelper.GetClientRect(Handle), e.Clip, TabBodyStates.Normal, TabAlignment.Top);
					m.Result = new IntPtr(1);
					break;
				default:
					base.WndProc(ref m);
					break;
			}
		}

		/// <summary>
		/// Only the clip box of the erase DC is drawn and copied.
		/// </summary>
		private void WmEraseBkgrd(ref Win32ExtenderControl.Message m)
		{
			NativeMethods.RECT clipBox;
			NativeMethods.GetClipBox(m.WParam, out clipBox);

			RectangleX target = NativeHelper.ToRectangle(clipBox);
			if (target.IsValid)
			{
				RectangleX client = NativeHelper.GetClientRect(m.HWnd);
				GDISurface surface = _renderer.GetSurface(client.Size);

				surface.SelectClip(target);
				_renderer.DrawBody(surface, client, target, TabBodyStates.Normal, TabAlignment.Top);
				surface.BitBlt(m.WParam, target);
			}
			m.Result = new IntPtr(1);
		}

		public override object Renderer
		{
			get { return _renderer; }
			set
			{
				_renderer = (ITabPageRenderer)value;
				base.Renderer = value;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && !IsDisposed)
				_renderer = null;
			base.Dispose(disposing);
		}
	}
}
