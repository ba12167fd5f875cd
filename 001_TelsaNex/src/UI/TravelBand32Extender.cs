/*
 * Repaints a native band window's background with the theme renderer's brush. WM_PAINT fills only
 * the invalid region with that brush. WM_NOTIFY first lets default processing run; then, for
 * custom-draw notifications in the prepaint stage, it fills the notified rectangle with the same
 * brush. One more message is answered with 1 and never reaches the default handler. The renderer
 * must be assigned before any paint or notification arrives.
 */
using System;

using TelsaNex.Drawing;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;

namespace TelsaNex.UI {
    //
    // https://docs.microsoft.com/en-us/windows/desktop/Controls/rebar-control-reference
    //
    internal sealed class TravelBand32Extender : Win32ExtenderControl {
        private IRebarRenderer _renderer;

        public TravelBand32Extender(IntPtr hWnd)
            : base(hWnd) {
        }

        protected override void WndProc(ref Win32ExtenderControl.Message m) {
            switch (m.Msg) {
                case NativeMethods.WM_PAINT:
                    WmPaint(ref m);
                    return;

                case NativeMethods.WM_NOTIFY:
                    WmNotify(ref m);
                    return;

                case 0x3905:
                    SmQueryExplorerBand(ref m);
                    return;
            }
            base.WndProc(ref m);
        }

        private void WmPaint(ref Win32ExtenderControl.Message m) {
            NativeMethods.PAINTSTRUCT ps;
            IntPtr hdc = NativeMethods.BeginPaint(m.HWnd, out ps);
            RectangleX update = NativeHelper.ToRectangle(ps.rcPaint);
            // An empty update region skips drawing, but BeginPaint and EndPaint are still paired
            // so the window is validated.
            if (update.IsValid) {
                RectangleX client = NativeHelper.GetClientRect(m.HWnd);
                // The surface is sized to the whole client area, but only the update rectangle is
                // filled.
                GDISurface surface = ((IRendererContext)_renderer).GetSurface(client.Size);
                surface.Attach(hdc);
                surface.FillRectangle(update, _renderer.BkgrdBrush);
                surface.Detach(hdc);
            }
            NativeMethods.EndPaint(m.HWnd, ref ps);
            m.Result = IntPtr.Zero;
        }

        private void WmNotify(ref Win32ExtenderControl.Message m) {
            // Default handling runs first, so the background fill happens after the band's own
            // notification processing.
            DefWndProc(ref m);
            NativeMethods.NMHDR nmhdr = (NativeMethods.NMHDR)System.Runtime.InteropServices.Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.NMHDR));
            // unchecked lets the notification constant be converted to int for the comparison
            // without an overflow error.
            unchecked {
                if (nmhdr.code == (int)NativeMethods.NM_CUSTOMDRAW) {
                    if (nmhdr.hwndFrom != IntPtr.Zero) {
                        SmReflectNmCustomDraw(ref m);
                    }
                }
            }
        }

        private void SmReflectNmCustomDraw(ref Win32ExtenderControl.Message m) {
            NativeMethods.NMHDR nmhdr = (NativeMethods.NMHDR)System.Runtime.InteropServices.Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.NMHDR));
            if (nmhdr.code == (int)NativeMethods.NM_CUSTOMDRAW) {
                NativeMethods.NMCUSTOMDRAW ncd = (NativeMethods.NMCUSTOMDRAW)System.Runtime.InteropServices.Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.NMCUSTOMDRAW));
                // Only the prepaint stage with a device context is handled; other stages keep the
                // m.Result that DefWndProc set.
                if (ncd.dwDrawStage == (uint)NativeMethods.CustomDrawStage.PREPAINT && ncd.hdc != IntPtr.Zero) {
                    if (ncd.rc.IsValid) {
                        NativeMethods.FillRect(ncd.hdc, ref ncd.rc, _renderer.BkgrdBrush.Handle);
                    }
                }
            }
        }

        private void SmQueryExplorerBand(ref Win32ExtenderControl.Message m) {
            m.Result = new IntPtr(0x1);
        }

        public override object Renderer {
            get { return _renderer; }
            set {
                _renderer = (IRebarRenderer)value;
                base.Renderer = value;
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && !IsDisposed) {
                _renderer = null;
            }
            base.Dispose(disposing);
        }

        protected override void InitializeControl(IntPtr handle) {
            base.InitializeControl(handle);
        }
    }
}
