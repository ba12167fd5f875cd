/*
 * Repaints a Windows Forms label through a label renderer while honouring the label's own colours,
 * padding, alignment, image, ellipsis and mnemonic settings. Paint requests from WM_PAINT, or from
 * WM_PRINTCLIENT with a supplied device context, all lead into OnPaint. OnPaint fills the
 * background, adjusts the layout rectangle, builds DrawText flags and hands the text to the
 * renderer on an off-screen surface that is then copied out. A transparent or control-coloured
 * background is taken from the parent, or from an optional background control set through
 * ITransparentControl. Keyboard-cue visibility is tracked from WM_UPDATEUISTATE, and a GDI font is
 * kept only while the label uses a non-default font.
 */
namespace TelsaNex.UI
{
	using System;
	using System.Windows.Forms;
	using TelsaNex.Drawing;
	using TelsaNex.UI;
	using TelsaNex.UI.Interop;
	using static TelsaNex.UI.Interop.NativeMethods;

	internal sealed class LabelExtender : WinFormsExtenderControl, ITransparentControl
	{
    /// <summary>
    /// Initializes a new instance of the LabelExtender class
    /// </summary>
    /// <param name="control"></param>
    public LabelExtender (Label control) : base(control)
		{
			// Access-key underlines start hidden until a UI-state message or the system setting
			// says otherwise.
			_hideAccel = true;
			_control = control;
			// Unsubscribed in Dispose. The handler rebuilds the cached GDI font.
			_control.FontChanged += new EventHandler(this.control_FontChanged);
		}

		/// <summary>
		/// Processes the windows messages
		/// </summary>
		/// <param name="m">The message to process</param>
		protected override void WndProc (ref Message m)
		{
			switch (m.Msg)
			{
        case WM_PAINT:    //  15
          WmPaint(ref m);
          break;
        case WM_ERASEBKGND:   //  20
          WmEraseBkgrd(ref m);
          break;
        case WM_PRINTCLIENT:  //  792
          WmPrintClient(ref m);
          break;
        case WM_MOVE:   //  3
          WmMove(ref m);
          break;
        case WM_UPDATEUISTATE:  //  0x0128
          WmUpdateUIState(ref m);
          break;
        default:  
				base.WndProc (ref m);
          break;
			}
		}

    /// <summary>
    /// Processes the WM_PAINT message
    /// </summary>
    /// <param name="m"></param>
    private void WmPaint (ref Message m)
    {
      if (m.WParam != IntPtr.Zero) //  wParam contains the handle to the device context
      {
        // A device context in wParam means the caller wants the whole client area drawn into it,
        // so BeginPaint is skipped.
        WmPaint (m.WParam);
        m.Result = IntPtr.Zero;
        return;
      }

      if (CustomPaint) 
      {
        DefWndProc(ref m);
      }

      NativeMethods.PAINTSTRUCT ps;
      IntPtr hDC = NativeMethods.BeginPaint(m.HWnd, out ps);

      RectangleX paintRect = ps.rcPaint.ToRectangle();
      if (paintRect.IsValid)
      {
        RectangleX clientRect = TelsaNex.UI.Interop.NativeHelper.GetClientRect(m.HWnd);
        // OnPaint draws the whole client area on the surface, and only the invalid rectangle is
        // copied to the screen.
        GDISurface surface = ((IRendererContext) _renderer).GetSurface(clientRect.Size);

        surface.SelectClip(paintRect);
        this.OnPaint(surface, clientRect, paintRect);

        surface.BitBlt(hDC, paintRect);
      }
      NativeMethods.EndPaint(m.HWnd, ref ps);

      m.Result = IntPtr.Zero;
    }

    /// <summary>
    /// Processes the WM_PRINTCLIENT
    /// </summary>
    /// <param name="m"></param>
    private void WmPrintClient (ref Message m)
    {
      IntPtr hDC = m.WParam;
      if (hDC != IntPtr.Zero) //  wParam contains the handle to the device context
        WmPaint(hDC);

      m.Result = IntPtr.Zero;
    }

    /// <summary>
    /// Paints to the specified device context
    /// </summary>
    /// <param name="hDC">Handle to the device context</param>
    private void WmPaint (IntPtr hDC)
    {
      // There is no invalid region here, so the whole client rectangle serves as both the bounds
      // and the clip.
      RectangleX clientRect = this.Handle.GetClientRect();
      GDISurface surface = ((IRendererContext) _renderer).GetSurface(clientRect.Size);

      this.OnPaint(surface, clientRect, clientRect);
      surface.BitBlt(hDC, clientRect);
    }

    /// <summary>
    /// Do not erase the background
    /// </summary>
    /// <param name="m"></param>
    private void WmEraseBkgrd (ref Message m)
    {
      m.Result = (IntPtr) 1;
    }

    /// <summary>
    /// Processes the WM_UPDATEUISTATE message
    /// </summary>
    /// <param name="m"></param>
    private void WmUpdateUIState (ref Message m)
    {
      // The low word holds the action and the high word the flags. Only the accelerator flag is
      // tracked, and the message is still passed on.
      int change = NativeHelper.LOWORD(m.WParam);
      int flags = NativeHelper.HIWORD(m.WParam);
      if (change == UIS_SET)    //  set the specified states
      {
        if ((flags & UISF_HIDEACCEL) != 0)  //  keyboard cues should be hidden
          _hideAccel = true;
      }
      else if (change == UIS_CLEAR) //  remove the specified states
      {
        if ((flags & UISF_HIDEACCEL) != 0)  //  keyboard cues should be shown
          _hideAccel = false;
      }

      base.WndProc(ref m);
    }

    private void WmMove (ref Message m)
    {
      base.WndProc(ref m);

      // Repaints so that the background copied from behind the label matches its new position.
      if (_control.BorderStyle == BorderStyle.None)   //  label might be transparent
        this.Invalidate();
    }

    /// <summary>
    /// Gets or sets the control renderer
    /// </summary>
    public override object Renderer
    {
      get
      {
        return _renderer;
      }
      set
      {
        _renderer = (ILabelRenderer) value;
        base.Renderer = value;
      }
    }

    /// <summary>
    /// Gets or sets the background control to be used when the label is transparent
    /// </summary>
    Control ITransparentControl.BackgroundControl
    {
      get
      {
        return _bkgrdControl;
      }
      set
      {
        _bkgrdControl = value;
      }
    }

    /// <summary>
    /// Releases the unmanaged resources used by the LabelExtender and optionally releases the managed resources
    /// </summary>
    /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && !IsDisposed)
      {
        if (_font != null)
          _font.Dispose();
      
        _control.FontChanged -= new EventHandler(this.control_FontChanged);

        //  release managed resources
        _renderer = null;
        _control = null;
        _bkgrdControl = null;
      }

      base.Dispose(disposing);
    }

    /// <summary>
    /// Paints the background and the label text
    /// </summary>
    /// <param name="surface"></param>
    /// <param name="client"></param>
    /// <param name="clip"></param>
    private void OnPaint (GDISurface surface, RectangleX client, RectangleX clip)
    {
      //  Determine the state of the label
      LabelStates state = LabelStates.Normal;
      // The disabled state greys the text through the renderer and the image through DrawImage.
      if (!_control.Enabled)
        state = LabelStates.Disabled;

      //  winforms labels have a small margin on the left
      client.Left += WINFORMS_LABEL_OFFSET;

      //  Draw the background
      GDIColor color = new GDIColor(_control.BackColor);
      // A transparent colour and the plain Control colour both take the background from behind the
      // label. The background control is used only while it has a handle and is visible; otherwise
      // the parent is used.
      if (color.IsTransparent || color.ColorIndex == System.Drawing.KnownColor.Control)
      {
        Control parentCtrl = _control.Parent;
        if (_bkgrdControl != null && _bkgrdControl.IsHandleCreated &&
          NativeMethods.IsWindowVisible(_bkgrdControl.Handle))
        {
          parentCtrl = _bkgrdControl;
        }

        DrawParentBackground(surface, parentCtrl, client, clip);
      }
      else if (color.IsSystemColor)
      {
        // Other system colours go through the renderer's brush so they follow the theme, and
        // custom colours are filled as they are. Only the clip rectangle is filled.
        surface.FillRectangle(
          clip, ((IRendererContext) _renderer).GetSystemBrush(color.ColorIndex));
      }
      else
      {
        surface.FillRectangle(clip, color);
      }

      //  Adjust the drawing rectangle, if winform label padding is specified (introduced in .NET 2.0)
      Padding padding = _control.Padding;
      // Padding.All is 0 only when every side is 0, and -1 when the sides differ. So Padding(2)
      // deflates 2 pixels on every side, while Padding(1, 2, 3, 4) takes the per-side branch.
      if (padding.All != 0)
      {
        if (padding.All > 0)
          client.Deflate(padding.All);
        else
          client.Deflate(padding.Left, padding.Top, padding.Right, padding.Bottom);
      }

      //  Create format flags
      uint drawFlags = (uint) (DrawTextFlag.DT_WORDBREAK | DrawTextFlag.DT_EDITCONTROL);
      if (_control.AutoEllipsis)
        drawFlags |= (uint) DrawTextFlag.DT_END_ELLIPSIS;

      // With UseMnemonic off, ampersands are shown as written. Otherwise underlines are hidden
      // while keyboard cues are not visible.
      if (!_control.UseMnemonic)
        drawFlags |= (uint) DrawTextFlag.DT_NOPREFIX;
      else if (!IsKeyboardCuesVisible())  //  automatic accelerator processing
        drawFlags |= (uint) DrawTextFlag.DT_HIDEPREFIX;

      drawFlags |= SystemPaint.GetFormatAlignment(_control.TextAlign); //  horizontal and vertical alignment

      //  Draw the image
      if (_control.Image != null)
      {
        // The image is drawn before the text so the text lies on top of it.
        SystemPaint.DrawImage(surface, _control.Image, client, _control.ImageAlign, (state != LabelStates.Disabled));
      }

      //  Draw the text
      GDIColor foreColor = new GDIColor(_control.ForeColor);
      // The font is null here while the label uses the default font.
      _renderer.DrawText(surface, _control.Text, client, _font, drawFlags, foreColor, state);
    }

    private void control_FontChanged (Object sender, EventArgs e)
    {
      if (_font != null)
      {
        _font.Dispose();
        _font = null;
      }

      if (_control.Font != System.Windows.Forms.Control.DefaultFont)  //  custom font has been assigned
      {
        _font = new GDIFont(_control.Font);
      }
    }

    private bool IsKeyboardCuesVisible ()
    {
      // The first call resolves the initial state. The flag is set before the message is sent, so
      // a paint that happens during the send does not ask again. The root answers by sending
      // WM_UPDATEUISTATE to its children, which sets _hideAccel in WmUpdateUIState.
      if (!_uiState)  //  WM_UPDATEUISTATE otherwise
      {
        if (SystemInformation.MenuAccessKeysUnderlined) //  Keyboard cues is enabled for all users - always show
        {
          _hideAccel = false;
          _uiState = true;
        }
        else  //  ask the window to notify child windows about the initial keyboard cues state
        {
          IntPtr hWndRoot = NativeMethods.GetAncestor(Handle, GA_ROOT);
          _uiState = true;
          NativeMethods.SendMessageW(hWndRoot, 
            WM_CHANGEUISTATE, NativeHelper.MAKEINTPTR(UIS_SET, UISF_HIDEFOCUS | UISF_HIDEACCEL), IntPtr.Zero);
        }
      }

      return (!_hideAccel);
    }

    /// <summary>
    /// Initializes the given control handle
    /// </summary>
    protected override void InitializeControl(IntPtr handle)
    {
      base.InitializeControl (handle);
      if (_font == null && _control.Font != System.Windows.Forms.Control.DefaultFont)  //  custom font has been assigned
      {
        _font = new GDIFont(_control.Font);
      }
      // Forces a first themed paint with the newly attached handle.
      this.Invalidate();
    }

    /// <summary>
    /// Restores the given control handle
    /// </summary>
    protected override void RestoreControl(IntPtr handle)
    {
      base.RestoreControl (handle);

      // Restoring the handle drops the cached font so no GDI object outlives the themed state.
      if (_font != null)
      {
        _font.Dispose();
        _font = null;
      }
      this.Invalidate();
    }

    private Label _control;
    /// <summary>
    /// Optional control whose background replaces the parent's when the label is transparent.
    /// </summary>
    private Control _bkgrdControl;
    private ILabelRenderer _renderer;

    private bool _hideAccel;
    /// <summary>
    /// True once IsKeyboardCuesVisible has resolved the initial keyboard-cue state.
    /// </summary>
    private bool _uiState;

    /// <summary>
    /// Null while the label uses the default font. When it is set, this class creates and disposes
    /// it.
    /// </summary>
    private GDIFont _font;

    private const int ContentTop = 0x000F;
    private const int ContentMiddle = 0x00F0;
    private const int ContentBottom = 0x0F00;

    private const int WINFORMS_LABEL_OFFSET = 3;  //  2 pixel(s) left margin + 1 pixel border
	}
}
