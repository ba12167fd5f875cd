/*
 * Paints a Windows Forms ToolBar with the theme renderer. On background erase, flat toolbars are
 * filled with the renderer's brush, and otherwise the renderer draws the full background.
 * Reflected custom-draw notifications drive the rest. The prepaint stage fills flat backgrounds.
 * The per-item stage maps each button's item state to a themed state and draws the button's
 * background, image and text. The postpaint stage draws separators over flat toolbars, using
 * rectangles queried from the native control. A GDI copy of the font is made at initialization
 * only when the control's font differs from the default; it is used for text drawing and disposed
 * on restore or disposal.
 */
using System;
using System.Windows.Forms;

using TelsaNex.Drawing;
using TelsaNex.VisualStyles;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI {
    internal sealed class ToolBarExtender : WinFormsExtenderControl {
        private const int DEFAULT_DROPDOWN_WIDTH = 14;
        private const int MAXIMUM_BUTTON_SEPERATORS = 64;
        private ToolBar _control;
        private IToolBarRenderer _renderer;
        private GDIFont _font;

        public ToolBarExtender(ToolBar control) : base(control) {
            _control = control;
        }

        protected override void WndProc(ref System.Windows.Forms.Message m) {
            switch (m.Msg) {
                case (int)NativeMethods.WM_ERASEBKGND:
                    WmEraseBkgrd(ref m);
                    return;

                case (int)UserMessages.SM_REFLECTNMCUSTOMDRAW:
                    SmReflectNmCustomDraw(ref m);
                    return;
            }
            base.WndProc(ref m);
        }

        private void WmEraseBkgrd(ref System.Windows.Forms.Message m) {
            // For this message wParam is the device context to paint into.
            IntPtr wParam = m.WParam;
            RectangleX client = NativeHelper.GetClientRect(m.HWnd);

            GDISurface surface = ((IRendererContext)_renderer).GetSurface(client.Size);
            surface.Attach(wParam);

            if (_control.Appearance == ToolBarAppearance.Flat) {
                surface.FillRectangle(client, _renderer.BkgrdBrush);
            }
            else {
                _renderer.DrawBackground(surface, client, ToolBarStates.Normal);
            }
            surface.Detach(wParam);
            // Returning 1 marks the background as erased.
            m.Result = new IntPtr(1);
        }

        private void SmReflectNmCustomDraw(ref System.Windows.Forms.Message m) {
            NativeMethods.NMHDR nmhdr = (NativeMethods.NMHDR)System.Runtime.InteropServices.Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.NMHDR));
            // While the handle is being recreated, the notification goes to the base handler
            // instead of being painted.
            if (nmhdr.code == NativeMethods.NM_CUSTOMDRAW && !_control.RecreatingHandle) {
                NativeMethods.NMCUSTOMDRAW ncd = (NativeMethods.NMCUSTOMDRAW)System.Runtime.InteropServices.Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.NMCUSTOMDRAW));

                if (ncd.dwDrawStage == (uint)NativeMethods.CustomDrawStage.PREPAINT) {
                    if (_control.Appearance == ToolBarAppearance.Flat) {
                        if (ncd.hdc != IntPtr.Zero && ncd.rc.IsValid) {
                            NativeMethods.FillRect(ncd.hdc, ref ncd.rc, _renderer.BkgrdBrush.Handle);
                        }
                    }
                    // Each handled stage sets its own result value; unhandled stages fall to the
                    // final branch and return zero.
                    m.Result = new IntPtr(NativeMethods.CDRF_NOTIFYITEMDRAW | NativeMethods.CDRF_NOTIFYPOSTPAINT);
                }
                else if (ncd.dwDrawStage == (uint)NativeMethods.CustomDrawStage.POSTPAINT) {
                    if (_control.Appearance == ToolBarAppearance.Flat) {
                        // Separators are drawn after the rest of the toolbar so they sit on top;
                        // the fill clears what was painted in each separator rectangle before the
                        // themed separator part is drawn.
                        RectangleX[] sepBounds = GetToolBarSeperators();
                        if (sepBounds != null && ncd.rc.IsValid) {
                            RectangleX bounds = NativeHelper.ToRectangle(ncd.rc);
                            GDISurface surface = ((IRendererContext)_renderer).GetSurface(bounds.Size);
                            surface.Attach(ncd.hdc);
                            for (int i = 0; i < sepBounds.Length; i++) {
                                surface.FillRectangle(sepBounds[i], _renderer.BkgrdBrush);
                                _renderer.DrawToolbar(surface, sepBounds[i], ToolBarParts.Separator, ToolBarStates.Normal);
                            }
                            surface.Detach(ncd.hdc);
                        }
                    }
                    m.Result = IntPtr.Zero;
                }
                else if (ncd.dwDrawStage == NativeMethods.CDDS_ITEMPREPAINT) {
                    if (ncd.rc.IsValid) {
                        // The surface is sized to the whole toolbar client area because item
                        // rectangles are in client coordinates.
                        RectangleX windowBounds = NativeHelper.GetClientRect(_control.Handle);
                        GDISurface surface = ((IRendererContext)_renderer).GetSurface(windowBounds.Size);
                        surface.Attach(ncd.hdc);

                        // dwItemSpec is used directly as an index into Buttons, so it must match
                        // the button's position in the collection.
                        ToolBarButton button = _control.Buttons[(int)ncd.dwItemSpec.ToInt64()];
                        RectangleX bounds = NativeHelper.ToRectangle(ncd.rc);

                        ToolBarParts part;
                        if (button.Style == ToolBarButtonStyle.DropDownButton) {
                            part = ToolBarParts.DropDownButton;
                        }
                        else if (button.Style == ToolBarButtonStyle.Separator) {
                            part = ToolBarParts.Separator;
                        }
                        else {
                            part = ToolBarParts.Button;
                        }

                        // Nothing is drawn for separator items at this stage; flat toolbars draw
                        // them in the postpaint stage.
                        if (part != ToolBarParts.Separator) {
                            ToolBarButtonStates state;
                            int itemState = ncd.uItemState;

                            // States are tested in priority order: disabled, pressed, checked (hot
                            // or not), hot, then normal. A button that is both pressed and checked
                            // is drawn Pressed, and one that is checked and hot is drawn
                            // HotChecked.
                            if ((itemState & NativeMethods.CDIS_DISABLED) != 0) {
                                state = ToolBarButtonStates.Disabled;
                            }
                            else if ((itemState & NativeMethods.CDIS_SELECTED) != 0) {
                                state = ToolBarButtonStates.Pressed;
                            }
                            else if ((itemState & NativeMethods.CDIS_CHECKED) != 0) {
                                if ((itemState & NativeMethods.CDIS_HOT) != 0) {
                                    state = ToolBarButtonStates.HotChecked;
                                }
                                else {
                                    state = ToolBarButtonStates.Checked;
                                }
                            }
                            else if ((itemState & NativeMethods.CDIS_HOT) != 0) {
                                state = ToolBarButtonStates.Hot;
                            }
                            else {
                                state = ToolBarButtonStates.Normal;
                            }

                            DrawButtonBkgrd(surface, part, ref button, bounds, state);
                            if (button.Text != String.Empty) {
                                DrawButtonText(surface, part, ref button, bounds, state);
                            }
                        }

                        surface.Detach(ncd.hdc);
                    }
                    // The same result value is returned whether or not the item was drawn.
                    m.Result = new IntPtr(NativeMethods.CDRF_SKIPDEFAULT);
                }
                else {
                    m.Result = IntPtr.Zero;
                }
            }
            else {
                base.WndProc(ref m);
            }
        }

        public override object Renderer {
            get { return _renderer; }
            set {
                _renderer = (IToolBarRenderer)value;
                base.Renderer = value;
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && !IsDisposed) {
                if (_font != null) {
                    _font.Dispose();
                }
                _font = null;
                _renderer = null;
                _control = null;
            }
            base.Dispose(disposing);
        }

        protected override void InitializeControl(IntPtr handle) {
            base.InitializeControl(handle);
            // When the control uses the default font, _font stays null and null is passed as the
            // font for text drawing.
            if (_control.Font != Control.DefaultFont) {
                _font = new GDIFont(_control.Font);
            }
            Invalidate();
        }

        protected override void RestoreControl(IntPtr handle) {
            base.RestoreControl(handle);
            // The font is released on restore, and the next InitializeControl creates a new one if
            // needed.
            if (_font != null) {
                _font.Dispose();
                _font = null;
            }
            Invalidate();
        }

        /// <summary>
        /// Asks the native toolbar for the rectangle of each separator button and returns null when
        /// there are none, so callers can skip drawing. The scratch array holds up to
        /// MAXIMUM_BUTTON_SEPERATORS (64) entries and is trimmed to the number found; for buttons
        /// [Button, Separator, Button, Separator] it returns the rectangles of items 1 and 3.
        /// </summary>
        private RectangleX[] GetToolBarSeperators() {
            RectangleX[] separators = null;
            RectangleX[] sepPtr = null;

            int sepCount = 0;
            for (int i = 0; i < _control.Buttons.Count; i++) {
                if (_control.Buttons[i].Style == ToolBarButtonStyle.Separator) {
                    if (separators == null) {
                        separators = new RectangleX[MAXIMUM_BUTTON_SEPERATORS];
                    }
                    NativeMethods.RECT rc = new NativeMethods.RECT();
                    NativeMethods.SendMessageW(_control.Handle, NativeMethods.TB_GETITEMRECT, (IntPtr)i, ref rc);
                    separators[sepCount++] = NativeHelper.ToRectangle(rc);
                }
            }

            if (sepCount > 0)
            {
                sepPtr = new RectangleX[sepCount];
                System.Array.Copy(separators, sepPtr, sepCount);
            }
            return sepPtr;
        }

        private void DrawButtonBkgrd(GDISurface surface, ToolBarParts part, ref ToolBarButton button, System.Drawing.Rectangle bounds, ToolBarButtonStates state) {
            // A drop-down button is drawn as two parts that meet at bounds.Right -
            // DEFAULT_DROPDOWN_WIDTH, both in the same state; a button spanning x 0 to 40 gets its
            // split part ending at 26 and its arrow part running from 26 to 40.
            if (part == ToolBarParts.DropDownButton) {
                _renderer.DrawButton(surface, new RectangleX(bounds.Left, bounds.Top, bounds.Right - DEFAULT_DROPDOWN_WIDTH, bounds.Bottom), ToolBarParts.SplitButton, state);
                _renderer.DrawButton(surface, new RectangleX(bounds.Right - DEFAULT_DROPDOWN_WIDTH, bounds.Top, bounds.Right, bounds.Bottom), ToolBarParts.SplitButtonDropDown, state);
            } else {
                _renderer.DrawButton(surface, bounds, part, state);
            }

            // ImageIndex takes precedence; ImageKey is looked up only when no index is set, and an
            // unknown key yields -1, so no image is drawn.
            int imageIndex = button.ImageIndex;
            if (imageIndex == -1 && button.ImageKey != String.Empty && _control.ImageList != null) {
                imageIndex = _control.ImageList.Images.IndexOfKey(button.ImageKey);
            }
            if (imageIndex >= 0 && _control.ImageList != null) {
                Drawing.Margins margins = _renderer.GetContentMargins(part);
                // Content margins shrink the bounds only when they fit in both directions; a
                // button smaller than its margins keeps its full rectangle.
                if (margins.Width < bounds.Width && margins.Height < bounds.Height) {
                    bounds = System.Drawing.Rectangle.FromLTRB(bounds.Left + margins.Left, bounds.Top + margins.Top, bounds.Right - margins.Right, bounds.Bottom - margins.Bottom);
                }
                
                System.Drawing.Size size = _control.ImageSize;

                System.Drawing.Rectangle imageBounds;
                // The image cell spans the full width above the text when text is underneath, or
                // the image width plus 6 beside the text otherwise, and the image is centred in
                // it. With a 16x16 image beside the text, the image sits 3 pixels in from the
                // left; with text underneath in a 40-pixel-wide button, it sits 12 pixels in and 3
                // pixels down.
                if (_control.TextAlign == ToolBarTextAlign.Underneath) {
                    imageBounds = new System.Drawing.Rectangle(bounds.Location, new System.Drawing.Size(bounds.Width, size.Height + 6));
                } else {
                    imageBounds = new System.Drawing.Rectangle(bounds.Location, new System.Drawing.Size(size.Width + 6, bounds.Height));
                }

                // Enabled images are drawn straight from the native image list; disabled ones go
                // through ControlPaint.DrawImageDisabled on a Graphics over the same surface.
                if (button.Enabled) {
                    NativeMethods.ImageList_Draw(_control.ImageList.Handle, imageIndex, surface.Handle, bounds.X + (imageBounds.Width - size.Width) / 2, bounds.Y + (imageBounds.Height - size.Height) / 2, (int)NativeMethods.ImageListDrawFlags.Normal);
                } else {
                    using (System.Drawing.Graphics graphics = surface.CreateGraphics(false))
                    using (System.Drawing.Image image = _control.ImageList.Images[imageIndex]) {
                        ControlPaint.DrawImageDisabled(graphics, image, bounds.X + (imageBounds.Width - size.Width) / 2, bounds.Y + (imageBounds.Height - size.Height) / 2, System.Drawing.Color.Transparent);
                    }
                }
            }
        }

        private void DrawButtonText(GDISurface surface, ToolBarParts part, ref ToolBarButton button, System.Drawing.Rectangle bounds, ToolBarButtonStates state) {
            System.Drawing.Size size = _control.ImageSize;
            RectangleX textBounds;
            // The text rectangle and flags depend on TextAlign. With text underneath, the text
            // starts 2 pixels below the image height and stops 4 pixels above the bottom; beside
            // the image, it starts 4 pixels to the right of the image width. A 16x16 image in a
            // button with top 0 and bottom 40 gives text from y 18 to 36 underneath.
            uint flags = NativeMethods.DT_END_ELLIPSIS | NativeMethods.DT_NOCLIP;

            if (_control.TextAlign == ToolBarTextAlign.Underneath) {
                flags |= NativeMethods.DT_CENTER | NativeMethods.DT_BOTTOM;
                textBounds = new RectangleX(bounds.Left, bounds.Top + size.Height + 2, bounds.Right, bounds.Bottom - 4);
            } else {
                flags |= NativeMethods.DT_VCENTER;
                textBounds = new RectangleX(bounds.Left + size.Width + 4, bounds.Top, bounds.Right, bounds.Bottom);
            }
            _renderer.DrawText(surface, button.Text, textBounds, part, _font, flags, state);
        }
    }
}
