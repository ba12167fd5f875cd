using System;
using System.Drawing;
using System.Windows.Forms;
using TelsaNex.Drawing;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;

namespace TelsaNex.UI
{
    /// <summary>
    /// Extends the functionality of a CheckBox.
    /// </summary>
    internal sealed class CheckBoxExtender : WinFormsExtenderControl, ITransparentControl
    {
        #region Constructors

        /// <summary>
        /// Constructs a CheckBoxExtender for a particular CheckBox control.
        /// </summary>
        public CheckBoxExtender(CheckBox control) : base(control)
        {
            _hideAccel = true;
            _hideFocus = false;

            _control = control;
            _control.FontChanged += new EventHandler(control_FontChanged);
        }

        #endregion

        #region Protected Members

        protected override void WndProc(ref Message m)
        {
            if(DesignMode)
            {
                switch(m.Msg)
                {
                    case NativeMethods.WM_SETFOCUS:
                    case NativeMethods.WM_KILLFOCUS:
                    case NativeMethods.WM_ENABLE:
                    case NativeMethods.BM_SETSTATE:
                    case NativeMethods.WM_UPDATEUISTATE:
                    case NativeMethods.WM_MOUSEMOVE:
                    case NativeMethods.WM_LBUTTONDOWN:
                    case NativeMethods.WM_LBUTTONUP:
                    case NativeMethods.WM_LBUTTONDBLCLK:
                    case NativeMethods.WM_MOUSELEAVE:
                        DefWndProc(ref m);
                        return;
                }
            }

            switch(m.Msg)
            {
                case NativeMethods.WM_PAINT:            WmPaint(ref m); return;                     
                case NativeMethods.WM_ERASEBKGND:       WmEraseBkgrd(ref m);    return; 
                case NativeMethods.WM_PRINTCLIENT:      WmPrintClient(ref m);   return;
                case NativeMethods.WM_MOVE:             WmMove(ref m);          return;
                case NativeMethods.WM_ENABLE:           WmEnable(ref m);        return;
                case NativeMethods.BM_SETSTATE:         BmSetState(ref m);      return;
                case NativeMethods.WM_MOUSEMOVE:        WmMouseMove(ref m);     return;
                case NativeMethods.WM_MOUSELEAVE:       WmMouseLeave(ref m);    return;
                case NativeMethods.WM_SETFOCUS:         WmSetFocus(ref m);      return;
                case NativeMethods.WM_KILLFOCUS:        WmKillFocus(ref m);     return;
                case NativeMethods.WM_UPDATEUISTATE:    WmUpdateUIState(ref m); return;
                case NativeMethods.WM_LBUTTONUP:        WmLButtonUp(ref m);     return;
                case NativeMethods.WM_LBUTTONDOWN:      WmLButtonDown(ref m);   return;
                case NativeMethods.WM_LBUTTONDBLCLK:    WmLButtonDown(ref m);   return;

                default:                                base.WndProc(ref m);    return;
            }
        }

        private void WmPaint(ref Message m)
        {
            if(IsFlatStylesEnabled())
            {
                DefWndProc(ref m);
                m.Result = IntPtr.Zero;
                return;
            }

            if(m.WParam != IntPtr.Zero)
            {
                //
                // If WParam is not zero, then we must not call
                // BeginPaint and EndPaint, as the device
                // context was passed to us by the WPARAM.
                // EndPaint will throw an exception otherwise 
                // because the device context was obtained
                // by sending NativeMethods.WM_PRINTCLIENT or
                // NativeMethods.WM_PRINT, so we must take a
                // different approach.
                //
                WmPaint(m.WParam);
                m.Result = IntPtr.Zero;
                return;
            }

            IntPtr hwnd = m.HWnd;
            
            //
            // If we have a custom paint implementation, 
            // we must call DefWndProc to raise the GDI+
            // Paint event.
            //
            if(CustomPaint)
            {
                DefWndProc(ref m);
            }

            //
            // If WParam is NULL, we are doing "normal"
            // painting ourselves. BeginPaint had better 
            // be called before EndPaint, its also necessary 
            // for display.
            // 
            NativeMethods.PAINTSTRUCT ps;
            IntPtr dc = NativeMethods.BeginPaint(hwnd, out ps);

            RectangleX paintArea = NativeHelper.ToRectangle(ps.rcPaint);
            if(paintArea.IsValid)
            {
                // Get the entire client area for painting
                RectangleX bounds = NativeHelper.GetClientRect(hwnd);

                // Create an offscreen buffer of the same size as the client area
                GDISurface buffer = ((IRendererContext)_renderer).
                    GetSurface(bounds.Size);

                // Set the buffer clip to be the same as the paint area to optimize BitBlt
                buffer.SelectClip(paintArea);

                OnPaint(buffer, bounds, paintArea);

                // Draw the buffer onto the control
                buffer.BitBlt(dc, paintArea);
            }

            NativeMethods.EndPaint(hwnd, ref ps);

            if(DesignOverlay != null)
            {
                DesignOverlay.InvalidateOverlays(paintArea);
            }

            // Must set to zero when painting is done
            m.Result = IntPtr.Zero;
        }

        private void WmPaint(IntPtr hDC)
        {
            // Get the entire client area for painting
            RectangleX bounds = NativeHelper.GetClientRect(Handle);

            // Create an offscreen buffer of the same size as the client area
            GDISurface buffer = ((IRendererContext)_renderer).GetSurface(bounds.Size);
            OnPaint(buffer, bounds, bounds);

            // Draw the buffer onto the control
            buffer.BitBlt(hDC, bounds);
        }

        private void WmPrintClient(ref Message m)
        {
            IntPtr hDC = m.WParam;
            if(hDC != IntPtr.Zero)
            {
                WmPaint(hDC);
            }

            m.Result = IntPtr.Zero;
        }

        private void WmEraseBkgrd(ref Message m)
        {
            // We do all our back buffer erasures in the WmPaint method
            m.Result = new IntPtr(1);
        }

        private void WmUpdateUIState(ref Message m)
        {
            int action = NativeHelper.LOWORD(m.WParam);
            int flags = NativeHelper.HIWORD(m.WParam);
            if(action == NativeMethods.UIS_SET)
            {
                if((flags & NativeMethods.UISF_HIDEACCEL) != 0)
                    _hideAccel = true;
                if((flags & NativeMethods.UISF_HIDEFOCUS) != 0)
                    _hideFocus = true;
            }
            else if(action == NativeMethods.UIS_CLEAR)
            {
                if((flags & NativeMethods.UISF_HIDEACCEL) != 0)
                    _hideAccel = false;
                if((flags & NativeMethods.UISF_HIDEFOCUS) != 0)
                    _hideFocus = false;
            }

            base.WndProc(ref m);
        }

        private void WmEnable(ref Message m)
        {
            base.WndProc(ref m);

            // If the control is disabled then the mouse could be captured
            Redraw();
        }

        private void BmSetState(ref Message m)
        {
            base.WndProc(ref m);

            if(NativeHelper.TOINT32(m.WParam) == NativeMethods.TRUE)
                _mouseState |= MouseState.Pressed;
            else
                _mouseState &= ~MouseState.Pressed;

            Redraw();
        }

        private void WmMove(ref Message m)
        {
            base.WndProc(ref m);
            Invalidate(); // To paint the parent window
        }

        private void WmSetFocus(ref Message m)
        {
            base.WndProc(ref m);

            _focused = true;
        }

        private void WmKillFocus(ref Message m)
        {
            base.WndProc(ref m);

            _focused = false;
        }

        private void WmMouseMove(ref Message m)
        {
            base.WndProc(ref m);

            //
            // The mouse can be captured by other applications, in which case its easy
            // to get in a mode where we only get certain mouse messages and not others,
            // the best way to get around it is just always track the mouse, Windows will
            // only ever fire one mouse message per hit. This also ensures that the theme
            // is repainted when the mouse crosses over the control.
            //

            if(_mouseState == MouseState.None)
            {
                _mouseState = MouseState.Hot;
                if((NativeHelper.TOINT32(m.WParam) & NativeMethods.MK_LBUTTON) != 0)
                    _mouseState |= MouseState.Pressed;

                Invalidate();
            }

            if(!_mouseTrack)
            {
                TrackMouseEvent(NativeMethods.TME_LEAVE);
                _mouseTrack = true;
            }
        }

        private void WmLButtonDown(ref Message m)
        {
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

        private void WmMouseLeave(ref Message m)
        {
            base.WndProc(ref m);

            _mouseState = MouseState.None;
            _mouseTrack = false;

            Invalidate();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Sets or retrieves the CheckBox renderer.
        /// </summary>
        public override object Renderer 
        {
            get { return _renderer; }
            set { _renderer = (ICheckBoxRenderer)value; base.Renderer = value; }
        }
        #endregion

        #region Public Members

        public override void Refresh()
        {
            base.Refresh();

            // So the border color is updated if the
            // user changes it at run-time.

            if (IsExtended)
            {
                UpdateFlatStyleColors();
            }
        }

        #endregion

        #region ITransparentControl Implementation

        Control ITransparentControl.BackgroundControl
        {
            get { return _bkgrdControl; }
            set { _bkgrdControl = value; }
        }

        #endregion

        #region IDisposable Implementation

        protected override void Dispose(bool disposing)
        {
            if (disposing && !IsDisposed)
            {
                _control.FontChanged -= new EventHandler(control_FontChanged);

                if(_font != null)
                {
                    _font.Dispose();
                }

                _renderer = null;
                _control = null;
                _bkgrdControl = null;
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Private Members

        private void OnPaint(GDISurface surface, RectangleX bounds, RectangleX clip)
        {
            // Translate the CheckBox state to a ThemeState
            CheckBoxStates state;
            bool enabled = _control.Enabled;
            if (enabled == false)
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

            if (_control.CheckState == CheckState.Checked)
            {
                state = (CheckBoxStates)((int)state + 4);
            }
            else if (_control.CheckState == CheckState.Indeterminate)
            {
                state = (CheckBoxStates)((int)state + 8);
            }

            if (_control.Appearance == Appearance.Normal)
            {
                DrawCheckBox(surface, bounds, clip, state, enabled); 
            }
            else
            {
                DrawButton(surface, bounds, clip, state, enabled);
            }
        }

        private void DrawCheckBox(GDISurface surface, RectangleX bounds, RectangleX clip, CheckBoxStates state, bool enabled)
        {
            GDIColor cb = new GDIColor(_control.BackColor);
            if (cb.IsTransparent || cb.ColorIndex == KnownColor.Control)
            {
                Control parent = _control.Parent;
                if (_bkgrdControl != null && _bkgrdControl.IsHandleCreated && 
                    NativeMethods.IsWindowVisible(_bkgrdControl.Handle))
                {
                    parent = _bkgrdControl;
                }
                DrawParentBackground(surface, parent, bounds, clip);
            }
            else if (cb.IsSystemColor)
            {
                surface.FillRectangle(clip, ((IRendererContext)_renderer).GetSystemBrush(cb.ColorIndex));
            }
            else
            {
                surface.FillRectangle(clip, cb);
            }

            // draw the background image correctly
            if(_control.BackgroundImage != null)
            {
                SystemPaint.DrawBackgroundImage(
                    surface, 
                    _control, 
                    bounds, 
                    clip, 
                    PointX.Empty);
            }

            RectangleX textBounds = bounds;
            Padding padding = _control.Padding;
            if(padding.All != 0)
            {
                if(padding.All > 0)
                {
                    // All padding set so do faster method
                    textBounds.Deflate(padding.All);
                }
                else
                {
                    // Must deflate by the padding directions
                    textBounds.Deflate(padding.Left, padding.Top, padding.Right, padding.Bottom);
                }
            }

            RectangleX imageBounds = textBounds;

            uint format = NativeMethods.DT_WORDBREAK | NativeMethods.DT_EDITCONTROL;
            // Handy to have this property, but is only supported on WinNT+
            if(_control.AutoEllipsis)
                format |= NativeMethods.DT_END_ELLIPSIS;

            // Need to process the UseMnemonic property because users can set this
            if(!_control.UseMnemonic)
                format |= NativeMethods.DT_NOPREFIX;
            else if(!DesignMode)
                format |= IsKeyboardCuesVisible() ? 0 : NativeMethods.DT_HIDEPREFIX;

            ContentAlignment checkAlign = _control.CheckAlign;
            ContentAlignment textAlign = _control.TextAlign;

            switch(checkAlign)
            {
                case ContentAlignment.TopLeft:
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.BottomLeft:
                    // Check image on left, so TextImageRelation has no effect on text area
                    imageBounds.Left += _renderer.ButtonSize.Width + 4;
                    break;

                case ContentAlignment.TopRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.BottomRight:
                    // Check image on right, so TextImageRelation has no effect on text area
                    imageBounds.Right -= _renderer.ButtonSize.Width + 4;
                    break;

                case ContentAlignment.TopCenter:
                    // Need to offset by this amount to show focus rectangle on text
                    imageBounds.Top += _renderer.ButtonSize.Height + 4;
                    break;

                case ContentAlignment.BottomCenter:
                    // Need to offset by this amount to show focus rectangle on text
                    imageBounds.Bottom -= _renderer.ButtonSize.Height + 4;
                    break;
            }

            GDIColor foreColor = new GDIColor(_control.ForeColor);
            RectangleX resultBounds = imageBounds;
            if(checkAlign == ContentAlignment.TopLeft &&
               textAlign == ContentAlignment.TopLeft)
            {
                // Special case, we shift the check box down by the check margin
                textBounds.Top += CHECKBOX_CHECK_MARGIN;
            }
            else if(checkAlign == ContentAlignment.TopRight &&
                    textAlign == ContentAlignment.TopRight)
            {
                // Special case, we shift the check box down by the check margin
                textBounds.Top += CHECKBOX_CHECK_MARGIN;
            }

            // First we draw the checkbox
            _renderer.DrawCheckBox(surface, textBounds, checkAlign, state);

            // Now we draw the image, if one present
            if(_control.Image != null)
            {
                // Draw the image
                format |= _renderer.DrawImage(
                    surface, 
                    _control.Image, 
                    (Rectangle)imageBounds,
                    _control.ImageAlign, 
                    _control.Text, 
                    _font, 
                    textAlign, 
                    ref resultBounds, 
                    _control.TextImageRelation,
                    enabled);
            }
            else
            {
                // Get the custom alignment format
                format |= SystemPaint.GetFormatAlignment(textAlign);
            }

            // Keep the text away from the control's edges
            if(resultBounds.Left <= bounds.Left)
                resultBounds.Left += CHECKBOX_BORDER_MARGIN;
            if(resultBounds.Right >= bounds.Right)
                resultBounds.Right -= CHECKBOX_BORDER_MARGIN;
            if(resultBounds.Top <= bounds.Top)
                resultBounds.Top += CHECKBOX_BORDER_MARGIN;
            if(resultBounds.Bottom >= bounds.Bottom)
                resultBounds.Bottom -= CHECKBOX_BORDER_MARGIN;

            // So we draw the text - Theme API handles rendering disabled text for us
            _renderer.DrawText(
                surface, 
                _control.Text, 
                resultBounds, 
                _font, 
                format, 
                foreColor, 
                state);

            // So we draw the focus rectangle - this is as per the OS specifications
            if(_focused && !_hideFocus)
            {
                if(enabled)
                {
                    _renderer.DrawFocusRectangle(
                        surface, 
                        _control.Text, 
                        resultBounds, 
                        _font, 
                        format);
                }
            }
        }

        private void DrawButton(GDISurface surface, RectangleX bounds, RectangleX clip, CheckBoxStates state, bool enabled)
        {
            GDIColor cb = new GDIColor(_control.BackColor);
            if (cb.IsTransparent || cb.ColorIndex == KnownColor.Control)
            {
                Control parent = _control.Parent;
                if (_bkgrdControl != null && _bkgrdControl.IsHandleCreated &&
                    NativeMethods.IsWindowVisible(_bkgrdControl.Handle))
                {
                    parent = _bkgrdControl;
                }
                DrawParentBackground(surface, parent, bounds, clip);
            }
            else if (cb.IsSystemColor)
            {
                surface.FillRectangle(clip, ((IRendererContext)_renderer).GetSystemBrush(cb.ColorIndex));
            }
            else
            {
                surface.FillRectangle(clip, cb);
            }

            _renderer.DrawButton(surface, bounds, state);

            // draw the background image correctly
            if(_control.BackgroundImage != null)
            {
                RectangleX r = bounds;
                r.Deflate(4);     
                surface.IntersectClip(r);
                SystemPaint.DrawBackgroundImage(
                    surface, 
                    _control, 
                    r, 
                    clip, 
                    PointX.Empty);
                surface.SelectClip(surface.Clip);
            }

            Padding padding = _control.Padding;
            if(padding.All != 0)
            {
                if(padding.All > 0)
                {
                    // All padding set so do faster method
                    bounds.Deflate(padding.All);
                }
                else
                {
                    // Must deflate by the padding directions
                    bounds.Deflate(padding.Left, padding.Top, padding.Right, padding.Bottom);
                }
            }

            uint format = NativeMethods.DT_WORDBREAK | NativeMethods.DT_EDITCONTROL;
            // Handy to have this property, but is only supported on WinNT+
            if(_control.AutoEllipsis)
                format |= NativeMethods.DT_END_ELLIPSIS;

            // Need to process the UseMnemonic property because users can set this
            if(!_control.UseMnemonic)
                format |= NativeMethods.DT_NOPREFIX;
            else if(!DesignMode)
                format |= IsKeyboardCuesVisible() ? 0 : NativeMethods.DT_HIDEPREFIX;

            RectangleX imageBounds = bounds;
            imageBounds.Deflate(5);

            // Now we draw the image, if one present
            if(_control.Image != null)
            {
                // Draw the image
                format |= _renderer.DrawImage(
                    surface, 
                    _control.Image, 
                    (Rectangle)bounds,
                    _control.ImageAlign, 
                    _control.Text, 
                    _font, 
                    _control.TextAlign, 
                    ref imageBounds, 
                    _control.TextImageRelation,
                    enabled);
            }
            else
            {
                // Get the custom alignment format
                format |= SystemPaint.GetFormatAlignment(_control.TextAlign);
            }

            // Get the fore color for text drawing (Theme API handles disabled color for us)
            GDIColor foreColor = new GDIColor(_control.ForeColor);
            _renderer.DrawText(
                surface, 
                _control.Text, 
                imageBounds, 
                _font, 
                format, 
                foreColor, 
                state);

            // Check to see if we should draw the focus rectangle
            if(_focused && !_hideFocus)
            {
                if(enabled)
                {
                    RectangleX textBounds = imageBounds;

                    // Enlarge the focus rectangle when there is no text
                    if(_control.Text == null || _control.Text.Length == 0)
                    {
                        textBounds.Inflate(3);
                    }

                    _renderer.DrawFocusRectangle(surface, _control.Text, textBounds, _font, format);
                }
            }
        }

        private void control_FontChanged(object sender, EventArgs e)
        {
            if(_font != null)
            {
                _font.Dispose();
                _font = null;
            }

            if(_control.Font != Control.DefaultFont)
            {
                _font = new GDIFont(_control.Font);
            }
        }

        private bool IsKeyboardCuesVisible()
        {
            if(!_uiState)
            {
                if (SystemInformation.MenuAccessKeysUnderlined)
                {
                    _hideAccel = false;
                    _hideFocus = false;
                    _uiState = true;
                    return true;
                }

                IntPtr hWnd = NativeMethods.GetAncestor(
                    Handle, 
                    NativeMethods.GA_ROOT);

                IntPtr wParam = NativeHelper.MAKEINTPTR(
                    NativeMethods.UIS_SET, 
                    (NativeMethods.UISF_HIDEFOCUS | NativeMethods.UISF_HIDEACCEL));

                _uiState = true;
                NativeMethods.SendMessageW(
                    hWnd, 
                    NativeMethods.WM_CHANGEUISTATE, 
                    wParam, 
                    IntPtr.Zero);
            }

            // _hideAccel false means keyboard cues are visible
            return !_hideAccel;
        }

        private bool IsFlatStylesEnabled()
        {
            return  _renderer.EnableFlatStyles &&
                    _control.FlatStyle < FlatStyle.Standard;
        }

        /// <summary>
        /// Prepares the extender when a HWND for the control is created.
        /// </summary>
        protected override void InitializeControl(IntPtr handle)
        {
            base.InitializeControl(handle);

            if(_font == null && _control.Font != Control.DefaultFont)
            {
                _font = new GDIFont(_control.Font);
            }

            _focused = _control.Focused;
            UpdateFlatStyleColors();
            Invalidate();
        }

        /// <summary>
        /// Releases resources when a HWND for the control is destroyed.
        /// </summary>
        protected override void RestoreControl(IntPtr handle)
        {
            base.RestoreControl(handle);

            if(_font != null)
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
                if (!_flatColorsSaved)
                {
                    _borderColor = _control.FlatAppearance.BorderColor;
                    _checkedBackColor = _control.FlatAppearance.CheckedBackColor;
                    _mouseDownColor = _control.FlatAppearance.MouseDownBackColor;
                    _mouseOverColor = _control.FlatAppearance.MouseOverBackColor;
                    _flatColorsSaved = true;
                }

                if (_borderColor.IsSystemColor)
                {
                    _control.FlatAppearance.BorderColor = ((IRendererContext)_renderer).GetSystemColor(_borderColor.ToKnownColor()).ToColor();
                }

                if (_checkedBackColor.IsSystemColor)
                {
                    _control.FlatAppearance.CheckedBackColor = ((IRendererContext)_renderer).GetSystemColor(_checkedBackColor.ToKnownColor()).ToColor();
                }

                if (_mouseDownColor.IsSystemColor)
                {
                    _control.FlatAppearance.MouseDownBackColor = ((IRendererContext)_renderer).GetSystemColor(_mouseDownColor.ToKnownColor()).ToColor();
                }

                if (_mouseOverColor.IsSystemColor)
                {
                    _control.FlatAppearance.MouseOverBackColor = ((IRendererContext)_renderer).GetSystemColor(_mouseOverColor.ToKnownColor()).ToColor();
                }
            }
        }

        private void RestoreFlatStyleColors()
        {
            if (IsFlatStylesEnabled() && _renderer.OverrideControlColors)
            {
                _control.FlatAppearance.BorderColor = _borderColor;
                _control.FlatAppearance.CheckedBackColor = _checkedBackColor;
                _control.FlatAppearance.MouseDownBackColor = _mouseDownColor;
                _control.FlatAppearance.MouseOverBackColor = _mouseOverColor;
            }

            _flatColorsSaved = false;
        }

        #endregion

        #region Private Variables

        private const int               CHECKBOX_BORDER_MARGIN = 2;         
        private const int               CHECKBOX_CHECK_MARGIN = 3;

        private CheckBox                _control;
        private Control                 _bkgrdControl;
        private ICheckBoxRenderer       _renderer;
        private MouseState              _mouseState;

        private GDIFont                 _font;
        private Color                   _borderColor;
        private Color                   _mouseDownColor;
        private Color                   _mouseOverColor;
        private Color                   _checkedBackColor;
        private bool                    _flatColorsSaved;
        private bool                    _focused;
        private bool                    _hideAccel;
        private bool                    _uiState;
        private bool                    _hideFocus;
        private bool                    _mouseTrack;

        #endregion
    }
}
