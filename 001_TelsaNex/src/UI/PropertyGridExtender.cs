/*
 * Lets a WinForms PropertyGrid paint through a renderer. WM_PAINT runs the default procedure with
 * the full system-drawing hook set enabled, and while extended the grid's system colors are
 * replaced by the renderer's. The constructor saves nine color properties. InitializeControl hooks
 * drawing and then applies renderer colors; RestoreControl unhooks and then writes the saved ones
 * back, and both invalidate the grid.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
    internal sealed class PropertyGridExtender : WinFormsExtenderControl, IPaletteControl
    {
        private PropertyGrid _control;
        /// <summary>
        /// Indices 0-8 follow the constructor's order. Index 0, BackColor, is saved but neither
        /// updated nor restored.
        /// </summary>
        private Color[] _palette;
        private IPropertyGridRenderer _renderer;

        public PropertyGridExtender(PropertyGrid control) :
            base(control)
        {
            _control = control;
            _palette = new Color[9];
            _palette[0] = _control.BackColor;
            _palette[1] = _control.CategoryForeColor;
            _palette[2] = _control.CommandsBackColor;
            _palette[3] = _control.CommandsForeColor;
            _palette[4] = _control.HelpBackColor;
            _palette[5] = _control.HelpForeColor;
            _palette[6] = _control.LineColor;
            _palette[7] = _control.ViewBackColor;
            _palette[8] = _control.ViewForeColor;
        }
        
        /// <summary>
        /// Only WM_PAINT gets special handling; every other message goes to DefWndProc.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case NativeMethods.WM_PAINT:
                    WmPaint(ref m);
                    break;
				default:
					DefWndProc(ref m);
					break;
            }
        }

        /// <summary>
        /// Hooks the whole ALLSYSDRAWING set rather than a chosen subset. The finally block
        /// restores exactly the returned flags, even if the paint throws.
        /// </summary>
        private void WmPaint(ref Message m)
        {
            if (!_renderer.EnableVisualStyles)
            {
                DefWndProc(ref m);
                return;
            }
            HookApiFlags hookedApis = HookApiFlags.NONE;
            try
            {
                hookedApis = HookManager.EnableSystemHooks(HookApiFlags.ALLSYSDRAWING, true);
                DefWndProc(ref m);
            }
            finally
            {
                HookManager.RestoreSystemHooks(hookedApis);
            }
        }
        
        /// <summary>
        /// The cast throws for an object that is not an IPropertyGridRenderer, before base.Renderer
        /// is assigned.
        /// </summary>
        public override object Renderer
        {
            get { return _renderer; }
            set 
            {
                _renderer = (IPropertyGridRenderer)value;
                base.Renderer = value;
            }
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

        public override bool IsCompositeControl
        {
            get { return true; }
        }

        public override bool CanSubClass
        {
            get { return false; }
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
        /// Skips BackColor and maps LineColor to ControlLightLight rather than to its saved
        /// KnownColor. Otherwise only properties that held system colors change. An exception
        /// silently stops the remaining assignments.
        /// </summary>
        private void UpdateControlColors()
        {
            if (_renderer.OverrideControlColors)
            {
                try
                {
                    if (_palette[1].IsSystemColor)
                        _control.CategoryForeColor = ((IRendererContext)_renderer).GetSystemColor(_palette[1].ToKnownColor()).ToColor();
                    if (_palette[2].IsSystemColor)
                        _control.CommandsBackColor = ((IRendererContext)_renderer).GetSystemColor(_palette[2].ToKnownColor()).ToColor();
                    if (_palette[3].IsSystemColor)
                        _control.CommandsForeColor = ((IRendererContext)_renderer).GetSystemColor(_palette[3].ToKnownColor()).ToColor();
                    if (_palette[4].IsSystemColor)
                        _control.HelpBackColor = ((IRendererContext)_renderer).GetSystemColor(_palette[4].ToKnownColor()).ToColor();
                    if (_palette[5].IsSystemColor)
                        _control.HelpForeColor = ((IRendererContext)_renderer).GetSystemColor(_palette[5].ToKnownColor()).ToColor();
                    if (_palette[6].IsSystemColor)
                        _control.LineColor = ((IRendererContext)_renderer).GetSystemColor(KnownColor.ControlLightLight).ToColor();
                    if (_palette[7].IsSystemColor)
                        _control.ViewBackColor = ((IRendererContext)_renderer).GetSystemColor(_palette[7].ToKnownColor()).ToColor();
                    if (_palette[8].IsSystemColor)
                        _control.ViewForeColor = ((IRendererContext)_renderer).GetSystemColor(_palette[8].ToKnownColor()).ToColor();
                }
                catch {}
            }
        }

        /// <summary>
        /// Restores indices 1-8 whether or not they were system colors, under the same
        /// OverrideControlColors condition that governs UpdateControlColors.
        /// </summary>
        private void RestoreControlColors()
        {
            if (_renderer.OverrideControlColors)
            {
                try
                {
                    _control.CategoryForeColor = _palette[1];
                    _control.CommandsBackColor = _palette[2];
                    _control.CommandsForeColor = _palette[3];
                    _control.HelpBackColor = _palette[4];
                    _control.HelpForeColor = _palette[5];
                    _control.LineColor = _palette[6];
                    _control.ViewBackColor = _palette[7];
                    _control.ViewForeColor = _palette[8];
                }
                catch { }
            }
        }

        /// <summary>
        /// Hooks are installed before colors change, so the repaint triggered by Invalidate(true),
        /// which includes child windows, runs with both.
        /// </summary>
        protected override void InitializeControl(IntPtr handle)
        {
            base.InitializeControl (handle);
            HookManager.HookSystemDrawing(this);
            UpdateControlColors();
            _control.Invalidate(true);
        }

        /// <summary>
        /// Unhooks before restoring the saved colors, then invalidates the grid and its children so
        /// they repaint with the original look.
        /// </summary>
        protected override void RestoreControl(IntPtr handle)
        {
            base.RestoreControl (handle);
            HookManager.UnHookSystemDrawing(this);
            RestoreControlColors();
            _control.Invalidate(true);
        }
    }
}
