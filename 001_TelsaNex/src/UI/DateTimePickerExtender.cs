/*
 * Takes over a WinForms DateTimePicker's window messages to draw a custom border and drop-down
 * button through a renderer, and swaps the calendar's system colors for the renderer's colors.
 * WndProc sends each message to a handler. On the first paint, InitializeLayout compares the
 * client and window sizes to pick one of two modes: when they differ, WM_NCPAINT draws the border
 * and only the button area is painted over the client; when they match, DrawControl draws border
 * and button inside the client area. Mouse handlers keep _mouseState and _hitCode up to date, and
 * GetButtonState and DrawButton read them to choose hot, pressed or normal drawing. The up-down
 * child handle is looked up at initialization or on a later child-create notification and reported
 * through ChildHandleCreated.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using TelsaNex.Drawing;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;

namespace TelsaNex.UI {

	internal sealed class DateTimePickerExtender : WinFormsExtenderControl, IChildHandle, IPaletteControl {

		/// <summary>
		/// Pixels trimmed from each side of the button rectangle before its background fill, and
		/// from the window rectangle when WM_NCPAINT clips out the interior.
		/// </summary>
		private const int DEFAULT_BORDER_SIZE = 2;
		/// <summary>
		/// The background fill also covers this many pixels left of the button, so the gap between
		/// the text and the button is repainted along with it.
		/// </summary>
		private const int BUTTON_LEFT_MARGIN = 6;
		private const int BUTTON_CLIENT_OFFSET = 2;

		private DateTimePicker					_control;
		private IDateTimePickerRenderer			_renderer;
		private ComboBoxLayout					_layout;
		private MouseState						_mouseState;
		private ComboBoxHitCode					_hitCode;
		/// <summary>
		/// Calendar colors captured at construction, in the order fore, month background, title
		/// back, title fore, trailing fore; UpdateControlColors and RestoreControlColors rely on
		/// this index order.
		/// </summary>
		private Color[]							_palette;
		private IntPtr							_upDownHWND;
		/// <summary>
		/// Set by InitializeLayout: true when the window has a frame outside the client area, which
		/// selects the non-client drawing path everywhere.
		/// </summary>
		private bool							_isNCpaint;
		private bool							_initialized;
		/// <summary>
		/// True while a TME_LEAVE request is outstanding, so TrackMouseEvent is called once per
		/// hover until WM_MOUSELEAVE clears it.
		/// </summary>
		private bool							_mouseTrack;

		public DateTimePickerExtender(DateTimePicker control) : base(control) {
			_control  = control;
			_layout   = new ComboBoxLayout();
			// The colors are captured here, before InitializeControl can replace system colors, so
			// RestoreControlColors can put back the originals.
			_palette  = new Color[5];
			_palette[0] = _control.CalendarForeColor;
			_palette[1] = _control.CalendarMonthBackground;
			_palette[2] = _control.CalendarTitleBackColor;
			_palette[3] = _control.CalendarTitleForeColor;
			_palette[4] = _control.CalendarTrailingForeColor;
		}

		protected override void WndProc(ref Message m) {
			// In design mode these focus and mouse messages skip the custom handlers and get only
			// default processing.
			if (DesignMode) {
				switch (m.Msg) {
					case Windows.WM_SETFOCUS:
					case Windows.WM_KILLFOCUS:
					case Windows.WM_MOUSEMOVE:
					case Windows.WM_LBUTTONDOWN:
					case Windows.WM_LBUTTONUP:
					case Windows.WM_LBUTTONDBLCLK:
					case Windows.WM_MOUSELEAVE:
						base.WndProc(ref m);
						return;
				}
			}
			switch (m.Msg) {
				case Windows.WM_PAINT:
					WmPaint(ref m);
					break;
				case Windows.WM_ERASEBKGND:
					WmEraseBkgrd(ref m);
					break;
				case Windows.WM_PRINTCLIENT:
					WmPrintClient(ref m);
					break;
				case Windows.WM_SIZE:
					WmSize(ref m);
					break;
				case Windows.WM_SETFOCUS:
					WmSetFocus(ref m);
					break;
				case Windows.WM_SETCURSOR:
					WmSetCursor(ref m);
					break;
				case Windows.WM_KILLFOCUS:
					WmKillFocus(ref m);
					break;
				case Windows.WM_MOUSEMOVE:
					WmMouseMove(ref m);
					break;
				case Windows.WM_MOUSELEAVE:
					WmMouseLeave(ref m);
					break;
				case Windows.WM_LBUTTONUP:
					WmLButtonUp(ref m);
					break;
				case Windows.WM_LBUTTONDOWN:
					WmLButtonDown(ref m);
					break;
				// A double-click is handled as a press, so the second click of a fast pair still
				// shows the button pressed.
				case Windows.WM_LBUTTONDBLCLK:
					WmLButtonDown(ref m);
					break;
				case Windows.WM_NCPAINT:
					WmNcPaint(ref m);
					break;
				case Windows.WM_PARENTNOTIFY:
					WmParentNotify(ref m);
					break;
				default:
					base.WndProc(ref m);
					break;
			}
		}

		/// <summary>
		/// The control paints first and the custom drawing goes over its output; passing
		/// IntPtr.Zero makes the draw methods get and release their own DC.
		/// </summary>
		private void WmPaint(ref Message m) {
			base.WndProc(ref m);
			if (!_initialized) InitializeLayout();
			if (_isNCpaint) DrawNonClientControl(IntPtr.Zero);
			else DrawControl(IntPtr.Zero);
		}

		private void WmEraseBkgrd(ref Message m) {
			IntPtr hDC  = m.WParam;
			NativeMethods.RECT r = NativeHelper.FromRectangle(_layout.Bounds);
			if (NativeMethods.IsWindowEnabled(m.HWnd)) {
				NativeMethods.FillRect(hDC, ref r, _renderer.DefaultWindowBrush.Handle);
			} else {
				NativeMethods.FillRect(hDC, ref r, _renderer.DisabledBkgrdBrush.Handle);
			}
			// Returning 1 reports the background as erased, so the default erase does not run.
			m.Result = new IntPtr(1);
		}

		/// <summary>
		/// WM_PRINTCLIENT carries the target DC in WParam, so printing into another DC gets the
		/// same custom drawing; with no DC nothing is drawn.
		/// </summary>
		private void WmPrintClient(ref Message m) {
			IntPtr hdc = m.WParam;
			if (hdc != IntPtr.Zero) {
				if (_isNCpaint) DrawNonClientControl(hdc);
				else DrawControl(hdc);
			}
			m.Result = IntPtr.Zero;
		}

		/// <summary>
		/// In framed mode the border is drawn into a cached window DC with the interior clipped
		/// out, so only the ring at the edge changes; without a frame the default non-client
		/// painting runs.
		/// </summary>
		private void WmNcPaint(ref Message m) {
			if (!_initialized) InitializeLayout();
			if (_isNCpaint) {
				IntPtr hDC  = NativeMethods.GetDCEx(m.HWnd, IntPtr.Zero, NativeMethods.DCX_WINDOW | NativeMethods.DCX_CACHE);
				RectangleX wrc = NativeHelper.GetWindowRect(m.HWnd);
				GDISurface gdi = _renderer.GetSurface(wrc.Size);
				gdi.Attach(hDC);
				RectangleX r = wrc;
				r.Deflate(DEFAULT_BORDER_SIZE);
				// A window too small to have an interior skips the exclusion.
				if (r.Width > 0 && r.Height > 0) {
					NativeMethods.ExcludeClipRect(hDC, r.Left, r.Top, r.Right, r.Bottom);
				}
				_renderer.DrawBorder(gdi, wrc, DateTimeStates.Normal);
				gdi.Detach(hDC);
				// The clip region is reset before the cached DC is released, since ExcludeClipRect
				// changed it.
				NativeMethods.SelectClipRgn(hDC, IntPtr.Zero);
				NativeMethods.ReleaseDC(m.HWnd, hDC);
				m.Result = IntPtr.Zero;
			} else {
				base.WndProc(ref m);
			}
		}

		/// <summary>
		/// A low word of WM_CREATE means a child window was just created. Until the up-down child
		/// is found the search repeats on each such notice; once a handle is stored, later notices
		/// do nothing.
		/// </summary>
		private void WmParentNotify(ref Message m) {
			base.WndProc(ref m);
			if (NativeHelper.LOWORD(m.WParam) == Windows.WM_CREATE) {
				if (_upDownHWND == IntPtr.Zero) {
					_upDownHWND = NativeMethods.FindWindowExW(m.HWnd, IntPtr.Zero, "msctls_updown32", IntPtr.Zero);
					if (_upDownHWND != IntPtr.Zero) {
						OnChildHandleCreated(this, new ChildHandleCreatedEventArgs(_upDownHWND));
					}
				}
			}
		}

		private void WmSize(ref Message m) {
			// The new client size packed in LParam becomes the layout rectangle before the base
			// handles the resize.
			_layout.PerformLayout(new RectangleX(NativeHelper.MAKEPOINTS(m.LParam)));
			base.WndProc(ref m);
		}

		private void WmMouseMove(ref Message m) {
			base.WndProc(ref m);
			InvalidateClient();
			if (!_control.ShowUpDown) {
				PointX pt = NativeHelper.MAKEPOINTS(m.LParam);
				ComboBoxHitCode hitCode = _layout.HitTest(pt);
				// Any move over the control marks it hot unless a state is already set.
				if (_mouseState == MouseState.None) _mouseState = MouseState.Hot;
				if (!_mouseTrack) {
					TrackMouseEvent(Windows.TME_LEAVE);
					_mouseTrack = true;
				}
				// The button is redrawn hot only when the pointer enters it; moving to another
				// region just records the new code, and InvalidateClient handles the repaint.
				if (hitCode != _hitCode) {
					if (hitCode == ComboBoxHitCode.Button)
						DrawButton(DateTimeButtonStates.Hot);
					_hitCode = hitCode;
				}
			}
		}

		private void WmLButtonDown(ref Message m) {
			base.WndProc(ref m);
			InvalidateClient();
			if (!_control.ShowUpDown) {
				PointX pt = NativeHelper.MAKEPOINTS(m.LParam);
				_hitCode = _layout.HitTest(pt);
				if (_hitCode == ComboBoxHitCode.Button) {
					// On Vista and later a press on the button always counts as pressed. On older
					// systems the live left-button state from Control.MouseButtons decides, and
					// the state resets to None if the button is already up.
					if (Platform.IsWinVistaPlus) {
						_mouseState |= MouseState.Pressed;
						DrawButton(DateTimeButtonStates.Pressed);	
					} else {
						if ((Control.MouseButtons & MouseButtons.Left) != 0)
							_mouseState |= MouseState.Pressed;
						else 
							_mouseState = MouseState.None;
						DrawButton(((_mouseState & MouseState.Pressed) != 0 ? DateTimeButtonStates.Pressed : DateTimeButtonStates.Normal));
					}
				}
			}
		}

		private void WmLButtonUp(ref Message m) {
			base.WndProc(ref m);
			InvalidateClient();
			if (!_control.ShowUpDown) {
				PointX pt = NativeHelper.MAKEPOINTS(m.LParam);
				_hitCode = _layout.HitTest(pt);
				if (_hitCode == ComboBoxHitCode.Button) {
					// Only the Pressed bit is cleared, so the control stays hot while the pointer
					// remains over it.
					_mouseState &= ~MouseState.Pressed;
					DrawButton(DateTimeButtonStates.Normal);				
				}
			}
		}

		private void WmMouseLeave(ref Message m) {
			base.WndProc(ref m);
			if (!_control.ShowUpDown) {
				// A full reset also clears _mouseTrack, so the next move requests leave tracking
				// again.
				_mouseState = MouseState.None;
				_mouseTrack = false;
				DrawButton(DateTimeButtonStates.Normal);
				_hitCode = ComboBoxHitCode.NoWhere;
			}
		}

		private void WmSetCursor(ref Message m) {
			base.WndProc(ref m);
			// In framed mode each cursor message over the button repaints the button area.
			if (_isNCpaint && _hitCode == ComboBoxHitCode.Button) {
				InvalidateClient();
			}
		}

		private void WmSetFocus(ref Message m) {
			base.WndProc(ref m);
			InvalidateClient();
		}

		private void WmKillFocus(ref Message m) {
			base.WndProc(ref m);
			InvalidateClient();
		}

		#region [====== Public Members ======]

		/// <summary>
		/// The setter casts, so a value that does not implement IDateTimePickerRenderer throws
		/// InvalidCastException before the base sees it.
		/// </summary>
		public override object Renderer {
			get {
				return _renderer;
			}
			set {
				_renderer = (IDateTimePickerRenderer)value;
				base.Renderer = value;
			}
		}

		/// <summary>
		/// When extended, this repaints the frame in framed mode, reapplies renderer colors, and
		/// posts WM_SYSCOLORCHANGE so the native control handles a color change after the update.
		/// </summary>
		public override void Refresh() {
			base.Refresh();
			if (IsExtended) {
				if (_isNCpaint) InvalidateFrame();
				UpdateControlColors();
				NativeMethods.PostMessageW(Handle, Windows.WM_SYSCOLORCHANGE, 0, 0);
			}
		}

		void IPaletteControl.UpdateControlColors() {
			UpdateControlColors();
		}

		void IPaletteControl.RestoreControlColors() {
			RestoreControlColors();
		}

		#endregion [====== Public Members ======]

		#region [====== Event Members ======]

		public event ChildHandleCreatedEventHandler ChildHandleCreated;

		#endregion [====== Event Members ======]

		#region [====== Protected Members ======]

		/// <summary>
		/// IntPtr.Zero until the up-down child window has been found.
		/// </summary>
		public IntPtr ChildHandle {
			get {
				return _upDownHWND;
			}
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (!IsDisposed) {
					ChildHandleCreated = null;
					_palette = null;
					_renderer = null;
					_control = null;
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Order: find the up-down child, apply renderer colors, update visual styles when themed,
		/// post the color change, then redraw with RDW_FRAME so the border repaints as well.
		/// </summary>
		protected override void InitializeControl(IntPtr handle) {
			base.InitializeControl(handle);
			_upDownHWND = NativeMethods.FindWindowExW(handle, IntPtr.Zero, "msctls_updown32", IntPtr.Zero);
			if (_upDownHWND != IntPtr.Zero) {
				OnChildHandleCreated(this, new ChildHandleCreatedEventArgs(_upDownHWND));
			}
			UpdateControlColors();
			if (Platform.IsAppThemed) UpdateVisualStyles(false);
			NativeMethods.PostMessageW(Handle, Windows.WM_SYSCOLORCHANGE, 0, 0);
			NativeMethods.RedrawWindow(handle, IntPtr.Zero, IntPtr.Zero, NativeMethods.RDW_INVALIDATE | NativeMethods.RDW_ERASE | NativeMethods.RDW_FRAME);
		}

		/// <summary>
		/// The reverse of InitializeControl: original colors back, visual styles restored, full
		/// redraw including the frame.
		/// </summary>
		protected override void RestoreControl(IntPtr handle) {
			base.RestoreControl(handle);
			RestoreControlColors();
			if (Platform.IsAppThemed) UpdateVisualStyles(true);
			NativeMethods.RedrawWindow(handle, IntPtr.Zero, IntPtr.Zero, NativeMethods.RDW_INVALIDATE | NativeMethods.RDW_ERASE | NativeMethods.RDW_FRAME);
		}

		#endregion [====== Protected Members ======]

		#region [====== Private Members ======]

		/// <summary>
		/// Example: a 120x24 window with a 116x20 client gives _isNCpaint true and a border size of
		/// 0, since WM_NCPAINT draws the frame. Equal sizes take the renderer's border size. The
		/// button is as wide as a vertical scroll bar unless ShowUpDown is set, which makes it 0.
		/// </summary>
		private void InitializeLayout() {
			
			RectangleX crc = NativeHelper.GetClientRect(Handle);
			RectangleX wrc = NativeHelper.GetWindowRect(Handle);
			
			_isNCpaint = crc.Size != wrc.Size;

			if (!_control.ShowUpDown) {
				_layout.ButtonWidth = SystemInformation.VerticalScrollBarWidth;
			} else {
				_layout.ButtonWidth = 0;
			}
			
			if (!_isNCpaint) {
				_layout.BorderSize = _renderer.BorderSize;
			} else {
				_layout.BorderSize = 0;
			}

			_layout.PerformLayout(crc);
			_initialized = true;
		}

		private void UpdateControlColors() {
			// Only entries captured as system colors are mapped through the renderer; explicit
			// colors stay. Any exception except ThreadAbortException ends the update silently and
			// leaves later entries unchanged.
			if (_renderer.OverrideControlColors) {
				try {
					if (_palette[0].IsSystemColor)
						_control.CalendarForeColor = _renderer.GetSystemColor(_palette[0].ToKnownColor()).ToColor();
					if (_palette[1].IsSystemColor)
						_control.CalendarMonthBackground = _renderer.GetSystemColor(_palette[1].ToKnownColor()).ToColor();
					if (_palette[2].IsSystemColor)
						_control.CalendarTitleBackColor = _renderer.GetSystemColor(_palette[2].ToKnownColor()).ToColor();
					if (_palette[3].IsSystemColor)
						_control.CalendarTitleForeColor = _renderer.GetSystemColor(_palette[3].ToKnownColor()).ToColor();
					if (_palette[4].IsSystemColor)
						_control.CalendarTrailingForeColor = _renderer.GetSystemColor(_palette[4].ToKnownColor()).ToColor();
				} catch (ThreadAbortException) {
					throw;
				} catch {
				}
			}
		}

		private void RestoreControlColors() {
			// All five captured colors are written back, whether or not they were system colors.
			if (_renderer.OverrideControlColors) {
				try {
					_control.CalendarForeColor = _palette[0];
					_control.CalendarMonthBackground = _palette[1];
					_control.CalendarTitleBackColor = _palette[2];
					_control.CalendarTitleForeColor = _palette[3];
					_control.CalendarTrailingForeColor = _palette[4];
				} catch (ThreadAbortException) {
					throw;
				} catch {
				}
			}
		}

		private void OnChildHandleCreated(object sender, ChildHandleCreatedEventArgs e) {
			if (ChildHandleCreated != null) ChildHandleCreated(sender, e);
		}

		/// <summary>
		/// In framed mode only the button rectangle, widened 6 pixels left (Left 100 becomes 94),
		/// is invalidated. Otherwise the whole window is validated first, dropping any pending
		/// update region, and the client rectangle shrunk by 1 pixel is invalidated without
		/// erasing.
		/// </summary>
		private void InvalidateClient() {
			NativeMethods.RECT clientRect = new NativeMethods.RECT();
			if (_isNCpaint) {
				RectangleX r = _layout.Button;
				r.Left -= BUTTON_LEFT_MARGIN;
				clientRect = NativeHelper.FromRectangle(r);
			} else {
				NativeMethods.ValidateRect(Handle, IntPtr.Zero);
				RectangleX r = _layout.ClientRectangle;
				r.Deflate(1, 1);
				clientRect = NativeHelper.FromRectangle(r);
			}
			NativeMethods.InvalidateRect(Handle, ref clientRect, false);
		}

		/// <summary>
		/// Draws into an off-screen surface the size of the layout bounds, then blits it. The
		/// layout's client rectangle is excluded from the DC clip, so the blit leaves that area as
		/// the control painted it. The button background is filled twice: deflated, then shifted 6
		/// pixels left (X 102 then 96), before the button is drawn over the full rectangle. The DC
		/// is released only if it was obtained here.
		/// </summary>
		private void DrawControl(IntPtr handle) {
			IntPtr hDC = handle;
			if (hDC == IntPtr.Zero)
				hDC = NativeMethods.GetDC(Handle);
			GDISurface gdi = _renderer.GetSurface(_layout.Bounds.Size);
			NativeMethods.ExcludeClipRect(hDC, _layout.ClientRectangle.Left, _layout.ClientRectangle.Top, _layout.ClientRectangle.Right, _layout.ClientRectangle.Bottom);
			DateTimeButtonStates buttonState = GetButtonState();
			_renderer.DrawBorder(gdi, _layout.Bounds, (buttonState == DateTimeButtonStates.Disabled ? DateTimeStates.Disabled : DateTimeStates.Normal));
			if (!_control.ShowUpDown) {
				GDIBrush brush = (buttonState == DateTimeButtonStates.Disabled ? 
					_renderer.DefaultBkgrdBrush : _renderer.DefaultWindowBrush);
				RectangleX r = _layout.Button;
				r.Deflate(DEFAULT_BORDER_SIZE);
				gdi.FillRectangle(r, brush);
				r.X -= BUTTON_LEFT_MARGIN;
				gdi.FillRectangle(r, brush);
				_renderer.DrawDropDownButton(gdi, _layout.Button, buttonState);
			}
			gdi.BitBlt(hDC);
			NativeMethods.SelectClipRgn(hDC, IntPtr.Zero);
			if (handle == IntPtr.Zero)
				NativeMethods.ReleaseDC(Handle, hDC);
		}
		
		/// <summary>
		/// Draws straight onto the DC through Attach, with no blit. The fill covers the button
		/// rectangle extended 6 pixels left, and the button is then drawn on the unextended
		/// rectangle.
		/// </summary>
		private void DrawNonClientControl(IntPtr handle) {
			IntPtr hDC = handle;
			if (hDC == IntPtr.Zero)
				hDC = NativeMethods.GetDC(Handle);
			if (!_control.ShowUpDown) {
				GDISurface gdi = _renderer.GetSurface(_layout.Bounds.Size);
				gdi.Attach(hDC);
				DateTimeButtonStates buttonState = GetButtonState();
				GDIBrush brush = (buttonState == DateTimeButtonStates.Disabled ? 
					_renderer.DefaultBkgrdBrush : _renderer.DefaultWindowBrush);
				RectangleX r = _layout.Button;
				r.Left -= BUTTON_LEFT_MARGIN;
				gdi.FillRectangle(r, brush);
				r = _layout.Button;
				_renderer.DrawDropDownButton(gdi, r, buttonState);
				gdi.Detach(hDC);
			}
			if (handle == IntPtr.Zero)
				NativeMethods.ReleaseDC(Handle, hDC);
		}

		/// <summary>
		/// Uses the fill geometry of the matching mode, but the caller's state, not GetButtonState,
		/// decides how the button looks.
		/// </summary>
		private void DrawButton(DateTimeButtonStates state) {
			IntPtr hDC  = NativeMethods.GetDC(Handle);
			GDISurface gdi = _renderer.GetSurface(_layout.Bounds.Size);
			gdi.Attach(hDC);
			GDIBrush brush = (state == DateTimeButtonStates.Disabled ? _renderer.DefaultBkgrdBrush :_renderer.DefaultWindowBrush);
			if (!_isNCpaint) {
				RectangleX fr = _layout.Button;
				fr.Deflate(DEFAULT_BORDER_SIZE);
				gdi.FillRectangle(fr, brush);
				fr.X -= BUTTON_LEFT_MARGIN;
				gdi.FillRectangle(fr, brush);
			} else {
				RectangleX fr = _layout.Button;
				fr.Left -= BUTTON_LEFT_MARGIN;
				gdi.FillRectangle(fr, brush);
				fr.Left += BUTTON_LEFT_MARGIN;
			}
			_renderer.DrawDropDownButton(gdi, _layout.Button, state);
			gdi.Detach(hDC);
			NativeMethods.ReleaseDC(Handle, hDC);
		}

		/// <summary>
		/// Priority is disabled, then pressed, then hot; for example, Hot|Pressed gives Pressed.
		/// </summary>
		private DateTimeButtonStates GetButtonState() {
			DateTimeButtonStates buttonState;
			if (!_control.Enabled) {
				buttonState = DateTimeButtonStates.Disabled;
			} else if ((_mouseState & MouseState.Pressed) != 0) {
				buttonState = DateTimeButtonStates.Pressed;
			} else if ((_mouseState & MouseState.Hot) != 0) {
				buttonState = DateTimeButtonStates.Hot;
			} else {
				buttonState = DateTimeButtonStates.Normal;
			}
			return buttonState;
		}
		#endregion [====== Private Members ======]
	}
}
