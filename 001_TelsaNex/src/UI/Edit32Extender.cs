/*
 * Wraps a native edit control handle and supplies its colors and non-client border from an
 * ITextBoxRenderer. Reflected color requests are answered by setting text and background colors on
 * the passed device context and returning a brush handle; disabled, read-only and normal states
 * each pick different renderer colors. At initialization the window styles are cached once and
 * then used both to size the border in layout and to choose how it is painted. A renderer must be
 * assigned before initialization if the control has a static or client edge, because
 * OnNcCalcLayout then reads its BorderSize.
 */
using TelsaNex.Drawing;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;
using System;

namespace TelsaNex.UI
{
    internal sealed class Edit32Extender : ScrollableControl32Extender
    {
        /// <summary>
        /// Message numbers for the two reflected color requests handled in WndProc; every other
        /// message goes to the base class.
        /// </summary>
        private const int WM_REFLECT_CTLCOLOREDIT = 0x9133;
        private const int WM_REFLECT_CTLCOLORSTATIC = 0x9138;

        private ITextBoxRenderer _renderer = null;
        private int _style = 0;
        private int _exStyle = 0;

        public Edit32Extender(IntPtr hWnd) : base(hWnd, new ScrollableControlLayout()) { }

        protected override void WndProc(ref Win32ExtenderControl.Message m)
        {
            switch (m.Msg)
            {
                // Both reflected color messages share one handler, which reads the current style
                // to choose colors.
                case WM_REFLECT_CTLCOLOREDIT:
                case WM_REFLECT_CTLCOLORSTATIC:        // readonly control sends WM_CTLCOLORSTATIC message
                    SmReflectCtlColorEdit(ref m);
                    break;
                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        /// <summary>
        /// Reads the style live rather than using the cached _style, so enabling or setting
        /// read-only after initialization still takes effect. WParam carries the device context to
        /// color, and the brush handle put in Result is the background the control paints with.
        /// Disabled is tested first, so a control that is both disabled and read-only gets gray
        /// text.
        /// </summary>
        private void SmReflectCtlColorEdit(ref Win32ExtenderControl.Message m)
        {
            int dwStyle = NativeHelper.GetWindowLongInt(this.Handle, NativeConst.GWL_STYLE);
            IntPtr hDC = m.WParam;
            if ((dwStyle & NativeConst.WS_DISABLED) != 0)
            {
                NativeMethods.SetTextColor(hDC, _renderer.GetSystemColor(SystemColorIndex.GrayText).Value);
                NativeMethods.SetBkColor(hDC, _renderer.DisabledBackColor.Value);
                m.Result = _renderer.DisabledBkgrdBrush.Handle;
                return;
            }
            if ((dwStyle & NativeConst.ES_READONLY) != 0)
            {
                // Read-only keeps the normal text color but shares the disabled background color
                // and brush.
                NativeMethods.SetTextColor(hDC, _renderer.TextColor.Value);
                NativeMethods.SetBkColor(hDC, _renderer.DisabledBackColor.Value);
                m.Result = _renderer.DisabledBkgrdBrush.Handle;
                return;
            }
            NativeMethods.SetTextColor(hDC, _renderer.TextColor.Value);
            NativeMethods.SetBkColor(hDC, _renderer.BackColor.Value);
            m.Result = _renderer.BkgrdBrush.Handle;
        }

        public override object Renderer
        {
            get
            {
                return _renderer;
            }
            set
            {
                // The cast throws InvalidCastException for a value that is not an
                // ITextBoxRenderer; null passes through.
                _renderer = (ITextBoxRenderer)value;
                base.Renderer = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !this.IsDisposed)
            {
                // Only drops the reference; the renderer itself is not disposed here.
                _renderer = null;
            }
            base.Dispose(disposing);
        }

        protected override void InitializeControl(IntPtr handle)
        {
            base.InitializeControl(handle);
            // Styles are read once here, so later style changes do not alter border width or
            // border painting.
            _style = NativeHelper.GetWindowLongInt(handle, NativeConst.GWL_STYLE);
            _exStyle = NativeHelper.GetWindowLongInt(handle, NativeConst.GWL_EXSTYLE);

            // Border width must be set before layout is computed from the window rectangle.
            OnNcCalcLayout(this.Layout);
            this.Layout.PerformLayout(NativeHelper.GetWindowRect(handle));
        }

        protected override void OnNcCalcLayout(IScrollableControlLayout layout)
        {
            base.OnNcCalcLayout(layout);
            // Either edge style takes the renderer's BorderSize, a plain WS_BORDER gives one
            // pixel, and anything else gives none. Example: a control with only WS_BORDER gets
            // BorderWidth 1 and a black one-pixel rectangle in OnNcPaint.
            if ((_exStyle & (NativeConst.WS_EX_STATICEDGE | NativeConst.WS_EX_CLIENTEDGE)) != 0)
            {
                layout.BorderWidth = _renderer.BorderSize;
            }
            else if ((_style & NativeConst.WS_BORDER) != 0)
            {
                layout.BorderWidth = 1;
            }
            else
            {
                layout.BorderWidth = 0;
            }
        }

        protected override void OnNcPaint(GDISurface surface, RectangleX bounds, IntPtr region)
        {
            if ((_exStyle & (NativeConst.WS_EX_STATICEDGE | NativeConst.WS_EX_CLIENTEDGE)) != 0)
            {
                // Edge borders are always drawn in the Normal state, whatever the focus or enabled
                // state.
                _renderer.DrawBorder(surface, bounds, TextBoxStates.Normal);
            }
            else if ((_style & NativeConst.WS_BORDER) != 0)
            {
                surface.DrawRectangle(bounds, GDIColor.Black);
            }
            base.OnNcPaint(surface, bounds, region);
        }
    }
}
