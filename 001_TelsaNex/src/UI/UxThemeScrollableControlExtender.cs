/*
 * Takes over non-client size calculation for a Windows Forms control so that its border and scroll
 * bar areas match the active theme's metrics. WndProc sends one message to WmNcCalcSize. That
 * handler calls OnNcCalcLayout, which copies the window's style bits, enabled state and the
 * renderer's scroll bar sizes into a shared ScrollableControlLayout. The layout then computes the
 * client rectangle, which is written back into the message. The layout and its two scroll bar
 * layouts last as long as the extender and are updated on every calculation, and the metrics are
 * recomputed after the control is initialized, restored or refreshed.
 */
using System;
using System.Runtime.InteropServices;

using TelsaNex.Drawing;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI {
    internal class UXThemeScrollableControlExtender : WinFormsExtenderControl {
        private const int SCROLLBAR_MAXIMUM_WIDTH = 64;
        private const int DEFAULT_BORDER_SIZE = 2;
        private System.Windows.Forms.Control _control;
        private IScrollableControlRenderer _renderer;
        private IScrollableControlLayout _layout;
        private HScrollBarLayout _hsbLayout;
        private VScrollBarLayout _vsbLayout;

        /// <summary>
        /// The scroll bar layouts belong to the layout and are kept in fields so later calls can
        /// update them directly; both start with the control's current Enabled value.
        /// </summary>
        public UXThemeScrollableControlExtender(System.Windows.Forms.Control control) : base(control) {
            _control = control;
            _layout = new ScrollableControlLayout();

            bool state = _control.Enabled;
            _vsbLayout = _layout.VScrollBar;
            _vsbLayout.Enabled = state;
            _hsbLayout = _layout.HScrollBar;
            _hsbLayout.Enabled = state;
        }

        public override void Refresh() {
            base.Refresh();
            if (IsExtended) {
                // Non-client metrics are recalculated only while the extender is attached;
                // otherwise only the base refresh runs.
                UpdateNCMetrics();
            }
        }

        public override object Renderer {
            get { return _renderer; }
            set {
                _renderer = (IScrollableControlRenderer)value;
                base.Renderer = value;
            }
        }

        public override void Destroy() {
            base.Destroy();
        }

        protected override void WndProc(ref System.Windows.Forms.Message m) {
            // Only this message is intercepted; every other message goes to the base handler.
            if (m.Msg == NativeMethods.WM_NCCALCSIZE) {
                WmNcCalcSize(ref m);
                return;
            }
            base.WndProc(ref m);
        }

        private void WmNcCalcSize(ref System.Windows.Forms.Message m) {
            NativeMethods.NCCALCSIZE_PARAMS ncParams;
            ncParams = new NativeMethods.NCCALCSIZE_PARAMS();
            // When wParam is zero, lParam points to a single rectangle, which stands for rgrc1.
            bool singleRect = (m.WParam == IntPtr.Zero);

            // The parameters are read before DefWndProc runs, so the layout works from the
            // rectangle as it was passed in, not as the default handler changed it.
            if (singleRect)
                ncParams.rgrc1 = (NativeMethods.RECT)Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.RECT));
            else
                ncParams = (NativeMethods.NCCALCSIZE_PARAMS)Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.NCCALCSIZE_PARAMS));
            DefWndProc(ref m);
    
            // The layout runs at origin (0,0) with the window's size, and its result is shifted
            // back by the window's position: a window at (100,50) gets whatever client rectangle
            // the layout returns, moved by 100 and 50.
            RectangleX bounds = NativeHelper.ToRectangle(ncParams.rgrc1);        
            RectangleX windowSize = new RectangleX(bounds.Width, bounds.Height);
            RectangleX clientRect = windowSize;
            OnNcCalcSize(windowSize, ref clientRect);    
            clientRect.Offset(bounds.X, bounds.Y);    
            ncParams.rgrc1 = NativeHelper.FromRectangle(clientRect);    
            // Writing the rectangle (the whole structure when wParam is non-zero) back replaces what
            // DefWndProc stored, so the system uses the layout's client rectangle.
            if (singleRect)
                Marshal.StructureToPtr(ncParams.rgrc1, m.LParam, false);
            else
                Marshal.StructureToPtr(ncParams, m.LParam, false);    
            m.Result = singleRect ? IntPtr.Zero : new IntPtr(NativeConstants.WVR_VALIDRECTS | NativeConstants.WVR_VREDRAW);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && !this.IsDisposed) {
                if (_control.IsHandleCreated) {
                    // Scroll bar hooks exist only once a window handle has been created, so
                    // unhooking is skipped when there is none.
                    HookManager.UnHookScrollBars(this);
                }
                _control = null;
                _renderer = null;
                _hsbLayout = null;
                _vsbLayout = null;
            }
            base.Dispose(disposing);
        }

        protected override void InitializeControl(IntPtr handle) {
            base.InitializeControl(handle);
            UpdateNCMetrics();
        }

        protected override void RestoreControl(IntPtr handle) {
            base.RestoreControl(handle);
            UpdateNCMetrics();
        }

        protected override void OnHandleDestroyed() {
            base.OnHandleDestroyed();
        }

        protected virtual void OnNcCalcSize(RectangleX bounds, ref RectangleX client) {
            // PerformLayout needs current inputs, which is why OnNcCalcLayout runs first on every
            // call.
            OnNcCalcLayout(_layout);
            _layout.PerformLayout(bounds);
            client = _layout.ClientRectangle;
        }

        protected virtual void OnNcCalcLayout(IScrollableControlLayout layout) {
            int style;
            // style holds the scroll bar bits and WS_BORDER; exStyle holds the edge bits.
            style = NativeHelper.GetWindowLongInt(Handle, NativeMethods.GWL_STYLE);
            bool vertical = ((style & NativeMethods.WS_VSCROLL) != 0);
            bool horizontal = ((style & NativeMethods.WS_HSCROLL) != 0);
            bool border = ((style & NativeMethods.WS_BORDER) != 0);

            int exStyle = NativeHelper.GetWindowLongInt(Handle, NativeMethods.GWL_EXSTYLE);
            bool control3d = ((exStyle & NativeMethods.WS_EX_CLIENTEDGE) != 0);
            bool staticEdge = ((exStyle & NativeMethods.WS_EX_STATICEDGE) != 0);

            _vsbLayout.Visible = vertical;
            _vsbLayout.Enabled = _control.Enabled;
            _hsbLayout.Visible = horizontal;
            _hsbLayout.Enabled = _control.Enabled;

            // Border width follows a fixed order: WS_BORDER gives 1, then a
            // client edge gives DEFAULT_BORDER_SIZE (2), then a static edge gives 1, otherwise 0;
            // a window with both a client edge and a static edge therefore gets 2.
            if (border) {
                layout.BorderWidth = 1;
            } else if (control3d) {
                layout.BorderWidth = DEFAULT_BORDER_SIZE;
            } else if (staticEdge) {
                layout.BorderWidth = 1;
            } else {
                layout.BorderWidth = 0;
            }
            // _renderer must be assigned before the first non-client calculation, because its
            // scroll bar sizes are read here on every pass.
            layout.VerticalScrollBarWidth = _renderer.VerticalScrollBarWidth;
            layout.HorizontalScrollBarHeight = _renderer.HorizontalScrollBarHeight;
        }

        protected IScrollableControlLayout Layout {
            get { return _layout; }
        }

        protected VScrollBarLayout VScrollBar {
            get { return _vsbLayout; }
        }

        protected HScrollBarLayout HScrollBar {
            get { return _hsbLayout; }
        }
    }
}
