/*
 * Skins a native list box known by its handle. The reflected WM_CTLCOLORLISTBOX is answered with
 * the renderer's colours and brushes, using disabled colours when the window is disabled. Styles
 * cached at initialization drive the border width and drawing, and OnScroll shows or hides scroll
 * bars by rewriting the live style bits.
 */
using System;
using System.Windows.Forms;

using TelsaNex.Drawing;
using TelsaNex.VisualStyles;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI {
	internal sealed class ListBox32Extender : ScrollableControl32Extender {

		/// <summary>
		/// Offset added to a WM_CTLCOLOR message id to form the reflected message handled in
		/// WndProc; the edit box extender uses the same offset.
		/// </summary>
		private const int SM_REFLECT = 0x9000;

		public ListBox32Extender(IntPtr hWnd)
			: base(hWnd, new ScrollableControlLayout()) {
		}

		#region Win32ExtenderControl members

		protected override void WndProc(ref Win32ExtenderControl.Message m) {
			switch(m.Msg) {
				case SM_REFLECT + (int)Msg.WM_CTLCOLORLISTBOX:
					SmReflectCtlColorListBox(ref m);
					break;

				default:
					base.WndProc (ref m);
					break;
			}
		}
		#endregion

		#region IRenderable Members

		public override object Renderer {
			get {
				return (_renderer);
			}
			set {
				_renderer = (IListBoxRenderer)value;
				base.Renderer = value;
			}
		}

		#endregion

		#region IDisposable Members

		protected override void Dispose(bool disposing) {
			if (disposing && ! IsDisposed) {
				_renderer = null;         
			}
			base.Dispose (disposing);
		}

		#endregion

		#region Control-specific

		/// <summary>
		/// The enabled state is queried from the window on every message. The disabled branch sets
		/// only the background colour and leaves the text colour as it is. The returned brush
		/// belongs to the renderer and must stay alive while the list box paints with it.
		/// </summary>
		private void SmReflectCtlColorListBox(ref Win32ExtenderControl.Message m) {
			IntPtr dc = m.WParam;
			if (! NativeMethods.IsWindowEnabled(Handle)) {
				NativeMethods.SetBkColor(dc, _renderer.DisabledBackColor.Value);
				m.Result = _renderer.DisabledBkgrdBrush.Handle;
			} else {
				NativeMethods.SetTextColor(dc, _renderer.TextColor.Value);
				NativeMethods.SetBkColor(dc, _renderer.BackColor.Value);
				m.Result = _renderer.BkgrdBrush.Handle;
			}
		}

		/// <summary>
		/// Style and extended style are read once; border layout and painting use these copies.
		/// </summary>
		protected override void InitializeControl(IntPtr handle) {
			base.InitializeControl (handle);

			// Get the style and exstyle
			_style = NativeHelper.GetWindowLongInt(handle, GetStyleIndex);
			_exStyle = NativeHelper.GetWindowLongInt(handle, GetExtendedStyleIndex);
		}

		protected override void OnNcCalcLayout(IScrollableControlLayout layout) {
			base.OnNcCalcLayout(layout);

			// Calculate border width
			if ((_exStyle & ((int)ExtendedStyle.WS_EX_STATICEDGE | (int)ExtendedStyle.WS_EX_CLIENTEDGE)) != 0) {
				layout.BorderWidth = _renderer.BorderSize;
			} else {
				if ((_style & (int)Style.WS_BORDER) != 0) {
					layout.BorderWidth = 1;
				} else {
					layout.BorderWidth = 0;
				}
			}
		}


		protected override void OnNcPaint(GDISurface surface, RectangleX bounds, IntPtr region) {
			if ((_exStyle & ((int)ExtendedStyle.WS_EX_STATICEDGE | (int)ExtendedStyle.WS_EX_CLIENTEDGE)) != 0) {
				_renderer.DrawBorder(surface, bounds, ListBoxStates.Normal);
			} else if ((_style & (int)Style.WS_BORDER) != 0) {
				// Notes: According to visual styles, there is no definition for WS_BOARDER
				// border style. So we must draw it manually.
				surface.DrawRectangle(bounds, GDIColor.Black);
			}
			base.OnNcPaint (surface, bounds, region);
		}

		/// <summary>
		/// Same rule as the tree view: PagePos 30 with Maximum 30 hides the bar, and 29 shows it.
		/// </summary>
		protected override void OnScroll(IScrollBarLayout scrollBar) {
			if (! IsScrolling) {
				int style = NativeHelper.GetWindowLongInt(Handle, GetStyleIndex);
				bool visible = (scrollBar.PagePos < scrollBar.Maximum);
				if (visible != scrollBar.Visible) {
					// Set visibility of the scroll when necessary
					scrollBar.Visible = visible;
					int scrollStyle = (scrollBar.Type == ScrollBarType.Vertical ? (int)ScrollStyle.WS_VSCROLL : (int)ScrollStyle.WS_HSCROLL);
					if (visible)
						style |= scrollStyle;
					else
						style &= ~scrollStyle;
					NativeHelper.SetWindowLong(Handle, GetStyleIndex, style);
					// Since we are showing/hiding scroll bar, we need to refresh its layout
					UpdateBounds();
				}
			}
		}

		private int _style;
		private int _exStyle;

		#endregion

		#region Fields

		private IListBoxRenderer _renderer;

		#endregion

	}
}
