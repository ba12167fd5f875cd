/*
 * Skins a native size-box window by painting it through the renderer's DrawSizeBox and suppressing
 * the default background erase. Every point is reported as the bottom-right sizing border, so
 * dragging anywhere on the box resizes the window from that corner. Renderer must hold an
 * IScrollableControlRenderer before the first paint.
 */
using System;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;
using TelsaNex.Drawing;
using Win32ExtenderControl = TelsaNex.UI.Win32SubclassedWindow;
using Message = TelsaNex.UI.Win32SubclassedWindow.Message;

namespace TelsaNex.UI
{
	internal sealed class SizeBox32Renderer : Win32ExtenderControl
	{
		IScrollableControlRenderer _renderer;

		//==========================================================================
		public SizeBox32Renderer(IntPtr hWnd)
			:base(hWnd)
		{
		}

		#region Message Handlers
		//==========================================================================
		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				case 15: WmPaint(ref m); break;
				case 20: WmEraseBkgrd(ref m); break;
				case 132: WmNcHitTest(ref m); break;
				default:
					base.WndProc(ref m);
					break;
			}
		}

		//==========================================================================
		private void WmPaint(ref Message m)
		{
			NativeMethods.PAINTSTRUCT ps;
			IntPtr hDC = NativeMethods.BeginPaint(m.HWnd, out ps);
			// An empty update rectangle skips drawing, but EndPaint still runs so that it pairs
			// with BeginPaint.
			if (NativeHelper.ToRectangle(ps.rcPaint).IsValid)
			{
				RectangleX clientRect = NativeHelper.GetClientRect(m.HWnd);
				GDISurface surface = ((IRendererContext)_renderer).GetSurface(clientRect.Size);
				// The surface is attached to the paint DC, so DrawSizeBox draws straight onto the
				// window with no offscreen copy.
				surface.Attach(hDC);
				_renderer.DrawSizeBox(surface, clientRect, SizeBoxStyle.RightAlign);
				surface.Detach(hDC);
			}
            NativeMethods.EndPaint(m.HWnd, ref ps);
			m.Result = IntPtr.Zero;
		}

		//==========================================================================
		private void WmEraseBkgrd(ref Message m)
		{
			// Returning 1 stops the default erase, because the paint covers the client area
			// itself.
			m.Result = new IntPtr(1);
		}

		//==========================================================================
		private void WmNcHitTest(ref Message m)
		{
			m.Result = new IntPtr(17/*HTBOTTOMRIGHT*/);
		}
		#endregion

		#region Public Interface
		//==========================================================================
		public override object Renderer
		{
			get {  return _renderer; }
			set
			{
				// The cast throws InvalidCastException for any other renderer type.
				_renderer = (IScrollableControlRenderer)value;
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
				_renderer = null;
			}
			base.Dispose(disposing);
		}

		#region Window Extender
		//==========================================================================
		protected override void InitializeControl(IntPtr handle)
		{
			base.InitializeControl(handle);
		}
		#endregion
	}
}
