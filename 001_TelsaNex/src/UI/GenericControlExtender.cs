/*
 * Attaches to any Windows Forms control with no control-specific drawing. It only holds the
 * renderer context and defers to the shared extender handling. In design mode, messages bypass
 * that handling and go straight to the default window procedure.
 */
using System;
using System.Windows.Forms;
using TelsaNex.Drawing;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
  internal sealed class GenericControlExtender : WinFormsExtenderControl
  {
    private Control _control;
    private IRendererContext _renderer;

    public GenericControlExtender (Control control) : base(control)
    {
      _control = control;
    }

    public override object Renderer
    {
      get
      {
        return _renderer;
      }
      set
      {
        // An assigned renderer must implement IRendererContext, or this cast throws.
        _renderer = (IRendererContext) value;
        base.Renderer = value;
      }
    }

    public override void Refresh()
    {
      base.Refresh();
    }

    protected override void WndProc (ref Message m)
    {
      if (!this.DesignMode)
        base.WndProc(ref m);
      else
        DefWndProc(ref m);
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
      base.InitializeControl (handle);
    }

    protected override void RestoreControl(IntPtr handle)
    {
      base.RestoreControl (handle);
    }
  }
}
