#if NET50
#nullable enable
#endif

using System;
using System.Drawing;
using System.Security.Permissions;
using System.Windows.Forms;

using GdiBitmap = System.Drawing.Bitmap;

using TelsaNex.Drawing;
using TelsaNex.ComponentModel;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;

namespace TelsaNex.UI
{
    [ToolboxBitmap(typeof(TabControl), "TelsaNex.VisualStyler.Bitmaps.Controls.TabControl.bmp")]
    internal sealed class TabControlExtender : WinFormsExtenderControl, ITransparentControl
    {
        private const int TAB_BORDER_MARGIN = 4;
        private const int TCS_HOTTRACK = 0x0040;

        private TabControl _control;
        private Control? _bkgrdControl;
        private ITabControlRenderer? _renderer;
        private GDIFont? _font;

        private PointX _mousePos;
        private bool _uiState;
        private bool _hideAccel;
        private bool _hideFocus;
        private bool _pagerVisible;
        private bool _focused;

        public TabControlExtender(TabControl control) : base(control) {
            _hideAccel = true;
            _hideFocus = false;
            _control = control;
            _control.FontChanged += control_FontChanged;
        }

        protected override void WndProc(ref Message m) {
            if (DesignMode) {
                switch (m.Msg) {
                    case NativeConstants.WM_KILLFOCUS:
                    case NativeConstants.WM_SETFOCUS:
                    case NativeConstants.WM_MOUSEMOVE:
                    case NativeConstants.WM_MOUSELEAVE:
                        base.WndProc(ref m);
                        return;
                }
            }
            switch (m.Msg) {
                case NativeConstants.WM_PAINT:
                    WmPaint(ref m);
                    break;
                case NativeConstants.WM_SIZE:
                    WmSize(ref m);
                    break;
                case NativeConstants.WM_ERASEBKGND:
                    WmEraseBkgrd(ref m);
                    break;
                case NativeConstants.WM_PRINTCLIENT:
                    WmPrintClient(ref m);
                    break;
                case NativeConstants.WM_SETFOCUS:
                    WmSetFocus(ref m);
                    break;
                case NativeConstants.WM_KILLFOCUS:
                    WmKillFocus(ref m);
                    break;
                case NativeConstants.WM_MOUSEMOVE:
                    WmMouseMove(ref m);
                    break;
                case NativeConstants.WM_MOUSELEAVE:
                    WmMouseLeave(ref m);
                    break;
                case NativeConstants.WM_UPDATEUISTATE:
                    WmUpdateUIState(ref m);
                    break;
                case NativeConstants.WM_HSCROLL:
                    WmHScroll(ref m);
                    break;
                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        private void WmPaint(ref Message m) {
            if (_control.Appearance != TabAppearance.Normal) {
                base.WndProc(ref m);
            } else {
                if (m.WParam != IntPtr.Zero) {
                    WmPaint(m.WParam);
                } else {
                    if (CustomPaint) {
                        DefWndProc(ref m);
                    }
                    NativeMethods.PAINTSTRUCT ps;
                    IntPtr hDC = NativeMethods.BeginPaint(m.HWnd, out ps);
                    RectangleX clip = NativeHelper.ToRectangle(ps.rcPaint);
                    if (clip.IsValid) {
                        RectangleX client = NativeHelper.GetClientRect(m.HWnd);
                        GDISurface buf = ((IRendererContext)this._renderer!).GetSurface(client.Size);
                        buf.SelectClip(clip);
                        OnPaint(buf, client, clip);
                        buf.BitBlt(hDC);
                    }
                    NativeMethods.EndPaint(m.HWnd, ref ps);
                    if (base.DesignOverlay != null) {
                        base.DesignOverlay.InvalidateOverlays(clip);
                    }
                }
                m.Result = IntPtr.Zero;
            }
        }

        private void WmPrintClient(ref Message m) {
            IntPtr hDC = m.WParam;
            if (hDC != IntPtr.Zero) {
                WmPaint(hDC);
            }
            m.Result = IntPtr.Zero;
        }

        private void WmPaint(IntPtr hDC) {
            RectangleX client = NativeHelper.GetClientRect(Handle);
            GDISurface buf = ((IRendererContext)this._renderer!).GetSurface(client.Size);
            OnPaint(buf, client, client);
            buf.BitBlt(hDC, client);
            if (base.DesignOverlay != null) {
                base.DesignOverlay.InvalidateOverlays(client);
            }
        }

        private void WmEraseBkgrd(ref Message m) {
            if (_control.Appearance != TabAppearance.Normal) {
                IntPtr hDC = m.WParam;
                NativeMethods.RECT rcClip;
                NativeMethods.GetClipBox(hDC, out rcClip);
                RectangleX clip = NativeHelper.ToRectangle(rcClip);
                if (clip.IsValid) {
                    GDISurface buf = ((IRendererContext)this._renderer!).GetSurface(clip.Size);
                    this._renderer!.EraseBackground(buf, clip, clip);
                    buf.BitBlt(hDC, clip);
                }
            }
            m.Result = (IntPtr)1;
        }

        private void WmUpdateUIState(ref Message m) {
            int uiAction = NativeHelper.LOWORD(m.WParam);
            int uiState = NativeHelper.HIWORD(m.WParam);
            if (uiAction == NativeConstants.UIS_SET) {
                if ((uiState & NativeConstants.UISF_HIDEACCEL) == NativeConstants.UISF_HIDEACCEL) {
                    _hideAccel = true;
                }
                if ((uiState & NativeConstants.UISF_HIDEFOCUS) == NativeConstants.UISF_HIDEFOCUS) {
                    _hideFocus = true;
                }
            } else if (uiAction == NativeConstants.UIS_CLEAR) {
                if ((uiState & NativeConstants.UISF_HIDEACCEL) == NativeConstants.UISF_HIDEACCEL) {
                    _hideAccel = false;
                }
                if ((uiState & NativeConstants.UISF_HIDEFOCUS) == NativeConstants.UISF_HIDEFOCUS) {
                    _hideFocus = false;
                }
            }
            base.WndProc(ref m);
        }

        private void WmSize(ref Message m) {
            base.WndProc(ref m);
            _pagerVisible = IsTabPagerVisible();
        }

        private void WmSetFocus(ref Message m) {
            base.WndProc(ref m);
            _focused = true;
            int index = _control.SelectedIndex;
            if (index >= 0 && index < _control.TabCount) {
                _control.Invalidate(_control.GetTabRect(index), false);
            }
        }

        private void WmHScroll(ref Message m) {
            this.Invalidate();
            base.WndProc(ref m);
        }

        private void WmKillFocus(ref Message m) {
            base.WndProc(ref m);
            _focused = false;
            int index = _control.SelectedIndex;
            if (index >= 0 && index < _control.TabCount) {
                _control.Invalidate(_control.GetTabRect(index), false);
            }
        }

        private void WmMouseMove(ref Message m) {
            _mousePos = NativeHelper.MAKEPOINTS(m.LParam);
            base.WndProc(ref m);
        }

        private void WmMouseLeave(ref Message m) {
            _mousePos = new PointX(-1, -1);
            base.WndProc(ref m);
        }

        #region ITransparentControl Members

        Control? ITransparentControl.BackgroundControl {
            get { return _bkgrdControl; }
            set { _bkgrdControl = value; }
        }

        #endregion

        public override object? Renderer {
            get { return _renderer; }
            set {
                _renderer = (ITabControlRenderer)value!;
                base.Renderer = value;
            }
        }

        public override bool IsCompositeControl {
            get { return true; }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && !IsDisposed) {
                if (_font != null) {
                    _font.Dispose();
                }
                _control.FontChanged -= control_FontChanged;
                _renderer = null;
                _control = null!;
            }
            base.Dispose(disposing);
        }

        private void OnPaint(GDISurface surface, RectangleX bounds, RectangleX clip) {
            RectangleX page = _control.DisplayRectangle;
            RectangleX rect = RectangleX.Intersect(bounds, clip);
            Control parent = _control.Parent!;
            if (_bkgrdControl != null && _bkgrdControl.IsHandleCreated && NativeMethods.IsWindowVisible(_bkgrdControl.Handle)) {
                parent = _bkgrdControl;
            }
            DrawParentBackground(surface, parent, bounds, rect);

            if (_control.Alignment != TabAlignment.Bottom) {
                _renderer!.DrawPane(surface, new RectangleX(page.Left - TAB_BORDER_MARGIN, page.Top - 2, page.Right + TAB_BORDER_MARGIN, page.Bottom + TAB_BORDER_MARGIN), TabPaneStates.Normal, _control.Alignment);
            } else {
                _renderer!.DrawPane(surface, new RectangleX(page.Left - TAB_BORDER_MARGIN, page.Top - TAB_BORDER_MARGIN, page.Right + TAB_BORDER_MARGIN, page.Bottom + 2), TabPaneStates.Normal, _control.Alignment);
            }
        
            bool enabled = _control.Enabled;
            if (_pagerVisible) {
                surface.ExcludeClip(new RectangleX(bounds.Right - 34, bounds.Top, bounds.Right, bounds.Top + _control.ItemSize.Height + TAB_BORDER_MARGIN));
            }
            int selected = _control.SelectedIndex;
            for (int i = 0; i < _control.TabCount; i++) {
                RectangleX tab = _control.GetTabRect(i);
                tab.Right -= 1;
                tab.Bottom -= 1;
                if (tab.IntersectsWith(clip) && (selected != i)) {
                    TabItemStates state = TabItemStates.Normal;
                    if (!enabled) {
                        state = TabItemStates.Disabled;
                    } else if (tab.Contains(_mousePos)) {
                        state = TabItemStates.Hot;
                    }
                    DrawTab(surface, tab, i, state);
                }
            }
            if (selected >= 0 && selected < _control.TabCount) {
                DrawTab(surface, _control.GetTabRect(selected), selected, TabItemStates.Selected);
            }
        }

        private void control_FontChanged(object? sender, EventArgs e) {
            if (_font != null) {
                _font.Dispose();
                _font = null;
            }
            if (!ReferenceEquals(_control.Font, Control.DefaultFont)) {
                _font = new GDIFont(_control.Font);
            }
        }

        private bool IsTabPagerVisible() {
            if (!_control.Multiline) {
                IntPtr hWndPager = NativeMethods.FindWindowExW(Handle, IntPtr.Zero, "msctls_updown32", IntPtr.Zero);
                if (hWndPager != IntPtr.Zero) {
                    return NativeMethods.IsWindowVisible(hWndPager);
                }
            }
            return false;
        }

        private bool IsKeyboardCuesVisible() {
            if (!_uiState) {
                if (SystemInformation.MenuAccessKeysUnderlined) {
                    _hideAccel = false;
                    _hideFocus = false;
                    _uiState = true;
                    return true;
                }
                IntPtr hWndRoot = NativeMethods.GetAncestor(Handle, NativeConstants.GA_ROOT);
                _uiState = true;
                NativeMethods.SendMessageW(hWndRoot, NativeConstants.WM_CHANGEUISTATE, NativeHelper.MAKEINTPTR(NativeConstants.UIS_SET, NativeConstants.UISF_HIDEACCEL | NativeConstants.UISF_HIDEFOCUS), IntPtr.Zero);
            }
            return !_hideAccel;
        }

        protected override void InitializeControl(IntPtr handle) {
            base.InitializeControl(handle);
            if (!DesignMode) {
                int style = NativeHelper.GetWindowLongInt(handle, WindowLong.GWL_STYLE);
                style |= TCS_HOTTRACK;
                NativeHelper.SetWindowLong(handle, WindowLong.GWL_STYLE, style);
            }
            if (_font == null && !ReferenceEquals(_control.Font, Control.DefaultFont)) {
                _font = new GDIFont(_control.Font);
            }
            _focused = _control.Focused;
            _pagerVisible = IsTabPagerVisible();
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

        private void DrawTab(GDISurface surface, RectangleX bounds, int index, TabItemStates state) {
            if (index < 0 || index >= _control.TabCount) {
                return;
            }

            TabPage page = _control.TabPages[index];

            RectangleX area = bounds;
            TabAlignment align = _control.Alignment;
            if (state != TabItemStates.Selected) {
                TabPart part;
                if (area.X < TAB_BORDER_MARGIN) {
                    part = TabPart.TopTabItemLeftEdge;
                } else if (area.Right > _control.Width - TAB_BORDER_MARGIN) {
                    part = TabPart.TopTabItemRightEdge;
                } else {
                    part = TabPart.TopTabItem;
                }
                this._renderer!.DrawTab(surface, area, part, state, align);
            } else {
                if (align == TabAlignment.Top) {
                    area = new RectangleX(bounds.Left - 2, bounds.Top - 2, bounds.Right + 2, bounds.Bottom + 2);
                } else if (align == TabAlignment.Bottom) {
                    area = new RectangleX(bounds.Left - 2, bounds.Top - 2, bounds.Right + 2, bounds.Bottom + 2);
                } else if (align == TabAlignment.Left) {
                    area = new RectangleX(bounds.Left - 2, bounds.Top - 2, bounds.Right, bounds.Bottom + 2);
                } else {
                    area = new RectangleX(bounds.Left, bounds.Top - 2, bounds.Right + 2, bounds.Bottom + 2);
                }
                TabPart part;
                if (area.X == 0) {
                    part = TabPart.TopTabItemLeftEdge;
                } else if (area.Right == _control.Width) {
                    part = TabPart.TopTabItemRightEdge;
                } else {
                    part = TabPart.TopTabItem;
                }
                this._renderer!.DrawTab(surface, area, part, state, align);
            }

            RectangleX content = area;
            content.Deflate(0, 2);

            if (_control.ImageList != null) {
                if ((align == TabAlignment.Top) || (align == TabAlignment.Bottom)) {
                    int imageIndex = page.ImageIndex;
                    if ((imageIndex < 0) && (page.ImageKey != null)) {
                        imageIndex = _control.ImageList.Images.IndexOfKey(page.ImageKey);
                    }
                    if (imageIndex >= 0) {
                        Size size = _control.ImageList.ImageSize;
                        RectangleX image = new RectangleX(Math.Max(size.Width, size.Height) + 4);
                        content.Left += image.Width;
                        image.Right = image.Right + _control.Padding.X;
                        NativeMethods.ImageList_Draw(_control.ImageList.Handle, imageIndex,
                                                     surface.Handle, bounds.X + ((image.Width - size.Width) / 2) + 2, bounds.Y + ((bounds.Height - image.Height) / 2) + 3, 0);
                    }
                }
            }

            uint flags = (uint)(TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.NoClipping | TextFormatFlags.EndEllipsis);
            if (!DesignMode) {
                flags |= (uint)((IsKeyboardCuesVisible() == false) ? TextFormatFlags.HidePrefix : 0);
            }
            this._renderer!.DrawText(surface, page.Text, content, _font, flags);

            if (_focused && !_hideFocus && state == TabItemStates.Selected) {
                content.Inflate(1, 1);
                this._renderer!.DrawFocusRectangle(surface, page.Text, content, _font, flags);
            }
        }
    }
}
