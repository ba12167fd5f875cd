/*
 * Skins a TextBoxBase control by answering reflected colour messages with the renderer's text and
 * background colours and brushes. It also draws the border and scroll bars in the non-client area.
 * OnNcCalcLayout sets the border width and decides whether a single-line border must instead be
 * drawn inside the client area, which WmPaint does after the default paint. ShowDisabled forces
 * the disabled look whatever the control's state. One cached brush serves custom background
 * colours and is replaced whenever the colour changes.
 */
namespace TelsaNex.UI
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using TelsaNex.Drawing;
	using TelsaNex.UI.Interop;
	using TelsaNex.VisualStyles;

	internal sealed class TextBoxExtender : ScrollableControlExtender
	{
		#region Fields

		private ITextBoxRenderer _renderer;
		private TextBoxBase _control;
		/// <summary>
		/// Brush for a non-system BackColor, owned by this extender. GetCustomBkgrdBrush rebuilds
		/// it when the colour differs, and Dispose releases it.
		/// </summary>
		private GDIBrush _customBkgrdBrush;
		/// <summary>
		/// True when FixedSingle is requested but the window lacks WS_BORDER. The line is then
		/// drawn inside the client area by WmPaint instead of in the frame.
		/// </summary>
		private bool _clientBorder;
		/// <summary>
		/// While set, the disabled colours and disabled scroll bars are used even when the control
		/// is enabled.
		/// </summary>
		private bool _showDisabled;

		#endregion

		#region Constructor

		public TextBoxExtender(TextBoxBase control): base(control, new ScrollableControlLayout())
		{
			_control = control;
		}

		#endregion

		#region Hooks

		protected override void WndProc(ref Message m)
		{
			// In design mode, the listed mouse messages go straight to the default window
			// procedure, bypassing the extender. WM_LBUTTONDOWN only leaves the switch and takes
			// the normal path below.
			if (DesignMode)
			{
				switch (m.Msg)
				{
					case NativeMethods.WM_LBUTTONDOWN:
					break;
					case NativeMethods.WM_NCMOUSEMOVE:
					case NativeMethods.WM_NCLBUTTONDOWN:
					case NativeMethods.WM_NCLBUTTONUP:
					case NativeMethods.WM_NCLBUTTONDBLCLK:
					case NativeMethods.WM_NCRBUTTONDOWN:
					case NativeMethods.WM_NCRBUTTONUP:
					case NativeMethods.WM_MOUSEMOVE:
					case NativeMethods.WM_LBUTTONUP:
					DefWndProc(ref m);
					return;
				}
			}

			switch (m.Msg)
			{
				// For reflected colour messages, WParam is the control's DC. The handlers set
				// colours on it and return a brush handle in Result.
				case NativeMethods.WM_REFLECT + NativeMethods.WM_CTLCOLOREDIT:     SmReflectCtlColorEdit(ref m);   break;
				case NativeMethods.WM_REFLECT + NativeMethods.WM_CTLCOLORSTATIC:   SmReflectCtlColorStatic(ref m); break;
				case NativeMethods.WM_PAINT:
				WmPaint(ref m);
				break;
				default:
				base.WndProc(ref m);
				break;
			}
		}

		private void WmPaint(ref Message m)
		{
			// Default painting runs first, so the border line drawn afterwards sits on top of the
			// text.
			DefWndProc(ref m);

			if (_clientBorder)
			{
				// The renderer surface is attached to the window DC only for the rectangle call.
				IntPtr hDC = NativeMethods.GetDC(m.HWnd);

				RectangleX client = NativeHelper.GetClientRect(m.HWnd);
				GDISurface surface = ((IRendererContext) _renderer).GetSurface(client.Size);
				surface.Attach(hDC);
				surface.DrawRectangle(client, ((IRendererContext) _renderer).GetSystemColor(SystemColorIndex.WindowFrame));
				surface.Detach(hDC);
				NativeMethods.ReleaseDC(m.HWnd, hDC);
			}
		}

		/// <summary>
		/// Enabled, editable controls are not handled here, so Result is left unchanged. Disabled
		/// controls use the disabled colour only for the default Window back colour, other system
		/// colours map through the palette, and a custom colour uses the cached brush. Read-only
		/// controls also get their text colour set.
		/// </summary>
		private void SmReflectCtlColorStatic(ref Message m)
		{
			GDIColor foreColor = new GDIColor(_control.ForeColor);
			GDIColor backColor = new GDIColor(_control.BackColor);
			IntPtr hDC = m.WParam;

			if (!_control.Enabled)
			{
				if (backColor.ColorIndex == KnownColor.Window)
				{
					NativeMethods.SetBkColor(hDC, _renderer.DisabledBackColor.Value);
					m.Result = _renderer.DisabledBkgrdBrush.Handle;
				}
				else if (backColor.IsSystemColor)
				{
					NativeMethods.SetBkColor(hDC, ((IRendererContext) _renderer).GetSystemColor(backColor.ColorIndex).Value);
					m.Result = ((IRendererContext) _renderer).GetSystemBrush(backColor.ColorIndex).Handle;
				}
				else
				{
					NativeMethods.SetBkColor(hDC, backColor.Value);
					m.Result =	GetCustomBkgrdBrush(backColor).Handle;
				}
			}
			else if (_control.ReadOnly)
			{
				if (foreColor.ColorIndex == KnownColor.WindowText)
					NativeMethods.SetTextColor(hDC, _renderer.TextColor.Value);
				else if (foreColor.IsSystemColor)
					NativeMethods.SetTextColor(hDC, ((IRendererContext) _renderer).GetSystemColor(foreColor.ColorIndex).Value);
				else
					NativeMethods.SetTextColor(hDC, foreColor.Value);
			
				if (backColor.ColorIndex == KnownColor.Window)
				{
					NativeMethods.SetBkColor(hDC, _renderer.DisabledBackColor.Value);
					m.Result = _renderer.DisabledBkgrdBrush.Handle;
				}
				else if (backColor.IsSystemColor)
				{
					NativeMethods.SetBkColor(hDC, ((IRendererContext) _renderer).GetSystemColor(backColor.ColorIndex).Value);
					m.Result = ((IRendererContext) _renderer).GetSystemBrush(backColor.ColorIndex).Handle;
				}
				else
				{
					NativeMethods.SetBkColor(hDC, backColor.Value);
					m.Result =	GetCustomBkgrdBrush(backColor).Handle;
				}
			}
		}

		private void SmReflectCtlColorEdit(ref Message m)
		{
			IntPtr hDC = m.WParam;
			GDIColor foreColor = new GDIColor(_control.ForeColor);
			GDIColor backColor = new GDIColor(_control.BackColor);

			// When ShowDisabled is set, text is GrayText on the disabled colour even if the
			// control is enabled.
			if (_showDisabled)
			{
				NativeMethods.SetBkColor(hDC, _renderer.DisabledBackColor.Value);
				NativeMethods.SetTextColor(hDC, ((IRendererContext) _renderer).GetSystemColor(SystemColorIndex.GrayText).Value);

				m.Result = _renderer.DisabledBkgrdBrush.Handle;
			}
			else
			{
				// The default WindowText maps to the renderer's text colour, other system colours
				// map through the palette, and custom colours are kept. The background follows the
				// same pattern, keyed on Window.
				if (foreColor.ColorIndex == KnownColor.WindowText)
					NativeMethods.SetTextColor(hDC, _renderer.TextColor.Value);
				else if (foreColor.IsSystemColor)
					NativeMethods.SetTextColor(hDC, ((IRendererContext) _renderer).GetSystemColor(foreColor.ColorIndex).Value);
				else
					NativeMethods.SetTextColor(hDC, foreColor.Value);

				if (backColor.ColorIndex == KnownColor.Window)
				{
					NativeMethods.SetBkColor(hDC, _renderer.BackColor.Value);
					m.Result = _renderer.BkgrdBrush.Handle;
				}
				else if (backColor.IsSystemColor)
				{
					NativeMethods.SetBkColor(hDC, ((IRendererContext) _renderer).GetSystemColor(backColor.ColorIndex).Value);
					m.Result = ((IRendererContext) _renderer).GetSystemBrush(backColor.ColorIndex).Handle;
				}
				else
				{
					NativeMethods.SetBkColor(hDC, backColor.Value);
					m.Result =	GetCustomBkgrdBrush(backColor).Handle;
				}
			}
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
				_renderer = (ITextBoxRenderer) value;
				base.Renderer = value;
			}
		}

		#endregion

		#region Destructor

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (!IsDisposed)
				{
					if (_customBkgrdBrush != null)
						_customBkgrdBrush.Dispose();

					_control    = null;
					_renderer   = null;
					_customBkgrdBrush = null;
				}
			}
		
			base.Dispose (disposing);
		}

		#endregion

		#region ISkinWindow Implementation

		protected override void InitializeControl(IntPtr handle)
		{
			base.InitializeControl(handle);

			UpdateNCMetrics();

			// A bar with an empty thumb has nothing to scroll, so it starts disabled until
			// OnScroll enables it.
			if (VScrollBar.Thumb.IsEmpty)
				VScrollBar.Enabled = false;
			if (HScrollBar.Thumb.IsEmpty)
				HScrollBar.Enabled = false;

			Invalidate();
		}

		protected override void RestoreControl(IntPtr handle)
		{
			base.RestoreControl(handle);

			// Scroll bars shown by the skin get their WS_VSCROLL and WS_HSCROLL bits set again, so
			// the restored native frame keeps them.
			if (VScrollBar.Visible || HScrollBar.Visible)
			{
				int style = NativeHelper.GetWindowLongInt(Handle, NativeMethods.GWL_STYLE);

				if (VScrollBar.Visible)
					style |= NativeMethods.WS_VSCROLL;

				if (HScrollBar.Visible)
					style |= NativeMethods.WS_HSCROLL;

				NativeHelper.SetWindowLong(Handle, NativeMethods.GWL_STYLE, style);
			}

			UpdateNCMetrics();
			Invalidate();
		}

		#endregion

		#region Overridable Methods

		protected override void OnScroll(IScrollBarLayout scrollBar)
		{
			// A bar is enabled only when the control is enabled and there is a range. Example:
			// Minimum 0, Maximum 100 and PagePos 20 enables it, while Maximum 0 never can, because
			// PagePos must be above 0.
			bool enabled =	_control.Enabled &&
							scrollBar.PagePos > 0 &&
							scrollBar.PagePos <= scrollBar.Maximum &&
							scrollBar.Minimum != scrollBar.Maximum;

			// With ShowDisabled set, the frame is redrawn on every scroll, not only when the state
			// changes.
			if (_showDisabled)
			{
				scrollBar.Enabled = false;
				RedrawFrame();
			}
			else if (enabled != scrollBar.Enabled)
			{
				scrollBar.Enabled = enabled;
				RedrawFrame();
			}
		}

		protected override void OnNcCalcLayout(IScrollableControlLayout layout)
		{
			base.OnNcCalcLayout (layout);

			int style = NativeHelper.GetWindowLongInt(Handle, NativeMethods.GWL_STYLE);
			layout.VScrollBar.Visible = !((style & NativeMethods.WS_VSCROLL) == 0);
			layout.HScrollBar.Visible = !((style & NativeMethods.WS_HSCROLL) == 0);

			// Reset on each layout so that a change of BorderStyle or of WS_BORDER is picked up.
			_clientBorder = false;

			// Fixed3D uses the renderer's border size. FixedSingle takes one pixel only when the
			// window itself has WS_BORDER; otherwise the frame gets no width and the line moves
			// into the client area.
			if (_control.BorderStyle == BorderStyle.Fixed3D)
				layout.BorderWidth = _renderer.BorderSize;
			else if (_control.BorderStyle == BorderStyle.FixedSingle)
			{
				if ((style & NativeMethods.WS_BORDER) != 0)
					layout.BorderWidth = 1;
				else
				{
					layout.BorderWidth = 0;
					_clientBorder = true;
				}
			}
			else
				layout.BorderWidth = 0;
		}

		protected override void OnNcPaint(GDISurface surface, RectangleX bounds, IntPtr region)
		{
			if (_control.BorderStyle == BorderStyle.Fixed3D)
			{
				_renderer.DrawBorder(surface, bounds, TextBoxStates.Normal);
			}
			else if (_control.BorderStyle == BorderStyle.FixedSingle)
			{
				// Skipped when WmPaint draws the line, because the frame then has no width for it.
				if (!_clientBorder)
					surface.DrawRectangle(bounds, ((IRendererContext) _renderer).GetSystemColor(SystemColorIndex.WindowFrame));
			}

			base.OnNcPaint(surface, bounds, region);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns null for an empty colour and reuses the single brush while the colour matches.
		/// Example: Red then Red returns the same brush, while Red then Blue disposes the red
		/// brush, so a handle returned earlier stops being valid.
		/// </summary>
		public GDIBrush GetCustomBkgrdBrush(GDIColor backColor)
		{
			if (backColor.IsEmpty)
				return null;

			if (_customBkgrdBrush == null)
			{
				_customBkgrdBrush = new GDIBrush(backColor);
			}
			else if (backColor != _customBkgrdBrush.Color)
			{
				_customBkgrdBrush.Dispose();
				_customBkgrdBrush = new GDIBrush(backColor);
			}

			return _customBkgrdBrush;
		}

		#endregion

		#region Internal Methods

		internal bool ShowDisabled
		{
			get {return _showDisabled;}
			set {_showDisabled = value;}
		}

		#endregion
	}
}
