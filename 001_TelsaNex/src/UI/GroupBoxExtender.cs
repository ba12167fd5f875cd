/*
 * Takes over painting of a WinForms GroupBox by handling its window messages. Paint, print-client
 * and a private parent-background message all end in OnPaint, which fills the background and then
 * hands frame and caption drawing to the IGroupBoxRenderer held in Renderer. Drawing goes to an
 * off-screen surface obtained from that renderer and is then copied to the window DC, so Renderer
 * must be set before the first paint. A GDI copy of the control's font is cached and rebuilt on
 * font changes and on handle initialization, and released on restore. Accelerator visibility is
 * tracked from WM_UPDATEUISTATE, so caption underlines match the rest of the window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using TelsaNex.Drawing;
using TelsaNex.UI;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;


namespace TelsaNex.UI
{
	internal sealed class GroupBoxExtender : WinFormsExtenderControl, ITransparentControl
	{
		/// <summary>
		/// Private message whose lParam carries a GCHandle to a PaintParentBkgrdEventArgs; see
		/// SmPaintParentBkgrd.
		/// </summary>
		private const int					SM_PAINTPARENTBKGRD	= 0x3900;
		private const int					WM_CHANGEUISTATE	= 0x0127;

		private GroupBox					_control;
		private Control						_bkgrdControl;
		private IGroupBoxRenderer			_renderer;

		private RectangleX					_clipRect;
		/// <summary>
		/// Cached GDI copy of the control's font; it is null while the control uses
		/// Control.DefaultFont, and that null is passed to the renderer as is.
		/// </summary>
		private GDIFont						_font;

		/// <summary>
		/// Starts true, so accelerators stay hidden until the system setting or WM_UPDATEUISTATE
		/// says otherwise; _uiState records that IsKeyboardCuesVisible has done its one-time setup.
		/// </summary>
		private bool						_hideAccel;
		private bool						_uiState;

		public GroupBoxExtender(GroupBox control) : base(control)
		{
			_hideAccel = true;

			_control = control;

			// Register for events
			_control.FontChanged += new EventHandler(control_FontChanged);
		}

		protected override void WndProc(ref Message m)
		{
			// message handling in design mode
			if (this.DesignMode)
			{
				// In design mode the default procedure paints first, and WmPaintDesignTime then
				// repaints only the area captured by the last WM_ERASEBKGND; enable and UI-state
				// changes skip the run-time handlers.
				switch (m.Msg)
				{
					case NativeMessages.WM_PAINT:
						this.DefWndProc(ref m);
						this.WmPaintDesignTime(ref m);
						return;

					case NativeMessages.WM_ENABLE:
					case NativeMessages.WM_UPDATEUISTATE:
						this.DefWndProc(ref m);
						return;
				}
			}

			switch (m.Msg)
			{
				case NativeMessages.WM_PAINT:
					this.WmPaint(ref m);
					break;

				case SM_PAINTPARENTBKGRD:
					this.SmPaintParentBkgrd(ref m);
					break;

				case NativeMessages.WM_ERASEBKGND:
					this.WmEraseBkgrd(ref m);
					break;

				case NativeMessages.WM_PRINTCLIENT:
					this.WmPrintClient(ref m);
					break;

				case NativeMessages.WM_MOVE:
					this.WmMove(ref m);
					break;

				case NativeMessages.WM_ENABLE:
					this.WmEnable(ref m);
					break;

				case NativeMessages.WM_UPDATEUISTATE:
					this.WmUpdateUIState(ref m);
					break;

				default:
					base.WndProc(ref m);
					break;
			}
		}

		private void WmPaint(ref Message m)
		{
			// A non-zero wParam is a DC supplied by the sender, so the whole client area is
			// painted into it without BeginPaint.
			if (m.WParam != IntPtr.Zero)
			{
				this.WmPaint(m.WParam);
			}
			else									// WM_PAINT Received
			{
				if (CustomPaint) DefWndProc(ref m);

				IntPtr hDC = NativeMethods.BeginPaint(m.HWnd, out NativeMethods.PAINTSTRUCT ps);
				RectangleX ir = NativeHelper.ToRectangle(ps.rcPaint);

				// The surface covers the whole client area but is clipped to the invalid
				// rectangle, and only that rectangle is copied to the window DC in one BitBlt.
				if (ir.IsValid)
				{
					RectangleX client = NativeHelper.GetClientRect(m.HWnd);
					GDISurface surface = ((IRendererContext) _renderer).GetSurface(client.Size);
					surface.SelectClip(ir);

					this.OnPaint(surface, client, ir);

					surface.BitBlt(hDC, ir);
				}

				// EndPaint runs even when the invalid rectangle is empty, so every BeginPaint is
				// matched.
				NativeMethods.EndPaint(m.HWnd, ref ps);
			}

			m.Result = IntPtr.Zero;
		}

		// WM_SM_PAINTPARENTBKGRD
		private void SmPaintParentBkgrd(ref Message m)
		{
			// lParam is a GCHandle allocated by the sender; it is only read here and not freed, so
			// the sender keeps ownership of it.
			System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle) m.LParam;
			PaintParentBkgrdEventArgs e = handle.Target as PaintParentBkgrdEventArgs;

			if (e != null) this.OnPaintParentBackground(e);

			m.Result = new IntPtr(1);
		}

		// WM_PRINTCLIENT
		private void WmPrintClient(ref Message m)
		{
			IntPtr hDC = m.WParam;
			if (hDC != IntPtr.Zero) this.WmPaint(hDC);

			m.Result = IntPtr.Zero;
		}

		private void WmPaintDesignTime(ref Message m)
		{
			// _clipRect comes from the last design-time WM_ERASEBKGND; until one arrives it is
			// empty and nothing extra is painted.
			if (_clipRect.IsEmpty == false)
			{
				IntPtr hDC = NativeMethods.GetDC(m.HWnd);
				RectangleX client = NativeHelper.GetClientRect(m.HWnd);

				GDISurface surface = ((IRendererContext) _renderer).GetSurface(client.Size);
				surface.SelectClip(_clipRect);

				this.OnPaint(surface, client, _clipRect);

				surface.BitBlt(hDC, _clipRect);

				NativeMethods.ReleaseDC(m.HWnd, hDC);
			}
		}

		/// <summary>
		/// Paints the full client area; used when WM_PAINT carries a DC in wParam and for
		/// WM_PRINTCLIENT.
		/// </summary>
		private void WmPaint(IntPtr hDC)
		{
			RectangleX client = NativeHelper.GetClientRect(Handle);
			GDISurface surface = ((IRendererContext) _renderer).GetSurface(client.Size);

			this.OnPaint(surface, client, client);

			surface.BitBlt(hDC, client);
		}

		private void WmEraseBkgrd(ref Message m)
		{
			if (this.DesignMode)
			{
				// At design time the clip box of the erase DC is kept, so the WM_PAINT that
				// follows knows which area to repaint.
				NativeMethods.GetClipBox(m.WParam, out NativeMethods.RECT clip);
				_clipRect = new RectangleX(clip.left, clip.top, clip.right, clip.bottom);
			}

			// A non-zero result reports the background as erased, so nothing is cleared before
			// WM_PAINT draws the whole background itself.
			m.Result = new IntPtr(1);
		}

		private void WmUpdateUIState(ref Message m)
		{
			// wParam packs the action in its low word and the state bits in its high word; only
			// HIDEACCEL is tracked, e.g. SET with HIDEACCEL hides underlines and CLEAR with
			// HIDEACCEL shows them.
			int action = NativeHelper.LOWORD(m.WParam);
			int state = NativeHelper.HIWORD(m.WParam);

			if (action == (int) UISA.SET)
			{
				if ((state & (int) UISS.HIDEACCEL) != 0)
				{
					_hideAccel = true;
				}
			}
			else if (action == (int) UISA.CLEAR)
			{
				if ((state & (int) UISS.HIDEACCEL) != 0)
				{
					_hideAccel = false;
				}
			}

			base.WndProc(ref m);
		}

		private void WmEnable(ref Message m)
		{
			base.WndProc(ref m);

			this.Redraw();
		}

		private void WmMove(ref Message m)
		{
			base.WndProc(ref m);

			// A transparent renderer shows the background behind the control, which changes when
			// the control moves, so the whole control is repainted.
			if (_renderer.IsTransparent) this.Invalidate();
		}








		public override object Renderer
		{
			get { return _renderer; }
			set
			{
				// The cast throws InvalidCastException for any object that is not an
				// IGroupBoxRenderer; the typed copy spares a cast on every paint.
				_renderer = (IGroupBoxRenderer) value;
				base.Renderer = value;
			}
		}

		Control ITransparentControl.BackgroundControl
		{
			get { return _bkgrdControl; }
			set { _bkgrdControl = value; }
		}

		protected override void Dispose(bool disposing)
		{
			// The IsDisposed check keeps the font and the event handler from being released twice.
			if (disposing && !this.IsDisposed)
			{
				if (_font != null) _font.Dispose();

				// Control based events
				_control.FontChanged -= new EventHandler(control_FontChanged);

				_renderer = null;
				_control = null;
				_bkgrdControl = null;
			}

			base.Dispose(disposing);
		}

		private void OnPaint(GDISurface surface, RectangleX client, RectangleX clip)
		{
			GroupBoxStates gbState = _control.Enabled ? GroupBoxStates.Normal : GroupBoxStates.Disabled;

			GDIColor backColor = new GDIColor(_control.BackColor);

			// Transparent or the default Control colour means the box shows what is behind it: the
			// background control when its window exists and is visible, otherwise the parent.
			if (backColor.IsTransparent || backColor.ColorIndex == KnownColor.Control)
			{
				Control control = _control.Parent;

				if (_bkgrdControl != null && _bkgrdControl.IsHandleCreated && NativeMethods.IsWindowVisible(_bkgrdControl.Handle))
					control = _bkgrdControl;

				this.DrawParentBackground(surface, control, client, clip);
			}
			else if (backColor.IsSystemColor)
			{
				surface.FillRectangle(clip, ((IRendererContext) _renderer).GetSystemBrush(backColor.ColorIndex));
			}
			else
			{
				surface.FillRectangle(clip, backColor);
			}

			if (_control.BackgroundImage != null)
				SystemPaint.DrawBackgroundImage(surface, _control, client, clip, PointX.Empty);

			UInt32 drawFormat = NativeMethods.DT_SINGLELINE;

			// Prefixes are always drawn at design time; at run time they are hidden unless
			// keyboard cues are on.
			if (!this.DesignMode && !this.IsKeyboardCuesVisible())
				drawFormat |= NativeMethods.DT_HIDEPREFIX;

			GDIColor foreColor = new GDIColor(_control.ForeColor);
			_renderer.DrawGroupBox(surface, _control.Text, client, _font, drawFormat, foreColor, gbState, null);
		}

		internal void OnPaintParentBackground(PaintParentBkgrdEventArgs e)
		{
			RectangleX client = NativeHelper.GetClientRect(this.Handle);
			this.OnPaint(e.Surface, client, e.Clip);
		}


		private void control_FontChanged(Object sender, EventArgs e)
		{
			if (_font != null)
			{
				_font.Dispose();
				_font = null;
			}

			// The old font is disposed first; a new GDI font is built only for a non-default font.
			if (_control.Font != Control.DefaultFont)
				_font = new GDIFont(_control.Font);
		}

		private bool IsKeyboardCuesVisible()
		{
			// On the first call, either adopt the system setting that underlines access keys, or
			// ask the root window to hide focus and accelerators; the WM_UPDATEUISTATE that
			// Windows sends back then sets _hideAccel.
			if (_uiState == false)
			{
				if (SystemInformation.MenuAccessKeysUnderlined)
				{
					_hideAccel = false;
					_uiState = true;

					return true;
				}
				else
				{
					IntPtr hWnd = NativeMethods.GetAncestor(Handle, (uint) GA.ROOT);
					_uiState = true;

					NativeMethods.SendMessageW(hWnd, WM_CHANGEUISTATE,
						NativeHelper.MAKEINTPTR((int) UISA.SET, (int) (UISS.HIDEFOCUS | UISS.HIDEACCEL)), IntPtr.Zero);
				}
			}

			return !_hideAccel;
		}

		protected override void InitializeControl(IntPtr handle)
		{
			base.InitializeControl(handle);

			// Builds the cached font if FontChanged has not already done so, then repaints with
			// it.
			if (_font == null && _control.Font != Control.DefaultFont)
				_font = new GDIFont(_control.Font);

			this.Invalidate();
		}

		protected override void RestoreControl(IntPtr handle)
		{
			base.RestoreControl(handle);

			// The cached font is released on restore; InitializeControl rebuilds it when it is
			// needed again.
			if (_font != null)
			{
				_font.Dispose();
				_font = null;
			}

			this.Invalidate();
		}


	}
}
