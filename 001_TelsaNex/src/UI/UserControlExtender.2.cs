/*
 * Skins a Windows Forms UserControl. WndProc sends background erasing, client printing and a
 * private parent-background request to handlers that paint into a GDI surface supplied by the
 * renderer. The base scrollable extender handles borders and scroll bars through OnNcPaint,
 * OnNcCalcLayout and OnScroll. OnPaintBackground is the only background painter: it serves the
 * control's own erase and also child controls that need this control's background behind them. The
 * Renderer setter must run before any painting, because every handler dereferences the typed
 * renderer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using TelsaNex.Drawing;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI {
	internal sealed class UserControlExtender : ScrollableControlExtender, ITransparentControl, IPaletteControl {

		/// <summary>
		/// Private message id handled in WndProc. Its lParam carries a GCHandle to a
		/// PaintParentBkgrdEventArgs that names the surface and clip to paint this control's
		/// background into.
		/// </summary>
		private const int SM_PAINTPARENTBKGRD = 0x3900;

		public UserControlExtender(UserControl control)
			: base(control, new ScrollableControlLayout()) {
			_control = control;
			// Snapshot of the colour set at construction. Later colour overrides read this copy,
			// not the live BackColor, so repeated updates always start from the original.
			_backColor = _control.BackColor;
			// Compares only the runtime type's short name. Any class with that name, in any
			// namespace, gets the renderer's main background brush when its colour is a plain
			// colour that is not a system colour.
			_isActionPane = (_control.GetType().Name == "ActionsPaneInternal");
		}

		#region ControlExtender Members

		protected override void WndProc(ref Message m) {
			switch(m.Msg) {
				case (int)Msg.WM_ERASEBKGND:
					WmEraseBkgrd(ref m);
					break;

				case (int)Msg.WM_PRINTCLIENT:
					WmPrintClient(ref m);
					break;

				case SM_PAINTPARENTBKGRD:
					SmPaintParentBkgrd(ref m);
					break;

				default:
					base.WndProc(ref m);
					break;
			}
		}

		#endregion

		#region IRenderable Members

		public override object Renderer {
			get { return (_renderer); }
			set {
				// The cast throws InvalidCastException for a renderer that is not an
				// IUserControlRenderer, before the base class sees the value.
				_renderer = (IUserControlRenderer)value;
				base.Renderer = value;
			}
		}

		#endregion

		#region Component Overrides

		/// <summary>
		/// Colours are reapplied only after the base refresh and only while the control is
		/// extended, so refreshing an unhooked control leaves its BackColor alone.
		/// </summary>
		public override void Refresh() {
			base.Refresh ();
			if (IsExtended)
				UpdateControlColors();
		}

		#endregion

		#region IPaletteControl Members

		void IPaletteControl.UpdateControlColors() {
			UpdateControlColors();
		}

		void IPaletteControl.RestoreControlColors() {
			RestoreControlColors();
		}

		#endregion

		#region ITransparentParent Members

		Control ITransparentControl.BackgroundControl {
			get { return (_bkgrdControl); }
			set { _bkgrdControl = value; }
		}

		#endregion

		#region IDisposable Members

		protected override void Dispose(bool disposing) {
			if (disposing && ! IsDisposed) {
				_control		= null;
				_renderer		= null;
			}
			base.Dispose (disposing);
		}

		#endregion

		#region Extension Members

		/// <summary>
		/// Picks the fill in this order: Transparent copies the parent's background,
		/// KnownColor.Control uses the renderer's default brush, any other system colour uses its
		/// mapped system brush, the actions pane uses the main background brush, and anything else
		/// uses the literal colour. The background image is then drawn over whichever fill was
		/// used.
		/// </summary>
		internal void OnPaintBackground(GDISurface surface, RectangleX client, RectangleX clip) {
			GDIColor backColor = new GDIColor(_control.BackColor);
			if (backColor.IsTransparent) {
				// Special case! Transparent background
				Control parent = _control.Parent;
				// The assigned background control replaces the parent only while it has a handle
				// and is visible. Otherwise the real parent is painted, so hiding that control
				// falls back without error.
				if (_bkgrdControl != null && _bkgrdControl.IsHandleCreated && NativeMethods.IsWindowVisible(_bkgrdControl.Handle)) {
					parent = _bkgrdControl;
				}
				DrawParentBackground(surface, parent, client, clip);
			} else if (backColor.ColorIndex == KnownColor.Control) {
				// Special case! Default control color
				surface.FillRectangle(clip, _renderer.DefaultBkgrdBrush);
			} else if (backColor.IsSystemColor) {
				surface.FillRectangle(clip, ((IRendererContext)_renderer).GetSystemBrush(backColor.ColorIndex));
			} else if (_isActionPane) {
				// Special case! Actions Pane of the VS.NET
				surface.FillRectangle(clip, _renderer.BkgrdBrush);
			} else {
				surface.FillRectangle(clip, backColor);
			}

			// The image is laid out over the display rectangle with its origin at that rectangle's
			// top-left, so it moves with scrolled content. Only the clip part is drawn.
			if (_control.BackgroundImage != null) {
				SystemPaint.DrawBackgroundImage(
					surface, _control,
					/*DisplayRectangle area*/(RectangleX)_control.DisplayRectangle,
					clip,
					/*Origin is always the client area origin*/((RectangleX)_control.DisplayRectangle).Location
					);
			}
		}

		internal void OnPaintParentBackground(PaintParentBkgrdEventArgs e) {
			// With erasing enabled, the background is painted straight into the requester's
			// surface. Otherwise the control prints its own client area into that surface; 4 is
			// PRF_CLIENT.
			if (_renderer.EraseControlBackground && EraseBackground) {
				RectangleX client = NativeHelper.GetClientRect(Handle);
				OnPaintBackground(e.Surface, client, e.Clip);
			} else {
				NativeMethods.SendMessageW(Handle, (uint)Msg.WM_PRINTCLIENT, e.Surface.Handle, new IntPtr(4));
			}
		}

		#endregion

		#region Handlers

		private void SmPaintParentBkgrd(ref Message m) {
			// Turning lParam back into a GCHandle assumes the sender allocated one and keeps it
			// alive until SendMessage returns. The "as" cast turns any other payload into a no-op.
			System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)m.LParam;
			PaintParentBkgrdEventArgs e = gch.Target as PaintParentBkgrdEventArgs;
			if (e != null) {
				OnPaintParentBackground (e);
			}
			// Reports the request as handled even when the payload was not the expected args type.
			m.Result = new IntPtr(1);
		}

		/// <summary>
		/// Paints into an off-screen surface sized to the client area and clipped to the DC's clip
		/// box, then blits only the clip back. A zero DC, disabled erasing or a WS_EX_TRANSPARENT
		/// control falls through to default handling.
		/// </summary>
		private void WmEraseBkgrd(ref Message m) {
			if (! _isExTransparent) {
				/** A control with WS_EX_TRANSPARENT exteded style is rendered by its 
				 * parent window so we need to ignore WM_ERASEBKGRD message for it. 
				 **/
				if (m.WParam != IntPtr.Zero && _renderer.EraseControlBackground && EraseBackground) {
					IntPtr dc = m.WParam;
					NativeMethods.RECT c;
					NativeMethods.GetClipBox(dc, out c);
					RectangleX clip = NativeHelper.ToRectangle(c);
					// An invalid clip box means nothing is exposed, so drawing is skipped, but the
					// message is still reported as handled.
					if (clip.IsValid) {
						RectangleX client = NativeHelper.GetClientRect(m.HWnd);
						GDISurface surface = ((IRendererContext)_renderer).GetSurface(client.Size);
						surface.SelectClip (clip);
						OnPaintBackground (surface, client, clip);
						surface.BitBlt(dc, clip);
					}
					// A nonzero result tells Windows the background is erased, so the default
					// brush fill does not paint over the skin.
					m.Result = new IntPtr(1);
					return;
				}
			}
			base.WndProc(ref m);
		}

		private void WmPrintClient(ref Message m) {
			// WM_PRINTCLIENT passes a DC in wParam just like WM_ERASEBKGND, so the erase path is
			// reused for it.
			if (_renderer.EraseControlBackground && EraseBackground
				&& m.WParam != IntPtr.Zero) {
				WmEraseBkgrd (ref m);
				m.Result = IntPtr.Zero;
			} else {
				base.WndProc (ref m);
			}
		}

		private void WmPaint(IntPtr hDC) {
			RectangleX client = NativeHelper.GetClientRect(Handle);
			GDISurface surface = ((IRendererContext)_renderer).GetSurface(client.Size);
			OnPaintBackground (surface, client, client);
			surface.BitBlt(hDC, client);
		}

		#endregion

		#region Control-specific

		/// <summary>
		/// Fixed3D draws the renderer's client-edge border and FixedSingle draws an outline in the
		/// WindowFrame system colour. BorderStyle None draws nothing before the base call.
		/// </summary>
		protected override void OnNcPaint(GDISurface surface, RectangleX bounds, IntPtr region) {
			if (_control.BorderStyle == System.Windows.Forms.BorderStyle.Fixed3D) {
				_renderer.DrawBorder(surface, bounds, SystemBorderStyle.ClientEdge);
			} else if (_control.BorderStyle == System.Windows.Forms.BorderStyle.FixedSingle) {
				surface.DrawRectangle(bounds, ((IRendererContext)_renderer).GetSystemColor(SystemColorIndex.WindowFrame));
			}
			base.OnNcPaint (surface, bounds, region);
		}

		/// <summary>
		/// The extended style is read only here, so setting WS_EX_TRANSPARENT later is not seen by
		/// WmEraseBkgrd. Colours are applied before UpdateNCMetrics recomputes the non-client
		/// layout.
		/// </summary>
		protected override void InitializeControl(IntPtr handle) {
			base.InitializeControl (handle);

			// Cache off the ExStyle of the original user control
			int exStyle = NativeHelper.GetWindowLongInt(handle, GetExtendedStyleIndex);
			_isExTransparent = ((exStyle & (int)ExtendedStyle.WS_EX_TRANSPARENT) != 0);

			// Cache off user controls colors and then update
			UpdateControlColors();

			UpdateNCMetrics();
		}

		/// <summary>
		/// Mirror of InitializeControl: after the base restore, the original colour is put back and
		/// the non-client metrics are recomputed.
		/// </summary>
		protected override void RestoreControl(IntPtr handle) {
			base.RestoreControl (handle);

			RestoreControlColors();

			UpdateNCMetrics();
		}

		/// <summary>
		/// A bar is shown only when PagePos is above 0 and at most Maximum. PagePos 50 with Maximum
		/// 200 shows it; 0 or 250 hides it. Only a change in visibility rewrites the style bit and
		/// recomputes metrics, and nothing happens during an active scroll.
		/// </summary>
		protected override void OnScroll (IScrollBarLayout scrollBar) {
			if (! IsScrolling) {
				bool visible = (scrollBar.PagePos > 0 && scrollBar.PagePos <= scrollBar.Maximum);
				if (visible != scrollBar.Visible) {
					// Set visibility of the scroll when necessary
					scrollBar.Visible = visible;
					int scrollStyle = (scrollBar.Type == ScrollBarType.Vertical ? (int)ScrollStyle.WS_VSCROLL : (int)ScrollStyle.WS_HSCROLL);
					int style = NativeHelper.GetWindowLongInt(Handle, GetStyleIndex);
					if (visible)
						style |= scrollStyle;
					else
						style &= ~scrollStyle;
					NativeHelper.SetWindowLong(Handle, GetStyleIndex, style);
					// Since we are showing/hiding scroll bar, we need to refresh its layout
					UpdateNCMetrics();
				}
			}
		}

		protected override void OnNcCalcLayout(IScrollableControlLayout layout) {
			base.OnNcCalcLayout(layout);

			// Set border width of the control
			uint style = NativeHelper.GetWindowLongUInt(Handle, GetStyleIndex);
			// Notes: WS_VSCROLL and WS_HSCROLL styles only has affect when ScrollBars 
			// property is set to Both, Vertical or Horizontal. Also scroll styles 
			// for user controls is different than ScrollBar control. It is computed 
			// in OnScroll method
			layout.VScrollBar.Visible = ((style & (uint)ScrollStyle.WS_VSCROLL) != 0);
			layout.HScrollBar.Visible = ((style & (uint)ScrollStyle.WS_HSCROLL) != 0);

			if (_control.BorderStyle == System.Windows.Forms.BorderStyle.FixedSingle) {
				layout.BorderWidth = SystemInformation.BorderSize.Width;
			} else if (_control.BorderStyle == System.Windows.Forms.BorderStyle.Fixed3D) {
				layout.BorderWidth = SystemInformation.Border3DSize.Width;
			} else {
				layout.BorderWidth = 0;
			}
		}

		/// <summary>
		/// BackColor changes only when the renderer does not erase the background itself. Then, if
		/// overriding is on and the original is a system colour, it becomes the renderer's colour
		/// for that same index. Exceptions are swallowed, leaving the colour unchanged.
		/// </summary>
		private void UpdateControlColors() {
			try {
				if (! _renderer.EraseControlBackground || ! EraseBackground) {
					if (_renderer.OverrideControlColors) {
						if (_backColor.IsSystemColor) {
							// Background color is a system color so
							// return it.
							_control.BackColor = ((IRendererContext)_renderer).GetSystemColor(_backColor.ToKnownColor()).ToColor();

						}
					}
				}
			} catch {
				// Can happen during init. 
			}
		}

		/// <summary>
		/// Restores the snapshot under the same conditions that let UpdateControlColors change it,
		/// so an original that is not a system colour is never touched.
		/// </summary>
		private void RestoreControlColors() {
			try {
				if (! _renderer.EraseControlBackground || ! EraseBackground) {
					if (_renderer.OverrideControlColors && _backColor.IsSystemColor) {
							_control.BackColor = _backColor;
					}
				}
			} catch {
				// Can happen during init, does no harm anyways.
			}
		}

		#endregion

		#region Fields

		private UserControl _control;
		private Control _bkgrdControl;

		private IUserControlRenderer _renderer;
		private Color _backColor;
		private bool _isExTransparent;
		private bool _isActionPane;

		#endregion

	}
}
