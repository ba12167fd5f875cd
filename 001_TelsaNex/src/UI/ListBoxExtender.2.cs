/*
 * Adapts a WinForms ListBox or CheckedListBox to renderer-based drawing of its non-client frame
 * and colors. The reflected WM_CTLCOLORLISTBOX supplies text and background colors plus a
 * background brush. These are chosen from the enabled state, the ShowDisabled flag and whether the
 * colors are system colors. Border width is set during non-client layout, the border and scroll
 * bars are drawn in OnNcPaint, and OnScroll toggles the window's scroll-bar style bits when
 * visibility changes. For a CheckedListBox, painting and left-button messages run with drawing
 * hooks enabled, and the first paint posts a private message that computes non-client metrics if
 * they were never computed.
 */
using System;
using System.Security.Permissions;

using System.Windows.Forms;
using System.Drawing;

using TelsaNex.Drawing;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
    internal sealed class ListBoxExtender : ScrollableControlExtender
    {
        private const int WM_REFLECTDRAWITEM = 8235;

        private IListBoxRenderer _renderer;
        /// <summary>
        /// Solid brush for a non-system background color, cached by GetCustomBkgrdBrush and
        /// disposed in Dispose.
        /// </summary>
        private GDIBrush _customBkgrdBrush;

        private ListBox _control;
        private bool _checkedListBox;

        /// <summary>
        /// When set, colors and scroll bars are shown as disabled regardless of the control's
        /// Enabled value.
        /// </summary>
        private bool _showDisabled;
        /// <summary>
        /// Set on the first WM_PAINT so the frame-update message is posted only once.
        /// </summary>
        private bool _initialized;

        public ListBoxExtender(ListBox control):
            base(control, new ScrollableControlLayout())
        {
            _control = control;
            if (control is CheckedListBox)
                _checkedListBox = true;
        }

        protected override void WndProc(ref Message m)
        {
            // VS2003 Designer Forms Engine bug workaround...

            if (DesignMode)
            {
                // In design mode these mouse messages go straight to the default window procedure,
                // skipping both the extender's handling and the base handling.
                switch (m.Msg)
                {
                    case NativeMethods.WM_NCMOUSEMOVE:
                    case NativeMethods.WM_NCLBUTTONDOWN:
                    case NativeMethods.WM_NCLBUTTONUP:
                    case NativeMethods.WM_NCLBUTTONDBLCLK:
                    case NativeMethods.WM_NCRBUTTONDOWN:
                    case NativeMethods.WM_NCRBUTTONUP:
                    case NativeMethods.WM_MOUSEMOVE:
                    case NativeMethods.WM_LBUTTONUP:
                        DefWndProc(ref m);
                        return;
                }
            }

            switch (m.Msg)
            {
                case WM_REFLECTDRAWITEM:
                    WmReflectDrawItem(ref m);
                    break;
                case NativeMethods.WM_PAINT:
                    WmPaint(ref m);
                    break;
                case NativeMethods.WM_PRINTCLIENT:
                    WmPrintClient(ref m);
                    break;
                case NativeMethods.WM_LBUTTONDOWN:
                    WmLButtonDown(ref m);
                    break;
                case NativeMethods.WM_LBUTTONUP:
                    WmLButtonUp(ref m);
                    break;
                // Private message posted from WmPaint; see SmUpdateFrame.
                case NativeMethods.WM_USER + NativeMethods.WM_UPDATEFRAME:
                    SmUpdateFrame(ref m);
                    break;
                case NativeMethods.WM_REFLECT + NativeMethods.WM_CTLCOLORLISTBOX:
                    SmReflectCtlColorListBox(ref m);
                    break;
                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        private void WndProcHookedDrawing(ref Message m)
        {
            // Starts as NONE so the finally block passes no flags if enabling the hooks throws.
            HookApiFlags hookResult = HookApiFlags.NONE;
            try
            {
                // Hooks for all drawing stay on only for the base handling of this one message and
                // are restored in finally even if it throws.
                hookResult = HookManager.EnableSystemHooks(HookApiFlags.ALLDRAWING, true);
                base.WndProc(ref m);
            }
            finally
            {
                HookManager.RestoreSystemHooks(hookResult);
            }
        }

        private void WmPaint(ref Message m)
        {
            if (!_checkedListBox)
                base.WndProc(ref m);
            else WndProcHookedDrawing(ref m);

            // Posting rather than calling defers the frame update until after this paint has been
            // handled.
            if (!_initialized)
            {
                _initialized = true;
                NativeMethods.PostMessageW(Handle,
                    NativeMethods.WM_USER + NativeMethods.WM_UPDATEFRAME, 0, 0);
            }
        }

        private void WmPrintClient(ref Message m)
        {
            if (!_checkedListBox)
                base.WndProc(ref m);
            else WndProcHookedDrawing(ref m);
        }

        private void WmReflectDrawItem(ref Message m)
        {
            if (!_checkedListBox)
                base.WndProc(ref m);
            else WndProcHookedDrawing(ref m);
        }

        private void WmLButtonDown(ref Message m)
        {
            if (!_checkedListBox)
                base.WndProc(ref m);
            else WndProcHookedDrawing(ref m);
        }

        private void WmLButtonUp(ref Message m)
        {
            if (!_checkedListBox)
                base.WndProc(ref m);
            else WndProcHookedDrawing(ref m);
        }

        private void SmUpdateFrame(ref System.Windows.Forms.Message m)
        {
            // Non-client metrics are computed here only if no layout bounds exist yet, e.g. when
            // InitializeControl skipped them because the window was hidden.
            if (Layout.Bounds.IsEmpty)
            {
                UpdateNCMetrics();
            }
            m.Result = IntPtr.Zero;
        }

        private void SmReflectCtlColorListBox(ref System.Windows.Forms.Message m)
        {
            IntPtr hDC = m.WParam;

            GDIColor foreColor;
            GDIColor backColor;

            foreColor = new GDIColor(_control.ForeColor);
            backColor = new GDIColor(_control.BackColor);

            // There are three cases. ShowDisabled forces the renderer's disabled background and
            // gray text. A disabled control keeps its default text color and gets the disabled
            // background only when BackColor is Window. Otherwise both text and background colors
            // are mapped. In each case the returned brush paints the list background.
            if (_showDisabled)
            {
                NativeMethods.SetBkColor(hDC, _renderer.DisabledBackColor.Value);
                NativeMethods.SetTextColor(hDC, ((IRendererContext)_renderer).GetSystemColor(SystemColorIndex.GrayText).Value);
                m.Result = _renderer.DisabledBkgrdBrush.Handle;
            }
            else if (!_control.Enabled)
            {
                if (backColor.ColorIndex == System.Drawing.KnownColor.Window)
                {
                    NativeMethods.SetBkColor(hDC, _renderer.DisabledBackColor.Value);
                    m.Result = _renderer.DisabledBkgrdBrush.Handle;
                }
                else if (backColor.IsSystemColor)
                {
                    NativeMethods.SetBkColor(hDC, ((IRendererContext)_renderer).GetSystemColor(backColor.ColorIndex).Value);
                    m.Result = ((IRendererContext)_renderer).GetSystemBrush(backColor.ColorIndex).Handle;
                }
                else
                {
                    NativeMethods.SetBkColor(hDC, backColor.Value);
                    m.Result = GetCustomBkgrdBrush(backColor).Handle;
                }
            }
            else
            {
                // WindowText and Window map to the renderer's own text and background, other
                // system colors to the renderer's system colors, and custom colors are used as
                // they are.
                if (foreColor.ColorIndex == System.Drawing.KnownColor.WindowText)
                    NativeMethods.SetTextColor(hDC, _renderer.TextColor.Value);
                else if (foreColor.IsSystemColor) NativeMethods.SetTextColor(hDC,
                    ((IRendererContext)_renderer).GetSystemColor(foreColor.ColorIndex).Value);
                else NativeMethods.SetTextColor(hDC, foreColor.Value);

                if (backColor.ColorIndex == System.Drawing.KnownColor.Window)
                {
                    NativeMethods.SetBkColor(hDC, _renderer.BackColor.Value);
                    m.Result = _renderer.BkgrdBrush.Handle;
                }
                else if (backColor.IsSystemColor)
                {
                    NativeMethods.SetBkColor(hDC, ((IRendererContext)_renderer).GetSystemColor(backColor.ColorIndex).Value);
                    m.Result = ((IRendererContext)_renderer).GetSystemBrush(backColor.ColorIndex).Handle;
                }
                else
                {
                    NativeMethods.SetBkColor(hDC, backColor.Value);
                    m.Result = GetCustomBkgrdBrush(backColor).Handle;
                }
            }
        }

        #region ListBoxExtender Members
        #region Properties
        public override object Renderer
        {
            get { return _renderer; }
            set
            {
                _renderer = (IListBoxRenderer)value;
                base.Renderer = value;
            }
        }
        #endregion
        #region Methods
        protected override void Dispose(bool disposing)
        {
            // Only the cached custom brush is disposed here.
            if (disposing && !IsDisposed)
            {
                if (_customBkgrdBrush != null)
                    _customBkgrdBrush.Dispose();
                _control = null;
                _renderer = null;
                _customBkgrdBrush = null;
            }
            base.Dispose(disposing);
        }

        protected override void InitializeControl(IntPtr handle)
        {
            base.InitializeControl(handle);

            // Any exception in this block is caught and ignored, so handle initialization
            // completes.
            try
            {
                // Without application theming, a CheckedListBox is switched to 3D check boxes.
                if (_checkedListBox && !Platform.IsAppThemed)
                    ((CheckedListBox)_control).ThreeDCheckBoxes = true;

                // A hidden window skips the metrics here; SmUpdateFrame or RestoreControl compute
                // them later.
                if (NativeMethods.IsWindowVisible(handle))
                {
                    UpdateNCMetrics();
                }
            }
            catch { }
        }

        protected override void RestoreControl(IntPtr handle)
        {
            base.RestoreControl(handle);
            UpdateNCMetrics();
        }

        protected override void OnNcCalcLayout(IScrollableControlLayout layout)
        {
            base.OnNcCalcLayout(layout);

            // Border width by style: Fixed3D uses the renderer's border size, FixedSingle one
            // pixel and None zero; OnNcPaint draws to match.
            if (_control.BorderStyle == BorderStyle.Fixed3D)
            {
                layout.BorderWidth = _renderer.BorderSize;
            }
            else if (_control.BorderStyle == BorderStyle.FixedSingle)
            {
                layout.BorderWidth = 1;
            }
            else layout.BorderWidth = 0;
        }

        protected override void OnNcPaint(GDISurface surface, RectangleX bounds, IntPtr region)
        {
            if (_control.BorderStyle == BorderStyle.Fixed3D)
            {
                // A 3D border wider than one pixel is first filled with the renderer background,
                // then the border is drawn over it.
                if (Layout.BorderWidth > 1)
                    EraseNcBackground(surface, bounds, _renderer.BkgrdBrush);
                _renderer.DrawBorder(surface, bounds, ListBoxStates.Normal);
            }
            else if (_control.BorderStyle == BorderStyle.FixedSingle)
            {
                surface.DrawRectangle(bounds, GDIColor.Black);
            }

            // With ScrollAlwaysVisible the bars stay shown, so each visible bar is disabled when
            // its thumb is empty and otherwise follows the control's Enabled state.
            if (_control.ScrollAlwaysVisible)
            {
                if (VScrollBar.Visible)
                {
                    RectangleX thumbRect = VScrollBar.Thumb;
                    if (thumbRect.IsEmpty)
                    {
                        VScrollBar.Enabled = false;
                    }
                    else VScrollBar.Enabled = _control.Enabled;
                }
                if (HScrollBar.Visible)
                {
                    if (HScrollBar.Thumb.IsEmpty)
                    {
                        HScrollBar.Enabled = false;
                    }
                    else HScrollBar.Enabled = _control.Enabled;
                }
            }

            base.OnNcPaint(surface, bounds, region);
        }

        protected override void OnScroll(IScrollBarLayout scrollBar)
        {
            // Visibility is recalculated only outside an active scroll.
            if (!IsScrolling)
            {
                // A bar is visible when PagePos is greater than 0 and at most Maximum, or when
                // scrolling is always shown; e.g. PagePos 0 hides it unless ScrollAlwaysVisible is
                // set.
                bool visible = ((scrollBar.PagePos > 0 &&
                    scrollBar.PagePos <= scrollBar.Maximum) ||
                    _control.ScrollAlwaysVisible);
                if (visible != scrollBar.Visible)
                {
                    scrollBar.Visible = visible;

                    // The matching WS_VSCROLL or WS_HSCROLL style bit is set or cleared so the
                    // window style agrees with the bar, then metrics are recomputed for the new
                    // frame.
                    int wsFlag = (scrollBar.Type == ScrollBarType.Vertical) ?
                        NativeMethods.WS_VSCROLL : NativeMethods.WS_HSCROLL;
                    int style = NativeHelper.GetWindowLongInt(Handle, NativeMethods.GWL_STYLE);

                    if (visible) style |= wsFlag;
                    else style &= ~wsFlag;
                    NativeHelper.SetWindowLong(Handle, NativeMethods.GWL_STYLE, style);

                    if (_showDisabled) scrollBar.Enabled = false;

                    UpdateNCMetrics();
                }
            }
        }

        public GDIBrush GetCustomBkgrdBrush(GDIColor backColor)
        {
            // Returns null for an empty color. Otherwise one brush is cached and replaced, with
            // the old one disposed, only when the color changes, so repeated requests for the same
            // color reuse it.
            if (backColor.IsEmpty)
                return null;

            if (_customBkgrdBrush == null)
            {
                _customBkgrdBrush = new GDIBrush(backColor);
            }
            else if (backColor != _customBkgrdBrush.Color)
            {
                _customBkgrdBrush.Dispose();
                _customBkgrdBrush = new GDIBrush(backColor);
            }
            return _customBkgrdBrush;
        }
        #endregion
        #region Properties
        internal bool ShowDisabled
        {
            get { return _showDisabled; }
            set { _showDisabled = value; }
        }

        protected override bool ReflectMouseKeys
        {
            get { return false; }
        }
        #endregion
        #endregion
    }
}
