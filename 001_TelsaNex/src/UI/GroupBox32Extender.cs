/*
 * Replaces the painting of a native group box window with drawing through a pluggable renderer.
 * WndProc handles four messages itself: paint, text change, enable change and keyboard-cue
 * changes. The last three update cached fields (enabled flag, caption text and whether mnemonic
 * underlines are hidden), and the paint handler reads those fields. InitializeControl seeds the
 * cache from the live window, and a renderer must be assigned before any paint that draws.
 */
using TelsaNex.Drawing;
using TelsaNex.UI.Interop;
using TelsaNex.UI.Win32;
using TelsaNex.VisualStyles;
using System;
using System.Runtime.InteropServices;

namespace TelsaNex.UI
{
    internal sealed class GroupBox32Extender : Win32ExtenderControl
    {
        private IGroupBoxRenderer _renderer;
        private bool _enabled;
        private string _text;
        /// <summary>
        /// Starts true, so mnemonic underlines stay hidden until a WM_UPDATEUISTATE clears
        /// UISF_HIDEACCEL.
        /// </summary>
        private bool _hideAccel;

        public GroupBox32Extender(IntPtr hWnd) : base(hWnd)
        {
            _hideAccel = true;
        }

        protected override void WndProc(ref Message m)
        {
            switch(m.Msg)
            {
                case WindowMessage.WM_PAINT:
                    WmPaint(ref m);
                    break;

                case WindowMessage.WM_SETTEXT:
                    WmSetText(ref m);
                    break;

                case WindowMessage.WM_ENABLE:
                    WmEnable(ref m);
                    break;

                case WindowMessage.WM_UPDATEUISTATE:
                    WmUpdateUIState(ref m);
                    break;

                default:
                    base.WndProc(ref m);
                    return;
            }
        }

        private void WmPaint(ref Message m)
        {
            NativeMethods.PAINTSTRUCT ps;
            // BeginPaint and EndPaint are paired even when nothing is drawn, so the update region
            // is validated either way.
            IntPtr dc = NativeMethods.BeginPaint(m.HWnd, out ps);
            if(NativeHelper.ToRectangle(ps.rcPaint).IsValid)
            {
                // The whole client area is redrawn, not just rcPaint, onto a renderer surface that
                // is attached to the paint DC and detached afterwards.
                RectangleX rect = NativeHelper.GetClientRect(m.HWnd);
                GDISurface surface = ((IRendererContext)_renderer).GetSurface(rect.Size);
                surface.Attach(dc);

                GroupBoxStates state = _enabled ? GroupBoxStates.Normal : GroupBoxStates.Disabled;

                // DT_WORDBREAK lets a long caption wrap, and DT_HIDEPREFIX hides the underline
                // under an ampersand-marked letter.
                uint format = DrawTextFormat.DT_WORDBREAK | DrawTextFormat.DT_NOCLIP;
                if(_hideAccel)
                    format |= DrawTextFormat.DT_HIDEPREFIX;

                _renderer.DrawGroupBox(
                    surface, _text, rect, null, format,
                    GDIColor.Empty, state, _renderer.DefaultBkgrdBrush
                );

                surface.Detach(dc);
            }

            NativeMethods.EndPaint(m.HWnd, ref ps);
            m.Result = IntPtr.Zero;
        }

        private void WmEnable(ref Message m)
        {
            bool enabled = NativeHelper.TOINT32(m.WParam) != 0;
            // Repeated WM_ENABLE with an unchanged state causes no repaint.
            if(enabled != _enabled)
            {
                _enabled = enabled;
                Invalidate();
            }
        }

        private void WmSetText(ref Message m)
        {
            // The base handler runs first so the native window stores the new text. The result of
            // 1 then reports success to the sender.
            base.WndProc(ref m);
            _text = Marshal.PtrToStringAuto(m.LParam);
            Redraw();
            m.Result = new IntPtr(1);
        }

        private void WmUpdateUIState(ref Message m)
        {
            // Example: UIS_CLEAR in the low word with UISF_HIDEACCEL in the high word sets
            // _hideAccel false. Any other action leaves the flag unchanged.
            int action = NativeHelper.LOWORD(m.WParam), flags = NativeHelper.HIWORD(m.WParam);
            if(action == NativeMethods.UIS_SET)
            {
                if((flags & NativeMethods.UISF_HIDEACCEL) != 0)
                {
                    _hideAccel = true;
                }
            }
            else if(action == NativeMethods.UIS_CLEAR)
            {
                if((flags & NativeMethods.UISF_HIDEACCEL) != 0)
                {
                    _hideAccel = false;
                }
            }

            base.WndProc(ref m);
            Redraw();
        }

        public override object Renderer {
            get {
                return _renderer;
            }

            set {
                // A value that is not an IGroupBoxRenderer throws InvalidCastException before the
                // base property is touched.
                _renderer = (IGroupBoxRenderer)value;
                base.Renderer = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // References are dropped only on an explicit dispose that has not already run. The
            // base dispose is always called.
            if(disposing && !IsDisposed)
            {
                _renderer = null;
                _text = null;
            }
            base.Dispose(disposing);
        }

        protected override void InitializeControl(IntPtr handle)
        {
            base.InitializeControl(handle);
            _enabled = NativeMethods.IsWindowEnabled(handle);
            _text = NativeHelper.GetWindowText(handle);
        }
    }
}
