/*
 * Extends an MdiClient through the scrollable-control base. It redraws frames after activation,
 * tile and cascade, paints a client-edge border in the non-client area, and keeps the WS_VSCROLL
 * and WS_HSCROLL style bits in step with the layout's scroll bars. OnNcCalcLayout reads those bits
 * into the layout; OnScroll writes them back when visibility changes and recalculates the
 * non-client area. Renderer must be set before painting, since OnNcPaint uses it directly.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using TelsaNex.Drawing;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
    internal sealed class MDIClientExtender : ScrollableControlExtender
    {
        private MdiClient _control;
        private IMDIClientRenderer _renderer;
        /// <summary>
        /// BackColor at construction. The color methods use it to test whether the background is a
        /// system color and to restore it.
        /// </summary>
        private Color _backColor;

		public MDIClientExtender(MdiClient control)
            : base(control, new ScrollableControlLayout())
        {
            _control = control;
            _backColor = _control.BackColor;
        }

        /// <summary>
        /// Unlike the palette extenders, unhandled messages go to base.WndProc so the scrollable
        /// base still processes them.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case NativeMethods.WM_NCACTIVATE:
                    WmNcActivate(ref m);
                    break;
                case NativeMethods.WM_MDITILE:
                    WmMdiTile(ref m);
                    break;
                case NativeMethods.WM_MDICASCADE:
                    WmMdiCascade(ref m);
                    break;
				default:
					base.WndProc(ref m);
					break;
            }
        }

        /// <summary>
        /// Each handler lets the default procedure act first and then redraws, so the redraw
        /// reflects the new activation or arrangement.
        /// </summary>
        private void WmNcActivate(ref Message m)
        {
            DefWndProc(ref m);
            RedrawFrameInternal();
        }

        private void WmMdiTile(ref Message m)
        {
            DefWndProc(ref m);
            RedrawMdiChildFrames();
        }

        private void WmMdiCascade(ref Message m)
        {
            DefWndProc(ref m);
            RedrawMdiChildFrames();
        }

        public override object Renderer
        {
            get { return _renderer; }
            set 
            {
                _renderer = (IMDIClientRenderer)value;
                base.Renderer = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !IsDisposed)
            {
                _control = null;
                _renderer = null;
            }
            base.Dispose(disposing);
        }

        protected override void InitializeControl(IntPtr handle)
        {
            base.InitializeControl(handle);
            UpdateNCMetrics();
        }

        protected override void RestoreControl(IntPtr handle)
        {
            base.RestoreControl (handle);
            UpdateNCMetrics();
        }

        /// <summary>
        /// Redraws each child window. RDW_FRAME includes the non-client frame, and RDW_UPDATENOW
        /// paints before returning instead of waiting for a later WM_PAINT.
        /// </summary>
        private void RedrawMdiChildFrames()
        {
            for (int i=0; i<_control.Controls.Count; i++)
                NativeMethods.RedrawWindow(_control.Controls[i].Handle, IntPtr.Zero, IntPtr.Zero, NativeMethods.RDW_INVALIDATE | NativeMethods.RDW_UPDATENOW | NativeMethods.RDW_FRAME);
        }

        /// <summary>
        /// Scroll bar visibility is taken from the window's current style bits. BorderWidth is
        /// fixed at 2 whatever the style.
        /// </summary>
        protected override void OnNcCalcLayout(IScrollableControlLayout layout)
        {
            base.OnNcCalcLayout (layout);
            int style = NativeHelper.GetWindowLongInt(Handle, NativeMethods.GWL_STYLE);
            layout.VScrollBar.Visible = (style & NativeMethods.WS_VSCROLL) != 0;
            layout.HScrollBar.Visible = (style & NativeMethods.WS_HSCROLL) != 0;
            layout.BorderWidth = 2;
        }

        /// <summary>
        /// The border is drawn before the base paints the rest of the non-client area.
        /// </summary>
        protected override void OnNcPaint(GDISurface surface, RectangleX bounds, IntPtr region)
        {
            _renderer.DrawBorder(surface, bounds, SystemBorderStyle.ClientEdge);
            base.OnNcPaint (surface, bounds, region);
        }

        /// <summary>
        /// Recalculates the non-client size from the current layout bounds into a scratch
        /// rectangle, then redraws the frame so a newly shown or hidden scroll bar appears.
        /// </summary>
        private void UpdateNCMetricsInternal()
        {
            RectangleX rc = RectangleX.Empty;
            OnNcCalcSize(Layout.Bounds, ref rc);
            RedrawFrameInternal();
        }

        /// <summary>
        /// Nothing changes while IsScrolling is true.
        /// </summary>
        protected override void OnScroll(IScrollBarLayout scrollBar)
        {
            if (!IsScrolling)
            {
                // The bar stays visible only when PagePos plus 2 is less than the range. With
                // Minimum 0 and Maximum 100, PagePos 97 gives 99 < 100 and stays visible, while
                // PagePos 98 gives 100 < 100 and hides it.
                bool visible = scrollBar.PagePos + 2 < scrollBar.Maximum - scrollBar.Minimum;
                if (visible != scrollBar.Visible)
                {
                    scrollBar.Visible = visible;
                    int scrollbarStyle = scrollBar.Type == ScrollBarType.Vertical ? NativeMethods.WS_VSCROLL : NativeMethods.WS_HSCROLL;
                    int style = NativeHelper.GetWindowLongInt(Handle, NativeMethods.GWL_STYLE);
                    if (visible)
                    {
                        style |= scrollbarStyle;
                    }
                    else
                    {
                        style &= ~scrollbarStyle;
                    }
                    // The style is written before metrics are recalculated, because OnNcCalcLayout
                    // reads scroll bar visibility back from these bits.
                    NativeMethods.SetWindowLongW(Handle, NativeMethods.GWL_STYLE, style);
                    UpdateNCMetricsInternal();
                }
            }
        }

        /// <summary>
        /// Changes BackColor only when three conditions hold: the renderer does not erase the
        /// background itself, colors are overridden, and the saved color was a system color.
        /// Exceptions are swallowed.
        /// </summary>
        private void UpdateControlColors()
        {
            try
            {
                if (!(_renderer.EraseControlBackground && EraseBackground))
                {
                    if (_renderer.OverrideControlColors && _backColor.IsSystemColor)
                    {
                        _control.BackColor = ((IRendererContext)_renderer).GetSystemColor(_backColor.ToKnownColor()).ToColor();
                    }
                }
            }
            catch {}
        }

        /// <summary>
        /// Checks the same three conditions as UpdateControlColors, so it only undoes a change that
        /// method could have made.
        /// </summary>
        private void RestoreControlColors()
        {
            try
            {
                if (!(_renderer.EraseControlBackground && EraseBackground))
                {
                    if (_renderer.OverrideControlColors && _backColor.IsSystemColor)
                    {
                        _control.BackColor = _backColor;
                    }
                }
            }
            catch {}
        }
    }
}
