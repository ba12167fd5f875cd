/*
 * Wraps a Windows Forms control for the extender base, keeping the control and a renderer typed as
 * IRendererContext. Renderer assignment, disposal and window messages pass through to the base
 * class, and design-mode messages go straight to default window handling.
 */
namespace TelsaNex.UI {
	using System;
	using System.Windows.Forms;
	using TelsaNex.Drawing;
	using TelsaNex.UI.Interop;

	internal sealed class GenericControlExtender : WinFormsExtenderControl {

		private Control _control;
		private IRendererContext _renderer;

		public GenericControlExtender(Control control) : base(control) {
			_control = control;
		}

		public override object Renderer {
			get { return _renderer; }
			set {
				_renderer = (IRendererContext)value;
				base.Renderer = value;
			}
		}

		public override void Refresh() {
			base.Refresh ();
		}

		/// <summary>
		/// In design mode the base class's message processing is skipped and DefWndProc handles the
		/// message instead.
		/// </summary>
		protected override void WndProc(ref Message m) {
			if(!DesignMode) {
				base.WndProc (ref m);
			}
			else {
				DefWndProc(ref m);
			}
		}

		protected override void Dispose(bool disposing) {
			if(disposing) {
				if(!base.IsDisposed) {					
					_control = null;
					_renderer = null;
				}
			}
			base.Dispose(disposing);
		}
		
		protected override void InitializeControl(IntPtr handle) {
			base.InitializeControl (handle);
		}

		protected override void RestoreControl(IntPtr handle) {
			base.RestoreControl (handle);
		}
	}
}
