/*
 * Takes over painting and state tracking for a WinForms Button. WndProc sends window messages to
 * handlers that update mouse, focus, keyboard-cue and default-button state and then repaint.
 * OnPaint draws into an off-screen GDISurface taken from the IButtonRenderer, in this order:
 * background, button face, background image, image and text, focus rectangle. The painted area is
 * then blitted to the window DC. When flat styles apply, the default window procedure paints
 * instead, and the renderer may swap system colors in FlatAppearance; the originals are saved
 * first and written back in RestoreControl.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;
using TelsaNex.Drawing;

namespace TelsaNex.UI
{
  internal sealed class ButtonExtender : WinFormsExtenderControl, ITransparentControl
  {
    public ButtonExtender(Button control)
      : base(control)
    {
      // Accelerator underlines start hidden until a WM_UPDATEUISTATE clear or the system setting
      // in IsKeyboardCuesVisible turns them on.
      _hideAccel = true;
      _hideFocus = false;
      _control = control;
      // Both handlers are removed in Dispose; delegates built from the same target and method
      // compare equal, so the removal matches these additions.
      _control.FontChanged += new EventHandler(control_FontChanged);
      _control.ParentChanged += new EventHandler(control_ParentChanged);
    }

    public override object Renderer
    {
      get
      {
        return _renderer;
      }
      set
      {
        // Keeps a typed copy for the paint and color code; a value that is not an IButtonRenderer
        // throws InvalidCastException before the base is updated.
        _renderer = (IButtonRenderer)value;
        base.Renderer = value;
      }
    }

    public override void Refresh()
    {
      base.Refresh();
      // Reapplies renderer colors only while the extender is attached, so a Refresh on an
      // unextended control leaves FlatAppearance untouched.
      if (IsExtended)
      {
        UpdateFlatStyleColors();
      }
    }

    #region ITransparentContro Members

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

    #endregion

    protected override void WndProc(ref Message m)
    {
      // In design mode, focus, press and mouse messages go straight to the base, so _focused and
      // _mouseState are not changed by designer clicks or hovering.
      if (DesignMode)
      {
        switch (m.Msg)
        {
          case Messages.WM_SETFOCUS:
          case Messages.WM_KILLFOCUS:
          case Messages.BM_SETSTATE:
          case Messages.WM_MOUSEMOVE:
          case Messages.WM_LBUTTONDOWN:
          case Messages.WM_LBUTTONUP:
          case Messages.WM_LBUTTONDBLCLK:
          case Messages.WM_MOUSELEAVE:
            base.WndProc(ref m);
            return;
        }
      }

      switch (m.Msg)
      {
        case WM_PAINT:
          WmPaint(ref m);
          break;
        case WM_PRINTCLIENT:
          WmPrintClient(ref m);
          break;
        case WM_ERASEBKGND:
          WmEraseBkgrd(ref m);
          break;
        case WM_SETFOCUS:
          WmSetFocus(ref m);
          break;
        case WM_KILLFOCUS:
          WmKillFocus(ref m);
          break;
        case WM_MOVE:
          WmMove(ref m);
          break;
        case WM_ENABLE:
          WmEnable(ref m);
          break;
        case WM_MOUSEMOVE:
          WmMouseMove(ref m);
          break;
        case WM_MOUSELEAVE:
          WmMouseLeave(ref m);
          break;
        case WM_UPDATEUISTATE:
          WmUpdateUIState(ref m);
          break;
        case WM_LBUTTONUP:
          WmLButtonUp(ref m);
          break;
        case WM_LBUTTONDOWN:
          WmLButtonDown(ref m);
          break;
        case WM_LBUTTONDBLCLK:
          // A double-click is treated as a press, so a fast second click still shows the pressed
          // state until the button-up.
          WmLButtonDown(ref m);
          break;
        case SM_NOTIFYDEFAULTBTN:
          SmNotifyDefaultBtn(ref m);
          break;
        case Messages.BM_SETSTATE:
          BmSetState(ref m);
          break;
        default:
          base.WndProc(ref m);
          break;
      }
    }

    private void WmPaint(ref Message m)
    {
      // Flat and Popup buttons with flat styles enabled are painted by the default window
      // procedure, which then draws with the colors set by UpdateFlatStyleColors.
      if (IsFlatStylesEnabled())
      {
        base.DefWndProc(ref m);
        return;
      }
      // A nonzero wParam carries a device context to draw into, so the whole client area is
      // painted there without BeginPaint.
      if (m.WParam != IntPtr.Zero)
      {
        WmPaint(m.WParam);
      }
      else
      {
        NativeMethods.PAINTSTRUCT ps;
        IntPtr hDC = NativeMethods.BeginPaint(m.HWnd, out ps);
        {
          // Only the invalidated region is rendered and copied; an empty paint rectangle skips
          // drawing, but EndPaint still runs to balance BeginPaint.
          RectangleX paintClip = NativeHelper.ToRectangle(ps.rcPaint);
          if (paintClip.IsValid)
          {
            RectangleX clientRect = NativeHelper.GetClientRect(m.HWnd);
            // The surface is sized to the full client area, so drawing coordinates stay in client
            // space while the clip limits the work to paintClip.
            GDISurface surface = _renderer.GetSurface(clientRect.Size);

            surface.SelectClip(paintClip);

            OnPaint(surface, clientRect, paintClip);

            surface.BitBlt(hDC, paintClip);
          }
          NativeMethods.EndPaint(m.HWnd, ref ps);

          if (DesignOverlay != null)
          {
            DesignOverlay.InvalidateOverlays(paintClip);
          }

          // With CustomPaint set, the default procedure still runs after this class has painted.
          if (CustomPaint)
          {
            base.DefWndProc(ref m);
          }
        }
      }

      m.Result = IntPtr.Zero;
    }

    private void WmPrintClient(ref Message m)
    {
      // For WM_PRINTCLIENT the wParam is the target DC; a zero DC means nothing is drawn.
      IntPtr hDC = m.WParam;
      if (hDC != IntPtr.Zero)
      {
        WmPaint(hDC);
      }
      m.Result = IntPtr.Zero;
    }

    private void WmPaint(IntPtr hDC)
    {
      RectangleX clientRect = NativeHelper.GetClientRect(Handle);
      GDISurface surface = _renderer.GetSurface(clientRect.Size);

      OnPaint(surface, clientRect, clientRect);
      surface.BitBlt(hDC, clientRect);
    }

    private void WmEraseBkgrd(ref Message m)
    {
      // A nonzero result tells Windows the background is erased; OnPaint fills the background
      // itself, so no separate erase happens before painting.
      m.Result = new IntPtr(1);
    }

    private void WmUpdateUIState(ref Message m)
    {
      // The low word is the action and the high word the flags; actions other than UIS_SET and
      // UIS_CLEAR leave both hide flags unchanged.
      int action = NativeHelper.LOWORD(m.WParam);
      int flags = NativeHelper.HIWORD(m.WParam);

      if (action == UIS_SET)
      {
        if ((flags & UISF_HIDEACCEL) != 0)
        {
          _hideAccel = true;
        }
        if ((flags & UISF_HIDEFOCUS) != 0)
        {
          _hideFocus = true;
        }
      }
      else if (action == UIS_CLEAR)
      {
        if ((flags & UISF_HIDEACCEL) != 0)
        {
          _hideAccel = false;
        }
        if ((flags & UISF_HIDEFOCUS) != 0)
        {
          _hideFocus = false;
        }
      }
      // Passed on after the flags are updated so the base sees the same UI-state change.
      base.WndProc(ref m);
    }

    private void WmEnable(ref Message m)
    {
      base.WndProc(ref m);
      Redraw();
    }

    private void BmSetState(ref Message m)
    {
      base.WndProc(ref m);     
      // A wParam of 1 marks the button pressed and any other value clears only the Pressed bit,
      // keeping Hot.
      if (NativeHelper.TOINT32(m.WParam) == 1)
      {
        _mouseState |= MouseState.Pressed;
      }
      else
      {
        _mouseState &= ~MouseState.Pressed;
      }
      Redraw();
    }

    private void WmSetFocus(ref Message m)
    {
      base.WndProc(ref m);
      // Focus feeds IsDefaultButton as well as the focus rectangle, so a focused button paints in
      // the Defaulted state.
      _focused = true;
      if (_hideFocus)
      {
        Redraw();
      }
    }

    private void WmKillFocus(ref Message m)
    {
      base.WndProc(ref m);
      _focused = false;
      Invalidate();
      if (_hideFocus)
      {
        Redraw();
      }
    }

    private void WmMove(ref Message m)
    {
      base.WndProc(ref m);
      // A transparent renderer shows what lies behind the button, which changes when the window
      // moves, so the button is repainted.
      if (_renderer.IsTransparent)
      {
        Invalidate();
      }
    }

    private void WmLButtonDown(ref Message m)
    {
      // The Pressed bit is set and a repaint queued before the base handles the click.
      _mouseState |= MouseState.Pressed;
      Invalidate();
      base.WndProc(ref m);
    }

    private void WmLButtonUp(ref Message m)
    {
      _mouseState &= ~MouseState.Pressed;
      Invalidate();
      base.WndProc(ref m);
    }

    private void WmMouseMove(ref Message m)
    {
      base.WndProc(ref m);
      // Hot is set only when no state is recorded, so later moves over the button do not repaint
      // again; if the left button is already held on entry, the state becomes Hot and Pressed.
      if (_mouseState == MouseState.None)
      {
        _mouseState = MouseState.Hot;
        if ((NativeHelper.TOINT32(m.WParam) & MK_LBUTTON) != 0)
        {
          _mouseState |= MouseState.Pressed;
        }
        Invalidate();
      }
      // Leave tracking is requested once per hover; _mouseTrack is cleared in WmMouseLeave so the
      // next entry requests it again.
      if (!_mouseTrack)
      {
        TrackMouseEvent(TME_LEAVE);
        _mouseTrack = true;
      }
    }

    private void WmMouseLeave(ref Message m)
    {
      base.WndProc(ref m);
      // Resets to None, clearing Pressed as well as Hot, so dragging off the button shows it
      // unpressed.
      _mouseState = MouseState.None;
      _mouseTrack = false;
      Invalidate();
    }

    private void SmNotifyDefaultBtn(ref Message m)
    {
      // After this notification IsDefaultButton returns true straight away, whatever the form's
      // AcceptButton is.
      _default = true;
    }

    protected override void Dispose(bool disposing)
    {
      // The IsDisposed check keeps a second Dispose from disposing the font or removing handlers
      // again.
      if (disposing && !IsDisposed) 
      {
        if (_font != null)
        {
          _font.Dispose();
        }
        _control.FontChanged -= new EventHandler(control_FontChanged);
        _control.ParentChanged -= new EventHandler(control_ParentChanged);
        _renderer = null;
        _font = null;
        _form = null;
        _bkgrdControl = null;
        _control = null;
      }
      base.Dispose(disposing);
    }

    private void control_ParentChanged(object sender, EventArgs e)
    {
      // Clears the cached form so IsDefaultButton looks it up again under the new parent.
      _form = null;
      Redraw();
    }

    private void control_FontChanged(object sender, EventArgs e)
    {
      if (_font != null)
      {
        _font.Dispose();
        _font = null;
      }
      // _font stays null while the control uses Control.DefaultFont by reference; a separate font
      // object that merely equals it still gets its own GDIFont.
      if (!ReferenceEquals(_control.Font, Control.DefaultFont))
      {
        _font = new GDIFont(_control.Font);
      }
    }

    private void OnPaint(GDISurface surface, RectangleX bounds, RectangleX clip)
    {
      bool enabled = _control.Enabled;
      ButtonStates state;
      // States are chosen by priority: Disabled, then Pressed, Hot, Defaulted, Normal. For
      // example, an enabled button that is both Hot and Pressed paints as Pressed.
      if (!enabled)
      {
        state = ButtonStates.Disabled;
      }
      else if ((_mouseState & MouseState.Pressed) != 0)
      {
        state = ButtonStates.Pressed;
      }
      else if ((_mouseState & MouseState.Hot) != 0)
      {
        state = ButtonStates.Hot;
      }
      else if (IsDefaultButton())
      {
        state = ButtonStates.Defaulted;
      }
      else
      {
        state = ButtonStates.Normal;
      }

      GDIColor bgColor = new GDIColor(_control.BackColor);

      // A transparent BackColor, or the default Control color, shows the parent's background
      // instead of a fill.
      if (bgColor.IsTransparent || bgColor.ColorIndex == KnownColor.Control)
      {
        Control parentControl = _control.Parent;
        // A background control stands in for the parent only when its handle exists and its window
        // is visible; otherwise the real parent is drawn.
        if (_bkgrdControl != null && _bkgrdControl.IsHandleCreated)
        {
          if (NativeMethods.IsWindowVisible(_bkgrdControl.Handle))
          {
            parentControl = _bkgrdControl;
          }
        }
        DrawParentBackground(surface, parentControl, bounds, clip);
      }
      else if (bgColor.IsSystemColor)
      {
        // Other system colors come from the renderer's brush for that color, so they follow the
        // renderer instead of the Windows palette.
        surface.FillRectangle(clip, _renderer.GetSystemBrush(bgColor.ColorIndex));
      }
      else
      {
        surface.FillRectangle(clip, bgColor);
      }

      _renderer.DrawButton(surface, bounds, state);

      if (_control.BackgroundImage != null)
      {        
        // Deflate bounds and clip to exclude pixels eventually past
        // the rounded corners of the render button
        RectangleX paintArea = bounds;
        // The area shrinks by BUTTON_BACKGROUND_MARGIN + 1, that is 4, and the clip is narrowed to
        // it.
        paintArea.Deflate(BUTTON_BACKGROUND_MARGIN + 1);
        surface.IntersectClip(paintArea);

        if (_control.BackgroundImageLayout == ImageLayout.Stretch)
        {
          // Only Stretch draws into the shrunk area; the other layouts are placed against the full
          // bounds and then cut by the narrowed clip.
          SystemPaint.DrawBackgroundImage(surface, _control, paintArea, clip, PointX.Empty);
        }
        else
        {
          SystemPaint.DrawBackgroundImage(surface, _control, bounds, clip, PointX.Empty);
        }

        surface.SelectClip(surface.Clip);
      }

      Padding padding = _control.Padding;
      // Padding.All is -1 when the sides differ, so a positive value means uniform padding. For
      // example, Padding(2, 4, 2, 4) gives -1 and takes the per-side branch; all zeros skip both.
      if (padding.All != 0)
      {
        if (padding.All > 0)
        {
          bounds.Deflate(padding.All);
        }
        else
        {
          bounds.Deflate(padding.Left, padding.Top, padding.Right, padding.Bottom);
        }
      }

      // Text wraps at word breaks and, with DT_EDITCONTROL, a partly visible last line is not
      // drawn.
      uint format = DT_WORDBREAK | DT_EDITCONTROL;
      if (_control.AutoEllipsis)
      {
        format |= DT_END_ELLIPSIS;
      }

      // With mnemonics off, an ampersand is drawn as a literal character; with them on, outside
      // design mode the underline is hidden while keyboard cues are hidden.
      if (!_control.UseMnemonic)
      {
        format |= DT_NOPREFIX;
      }
      else if (!DesignMode)
      {
        format |= (uint)(!IsKeyboardCuesVisible() ? DT_HIDEPREFIX : 0);
      }

      RectangleX textRect = bounds;
      if (_control.Image != null)
      {
        // The renderer draws the image, narrows textRect to the space left for text, and returns
        // extra alignment flags for the text.
        format |= _renderer.DrawImage(surface, _control.Image, (System.Drawing.Rectangle)bounds, _control.ImageAlign,
                           _control.Text, _font, _control.TextAlign, ref textRect, _control.TextImageRelation,
                           state != ButtonStates.Disabled);
      }
      else
      {
        format |= SystemPaint.GetFormatAlignment(_control.TextAlign);
      }

      GDIColor textColor = new GDIColor(_control.ForeColor);
      _renderer.DrawText(surface, _control.Text, textRect, _font, format, textColor, state);
     
      // The focus rectangle uses the same text rectangle and format as the text, and is drawn only
      // for an enabled button.
      if (_focused && !_hideFocus)
      {
        if (enabled)
        {
          _renderer.DrawFocusRectangle(surface, _control.Text, textRect, _font, format);
        }
      }
    }

    private bool IsKeyboardCuesVisible()
    {
      // The lookup runs once; after that only WM_UPDATEUISTATE changes the flags.
      if (!_uiState)
      {
        // When the system always underlines access keys, both cues are shown and no UI-state
        // message is sent.
        if (SystemInformation.MenuAccessKeysUnderlined)
        {
          _hideAccel = false;
          _hideFocus = false;
          _uiState = true;
          return true;
        }
        IntPtr rootHandle = NativeMethods.GetAncestor(Handle, GA_ROOT);
        // Set before the send so the UI-state message goes to the root window only once.
        _uiState = true;
        // WM_CHANGEUISTATE to the root window marks accelerators and focus cues hidden for its
        // window tree; the resulting WM_UPDATEUISTATE reaches WmUpdateUIState and sets the hide
        // flags before they are read below.
        NativeMethods.SendMessageW(rootHandle, WM_CHANGEUISTATE, NativeHelper.MAKEINTPTR(UIS_SET, UISF_HIDEACCEL | UISF_HIDEFOCUS), IntPtr.Zero);
      }
      return !_hideAccel;
    }

    private bool IsDefaultButton()
    {
      if (_focused || _default)
      {
        return true;
      }

      // The form is looked up once and cached until ParentChanged clears it; with no form the
      // button is never defaulted unless focused or notified.
      if (_form == null)
      {
        _form = _control.FindForm();
      }                    
      if (_form != null)
      {
        // We need to check the active control to assure the 
        // Form.AcceptButton is the one that is currently active (painted)
        if (ReferenceEquals(_form.AcceptButton, _control) && !(_form.ActiveControl is Button))
        {
          return true;
        }
        return false;
      }

      return false;
    }

    private bool IsFlatStylesEnabled()
    {
      // FlatStyle values below Standard are Flat and Popup, so Standard and System buttons always
      // take the custom paint path.
      return (_renderer.EnableFlatStyles && _control.FlatStyle < FlatStyle.Standard);
    }

    protected override void InitializeControl(IntPtr handle)
    {
      base.InitializeControl(handle);
      // The font may already exist from a FontChanged event before the handle was created, so it
      // is only built when missing.
      if (_font == null && !ReferenceEquals(_control.Font, Control.DefaultFont))
      {
        _font = new GDIFont(_control.Font);
      }
      // Focus is read from the control here because a WM_SETFOCUS that came before attachment was
      // never seen.
      _focused = _control.Focused;
      UpdateFlatStyleColors();
      Invalidate();
    }

    protected override void RestoreControl(IntPtr handle)
    {
      base.RestoreControl(handle);
      // The GDI font is released when the control is restored; InitializeControl builds it again
      // on the next attach.
      if (_font != null)
      {
        _font.Dispose();
        _font = null;
      }
      RestoreFlatStyleColors();
      Invalidate();
    }

    private void UpdateFlatStyleColors()
    {
      if (IsFlatStylesEnabled() && _renderer.OverrideControlColors)
      {
        // The originals are saved only on the first call, so a repeated Refresh cannot overwrite
        // them with the replaced values.
        if (!_flatColorsSaved)
        {
          _borderColor = _control.FlatAppearance.BorderColor;
          _mouseDownColor = _control.FlatAppearance.MouseDownBackColor;
          _mouseOverColor = _control.FlatAppearance.MouseOverBackColor;
          _flatColorsSaved = true;
        }
        // Only system colors are swapped for the renderer's version; explicit colors set by the
        // user are left as they are.
        if (_borderColor.IsSystemColor)
        {
          _control.FlatAppearance.BorderColor = _renderer.GetSystemColor(_borderColor.ToKnownColor()).ToColor();
        }
        if (_mouseDownColor.IsSystemColor)
        {
          _control.FlatAppearance.MouseDownBackColor = _renderer.GetSystemColor(_mouseDownColor.ToKnownColor()).ToColor();
        }
        if (_mouseOverColor.IsSystemColor)
        {
          _control.FlatAppearance.MouseOverBackColor = _renderer.GetSystemColor(_mouseOverColor.ToKnownColor()).ToColor();
        }
      }
    }

    private void RestoreFlatStyleColors()
    {
      if (IsFlatStylesEnabled() && _renderer.OverrideControlColors)
      {
        _control.FlatAppearance.BorderColor = _borderColor;
        _control.FlatAppearance.MouseDownBackColor = _mouseDownColor;
        _control.FlatAppearance.MouseOverBackColor = _mouseOverColor;
      }

      // Cleared even when nothing is written back, so the next UpdateFlatStyleColors takes a fresh
      // snapshot.
      _flatColorsSaved = false;
    }

    #region fields

    /// <summary>
    /// Inset applied inside the button edge when drawing a background image.
    /// </summary>
    private const int BUTTON_BACKGROUND_MARGIN = 3;

    private Button _control;
    /// <summary>
    /// Optional window whose background is drawn behind a transparent button instead of the
    /// parent's.
    /// </summary>
    private Control _bkgrdControl;
    private IButtonRenderer _renderer;
    /// <summary>
    /// Flags combining Hot and Pressed; None means the mouse is outside and not pressing.
    /// </summary>
    private MouseState _mouseState;
    private GDIFont _font;
    private Form _form;
    private Color _borderColor;
    private Color _mouseDownColor;
    private Color _mouseOverColor;
    private bool _flatColorsSaved;
    private bool _hideAccel;
    private bool _hideFocus;
    private bool _uiState;
    private bool _focused;
    /// <summary>
    /// Set by SM_NOTIFYDEFAULTBTN and not cleared anywhere in this class.
    /// </summary>
    private bool _default;
    private bool _mouseTrack;

    #endregion
  }
}
