/*
 * Fills the background of the Explorer "up" band (Windows 8), reached by its handle, with the
 * rebar renderer's background brush, as AddressBand32Extender does for the address band. Custom
 * draw notifications of the band's button toolbar are left to the base class, which reflects them
 * to that toolbar's own extender.
 */
using System;
using TelsaNex.Drawing;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
	internal sealed class UpBand32Extender : Win32ExtenderControl
	{
		private IRebarRenderer _renderer;

		public UpBand32Extender(IntPtr hWnd) : base(hWnd) { }

		protected override void WndProc(ref Win32ExtenderControl.Message m)
		{
			if (m.Msg == NativeMethods.WM_PAINT)
				WmPaint(ref m);
			else
				base.WndProc(ref m);
		}

		private void WmPaint(ref Win32ExtenderControl.Message m)
		{
			NativeMethods.PAINTSTRUCT ps;
			IntPtr hDC = NativeMethods.BeginPaint(m.HWnd, out ps);
			RectangleX clip = NativeHelper.ToRectangle(ps.rcPaint);

			if (clip.IsValid)
			{
				RectangleX client = NativeHelper.GetClientRect(m.HWnd);
				GDISurface surface = ((IRendererContext)_renderer).GetSurface(client.Size);
				surface.Attach(hDC);
				surface.FillRectangle(clip, _renderer.BkgrdBrush);
				surface.Detach(hDC);
			}
			NativeMethods.EndPaint(m.HWnd, ref ps);
			m.Result = IntPtr.Zero;
		}

		public override object Renderer
		{
			get { return _renderer; }
			set
			{
				_renderer = (IRebarRenderer)value;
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
