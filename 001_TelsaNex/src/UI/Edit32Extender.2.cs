/*
 * Skins a native edit box known by its handle. Reflected WM_CTLCOLOREDIT and WM_CTLCOLORSTATIC
 * both go to one handler that picks disabled, read-only or normal colours from the live window
 * style. Initialization caches the styles, computes the border width and lays out the non-client
 * area at once from the window rectangle. The cached styles then decide the border drawn in
 * OnNcPaint.
 */
using System;
using System.Windows.Forms;

using TelsaNex.Drawing;
using TelsaNex.VisualStyles;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI {
    internal sealed class Edit32Extender : ScrollableControl32Extender {

        private const int SM_REFLECT = 0x9000;

        public Edit32Extender(IntPtr hWnd)
            : base(hWnd, new ScrollableControlLayout()) {
        }

        #region Win32ExtenderControl Members

        protected override void WndProc(ref Win32ExtenderControl.Message m) {
            switch(m.Msg) {
                case SM_REFLECT + (int)Msg.WM_CTLCOLOREDIT:
                // Windows sends WM_CTLCOLORSTATIC instead of WM_CTLCOLOREDIT for disabled or
                // read-only edits, so both must land here for those states to be skinned.
                case SM_REFLECT + (int)Msg.WM_CTLCOLORSTATIC:
                    SmReflectCtlColorEdit(ref m);
                    break;

                default:
                    base.WndProc (ref m);
                    break;
            }
        }

        #endregion

        #region Control-specific

        /// <summary>
        /// The style is re-read on every message, so enabling or toggling read-only takes effect on
        /// the next paint. Disabled uses GrayText on the disabled background, read-only keeps
        /// normal text on the disabled background, and anything else uses normal colours. Each
        /// branch returns the matching brush owned by the renderer.
        /// </summary>
        private void SmReflectCtlColorEdit(ref Win32ExtenderControl.Message m) {
            int style = NativeHelper.GetWindowLongInt(Handle, GetStyleIndex);
            IntPtr dc = m.WParam;
            if ((style & (int)Style.WS_DISABLED) != 0) {
                NativeMethods.SetTextColor(dc, ((IRendererContext)_renderer).GetSystemColor(SystemColorIndex.GrayText).Value);
                NativeMethods.SetBkColor(dc, _renderer.DisabledBackColor.Value);
                m.Result = _renderer.DisabledBkgrdBrush.Handle;
            } else if ((style & (int)EditStyle.ES_READONLY) != 0) {
                NativeMethods.SetTextColor(dc, _renderer.TextColor.Value);
                NativeMethods.SetBkColor(dc, _renderer.DisabledBackColor.Value);
                m.Result = _renderer.DisabledBkgrdBrush.Handle;
            } else {
                NativeMethods.SetTextColor(dc, _renderer.TextColor.Value);
                NativeMethods.SetBkColor(dc, _renderer.BackColor.Value);
                m.Result = _renderer.BkgrdBrush.Handle;
            }
        }

        #endregion

        #region IRenderable Members

        public override object Renderer {
            get {
                return (_renderer);
            }
            set {
                _renderer = (ITextBoxRenderer)value;
                base.Renderer = value;
            }
        }

        #endregion

        #region IDisposable Members

        protected override void Dispose(bool disposing) {
            if (disposing && ! IsDisposed) {
                _renderer = null;         
            }
            base.Dispose (disposing);
        }

        #endregion

        #region ScrollableControlExtender Members

        /// <summary>
        /// OnNcCalcLayout must run after the styles are read because it derives the border width
        /// from them. PerformLayout then applies that width to the current window rectangle
        /// straight away.
        /// </summary>
        protected override void InitializeControl(IntPtr handle) {
            base.InitializeControl (handle);

            _style = NativeHelper.GetWindowLongInt(handle, GetStyleIndex);
            _exStyle = NativeHelper.GetWindowLongInt(handle, GetExtendedStyleIndex);

            OnNcCalcLayout (Layout);

            Layout.PerformLayout(NativeHelper.GetWindowRect(handle));
        }

        protected override void OnNcCalcLayout(IScrollableControlLayout layout) {
            base.OnNcCalcLayout(layout);

            // Calculate border width
            if ((_exStyle & ((int)ExtendedStyle.WS_EX_STATICEDGE | (int)ExtendedStyle.WS_EX_CLIENTEDGE)) != 0) {
                layout.BorderWidth = _renderer.BorderSize;
            } else {
                if ((_style & (int)Style.WS_BORDER) != 0) {
                    layout.BorderWidth = 1;
                } else {
                    layout.BorderWidth = 0;
                }
            }
        }


        /// <summary>
        /// Edge styles draw the border in the Normal state even for disabled or read-only edits.
        /// </summary>
        protected override void OnNcPaint(GDISurface surface, RectangleX bounds, IntPtr region) {
            if ((_exStyle & ((int)ExtendedStyle.WS_EX_STATICEDGE | (int)ExtendedStyle.WS_EX_CLIENTEDGE)) != 0) {
                _renderer.DrawBorder(surface, bounds, TextBoxStates.Normal);
            } else if ((_style & (int)Style.WS_BORDER) != 0) {
                // Notes: According to visual styles, there is no definition for WS_BOARDER
                // border style. So we must draw it manually.
                surface.DrawRectangle(bounds, GDIColor.Black);
            }
            base.OnNcPaint (surface, bounds, region);
        }

        #endregion

        #region Fields

        private ITextBoxRenderer _renderer;
        private int _style;
        private int _exStyle;

        #endregion
    }
}
