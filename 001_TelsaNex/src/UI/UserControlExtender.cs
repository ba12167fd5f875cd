/*
 * Skins a UserControl by intercepting its window messages. Background erase and print-client
 * requests are painted off-screen on the renderer's surface and then copied to the device context.
 * A private message lets child controls ask for this panel's background. The base extender drives
 * non-client layout and painting, and calls back into OnNcCalcLayout, OnNcPaint and OnScroll to
 * size the border and keep the scroll-bar style bits in step. InitializeControl and RestoreControl
 * bracket the skinned state by switching BackColor between the palette colour and the colour
 * captured at construction. The renderer must be assigned before any painting message arrives,
 * because the handlers use it without a null check.
 */
namespace TelsaNex.UI
{
	using System;
	using System.Drawing;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using TelsaNex.Drawing;
	using TelsaNex.UI.Interop;

	internal sealed class UserControlExtender : ScrollableControlExtender, ITransparentControl, IPaletteControl
	{
		#region Fields

		private UserControl _control;
		/// <summary>
		/// Optional control whose background is painted behind this one when BackColor is
		/// transparent. It is set through ITransparentControl and is used only while its handle
		/// exists and its window is visible.
		/// </summary>
		private Control _bkgrdControl;
		private IUserControlRenderer _renderer;
		/// <summary>
		/// BackColor captured at construction, before any palette change. RestoreControlColors puts
		/// it back, and UpdateControlColors always maps from it rather than from a colour it has
		/// already replaced.
		/// </summary>
		private Color _backColor;
		/// <summary>
		/// True when the window has WS_EX_TRANSPARENT. It is read once in InitializeControl, and
		/// while it is set WmEraseBkgrd leaves erasing to the default handler.
		/// </summary>
		private bool _isExTransparent;
		/// <summary>
		/// Set when the control's runtime type name is ActionsPaneInternal. Such a control with a
		/// custom, non-system BackColor is filled with the renderer's BkgrdBrush instead of its own
		/// colour.
		/// </summary>
		private bool _isActionPane;

		#endregion

		#region Constructor

		public UserControlExtender(UserControl control): base(control, new ScrollableControlLayout())
		{
			_control            = control;
			_backColor          = _control.BackColor;
			_isActionPane       = (_control.GetType().Name == "ActionsPaneInternal");
		}

		#endregion

		#region Hooks

		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				case NativeMethods.WM_ERASEBKGND:   WmEraseBkgrd(ref m);       break;
				case NativeMethods.WM_PRINTCLIENT:  WmPrintClient(ref m);      break;
				// For this private message, LParam carries a GCHandle to a
				// PaintParentBkgrdEventArgs. The handler only reads that handle and does not free
				// it.
				case NativeMethods.SM_PAINTPARENTBKGRD: SmPaintParentBkgrd(ref m); break;
				default:
				base.WndProc(ref m);
				break;
			}
		}

		#endregion

		#region Handlers: WindowsHook

		private void SmPaintParentBkgrd(ref Message m)
		{
			GCHandle hBkgrdEvtArgs = (GCHandle) m.LParam;
			PaintParentBkgrdEventArgs e =  hBkgrdEvtArgs.Target as PaintParentBkgrdEventArgs;

			if (e != null)
				OnPaintParentBackground(e);

			m.Result = (IntPtr) 1;   // tell OS processing was finished
		}

		private void WmEraseBkgrd(ref Message m)
		{
			// Custom erasing runs only when a real device context arrives in WParam and both the
			// renderer and this extender allow erasing. Otherwise the default erase runs.
			if (!_isExTransparent && m.WParam != IntPtr.Zero && _renderer.EraseControlBackground &&  EraseBackground)
			{
				IntPtr hDC = m.WParam;
				NativeMethods.RECT clip;

				// Only the DC's clip box is redrawn. An invalid clip skips drawing but still
				// reports the erase as done, so the default handler does not paint over the area.
				NativeMethods.GetClipBox(hDC, out clip);

				RectangleX clipBounds = NativeHelper.ToRectangle(clip);
				if (clipBounds.IsValid)
				{
					RectangleX client = NativeHelper.GetClientRect(m.HWnd);
					// The surface is sized to the whole client area so that fills and images line
					// up, then clipped so only the dirty part is filled and copied with BitBlt.
					GDISurface surface = ((IRendererContext) _renderer).GetSurface(client.Size);
					surface.SelectClip(clipBounds);

					OnPaintBackground(surface, client, clipBounds);

					surface.BitBlt(hDC, clipBounds);
				}
				m.Result = (IntPtr) 1;
				return;
			}

			base.WndProc(ref m);
		}

		private void WmPrintClient(ref Message m)
		{
			// I need, in Office renderers,
			// to draw the panel background image
			if (_renderer.EraseControlBackground && EraseBackground)
			{
				if (m.WParam != IntPtr.Zero)
				{
					// Reuses the erase path with the print DC from WParam, then clears the Result
					// of one that WmEraseBkgrd set.
					WmEraseBkgrd(ref m);
					m.Result = IntPtr.Zero;
					return;
				}
			}

			base.WndProc(ref m);
		}

		private void WmPaint(IntPtr hDC)
		{
			RectangleX client = NativeHelper.GetClientRect(Handle);
			GDISurface surface = ((IRendererContext) _renderer).GetSurface(client.Size);

			OnPaintBackground(surface, client, client);

			surface.BitBlt(hDC, client);
		}

		#endregion

		#region Public Properties

		public override object Renderer
		{
			get {return _renderer;}
			set
			{
				// The cast throws for a renderer of another type, before the base property is
				// assigned.
				_renderer = (IUserControlRenderer) value;
				base.Renderer = value;
			}
		}

		#endregion

		#region Public Methods

		public override void Refresh()
		{
			base.Refresh();

			// Colours are remapped only while the control is extended, so refreshing a restored
			// control keeps its own colours.
			if (IsExtended)
				UpdateControlColors();
		}

		#endregion

		#region IPaletteControl Implementation

		void IPaletteControl.UpdateControlColors()
		{
			UpdateControlColors();
		}

		void IPaletteControl.RestoreControlColors()
		{
			RestoreControlColors();
		}

		Control ITransparentControl.BackgroundControl
		{
			get {return _bkgrdControl;}			
			set {_bkgrdControl = value;}			
		}

		#endregion

		#region Destructor

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (!IsDisposed)
				{
					_control  = null;
					_renderer = null;
				}
			}

			base.Dispose(disposing);
		}

		#endregion

		#region Overridable Methods

		protected override void OnScroll(IScrollBarLayout scrollBar)
		{
			// Keeps the WS_VSCROLL and WS_HSCROLL bits in step with the scroll range, except while
			// a scroll is in progress. Example: PagePos 0 gives visible false, while PagePos 50
			// with Maximum 200 gives true.
			if (!IsScrolling)
			{
				bool visible =	scrollBar.PagePos > 0 &&
								scrollBar.PagePos <= scrollBar.Maximum;

				if (visible != scrollBar.Visible)
				{
					scrollBar.Visible = visible;

					int styleBit = (scrollBar.Type == ScrollBarType.Vertical ?
									NativeMethods.WS_VSCROLL : NativeMethods.WS_HSCROLL);

					int style = NativeHelper.GetWindowLongInt(Handle, NativeMethods.GWL_STYLE);

					if (visible)
						style |= styleBit;
					else
						style &= ~styleBit;

					NativeHelper.SetWindowLong(Handle, NativeMethods.GWL_STYLE, style);

					// The style change alters the frame, so the non-client metrics are recomputed.
					UpdateNCMetrics();
				}
			}
		}

		protected override void OnNcCalcLayout(IScrollableControlLayout layout)
		{
			base.OnNcCalcLayout (layout);

			// Scroll-bar visibility is read from the actual style bits, so it follows OnScroll and
			// any style change made elsewhere.
			uint style = NativeHelper.GetWindowLongUInt(Handle, NativeMethods.GWL_STYLE);
			layout.VScrollBar.Visible = !((style & NativeMethods.WS_VSCROLL) == 0);
			layout.HScrollBar.Visible = !((style & NativeMethods.WS_HSCROLL) == 0);

			// The border width follows the system metric for the control's BorderStyle and matches
			// the border that OnNcPaint draws.
			if (_control.BorderStyle == BorderStyle.FixedSingle)
				layout.BorderWidth = SystemInformation.BorderSize.Width;
			else if (_control.BorderStyle == BorderStyle.Fixed3D)
				layout.BorderWidth = SystemInformation.Border3DSize.Width;
			else
				layout.BorderWidth = 0;
		}

		protected override void OnNcPaint(GDISurface surface, RectangleX bounds, IntPtr region)
		{
			if (_control.BorderStyle == BorderStyle.Fixed3D)
			{
				_renderer.DrawBorder(surface, bounds, SystemBorderStyle.ClientEdge);
			}
			else if (_control.BorderStyle == BorderStyle.FixedSingle)
			{
				surface.DrawRectangle(bounds, ((IRendererContext) _renderer).GetSystemColor(SystemColorIndex.WindowFrame));
			}

			// The border is drawn first, then the base paints the rest of the frame.
			base.OnNcPaint (surface, bounds, region);
		}

		#endregion

		#region Friend Methods

		/// <summary>
		/// Fill order: a transparent colour paints the parent or background control;
		/// KnownColor.Control uses the renderer's default brush; other system colours use the
		/// palette brush for that index; a custom colour on the actions pane uses the renderer
		/// brush; any other colour is filled as is. A background image is drawn last, over the
		/// fill.
		/// </summary>
		internal void OnPaintBackground(GDISurface surface, RectangleX client, RectangleX clip)
		{
			GDIColor backColor = new GDIColor(_control.BackColor);

			if (backColor.IsTransparent)
			{
				Control parent = _control.Parent;
				// The background control replaces the parent only when its window exists and is
				// visible.
				if (_bkgrdControl != null && _bkgrdControl.IsHandleCreated && NativeMethods.IsWindowVisible(_bkgrdControl.Handle))
				{
					parent = _bkgrdControl;
				}

				DrawParentBackground(surface, parent, client, clip);
			}
			else if (backColor.ColorIndex == KnownColor.Control)
			{
				surface.FillRectangle(clip, _renderer.DefaultBkgrdBrush);
			}
			else if (backColor.IsSystemColor)
			{
				surface.FillRectangle(clip, ((IRendererContext) _renderer).GetSystemBrush(backColor.ColorIndex));
			}
			else if (_isActionPane)
			{
				surface.FillRectangle(clip, _renderer.BkgrdBrush);
			}
			else
			{
				surface.FillRectangle(clip, backColor);
			}
		
			if (_control.BackgroundImage != null)
			{
				// The image is anchored at DisplayRectangle's location, which moves with the
				// scroll position.
				RectangleX r = (RectangleX) _control.DisplayRectangle;

				SystemPaint.DrawBackgroundImage(surface, _control, r, clip, r.Location);
			}
		}

		/// <summary>
		/// Handles a child's request made through the private message. When erasing is off, this
		/// panel is asked to print its client area into the child's surface instead.
		/// </summary>
		internal void OnPaintParentBackground(PaintParentBkgrdEventArgs e)
		{
			if (_renderer.EraseControlBackground && EraseBackground)
			{
				// This case occurs with Office Renderers, which
				// draws specific background image in this client area 
				RectangleX client = NativeHelper.GetClientRect(Handle);
				
				OnPaintBackground(e.Surface, client, e.Clip);
			}
			else
			{
				// Paint panel/groupbox background of child control if disable
				NativeMethods.SendMessageW(Handle, NativeMethods.WM_PRINTCLIENT, e.Surface.Handle, (IntPtr) (NativeMethods.PRF_CLIENT));
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Applies only when the renderer does not erase the background and the original BackColor
		/// is a system colour. That colour is replaced by the palette colour for the same known
		/// colour, and any exception is ignored.
		/// </summary>
		private void UpdateControlColors()
		{
			try
			{
				if (!_renderer.EraseControlBackground || !EraseBackground)
				{
					if (_renderer.OverrideControlColors && _backColor.IsSystemColor)
						_control.BackColor = ((IRendererContext) _renderer).GetSystemColor(_backColor.ToKnownColor()).ToColor();
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Uses the same conditions as UpdateControlColors, so only a colour that method could have
		/// replaced is put back.
		/// </summary>
		private void RestoreControlColors()
		{
			try
			{
				if (!_renderer.EraseControlBackground || !EraseBackground)
				{
					if (_renderer.OverrideControlColors && _backColor.IsSystemColor)
						_control.BackColor = _backColor;
				}
			}
			catch
			{
			}
		}

		#endregion

		#region ISkinWindow Implementation

		protected override void InitializeControl(IntPtr handle)
		{
			base.InitializeControl (handle);

			// WS_EX_TRANSPARENT is read only here, so a later change to that style is not seen.
			int exStyle   = NativeHelper.GetWindowLongInt(handle, NativeMethods.GWL_EXSTYLE);
			_isExTransparent = ((exStyle & NativeMethods.WS_EX_TRANSPARENT) != 0);

			UpdateControlColors();
			UpdateNCMetrics();
		}

		protected override void RestoreControl(IntPtr handle)
		{
			base.RestoreControl (handle);

			RestoreControlColors();
			UpdateNCMetrics();
		}

		#endregion
	}
}
