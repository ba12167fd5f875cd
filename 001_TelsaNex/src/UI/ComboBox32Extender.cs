/*
 * Subclasses a native Win32 combo box window so that its frame and drop-down button are painted
 * through a replaceable renderer. WndProc sends painting, erasing, sizing, mouse and focus
 * messages, plus two subclass messages, to handlers, and passes every other message to the base
 * procedure. InitializeControl reads the window style and posts SM_INITEXTENDER, so SmInitExtender
 * finishes setup later from the message queue by finding the child edit box and the font. Mouse
 * handlers keep hot and pressed state in _mouseState and _hitCode and repaint at once through
 * RedrawComboBox, while focus changes and reflected notifications only invalidate. The shared
 * _layout supplies Bounds, Button and ClientRectangle for painting and hit testing, and WM_SIZE
 * rebuilds it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TelsaNex.Drawing;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;

namespace TelsaNex.UI
{
	/// <summary>
	/// Provides a <see cref="Win32ExtenderControl"/> subclass, extending the
	/// functionality of a ComboBox control.
	/// </summary>
	internal sealed class ComboBox32Extender : Win32ExtenderControl
	{
		//---------------------------------------------------------------------
		// constructor, destructor
		//---------------------------------------------------------------------

		/// <summary>
		/// Initializes a new instance of the <see cref="ComboBox32Extender"/>
		/// class.
		/// </summary>
		public ComboBox32Extender(IntPtr hWnd) : base(hWnd)
		{
			// Only the layout exists after construction; style, font and edit box fields are
			// filled in by InitializeControl and SmInitExtender.
			_layout = new ComboBoxLayout();
		}	// ComboBox32Extender()



		//---------------------------------------------------------------------
		// subclass procedure, specific for ComboBox control
		//---------------------------------------------------------------------

		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				case WindowMessages.WM_PAINT:
					WmPaint(ref m);
					break;

				case WindowMessages.WM_ERASEBKGND:
					WmEraseBkgrd(ref m);
					break;

				case WindowMessages.WM_SIZE:
					WmSize(ref m);
					break;

				case WindowMessages.WM_MOUSEMOVE:
					WmMouseMove(ref m);
					break;

				case WindowMessages.WM_MOUSELEAVE:
					WmMouseLeave(ref m);
					break;

				case WindowMessages.WM_SETFOCUS:
					WmSetFocus(ref m);
					break;

				case WindowMessages.WM_KILLFOCUS:
					WmKillFocus(ref m);
					break;

				case WindowMessages.WM_LBUTTONUP:
					WmLButtonUp(ref m);
					break;

				case WindowMessages.WM_LBUTTONDOWN:
					WmLButtonDown(ref m);
					break;

				// A double-click is handled as a press, so the second click of a double-click also
				// sets Pressed and repaints the button.
				case WindowMessages.WM_LBUTTONDBLCLK:
					WmLButtonDown(ref m);
					break;

				// Posted by InitializeControl so the rest of setup runs after the subclass is
				// installed.
				case (Int32) SubclassMessages.SM_INITEXTENDER:
					SmInitExtender(ref m);
					break;

				// Handled here only and never passed to the base procedure; the notification code
				// comes in WParam.
				case (Int32) SubclassMessages.SM_REFLECTCOMMAND:
					SmReflectCommand(ref m);
					break;

				default:
					// let the default procedure handle all other messages
					base.WndProc(ref m);
					break;
			}
		}	// WndProc()



		private void WmPaint(ref Message m)
		{
			RectangleX client = NativeHelper.GetClientRect(m.HWnd);

			// && binds tighter than ||, so this path covers an owner-drawn drop-down list, or any
			// non-simple style whose edit box starts at x >= 5. Here the native control paints
			// first and the frame is drawn over it. Every other case is painted entirely by the
			// renderer inside BeginPaint/EndPaint.
			if (_dropDownStyle == ComboBoxStyles.CBS_DROPDOWNLIST && _ownerDrawn ||
				_dropDownStyle != ComboBoxStyles.CBS_SIMPLE && _editRect.Left >= 5)
			{
				// The native content (items, edit text) is painted first and stays visible,
				// because the excluded inner rectangle keeps the frame drawing below from covering
				// it.
				base.WndProc(ref m);

				IntPtr hDC = NativeMethods.GetDC(Handle);

				// exclude the text area from the clipping region
				NativeMethods.ExcludeClipRect(hDC,
					_layout.ClientRectangle.Left + 1, _layout.ClientRectangle.Top + 1,
					_layout.ClientRectangle.Right - 1, _layout.ClientRectangle.Bottom - 1);

				// Example: a ClientRectangle of (10,3)-(80,20) excludes (11,4)-(79,19), so only
				// the outer one-pixel ring of that rectangle and the frame outside it receive the
				// blit.
				GDISurface surface = _renderer.GetSurface(client.Size);

				surface.FillRectangle(client, _renderer.BackColor);

				OnPaint(surface, client, client);

				surface.BitBlt(hDC, client);

				// Removes the exclusion clip before the DC is released.
				NativeMethods.SelectClipRgn(hDC, IntPtr.Zero);

				NativeMethods.ReleaseDC(Handle, hDC);
			}
			else
			{
				NativeMethods.PAINTSTRUCT ps;
				IntPtr hDC = NativeMethods.BeginPaint(m.HWnd, out ps);
				RectangleX clip = NativeHelper.ToRectangle(ps.rcPaint);

				// An empty paint rectangle draws nothing, but EndPaint below still runs to pair
				// with BeginPaint.
				if (clip.IsValid)
				{
					GDISurface surface = _renderer.GetSurface(client.Size);
					// The surface covers the whole client area, but drawing and the blit are
					// limited to the invalidated rectangle.
					surface.SelectClip(clip);

					OnPaint(surface, client, clip);

					surface.BitBlt(hDC, clip);

					// The focus rectangle is drawn straight onto the window DC after the blit,
					// inset one pixel inside ClientRectangle, and only for a focused drop-down
					// list.
					if (_dropDownStyle == ComboBoxStyles.CBS_DROPDOWNLIST && _focused)
					{
						RectangleX rect = _layout.ClientRectangle;
						NativeMethods.RECT recti = new NativeMethods.RECT(rect.Left + 1,
							_layout.ClientRectangle.Top + 1, _layout.ClientRectangle.Right - 1,
							_layout.ClientRectangle.Bottom - 1);

						NativeMethods.DrawFocusRect(hDC, ref recti);
					}
				}

				NativeMethods.EndPaint(m.HWnd, ref ps);
			}

			// return zero, if an application processes this message
			m.Result = IntPtr.Zero;
		}	// WmPaint()



		private void WmEraseBkgrd(ref Message m)
		{
			// WParam carries the device context to erase; without one, default processing takes
			// over.
			IntPtr hDC = m.WParam;
			if (hDC != IntPtr.Zero)
			{
				NativeMethods.RECT rect = NativeHelper.FromRectangle(
					NativeHelper.GetClientRect(m.HWnd));

				if (NativeMethods.IsWindowEnabled(m.HWnd))
				{
					NativeMethods.FillRect(hDC, ref rect, _renderer.BkgrdBrush.Handle);
				}
				else
				{
					NativeMethods.FillRect(hDC, ref rect, _renderer.DisabledBkgrdBrush.Handle);
				}

				// return 1, if an application processes this message
				m.Result = new IntPtr(1);
			}
			else
			{
				// default Win32 processing
				base.WndProc(ref m);
			}
		}	// WmEraseBkgrd()



		private void WmSize(ref Message m)
		{
			// LParam packs the new client width and height, which the layout is rebuilt from.
			PointX size = NativeHelper.MAKEPOINTS(m.LParam);
			_layout.PerformLayout(new RectangleX(size));

			// update edit rectangle to be relative to parent control
			if (_editHWND != IntPtr.Zero)
			{
				NativeMethods.RECT rect = new NativeMethods.RECT();
				NativeMethods.GetClientRect(_editHWND, ref rect);
				// GetClientRect gives edit-relative coordinates with origin 0,0; mapping its two
				// corner points converts them to combo client coordinates, e.g. (0,0,100,14) for
				// an edit at offset (3,3) becomes (3,3,103,17).
				NativeMethods.MapWindowPoints(_editHWND, Handle, ref rect, 2);
				_editRect = new RectangleX(rect.left, rect.top, rect.right, rect.bottom);
			}

			// Called after the layout update so the native control still handles its own resizing.
			base.WndProc(ref m);
		}	// WmSize()



		private void SmReflectCommand(ref Message m)
		{
			Int32 cmd = NativeHelper.TOINT32(m.WParam);
			// Only drop-down open, close-up and the edit-focus-loss code (4) trigger a repaint,
			// and only for owner-drawn boxes.
			if (cmd == NativeMethods.CBN_DROPDOWN || cmd == NativeMethods.CBN_CLOSEUP || cmd == 4 /* CBN_KILLFOCUS */)
			{
				// always redraw owner drawn combo boxes
				if (_ownerDrawn)
				{
					Invalidate();
				}
			}
		}	// SmReflectCommand()



		private void WmSetFocus(ref Message m)
		{
			// The native control handles focus first; the flag then changes how a drop-down list
			// paints its item area and focus rectangle.
			base.WndProc(ref m);
			_focused = true;
			Invalidate();
		}	// WmSetFocus()



		private void WmKillFocus(ref Message m)
		{
			base.WndProc(ref m);
			_focused = false;
			Invalidate();
		}	// WmKillFocus()



		private void WmMouseMove(ref Message m)
		{
			// Native mouse handling always runs; hot tracking below applies only to drop-down and
			// drop-down list styles.
			base.WndProc(ref m);

			if (_dropDownStyle != ComboBoxStyles.CBS_SIMPLE) // drop down or drop down list
			{
				PointX point = NativeHelper.MAKEPOINTS(m.LParam);
				ComboBoxHitCode hitCode = _layout.HitTest(point);

				// Hot is set only from None, so a Pressed bit already set is kept.
				if (_mouseState == MouseState.None)
					_mouseState = MouseState.Hot;

				// TrackMouseEvent with TME_LEAVE delivers a single WM_MOUSELEAVE and then stops,
				// so the flag is cleared in WmMouseLeave to re-arm tracking on the next move.
				if (!_mouseTrack)
				{
					NativeMethods.TRACKMOUSEEVENT trackmouse = new NativeMethods.TRACKMOUSEEVENT();
					trackmouse.cbSize = (UInt32) Marshal.SizeOf(typeof(NativeMethods.TRACKMOUSEEVENT));
					trackmouse.hwndTrack = m.HWnd;
					trackmouse.dwFlags = NativeMethods.TME_LEAVE;
					trackmouse.dwHoverTime = 0;
					NativeMethods.TrackMouseEvent(ref trackmouse);

					_mouseTrack = true;
				}

				// Repaints only when the hit area changes. Moving from ComboBox to Button calls
				// RedrawComboBox(ComboBox, Normal) and then RedrawComboBox(Button, Hot).
				if (hitCode != _hitCode)
				{
					if (_hitCode != ComboBoxHitCode.NoWhere)
						RedrawComboBox(_hitCode, ComboBoxStates.Normal);

					RedrawComboBox(hitCode, ComboBoxStates.Hot);
					_hitCode = hitCode;
				}
			}
		}	// WmMouseMove()



		private void WmLButtonDown(ref Message m)
		{
			// Pressed is OR'd in so Hot stays set; the button repaint happens before the native
			// control gets the click.
			_mouseState |= MouseState.Pressed;
			if (_hitCode == ComboBoxHitCode.Button)
				RedrawComboBox(_hitCode, ComboBoxStates.Pressed);

			base.WndProc(ref m);
		}	// WmLButtonDown()



		private void WmLButtonUp(ref Message m)
		{
			// Clearing Pressed leaves Hot, so the button returns to its hot look.
			_mouseState &= ~MouseState.Pressed;
			if (_hitCode == ComboBoxHitCode.Button)
				RedrawComboBox(_hitCode, ComboBoxStates.Hot);

			base.WndProc(ref m);
		}	// WmLButtonUp()



		private void WmMouseLeave(ref Message m)
		{
			_mouseState = MouseState.None;
			_mouseTrack = false;

			RedrawComboBox(ComboBoxHitCode.ComboBox, ComboBoxStates.Normal);
			// Resetting to NoWhere makes the next mouse move count as an area change.
			_hitCode = ComboBoxHitCode.NoWhere;
		}	// WmMouseLeave()



		private void SmInitExtender(ref Message m)
		{
			RectangleX extent = NativeHelper.GetClientRect(m.HWnd);
			_layout.PerformLayout(extent);

			// The child window of class "Edit" is looked up only once; when there is none,
			// _editHWND stays zero and _editRect keeps its previous value.
			if (_editHWND == IntPtr.Zero) // ACL control?
			{
				_editHWND = NativeMethods.FindWindowExW(m.HWnd, IntPtr.Zero, "Edit", IntPtr.Zero);
			}

			// adjust edit rectangle relative to parent window
			if (_editHWND != IntPtr.Zero)
			{
				NativeMethods.RECT rect = new NativeMethods.RECT();
				NativeMethods.GetClientRect(_editHWND, ref rect);
				NativeMethods.MapWindowPoints(_editHWND, Handle, ref rect, 2);
				_editRect = new RectangleX(rect.left, rect.top, rect.right, rect.bottom);

				// a drop down list with an edit box is treated as a drop down
				if (_dropDownStyle == ComboBoxStyles.CBS_DROPDOWNLIST)
					_dropDownStyle = ComboBoxStyles.CBS_DROPDOWN;
			}

			// WM_GETFONT returns zero when the control uses the system font, so the default
			// control font is used instead.
			IntPtr hFont = NativeMethods.SendMessageW(Handle, NativeMethods.WM_GETFONT, 0, IntPtr.Zero);
			if (hFont != IntPtr.Zero)
			{
				_font = new GDIFont(hFont);
			}
			else
			{
				_font = GDIFont.DefaultControlFont;
			}

			_style = NativeHelper.GetWindowLongInt(Handle, WindowLong.GWL_STYLE);
			// Keeps the low four style bits, which are compared against the ComboBoxStyles values.
			_dropDownStyle = _style & 0x000F;

			// a drop down list with an edit box is treated as a drop down
			if (_editHWND != IntPtr.Zero && _dropDownStyle == ComboBoxStyles.CBS_DROPDOWNLIST)
				_dropDownStyle = ComboBoxStyles.CBS_DROPDOWN;

			// check ownerdrawn style
			_ownerDrawn = ((_style & (NativeMethods.CBS_OWNERDRAWVARIABLE | NativeMethods.CBS_OWNERDRAWFIXED)) != 0);

			// update the component
			Invalidate();
		}	// SmInitExtender()



		//---------------------------------------------------------------------
		// renderer access
		//---------------------------------------------------------------------

		/// <summary>
		/// Replaces the default renderer with a given renderer.
		/// </summary>
		/// <value>A custom renderer instance.</value>
		public override object Renderer
		{
			set
			{
				// A value that is not an IComboBoxRenderer fails this cast with an
				// InvalidCastException before the base renderer is changed.
				_renderer = (IComboBoxRenderer) value;
				base.Renderer = value;
			}
			get { return _renderer; }
		}	// Renderer



		//---------------------------------------------------------------------
		// private implementation
		//---------------------------------------------------------------------

		// disposes the instance completely
		protected override void Dispose(Boolean disposing)
		{
			// only allow cleanup if the object is not yet disposed
			if (disposing && !IsDisposed)
			{
				// The font, layout and renderer are released only on an explicit dispose of an
				// instance not yet disposed; the base is always called.
				if (_font != null)
				{
					_font.Dispose();
				}
				_font = null;

				_layout = null;
				_renderer = null;
			}

			base.Dispose(disposing);
		}	// Dispose()

		protected override void InitializeControl(IntPtr handle)
		{
			// setup the subclass!
			base.InitializeControl(handle);
			UpdateVisualStyles(false);

			// The button width follows the system's vertical scroll bar width, and BorderSize is
			// read from _renderer, so a renderer must be set by this point.
			_layout.ButtonWidth = SystemInformation.VerticalScrollBarWidth;
			_layout.BorderSize = _renderer.BorderSize;
			_layout.PerformLayout(NativeHelper.GetClientRect(handle));

			_style = NativeHelper.GetWindowLongInt(handle, WindowLong.GWL_STYLE);
			_dropDownStyle = _style & 0x000F;

			// check ownerdrawn style
			_ownerDrawn = ((_style & (NativeMethods.CBS_OWNERDRAWVARIABLE | NativeMethods.CBS_OWNERDRAWFIXED)) != 0);

			// Posting rather than calling defers the edit box, font and style setup until the
			// message loop processes SM_INITEXTENDER.
			NativeMethods.PostMessageW(handle, (UInt32) SubclassMessages.SM_INITEXTENDER, 0, 0);
		}	// InitializeControl()

		private void OnPaint(GDISurface surface, RectangleX client, RectangleX clip)
		{
			// Any style other than simple or drop-down, including the zero default, is drawn as a
			// drop-down list.
			if (_dropDownStyle == ComboBoxStyles.CBS_SIMPLE)
			{
				DrawSimple(surface);
			}
			else if (_dropDownStyle == ComboBoxStyles.CBS_DROPDOWN)
			{
				DrawDropDown(surface);
			}
			else
			{
				DrawDropDownList(surface);
			}
		}	// OnPaint()

		private void DrawDropDown(GDISurface surface)
		{
			ComboBoxStates state;

			// set the background state
			if (!NativeMethods.IsWindowEnabled(Handle))
			{
				state = ComboBoxStates.Disabled;
			}
			else if ((_mouseState & MouseState.Pressed) != 0)
			{
				state = ComboBoxStates.Pressed;
			}
			else if ((_mouseState & MouseState.Hot) != 0)
			{
				state = ComboBoxStates.Hot;
			}
			else
			{
				state = ComboBoxStates.Normal;
			}

			_renderer.DrawComboBox(surface, _layout.Bounds, state);
			_renderer.DrawDropDownButton(surface, _layout.Button, state);
		}	// DrawDropDown()

		private void DrawDropDownList(GDISurface surface)
		{
			ComboBoxStates state;

			// set the background state
			if (!NativeMethods.IsWindowEnabled(Handle))
			{
				state = ComboBoxStates.Disabled;
			}
			else if ((_mouseState & MouseState.Pressed) != 0)
			{
				state = ComboBoxStates.Pressed;
			}
			else if ((_mouseState & MouseState.Hot) != 0)
			{
				state = ComboBoxStates.Hot;
			}
			else
			{
				state = ComboBoxStates.Normal;
			}

			RectangleX text = _layout.ClientRectangle;
			// The item area is ClientRectangle inset by one pixel, and the text inside it is inset
			// by a further pixel.
			text.Deflate(1);

			_renderer.DrawComboBox(surface, _layout.Bounds, state);
			_renderer.DrawDropDownButton(surface, _layout.Button, state);

			// draw the item area
			if (state == ComboBoxStates.Disabled)
			{
				surface.FillRectangle(text, _renderer.DisabledBkgrdBrush);
			}
			else if (_focused)
			{
				surface.FillRectangle(text,
					_renderer.GetSystemBrush(System.Drawing.KnownColor.Highlight));
			}
			else
			{
				surface.FillRectangle(text, _renderer.BkgrdBrush);
			}

			// draw the text
			GDIColor textColor = _renderer.GetSystemColor(SystemColorIndex.WindowText);
			if (state == ComboBoxStates.Disabled)
			{
				textColor = _renderer.GetSystemColor(SystemColorIndex.GrayText);
			}
			else if (_focused)
			{
				textColor = _renderer.GetSystemColor(SystemColorIndex.HighLightText);
			}

			RectangleX item = text;
			item.Deflate(1);

			// The text drawn is the combo window's own text, vertically centred.
			_renderer.DrawText(surface, NativeHelper.GetWindowText(Handle),
				item, _font, textColor, NativeMethods.DT_VCENTER, state);
		}	// DrawDropDownList()

		private void DrawSimple(GDISurface surface)
		{
			ComboBoxStates state = NativeMethods.IsWindowEnabled(Handle) ?
				ComboBoxStates.Normal : ComboBoxStates.Disabled;

			// The whole bounds are filled with the button face color before the edit box frame is
			// drawn over them.
			surface.FillRectangle(_layout.Bounds,
				_renderer.GetSystemBrush(SystemColorIndex.BtnFace));

			// draw the insides of the EditBox as a combobox in drop-down style
			RectangleX inside = new RectangleX(_editRect.Size);
			// The frame is built from the edit box size only and enlarged with Grow(6, 6) so it
			// surrounds the edit box.
			inside.Grow(6, 6);
			_renderer.DrawComboBox(surface, inside, state);
		}	// DrawSimple()

		private void RedrawComboBox(ComboBoxHitCode hitCode,
			ComboBoxStates state)
		{
			// Paints at once outside WM_PAINT, with the same inner exclusion as WmPaint; a simple
			// combo box is never redrawn here.
			if (_dropDownStyle != ComboBoxStyles.CBS_SIMPLE) // DROPDOWN or DROPDOWNLIST
			{
				IntPtr hDC = NativeMethods.GetDC(Handle);

				// exclude the text area from the clipping region
				NativeMethods.ExcludeClipRect(hDC,
					_layout.ClientRectangle.Left + 1, _layout.ClientRectangle.Top + 1,
					_layout.ClientRectangle.Right - 1, _layout.ClientRectangle.Bottom - 1);

				GDISurface surface = _renderer.GetSurface(_layout.Bounds.Size);
				// The ComboBox hit code always paints Normal whatever state is passed; any other
				// code paints both the bounds and the button in that state.
				if (hitCode == ComboBoxHitCode.ComboBox)
				{
					_renderer.DrawComboBox(surface, _layout.Bounds, ComboBoxStates.Normal);
					_renderer.DrawDropDownButton(surface, _layout.Button, ComboBoxStates.Normal);
				}
				else
				{
					_renderer.DrawComboBox(surface, _layout.Bounds, state);
					_renderer.DrawDropDownButton(surface, _layout.Button, state);
				}

				surface.BitBlt(hDC, _layout.Bounds);

				NativeMethods.SelectClipRgn(hDC, IntPtr.Zero);

				NativeMethods.ReleaseDC(Handle, hDC);
			}
		}	// RedrawComboBox()


		// member fields
		private IComboBoxRenderer _renderer;
		private ComboBoxLayout _layout;
		/// <summary>
		/// Flags: None, Hot, or Hot with Pressed while the left button is held.
		/// </summary>
		private MouseState _mouseState = MouseState.None;
		/// <summary>
		/// Last hit area under the mouse; NoWhere when the mouse is outside.
		/// </summary>
		private ComboBoxHitCode _hitCode = ComboBoxHitCode.NoWhere;
		/// <summary>
		/// Edit box rectangle in combo client coordinates, refreshed on WM_SIZE and during
		/// SmInitExtender.
		/// </summary>
		private RectangleX _editRect = RectangleX.Empty;
		private IntPtr _editHWND = IntPtr.Zero;
		private GDIFont _font = null;
		private Int32 _style = 0;
		/// <summary>
		/// Drop-down style bits, changed from drop-down list to drop-down when an edit child
		/// exists.
		/// </summary>
		private Int32 _dropDownStyle = 0;
		private Boolean _focused = false;
		/// <summary>
		/// True while a TME_LEAVE request is pending.
		/// </summary>
		private Boolean _mouseTrack = false;
		private Boolean _ownerDrawn = false;
	}	// ComboBox32Extender
}	// TelsaNex.UI namespace
