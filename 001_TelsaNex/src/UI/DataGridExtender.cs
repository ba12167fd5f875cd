/*
 * Lets a WinForms DataGrid paint through a renderer. Around the default handling of WM_PAINT and
 * WM_PRINTCLIENT it turns on a set of drawing hooks, and while extended it replaces the grid's
 * system colors with the renderer's. The constructor snapshots fourteen color properties.
 * InitializeControl applies renderer colors and RestoreControl writes the snapshot back, each
 * followed by a full invalidate. Renderer must be set before messages or color updates arrive,
 * since every handler dereferences _renderer.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
    internal sealed class DataGridExtender : WinFormsExtenderControl, IPaletteControl
    {
        private DataGrid _control;
        private IDataGridRenderer _renderer;
        /// <summary>
        /// Indices 0-13 hold the grid's colors as they were at construction, in the constructor's
        /// order. UpdateControlColors and RestoreControlColors both depend on that order.
        /// </summary>
        private Color[] _palette;

        public DataGridExtender(DataGrid control) :
            base(control)
        {
            _control = control;
            _palette = new Color[14];
            _palette[0] = _control.AlternatingBackColor;
            _palette[1] = _control.BackColor;
            _palette[2] = _control.BackgroundColor;
            _palette[3] = _control.CaptionBackColor;
            _palette[4] = _control.CaptionForeColor;
            _palette[5] = _control.ForeColor;
            _palette[6] = _control.GridLineColor;
            _palette[7] = _control.HeaderBackColor;
            _palette[8] = _control.HeaderForeColor;
            _palette[9] = _control.LinkColor;
            _palette[10] = _control.ParentRowsBackColor;
            _palette[11] = _control.ParentRowsForeColor;
            _palette[12] = _control.SelectionBackColor;
            _palette[13] = _control.SelectionForeColor;
        }
        
        /// <summary>
        /// Only the two paint messages get special handling. Every other message goes straight to
        /// DefWndProc rather than to base.WndProc.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case NativeMethods.WM_PAINT:
                    WmPaint(ref m);
                    break;
                case NativeMethods.WM_PRINTCLIENT:
                    WmPrintClient(ref m);
                    break;
                default:
                    DefWndProc(ref m);
                    break;
            }
        }

        /// <summary>
        /// With visual styles off, the message passes through untouched. Otherwise the five listed
        /// drawing APIs are hooked only while the default paint runs. The finally block restores
        /// exactly the flags EnableSystemHooks returned, so hooks are undone even if painting
        /// throws.
        /// </summary>
        private void WmPaint(ref Message m)
        {
            if (!_renderer.EnableVisualStyles)
            {
                DefWndProc(ref m);
                return;
            }

            // Starts as NONE so that if EnableSystemHooks itself throws, the finally block
            // restores nothing.
            HookApiFlags hookedApis = HookApiFlags.NONE;
            try
            {
                hookedApis = HookManager.EnableSystemHooks(HookApiFlags.DRAWEDGE | HookApiFlags.DRAWFRAMECONTROL | HookApiFlags.DRAWTHEMEBACKGROUND | HookApiFlags.GETTHEMESYSCOLORBRUSH | HookApiFlags.GETTHEMESYSCOLOR, true);
                DefWndProc(ref m);
            }
            finally
            {
                HookManager.RestoreSystemHooks(hookedApis);
            }
        }

        /// <summary>
        /// Same hook bracket as WmPaint, applied when the grid is asked to draw its client area
        /// into a supplied device context.
        /// </summary>
        private void WmPrintClient(ref Message m)
        {
            if (!_renderer.EnableVisualStyles)
            {
                DefWndProc(ref m);
                return;
            }

            HookApiFlags hookedApis = HookApiFlags.NONE;
            try
            {
                hookedApis = HookManager.EnableSystemHooks(HookApiFlags.DRAWEDGE | HookApiFlags.DRAWFRAMECONTROL | HookApiFlags.DRAWTHEMEBACKGROUND | HookApiFlags.GETTHEMESYSCOLORBRUSH | HookApiFlags.GETTHEMESYSCOLOR, true);
                DefWndProc(ref m);
            }
            finally
            {
                HookManager.RestoreSystemHooks(hookedApis);
            }
        }
        
        /// <summary>
        /// The cast throws InvalidCastException for an object that is not an IDataGridRenderer,
        /// before base.Renderer is assigned.
        /// </summary>
        public override object Renderer
        {
            get { return _renderer; }
            set 
            {
                _renderer = (IDataGridRenderer)value;
                base.Renderer = value;
            }
        }

        public override bool IsCompositeControl
        {
            get { return true; }
        }

        /// <summary>
        /// Reapplies the renderer colors after the base refresh, but only while the control is
        /// extended.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            if (IsExtended)
            {
                UpdateControlColors();
            }
        }

        void IPaletteControl.UpdateControlColors()
        {
            UpdateControlColors();
        }

        void IPaletteControl.RestoreControlColors()
        {
            RestoreControlColors();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !IsDisposed)
            {
                _control = null;
                _renderer = null;
                _palette = null;
            }
            base.Dispose (disposing);
        }

        /// <summary>
        /// Colors are changed after hooking, then the grid and its children are invalidated so the
        /// next paint uses both.
        /// </summary>
        protected override void InitializeControl(IntPtr handle)
        {
            base.InitializeControl (handle);
            HookManager.HookSystemDrawing(this);
            UpdateControlColors();
            _control.Invalidate(true);
        }

        protected override void RestoreControl(IntPtr handle)
        {
            base.RestoreControl (handle);
            HookManager.UnHookSystemDrawing(this);
            RestoreControlColors();
            _control.Invalidate(true);
        }

        /// <summary>
        /// Replaces only properties whose saved color was a system color, using the renderer's
        /// color for the same KnownColor; explicitly set colors stay as they are. For example, if
        /// BackColor was SystemColors.Window, _palette[1].ToKnownColor() gives KnownColor.Window
        /// and the grid gets the renderer's Window color. An exception is swallowed, and any
        /// assignments after it are skipped.
        /// </summary>
        private void UpdateControlColors()
        {
            if (_renderer.OverrideControlColors)
            {
                try
                {
                    if (_palette[0].IsSystemColor)
                        _control.AlternatingBackColor = ((IRendererContext)_renderer).GetSystemColor(_palette[0].ToKnownColor()).ToColor();
                    if (_palette[1].IsSystemColor)
                        _control.BackColor = ((IRendererContext)_renderer).GetSystemColor(_palette[1].ToKnownColor()).ToColor();
                    if (_palette[2].IsSystemColor)
                        _control.BackgroundColor = ((IRendererContext)_renderer).GetSystemColor(_palette[2].ToKnownColor()).ToColor();
                    if (_palette[3].IsSystemColor)
                        _control.CaptionBackColor = ((IRendererContext)_renderer).GetSystemColor(_palette[3].ToKnownColor()).ToColor();
                    if (_palette[4].IsSystemColor)
                        _control.CaptionForeColor = ((IRendererContext)_renderer).GetSystemColor(_palette[4].ToKnownColor()).ToColor();
                    if (_palette[5].IsSystemColor)
                        _control.ForeColor = ((IRendererContext)_renderer).GetSystemColor(_palette[5].ToKnownColor()).ToColor();
                    if (_palette[6].IsSystemColor)
                        _control.GridLineColor = ((IRendererContext)_renderer).GetSystemColor(_palette[6].ToKnownColor()).ToColor();
                    if (_palette[7].IsSystemColor)
                        _control.HeaderBackColor = ((IRendererContext)_renderer).GetSystemColor(_palette[7].ToKnownColor()).ToColor();
                    if (_palette[8].IsSystemColor)
                        _control.HeaderForeColor = ((IRendererContext)_renderer).GetSystemColor(_palette[8].ToKnownColor()).ToColor();
                    if (_palette[9].IsSystemColor)
                        _control.LinkColor = ((IRendererContext)_renderer).GetSystemColor(_palette[9].ToKnownColor()).ToColor();
                    if (_palette[10].IsSystemColor)
                        _control.ParentRowsBackColor = ((IRendererContext)_renderer).GetSystemColor(_palette[10].ToKnownColor()).ToColor();
                    if (_palette[11].IsSystemColor)
                        _control.ParentRowsForeColor = ((IRendererContext)_renderer).GetSystemColor(_palette[11].ToKnownColor()).ToColor();
                    // Both selection colors map to Highlight and HighlightText instead of to the
                    // saved color's own KnownColor.
                    if (_palette[12].IsSystemColor)
                        _control.SelectionBackColor = ((IRendererContext)_renderer).GetSystemColor(KnownColor.Highlight).ToColor();
                    if (_palette[13].IsSystemColor)
                        _control.SelectionForeColor = ((IRendererContext)_renderer).GetSystemColor(KnownColor.HighlightText).ToColor();
                }
                catch {}
            }
        }

        /// <summary>
        /// Writes back all fourteen saved colors, system or not. It does so only under the same
        /// OverrideControlColors condition that let UpdateControlColors change them.
        /// </summary>
        private void RestoreControlColors()
        {
            if (_renderer.OverrideControlColors)
            {
                try
                {
                    _control.AlternatingBackColor = _palette[0];
                    _control.BackColor = _palette[1];
                    _control.BackgroundColor = _palette[2];
                    _control.CaptionBackColor = _palette[3];
                    _control.CaptionForeColor = _palette[4];
                    _control.ForeColor = _palette[5];
                    _control.GridLineColor = _palette[6];
                    _control.HeaderBackColor = _palette[7];
                    _control.HeaderForeColor = _palette[8];
                    _control.LinkColor = _palette[9];
                    _control.ParentRowsBackColor = _palette[10];
                    _control.ParentRowsForeColor = _palette[11];
                    _control.SelectionBackColor = _palette[12];
                    _control.SelectionForeColor = _palette[13];
                }
                catch { }
            }
        }
    }
}
