/*
 * Replaces the drawing of a Windows Forms Button with themed drawing by intercepting its window
 * messages. WndProc routes paint and print-client messages to OnPaint, which draws into an
 * off-screen surface from the renderer and then copies it onto the window's device context. Focus,
 * mouse, enable and UI-state messages update the fields (_mouseState, _focused, _hideAccel,
 * _hideFocus, _default) that OnPaint reads to pick the button state, focus rectangle and underline
 * display. Renderer must be set before any message arrives, because painting, moving and the
 * flat-style check all dereference _renderer. InitializeControl and RestoreControl form a pair:
 * the first creates the font unless FontChanged already did and applies the flat colour override, and the second releases the
 * font and puts the saved colours back.
 */
using System;
using System.Drawing;
using System.Security.Permissions;
using System.Windows.Forms;

using TelsaNex.Drawing;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
	internal sealed class ButtonExtender : WinFormsExtenderControl, ITransparentControl
	{
		const int BUTTON_BACKGROUND_MARGIN = 3;
		/// <summary>
		/// Private message handled by SmNotifyDefaultBtn; once received, the button draws as
		/// defaulted from then on, because nothing in this class resets _default.
		/// </summary>
		const int BM_SMN_DEFBTNNOTIFY = 0x3913;

		private Button _control;
		private Control _bkgrdControl;
		private IButtonRenderer _renderer;
		/// <summary>
		/// Flag set: Hot and Pressed can be combined, and None means the pointer is outside the
		/// button.
		/// </summary>
		private MouseState _mouseState;
		/// <summary>
		/// Stays null while the control uses Control.DefaultFont, in which case null is what gets
		/// passed to the renderer.
		/// </summary>
		private GDIFont _font;
		/// <summary>
		/// Cached result of FindForm, cleared when the parent changes so that IsDefaultButton looks
		/// it up again.
		/// </summary>
		private Form _form;
		/// <summary>
		/// The three fields hold the FlatAppearance colours from before the override, so
		/// RestoreFlatStyleColors can put them back.
		/// </summary>
		private Color _borderColor;
		private Color _mouseDownColor;
		private Color _mouseOverColor;
		private bool _flatColorsSaved;
		private bool _hideAccel;
		private bool _hideFocus;
		/// <summary>
		/// Becomes true after IsKeyboardCuesVisible has done its one-time check, so the root window
		/// receives the UI-state request at most once.
		/// </summary>
		private bool _uiState;
		private bool _focused;
		private bool _default;
		/// <summary>
		/// True while a leave notification is requested; this keeps TrackMouseEvent to one call per
		/// entry of the pointer.
		/// </summary>
		private bool _mouseTrack;


		public ButtonExtender(Button control)
			: base(control)
		{
			_hideAccel = true;
			_hideFocus = false;
			_control = control;
			_control.FontChanged += new EventHandler(control_FontChanged);
			_control.ParentChanged += new EventHandler(control_ParentChanged);
		}

		#region Public properties

		public override object Renderer
		{
			get { return _renderer; }
			set
			{
				// The cast throws InvalidCastException for a value that is not an IButtonRenderer,
				// while null passes through.
				_renderer = (IButtonRenderer)value;
				base.Renderer = value;
			}
		}

		#endregion

		#region Public methods

		public override void Refresh()
		{
			base.Refresh();

			if (IsExtended)
			{
				UpdateFlatStyleColors();
			}
		}

		#endregion

		#region ITransparentControl implementation

		/// <summary>
		/// When this control has a handle and is visible, OnPaint paints its background behind the
		/// button in place of the parent's.
		/// </summary>
		Control ITransparentControl.BackgroundControl
		{
			get { return _bkgrdControl; }
			set { _bkgrdControl = value; }
		}

		#endregion

		#region Protected methods

		protected override void WndProc(ref Message m)
		{
			// In design mode, focus and mouse messages skip the state tracking and go straight to
			// the base handler, so the designer never shows hover or pressed looks; paint messages
			// still fall through to the themed drawing below.
			if (this.DesignMode)
			{
				switch (m.Msg)
				{
					case NativeMethods.WM_SETFOCUS:
					case NativeMethods.WM_KILLFOCUS:
					case NativeMethods.BM_SETSTATE:
					case NativeMethods.WM_MOUSEMOVE:
					case NativeMethods.WM_LBUTTONDOWN:
					case NativeMethods.WM_LBUTTONUP:
					case NativeMethods.WM_LBUTTONDBLCLK:
					case NativeMethods.WM_MOUSELEAVE:
						base.WndProc(ref m);
						return;
				}
			}

			// Handled messages return without reaching the final base call, so each handler
			// decides for itself whether the base processing runs.
			switch (m.Msg)
			{
				case NativeMethods.WM_PAINT:
					WmPaint(ref m);
					return;
				case NativeMethods.WM_PRINTCLIENT:
					WmPrintClient(ref m);
					return;
				case NativeMethods.WM_ERASEBKGND:
					WmEraseBkgrd(ref m);
					return;
				case NativeMethods.WM_SETFOCUS:
					WmSetFocus(ref m);
					return;
				case NativeMethods.WM_KILLFOCUS:
					WmKillFocus(ref m);
					return;
				case NativeMethods.BM_SETSTATE:
					BmSetState(ref m);
					return;
				case NativeMethods.WM_MOVE:
					WmMove(ref m);
					return;
				case NativeMethods.WM_ENABLE:
					WmEnable(ref m);
					return;
				case NativeMethods.WM_MOUSEMOVE:
					WmMouseMove(ref m);
					return;
				case NativeMethods.WM_MOUSELEAVE:
					WmMouseLeave(ref m);
					return;
				case NativeMethods.WM_UPDATEUISTATE:
					WmUpdateUIState(ref m);
					return;
				case NativeMethods.WM_LBUTTONUP:
					WmLButtonUp(ref m);
					return;
				case NativeMethods.WM_LBUTTONDOWN:
					WmLButtonDown(ref m);
					return;
				// A double-click is handled as a press, so a quick second click still draws as
				// pressed.
				case NativeMethods.WM_LBUTTONDBLCLK:
					WmLButtonDown(ref m);
					return;
				case BM_SMN_DEFBTNNOTIFY:
					SmNotifyDefaultBtn(ref m);
					return;
			}

			base.WndProc(ref m);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && !this.IsDisposed)
			{
				if (_font != null)
				{
					_font.Dispose();
				}

				// Removing a new delegate instance works because delegates compare equal when
				// their target and method match.
				_control.FontChanged -= new EventHandler(control_FontChanged);
				_control.ParentChanged -= new EventHandler(control_ParentChanged);

				_renderer = null;
				_font = null;
				_form = null;
				_bkgrdControl = null;
				_control = null;
			}

			base.Dispose(disposing);
		}

		#endregion

		#region Private methods - Event handling

		private void control_ParentChanged(object sender, EventArgs e)
		{
			_form = null;
			Redraw();
		}

		private void control_FontChanged(object sender, EventArgs e)
		{
			if (_font != null)
			{
				_font.Dispose();
				_font = null;
			}

			// A separate GDI font is created only when the font differs from Control.DefaultFont;
			// otherwise _font stays null.
			if (_control.Font != Control.DefaultFont)
			{
				_font = new GDIFont(_control.Font);
			}
		}

		#endregion

		#region Private methods - Message handling

		/// <summary>
		/// Three paths are possible. Flat styles leave painting to the default procedure. A device
		/// context in WParam gets the whole client area. Otherwise BeginPaint supplies the invalid
		/// rectangle, the drawing is clipped to it on a client-sized surface, and only that
		/// rectangle is copied to the window.
		/// </summary>
		private void WmPaint(ref Message m)
		{
			if (IsFlatStylesEnabled())
			{
				DefWndProc(ref m);
			}
			else if (m.WParam != IntPtr.Zero)
			{
				WmPaint(m.WParam);
			}
			else
			{
				NativeMethods.PAINTSTRUCT ps;

				IntPtr hDC = NativeMethods.BeginPaint(m.HWnd, out ps);

				RectangleX paintRect = NativeHelper.ToRectangle(ps.rcPaint);

				// An empty invalid rectangle skips drawing, but EndPaint below still runs so that
				// BeginPaint is always paired with it.
				if (paintRect.IsValid)
				{
					RectangleX clRect = NativeHelper.GetClientRect(m.HWnd);
					GDISurface tmpSurface = _renderer.GetSurface(clRect.Size);

					tmpSurface.SelectClip(paintRect);

					OnPaint(tmpSurface, clRect, paintRect);

					tmpSurface.BitBlt(hDC, paintRect);
				}

				NativeMethods.EndPaint(m.HWnd, ref ps);

				if (this.DesignOverlay != null)
				{
					DesignOverlay.InvalidateOverlays(paintRect);
				}

				// With CustomPaint set, the default paint handling also runs after the themed
				// drawing.
				if (this.CustomPaint)
				{
					DefWndProc(ref m);
				}
			}

			m.Result = IntPtr.Zero;
		}

		/// <summary>
		/// Draws the whole client area into the device context passed in WParam; a zero handle
		/// draws nothing but is still reported as handled.
		/// </summary>
		private void WmPrintClient(ref Message m)
		{
			IntPtr hDC = m.WParam;

			if (hDC != IntPtr.Zero)
			{
				WmPaint(hDC);
			}

			m.Result = IntPtr.Zero;
		}

		/// <summary>
		/// No clipping is applied here: the full client rectangle is drawn and then copied.
		/// </summary>
		private void WmPaint(IntPtr hDC)
		{
			RectangleX clRect = NativeHelper.GetClientRect(this.Handle);
			GDISurface tmpSurface = _renderer.GetSurface(clRect.Size);

			OnPaint(tmpSurface, clRect, clRect);

			tmpSurface.BitBlt(hDC, clRect);
		}

		private void WmEraseBkgrd(ref Message m)
		{
			// Returning 1 reports the background as erased, which avoids a separate erase; OnPaint
			// fills the background itself.
			m.Result = (IntPtr)1;
		}

		/// <summary>
		/// The low word of WParam is the action and the high word holds the flags. For example,
		/// UIS_CLEAR with UISF_HIDEFOCUS clears _hideFocus so the focus rectangle is drawn. Flags
		/// whose action is neither UIS_SET nor UIS_CLEAR leave both fields unchanged.
		/// </summary>
		private void WmUpdateUIState(ref Message m)
		{
			int uiActions = NativeHelper.LOWORD(m.WParam);
			int uiState = NativeHelper.HIWORD(m.WParam);

			if (uiActions == NativeMethods.UIS_SET)
			{
				if ((uiState & NativeMethods.UISF_HIDEACCEL) != 0)
				{
					_hideAccel = true;
				}

				if ((uiState & NativeMethods.UISF_HIDEFOCUS) != 0)
				{
					_hideFocus = true;
				}
			}
			else if (uiActions == NativeMethods.UIS_CLEAR)
			{
				if ((uiState & NativeMethods.UISF_HIDEACCEL) != 0)
				{
					_hideAccel = false;
				}

				if ((uiState & NativeMethods.UISF_HIDEFOCUS) != 0)
				{
					_hideFocus = false;
				}
			}

			base.WndProc(ref m);
		}

		private void WmEnable(ref Message m)
		{
			base.WndProc(ref m);
			// The redraw is needed because enabling or disabling switches OnPaint into or out of
			// the Disabled state.
			Redraw();
		}

		private void BmSetState(ref Message m)
		{
			base.WndProc(ref m);

			if (NativeHelper.TOINT32(m.WParam) == NativeMethods.TRUE)
			{
				_mouseState |= MouseState.Pressed;
			}
			else
			{
				_mouseState &= ~MouseState.Pressed;
			}

			Redraw();
		}

		private void WmSetFocus(ref Message m)
		{
			base.WndProc(ref m);
			_focused = true;

			if (_hideFocus)
			{
				Redraw();
			}
		}

		private void WmKillFocus(ref Message m)
		{
			base.WndProc(ref m);
			_focused = false;
			// Losing focus always repaints, because _focused affects both the focus rectangle and
			// the defaulted look chosen in IsDefaultButton.
			Invalidate();

			if (_hideFocus)
			{
				Redraw();
			}
		}

		private void WmMove(ref Message m)
		{
			base.WndProc(ref m);

			// A transparent renderer shows the background behind the button, which changes when
			// the button moves.
			if (_renderer.IsTransparent)
			{
				Invalidate();
			}
		}

		private void WmLButtonDown(ref Message m)
		{
			// The pressed flag is set and the repaint is queued before the base handler runs its
			// own click processing.
			_mouseState |= MouseState.Pressed;
			Invalidate();
			base.WndProc(ref m);
		}

		private void WmLButtonUp(ref Message m)
		{
			_mouseState &= ~MouseState.Pressed;
			Invalidate();
			base.WndProc(ref m);
		}

		private void WmMouseMove(ref Message m)
		{
			base.WndProc(ref m);

			// Only the first move after None changes the state, so later moves cause no repaint.
			// If the left button is already held on entry (MK_LBUTTON), the button draws as
			// pressed.
			if (_mouseState == MouseState.None)
			{
				_mouseState = MouseState.Hot;

				if ((NativeHelper.TOINT32(m.WParam) & NativeMethods.MK_LBUTTON) != 0)
				{
					_mouseState |= MouseState.Pressed;
				}

				Invalidate();
			}

			if (!_mouseTrack)
			{
				// Asks for a WM_MOUSELEAVE; WmMouseLeave clears _mouseTrack so the next entry
				// requests it again.
				TrackMouseEvent(NativeMethods.TME_LEAVE);
				_mouseTrack = true;
			}
		}

		private void WmMouseLeave(ref Message m)
		{
			base.WndProc(ref m);

			// Clearing every flag, Pressed included, means a button dragged off while held draws
			// as normal.
			_mouseState = MouseState.None;
			_mouseTrack = false;
			Invalidate();
		}

		private void SmNotifyDefaultBtn(ref Message m)
		{
			_default = true;
		}

		#endregion

		#region Private methods - Painting

		/// <summary>
		/// States are chosen in priority order Disabled, Pressed, Hot, Defaulted, Normal; for
		/// example, an enabled button with Hot and Pressed draws as Pressed. The background comes
		/// first, then the button face, the background image, padding, image and text, and last the
		/// focus rectangle.
		/// </summary>
		private void OnPaint(GDISurface surface, RectangleX bounds, RectangleX clip)
		{
			VisualStyles.ButtonStates ps;

			bool isEnabled = _control.Enabled;

			if (!isEnabled)
			{
				ps = VisualStyles.ButtonStates.Disabled;
			}
			else if ((_mouseState & MouseState.Pressed) != 0)
			{
				ps = VisualStyles.ButtonStates.Pressed;
			}
			else if ((_mouseState & MouseState.Hot) != 0)
			{
				ps = VisualStyles.ButtonStates.Hot;
			}
			else if (IsDefaultButton())
			{
				ps = VisualStyles.ButtonStates.Defaulted;
			}
			else
			{
				ps = VisualStyles.ButtonStates.Normal;
			}

			GDIColor backColor = new GDIColor(_control.BackColor);

			// A transparent back colour or the Control system colour shows the background control
			// behind the button. Any other system colour uses the renderer's brush for it, and any
			// other colour is filled as a plain colour.
			if (backColor.IsTransparent || backColor.ColorIndex == KnownColor.Control)
			{
				Control bkgrdControl = _control.Parent;

				if (_bkgrdControl != null && _bkgrdControl.IsHandleCreated && NativeMethods.IsWindowVisible(_bkgrdControl.Handle))
				{
					bkgrdControl = _bkgrdControl;
				}

				DrawParentBackground(surface, bkgrdControl, bounds, clip);
			}
			else if (backColor.IsSystemColor)
			{
				surface.FillRectangle(clip, _renderer.GetSystemBrush(backColor.ColorIndex));
			}
			else
			{
				surface.FillRectangle(clip, backColor);
			}

			_renderer.DrawButton(surface, bounds, ps);

			if (_control.BackgroundImage != null)
			{
				RectangleX imageBounds = bounds;

				// The image area is inset by 4 pixels on every side. Stretch fills that inset
				// area, while other layouts are placed against the full bounds but are still
				// clipped to the inset.
				imageBounds.Deflate(4);
				surface.IntersectClip(imageBounds);

				if (_control.BackgroundImageLayout == ImageLayout.Stretch)
				{
					SystemPaint.DrawBackgroundImage(surface, _control, imageBounds, clip, PointX.Empty);
				}
				else
				{
					SystemPaint.DrawBackgroundImage(surface, _control, bounds, clip, PointX.Empty);
				}

				surface.SelectClip(surface.Clip);
			}

			Padding padding = _control.Padding;

			// Padding.All is -1 when the sides differ, so a positive value deflates evenly and -1
			// deflates each side. For example, Padding(2,4,2,4) deflates 2 left, 4 top, 2 right
			// and 4 bottom.
			if (padding.All != 0)
			{
				if (padding.All > 0)
				{
					bounds.Deflate(padding.All);
				}
				else
				{
					bounds.Deflate(padding.Left, padding.Top, padding.Right, padding.Bottom);
				}
			}

			uint format = NativeMethods.DT_EDITCONTROL | NativeMethods.DT_WORDBREAK;

			if (_control.AutoEllipsis)
			{
				format |= NativeMethods.DT_END_ELLIPSIS;
			}

			// Without mnemonics, ampersands show as literal text. In design mode, underlines are
			// never hidden.
			if (!_control.UseMnemonic)
			{
				format |= NativeMethods.DT_NOPREFIX;
			}
			else if (!this.DesignMode)
			{
				format |= IsKeyboardCuesVisible() ? 0 : NativeMethods.DT_HIDEPREFIX;
			}

			// DrawImage can shrink textBounds through the ref argument to make room for the image,
			// following TextImageRelation. It also returns alignment flags, which are OR'd into
			// format.
			RectangleX textBounds = bounds;

			if (_control.Image != null)
			{
				format |= _renderer.DrawImage(surface, _control.Image, bounds, _control.ImageAlign, _control.Text,
					_font, _control.TextAlign, ref textBounds, _control.TextImageRelation, isEnabled && ps != VisualStyles.ButtonStates.Disabled);
			}
			else
			{
				format |= SystemPaint.GetFormatAlignment(_control.TextAlign);
			}

			GDIColor foreColor = new GDIColor(_control.ForeColor);

			_renderer.DrawText(surface, _control.Text, textBounds, _font, format, foreColor, ps);

			// The focus rectangle follows the text bounds and is drawn only when the button is
			// focused, enabled and focus cues are not hidden.
			if (_focused && !_hideFocus && isEnabled)
			{
				_renderer.DrawFocusRectangle(surface, _control.Text, textBounds, _font, format);
			}
		}

		#endregion

		#region Private methods - Check

		private bool IsKeyboardCuesVisible()
		{
			// On the first call, if the system always underlines access keys, both hide flags are
			// cleared. Otherwise the root window is asked for UIS_SET, and the resulting
			// WM_UPDATEUISTATE updates the flags through WmUpdateUIState.
			if (!_uiState)
			{
				if (SystemInformation.MenuAccessKeysUnderlined)
				{
					_hideAccel = false;
					_hideFocus = false;

					_uiState = true;
					return true;
				}

				// System displays focus rectangles and accelerators based on need,
				// force display of these items on this control regardless of need
				// by sending WM_CHANGEUISTATE message to the forms window with
				// UIS_SET action.
				IntPtr hWnd = NativeMethods.GetAncestor(this.Handle, NativeMethods.GA_ROOT);

				// The flag is set before the synchronous send, so nested calls during that send do
				// not send the message again.
				_uiState = true;
				NativeMethods.SendMessageW(hWnd, NativeMethods.WM_CHANGEUISTATE, NativeHelper.MAKEINTPTR(NativeMethods.UIS_SET, NativeMethods.UISF_HIDEACCEL |
					NativeMethods.UISF_HIDEFOCUS), IntPtr.Zero);
			}

			return !_hideAccel;
		}

		private bool IsDefaultButton()
		{
			// Being focused or having received the notification is enough. Otherwise the button
			// counts only when it is the form's AcceptButton and the active control is not a
			// Button. For example, focus in a TextBox draws it as defaulted, but focus on another
			// Button does not.
			if (_focused || _default)
			{
				return true;
			}
			else
			{
				if (_form == null)
				{
					_form = _control.FindForm();
				}

				if (_form != null)
				{
					if (_form.AcceptButton == _control && !(_form.ActiveControl is Button))
					{
						return true;
					}
					else
					{
						return false;
					}
				}
				else
				{
					return false;
				}
			}
		}

		private bool IsFlatStylesEnabled()
		{
			// FlatStyle orders Flat and Popup below Standard, so only those two styles count.
			return _renderer.EnableFlatStyles && _control.FlatStyle < FlatStyle.Standard;
		}

		#endregion

		#region Private methods - Initialize/Restore

		protected override void InitializeControl(IntPtr handle)
		{
			base.InitializeControl(handle);

			if (_font == null && _control.Font != Control.DefaultFont)
			{
				_font = new GDIFont(_control.Font);
			}

			// Seeds _focused from the control, because focus may have been set before the handle
			// was taken over.
			_focused = _control.Focused;

			UpdateFlatStyleColors();

			Invalidate();
		}

		protected override void RestoreControl(IntPtr handle)
		{
			base.RestoreControl(handle);

			if (_font != null)
			{
				_font.Dispose();
				_font = null;
			}

			// The colours are restored only if IsFlatStylesEnabled and OverrideControlColors still
			// give the same answer as when they were overridden.
			RestoreFlatStyleColors();

			Invalidate();
		}

		private void UpdateFlatStyleColors()
		{
			// Saves the current colours once until they are restored, then replaces only the system
			// colours with the renderer's themed equivalents; other colours keep their values.
			if (IsFlatStylesEnabled() && _renderer.OverrideControlColors)
			{
				// Prepare override of flat style colors.
				if (!_flatColorsSaved)
				{
					_borderColor = _control.FlatAppearance.BorderColor;
					_mouseDownColor = _control.FlatAppearance.MouseDownBackColor;
					_mouseOverColor = _control.FlatAppearance.MouseOverBackColor;
					_flatColorsSaved = true;
				}

				if (_borderColor.IsSystemColor)
				{
					_control.FlatAppearance.BorderColor = _renderer.GetSystemColor(_borderColor.ToKnownColor()).ToColor();
				}

				if (_mouseDownColor.IsSystemColor)
				{
					_control.FlatAppearance.MouseDownBackColor = _renderer.GetSystemColor(_mouseDownColor.ToKnownColor()).ToColor();
				}

				if (_mouseOverColor.IsSystemColor)
				{
					_control.FlatAppearance.MouseOverBackColor = _renderer.GetSystemColor(_mouseOverColor.ToKnownColor()).ToColor();
				}
			}
		}

		private void RestoreFlatStyleColors()
		{
			if (IsFlatStylesEnabled() && _renderer.OverrideControlColors)
			{
				// Restore flat style colors.
				_control.FlatAppearance.BorderColor = _borderColor;
				_control.FlatAppearance.MouseDownBackColor = _mouseDownColor;
				_control.FlatAppearance.MouseOverBackColor = _mouseOverColor;
			}

			_flatColorsSaved = false;
		}

		#endregion
	}
}
