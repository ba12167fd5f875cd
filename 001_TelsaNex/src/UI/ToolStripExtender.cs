/*
 * Skins a ToolStrip (and MenuStrip, StatusStrip, ContextMenuStrip, BindingNavigator) by handing
 * it the skin's ToolStripRenderer instead of painting it: Refresh and InitializeControl give the
 * strip the renderer's current tool strip renderer, and RestoreControl puts back the render mode
 * or custom renderer the strip had when it was extended.
 */
using System;
using System.Windows.Forms;

namespace TelsaNex.UI
{
	internal sealed class ToolStripExtender : WinFormsExtenderControl
	{
		private ToolStrip _control;
		private IToolStripRenderer _renderer;
		private ToolStripRenderMode _renderMode;
		private ToolStripRenderer _customRenderer;

		public ToolStripExtender(ToolStrip control) : base(control)
		{
			_control = control;
			_renderMode = control.RenderMode;
			if (_renderMode == ToolStripRenderMode.Custom)
				_customRenderer = control.Renderer;
		}

		public override object Renderer
		{
			get { return _renderer; }
			set
			{
				_renderer = (IToolStripRenderer)value;
				base.Renderer = value;
			}
		}

		public override bool IsToolStrip
		{
			get { return true; }
		}

		/// <summary>
		/// Picks up the tool strip renderer, which the skin context replaces when the tool strip
		/// style changes.
		/// </summary>
		public override void Refresh()
		{
			if (IsExtended)
				UpdateToolStripRenderer();
			base.Refresh();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && !IsDisposed)
			{
				_control = null;
				_renderer = null;
				_customRenderer = null;
			}
			base.Dispose(disposing);
		}

		protected override void InitializeControl(IntPtr handle)
		{
			base.InitializeControl(handle);
			UpdateToolStripRenderer();
		}

		protected override void RestoreControl(IntPtr handle)
		{
			base.RestoreControl(handle);
			if (_customRenderer != null)
				_control.Renderer = _customRenderer;
			else
				_control.RenderMode = _renderMode;
		}

		private void UpdateToolStripRenderer()
		{
			if (_renderer != null && _renderer.ToolStripRenderer != null && _control.Renderer != _renderer.ToolStripRenderer)
				_control.Renderer = _renderer.ToolStripRenderer;
		}
	}
}
