/*
 * Skins a WinForms RadioButton by intercepting its window messages and painting it through an
 * IRadioButtonRenderer. Focus, button-state, enable and mouse messages update the _mouseState,
 * _focused and keyboard-cue fields and request a repaint. WM_PAINT and WM_PRINTCLIENT then render
 * into an off-screen GDISurface, which OnPaint fills through DrawRadioButton or DrawButton before
 * it is blitted to the window. The Renderer must be set before the first paint, because painting
 * and the flat-style checks dereference it. InitializeControl applies the skin (cached font,
 * flat-style colours) and RestoreControl undoes it, so the two work as a pair.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using TelsaNex.Drawing;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;

namespace TelsaNex.UI
{
	internal sealed class RadioButtonExtender : WinFormsExtenderControl, ITransparentControl
	{
		/// <summary>
		/// Gap in pixels between the check glyph and the text, also used to pull in text that
		/// reaches the control's edges.
		/// </summary>
		private const int RADIOBUTTON_BORDER_MARGIN = 2;
		/// <summary>
		/// Extra downward shift of the glyph when the check and the text are both top-aligned on
		/// the same side.
		/// </summary>
		private const int RADIOBUTTON_CHECK_MARGIN = 3;

		private RadioButton _control;
		private Control _bkgrdControl;
		/// <summary>
		/// Set through Renderer; painting, the flat-style checks and colour mapping all call it, so
		/// it must be non-null once the control paints.
		/// </summary>
		private IRadioButtonRenderer _renderer;
		/// <summary>
		/// Combines the Hot and Pressed flags; None means the pointer is outside the control.
		/// </summary>
		private MouseState _mouseState;
		/// <summary>
		/// Native copy of the control's font, held only while that font differs from
		/// Control.DefaultFont; otherwise null, and passed to the renderer as null. It is owned
		/// here and disposed on font change, restore and dispose.
		/// </summary>
		private GDIFont _font;
		/// <summary>
		/// Fields 22 to 25 hold the FlatAppearance colours as they were before system colours were
		/// replaced; they are meaningful only while _flatColorsSaved is true.
		/// </summary>
		private Color _borderColor;
		private Color _mouseDownColor;
		private Color _mouseOverColor;
		private Color _checkedBackColor;
		private bool _flatColorsSaved;
		/// <summary>
		/// Keyboard-cue flags driven by WM_UPDATEUISTATE; accelerators start hidden until the
		/// window is told otherwise.
		/// </summary>
		private bool _hideAccel = true, _hideFocus = false;
		/// <summary>
		/// _uiState records that the first cue query in IsKeyboardCuesVisible has run; _mouseTrack
		/// records that a mouse-leave notification is armed.
		/// </summary>
		private bool _uiState, _focused, _mouseTrack;

		public RadioButtonExtender(RadioButton control) : base(control)
		{
			_control = control;
			_control.FontChanged += new EventHandler(control_FontChanged);
		}

		/// <summary>
		/// In design mode these focus and input messages go straight to the base handler, so hover,
		/// press and focus are never tracked and the designer shows the control at rest.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			if (DesignMode)
			{
				switch (m.Msg)
				{
					case NativeMethods.WM_KILLFOCUS:
					case NativeMethods.WM_SETFOCUS:
					case NativeMethods.BM_SETSTATE:
					case NativeMethods.WM_MOUSELEAVE:
					case NativeMethods.WM_MOUSEMOVE:
					case NativeMethods.WM_LBUTTONDOWN:
					case NativeMethods.WM_LBUTTONUP:
					case NativeMethods.WM_LBUTTONDBLCLK:
						base.WndProc(ref m);
						return;
				}
			}

			switch (m.Msg)
			{
				case NativeMethods.WM_PAINT:
					WmPaint(ref m);
					break;
				case NativeMethods.WM_PRINTCLIENT:
					WmPrintClient(ref m);
					break;
				case NativeMethods.WM_ERASEBKGND:
					WmEraseBkgrd(ref m);
					break;
				case NativeMethods.WM_MOVE:
					WmMove(ref m);
					break;
				case NativeMethods.WM_SETFOCUS:
					WmSetFocus(ref m);
					break;
				case NativeMethods.WM_KILLFOCUS:
					WmKillFocus(ref m);
					break;
				case NativeMethods.BM_SETSTATE:
					BmSetState(ref m);
					break;
				case NativeMethods.WM_ENABLE:
					WmEnable(ref m);
					break;
				case NativeMethods.WM_MOUSEMOVE:
					WmMouseMove(ref m);
					break;
				case NativeMethods.WM_MOUSELEAVE:
					WmMouseLeave(ref m);
					break;
				case NativeMethods.WM_UPDATEUISTATE:
					WmUpdateUIState(ref m);
					break;
				case NativeMethods.WM_LBUTTONUP:
					WmLButtonUp(ref m);
					break;
				case NativeMethods.WM_LBUTTONDOWN:
				case NativeMethods.WM_LBUTTONDBLCLK:
					WmLButtonDown(ref m);
					break;
				default:
					base.WndProc(ref m);
					break;
			}
		}

		/// <summary>
		/// Flat styles (Flat or Popup) are left to default processing. When wParam carries a device
		/// context, the whole client area is painted into it. Otherwise the update region from
		/// BeginPaint is drawn into a client-sized off-screen surface clipped to that region, and
		/// only that region is copied back.
		/// </summary>
		private void WmPaint(ref Message m)
		{
			if (IsFlatStylesEnabled())
			{
				DefWndProc(ref m);
				return;
			}

			IntPtr wParam = m.WParam;
			if (wParam != IntPtr.Zero)
			{
				WmPaint(wParam);
			}
			else
			{
				if (CustomPaint)
					DefWndProc(ref m);

				NativeMethods.PAINTSTRUCT ps;
				IntPtr hDC = NativeMethods.BeginPaint(m.HWnd, out ps);

				RectangleX paintRect = NativeHelper.ToRectangle(ps.rcPaint);
				// An empty update region skips drawing, but EndPaint still runs to validate the
				// window.
				if (paintRect.IsValid)
				{
					RectangleX clientRect = NativeHelper.GetClientRect(m.HWnd);
					GDISurface surface = ((IRendererContext)_renderer).GetSurface(clientRect.Size);
					surface.SelectClip(paintRect);

					this.OnPaint(surface, clientRect, paintRect);
					surface.BitBlt(hDC, paintRect);
				}
				NativeMethods.EndPaint(m.HWnd, ref ps);

				// Designer overlays are redrawn over the area just painted, because the blit
				// covered them.
				if (this.DesignOverlay != null)
					this.DesignOverlay.InvalidateOverlays(paintRect);
			}
			m.Result = IntPtr.Zero;
		}

		/// <summary>
		/// WM_PRINTCLIENT supplies the target DC in wParam; a zero wParam draws nothing.
		/// </summary>
		private void WmPrintClient(ref Message m)
		{
			IntPtr wParam = m.WParam;
			if (wParam != IntPtr.Zero)
				WmPaint(wParam);
			m.Result = IntPtr.Zero;
		}

		private void WmPaint(IntPtr hDC)
		{
			RectangleX clientRect = NativeHelper.GetClientRect(Handle);
			GDISurface surface = ((IRendererContext)_renderer).GetSurface(clientRect.Size);

			this.OnPaint(surface, clientRect, clientRect);
			surface.BitBlt(hDC, clientRect);
		}

		/// <summary>
		/// Reports the background as erased, since OnPaint fills its whole clip itself.
		/// </summary>
		private void WmEraseBkgrd(ref Message m)
		{
			m.Result = new IntPtr(1);
		}

		/// <summary>
		/// Repaints after a move because the parent background drawn behind a transparent or
		/// Control-coloured button depends on where the button sits.
		/// </summary>
		private void WmMove(ref Message m)
		{
			base.WndProc(ref m);
			Invalidate();
		}

		/// <summary>
		/// The low word of wParam is the action and the high word the flags it applies to; actions
		/// other than UIS_SET and UIS_CLEAR leave both flags unchanged. Example: UIS_CLEAR with
		/// UISF_HIDEACCEL shows mnemonic underlines on the next paint.
		/// </summary>
		private void WmUpdateUIState(ref Message m)
		{
			int action = NativeHelper.LOWORD(m.WParam);
			int state = NativeHelper.HIWORD(m.WParam);

			if (action == NativeMethods.UIS_SET)
			{
				if ((state & NativeMethods.UISF_HIDEACCEL) != 0)
					_hideAccel = true;
				if ((state & NativeMethods.UISF_HIDEFOCUS) != 0)
					_hideFocus = true;
			}
			else if (action == NativeMethods.UIS_CLEAR)
			{
				if ((state & NativeMethods.UISF_HIDEACCEL) != 0)
					_hideAccel = false;
				if ((state & NativeMethods.UISF_HIDEFOCUS) != 0)
					_hideFocus = false;
			}
			base.WndProc(ref m);
		}

		private void WmEnable(ref Message m)
		{
			base.WndProc(ref m);
			Redraw();
		}

		/// <summary>
		/// A wParam of 1 marks the button pressed; any other value clears only the Pressed bit and
		/// leaves Hot as it is.
		/// </summary>
		private void BmSetState(ref Message m)
		{
			base.WndProc(ref m);

			int pressed = NativeHelper.TOINT32(m.WParam);
			if (pressed == 1)
				_mouseState |= MouseState.Pressed;
			else
				_mouseState &= ~MouseState.Pressed;

			Redraw();
		}

		private void WmSetFocus(ref Message m)
		{
			base.WndProc(ref m);
			_focused = true;
		}

		private void WmKillFocus(ref Message m)
		{
			base.WndProc(ref m);
			_focused = false;
		}

		/// <summary>
		/// Only the first move after entry, while the state is None, sets Hot, and also Pressed if
		/// the left button is already held, as when dragging in from outside. Leave tracking is
		/// armed once per entry.
		/// </summary>
		private void WmMouseMove(ref Message m)
		{
			base.WndProc(ref m);

			if (_mouseState == MouseState.None)
			{
				_mouseState = MouseState.Hot;

				if ((NativeHelper.TOINT32(m.WParam) & NativeMethods.MK_LBUTTON) != 0)
					_mouseState |= MouseState.Pressed;

				Invalidate();
			}

			if (!_mouseTrack)
			{
				TrackMouseEvent(TrackingOptions.TrackMouseLeave);
				_mouseTrack = true;
			}
		}

		/// <summary>
		/// Double-clicks count as presses too. The flag is set before base processing so any
		/// repaint that processing causes shows the pressed look.
		/// </summary>
		private void WmLButtonDown(ref Message m)
		{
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

		/// <summary>
		/// Leaving clears hover and press together and disarms tracking, so the next move arms it
		/// again.
		/// </summary>
		private void WmMouseLeave(ref Message m)
		{
			base.WndProc(ref m);

			_mouseState = MouseState.None;
			_mouseTrack = false;

			Invalidate();
		}

		/// <summary>
		/// The setter casts, so assigning an object that is not an IRadioButtonRenderer throws
		/// InvalidCastException.
		/// </summary>
		public override object Renderer
		{
			get { return _renderer; }
			set
			{
				_renderer = (IRadioButtonRenderer)value;
				base.Renderer = value;
			}
		}

		/// <summary>
		/// Reapplies the flat-style colour mapping, always from the saved originals, so repeated
		/// refreshes never map already-replaced colours.
		/// </summary>
		public override void Refresh()
		{
			base.Refresh();

			if (IsExtended)
				UpdateFlatStyleColors();
		}

		Control ITransparentControl.BackgroundControl
		{
			get { return _bkgrdControl; }
			set { _bkgrdControl = value; }
		}

		/// <summary>
		/// Unhooks FontChanged and frees the native font only on the first explicit dispose.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && !IsDisposed)
			{
				if (_font != null)
					_font.Dispose();

				_control.FontChanged -= new EventHandler(control_FontChanged);

				_renderer = null;
				_control = null;
				_bkgrdControl = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The unchecked state is chosen from disabled, then Pressed, then Hot, then normal. A
		/// checked button adds CheckedNormal's value, which relies on the checked states following
		/// the unchecked ones at that fixed offset and in the same order. Appearance.Normal draws a
		/// glyph with text; otherwise a push button is drawn.
		/// </summary>
		private void OnPaint(GDISurface surface, RectangleX bounds, RectangleX clip)
		{
			RadioButtonStates state;
			bool enabled = _control.Enabled;

			if (!enabled)
				state = RadioButtonStates.UnCheckedDisabled;
			else if ((_mouseState & MouseState.Pressed) != 0)
				state = RadioButtonStates.UnCheckedPressed;
			else if ((_mouseState & MouseState.Hot) != 0)
				state = RadioButtonStates.UnCheckedHot;
			else
				state = RadioButtonStates.UnCheckedNormal;

			if (_control.Checked)
				state += (int)RadioButtonStates.CheckedNormal;

			if (_control.Appearance == Appearance.Normal)
				DrawRadioButton(surface, bounds, clip, state, enabled);
			else
				DrawButton(surface, bounds, clip, state, enabled);
		}

		private void DrawRadioButton(GDISurface surface, RectangleX bounds, RectangleX clip, RadioButtonStates state, bool enabled)
		{
			GDIColor backColor = new GDIColor(_control.BackColor);
			// A transparent or default Control colour paints the parent's pixels behind the
			// control. A BackgroundControl that has a handle and is visible replaces the parent as
			// that source.
			if (backColor.IsTransparent || backColor.ColorIndex == KnownColor.Control)
			{
				Control parent = _control.Parent;

				if (_bkgrdControl != null && _bkgrdControl.IsHandleCreated && NativeMethods.IsWindowVisible(_bkgrdControl.Handle))
					parent = _bkgrdControl;

				DrawParentBackground(surface, parent, bounds, clip);
			}
			else if (backColor.IsSystemColor)
				surface.FillRectangle(clip, ((IRendererContext)_renderer).GetSystemBrush(backColor.ColorIndex));
			else
				surface.FillRectangle(clip, backColor);

			if (_control.BackgroundImage != null)
				SystemPaint.DrawBackgroundImage(surface, _control, bounds, clip, PointX.Empty);

			RectangleX buttonRect = bounds;
			Padding padding = _control.Padding;
			// Padding.All is -1 when the sides differ, so a positive value deflates evenly and a
			// negative one deflates per side; zero padding leaves the rect unchanged.
			if (padding.All != 0)
			{
				if (padding.All > 0)
					buttonRect.Deflate(padding.All);
				else
					buttonRect.Deflate(padding.Left, padding.Top, padding.Right, padding.Bottom);
			}

			RectangleX textRect = buttonRect;
			// At run time DT_HIDEPREFIX is added while cues are hidden, so ampersands are consumed
			// but not underlined; with UseMnemonic off they are drawn literally.
			uint format = NativeMethods.DT_WORDBREAK | NativeMethods.DT_EDITCONTROL;
			if (_control.AutoEllipsis)
				format |= NativeMethods.DT_END_ELLIPSIS;
			if (!_control.UseMnemonic)
				format |= NativeMethods.DT_NOPREFIX;
			else if (!DesignMode)
				format |= IsKeyboardCuesVisible() ? 0 : NativeMethods.DT_HIDEPREFIX;

			ContentAlignment checkAlign = _control.CheckAlign;
			ContentAlignment textAlign = _control.TextAlign;

			// The text area gives up the glyph's size plus the 2-pixel margin on the glyph's side.
			// For example, a 13-pixel-wide glyph on the left moves the text 15 pixels right.
			// MiddleCenter is not listed, so there the text area overlaps the glyph.
			switch (checkAlign)
			{
				case ContentAlignment.TopLeft:
				case ContentAlignment.MiddleLeft:
				case ContentAlignment.BottomLeft:
					textRect.Left += _renderer.ButtonSize.Width + RADIOBUTTON_BORDER_MARGIN;
					break;
				case ContentAlignment.TopRight:
				case ContentAlignment.MiddleRight:
				case ContentAlignment.BottomRight:
					textRect.Right -= _renderer.ButtonSize.Width + RADIOBUTTON_BORDER_MARGIN;
					break;
				case ContentAlignment.TopCenter:
					textRect.Top += _renderer.ButtonSize.Height + RADIOBUTTON_BORDER_MARGIN;
					break;
				case ContentAlignment.BottomCenter:
					textRect.Bottom -= _renderer.ButtonSize.Height + RADIOBUTTON_BORDER_MARGIN;
					break;
			}

			GDIColor foreColor = new GDIColor(_control.ForeColor);
			RectangleX imageRect = textRect;

			if (checkAlign == ContentAlignment.TopLeft && textAlign == ContentAlignment.TopLeft)
				buttonRect.Top += RADIOBUTTON_CHECK_MARGIN;
			else if (checkAlign == ContentAlignment.TopRight && textAlign == ContentAlignment.TopRight)
				buttonRect.Top += RADIOBUTTON_CHECK_MARGIN;

			_renderer.DrawRadioButton(surface, buttonRect, checkAlign, state);

			// The image call returns alignment flags for the text and narrows imageRect to where
			// the text goes; without an image, the flags come from TextAlign alone.
			if (_control.Image != null)
				format |= _renderer.DrawImage(surface, _control.Image, textRect, _control.ImageAlign, _control.Text, _font, textAlign, ref imageRect, _control.TextImageRelation, enabled);
			else
				format |= SystemPaint.GetFormatAlignment(textAlign);

			// Edges of the text area that reach the control bounds are pulled in by 2 pixels, so
			// the text and focus rectangle stay off the edge.
			if (imageRect.Left <= bounds.Left) imageRect.Left += RADIOBUTTON_BORDER_MARGIN;
			if (imageRect.Right >= bounds.Right) imageRect.Right -= RADIOBUTTON_BORDER_MARGIN;
			if (imageRect.Top <= bounds.Top) imageRect.Top += RADIOBUTTON_BORDER_MARGIN;
			if (imageRect.Bottom >= bounds.Bottom) imageRect.Bottom -= RADIOBUTTON_BORDER_MARGIN;

			_renderer.DrawText(surface, _control.Text, imageRect, _font, format, foreColor, state);

			if (_focused && !_hideFocus && enabled)
				_renderer.DrawFocusRectangle(surface, _control.Text, imageRect, _font, format);
		}

		private void DrawButton(GDISurface surface, RectangleX bounds, RectangleX clip, RadioButtonStates state, bool enabled)
		{
			GDIColor backColor = new GDIColor(_control.BackColor);
			if (backColor.IsTransparent || backColor.ColorIndex == KnownColor.Control)
			{
				Control parent = _control.Parent;

				if (_bkgrdControl != null && _bkgrdControl.IsHandleCreated && NativeMethods.IsWindowVisible(_bkgrdControl.Handle))
					parent = _bkgrdControl;

				DrawParentBackground(surface, parent, bounds, clip);
			}
			else if (backColor.IsSystemColor)
				surface.FillRectangle(clip, ((IRendererContext)_renderer).GetSystemBrush(backColor.ColorIndex));
			else
				surface.FillRectangle(clip, backColor);

			// The push button is drawn over the background first, then the background image and
			// the text go on top.
			_renderer.DrawButton(surface, bounds, state);

			// A stretched image is fitted to the bounds inset by 4 pixels so it stays inside the
			// button frame; other layouts are laid out on the full bounds but still clipped to the
			// inset.
			if (_control.BackgroundImage != null)
			{
				RectangleX imageRect = bounds;
				imageRect.Deflate(RADIOBUTTON_BORDER_MARGIN * 2);

				surface.IntersectClip(imageRect);
				if (_control.BackgroundImageLayout == System.Windows.Forms.ImageLayout.Stretch)
					SystemPaint.DrawBackgroundImage(surface, _control, imageRect, clip, PointX.Empty);
				else
					SystemPaint.DrawBackgroundImage(surface, _control, bounds, clip, PointX.Empty);

				surface.SelectClip(surface.Clip);
			}

			Padding padding = _control.Padding;
			if (padding.All != 0)
			{
				if (padding.All > 0)
					bounds.Deflate(padding.All);
				else
					bounds.Deflate(padding.Left, padding.Top, padding.Right, padding.Bottom);
			}

			uint format = NativeMethods.DT_WORDBREAK | NativeMethods.DT_EDITCONTROL;
			if (_control.AutoEllipsis)
				format |= NativeMethods.DT_END_ELLIPSIS;
			if (!_control.UseMnemonic)
				format |= NativeMethods.DT_NOPREFIX;
			else if (!DesignMode)
				format |= IsKeyboardCuesVisible() ? 0 : NativeMethods.DT_HIDEPREFIX;

			RectangleX textRect = bounds;
			// Text starts 5 pixels inside the padded bounds, and the image call may then narrow it
			// further.
			textRect.Deflate(RADIOBUTTON_BORDER_MARGIN + 3);

			if (_control.Image != null)
				format |= _renderer.DrawImage(surface, _control.Image, bounds, _control.ImageAlign, _control.Text, _font, _control.TextAlign, ref textRect, _control.TextImageRelation, enabled);
			else
				format |= SystemPaint.GetFormatAlignment(_control.TextAlign);

			GDIColor foreColor = new GDIColor(_control.ForeColor);
			_renderer.DrawText(surface, _control.Text, textRect, _font, format, foreColor, state);

			if (_focused && !_hideFocus && enabled)
				_renderer.DrawFocusRectangle(surface, _control.Text, textRect, _font, format);
		}

		/// <summary>
		/// Releases the old native font before building a new one, so at most one is held; the
		/// default font leaves _font null.
		/// </summary>
		private void control_FontChanged(object sender, EventArgs e)
		{
			if (_font != null)
			{
				_font.Dispose();
				_font = null;
			}

			if (_control.Font != Control.DefaultFont)
				_font = new GDIFont(_control.Font);
		}

		/// <summary>
		/// On the first call, if Windows is set to always underline access keys, both cues are
		/// shown and the query never repeats. Otherwise the root window is asked to hide
		/// accelerators and focus cues; Windows answers with WM_UPDATEUISTATE, which
		/// WmUpdateUIState handles. _uiState is set before the send, so a reentrant call returns
		/// the current flag instead of sending again.
		/// </summary>
		private bool IsKeyboardCuesVisible()
		{
			if (!_uiState)
			{
				if (SystemInformation.MenuAccessKeysUnderlined)
				{
					_hideAccel = false;
					_hideFocus = false;
					return (_uiState = true);
				}

				IntPtr parent = NativeMethods.GetAncestor(Handle, NativeMethods.GA_ROOT);
				_uiState = true;
				NativeMethods.SendMessageW(parent, NativeMethods.WM_CHANGEUISTATE, NativeHelper.MAKEINTPTR(NativeMethods.UIS_SET, NativeMethods.UISF_HIDEACCEL | NativeMethods.UISF_HIDEFOCUS), IntPtr.Zero);
			}
			return !_hideAccel;
		}

		/// <summary>
		/// FlatStyle values below Standard are Flat and Popup; only those use default painting and
		/// colour mapping, and only when the renderer enables flat styles.
		/// </summary>
		private bool IsFlatStylesEnabled()
		{
			return _renderer.EnableFlatStyles && _control.FlatStyle < FlatStyle.Standard;
		}

		protected override void InitializeControl(IntPtr handle)
		{
			base.InitializeControl(handle);

			// The font is built only if none exists, since FontChanged may already have created
			// one.
			if (_font == null && _control.Font != Control.DefaultFont)
				_font = new GDIFont(_control.Font);

			_focused = _control.Focused;

			UpdateFlatStyleColors();

			Invalidate();
		}

		/// <summary>
		/// Undoes InitializeControl: frees the native font and writes back the original flat
		/// colours.
		/// </summary>
		protected override void RestoreControl(IntPtr handle)
		{
			base.RestoreControl(handle);

			if (_font != null)
			{
				_font.Dispose();
				_font = null;
			}

			RestoreFlatStyleColors();

			Invalidate();
		}

		/// <summary>
		/// Originals are captured only on the first call; after that, each system colour among them
		/// is replaced by the renderer's version, and non-system colours are left as they are.
		/// </summary>
		private void UpdateFlatStyleColors()
		{
			if (IsFlatStylesEnabled() && _renderer.OverrideControlColors)
			{
				if (!_flatColorsSaved)
				{
					_borderColor = _control.FlatAppearance.BorderColor;
					_checkedBackColor = _control.FlatAppearance.CheckedBackColor;
					_mouseDownColor = _control.FlatAppearance.MouseDownBackColor;
					_mouseOverColor = _control.FlatAppearance.MouseOverBackColor;
					_flatColorsSaved = true;
				}

				if (_borderColor.IsSystemColor)
					_control.FlatAppearance.BorderColor = ((IRendererContext)_renderer).GetSystemColor(_borderColor.ToKnownColor()).ToColor();

				if (_checkedBackColor.IsSystemColor)
					_control.FlatAppearance.CheckedBackColor = ((IRendererContext)_renderer).GetSystemColor(_checkedBackColor.ToKnownColor()).ToColor();

				if (_mouseDownColor.IsSystemColor)
					_control.FlatAppearance.MouseDownBackColor = ((IRendererContext)_renderer).GetSystemColor(_mouseDownColor.ToKnownColor()).ToColor();

				if (_mouseOverColor.IsSystemColor)
					_control.FlatAppearance.MouseOverBackColor = ((IRendererContext)_renderer).GetSystemColor(_mouseOverColor.ToKnownColor()).ToColor();
			}
		}

		/// <summary>
		/// Writes the colours back only while flat styles are still active, but clears the saved
		/// flag either way, so the next update captures the current colours afresh.
		/// </summary>
		private void RestoreFlatStyleColors()
		{
			if (IsFlatStylesEnabled() && _renderer.OverrideControlColors)
			{
				_control.FlatAppearance.BorderColor = _borderColor;
				_control.FlatAppearance.CheckedBackColor = _checkedBackColor;
				_control.FlatAppearance.MouseDownBackColor = _mouseDownColor;
				_control.FlatAppearance.MouseOverBackColor = _mouseOverColor;
			}

			_flatColorsSaved = false;
		}
	}
}
