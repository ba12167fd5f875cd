#if NET50
#nullable enable
#endif

using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using GdiBitmap = System.Drawing.Bitmap;

using TelsaNex.Drawing;
using TelsaNex.ComponentModel;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;

namespace TelsaNex.UI
{
    [PrimaryHandler(typeof(ToolBar))]
    [ToolboxBitmap(typeof(ToolBar), "TelsaNex.VisualStyler.Bitmaps.Controls.ToolStrip.bmp")]
    internal sealed class ToolBarExtender : WinFormsExtenderControl
    {
        private const int DEFAULT_DROPDOWN_WIDTH = 14;
        private const int MAXIMUM_BUTTON_SEPERATORS = 64;
        private const int SM_REFLECTNOTIFY = 0x9400;

        private ToolBar _control;
        private IToolBarRenderer? _renderer;
        private GDIFont? _font;

        public ToolBarExtender(ToolBar control) : base(control) {
            _control = control;
        }

        protected override void WndProc(ref Message m) {
            switch (m.Msg) {
                case NativeConstants.WM_ERASEBKGND:
                    WmEraseBkgrd(ref m);
                    break;
                case SM_REFLECTNOTIFY:
                    SmReflectNmCustomDraw(ref m);
                    break;
                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        private void WmEraseBkgrd(ref Message m) {
            IntPtr hDC = m.WParam;
            RectangleX client = NativeHelper.GetClientRect(m.HWnd);
            GDISurface buf = ((IRendererContext)this._renderer!).GetSurface(client.Size);
            buf.Attach(hDC);

            if (_control.Appearance == ToolBarAppearance.Flat) {
                buf.FillRectangle(client, this._renderer!.BkgrdBrush);
            } else {
                this._renderer!.DrawBackground(buf, client, ToolBarStates.Normal);
            }

            buf.Detach(hDC);
            m.Result = (IntPtr)1;
        }

        private void SmReflectNmCustomDraw(ref Message m) {
            var hdr = (NativeMethods.NMHDR)Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.NMHDR));
            if (hdr.code == NativeConstants.NM_CUSTOMDRAW && _control.RecreatingHandle == false) {
                var nmcd = (NativeMethods.NMCUSTOMDRAW)Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.NMCUSTOMDRAW));
                if (nmcd.dwDrawStage == NativeConstants.CDDS_PREPAINT) {
                    if (_control.Appearance == ToolBarAppearance.Flat && nmcd.hdc != IntPtr.Zero && nmcd.rc.IsValid) {
                        NativeMethods.FillRect(nmcd.hdc, ref nmcd.rc, this._renderer!.BkgrdBrush.Handle);
                    }
                    m.Result = (IntPtr)(NativeConstants.CDRF_NOTIFYITEMDRAW | NativeConstants.CDRF_NOTIFYPOSTPAINT);
                } else if (nmcd.dwDrawStage == NativeConstants.CDDS_POSTPAINT) {
                    if (_control.Appearance == ToolBarAppearance.Flat) {
                        var borders = GetToolBarSeperators();
                        if (borders != null && nmcd.rc.IsValid) {
                            var area = NativeHelper.ToRectangle(nmcd.rc);
                            GDISurface buf = ((IRendererContext)this._renderer!).GetSurface(area.Size);
                            buf.Attach(nmcd.hdc);
                            for (int i = 0; i < borders.Length; i++) {
                                buf.FillRectangle(borders[i], this._renderer!.BkgrdBrush);
                                this._renderer!.DrawToolbar(buf, borders[i], ToolBarParts.Separator, ToolBarStates.Normal);
                            }
                            buf.Detach(nmcd.hdc);
                        }
                    }
                    m.Result = (IntPtr)NativeConstants.CDRF_DODEFAULT;
                } else if (nmcd.dwDrawStage == NativeConstants.CDDS_ITEMPREPAINT) {
                    if (nmcd.rc.IsValid) {
                        var client = NativeHelper.GetClientRect(_control.Handle);
                        GDISurface buf = ((IRendererContext)this._renderer!).GetSurface(client.Size);
                        buf.Attach(nmcd.hdc);
                        var button = _control.Buttons[(int)nmcd.dwItemSpec];
                        var bounds = NativeHelper.ToRectangle(nmcd.rc);
                        ToolBarParts part;

                        if (button.Style == ToolBarButtonStyle.DropDownButton) {
                            part = ToolBarParts.DropDownButton;
                        } else if (button.Style == ToolBarButtonStyle.Separator) {
                            part = ToolBarParts.Separator;
                        } else {
                            part = ToolBarParts.Button;
                        }
                        
                        if (part != ToolBarParts.Separator) {
                            ToolBarButtonStates state;
                            int uiState = nmcd.uItemState;
                            if ((uiState & NativeConstants.CDIS_DISABLED) != 0) {
                                state = ToolBarButtonStates.Disabled;
                            } else if ((uiState & NativeConstants.CDIS_SELECTED) != 0) {
                                state = ToolBarButtonStates.Pressed;
                            } else if ((uiState & NativeConstants.CDIS_CHECKED) != 0) {
                                if ((uiState & NativeConstants.CDIS_HOT) != 0) {
                                    state = ToolBarButtonStates.HotChecked;
                                } else {
                                    state = ToolBarButtonStates.Checked;
                                }
                            } else if ((uiState & NativeConstants.CDIS_HOT) != 0) {
                                state = ToolBarButtonStates.Hot;
                            } else {
                                state = ToolBarButtonStates.Normal;
                            }
                            DrawButtonBkgrd(buf, part, ref button, bounds, state);
                            if (button.Text != String.Empty) {
                                DrawButtonText(buf, part, ref button, bounds, state);
                            }
                        }
                        buf.Detach(nmcd.hdc);
                    }
                    m.Result = (IntPtr)NativeConstants.CDRF_SKIPDEFAULT;
                } else {
                    m.Result = (IntPtr)NativeConstants.CDRF_DODEFAULT;
                }
            } else {
                base.WndProc(ref m);
            }
        }

        public override object? Renderer {
            get { return this._renderer; }
            set {
                this._renderer = (IToolBarRenderer)value!;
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
                _control = null!;
            }
            base.Dispose(disposing);
        }

        protected override void InitializeControl(IntPtr handle) {
            base.InitializeControl(handle);
            if (!ReferenceEquals(_control.Font, Control.DefaultFont)) {
                _font = new GDIFont(_control.Font);
            }
            this.Invalidate();
        }

        protected override void RestoreControl(IntPtr handle) {
            base.RestoreControl(handle);
            if (_font != null) {
                _font.Dispose();
                _font = null;
            }
            this.Invalidate();
        }

        private RectangleX[]? GetToolBarSeperators() {
            RectangleX[]? borders = null;
            RectangleX[]? seperators = null;
            int index = 0;

            for (int i=0; i<_control.Buttons.Count; i++) {
                if (_control.Buttons[i].Style == ToolBarButtonStyle.Separator) {
                    if (borders == null) {
                        borders = new RectangleX[MAXIMUM_BUTTON_SEPERATORS];
                    }
                    NativeMethods.RECT border = new NativeMethods.RECT();
                    NativeMethods.SendMessageW(_control.Handle, NativeConstants.TB_GETITEMRECT, i, ref border);
                    borders[index++] = NativeHelper.ToRectangle(border);
                }
            }

            if (index > 0) {
                seperators = new RectangleX[index];
                Array.Copy(borders!, seperators, index);
            }

            return seperators;
        }

        private void DrawButtonBkgrd(GDISurface surface, ToolBarParts part, ref ToolBarButton button, Rectangle bounds, ToolBarButtonStates state) {
            if (part != ToolBarParts.DropDownButton) {
                _renderer!.DrawButton(surface, bounds, part, state);
            } else {
                _renderer!.DrawButton(surface, new RectangleX(bounds.Left, bounds.Top, bounds.Right - DEFAULT_DROPDOWN_WIDTH, bounds.Bottom), ToolBarParts.SplitButton, state);
                _renderer!.DrawButton(surface, new RectangleX(bounds.Right - DEFAULT_DROPDOWN_WIDTH, bounds.Top, bounds.Right, bounds.Bottom), ToolBarParts.SplitButtonDropDown, state);
            }


            int index = button.ImageIndex;
            if (index == -1 && button.ImageKey != String.Empty && _control.ImageList != null) {
                index = _control.ImageList.Images.IndexOfKey(button.ImageKey);
            }

            if ((index >= 0) && (_control.ImageList != null)) {
                Margins margins = _renderer!.GetContentMargins(part);
                if (margins.Width < bounds.Width && margins.Height < bounds.Height) {
                    bounds = Rectangle.FromLTRB(bounds.Left + margins.Left, bounds.Top + margins.Top,
                                                bounds.Right - margins.Right, bounds.Bottom - margins.Bottom);
                }
                Size size = _control.ImageSize;
                RectangleX image;
                if (_control.TextAlign == ToolBarTextAlign.Underneath) {
                    image = new RectangleX(bounds.Location, bounds.Width, size.Height + 6);
                } else {
                    image = new RectangleX(bounds.Location, size.Width + 6, bounds.Height);
                }

                if (button.Enabled) {
                    NativeMethods.ImageList_Draw(_control.ImageList.Handle, index,
                                                 surface.Handle, bounds.X + ((image.Width - size.Width) / 2), bounds.Y + ((image.Height - size.Height) / 2), 0);
                } else {
                    using (Graphics g = surface.CreateGraphics(false))
                    using (Image disabledImage = _control.ImageList.Images[index]) {
                        ControlPaint.DrawImageDisabled(g, disabledImage,
                                                       bounds.X + ((image.Width - size.Width) / 2), bounds.Y + ((image.Height - size.Height) / 2),
                                                       Color.Transparent);
                    }
                }
            }
        }

        private void DrawButtonText(GDISurface surface, ToolBarParts part, ref ToolBarButton button, Rectangle bounds, ToolBarButtonStates state) {
            Size size = _control.ImageSize;
            RectangleX text;
            uint flags = TextFormatFlags.EndEllipsis | TextFormatFlags.NoClipping;
            if (_control.TextAlign == ToolBarTextAlign.Underneath) {
                flags |= TextFormatFlags.HorizontalCenter | TextFormatFlags.Bottom;
                text = new RectangleX(bounds.Left, bounds.Top + size.Height + 2, bounds.Right, bounds.Bottom - 4);
            } else {
                flags |= TextFormatFlags.VerticalCenter;
                text = new RectangleX(bounds.Left + size.Width + 4, bounds.Top, bounds.Right, bounds.Bottom);
            }
            _renderer!.DrawText(surface, button.Text, text, part, _font, flags, state);
        }
    }
}
