/*
 * Skins a TreeView like the ListViewExtender skins a ListView: its BackColor, ForeColor and
 * LineColor are set to palette colours rather than its client being painted, and its frame and
 * scroll bars are drawn with the renderer. The original colours are kept from construction, so
 * repeated updates do not compound and restoring puts them back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TelsaNex.Drawing;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;

namespace TelsaNex.UI
{
	internal sealed class TreeViewExtender : ScrollableControlExtender, IPaletteControl
	{
		private ITreeViewRenderer _renderer;
		private TreeView _control;
		private Color _backColor;
		private Color _foreColor;
		private Color _lineColor;

		public TreeViewExtender(TreeView control) : base(control, new ScrollableControlLayout())
		{
			_control = control;
			_backColor = control.BackColor;
			_foreColor = control.ForeColor;
			_lineColor = control.LineColor;
		}

		protected override void WndProc(ref Message m)
		{
			// The reflected custom-draw notification gets the same fixed result as in the other
			// list extenders, so the parent goes on with default processing.
			if (m.Msg == (int)UserMessages.SM_REFLECTNMCUSTOMDRAW)
				m.Result = (IntPtr)0x1000000;
			else
				base.WndProc(ref m);
		}

		public override object Renderer
		{
			get { return _renderer; }
			set
			{
				_renderer = (ITreeViewRenderer)value;
				base.Renderer = value;
			}
		}

		public override void Refresh()
		{
			base.Refresh();
			if (IsExtended)
				UpdateControlColors();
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
			}
			base.Dispose(disposing);
		}

		protected override void InitializeControl(IntPtr handle)
		{
			base.InitializeControl(handle);
			UpdateNCMetrics();
			UpdateControlColors();
			Invalidate();
		}

		protected override void RestoreControl(IntPtr handle)
		{
			base.RestoreControl(handle);
			UpdateNCMetrics();
			RestoreControlColors();
			Invalidate();
		}

		/// <summary>
		/// Window and WindowText map to the renderer's own colours, other system colours through
		/// the palette, and custom colours are left as set; the lines take DkShadow3D as in the
		/// native tree view extender.
		/// </summary>
		private void UpdateControlColors()
		{
			if (IsHandleCreated)
			{
				IRendererContext context = (IRendererContext)_renderer;

				GDIColor backColor = new GDIColor(_backColor);
				if (backColor.ColorIndex == KnownColor.Window)
					_control.BackColor = _renderer.BackColor.ToColor();
				else if (backColor.IsSystemColor)
					_control.BackColor = context.GetSystemColor(backColor.ColorIndex).ToColor();

				GDIColor foreColor = new GDIColor(_foreColor);
				if (foreColor.ColorIndex == KnownColor.WindowText)
					_control.ForeColor = _renderer.TextColor.ToColor();
				else if (foreColor.IsSystemColor)
					_control.ForeColor = context.GetSystemColor(foreColor.ColorIndex).ToColor();

				_control.LineColor = context.GetSystemColor(SystemColorIndex.DkShadow3D).ToColor();
			}
		}

		private void RestoreControlColors()
		{
			if (IsHandleCreated)
			{
				_control.BackColor = _backColor;
				_control.ForeColor = _foreColor;
				_control.LineColor = _lineColor;
			}
		}

		protected override void OnNcCalcLayout(IScrollableControlLayout layout)
		{
			base.OnNcCalcLayout(layout);

			if (_control.BorderStyle == BorderStyle.Fixed3D)
				layout.BorderWidth = _renderer.BorderSize;
			else if (_control.BorderStyle == BorderStyle.FixedSingle)
				layout.BorderWidth = 1;
			else
				layout.BorderWidth = 0;
		}

		protected override void OnNcPaint(GDISurface surface, RectangleX bounds, IntPtr region)
		{
			if (_control.BorderStyle == BorderStyle.Fixed3D)
				_renderer.DrawBorder(surface, bounds, TreeViewStates.Normal);
			else if (_control.BorderStyle == BorderStyle.FixedSingle)
				surface.DrawRectangle(bounds, GDIColor.Black);

			base.OnNcPaint(surface, bounds, region);
		}
	}
}
