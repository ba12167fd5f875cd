/*
 * Paints a Windows Forms PictureBox through the theme renderer and supports see-through
 * backgrounds. Painting always renders into an off-screen surface sized to the client area and
 * copies the result to the target device context. WM_PAINT copies only the invalid rectangle,
 * while WM_PAINT with a device context in wParam and WM_PRINTCLIENT repaint the whole client area.
 * OnPaint layers the background (parent content, a system brush or a solid colour), then the
 * background image, then the image placed by CalculateImageRectangle. Border width and border
 * drawing follow the control's BorderStyle in the non-client layout and paint overrides.
 */
using System;
using System.Windows.Forms;

using TelsaNex.Drawing;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI {
  internal sealed class PictureBoxExtender : ScrollableControlExtender, ITransparentControl {
    private PictureBox _control;
    private Control _bkgrdControl;
    private IPictureBoxRenderer _renderer;

    public PictureBoxExtender(PictureBox control) : base(control, new ScrollableControlLayout()) {
      _control = control;
    }

    protected override void WndProc(ref Message m) {
      switch (m.Msg) {
        case NativeMethods.WM_PAINT:
          WmPaint(ref m);
          return;

        case NativeMethods.WM_MOVE:
          WmMove(ref m);
          return;

        case NativeMethods.WM_ERASEBKGND:
          WmEraseBkgrd(ref m);
          return;

        case NativeMethods.WM_PRINTCLIENT:
          WmPrintClient(ref m);
          return;
      }
      base.WndProc(ref m);
    }

    private void WmPaint(ref Message m) {
      // A non-zero wParam supplies the device context to paint into, so the BeginPaint path is
      // skipped and the whole client area is drawn.
      if (m.WParam != IntPtr.Zero) {
        WmPaint(m.WParam);
      } else {
        if (CustomPaint) {
          DefWndProc(ref m);
        }

        NativeMethods.PAINTSTRUCT ps;
        IntPtr hdc = NativeMethods.BeginPaint(m.HWnd, out ps);
        RectangleX clipRect = NativeHelper.ToRectangle(ps.rcPaint);
        if (clipRect.IsValid) {
          RectangleX clientRect = NativeHelper.GetClientRect(m.HWnd);

          GDISurface surface = ((IRendererContext)_renderer).GetSurface(clientRect.Size);
          // Clipping limits OnPaint's drawing to the invalid rectangle, and only that rectangle is
          // copied to the window.
          surface.SelectClip(clipRect);
          OnPaint(surface, clientRect, clipRect);
          surface.BitBlt(hdc, clipRect);
       }

        NativeMethods.EndPaint(m.HWnd, ref ps);
        // Design-time overlays over the repainted area are invalidated so they redraw on top of
        // the new content.
        if (DesignOverlay != null) {
          DesignOverlay.InvalidateOverlays(clipRect);
        }
      }
      m.Result = IntPtr.Zero;
    }

    private void WmPrintClient(ref Message m) {
      IntPtr hDC = m.WParam;
      if (hDC != IntPtr.Zero) {
        WmPaint(hDC);
      }
      m.Result = IntPtr.Zero;
    }

    private void WmPaint(IntPtr hDC) {
      RectangleX clientRect = NativeHelper.GetClientRect(Handle);

      GDISurface surface = ((IRendererContext)_renderer).GetSurface(clientRect.Size);
      OnPaint(surface, clientRect, clientRect);
      surface.BitBlt(hDC, clientRect);
    }

    private void WmEraseBkgrd(ref Message m) {
      // Nothing is drawn here because OnPaint covers the whole background; returning 1 marks it as
      // erased.
      m.Result = new IntPtr(1);
    }

    private void WmNcPaint(ref Message m) {
      if (_control.BorderStyle != BorderStyle.None) {
        IntPtr hDC = NativeMethods.GetDCEx(m.HWnd, IntPtr.Zero, (uint)(NativeMethods.DCXFlags.Window | NativeMethods.DCXFlags.Cache));
        RectangleX bounds = NativeHelper.GetWindowRect(m.HWnd);

        GDISurface surface = ((IRendererContext)_renderer).GetSurface(bounds.Size);
        surface.Attach(hDC);
        _renderer.DrawBorder(surface, bounds, _control.BorderStyle, PictureBoxStates.Normal);
        surface.Detach(hDC);

        NativeMethods.ReleaseDC(m.HWnd, hDC);
        m.Result = IntPtr.Zero;
      } else {
        base.WndProc(ref m);
      }
    }

    private void WmMove(ref Message m) {
      base.WndProc(ref m);
      // Moving a borderless control changes which part of the parent shows through, so the control
      // is repainted.
      if (_control.BorderStyle == BorderStyle.None) {
        Invalidate();
      }
    }

    public override object Renderer {
      get { return _renderer; }
      set {
        _renderer = (IPictureBoxRenderer)value;
        base.Renderer = value;
      }
    }

    /// <summary>
    /// Gets or sets the parent control of the control during transparency painting;
    /// otherwise <c>null</c>.
    /// </summary>
    Control ITransparentControl.BackgroundControl {
      get { return _bkgrdControl; }
      set { _bkgrdControl = value; }
    }

    protected override void Dispose(bool disposing) {
      if (disposing && !IsDisposed) {
        _control = null;
        _renderer = null;
        _bkgrdControl = null;
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Computes the image rectangle from bounds according to SizeMode and is called only when Image
    /// is set. Normal and AutoSize keep the top-left corner and use the image's own size, and
    /// StretchImage fills the bounds. CenterImage with 100x80 bounds at (0,0) and a 40x20 image
    /// gives (30,30). Zoom scales by the smaller client-to-image ratio: a 400x100 image in a
    /// 200x100 client gives scale 0.5 and a size of 200x50 at (0,25).
    /// </summary>
    private RectangleX CalculateImageRectangle(RectangleX bounds) {
      switch (_control.SizeMode) {
        case PictureBoxSizeMode.AutoSize:
        case PictureBoxSizeMode.Normal:
          bounds.Size = _control.Image.Size;
          return bounds;

        case PictureBoxSizeMode.StretchImage:
          return bounds;

        case PictureBoxSizeMode.CenterImage:
          bounds.X += (bounds.Width - _control.Image.Width) / 2;
          bounds.Y += (bounds.Height - _control.Image.Height) / 2;
          bounds.Size = _control.Image.Size;
          return bounds;

        case PictureBoxSizeMode.Zoom:
          System.Drawing.Size size = _control.Image.Size;
          float scale = Math.Min((float)_control.ClientRectangle.Width / (float)size.Width, (float)_control.ClientRectangle.Height / (float)size.Height);
          bounds.Width = (int)(size.Width * scale);
          bounds.Height = (int)(size.Height * scale);

          bounds.X = (_control.ClientRectangle.Width - bounds.Width) / 2;
          bounds.Y = (_control.ClientRectangle.Height - bounds.Height) / 2;
          break;
      }
      return bounds;
    }
    protected override void InitializeControl(IntPtr handle) {
      base.InitializeControl(handle);
      UpdateNCMetrics();
    }

    protected override void RestoreControl(IntPtr handle) {
      base.RestoreControl(handle);
      UpdateNCMetrics();
    }

    protected override void OnNcCalcLayout(IScrollableControlLayout layout) {
      // The base sets a width from the window style bits; this override then replaces it using
      // BorderStyle and the system border metrics.
      base.OnNcCalcLayout(layout);

      if (_control.BorderStyle == BorderStyle.FixedSingle) {
        layout.BorderWidth = SystemInformation.BorderSize.Width;
      } else if (_control.BorderStyle == BorderStyle.Fixed3D) {
        layout.BorderWidth = SystemInformation.Border3DSize.Width;
      } else {
        layout.BorderWidth = 0;
      }
    }

    private void OnPaint(GDISurface surface, RectangleX client, RectangleX clip) {
      GDIColor backColor = new GDIColor(_control.BackColor);
      // KnownColor.Control is treated like transparency, so a picture box left at the default back
      // colour shows its parent.
      if (backColor.IsTransparent || backColor.ColorIndex == System.Drawing.KnownColor.Control) {
        Control bkgrdControl = _control.Parent;
        // A background control set through ITransparentControl replaces the parent, but only while
        // it has a handle and is visible.
        if (_bkgrdControl != null && _bkgrdControl.IsHandleCreated && NativeMethods.IsWindowVisible(_bkgrdControl.Handle)) {
          bkgrdControl = _bkgrdControl;
        }
        DrawParentBackground(surface, bkgrdControl, client, clip);
      } else if (backColor.IsSystemColor) {
        surface.FillRectangle(clip, ((IRendererContext)_renderer).GetSystemBrush(backColor.ColorIndex));
      } else {
        surface.FillRectangle(clip, backColor);
      }

      if (_control.BackgroundImage != null) {
        SystemPaint.DrawBackgroundImage(surface, _control, client, clip, PointX.Empty);
      }

      // Padding.All is -1 when the sides differ, and in that case each side is deflated
      // separately; Padding(2,4,2,4) deflates left and right by 2 and top and bottom by 4.
      System.Windows.Forms.Padding margin = _control.Padding;
      if (margin.All != 0) {
        if (margin.All > 0) {
          client.Deflate(margin.All);
        }
        else {
          client.Deflate(margin.Left, margin.Top, margin.Right, margin.Bottom);
        }
      }

      if (_control.Image != null) {
        using (System.Drawing.Graphics graphics = surface.CreateGraphics(true)) {
          RectangleX imageBounds = CalculateImageRectangle(client);
          graphics.DrawImage(_control.Image, imageBounds);
        }
      }
    }

    protected override void OnNcPaint(GDISurface surface, RectangleX bounds, IntPtr region) {
      // The themed border is drawn before the base non-client painting runs.
      if (_control.BorderStyle != BorderStyle.None) {
        _renderer.DrawBorder(surface, bounds, _control.BorderStyle, PictureBoxStates.Normal);
      }

      base.OnNcPaint(surface, bounds, region);
    }
  }
}
