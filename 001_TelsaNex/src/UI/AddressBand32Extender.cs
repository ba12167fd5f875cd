/*
 * Replaces the painting of a native window, reached by its handle, with a flat fill in the rebar
 * renderer's background brush. Only WM_PAINT is intercepted and everything else goes to the base
 * window procedure, so the renderer must be set before the first paint.
 */
#region Using directives

using System;
using System.Drawing;

using TelsaNex.Drawing;
using TelsaNex.UI;
using TelsaNex.UI.Interop;

#endregion

namespace TelsaNex.UI
{
	internal sealed class AddressBand32Extender : Win32ExtenderControl
	{
		#region Class Data Members

		private IRebarRenderer	_renderer;

		#endregion

		public AddressBand32Extender(IntPtr hWnd) : base(hWnd) {}

		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				case NativeMethods.WM_PAINT:
					this.WmPaint(ref m);
					break;

				default:
					base.WndProc (ref m);
					break;
			}
		}

		private void WmPaint(ref Message m)
		{
			IntPtr		hDC = NativeMethods.BeginPaint(m.HWnd, out NativeMethods.PAINTSTRUCT ps);
			RectangleX	clip = NativeHelper.ToRectangle(ps.rcPaint);

			if (clip.IsValid)
			{
				RectangleX	client = NativeHelper.GetClientRect(m.HWnd);
				GDISurface		surface = ((IRendererContext)_renderer).GetSurface(client.Size);

				// The renderer's surface is attached directly to the paint DC, so the invalid
				// rectangle is filled on screen without an off-screen copy. The surface is
				// detached again before EndPaint.
				surface.Attach(hDC);
				surface.FillRectangle(clip, _renderer.BkgrdBrush);
				surface.Detach(hDC);
			}

			// EndPaint runs even when the update region is empty, so every BeginPaint is paired.
			NativeMethods.EndPaint(m.HWnd, ref ps);
			m.Result = IntPtr.Zero;
		}

		#region Control Properties

		public override object Renderer
		{
			get
			{
				return _renderer;
			}
			set
			{
				_renderer = (IRebarRenderer)value;
				base.Renderer = value;
			}
		}

		#endregion

		#region IDisposable Implementation

		protected override void Dispose(bool disposing)
		{
			if (disposing && !IsDisposed)
			{
				_renderer	= null;
			}

			base.Dispose(disposing);
		}

		#endregion
		#region NativeWindow Overrides

		protected override void InitializeControl(IntPtr handle)
		{
			base.InitializeControl(handle);
		}

		#endregion
	}
}
