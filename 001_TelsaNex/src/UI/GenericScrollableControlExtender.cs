/*
 * Subclasses a Windows Forms control's window procedure so that its non-client frame (border and
 * scroll bars) is laid out and painted by this extender and a renderer. Outside design mode,
 * WndProc sends WM_NCCALCSIZE, WM_PAINT and a private metrics message to handlers, and every other
 * message goes to the base extender. OnNcCalcLayout reads the window style bits into the layout
 * and into _borderStyle, which OnNcPaint later uses to choose the border to draw. OnScroll keeps
 * the WS_VSCROLL and WS_HSCROLL style bits in step with scroll bar visibility, then recalculates
 * the non-client metrics.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TelsaNex.Drawing;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI {
	/// <summary>
	/// Generic Scrollable Control Extender Class
	/// </summary>
	internal sealed class GenericScrollableControlExtender : ScrollableControlExtender {
		private const int				SM_UPDATENCMETRICS = 14603;
		private const int				NCCALCSIZE_RESULT = 1536;

		private Control					_control;
		private IScrollableControlRenderer	_renderer;
		private	SystemBorderStyle		_borderStyle;

		/// <summary>
		/// Generic Scrollable Control Extender Class Constructor
		/// </summary>
		public GenericScrollableControlExtender ( Control control ) : base(control, new ScrollableControlLayout() ) {
            _control = control;
		}

		/// <summary>
		/// WndProc
		/// </summary>
		protected override void WndProc(ref Message m) {
			// In design mode every message goes straight to the default procedure and bypasses the
			// base extender entirely.
			if ( !base.DesignMode ) {
				switch ( m.Msg ) { 
					case NativeMethods.WM_PAINT			: WmPaint(ref m); break;
					case NativeMethods.WM_NCCALCSIZE	: WmNcCalcSize(ref m); break;
					case SM_UPDATENCMETRICS				: SmUpdateNCMetrics(ref m); break;
					default								: base.WndProc(ref m); break;
				}
			}
			else {
				base.DefWndProc(ref m);
			}
		}

		/// <summary>
		/// Handles WM_NCCALCSIZE message
		/// </summary>
		private void WmNcCalcSize(ref Message m) {
			NativeMethods.NCCALCSIZE_PARAMS		ncsize_param = new NativeMethods.NCCALCSIZE_PARAMS();

			// The parameters are copied before DefWndProc runs, because default processing
			// overwrites rgrc1 in place with the default client area; the copy keeps the proposed
			// window rectangle.
			ncsize_param = (NativeMethods.NCCALCSIZE_PARAMS) Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.NCCALCSIZE_PARAMS));
			base.DefWndProc(ref m);

			// Only a nonzero wParam means lParam points to NCCALCSIZE_PARAMS; otherwise the
			// default result stands.
			if ( NativeHelper.TOINT32(m.WParam) != 0 ) {
				RectangleX			bounds = NativeHelper.ToRectangle(ncsize_param.rgrc1);
				RectangleX			clntarea = new RectangleX(bounds.Width, bounds.Height);
				RectangleX			newarea = clntarea;

				// The base works on a zero-origin rectangle and the result is shifted back
				// afterwards. For example, bounds at (100,50) sized 200x150 become (0,0,200,150);
				// if the base insets it by 2 to (2,2,196,146), the offset gives (102,52,196,146).
				base.OnNcCalcSize(clntarea, ref newarea);
				newarea.Offset(bounds.X, bounds.Y);

				// Copy Back To Memory
				ncsize_param.rgrc1 = NativeHelper.FromRectangle(newarea);
				Marshal.StructureToPtr(ncsize_param, m.LParam, false);
				// This constant replaces the result that DefWndProc produced.
				m.Result	= new IntPtr(NCCALCSIZE_RESULT);
			}
		}

		/// <summary>
		/// Handles WM_PAINT message
		/// </summary>
		private void WmPaint(ref Message m) {
			HookApiFlags		oldflags = HookApiFlags.NONE;

			try {
				// EnableSystemHooks returns the previous flags, which the finally block restores
				// even if default painting throws. If the enable call itself fails, NONE is
				// restored.
				oldflags = HookManager.EnableSystemHooks(HookApiFlags.DRAWEDGE | HookApiFlags.DRAWFRAMECONTROL | HookApiFlags.DRAWTHEMEBACKGROUND | HookApiFlags.GETTHEMESYSCOLORBRUSH | HookApiFlags.GETTHEMESYSCOLOR, true);
				base.DefWndProc(ref m);
			}
			finally {
				HookManager.RestoreSystemHooks(oldflags);
			}
		}

		/// <summary>
		/// Handles SM_UPDATENCMETRICS message
		/// </summary>
		private void SmUpdateNCMetrics(ref Message m) {
			RectangleX			clntarea = (RectangleX) _control.ClientRectangle;

			// The client area is recomputed from the control's current bounds, and the frame is
			// then invalidated so the new border and scroll bars get repainted.
			base.OnNcCalcSize((RectangleX) _control.Bounds, ref clntarea);
			InvalidateFrame();
		}

		/// <summary>
		/// Refresh
		/// </summary>
		public override void Refresh() {
			base.Refresh();
			if ( base.IsExtended ) {
				UpdateNCMetrics();
			}
		}

		/// <summary>
		/// Is Composite Control
		/// </summary>
		public override bool IsCompositeControl {
			get { return true; }
		}

		/// <summary>
		/// Renderer
		/// </summary>
		public override object Renderer {
			get { return _renderer; }
			set {
                // The cast throws for any object that is not an IScrollableControlRenderer; null
                // passes through.
                _renderer = (IScrollableControlRenderer) value;
                base.Renderer = _renderer;
			}
		}

		/// <summary>
		/// Dispose
		/// </summary>
		protected override void Dispose(bool disposing) {
			if ( disposing && !base.IsDisposed ) {
				_control	= null;
				_renderer	= null; 
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Initialize System Hooks
		/// </summary>
		protected override void InitializeControl(IntPtr handle) {
			base.InitializeControl(handle);
			// Drawing hooks are installed after base initialization, and the metrics are then
			// recalculated so the frame reflects them.
			HookManager.HookSystemDrawing(this);
			UpdateNCMetrics();
		}

		/// <summary>
		/// UnInitialize System Hooks
		/// </summary>
		protected override void RestoreControl(IntPtr handle) {
			base.RestoreControl(handle);
			HookManager.UnHookSystemDrawing(this);
			UpdateNCMetrics();
		}

		/// <summary>
		/// OnNcCalcLayout
		/// </summary>
		protected override void OnNcCalcLayout(IScrollableControlLayout layout) {
			base.OnNcCalcLayout(layout);
			int		wstyle		= NativeHelper.GetWindowLongInt(this.Handle, NativeMethods.GWL_STYLE);
			int		wstyleex	= NativeHelper.GetWindowLongInt(this.Handle, NativeMethods.GWL_EXSTYLE);

			// Set Scroll Bar Visible
			layout.VScrollBar.Visible			= (wstyle & NativeMethods.WS_VSCROLL) != 0;
			layout.HScrollBar.Visible			= (wstyle & NativeMethods.WS_HSCROLL) != 0;

			// Set Border Style
			if ( (wstyle & NativeMethods.WS_BORDER) != 0 ) {
				// WS_BORDER is tested first, so it wins over either edge style. Border width is 1
				// for a plain or static edge and 2 for a client edge.
				_borderStyle						= SystemBorderStyle.Border;
				layout.BorderWidth					= 1;
			}
			else if ( (wstyleex & NativeMethods.WS_EX_CLIENTEDGE) != 0 ) {
				_borderStyle						= SystemBorderStyle.ClientEdge;
				layout.BorderWidth					= 2;
			}
			else if ( (wstyleex & NativeMethods.WS_EX_STATICEDGE) != 0 ) {
				_borderStyle						= SystemBorderStyle.StaticEdge;
				layout.BorderWidth					= 1;
			}
			else {
				_borderStyle						= SystemBorderStyle.None;
				layout.BorderWidth					= 0;
			}
		}

		/// <summary>
		/// OnNcPaint
		/// </summary>
		protected override void OnNcPaint(GDISurface surface, RectangleX bounds, IntPtr	region) {
			// _borderStyle comes from the last OnNcCalcLayout run.
			if ( _borderStyle != SystemBorderStyle.None ) {
				_renderer.DrawBorder(surface, bounds, _borderStyle);
			}
			base.OnNcPaint(surface, bounds, region);
		}

		/// <summary>
		/// OnScroll
		/// </summary>
		protected override void OnScroll(IScrollBarLayout scrollBar) {
			// Changes made while IsScrolling is set are ignored.
			if ( !IsScrolling ) {
				// The bar is shown only for 0 < PagePos <= Maximum. With Maximum 100, a PagePos of
				// 0 or 120 hides it, and 50 shows it.
				bool		visible	= (scrollBar.PagePos > 0) && !(scrollBar.PagePos > scrollBar.Maximum);
			
				if ( visible != scrollBar.Visible ) {
					scrollBar.Visible	= visible;

					int		wstyleflg	= (scrollBar.Type == ScrollBarType.Vertical) ? NativeMethods.WS_VSCROLL : NativeMethods.WS_HSCROLL;
					int		wstyle		= NativeHelper.GetWindowLongInt(Handle, NativeMethods.GWL_STYLE);

					if ( visible ) {
						wstyle |= wstyleflg;
					}
					else {
						wstyle &= ~wstyleflg;
					}

					// The style bit is written first so that UpdateNCMetrics lays out the frame
					// with the new scroll bar state.
					NativeHelper.SetWindowLong(Handle, NativeMethods.GWL_STYLE, wstyle);
					UpdateNCMetrics();
				}
			}
		}
	}
}
