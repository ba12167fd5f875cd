/*
 * Handles a Splitter's window messages so that its client background and border are painted
 * through the assigned ISplitterRenderer. Paint messages draw into an off-screen GDISurface sized
 * to the area, then copy the result to the target DC. Non-client messages shrink the client area
 * by the system border width and have the renderer draw the border. Renderer must be assigned
 * before these messages arrive. The splitter's BackColor is captured once, so a system color can
 * be swapped for the renderer's color and later put back.
 */
#region Using directives
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TelsaNex.UI.Interop;
using TelsaNex.Drawing;

#endregion

namespace TelsaNex.UI
{

  /// <summary>
  /// Implements styled non-client area painting for the <see cref="System.Windows.Forms.Splitter"/> control
  /// </summary>
  internal sealed class SplitterExtender : WinFormsExtenderControl, IPaletteControl
  {
    /// <summary>
    /// GetDCEx flags that request a DC for the whole window, including its non-client area, taken
    /// from the DC cache.
    /// </summary>
    private const uint DCX_WINDOW     = 0x0001;
    private const uint DCX_CACHE      = 0x0002;
    private const int  WVR_VREDRAW    = 0x0200;
    private const int  WVR_VALIDRECTS = 0x0400;

    private Splitter         _control;
    private ISplitterRenderer _renderer;
    /// <summary>
    /// The BackColor at construction: UpdateControlColors maps it and RestoreControlColors puts it
    /// back.
    /// </summary>
    private System.Drawing.Color _backColor;

    public SplitterExtender(Splitter control) : base (control)
    {
      _control      = control;
      _backColor    = _control.BackColor;
    }


    #region Control overrides

    protected override void WndProc(ref Message m)
    {
      switch (m.Msg)
      {
        case NativeConstants.WM_PAINT:
          WmPaint(ref m);
          break;
        case NativeConstants.WM_NCPAINT:
          WmNcPaint(ref m);
          break;
        case NativeConstants.WM_PRINTCLIENT:
          WmPrintClient(ref m);
          break;
        case NativeConstants.WM_NCCALCSIZE:
          WmNcCalcSize(ref m);
          break;
        default:
          base.WndProc (ref m);
          break;
      }
    }

 		private void WmPaint(ref Message m)
		{
			// A non-zero wParam is taken as a device context to paint into directly, without
			// BeginPaint.
			if (m.WParam != IntPtr.Zero)
			{
				WmPaint(m.WParam);
			}
			else
			{
        // The extender paints only when both the renderer and the extender want the background
        // erased; otherwise the splitter paints itself.
        if (_renderer.EraseControlBackground && EraseBackground)
		    {
          NativeMethods.PAINTSTRUCT ps;
          // BeginPaint and EndPaint always run as a pair, so the update region is validated even
          // when the clip is empty and nothing is drawn.
          IntPtr hDC = NativeMethods.BeginPaint(m.HWnd, out ps);
          RectangleX clip = NativeHelper.ToRectangle(ps.rcPaint);
          if (clip.IsValid)
          {
            RectangleX client        = NativeHelper.GetClientRect(m.HWnd);
            GDISurface surface   = _renderer.GetSurface(client.Size);
            // Drawing is limited to the invalid rectangle, and only that rectangle is copied to
            // the screen.
            surface.SelectClip(clip);
            OnPaint(surface, client, clip);
            surface.BitBlt(hDC, clip);
          }
          NativeMethods.EndPaint(m.HWnd, ref ps);
          m.Result = System.IntPtr.Zero;
			  }
        else
        {
          base.WndProc (ref m);
        }
      }
		}

    private void WmNcPaint(ref Message m)
    {
      BorderStyle borderStyle = _control.BorderStyle;
      // Without a border there is no non-client area to draw, so default processing handles the
      // message.
      if (borderStyle == BorderStyle.None)
      {
        DefWndProc(ref m);
        return;
      }
      IntPtr hDC           = NativeMethods.GetDCEx(m.HWnd, IntPtr.Zero, DCX_WINDOW | DCX_CACHE); 
      RectangleX windowRect       = NativeHelper.GetWindowRect(m.HWnd);
      GDISurface surface  = _renderer.GetSurface(windowRect.Size);
      _renderer.DrawBorder(surface, windowRect, _control.BorderStyle);
      // A margin of 1 pixel is passed for FixedSingle and 2 for the other border style, Fixed3D.
      if (borderStyle == BorderStyle.FixedSingle)
      {
        surface.BitBlt(hDC, new Margins (1));
      }
      else
      {
        surface.BitBlt(hDC, new Margins (2));
      }
      NativeMethods.ReleaseDC(m.HWnd, hDC);
      m.Result = System.IntPtr.Zero;
    }

    private void WmNcCalcSize(ref Message m)
    {
      if (_control.BorderStyle == BorderStyle.None)
      {
        DefWndProc(ref m);
      }
      else
      {
        NativeMethods.NCCALCSIZE_PARAMS param = new NativeMethods.NCCALCSIZE_PARAMS();
        // lParam holds NCCALCSIZE_PARAMS when wParam is non-zero, otherwise a single rectangle that
        // stands for rgrc1. rgrc1 is deflated by the single or 3D border width from
        // SystemInformation and written back, which leaves that band as non-client area for
        // WmNcPaint to draw.
        bool isParams = m.WParam != IntPtr.Zero;
        if (isParams)
          param = (NativeMethods.NCCALCSIZE_PARAMS) Marshal.PtrToStructure(m.LParam, typeof (NativeMethods.NCCALCSIZE_PARAMS));
        else
          param.rgrc1 = (NativeMethods.RECT) Marshal.PtrToStructure(m.LParam, typeof (NativeMethods.RECT));
        RectangleX bounds = NativeHelper.ToRectangle(param.rgrc1);
        if (_control.BorderStyle == BorderStyle.FixedSingle)
        {
          bounds.Deflate(System.Windows.Forms.SystemInformation.BorderSize.Width);
        }
        else
        {
          bounds.Deflate(System.Windows.Forms.SystemInformation.Border3DSize.Width);
        }
        param.rgrc1 = NativeHelper.FromRectangle(bounds);
        if (!isParams)
        {
          Marshal.StructureToPtr(param.rgrc1, m.LParam, false);
          m.Result = IntPtr.Zero;
          return;
        }
        Marshal.StructureToPtr(param, m.LParam, false);
        m.Result = (IntPtr) (WVR_VALIDRECTS | WVR_VREDRAW);
      }
    }

	  /// <summary>
	  /// WM_PRINTCLIENT asks the control to render into the DC in wParam, so the whole client area
	  /// is painted there.
	  /// </summary>
	  private void WmPrintClient(ref Message m)
    {
      if (_renderer.EraseControlBackground && EraseBackground && m.WParam != IntPtr.Zero)
		  {
        WmPaint(m.WParam);
        m.Result = System.IntPtr.Zero;
      }
      else
      {
        base.WndProc (ref m);
      }
    }

    private void WmPaint(IntPtr hDC)
		{
      RectangleX client        = NativeHelper.GetClientRect(this.Handle);
      GDISurface surface   = _renderer.GetSurface(client.Size);
      OnPaint(surface, client, client);
      surface.BitBlt(hDC, client);
		}

    #endregion
    #region implementation of IPaletteControl

    public override object Renderer
    {
      get { return _renderer; }
      set
      {
        // A value that is not an ISplitterRenderer throws InvalidCastException before the base
        // renderer changes.
        _renderer  = (ISplitterRenderer) value;
        base.Renderer = value;
      }
    }

    public override void Refresh()
    {
      base.Refresh();
      // Colors are reapplied only while IsExtended is true.
      if (IsExtended)
      {
         UpdateControlColors();
      }
    }

    void IPaletteControl.UpdateControlColors()
    {
      UpdateControlColors();
    }

    void IPaletteControl.RestoreControlColors()
    {
      RestoreControlColors();
    }

    #endregion

    protected override void Dispose(bool disposing)
    {
      if (disposing && !IsDisposed)
      {
        _control   = null;
        _renderer  = null;
      }
      base.Dispose(disposing);
    }

    internal void OnPaint(GDISurface surface, RectangleX client, RectangleX clip)
    {
      GDIColor bkgrdColor = new GDIColor(_control.BackColor);
      // The Control color uses the renderer's default brush, other system colors use the
      // renderer's brush for that color, and any other color is filled as given.
      if (bkgrdColor.ColorIndex == System.Drawing.KnownColor.Control)
      {
        surface.FillRectangle(clip, _renderer.DefaultBkgrdBrush);
      }
      else if (bkgrdColor.IsSystemColor)
      {
        surface.FillRectangle(clip, _renderer.GetSystemBrush(bkgrdColor.ColorIndex));
      }
      else
      {
        surface.FillRectangle(clip, bkgrdColor);
      }
    }

    private void UpdateControlColors()
    {
      try
      {
        // The color is overridden only when the splitter paints its own background, the renderer
        // allows overriding, and the captured BackColor is a system color; any exception leaves
        // the color unchanged.
        if (!_renderer.EraseControlBackground || !EraseBackground)
        {
          if (_renderer.OverrideControlColors && this._backColor.IsSystemColor)
          {
            _control.BackColor = _renderer.GetSystemColor(_backColor.ToKnownColor()).ToColor();
          }
        }
      }
      catch
      {}
    }

    private void RestoreControlColors()
    {
      try
      {
        // Uses the same conditions as UpdateControlColors, so only a color that method could have
        // changed is restored.
        if (!_renderer.EraseControlBackground || !EraseBackground)
        {
          if (_renderer.OverrideControlColors && this._backColor.IsSystemColor)
          {
            _control.BackColor = _backColor;
          }
        }
      }
      catch
      {}
    }

    protected override void InitializeControl(IntPtr handle)
    {
      // Base setup runs first, then the non-client metrics and colors are refreshed for the newly
      // attached window.
      base.InitializeControl(handle);
      this.UpdateNCMetrics();
      this.UpdateControlColors();
    }

    protected override void RestoreControl(IntPtr handle)
    {
      base.RestoreControl(handle);
      UpdateNCMetrics();
      RestoreControlColors();
    }
  }
}
