/*
 * Paints a WinForms Label itself by handling its window messages. Each paint request is rendered
 * into an offscreen surface obtained from the renderer and then copied to the window. OnPaint
 * fills the background, applies padding, builds DrawText flags from the label's settings and hands
 * the text, font and state to the renderer. The background comes from the parent or a background
 * control when the back color is transparent or the default Control color, and is a solid fill
 * otherwise. A GDI font exists only while the label uses a non-default font, and keyboard-cue
 * visibility is tracked from WM_UPDATEUISTATE for drawing mnemonics.
 */
using System;
using System.Security.Permissions;

using System.Windows.Forms;
using System.Drawing;

using TelsaNex.Drawing;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
    internal sealed class LabelExtender : WinFormsExtenderControl, ITransparentControl
    {
        private const int ContentTop = 0x00F;
        private const int ContentMiddle = 0x0F0;
        private const int ContentBottom = 0xF00;
        /// <summary>
        /// Pixels added to the left edge of the client rectangle before drawing; e.g. a client
        /// rectangle starting at x 0 is drawn from x 3.
        /// </summary>
        private const int WINFORMS_LABEL_OFFSET = 3;

        private Label _control;
        private Control _bkgrdControl;

        private ILabelRenderer _renderer;
        /// <summary>
        /// True while access-key underlines are hidden; starts true and is changed by
        /// WM_UPDATEUISTATE or by IsKeyboardCuesVisible.
        /// </summary>
        private bool _hideAccel;
        /// <summary>
        /// Set once the initial keyboard-cue state has been resolved in IsKeyboardCuesVisible, so
        /// the root window is asked at most once.
        /// </summary>
        private bool _uiState;

        /// <summary>
        /// Null while the label uses Control.DefaultFont; otherwise a GDI copy of the label's font
        /// that this extender disposes.
        /// </summary>
        private GDIFont _font;

        public LabelExtender(Label control)
            : base(control)
        {
            _hideAccel = true;

            _control = control;
            _control.FontChanged += new EventHandler(control_FontChanged);
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            switch (m.Msg)
            {
                case NativeMethods.WM_PAINT:
                    WmPaint(ref m);
                    break;
                case NativeMethods.WM_ERASEBKGND:
                    WmEraseBkgrd(ref m);
                    break;
                case NativeMethods.WM_PRINTCLIENT:
                    WmPrintClient(ref m);
                    break;
                case NativeMethods.WM_MOVE:
                    WmMove(ref m);
                    break;
                case NativeMethods.WM_UPDATEUISTATE:
                    WmUpdateUIState(ref m);
                    break;
                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        private void WmPaint(ref System.Windows.Forms.Message m)
        {
            // A non-zero WParam carries a device context to paint into, so the whole client area
            // is drawn there without BeginPaint.
            if (m.WParam != IntPtr.Zero)
            {
                WmPaint(m.WParam);
            }
            else
            {
                if (CustomPaint) DefWndProc(ref m);

                NativeMethods.PAINTSTRUCT ps;
                IntPtr hDC;

                // EndPaint below runs whether or not the clip rectangle is valid, so each
                // BeginPaint is paired with it.
                hDC = NativeMethods.BeginPaint(m.HWnd, out ps);

                RectangleX clip = NativeHelper.ToRectangle(ps.rcPaint);
                if (clip.IsValid)
                {
                    RectangleX bounds = NativeHelper.GetClientRect(m.HWnd);

                    GDISurface surface;
                    // Drawing goes to an offscreen surface sized to the client area, and only the
                    // invalid clip region is copied to the window.
                    surface = ((IRendererContext)_renderer).GetSurface(bounds.Size);
                    surface.SelectClip(clip);
                    OnPaint(surface, bounds, clip);

                    surface.BitBlt(hDC, clip);
                }
                NativeMethods.EndPaint(m.HWnd, ref ps);
            }
            m.Result = IntPtr.Zero;
        }

        private void WmPrintClient(ref System.Windows.Forms.Message m)
        {
            // WM_PRINTCLIENT supplies the target DC in WParam; with a zero DC nothing is drawn but
            // the message is still reported as handled.
            IntPtr hDC = m.WParam;
            if (hDC != IntPtr.Zero)
            {
                WmPaint(hDC);
            }
            m.Result = IntPtr.Zero;
        }

        private void WmPaint(IntPtr hDC)
        {
            RectangleX bounds = NativeHelper.GetClientRect(Handle);

            GDISurface surface;
            surface = ((IRendererContext)_renderer).GetSurface(bounds.Size);

            OnPaint(surface, bounds, bounds);
            surface.BitBlt(hDC, bounds);
        }

        private void WmEraseBkgrd(ref System.Windows.Forms.Message m)
        {
            // Returning 1 reports the background as erased; OnPaint fills the background itself,
            // so the default erase is skipped.
            m.Result = new IntPtr(1);
        }

        private void WmUpdateUIState(ref System.Windows.Forms.Message m)
        {
            int action = NativeHelper.LOWORD(m.WParam);
            int flags = NativeHelper.HIWORD(m.WParam);

            // Only the UISF_HIDEACCEL bit matters here: UIS_SET hides access-key underlines and
            // UIS_CLEAR shows them; the message then continues to the base handler.
            if (action == NativeMethods.UIS_SET)
            {
                if ((flags & NativeMethods.UISF_HIDEACCEL) != 0)
                    _hideAccel = true;
            }
            else if (action == NativeMethods.UIS_CLEAR &&
                (flags & NativeMethods.UISF_HIDEACCEL) != 0)
            {
                _hideAccel = false;
            }

            base.WndProc(ref m);
        }

        private void WmMove(ref System.Windows.Forms.Message m)
        {
            base.WndProc(ref m);
            // With no border, the label is repainted after a move, since its background may be
            // drawn from the parent at the new position.
            if (_control.BorderStyle == BorderStyle.None)
                Invalidate();
        }

        #region LabelExtender Members
        #region Properties
        public override object Renderer
        {
            get { return _renderer; }
            set
            {
                // The cast throws InvalidCastException for anything that is not an ILabelRenderer,
                // so the field and the base renderer hold the same object.
                _renderer = (ILabelRenderer)value;
                base.Renderer = value;
            }
        }
        #endregion
        #region Methods
        Control ITransparentControl.BackgroundControl
        {
            get { return _bkgrdControl; }
            set { _bkgrdControl = value; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !IsDisposed)
            {
                if (_font != null)
                    _font.Dispose();
                // Unsubscribes before _control is cleared; a new delegate for the same target and
                // method removes the one added in the constructor.
                _control.FontChanged -= new EventHandler(control_FontChanged);

                _renderer = null;
                _control = null;
                _bkgrdControl = null;
            }
            base.Dispose(disposing);
        }

        private void OnPaint(GDISurface surface, RectangleX client, RectangleX clip)
        {
            LabelStates renderState = LabelStates.Normal;

            if (!_control.Enabled)
                renderState = LabelStates.Disabled;

            client.Left += WINFORMS_LABEL_OFFSET;
            GDIColor backColor = new GDIColor(_control.BackColor);
            // Transparent or default Control back colors show what lies behind, and a visible
            // background control with a handle takes priority over the parent. System colors are
            // filled with the renderer's system brush and other colors with a solid fill, in each
            // case only within the clip.
            if (backColor.IsTransparent || backColor.ColorIndex == KnownColor.Control)
            {
                Control parentControl = _control.Parent;
                if (_bkgrdControl != null && _bkgrdControl.IsHandleCreated &&
                    TelsaNex.UI.Interop.NativeMethods.IsWindowVisible(_bkgrdControl.Handle))
                {
                    parentControl = _bkgrdControl;
                }
                DrawParentBackground(surface, parentControl, client, clip);
            }
            else if (backColor.IsSystemColor)
                surface.FillRectangle(clip, ((IRendererContext)_renderer).GetSystemBrush(backColor.ColorIndex));
            else surface.FillRectangle(clip, backColor);

            Padding padding = _control.Padding;
            // Padding.All is -1 when the sides differ, so a positive value deflates all sides
            // equally and a negative one deflates each side separately.
            if (padding.All != 0)
            {
                if (padding.All > 0)
                    client.Deflate(padding.All);
                else client.Deflate(padding.Left, padding.Top, padding.Right, padding.Bottom);
            }

            // Word wrapping is always on; with UseMnemonic false '&' is drawn literally, otherwise
            // the underline is hidden while keyboard cues are off.
            uint textFormat = NativeMethods.DT_WORDBREAK | NativeMethods.DT_EDITCONTROL;
            if (_control.AutoEllipsis)
                textFormat |= NativeMethods.DT_END_ELLIPSIS;
            if (!_control.UseMnemonic)
                textFormat |= NativeMethods.DT_NOPREFIX;
            else if (!IsKeyboardCuesVisible())
                textFormat |= NativeMethods.DT_HIDEPREFIX;

            textFormat |= SystemPaint.GetFormatAlignment(_control.TextAlign);

            // The image is drawn before the text, so the text is painted over it; a disabled label
            // passes false.
            if (_control.Image != null)
                SystemPaint.DrawImage(surface,
                    _control.Image, client, _control.ImageAlign,
                    (renderState != LabelStates.Disabled));

            GDIColor foreColor = new GDIColor(_control.ForeColor);
            _renderer.DrawText(surface, _control.Text, client, _font,
                textFormat, foreColor, renderState);
        }

        private void control_FontChanged(object sender, EventArgs e)
        {
            if (_font != null)
            {
                _font.Dispose();
                _font = null;
            }

            // Reference comparison: only a label whose Font is not the DefaultFont instance gets
            // its own GDI font; otherwise null is passed to the renderer.
            if (_control.Font != System.Windows.Forms.Control.DefaultFont)
                _font = new GDIFont(_control.Font);
        }

        private bool IsKeyboardCuesVisible()
        {
                // First call only: if the system always underlines access keys, cues are shown.
                // Otherwise the root window is told to hide accelerators and focus rectangles, and
                // the WM_UPDATEUISTATE that follows updates _hideAccel before it is read below.
                if (!_uiState)
                {
                    if (SystemInformation.MenuAccessKeysUnderlined)
                    {
                        _hideAccel = false;
                        _uiState = true;
                        return true;
                    }

                    IntPtr root = NativeMethods.GetAncestor(Handle, NativeMethods.GA_ROOT);

                    // Set before the synchronous send, so a call made while the message is handled
                    // skips this block.
                    _uiState = true;
                    NativeMethods.SendMessageW(root,
                        NativeMethods.WM_CHANGEUISTATE, NativeHelper.MAKEINTPTR(
                        NativeMethods.UIS_SET, NativeMethods.UISF_HIDEACCEL | NativeMethods.UISF_HIDEFOCUS), IntPtr.Zero);
                }
            return (!_hideAccel);
        }

        protected override void InitializeControl(IntPtr handle)
        {
            base.InitializeControl(handle);

            // Creates the GDI font for a non-default font if a font change has not already created
            // it, then repaints with the extender's drawing.
            if (_font == null && (_control.Font != Control.DefaultFont))
                {
                _font = new GDIFont(_control.Font);
            }

            Invalidate();
        }

        protected override void RestoreControl(IntPtr handle)
        {
            base.RestoreControl(handle);

            if (_font != null)
            {
                _font.Dispose();
                _font = null;
            }

            Invalidate();
        }
        #endregion
        #endregion
    }
}
