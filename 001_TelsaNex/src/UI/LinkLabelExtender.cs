/*
 * Takes over background erasing for a LinkLabel. The background is drawn into an off-screen
 * renderer surface the size of the client area, and only the clipped part is copied to the
 * window's device context. A transparent back color paints the parent, or a chosen background
 * control, behind the label. Any other color fills with the color itself or with a renderer system
 * brush, and a background image is drawn on top. The label's original BackColor is kept so palette
 * updates can swap in renderer colors and later put the original back.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using TelsaNex.Drawing;
using TelsaNex.ComponentModel;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
    [PrimaryHandler(typeof(LinkLabel))]
    [ToolboxBitmap(typeof(LinkLabel), "TelsaNex.VisualStyler.Bitmaps.Controls.LinkLabel.bmp")]
    internal sealed class LinkLabelExtender : WinFormsExtenderControl, ITransparentControl, IPaletteControl
    {
        private LinkLabel _control;
        private ILinkLabelRenderer? _renderer;
        private Control? _bkgrdControl;
        /// <summary>
        /// Captured once at construction. RestoreControlColors writes it back, so colors set by
        /// UpdateControlColors never replace it.
        /// </summary>
        private Color _backColor;

        public LinkLabelExtender(LinkLabel control) : base(control) {
            _control = control;
            _backColor = _control.BackColor;
        }

        protected override void WndProc(ref Message m) {
            switch (m.Msg) {
                case NativeConstants.WM_ERASEBKGND:
                    WmEraseBkgrd(ref m);
                    break;
                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        private void WmEraseBkgrd(ref Message m) {
            // The erase is handled here only when the renderer asks for it, erasing is enabled and
            // WParam carries a device context; otherwise default handling runs. _renderer must
            // already be assigned when this message arrives.
            if ((_renderer!.EraseControlBackground) && this.EraseBackground && (m.WParam != IntPtr.Zero)) {
                IntPtr hDC = m.WParam;
                NativeMethods.RECT rcClip;
                NativeMethods.GetClipBox(hDC, out rcClip);
                RectangleX clip = NativeHelper.ToRectangle(rcClip);
                // An empty clip box skips drawing but still reports the background as erased
                // below.
                if (clip.IsValid) {
                    RectangleX client = NativeHelper.GetClientRect(m.HWnd);
                    GDISurface buf = ((IRendererContext)this._renderer!).GetSurface(client.Size);
                    buf.SelectClip(clip);
                    OnPaintBackground(buf, client, clip);
                    // The buffer covers the whole client area, but only the clip rectangle is
                    // copied out.
                    buf.BitBlt(hDC, clip);
                }
                m.Result = (IntPtr)1;
            } else {
                base.WndProc(ref m);
            }
        }

        public override object? Renderer {
            get { return _renderer; }
            set {
                // A value that is not an ILinkLabelRenderer throws InvalidCastException here.
                _renderer = (ILinkLabelRenderer)value!;
                base.Renderer = value;
            }
        }
        
        public override void Refresh() {
            base.Refresh();
            if (this.IsExtended) {
                this.UpdateControlColors();
            }
        }

        public override bool CanSubClass {
            get { return true; }
        }

        #region IPaletteControl Members

        void IPaletteControl.UpdateControlColors() {
            this.UpdateControlColors();
        }

        void IPaletteControl.RestoreControlColors() {
            this.RestoreControlColors();
        }

        #endregion

        #region ITransparentControl Members

        Control? ITransparentControl.BackgroundControl {
            get { return _bkgrdControl; }
            set { _bkgrdControl = value; }
        }

        #endregion

        protected override void Dispose(bool disposing) {
            if (disposing && !IsDisposed) {
                _control = null!;
                _bkgrdControl = null;
                _renderer = null;
            }
            base.Dispose(disposing);
        }

        internal void OnPaintBackground(GDISurface surface, RectangleX client, RectangleX clip) {
            TelsaNex.Drawing.GDIColor color = new TelsaNex.Drawing.GDIColor(_control.BackColor);
            if (color.IsTransparent) {
                Control parent = _control.Parent!;
                // The background control replaces the parent only while it has a handle and its
                // window is visible.
                if (_bkgrdControl != null && _bkgrdControl.IsHandleCreated && NativeMethods.IsWindowVisible(_bkgrdControl.Handle)) {
                    parent = _bkgrdControl;
                }
                DrawParentBackground(surface, parent, client, clip);
            } else {
                // System colors are filled with the renderer's brush for that color index, so they
                // follow the renderer's palette rather than the operating system's.
                if (color.IsSystemColor) {
                    surface.FillRectangle(clip, ((IRendererContext)this._renderer!).GetSystemBrush(color.ColorIndex));
                } else {
                    surface.FillRectangle(clip, color);
                }
            }
            if (_control.BackgroundImage != null) {
                RectangleX display = _control.DisplayRectangle;
                TelsaNex.UI.SystemPaint.DrawBackgroundImage(surface, _control, display, clip, display.Location);
            }
        }

        private void UpdateControlColors() {
            // Only a system back color is remapped. For example, SystemColors.Control becomes the
            // renderer's Control color, while a fixed RGB color stays unchanged.
            if (_backColor.IsSystemColor) {
                _control.BackColor = ((IRendererContext)this._renderer!).GetSystemColor(_backColor.ToKnownColor()).ToColor();
            }
        }

        private void RestoreControlColors() {
            _control.BackColor = _backColor;
        }

        protected override void InitializeControl(IntPtr handle) {
            base.InitializeControl(handle);
            this.UpdateControlColors();
        }

        protected override void RestoreControl(IntPtr handle) {
            base.RestoreControl(handle);
            this.RestoreControlColors();
            // In the designer, property descriptors are refreshed once the handle is gone and the
            // control is not being disposed.
            if (this.DesignMode && !_control.IsHandleCreated && !_control.Disposing) {
                TypeDescriptor.Refresh(_control);
            }
        }
    }
}
