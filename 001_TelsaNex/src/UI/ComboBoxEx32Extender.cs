/*
 * Extends an extended combo box. It reads the window style once when it attaches, after the base
 * initialisation and the call to UpdateVisualStyles. Reflected WM_COMMAND messages are consumed
 * here. A drop-down or close-up notification invalidates the control, but only when one of the
 * owner-draw styles is set, so the themed drawing is refreshed when the list opens or closes. All
 * other messages go to the base procedure.
 */
using System;
using TelsaNex.UI.Interop;
using TelsaNex.Drawing;

namespace TelsaNex.UI
{
  /// <summary>
  /// Represents the Windows ComboBoxEx32 control extender class.
  /// </summary>
  internal sealed class ComboBoxEx32Extender : Win32ExtenderControl
  {
    #region Private members
    private IComboBoxRenderer _renderer;
    /// <summary>
    /// Captured once in InitializeControl; it is not refreshed when the window style changes later.
    /// </summary>
    private int               _style;

    #endregion

    #region Initialization
    /// <summary>
    /// Initializes a new instance of the ComboBoxEx32Extender class.
    /// </summary>
    /// <param name="hWnd">The handle of the window to extend.</param>
    public ComboBoxEx32Extender(IntPtr hWnd) : base(hWnd)
    {
    }
    #endregion

    #region Overridden members
    /// <summary>
    /// Processes window messages.
    /// </summary>
    /// <param name="m">The Message to process.</param>
    protected override void WndProc(ref Message m)
    {
      switch(m.Msg)
      {
        // Reflected commands stop in SmReflectCommand and never reach the base procedure, whatever
        // their code.
        case (NativeMethods.WM_REFLECT+NativeMethods.WM_COMMAND):
          SmReflectCommand(ref m);
          break;
        default:
          base.WndProc(ref m);
          break;
      }
    }

    private void SmReflectCommand(ref Message m)
    {
      // The whole WParam value is compared with the drop-down and close-up codes, and any other
      // value is ignored.
      int notify = NativeHelper.TOINT32(m.WParam);
      // Notify codes override
      if((notify == NativeMethods.CBN_DROPDOWN) ||
	(notify == NativeMethods.CBN_CLOSEUP))
      {
        if((_style & (NativeMethods.CBS_OWNERDRAWFIXED|NativeMethods.CBS_OWNERDRAWVARIABLE)) != 0)
	{
          Invalidate();
	}
      }
    }

    private void WmCtlColorListBox(ref Message  m)
    {
      DefWndProc(ref m);
    }
    #endregion

    #region Base class overrides
    /// <summary>
    /// Gets or sets the renderer used to render the control client.
    /// </summary>
    public override object Renderer
    {
      get
      {
        return _renderer;
      }
      set
      {
        _renderer = (IComboBoxRenderer)value;
        base.Renderer = value;
      }
    }
  
    #endregion

    #region Base class overrides
      /// <summary>
      /// Releases the unmanaged resources used by the ComboBoxEx32Extender class and
      /// optionally releases the managed resources.
      /// </summary>
      /// <param name="disposing"><c>true</c> an REaleses
      /// both managed and unmanaged resources. Otherwise, <c>false</c> releases
      /// only unmanaged resources.</param>
      protected override void Dispose(bool disposing)
      {
        if(disposing && !IsDisposed)
        {
          // Only the reference is cleared; the renderer is not disposed by this class.
          _renderer = null;
        }
        base.Dispose(disposing);
      }
    #endregion

    /// <summary>
    /// Initializes the control.
    /// </summary>
    /// <param name="handle">The native window handle.</param>
    protected override void InitializeControl(IntPtr handle)
    {
      base.InitializeControl(handle);
      // Visual styles are updated before the style is read, so _style holds the value from after
      // that call.
      UpdateVisualStyles(false);

      _style      = NativeHelper.GetWindowLongInt(handle, NativeMethods.GWL_STYLE);
    }
  }
}
