/*
 * Replaces the painting of a native check box. The button and its text are drawn by an
 * ICheckBoxRenderer onto an offscreen surface, which is then copied to the window only within the
 * update rectangle. Text, check state, pressed and hot state, focus and the keyboard-cue flags are
 * mirrored from the messages the control receives. Each handler that changes a mirrored value asks
 * for a repaint, and WmPaint then builds the box state from that snapshot. Background erasing is
 * suppressed because WmPaint paints the parent background itself.
 */
using System;
using System.Runtime.InteropServices;

using TelsaNex.Drawing;
using TelsaNex.VisualStyles;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
  /// <summary>
  /// Represents the Windows CheckBox32 control extender class.
  /// </summary>
  internal sealed class CheckBox32Extender : Win32ExtenderControl
  {
    #region Private fields
      private ICheckBoxRenderer _renderer;
      
      /// <summary>
      /// Text rectangle recorded on each paint where text exists.
      /// </summary>
      private RectangleX  _textLayout;
      private MouseState  _mouseState;    // current mouse state
      private string      _text;          // current window text
      private int         _checkState;    // current check state
      private int         _style;         // current window style
      /// <summary>
      /// Starts true, so neither accelerator underlines nor the focus rectangle are drawn until
      /// WM_UPDATEUISTATE clears the flags.
      /// </summary>
      private bool        _hideAccel;     // accel should be hidden
      private bool        _hideFocus;     // focus rect should be hidden
      private bool        _focused;       // whether the control has focuse
      private bool        _mouseTrack;    // whether we're tracking the mouse
    #endregion

    #region Initialization
      /// <summary>
      /// Initializes a new instance of the CheckBox32Extender class.
      /// </summary>
      /// <param name="hWnd">The hWnd.</param>
      public CheckBox32Extender(IntPtr hWnd) : base(hWnd)
      {
        _hideAccel  = true;
        _hideFocus  = true;
      }
    #endregion

    #region Base class overrides
      /// <summary>
      /// Processes window messages
      /// </summary>
      /// <param name="m">The message to process.</param>
      protected override void WndProc(ref Message m)
      {
        switch(m.Msg)
        {
          case NativeMethods.WM_PAINT:
            WmPaint(ref m);
            break;
          case NativeMethods.WM_ERASEBKGND:
            WmEraseBkgrd(ref m);
            break;
          case NativeMethods.WM_SETTEXT:
            WmSetText(ref m);
            break;
          case NativeMethods.WM_SETFOCUS:
            WmSetFocus(ref m);
            break;
          case NativeMethods.WM_KILLFOCUS:
            WmKillFocus(ref m);
            break;
          case NativeMethods.WM_ENABLE:
            WmEnable(ref m);
            break;
          case NativeMethods.WM_MOUSEMOVE:
            WmMouseMove(ref m);
            break;
          case NativeMethods.WM_MOUSELEAVE:
            WmMouseLeave(ref m);
            break;
          case NativeMethods.WM_UPDATEUISTATE:
            WmUpdateUIState(ref m);
            break;
          case NativeMethods.BM_SETSTATE:
            BmSetState(ref m);
            break;
          case NativeMethods.BM_SETCHECK:
            BmSetCheck(ref m);
            break;
          default:
            base.WndProc(ref m);
            break;
        } // switch...
      }

      private void WmPaint(ref Message m)
      {
        // Get the current update region
        NativeMethods.PAINTSTRUCT ps;
        // BeginPaint supplies the update rectangle, and EndPaint below is reached whether or not
        // anything is drawn, so the pair always stays balanced.
        IntPtr dc = NativeMethods.BeginPaint(m.HWnd, out ps);

        RectangleX  updateRect  = NativeHelper.ToRectangle(ps.rcPaint);
        
        if(updateRect.IsValid)
        {
          RectangleX  clientRect  = NativeHelper.GetClientRect(m.HWnd);
          GDISurface  surface     = ((IRendererContext)_renderer).GetSurface(clientRect.Size);
          // Clipping to the update rectangle limits drawing to the area that needs repainting; the
          // final BitBlt copies only that rectangle as well.
          surface.SelectClip(updateRect);

          // Initialize states
          CheckBoxStates boxState;
          // The base state is chosen in priority order: disabled, then pressed, then hot, then
          // normal. Disabled wins even while the mouse is over the control.
          if(!NativeMethods.IsWindowEnabled(m.HWnd))
          {
            boxState = CheckBoxStates.UnCheckedDisabled;
          }
          else if((_mouseState & MouseState.Pressed) != 0)
          {
            boxState = CheckBoxStates.UnCheckedPressed;
          }
          else if((_mouseState & MouseState.Hot) != 0)
          {
            boxState = CheckBoxStates.UnCheckedHot;
          }
          else
          {
            boxState = CheckBoxStates.UnCheckedNormal;
          }

          // The check state moves the unchecked state by 4 for checked and 8 for indeterminate,
          // which relies on CheckBoxStates keeping four states per group in that order. For
          // example, UnCheckedHot plus 4 is the hot state of the checked group.
          if(_checkState == NativeMethods.BST_CHECKED)
          {
            boxState += 4;
          }
          else if(_checkState == NativeMethods.BST_INDETERMINATE)
          {
            boxState += 8;
          }

          // The parent background is painted first, because erasing is suppressed and the renderer
          // may leave parts of the client rectangle undrawn.
          DrawParentBackground(surface, clientRect, updateRect);

          RectangleX r      = clientRect;
          uint textFormat   = (
            NativeMethods.DT_WORDBREAK|
            NativeMethods.DT_NOCLIP);
        
          if(_hideAccel)
          {
            textFormat    |= NativeMethods.DT_HIDEPREFIX;
          }

          // Default content-alignment
          System.Drawing.ContentAlignment ca;

          if((_style & NativeMethods.BS_RIGHTBUTTON) == 0)
          {
            // With the button on the left, the text starts past the button width plus a 4 pixel
            // gap; for example, a 13 pixel wide button moves the text 17 pixels right. The
            // vertical style bits choose both the DrawText flags and the box alignment.
            r.X += (_renderer.ButtonSize.Width + 4);
            
            // Vertical alignment
            if((_style & (NativeMethods.BS_TOP|NativeMethods.BS_BOTTOM)) == NativeMethods.BS_TOP)
            {
              ca = System.Drawing.ContentAlignment.TopLeft;
            }
            else if((_style & (NativeMethods.BS_TOP|NativeMethods.BS_BOTTOM)) == NativeMethods.BS_BOTTOM)
            {
              textFormat  |= NativeMethods.DT_BOTTOM;
              ca = System.Drawing.ContentAlignment.BottomLeft;
            }
            else
            {
              textFormat  |= NativeMethods.DT_VCENTER;
              ca = System.Drawing.ContentAlignment.MiddleLeft;
            }
          }
          else
          {
            // With BS_RIGHTBUTTON the text instead ends before the button, and BS_RIGHT text
            // alignment is honoured only in this branch.
            r.Right   -= (_renderer.ButtonSize.Width + 4);

            // Vertical alignment
            if((_style & (NativeMethods.BS_TOP|NativeMethods.BS_BOTTOM)) == NativeMethods.BS_TOP)
            {
              ca = System.Drawing.ContentAlignment.TopRight;
            }
            else if((_style & (NativeMethods.BS_TOP|NativeMethods.BS_BOTTOM)) == NativeMethods.BS_BOTTOM)
            {
              textFormat  |= NativeMethods.DT_BOTTOM;
              ca = System.Drawing.ContentAlignment.BottomRight;
            }
            else
            {
              textFormat  |= NativeMethods.DT_VCENTER;
              ca = System.Drawing.ContentAlignment.MiddleRight;
            }

            if((_style & NativeMethods.BS_RIGHT) != 0)
            {
              textFormat |= NativeMethods.DT_RIGHT;
            }
          }

          _renderer.DrawCheckBox(
            surface,
            clientRect,
            ca,
            boxState
            );

          // No text is drawn for a null string, and then _textLayout keeps its value from an
          // earlier paint.
          if(_text != null)
          {
            _textLayout = r;
            _renderer.DrawText(
              surface, 
              _text, r, 
              null, textFormat,
              GDIColor.Empty,
              boxState
              );
          }

          if(_focused && (!_hideFocus))
          {
            // The focus rectangle is drawn one pixel outside the text rectangle, and only while
            // the control has focus and focus cues are not hidden.
            r.Inflate(1);
            _renderer.DrawFocusRectangle(surface, _text, r, null, textFormat);
          }
          surface.BitBlt(dc, updateRect);
        } // if....

        NativeMethods.EndPaint(m.HWnd, ref ps);
        m.Result = IntPtr.Zero;
      }

      private void WmEraseBkgrd(ref Message m)
      {
        // Reporting the background as erased avoids a separate clear before WmPaint repaints
        // everything, which would cause flicker.
        m.Result = (IntPtr)1;
      }

      private void WmSetText(ref Message m)
      {
        // The native text is updated too; this stored copy is what gets painted, and a null
        // LParam gives a null string, and then no text is drawn.
        base.WndProc(ref m);
        _text = Marshal.PtrToStringAuto(m.LParam);
        Redraw();
        m.Result = (IntPtr)1;
      }

      private void WmUpdateUIState(ref Message m)
      {
        // The action is in the low word and the flags in the high word; UIS_SET hides the named
        // cues, UIS_CLEAR shows them, and any other action changes nothing here.
        int action  = NativeHelper.LOWORD(m.WParam);
        int flags   = NativeHelper.HIWORD(m.WParam);

        if(action == NativeMethods.UIS_SET)
        {
          if( (flags & NativeMethods.UISF_HIDEACCEL) != 0)
          {
            _hideAccel  = true;
          }
          if( (flags & NativeMethods.UISF_HIDEFOCUS) != 0)
          {
            _hideFocus  = true;
          }
        }
        else if(action == NativeMethods.UIS_CLEAR)
        {
          if( (flags & NativeMethods.UISF_HIDEACCEL) != 0)
          {
            _hideAccel  = false;
          }
          if( (flags & NativeMethods.UISF_HIDEFOCUS) != 0)
          {
            _hideFocus  = false;
          }
        }

        base.WndProc(ref m);
        Redraw();
      }

      private void BmSetState(ref Message m)
      {
        base.WndProc(ref m);

        // Only a WParam of exactly 1 marks the button as pressed; any other value clears the
        // pressed bit.
        if(NativeHelper.TOINT32(m.WParam) == NativeMethods.TRUE)
        {
          _mouseState |= MouseState.Pressed;
        }
        else
        {
          _mouseState &= (~MouseState.Pressed);
        }
        Redraw();
      }

      private void BmSetCheck(ref Message m)
      {
        base.WndProc(ref m);
        // The check state is taken from WParam after the native control has processed the message.
        _checkState = NativeHelper.TOINT32(m.WParam);
        Redraw();
      }
      
      private void WmEnable(ref Message m)
      {
        base.WndProc(ref m);

        // The control client should be updated accordingly 
        // to the disabled state.
        Redraw();
      }

      private void WmSetFocus(ref Message m)
      {
        base.WndProc(ref m);
        // Focus changes update the flag and repaint, so the focus rectangle appears or
        // disappears at once.
        _focused = true;
        Redraw();
      }

      private void WmKillFocus(ref Message m)
      {
        base.WndProc(ref m);
        _focused = false;
        Redraw();
      }

      private void WmMouseMove(ref Message m)
      {
        base.WndProc(ref m);

        // The state is set only on the first move after entering or leaving, so later moves do not
        // repaint. Hot is set, plus Pressed when the left button is already down on entry.
        if(_mouseState == MouseState.None)
        {
          int fwKeys    = NativeHelper.TOINT32(m.WParam);

          _mouseState = MouseState.Hot;
          if((fwKeys & (int)MouseKeys.LeftButton) != 0)
          {
            _mouseState |= MouseState.Pressed;
          }
          Invalidate();
        }

        // Leave tracking is requested once per entry; WmMouseLeave clears the flag so the next
        // entry requests it again.
        if(!_mouseTrack)
        {
          NativeMethods.TRACKMOUSEEVENT tme = new NativeMethods.TRACKMOUSEEVENT();
          tme.cbSize      = (uint)Marshal.SizeOf(typeof(NativeMethods.TRACKMOUSEEVENT));
          tme.hwndTrack   = m.HWnd;
          tme.dwFlags     = (uint)NativeMethods.TME.TME_LEAVE;
          tme.dwHoverTime = 0;

          NativeMethods.TrackMouseEvent(ref tme);

          _mouseTrack = true;
        }

      }

      private void WmMouseLeave(ref Message m)
      {
        // Leaving clears both hot and pressed, so a press that is dragged out of the control is
        // drawn as normal.
        _mouseState = MouseState.None;
        _mouseTrack = false;
        Invalidate();
      }
    #endregion

    #region Public members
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
          _renderer = (ICheckBoxRenderer)value;
          base.Renderer = value;
        }
      }
    #endregion

    #region Base class overrides
      /// <summary>
      /// Releases the unmanaged resources used by the CheckBox32Extender class and
      /// optionally releases the managed resources.
      /// </summary>
      /// <param name="disposing"><c>true</c> an REaleses
      /// both managed and unmanaged resources. Otherwise, <c>false</c> releases
      /// only unmanaged resources.</param>
      protected override void Dispose(bool disposing)
      {
        if(disposing && !IsDisposed)
        {
          _text       = null;
          // Only references are dropped; the renderer is not disposed by this class.
          _renderer   = null;
        }
        base.Dispose(disposing);
      }

      /// <summary>
      /// Initializes the control with the native window handle.
      /// </summary>
      /// <param name="handle">The native window handle to apply themes on.</param>
      protected override void InitializeControl(IntPtr handle)
      {
        base.InitializeControl(handle);

        _text       = NativeHelper.GetWindowText(handle);
        _style      = NativeHelper.GetWindowLongInt(handle, NativeMethods.GWL_STYLE);
        // Focus is taken from the current focus window so that a control attached while focused
        // draws its focus rectangle.
        _focused    = NativeMethods.GetFocus() == Handle;
        // The check state is read from the control so the first paint matches the state the
        // control already has.
        _checkState = NativeMethods.SendMessageW(handle, NativeMethods.BM_GETCHECK, 0, 0);
      }
    #endregion

  } // class CheckBox32Extender
}
