/*
 * Re-colors a native Win32 control identified by its window handle: the control paints itself
 * first, then its pixels in the system Control color are replaced by the renderer's background
 * brush. The reflected WM_CTLCOLORSTATIC also supplies the renderer's text and background colors
 * and brush, and the window is subclassed when its dialog initializes if it is not already.
 */
using System;
using System.Security.Permissions;


using TelsaNex.Drawing;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
    internal sealed class OwnerButton32Extender : Win32ExtenderControl
    {
        private IStaticRenderer _renderer;

        public OwnerButton32Extender(IntPtr hWnd): base(hWnd)
        {
        }

        protected override void WndProc(ref Win32ExtenderControl.Message m)
        {
            switch (m.Msg)
            {
                case NativeMethods.WM_PAINT:
                    WmPaint(ref m);
                    break;
                case NativeMethods.WM_ERASEBKGND:
                    WmEraseBkgrd(ref m);
                    break;
                case NativeMethods.WM_REFLECT + NativeMethods.WM_CTLCOLORSTATIC:
                    SmReflectCtlColorStatic(ref m);
                    break;
                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        private void WmNcPaint(ref Win32ExtenderControl.Message m)
        {
            Redraw();
        }

        private void WmPaint(ref Win32ExtenderControl.Message m)
        {
            // The native control paints first; the result is read back from the window DC below.
            base.WndProc(ref m);

            IntPtr hDC;
            hDC = NativeMethods.GetDC(m.HWnd);

            RectangleX bounds = NativeHelper.GetClientRect(m.HWnd);

            GDISurface surface;
            surface = ((IRendererContext)_renderer).GetSurface(bounds.Size);

            surface.FillRectangle(bounds, _renderer.BkgrdBrush);

            // Pixels of the SystemColors.Control color are skipped by TransparentBlt, so the
            // renderer background filled into the surface shows through them.
            int transparent = System.Drawing.ColorTranslator.ToWin32(
                System.Drawing.SystemColors.Control);

            NativeMethods.TransparentBlt(surface.Handle, 0, 0,
                bounds.Width, bounds.Height, hDC, 0, 0,
                bounds.Width, bounds.Height, transparent);

            // The composed image is copied back over the whole client area, and the DC from GetDC
            // is released afterwards.
            surface.BitBlt(hDC, bounds);

            NativeMethods.ReleaseDC(m.HWnd, hDC);
        }

        private void WmEraseBkgrd(ref Win32ExtenderControl.Message m)
        {
            // Returns 1 to report the background as erased, leaving all drawing to WmPaint.
            m.Result = new IntPtr(1);
        }

        private void SmReflectCtlColorStatic(ref Win32ExtenderControl.Message m)
        {
            NativeMethods.SetTextColor(m.WParam, _renderer.TextColor.Value);
            NativeMethods.SetBkColor(m.WParam, _renderer.BackColor.Value);

            // The returned brush paints the control's background.
            m.Result = _renderer.BkgrdBrush.Handle;
        }

        #region OwnerButton32Extender Members
        #region Properties
        public override object Renderer
        {
            get { return _renderer; }
            set
            {
                _renderer = (IStaticRenderer)value;
                base.Renderer = value;
            }
        }
        #endregion
        #region Methods
        protected override void Dispose(bool disposing)
        {
            if (disposing && !IsDisposed)
            {
                _renderer = null;
            }
            base.Dispose(disposing);
        }

        internal override void OnInitDialog()
        {
            if (!IsSubClassed)
            {
                SubclassWindow(Handle);
            }
        }

        protected override void InitializeControl(IntPtr handle)
        {
            base.InitializeControl(handle);

            // Posts WM_SYSCOLORCHANGE, which the control handles once the message loop reaches it,
            // then repaints.
            NativeMethods.PostMessageW(handle, NativeMethods.WM_SYSCOLORCHANGE, 0, 0);
            Invalidate();
        }
        #endregion
        #endregion
    }
}
