/*
 * Draws a native Win32 radio button through a renderer while the native control keeps handling
 * input. Text, style, check state and focus are read from the window in InitializeControl and kept
 * current from WM_SETTEXT, BM_SETCHECK, WM_SETFOCUS and WM_KILLFOCUS. Mouse moves, BM_SETSTATE and
 * WM_MOUSELEAVE maintain the hot and pressed state, and WM_UPDATEUISTATE maintains the
 * keyboard-cue flags. Most handlers pass the message to the base first and then redraw. WmPaint
 * combines the cached state into one visual state and lays out the glyph and text from the style
 * bits.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;

using System.Windows.Forms;
using System.Drawing;

using TelsaNex.Drawing;
using TelsaNex.VisualStyles;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
    internal sealed class RadioButton32Extender : Win32ExtenderControl
    {
        private IRadioButtonRenderer _renderer;

        /// <summary>
        /// Hot and Pressed flags; None means no mouse state is active.
        /// </summary>
        private MouseState _mouseState;
        private string _text;
        private int _style;
        /// <summary>
        /// Last value passed with BM_SETCHECK or read with BM_GETCHECK; only BST_CHECKED draws as
        /// checked.
        /// </summary>
        private int _checkState;

        private bool _hideAccel;
        private bool _hideFocus;
        private bool _focused;
        /// <summary>
        /// True while a TME_LEAVE request is pending, so TrackMouseEvent is called once per entry.
        /// </summary>
        private bool _mouseTrack;

        public RadioButton32Extender(IntPtr hWnd): base(hWnd)
        {
            // Access keys and focus rectangles start hidden until WM_UPDATEUISTATE clears them.
            _hideAccel = true;
            _hideFocus = true;
        }

        protected override void WndProc(ref Win32ExtenderControl.Message m)
        {
            switch (m.Msg)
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
                    base.WndProc(ref m);
                    break;
            }
        }

        private void WmPaint(ref Win32ExtenderControl.Message m)
        {
            NativeMethods.PAINTSTRUCT ps;
            IntPtr hDC;

            hDC = NativeMethods.BeginPaint(m.HWnd, out ps);

            RectangleX clip = NativeHelper.ToRectangle(ps.rcPaint);
            if (clip.IsValid)
            {
                RectangleX bounds = NativeHelper.GetClientRect(m.HWnd);

                GDISurface surface;
                surface = ((IRendererContext)_renderer).GetSurface(bounds.Size);
                surface.SelectClip(clip);

                RadioButtonStates visualState;
                // Priority is disabled, then pressed, then hot, then normal; a checked button then
                // shifts that unchecked state by the value of CheckedNormal to reach its checked
                // counterpart.
                if (!NativeMethods.IsWindowEnabled(m.HWnd))
                {
                    visualState = RadioButtonStates.UnCheckedDisabled;
                }
                else if ((_mouseState & MouseState.Pressed) != 0)
                {
                    visualState = RadioButtonStates.UnCheckedPressed;
                }
                else if ((_mouseState & MouseState.Hot) != 0)
                {
                    visualState = RadioButtonStates.UnCheckedHot;
                }
                else visualState = RadioButtonStates.UnCheckedNormal;

                if (_checkState == NativeMethods.BST_CHECKED)
                    visualState = (RadioButtonStates)((int)visualState + (int)RadioButtonStates.CheckedNormal);

                // The parent background is drawn first, since WmEraseBkgrd does no erasing.
                DrawParentBackground(surface, bounds, clip);
                RectangleX format = bounds;

                // DT_NOCLIP lets text run past the format rectangle; the prefix underline is
                // hidden while access-key cues are off.
                uint textFormat = NativeMethods.DT_WORDBREAK | NativeMethods.DT_NOCLIP;
                if (_hideAccel)
                    textFormat |= NativeMethods.DT_HIDEPREFIX;

                ContentAlignment textAlign;

                // Without BS_LEFTTEXT the glyph is on the left and the text starts after it plus a
                // 4-pixel gap, e.g. a 13-pixel glyph moves the text 17 pixels right. With
                // BS_LEFTTEXT the text area ends that far before the right edge.
                if ((_style & NativeMethods.BS_LEFTTEXT) == 0)
                {
                    format.X += (_renderer.ButtonSize.Width + 4);

                    // Masking both bits separates BS_TOP alone, BS_BOTTOM alone, and neither or
                    // both, which are drawn vertically centered.
                    if ((_style & (NativeMethods.BS_TOP | NativeMethods.BS_BOTTOM)) == NativeMethods.BS_TOP)
                        textAlign = ContentAlignment.TopLeft;
                    else if ((_style & (NativeMethods.BS_TOP | NativeMethods.BS_BOTTOM)) == NativeMethods.BS_BOTTOM)
                    {
                        textFormat |= NativeMethods.DT_BOTTOM;
                        textAlign = ContentAlignment.BottomLeft;
                    }
                    else
                    {
                        textFormat |= NativeMethods.DT_VCENTER;
                        textAlign = ContentAlignment.MiddleLeft;
                    }
                }
                else
                {
                    format.Right -= (_renderer.ButtonSize.Width + 4);

                    if ((_style & (NativeMethods.BS_TOP | NativeMethods.BS_BOTTOM)) == NativeMethods.BS_TOP)
                        textAlign = ContentAlignment.TopRight;
                    else if ((_style & (NativeMethods.BS_TOP | NativeMethods.BS_BOTTOM)) == NativeMethods.BS_BOTTOM)
                    {
                        textFormat |= NativeMethods.DT_BOTTOM;
                        textAlign = ContentAlignment.BottomRight;
                    }
                    else
                    {
                        textFormat |= NativeMethods.DT_VCENTER;
                        textAlign = ContentAlignment.MiddleRight;
                    }

                    if ((_style & NativeMethods.BS_RIGHT) != 0)
                        textFormat |= NativeMethods.DT_RIGHT;
                }

                // The glyph gets the whole client rectangle together with the text alignment,
                // leaving its placement to the renderer.
                _renderer.DrawRadioButton(surface, bounds, textAlign, visualState);

                // No font and no color are passed, so the renderer receives null and
                // GDIColor.Empty for them.
                if (_text != null)
                    _renderer.DrawText(surface, _text, format, null, textFormat, GDIColor.Empty, visualState);

                // The focus rectangle is drawn around the text only while the button is focused
                // and focus cues are shown.
                if (_focused && !_hideFocus)
                    _renderer.DrawFocusRectangle(surface, _text, format, null, textFormat);

                surface.BitBlt(hDC, clip);
            }
            NativeMethods.EndPaint(m.HWnd, ref ps);
            m.Result = IntPtr.Zero;
        }

        private void WmEraseBkgrd(ref Win32ExtenderControl.Message m)
        {
            m.Result = new IntPtr(1);
        }

        private void WmSetText(ref Win32ExtenderControl.Message m)
        {
            // The native control stores the text first; the string is then cached from LParam for
            // painting and TRUE is returned.
            base.WndProc(ref m);
            _text = Marshal.PtrToStringAuto(m.LParam);
            Redraw();
            m.Result = new IntPtr(1);
        }

        private void WmUpdateUIState(ref Win32ExtenderControl.Message m)
        {
            int action = NativeHelper.LOWORD(m.WParam);
            int flags = NativeHelper.HIWORD(m.WParam);

            if (action == NativeMethods.UIS_SET)
            {
                if ((flags & NativeMethods.UISF_HIDEACCEL) != 0)
                    _hideAccel = true;
                if ((flags & NativeMethods.UISF_HIDEFOCUS) != 0)
                    _hideFocus = true;
            }
            else if (action == NativeMethods.UIS_CLEAR)
            {
                if ((flags & NativeMethods.UISF_HIDEACCEL) != 0)
                    _hideAccel = false;
                if ((flags & NativeMethods.UISF_HIDEFOCUS) != 0)
                    _hideFocus = false;
            }
            // Both cue flags follow UIS_SET and UIS_CLEAR; the base handler still sees the message
            // and the button is redrawn.
            base.WndProc(ref m);
            Redraw();
        }

        private void BmSetState(ref Win32ExtenderControl.Message m)
        {
            base.WndProc(ref m);

            // A WParam of 1 marks the button pressed; any other value clears only the Pressed
            // flag, keeping Hot.
            if (NativeHelper.TOINT32(m.WParam) == 1)
                _mouseState |= MouseState.Pressed;
            else _mouseState &= ~MouseState.Pressed;

            Redraw();
        }

        private void BmSetCheck(ref Win32ExtenderControl.Message m)
        {
            base.WndProc(ref m);

            // The new check state comes from WParam, e.g. BST_CHECKED, and is cached for WmPaint.
            _checkState = NativeHelper.TOINT32(m.WParam);
            Redraw();
        }

        private void WmEnable(ref Win32ExtenderControl.Message m)
        {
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

            // Only when no mouse flag is set does a move set Hot, plus Pressed while the left
            // button is down, so later moves don't repaint.
            if (_mouseState == MouseState.None)
            {
                _mouseState = MouseState.Hot;

                if ((NativeHelper.TOINT32(m.WParam) & NativeMethods.MK_LBUTTON) != 0)
                    _mouseState |= MouseState.Pressed;
                Invalidate();
            }

            // Requests one WM_MOUSELEAVE; Windows ends the tracking after posting it, so
            // WmMouseLeave clears _mouseTrack and the next move re-arms it.
            if (!_mouseTrack)
            {
                NativeMethods.TRACKMOUSEEVENT tme;

                tme = new NativeMethods.TRACKMOUSEEVENT();
                tme.cbSize = (uint)Marshal.SizeOf(typeof(NativeMethods.TRACKMOUSEEVENT));
                tme.hwndTrack = m.HWnd;
                tme.dwFlags = NativeMethods.TME_LEAVE;
                tme.dwHoverTime = 0;

                NativeMethods.TrackMouseEvent(ref tme);
                _mouseTrack = true;
            }
        }

        private void WmMouseLeave(ref Win32ExtenderControl.Message m)
        {
            // Clearing all flags drops Hot and Pressed, so the next mouse move starts over at Hot.
            _mouseState = MouseState.None;
            _mouseTrack = false;
            Invalidate();
        }

        #region RadioButton32Extender Members
        #region Properties
        public override object Renderer
        {
            get { return _renderer; }
            set
            {
                _renderer = (IRadioButtonRenderer)value;
                base.Renderer = value;
            }
        }
        #endregion
        #region Methods
        protected override void Dispose(bool disposing)
        {
            if (disposing && !IsDisposed)
            {
                _text = null;
                _renderer = null;
            }
            base.Dispose(disposing);
        }

        protected override void InitializeControl(IntPtr handle)
        {
            base.InitializeControl(handle);

            // The window already exists when the extender attaches, so its text, style, focus and
            // check state are read directly here.
            _text = NativeHelper.GetWindowText(handle);
            _style = NativeHelper.GetWindowLongInt(handle, NativeMethods.GWL_STYLE);

            _focused = (NativeMethods.GetFocus() == Handle);
            _checkState = NativeMethods.SendMessageW(
                handle, NativeMethods.BM_GETCHECK, 0, 0);
        }
        #endregion
        #endregion
    }
}
