/*
 * Themes a DataGridView by intercepting its window messages and, when the application is not
 * themed, its cell events. For WM_PAINT and WM_PRINTCLIENT it turns on system drawing hooks only
 * while default painting runs, and it restores them in a finally block. When InitializeControl
 * finds no app theming, it subscribes cell handlers. The mouse handlers track the hovered header
 * in _hotCell and invalidate it, and CellPainting then draws header backgrounds through the
 * renderer in a normal, hot or pressed state. A palette snapshot taken in the constructor lets the
 * grid's colors be swapped for themed ones and written back later.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using TelsaNex.Drawing;
using TelsaNex.VisualStyles;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
    /// <summary>
    /// Wraps a single grid. A renderer must be assigned through Renderer before painting, because
    /// WmPaint, WmPrintClient and both color methods dereference _renderer without a null check.
    /// </summary>
    internal sealed class DataGridViewExtender : WinFormsExtenderControl
    {
        #region Fields
        private DataGridView _control;
        private IDataGridRenderer _renderer;
        /// <summary>
        /// Column and row index of the header cell under the mouse, kept as X and Y. Painting
        /// compares it only against header cells, which always have a negative row or column index.
        /// </summary>
        private Drawing.PointX _hotCell;
        /// <summary>
        /// Colors captured once in the constructor in a fixed order: grid background (0), grid
        /// lines (1), then back, fore, selection back and selection fore for default cells (2–5),
        /// row headers (6–9) and column headers (10–13). Both color methods depend on this
        /// indexing.
        /// </summary>
        private Color[] _palette;
        /// <summary>
        /// True while the five cell handlers are subscribed. Dispose and RestoreControl unsubscribe
        /// only when it is set, which keeps every add paired with one remove.
        /// </summary>
        private bool _customPaint;
        /// <summary>
        /// Each handler is built once in the constructor and kept, so the same delegate instance is
        /// added in InitializeControl and removed in RestoreControl or Dispose.
        /// </summary>
        private DataGridViewCellPaintingEventHandler _cellPaintingHandler;
        private DataGridViewCellEventHandler _cellMouseEnterHandler;
        private DataGridViewCellEventHandler _cellMouseLeaveHandler;
        private DataGridViewCellMouseEventHandler _cellMouseDownHandler;
        private DataGridViewCellMouseEventHandler _cellMouseUpHandler;
        #endregion
        #region Constructors and Destructors
        /// <summary>
        /// The snapshot must be taken here, before UpdateControlColors can overwrite the grid's
        /// colors. Otherwise RestoreControlColors would write back themed values instead of the
        /// originals.
        /// </summary>
        public DataGridViewExtender(DataGridView control)
            : base(control)
        {
            _control = control;
            _palette = new Color[14];
            _palette[0] = _control.BackgroundColor;
            _palette[1] = _control.GridColor;
            _palette[2] = _control.DefaultCellStyle.BackColor;
            _palette[3] = _control.DefaultCellStyle.ForeColor;
            _palette[4] = _control.DefaultCellStyle.SelectionBackColor;
            _palette[5] = _control.DefaultCellStyle.SelectionForeColor;
            _palette[6] = _control.RowHeadersDefaultCellStyle.BackColor;
            _palette[7] = _control.RowHeadersDefaultCellStyle.ForeColor;
            _palette[8] = _control.RowHeadersDefaultCellStyle.SelectionBackColor;
            _palette[9] = _control.RowHeadersDefaultCellStyle.SelectionForeColor;
            _palette[10] = _control.ColumnHeadersDefaultCellStyle.BackColor;
            _palette[11] = _control.ColumnHeadersDefaultCellStyle.ForeColor;
            _palette[12] = _control.ColumnHeadersDefaultCellStyle.SelectionBackColor;
            _palette[13] = _control.ColumnHeadersDefaultCellStyle.SelectionForeColor;
            _cellPaintingHandler = new DataGridViewCellPaintingEventHandler(Control_CellPainting);
            _cellMouseEnterHandler = new DataGridViewCellEventHandler(Control_CellMouseEnter);
            _cellMouseLeaveHandler = new DataGridViewCellEventHandler(Control_CellMouseLeave);
            _cellMouseDownHandler = new DataGridViewCellMouseEventHandler(Control_CellMouseDown);
            _cellMouseUpHandler = new DataGridViewCellMouseEventHandler(Control_CellMouseUp);
        }
        #endregion

        #region Control

        /// <summary>
        /// Only paint and print-client messages get special handling. Every other message goes
        /// straight to DefWndProc and returns.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case NativeConstants.WM_PAINT:
                    WmPaint(ref m);
                    return;
                case NativeConstants.WM_PRINTCLIENT:
                    WmPrintClient(ref m);
                    return;
                default:
                    DefWndProc(ref m);
                    return;
            }
        }

        /// <summary>
        /// With visual styles off, the grid paints as usual. Otherwise, hooks for edges, frame
        /// controls, theme backgrounds and theme system colors and brushes are enabled only for the
        /// duration of default painting. The flags returned by EnableSystemHooks are what
        /// RestoreSystemHooks receives. Because flags starts as NONE, a throwing EnableSystemHooks
        /// leads to a restore of nothing.
        /// </summary>
        private void WmPaint(ref Message m)
        {
            if (_renderer.EnableVisualStyles == false)
            {
                DefWndProc(ref m);
                return;
            }
            HookApiFlags flags = HookApiFlags.NONE;
            try
            {
                flags = HookManager.EnableSystemHooks(
                    HookApiFlags.DRAWEDGE |
                    HookApiFlags.DRAWFRAMECONTROL |
                    HookApiFlags.DRAWTHEMEBACKGROUND |
                    HookApiFlags.GETTHEMESYSCOLORBRUSH |
                    HookApiFlags.GETTHEMESYSCOLOR, true
                );
                DefWndProc(ref m);
            }//try
            finally
            {
                // Runs even if default painting throws, so hooks enabled for this message are put
                // back before it returns.
                HookManager.RestoreSystemHooks(flags);
            }//finally
        }

        /// <summary>
        /// Uses the same hook scope as WmPaint, applied when the grid draws its client area into a
        /// supplied device context, so those images get the same themed drawing as the screen.
        /// </summary>
        private void WmPrintClient(ref Message m)
        {
            if (_renderer.EnableVisualStyles == false)
            {
                DefWndProc(ref m);
                return;
            }
            HookApiFlags flags = HookApiFlags.NONE;
            try
            {
                flags = HookManager.EnableSystemHooks(
                    HookApiFlags.DRAWEDGE |
                    HookApiFlags.DRAWFRAMECONTROL |
                    HookApiFlags.DRAWTHEMEBACKGROUND |
                    HookApiFlags.GETTHEMESYSCOLORBRUSH |
                    HookApiFlags.GETTHEMESYSCOLOR, true
                );
                DefWndProc(ref m);
            }//try
            finally
            {
                HookManager.RestoreSystemHooks(flags);
            }//finally
        }

        #endregion
        #region Extender Overrides

        /// <summary>
        /// After the base refresh, forces a fresh layout pass. The pass is skipped when the
        /// extender is not active or the grid has no window handle yet.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            if (IsExtended && _control.IsHandleCreated)
            {
                _control.PerformLayout();
            }
        }

        public override bool IsCompositeControl
        {
            get { return true; }
        }

        public override object Renderer
        {
            get
            {
                return _renderer;
            }
            set
            {
                // The cast runs first, so a value that is not an IDataGridRenderer throws
                // InvalidCastException and leaves both _renderer and the base renderer unchanged.
                _renderer = (IDataGridRenderer)value;
                base.Renderer = value;
            }
        }

        /// <summary>
        /// Unsubscribes the cell handlers only while they are attached and the grid still exists,
        /// then drops all references. The IsDisposed check makes a repeated Dispose(true) skip this
        /// block and go straight to the base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && IsDisposed == false)
            {
                if (_customPaint && _control != null && !_control.IsDisposed)
                {
                    _control.CellPainting -= _cellPaintingHandler;
                    _control.CellMouseEnter -= _cellMouseEnterHandler;
                    _control.CellMouseLeave -= _cellMouseLeaveHandler;
                    _control.CellMouseDown -= _cellMouseDownHandler;
                    _control.CellMouseUp -= _cellMouseUpHandler;
                    _customPaint = false;
                    _cellPaintingHandler = null;
                    _cellMouseEnterHandler = null;
                    _cellMouseLeaveHandler = null;
                    _cellMouseDownHandler = null;
                    _cellMouseUpHandler = null;
                }
                _control = null;
                _renderer = null;
                _palette = null;
            }
            base.Dispose(disposing);
        }

        protected override void InitializeControl(IntPtr handle)
        {
            base.InitializeControl(handle);

            // Themed applications rely on the hooks in WmPaint alone. Only unthemed ones get
            // per-cell header painting through these event handlers.
            if (!Platform.IsAppThemed)
            {
                _customPaint = true;
                _control.CellPainting += _cellPaintingHandler;
                _control.CellMouseEnter += _cellMouseEnterHandler;
                _control.CellMouseLeave += _cellMouseLeaveHandler;
                _control.CellMouseDown += _cellMouseDownHandler;
                _control.CellMouseUp += _cellMouseUpHandler;
            }
        }

        protected override void RestoreControl(IntPtr handle)
        {
            base.RestoreControl(handle);
            // Clearing _customPaint afterwards makes a later Dispose skip unsubscribing a second
            // time.
            if (_customPaint)
            {
                _control.CellPainting -= _cellPaintingHandler;
                _control.CellMouseEnter -= _cellMouseEnterHandler;
                _control.CellMouseLeave -= _cellMouseLeaveHandler;
                _control.CellMouseDown -= _cellMouseDownHandler;
                _control.CellMouseUp -= _cellMouseUpHandler;
                _customPaint = false;
            }
        }
        #endregion
        #region Drawing Helpers
        /// <summary>
        /// Draws every header cell with the column header look: row headers, column headers and the
        /// top-left corner, since any negative index qualifies. Data cells are left to the grid.
        /// </summary>
        private void Control_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (IsDisposed || sender == null || e == null || e.Graphics == null)
            {
                return;
            }
            GDISurface surface = null;
            IntPtr hdc = IntPtr.Zero;
            // Handled starts false, so the grid paints the cell itself unless themed drawing
            // finishes.
            e.Handled = false;
            try
            {
                if (e.RowIndex < 0 || e.ColumnIndex < 0)
                {
                    hdc = e.Graphics.GetHdc();
                    surface = _renderer.GetSurface(new Size(32, 32));
                    if (surface != null)
                    {
                        surface.Attach(hdc);
                        // Hot applies when this header is the one last entered, and holding the
                        // left button makes it Pressed. Example: over column 2's header _hotCell
                        // is (2,-1), which matches cell (2,-1). With the left button down, that
                        // header is drawn Pressed.
                        if (_hotCell.X == e.ColumnIndex && _hotCell.Y == e.RowIndex)
                        {
                            if ((Control.MouseButtons & MouseButtons.Left) != 0)
                            {
                                _renderer.DrawColumnHeader(surface, e.CellBounds, HeaderItemStates.Pressed);
                            }
                            else
                            {
                                _renderer.DrawColumnHeader(surface, e.CellBounds, HeaderItemStates.Hot);
                            }
                        }
                        else if ((e.State & DataGridViewElementStates.Selected) != 0)
                        {
                            // A selected header that is not hovered is also drawn Pressed.
                            _renderer.DrawColumnHeader(surface, e.CellBounds, HeaderItemStates.Pressed);
                        }
                        else
                        {
                            _renderer.DrawColumnHeader(surface, e.CellBounds, HeaderItemStates.Normal);
                        }
                        // Order matters: the surface lets go of the HDC, then the HDC goes back to
                        // Graphics, because Graphics cannot draw while its HDC is held. Only after
                        // that can PaintContent draw text and glyphs over the themed background.
                        surface.Detach(hdc);
                        e.Graphics.ReleaseHdc(hdc);
                        // Clearing hdc marks it released, so the catch block won't release it again.
                        hdc = IntPtr.Zero;
                        e.PaintContent(e.CellBounds);
                        // Handled makes the grid skip its own painting of this cell.
                        e.Handled = true;
                    }//surface
                    else
                    {
                        e.Graphics.ReleaseHdc(hdc);
                        hdc = IntPtr.Zero;
                    }
                }
            }//try
            catch
            {
                // Any failure is swallowed. The HDC is detached and released if still held, and
                // Handled is reset so the grid falls back to default painting.
                if (surface != null && hdc != IntPtr.Zero)
                {
                    surface.Detach(hdc);
                }
                if (hdc != IntPtr.Zero)
                {
                    e.Graphics.ReleaseHdc(hdc);
                }
                e.Handled = false;
            }//catch
        }

        private void Control_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            // Entering a header records it as hot and queues a repaint in the hot state. Entering
            // a data cell only clears the hot header.
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
            {
                _hotCell = new Drawing.PointX(e.ColumnIndex, e.RowIndex);
                _control.InvalidateCell(e.ColumnIndex, e.RowIndex);
            }
            else
            {
                _hotCell = Drawing.PointX.Empty;
            }
        }

        private void Control_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
            {
                // InvalidateCell only queues a repaint, so the _hotCell reset just below still
                // takes effect before the header is redrawn without its hot look.
                _control.InvalidateCell(e.ColumnIndex, e.RowIndex);
            }
            _hotCell = Drawing.PointX.Empty;
        }

        private void Control_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            // Only cells in the header row (row index -1) are repainted on press. This lets a hot
            // header switch to Pressed while Control.MouseButtons reports the left button.
            if (e.RowIndex < 0)
            {
                _control.InvalidateCell(e.ColumnIndex, e.RowIndex);
            }
        }

        private void Control_CellMouseUp(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            // Repainting on release lets the header drop back from Pressed to Hot once the left
            // button is up.
            if (e.RowIndex < 0)
            {
                _control.InvalidateCell(e.ColumnIndex, e.RowIndex);
            }
        }
        #endregion
        #region UpdateControlColors()
        private void UpdateControlColors()
        {
            // Only entries that were system colors at construction are replaced, looked up by
            // their KnownColor. Example: a BackgroundColor of SystemColors.AppWorkspace gives
            // KnownColor.AppWorkspace, and the renderer's color for it becomes the background. A
            // user-set Color.White is not a system color and is kept.
            if (_renderer.OverrideControlColors)
            {
                try
                {
                    // If any lookup throws, the empty catch ends the pass. Entries already set
                    // keep their themed color, and later ones keep their current color.
                    if (_palette[0].IsSystemColor)
                    {
                        _control.BackgroundColor = _renderer.GetSystemColor(_palette[0].ToKnownColor()).ToColor();
                    }
                    if (_palette[1].IsSystemColor)
                    {
                        _control.GridColor = _renderer.GetSystemColor(_palette[1].ToKnownColor()).ToColor();
                    }
                    if (_palette[2].IsSystemColor)
                    {
                        _control.DefaultCellStyle.BackColor = _renderer.GetSystemColor(_palette[2].ToKnownColor()).ToColor();
                    }
                    if (_palette[3].IsSystemColor)
                    {
                        _control.DefaultCellStyle.ForeColor = _renderer.GetSystemColor(_palette[3].ToKnownColor()).ToColor();
                    }
                    if (_palette[4].IsSystemColor)
                    {
                        _control.DefaultCellStyle.SelectionBackColor = _renderer.GetSystemColor(_palette[4].ToKnownColor()).ToColor();
                    }
                    if (_palette[5].IsSystemColor)
                    {
                        _control.DefaultCellStyle.SelectionForeColor = _renderer.GetSystemColor(_palette[5].ToKnownColor()).ToColor();
                    }
                    if (_palette[6].IsSystemColor)
                    {
                        _control.RowHeadersDefaultCellStyle.BackColor = _renderer.GetSystemColor(_palette[6].ToKnownColor()).ToColor();
                    }
                    if (_palette[7].IsSystemColor)
                    {
                        _control.RowHeadersDefaultCellStyle.ForeColor = _renderer.GetSystemColor(_palette[7].ToKnownColor()).ToColor();
                    }
                    if (_palette[8].IsSystemColor)
                    {
                        _control.RowHeadersDefaultCellStyle.SelectionBackColor = _renderer.GetSystemColor(_palette[8].ToKnownColor()).ToColor();
                    }
                    if (_palette[9].IsSystemColor)
                    {
                        _control.RowHeadersDefaultCellStyle.SelectionForeColor = _renderer.GetSystemColor(_palette[9].ToKnownColor()).ToColor();
                    }
                    if (_palette[10].IsSystemColor)
                    {
                        _control.ColumnHeadersDefaultCellStyle.BackColor = _renderer.GetSystemColor(_palette[10].ToKnownColor()).ToColor();
                    }
                    if (_palette[11].IsSystemColor)
                    {
                        _control.ColumnHeadersDefaultCellStyle.ForeColor = _renderer.GetSystemColor(_palette[11].ToKnownColor()).ToColor();
                    }
                    if (_palette[12].IsSystemColor)
                    {
                        _control.ColumnHeadersDefaultCellStyle.SelectionBackColor = _renderer.GetSystemColor(_palette[12].ToKnownColor()).ToColor();
                    }
                    if (_palette[13].IsSystemColor)
                    {
                        _control.ColumnHeadersDefaultCellStyle.SelectionForeColor = _renderer.GetSystemColor(_palette[13].ToKnownColor()).ToColor();
                    }
                }
                catch
                {
                }
            }
            else
            {
                // Without color override, only the ControlText/WindowText pairing changes. Cell
                // text in ControlText becomes WindowText, and header text in WindowText becomes
                // ControlText. Any other color is untouched.
                Color cDefaultForeColor = _control.DefaultCellStyle.ForeColor;
                if (cDefaultForeColor.ToKnownColor() == KnownColor.ControlText)
                {
                    _control.DefaultCellStyle.ForeColor = SystemColors.WindowText;
                }
                Color cColumnForeColor = _control.ColumnHeadersDefaultCellStyle.ForeColor;
                if (cColumnForeColor.ToKnownColor() == KnownColor.WindowText)
                {
                    _control.ColumnHeadersDefaultCellStyle.ForeColor = SystemColors.ControlText;
                }
                if (_control.RowHeadersDefaultCellStyle.ForeColor.ToKnownColor() == KnownColor.WindowText)
                {
                    _control.RowHeadersDefaultCellStyle.ForeColor = SystemColors.ControlText;
                }
            }
        }
        #endregion
        #region RestoreControlColors()
        private void RestoreControlColors()
        {
            // Writes the whole snapshot back, including entries that were not system colors, so
            // every value returns to what it was at construction.
            if (_renderer.OverrideControlColors)
            {
                try
                {
                    _control.BackgroundColor = _palette[0];
                    _control.GridColor = _palette[1];
                    _control.DefaultCellStyle.BackColor = _palette[2];
                    _control.DefaultCellStyle.ForeColor = _palette[3];
                    _control.DefaultCellStyle.SelectionBackColor = _palette[4];
                    _control.DefaultCellStyle.SelectionForeColor = _palette[5];
                    _control.RowHeadersDefaultCellStyle.BackColor = _palette[6];
                    _control.RowHeadersDefaultCellStyle.ForeColor = _palette[7];
                    _control.RowHeadersDefaultCellStyle.SelectionBackColor = _palette[8];
                    _control.RowHeadersDefaultCellStyle.SelectionForeColor = _palette[9];
                    _control.ColumnHeadersDefaultCellStyle.BackColor = _palette[10];
                    _control.ColumnHeadersDefaultCellStyle.ForeColor = _palette[11];
                    _control.ColumnHeadersDefaultCellStyle.SelectionBackColor = _palette[12];
                    _control.ColumnHeadersDefaultCellStyle.SelectionForeColor = _palette[13];
                }
                catch
                {
                }
            }
            else
            {
                // Reverses the swap made by UpdateControlColors. Cell text in WindowText goes back
                // to ControlText, and header text in ControlText goes back to WindowText.
                Color cDefaultForeColor = _control.DefaultCellStyle.ForeColor;
                if (cDefaultForeColor.ToKnownColor() == KnownColor.WindowText)
                {
                    _control.DefaultCellStyle.ForeColor = SystemColors.ControlText;
                }
                Color cColumnForeColor = _control.ColumnHeadersDefaultCellStyle.ForeColor;
                if (cColumnForeColor.ToKnownColor() == KnownColor.ControlText)
                {
                    _control.ColumnHeadersDefaultCellStyle.ForeColor = SystemColors.WindowText;
                }
                if (_control.RowHeadersDefaultCellStyle.ForeColor.ToKnownColor() == KnownColor.ControlText)
                {
                    _control.RowHeadersDefaultCellStyle.ForeColor = SystemColors.WindowText;
                }
            }
        }
        #endregion
    }//DataGridViewExtender
}
