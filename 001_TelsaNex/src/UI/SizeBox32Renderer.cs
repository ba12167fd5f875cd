/*
 * Paints a native size box window with the active renderer and reports every point in it as the
 * bottom-right sizing border. WM_PAINT draws into the BeginPaint DC through an attached surface,
 * and WM_ERASEBKGND is swallowed. All other messages go to the base procedure. The Renderer must
 * be set before painting.
 */
namespace TelsaNex.UI {
	using System;
	using Interop;
	using VisualStyles;
	using Drawing;

	/// <summary>
	/// SizeBox renderer for non-.NET Win32 applications.
	/// </summary>
	internal sealed class SizeBox32Renderer : Win32ExtenderControl {
		private IScrollableControlRenderer _renderer;

		public SizeBox32Renderer(IntPtr hWnd) : base(hWnd) { }

		protected override void WndProc(ref Message m) {
			switch(m.Msg) {
				case NativeConstants.WM_PAINT:
					WmPaint(ref m);
					break;
				case NativeConstants.WM_ERASEBKGND:
					WmEraseBkgrd(ref m);
					break;
				case NativeConstants.WM_NCHITTEST:
					WmNcHitTest(ref m);
					break;
				default:
					base.WndProc(ref m);
					break;
			}
		}

		/// <summary>
		/// There is no off-screen copy: the surface is attached to the screen DC, and the box is
		/// drawn right-aligned across the client area.
		/// </summary>
		private void WmPaint(ref Message m) {
			// When wParam is NULL, the application must call the BeginPaint or GetDC function to retrieve the HDC.
			NativeMethods.PAINTSTRUCT ps;
			IntPtr dc = NativeMethods.BeginPaint(m.HWnd, out ps);

			if(ps.rcPaint.ToRectangle().IsValid) {
				RectangleX paint = NativeHelper.GetClientRect(m.HWnd);
				GDISurface surface = _renderer.GetSurface(paint.Size);
				surface.Attach(dc);
				_renderer.DrawSizeBox(surface, paint, SizeBoxStyle.RightAlign);
				surface.Detach(dc);
			}
			NativeMethods.EndPaint(m.HWnd, ref ps);

			// Message is processed
			m.Result = IntPtr.Zero;
		}

		private void WmEraseBkgrd(ref Message m) {
			// We cover the background in WmPaint()
			// Message is processed
			m.Result = new IntPtr(1);
		}

		/// <summary>
		/// HTBOTTOMRIGHT is returned for every point, whatever lParam holds, so the whole box acts
		/// as the resize handle.
		/// </summary>
		private void WmNcHitTest(ref Message m) {
			m.Result = new IntPtr(NativeConstants.HTBOTTOMRIGHT);
		}

		public override object Renderer {
			get { return _renderer; }
			set {
				// The cast throws if the value is not an IScrollableControlRenderer.
				_renderer = (IScrollableControlRenderer)value;
				base.Renderer = value;
			}
		}

		protected override void Dispose(bool disposing) {
			if(disposing && !IsDisposed) {
				_renderer = null;
			}

			base.Dispose(disposing);
		}

		protected override void InitializeControl(IntPtr handle) {
			base.InitializeControl(handle);
		}
	}
}
