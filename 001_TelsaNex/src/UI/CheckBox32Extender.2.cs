/*
 * Replaces the painting of a native check box window. WndProc routes paint, erase, text, focus,
 * enable, button-state, check, mouse and UI-cue messages to handlers; most handlers first let the
 * native window process the message, then copy the new value into a field and call Redraw or
 * Invalidate. WmPaint builds the whole picture from those fields on a surface taken from the
 * renderer and copies it to the screen, so Renderer must be assigned before the first paint.
 * InitializeControl seeds the fields from the live window; after that only the handled messages
 * keep them current.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using TelsaNex.UI.Interop;
using TelsaNex.Drawing;
using TelsaNex.VisualStyles;

namespace TelsaNex.UI
{
   internal sealed class CheckBox32Extender : Win32ExtenderControl
   {
      /// <summary>
      /// Supplies the off-screen surface, button size and drawing calls that WmPaint uses; it is
      /// set through Renderer.
      /// </summary>
      private ICheckBoxRenderer _renderer;
      /// <summary>
      /// Text rectangle used by the last paint; WmPaint writes it only when there is text.
      /// </summary>
      private RectangleX  _textLayout;
      /// <summary>
      /// Combination of Hot and Pressed; None means the cursor is outside and no mouse leave is
      /// pending.
      /// </summary>
      private MouseState  _mouseState;
      private string      _text;
      /// <summary>
      /// Holds the BST_* value from BM_GETCHECK or the last BM_SETCHECK, and selects which block of
      /// states WmPaint draws.
      /// </summary>
      private int         _checkState;
      /// <summary>
      /// Window style read once in InitializeControl; it decides the button side and the vertical
      /// alignment.
      /// </summary>
      private int         _style;
      private bool        _hideAccel;
      private bool        _hideFocus;
      private bool        _focused;
      /// <summary>
      /// True while a TME_LEAVE request is registered, so TrackMouseEvent is not called on every
      /// mouse move.
      /// </summary>
      private bool        _mouseTrack;

      public CheckBox32Extender(IntPtr hWnd) : base(hWnd)
      {
         // At startup Windows <= 2000 thinks the control have the keyboard UI cue hidden
         _hideAccel = true;
         // Both cues stay hidden until a WM_UPDATEUISTATE with UIS_CLEAR turns them on.
         _hideFocus = true;
      }

      /// <summary>
      /// Messages not listed fall through to the native check box unchanged.
      /// </summary>
      protected override void WndProc(ref Win32ExtenderControl.Message m)
      {
         switch (m.Msg)
         {
            // Intercepted messages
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
            case NativeMethods.BM_SETSTATE:
               BmSetState(ref m);
               break;
            case NativeMethods.BM_SETCHECK:
               BmSetCheck(ref m);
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
            default:
               // Forward all other messages to the native control
               base.WndProc(ref m);
               break;
         }
      }

      private void WmPaint(ref Win32ExtenderControl.Message m)
      {
         NativeMethods.PAINTSTRUCT ps;
         // BeginPaint and the matching EndPaint run even when the paint rectangle is invalid, so
         // the update region is always validated.
         IntPtr hDC = NativeMethods.BeginPaint(m.HWnd, out ps);

         RectangleX rcPaint = NativeHelper.ToRectangle(ps.rcPaint);
         if (rcPaint.IsValid)
         {
            RectangleX rcClient = NativeHelper.GetClientRect(m.HWnd);
            GDISurface surface = _renderer.GetSurface(rcClient.Size);
            // Clipping to rcPaint keeps drawing inside the invalid area; BitBlt later copies only
            // that area.
            surface.SelectClip(rcPaint);

            // Calculate the state
            CheckBoxStates state;
            // Disabled wins over pressed, and pressed wins over hot, so a disabled control never
            // shows mouse feedback.
            if (!NativeMethods.IsWindowEnabled(m.HWnd))
            {
               state = CheckBoxStates.UnCheckedDisabled;
            }
            else if ((_mouseState & MouseState.Pressed) != 0)
            {
               state = CheckBoxStates.UnCheckedPressed;
            }
            else if ((_mouseState & MouseState.Hot) != 0)
            {
               state = CheckBoxStates.UnCheckedHot;
            }
            else
            {
               state = CheckBoxStates.UnCheckedNormal;
            }

            // The code treats the enum as blocks of four in the same order: for example
            // UnCheckedHot plus 4 gives the checked hot state, and plus 8 gives the mixed hot
            // state.
            if (_checkState == NativeMethods.BST_CHECKED)
            {
               state += 4;
            }
            else if (_checkState == NativeMethods.BST_INDETERMINATE)
            {
               state += 8;
            }

            // The parent background is drawn first because the check box and text are drawn over
            // it without filling the whole client area.
            DrawParentBackground(surface, rcClient, rcPaint);

            RectangleX rcText = rcClient;

            int drawFlags = NativeMethods.DT_WORDBREAK | NativeMethods.DT_NOCLIP;
            if (_hideAccel)
            {
               drawFlags |= NativeMethods.DT_HIDEPREFIX;
            }

            ContentAlignment buttonAlign;
            // With the button on the left the text starts after the button width plus a 4-pixel
            // gap; for a 13-pixel button the text starts 17 pixels in.
            if ((_style & NativeMethods.BS_RIGHTBUTTON) == 0)
            {
               rcText.X += _renderer.ButtonSize.Width + 4;
               // Both style bits are masked together, so only BS_TOP alone or BS_BOTTOM alone
               // picks top or bottom; both bits or neither bit center the button and text
               // vertically.
               if ((_style & (NativeMethods.BS_TOP | NativeMethods.BS_BOTTOM)) == NativeMethods.BS_TOP)
               {
                  drawFlags |= NativeMethods.DT_TOP;
                  buttonAlign = ContentAlignment.TopLeft;
               }
               else if ((_style & (NativeMethods.BS_TOP | NativeMethods.BS_BOTTOM)) == NativeMethods.BS_BOTTOM)
               {
                  drawFlags |= NativeMethods.DT_BOTTOM;
                  buttonAlign = ContentAlignment.BottomLeft;
               }
               else
               {
                  drawFlags |= NativeMethods.DT_VCENTER;
                  buttonAlign = ContentAlignment.MiddleLeft;
               }
            }
            else
            {
               // With the button on the right the text rectangle loses the button width plus 4
               // pixels at its right edge instead.
               rcText.Right -= _renderer.ButtonSize.Width + 4;
               if ((_style & (NativeMethods.BS_TOP | NativeMethods.BS_BOTTOM)) == NativeMethods.BS_TOP)
               {
                  drawFlags |= NativeMethods.DT_TOP;
                  buttonAlign = ContentAlignment.TopRight;
               }
               else if ((_style & (NativeMethods.BS_TOP | NativeMethods.BS_BOTTOM)) == NativeMethods.BS_BOTTOM)
               {
                  drawFlags |= NativeMethods.DT_BOTTOM;
                  buttonAlign = ContentAlignment.BottomRight;
               }
               else
               {
                  drawFlags |= NativeMethods.DT_VCENTER;
                  buttonAlign = ContentAlignment.MiddleRight;
               }
               // Right-aligned text is honoured only in this branch, where the button sits on the
               // right.
               if ((_style & NativeMethods.BS_RIGHT) != 0)
               {
                  drawFlags |= NativeMethods.DT_RIGHT;
               }
            }
            _renderer.DrawCheckBox(surface, rcClient, buttonAlign, state);
            if (_text != null)
            {
               _textLayout = rcText;
               _renderer.DrawText(surface, _text, rcText, null, (uint)drawFlags, GDIColor.Empty, state);
            }
            if (_focused && !_hideFocus)
            {
               // The focus rectangle is drawn one pixel outside the text rectangle so it does not
               // touch the letters.
               rcText.Inflate(1);
               _renderer.DrawFocusRectangle(surface, _text, rcText, null, (uint)drawFlags);
            }

             surface.BitBlt(hDC, rcPaint);
         }
         NativeMethods.EndPaint(m.HWnd, ref ps);
         // Zero tells Windows the paint message was handled.
         m.Result = IntPtr.Zero;
      }

      private void WmEraseBkgrd(ref Win32ExtenderControl.Message m)
      {
         // Returning 1 reports the background as erased without drawing; WmPaint paints the whole
         // area itself, which avoids a separate erase pass.
         m.Result = new IntPtr(1);
      }

      private void WmSetText(ref Win32ExtenderControl.Message m)
      {
         base.WndProc(ref m);
         // The native window stores the text first; the field then keeps a managed copy of the
         // same string for painting.
         _text = Marshal.PtrToStringAuto(m.LParam);
         Redraw();
         m.Result = new IntPtr(1);
      }

      private void WmUpdateUIState(ref Win32ExtenderControl.Message m)
      {
         // The low word holds the action and the high word the UISF_* flags; actions other than
         // UIS_SET and UIS_CLEAR leave both fields as they were.
         int action = NativeHelper.LOWORD(m.WParam);
         int state = NativeHelper.HIWORD(m.WParam);
         if (action == NativeMethods.UIS_SET)
         {
            if ((state & NativeMethods.UISF_HIDEACCEL) != 0)
            {
               _hideAccel = true;
            }
            if ((state & NativeMethods.UISF_HIDEFOCUS) != 0)
            {
               _hideFocus = true;
            }
         }
         else if (action == NativeMethods.UIS_CLEAR)
         {
            if ((state & NativeMethods.UISF_HIDEACCEL) != 0)
            {
               _hideAccel = false;
            }
            if ((state & NativeMethods.UISF_HIDEFOCUS) != 0)
            {
               _hideFocus = false;
            }
         }
 
         // Forward the notification to USER32
         base.WndProc(ref m);
         Redraw();
      }

      private void BmSetState(ref Win32ExtenderControl.Message m)
      {
         // We must process the update before redrawing
         base.WndProc(ref m);
         // Update the state
         if (NativeHelper.TOINT32(m.WParam) == 1)
         {
            // Only a wParam of exactly 1 counts as pressed; any other value clears the pressed
            // bit.
            _mouseState |= MouseState.Pressed;
         }
         else
         {
            _mouseState &= ~MouseState.Pressed;
         }
         Redraw();
      }

      private void BmSetCheck(ref Win32ExtenderControl.Message m)
      {
         // We must process the update before redrawing
         base.WndProc(ref m);

         // The stored value is compared with BST_CHECKED and BST_INDETERMINATE in WmPaint; any
         // other value paints as unchecked.
         _checkState = NativeHelper.TOINT32(m.WParam);
         Redraw();
      }

      private void WmEnable(ref Win32ExtenderControl.Message m)
      {
         // Redraw after the update
         base.WndProc(ref m);
         Redraw();
      }

      private void WmSetFocus(ref Win32ExtenderControl.Message m)
      {
         base.WndProc(ref m);
         _focused = true;
         Redraw();
      }

      private void WmKillFocus(ref Win32ExtenderControl.Message m)
      {
         base.WndProc(ref m);
         _focused = false;
         Redraw();
      }

      private void WmMouseMove(ref Win32ExtenderControl.Message m)
      {
         base.WndProc(ref m);
         // Only the move that enters the control changes state, so later moves inside it do not
         // repaint.
         if (_mouseState == MouseState.None)
         {
            // Because the control is MOUSEMOVE tracked, we may redraw only on state change
            _mouseState = MouseState.Hot;
            if ((NativeHelper.TOINT32(m.WParam) & NativeMethods.MK_LBUTTON) != 0)
            {
               // Well, the leftbutton was down when entering the new window
               _mouseState |= MouseState.Pressed;
            }
            Invalidate();
         }
         if (!_mouseTrack)
         {
            // We must receive the MOUSELEAVE message
            NativeMethods.TRACKMOUSEEVENT tME;
            tME = new NativeMethods.TRACKMOUSEEVENT();
            // TrackMouseEvent requires cbSize to hold the structure size.
            tME.cbSize = (uint)Marshal.SizeOf(typeof(NativeMethods.TRACKMOUSEEVENT));
            tME.hwndTrack = m.HWnd;
            tME.dwFlags = NativeMethods.TME_LEAVE;
            tME.dwHoverTime = 0;
            NativeMethods.TrackMouseEvent(ref tME);
            _mouseTrack = true;
         }
      }

      private void WmMouseLeave(ref Win32ExtenderControl.Message m)
      {
         // Clearing the whole state also drops a pressed bit, and resetting the tracking flag lets
         // the next entering move register a new leave request.
         _mouseState = MouseState.None;
         _mouseTrack = false;
         Invalidate();
      }

      public override object Renderer
      {
         get
         {
            return _renderer;
         }
         set
         {
            // The cast means a renderer that does not implement ICheckBoxRenderer is rejected here
            // with an exception.
            _renderer = (ICheckBoxRenderer)value;
            base.Renderer = value;
         }
      }

      protected override void Dispose (bool disposing)
      {
         if (disposing && !IsDisposed)
         {
            // Dropping the references lets the string and the renderer be collected; the renderer
            // is not disposed here.
            _text = null;
            _renderer = null;
         }
         base.Dispose(disposing);
      }

      protected override void InitializeControl(IntPtr handle)
      {
         base.InitializeControl (handle);

         _text = NativeHelper.GetWindowText(handle);
         _style = NativeHelper.GetWindowLongInt(handle, NativeMethods.GWL_STYLE);
         _focused = NativeMethods.GetFocus() == this.Handle;
         // BM_GETCHECK returns the current BST_* value, so the first paint shows the real check
         // state.
         _checkState = NativeMethods.SendMessageW(handle, NativeMethods.BM_GETCHECK, 0, 0);
      }
   }
}
