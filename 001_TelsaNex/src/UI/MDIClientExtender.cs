/*
 * Keeps an MDI workspace window in step with the theme. It draws a client-edge border in the
 * non-client area through the renderer and tracks whether the scroll bars should show. Non-client
 * layout reads scroll bar visibility from the window's WS_VSCROLL and WS_HSCROLL style bits, and
 * OnScroll flips those bits and recalculates the frame when the scroll range changes. Tile and
 * cascade requests are handled first by the default procedure, after which every child frame is
 * redrawn at once.
 */
using System;
using System.Windows.Forms;
using TelsaNex.Drawing;
using TelsaNex.UI.Interop;
using static TelsaNex.UI.Interop.NativeMethods;

namespace TelsaNex.UI
{
  internal sealed class MDIClientExtender : ScrollableControlExtender
  {
    private MdiClient _control;
    private IMDIClientRenderer _renderer;

    /// <summary>
    /// Background colour captured at construction. It is used to map a system colour to the
    /// renderer's value and later to put the original back.
    /// </summary>
    private System.Drawing.Color _backColor;

    public MDIClientExtender (MdiClient control) : base(control, new ScrollableControlLayout())
    {
      _control = control;
      _backColor = _control.BackColor;
    }

    protected override void WndProc (ref Message m)
    {
      switch (m.Msg)
      {
      case WM_NCACTIVATE:
        WmNcActivate(ref m);
        break;
      case WM_MDITILE:
        WmMdiTile(ref m);
        break;
      case WM_MDICASCADE:
        WmMdiCascade(ref m);
        break;
      default:
        base.WndProc(ref m);
        break;
      }
    }

    private void WmNcActivate (ref Message m)
    {
      // Default activation runs first so that the redrawn frame shows the new active state.
      DefWndProc(ref m);
      RedrawFrameInternal();
    }

    //  Maximized window needs a repaint after mditile message
    private void WmMdiTile (ref Message m)
    {
      DefWndProc(ref m);
      this.RedrawMdiChildFrames();
    }

    private void WmMdiCascade (ref Message m)
    {
      DefWndProc(ref m);
      this.RedrawMdiChildFrames();
    }

    public override object Renderer
    {
      get
      {
        return _renderer;
      }
      set
      {
        _renderer = (IMDIClientRenderer) value;
        base.Renderer = value;
      }
    }

    protected override void Dispose (bool disposing)
    {
      if (disposing && !IsDisposed)
      {
        _control = null;
        _renderer = null;
      }

      base.Dispose(disposing);
    }

    protected override void InitializeControl (IntPtr handle)
    {
      base.InitializeControl(handle);
      UpdateNCMetrics();
    }

    protected override void RestoreControl (IntPtr handle)
    {
      base.RestoreControl(handle);
      UpdateNCMetrics();
    }

    private void RedrawMdiChildFrames ()
    {
      for (int i = 0; i < _control.Controls.Count; i++)
      {
        // RDW_FRAME together with RDW_INVALIDATE and RDW_UPDATENOW repaints each child's frame
        // immediately instead of on the next paint cycle.
        NativeMethods.RedrawWindow(_control.Controls[i].Handle, IntPtr.Zero, IntPtr.Zero, 
          RDW_UPDATENOW | RDW_FRAME | RDW_INVALIDATE);
      }
    }

    protected override void OnNcCalcLayout (IScrollableControlLayout layout)
    {
      base.OnNcCalcLayout (layout);

      int style = this.Handle.GetWindowLongInt(GWL_STYLE);
      layout.VScrollBar.Visible = ((style & WS_VSCROLL) != 0);
      layout.HScrollBar.Visible = ((style & WS_HSCROLL) != 0);
      // Two pixels of border, matching the client-edge border drawn in OnNcPaint.
      layout.BorderWidth = 2;
    }

    protected override void OnNcPaint (GDISurface surface, RectangleX bounds, IntPtr region)
    {
      _renderer.DrawBorder(surface, bounds, SystemBorderStyle.ClientEdge);
      base.OnNcPaint(surface, bounds, region);
    }

    private void UpdateNCMetricsInternal ()
    {
      RectangleX bounds = RectangleX.Empty;
      OnNcCalcSize(this.Layout.Bounds, ref bounds);
      RedrawFrameInternal();
    }

    //  When scroll bar appears/disappears, make neccessary adjustments to non-client metrics
    protected override void OnScroll (IScrollBarLayout scrollBar)
    {
      if (!this.IsScrolling)
      {
        // A bar is shown only while its page plus 2 is less than its range. With minimum 0 and
        // maximum 100, a page of 98 hides the bar (100 < 100 is false), and a page of 50 shows it.
        bool vis = (scrollBar.PagePos + 2 < scrollBar.Maximum - scrollBar.Minimum);
        if (vis != scrollBar.Visible)
        {
          scrollBar.Visible = vis;

          int styleBit = scrollBar.Type == ScrollBarType.Vertical ? WS_VSCROLL : WS_HSCROLL;
          int style = this.Handle.GetWindowLongInt(GWL_STYLE);
          // The style bit is kept in line with the new visibility because OnNcCalcLayout reads it
          // when the frame is recalculated.
          if (vis) style |= styleBit; else style &= ~styleBit;
          NativeMethods.SetWindowLongW(this.Handle, GWL_STYLE, style);
          UpdateNCMetricsInternal();
        }
      }
    }

    private void UpdateControlColors ()
    {
      try
      {
        // Nothing changes when the renderer erases the control background itself. Otherwise a
        // system back colour is swapped for the renderer's mapping, and any exception is
        // swallowed.
        if (_renderer.EraseControlBackground && this.EraseBackground)
          return;

        if (_renderer.OverrideControlColors && _backColor.IsSystemColor)
        {
          _control.BackColor = ((IRendererContext)_renderer).GetSystemColor(_backColor.ToKnownColor()).ToColor();
        }
      }
      catch {}
    }

    private void RestoreControlColors ()
    {
      try 
      {
        if (_renderer.EraseControlBackground && this.EraseBackground)
          return;

        if (_renderer.OverrideControlColors && _backColor.IsSystemColor)
        {
          _control.BackColor = _backColor;
        }
      }
      catch {}
    }
  }
}
