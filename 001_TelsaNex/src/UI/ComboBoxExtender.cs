using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using TelsaNex.Drawing;
using TelsaNex.VisualStyles;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
	internal sealed class ComboBoxExtender : WinFormsExtenderControl, IChildHandle
	{
		#region Constants
		#endregion

		#region Fields
		private ComboBox			_control;			// Reference to the windows control.
		private IComboBoxRenderer	_renderer;			// Reference to the window renderer object.
		private GDIBrush			_customBkgrdBrush;	// Reference to the custom background brush

		private ComboBoxLayout		_layout;			// Objec that performs the layout.
		private MouseState			_mouseState;		// Current state of the mouse. 
		private ComboBoxHitCode		_hitCode;			// Identify where tha mouse is now.
		private GDIFont				_font;				// Fotn used for rendering custom text in DropDownList

		private IntPtr				_editHWND;			// Handle to the child window
		private IntPtr				_listHWND;			// Handle to the child window

		private bool				_mouseTrack;		// Flag indicating that the mouse is been track.
		private bool				_enableDropDown;
		private bool				_showDisabled;

		public event ChildHandleCreatedEventHandler ChildHandleCreated;
		#endregion

		#region Constructors
		public ComboBoxExtender(ComboBox control) : base(control)
		{
			_control				= control;
			_enableDropDown			= true;

			_layout 				= new ComboBoxLayout();
			_control.FontChanged	+= new EventHandler(control_FontChanged);
		}
		#endregion

		#region Public Properties
		public override object Renderer
		{
			get { return _renderer; }
			set
			{
				_renderer = (IComboBoxRenderer)value;
				base.Renderer = value;
			}
		}

		public IntPtr ChildHandle
		{
			get { return _listHWND; }
		}
		#endregion

		#region Overrides Methods
		// This method handles all windows messages
		protected override void WndProc(ref Message m)
		{
			if(DesignMode == true)
			{
				switch(m.Msg)
				{
				case NativeConstants.WM_SETFOCUS:
				case NativeConstants.WM_KILLFOCUS:
				case NativeConstants.WM_MOUSEMOVE:
				case NativeConstants.WM_MOUSELEAVE:
				case NativeConstants.WM_LBUTTONDOWN:
				case NativeConstants.WM_LBUTTONUP:
				case NativeConstants.WM_LBUTTONDBLCLK:
					base.WndProc(ref m);
					return;
				}
			}

			switch(m.Msg)
			{
			case NativeConstants.WM_PAINT:
				WmPaint(ref m);
				break;

			case NativeConstants.WM_SIZE:
				WmSize(ref m);
				break;

			case NativeConstants.WM_MOUSEMOVE:
				WmMouseMove(ref m);
				break;

			case NativeConstants.WM_MOUSELEAVE:
				WmMouseLeave(ref m);
				break;

			case NativeConstants.WM_LBUTTONUP:
				WmLButtonUp(ref m);
				break;

			case NativeConstants.WM_LBUTTONDOWN:
				WmLButtonDown(ref m);
				break;
			
			case NativeConstants.WM_LBUTTONDBLCLK:
				WmLButtonDown(ref m);
				break;

			case NativeConstants.WM_CTLCOLOREDIT:
				WmCtlColorEdit(ref m);
				break;

			case NativeConstants.WM_CTLCOLORLISTBOX:
				WmCtlColorListBox(ref m);
				break;

			case NativeConstants.WM_CTLCOLORSTATIC:
				WmCtlColorStatic(ref m);
				break;

			case NativeConstants.WM_PRINTCLIENT:
				WmPrintClient(ref m);
				return;

			case (int)SubclassMessages.SM_INITEXTENDER:
				SmInitExtender(ref m);
				break;

			case NativeMethods.WM_USER_COMBOCHILD:
				SmSetChildHandle(ref m);
				break;

			default:
				base.WndProc(ref m);
				break;
			}
		}

		private void WmPaint(ref Message m)
		{
			if(IsFlatStylesEnabled() == true)
			{
				DefWndProc(ref m);
			}
			else
			{
				// Get the dimensions of the client area
				RectangleX client = NativeHelper.GetClientRect(m.HWnd);

				if(_control.DropDownStyle == ComboBoxStyle.DropDownList && _control.DrawMode != DrawMode.Normal)
				{
					base.WndProc(ref m);

					IntPtr hdc = NativeMethods.GetDC(this.Handle);

					NativeMethods.ExcludeClipRect(hdc,
						_layout.ClientRectangle.Left+4,
						_layout.ClientRectangle.Top+1,
						_layout.ClientRectangle.Right-4,
						_layout.ClientRectangle.Bottom-1);

					GDISurface surface = _renderer.GetSurface(client.Size);

					OnPaint(surface, client, client);

					surface.BitBlt(hdc, client);

					NativeMethods.SelectClipRgn(hdc, IntPtr.Zero);
					NativeMethods.ReleaseDC(this.Handle, hdc);
				}
				else
				{
					IntPtr hdc = NativeMethods.BeginPaint(m.HWnd, out NativeMethods.PAINTSTRUCT paint);

					// Gets the clipping rectangle of the paint message
					RectangleX clip = NativeHelper.ToRectangle(paint.rcPaint);

					// If is a valid clipping rectangle then draw back to front
					if(clip.IsValid)
					{
						GDISurface surface = _renderer.GetSurface(client.Size);
						surface.SelectClip(clip);

						OnPaint(surface, client, clip);
						surface.BitBlt(hdc, clip);

						if(_control.DropDownStyle == ComboBoxStyle.DropDownList && 
							_control.Focused == true)
						{
							RectangleX fRect = _layout.ClientRectangle;

							NativeMethods.RECT rect = new NativeMethods.RECT(
								fRect.Left+1,
								_layout.ClientRectangle.Top+1,
								_layout.ClientRectangle.Right-1,
								_layout.ClientRectangle.Bottom-1);
							
							NativeMethods.DrawFocusRect(hdc, ref rect);
						}
					}
					
					NativeMethods.EndPaint(m.HWnd, ref paint);
				}

				m.Result = IntPtr.Zero;
			}
		}

		private void WmPrintClient(ref Message m)
		{
			DefWndProc(ref m);

			IntPtr hdc = m.WParam;

			if(hdc != IntPtr.Zero && _control.DropDownStyle != ComboBoxStyle.Simple)
			{
				RectangleX client = NativeHelper.GetWindowRect(m.HWnd);
			
				GDISurface surface = _renderer.GetSurface(client.Size);
				surface.Attach(hdc);

				if(_control.DropDownStyle == ComboBoxStyle.DropDown)
				{
					DrawDropDown(surface);
				}
				else
				{
					DrawDropDownList(surface);
				}

				surface.Detach(hdc);
			}

			m.Result = IntPtr.Zero;
		}

		/// <summary>
		/// Verifies that exist a reference to the ListBox and then sends the message 
		/// to be processed.
		/// </summary>
		/// <param name="m">Represents a Windows message</param>
		private void WmCtlColorListBox(ref Message m)
		{
			if(_control.Enabled)
				WmCtlColorEdit(ref m);
			else
				WmCtlColorStatic(ref m);
		}

		/// <summary>
		/// Verifies that exist a reference to the ComboBox and then sends the message 
		/// to be processed.
		/// </summary>
		/// <param name="m">Represents a Windows message</param>
		private void WmCtlColorStatic(ref Message m)
		{
			GDIColor foreColor = new GDIColor(_control.ForeColor);
			GDIColor backColor = new GDIColor(_control.BackColor);

			IntPtr hdc = m.WParam;

			if(_control.Enabled == false)
			{
				if(backColor.ColorIndex == KnownColor.Window)
				{
					NativeMethods.SetBkColor(hdc, _renderer.DisabledBackColor.Value);
					m.Result = _renderer.DisabledBkgrdBrush.Handle;
				}
				else if(backColor.IsSystemColor == true)
				{
					NativeMethods.SetBkColor(hdc, _renderer.GetSystemColor(backColor.ColorIndex).Value);
					m.Result = _renderer.GetSystemBrush(backColor.ColorIndex).Handle;
				}
				else
				{
					NativeMethods.SetBkColor(hdc, backColor.Value);
					m.Result = this.GetCustomBkgrdBrush(backColor).Handle;
				}
			}
		}

		/// <summary>
		/// Verifies that exist a reference to the Edit and updates the theme
		/// with the original control values.
		/// </summary>
		/// <param name="m">Represents a windows message.</param>
		private void WmCtlColorEdit(ref Message m)
		{
			IntPtr hdc = m.WParam;

			GDIColor foreColor = new GDIColor(_control.ForeColor);
			GDIColor backColor = new GDIColor(_control.BackColor);

			if(this.ShowDisabled == true)
			{
				NativeMethods.SetBkColor(hdc, _renderer.DisabledBackColor.Value);
				NativeMethods.SetTextColor(hdc, _renderer.GetSystemColor(SystemColorIndex.GrayText).Value);

				m.Result = _renderer.DisabledBkgrdBrush.Handle;
				return;
			}

			// Determines the foreground color of the text
			if(foreColor.ColorIndex == KnownColor.WindowText)
				NativeMethods.SetTextColor(hdc, _renderer.TextColor.Value);
			else if(foreColor.IsSystemColor == true)
				NativeMethods.SetTextColor(hdc, _renderer.GetSystemColor(foreColor.ColorIndex).Value);
			else
				NativeMethods.SetTextColor(hdc, foreColor.Value);

			// Determines the background color of the text
			if(backColor.ColorIndex == KnownColor.Window)
			{
				NativeMethods.SetBkColor(hdc, _renderer.BackColor.Value);
				m.Result = _renderer.BkgrdBrush.Handle;
			}
			else if(backColor.IsSystemColor == true)
			{
				NativeMethods.SetBkColor(hdc, _renderer.GetSystemColor(backColor.ColorIndex).Value);
				m.Result = _renderer.GetSystemBrush(backColor.ColorIndex).Handle;
			}
			else
			{
				NativeMethods.SetBkColor(hdc, backColor.Value);
				m.Result = this.GetCustomBkgrdBrush(backColor).Handle;
			}
		}

		private void SmInitExtender(ref Message m)
		{
			// Get the dimensions of the client area
			RectangleX client = NativeHelper.GetClientRect(m.HWnd);
			// Perform the layout based in the client area
			_layout.PerformLayout(client);
		
			if(_editHWND == IntPtr.Zero)
			{
				_editHWND = NativeMethods.FindWindowExW(m.HWnd, IntPtr.Zero, "Edit", IntPtr.Zero);
			}
			if(_listHWND == IntPtr.Zero)
			{
				_listHWND = NativeMethods.FindWindowExW(m.HWnd, IntPtr.Zero, "ComboLBox", IntPtr.Zero);
			}

			if(_editHWND != IntPtr.Zero)
			{
				OnChildHandleCreated(this, new ChildHandleCreatedEventArgs(_editHWND));
			}
			if(_listHWND != IntPtr.Zero)
			{
				OnChildHandleCreated(this, new ChildHandleCreatedEventArgs(_listHWND));
			}
		}
		private void SmSetChildHandle(ref Message m)
		{
			_listHWND = m.WParam;

			if(_editHWND == IntPtr.Zero)
			{
				_editHWND = NativeMethods.FindWindowExW(m.HWnd, IntPtr.Zero, "Edit", IntPtr.Zero);
			}
		}

		private void WmSize(ref Message m)
		{
			_layout.PerformLayout(new RectangleX(NativeHelper.MAKEPOINTS(m.LParam)));
			base.WndProc(ref m);
		}

		// Occurs when the user moves the mouse
		private void WmMouseMove(ref Message m)
		{
			base.WndProc(ref m);

			// This window behaves like button just when is DropDownType or DropDownList
			if(_control.DropDownStyle != ComboBoxStyle.Simple && !IsFlatStylesEnabled())
			{
				PointX mouse = NativeHelper.MAKEPOINTS(m.LParam);
				ComboBoxHitCode hitCode	= _layout.HitTest(mouse);

				// Determines the new state of the mouse
				if(_mouseState == MouseState.None) 
					_mouseState = MouseState.Hot;

				// Determines if the mouse is tracking for the leave event
				if(!_mouseTrack)
				{
					TrackMouseEvent(NativeConstants.TME_LEAVE);
					_mouseTrack	= true;
				}

				// Determines if the is necessary to repaint the control
				if(hitCode != _hitCode)
				{
					if(_hitCode != ComboBoxHitCode.NoWhere)
						RedrawComboBox(_hitCode, ComboBoxStates.Normal);

					RedrawComboBox(hitCode, ComboBoxStates.Hot);

					_hitCode = hitCode;
				}
			}
		}

		// Occurs when the user push the left mouse button
		private void WmLButtonDown(ref Message m)
		{
			if(_enableDropDown)
			{
				_mouseState	|= MouseState.Pressed;

				if(_control.DropDownStyle != ComboBoxStyle.Simple && IsFlatStylesEnabled() == false)
				{
					if(_hitCode == ComboBoxHitCode.Button)
					{
						RedrawComboBox(_hitCode, ComboBoxStates.Pressed);
					}
				}

				base.WndProc(ref m);
			}
		}

		// Occurs when the user release the left mouse button
		private void WmLButtonUp(ref Message m)
		{
			_mouseState &= ~MouseState.Pressed;

			if(_control.DropDownStyle != ComboBoxStyle.Simple && IsFlatStylesEnabled() == false)
			{
				if(_hitCode == ComboBoxHitCode.Button)
				{
					RedrawComboBox(_hitCode, ComboBoxStates.Hot);
				}
			}

			base.WndProc(ref m);
		}

		// Occurs when the track mouse messages detects that the mouse is leaving the component.
		private void WmMouseLeave(ref Message m)
		{
			base.WndProc(ref m);

			// Reset the state of the mouse
			_mouseState	= MouseState.None;
			_mouseTrack	= false;

			// This window behaves like button just when is DropDown or DropDownList
			if(_control.DropDownStyle != ComboBoxStyle.Simple && IsFlatStylesEnabled() == false)
			{
				RedrawComboBox(ComboBoxHitCode.ComboBox, ComboBoxStates.Normal);

				_hitCode = ComboBoxHitCode.NoWhere;
			}
		}
		#endregion

		#region Event OnChildHandleCreated
		private void OnChildHandleCreated(object sender, ChildHandleCreatedEventArgs e)
		{
			if(ChildHandleCreated != null)
				ChildHandleCreated(sender, e);
		}
		#endregion

		#region Event Frames
		private void control_FontChanged(object sender, EventArgs e)
		{
			if(_font != null)
			{
				_font.Dispose();
				_font = null;
			}

			if(_control.Font != Control.DefaultFont)
				_font = new GDIFont(_control.Font);
		}
		#endregion

		#region Overrides Dispose(Boolean)
		protected override void Dispose(bool disposing)
		{
			if(disposing && !this.IsDisposed)
			{
				if(_customBkgrdBrush != null) 
					_customBkgrdBrush.Dispose();
				if(_font != null) 
					_font.Dispose();

				ChildHandleCreated			= null;

				_control.FontChanged		-= new EventHandler(control_FontChanged);

				_renderer					= null;
				_control					= null;
				_font						= null;
				_customBkgrdBrush			= null;
			}
			
			base.Dispose(disposing);
		}
		#endregion

		#region Overrides InitializeControl(IntPtr)
		protected override void InitializeControl(IntPtr handle)
		{
			base.InitializeControl(handle);

			if(_control.DropDownStyle != ComboBoxStyle.DropDownList) 
				UpdateVisualStyles(false);
			if(_font == null && _control.Font != Control.DefaultFont)
				_font = new GDIFont(_control.Font);

			_layout.ButtonWidth	= SystemInformation.VerticalScrollBarWidth;
			_layout.BorderSize	= _renderer.BorderSize;
			_layout.PerformLayout((RectangleX)_control.ClientRectangle);

			// Simulate the reception of a short message to initialize the extender information.
			NativeMethods.PostMessageW(handle, (int)SubclassMessages.SM_INITEXTENDER, 0, 0);

			if(_control.DropDownStyle == ComboBoxStyle.Simple) 
				UpdateNCMetrics();

			Invalidate();
		}
		#endregion

		#region Overrides RestoreControl(IntPtr)
		protected override void RestoreControl(IntPtr handle)
		{
			base.RestoreControl(handle);

			if(_font != null)
			{
				_font.Dispose();
				_font = null;
			}

			if(_control.DropDownStyle != ComboBoxStyle.DropDownList) 
				UpdateVisualStyles(true);
			if(_control.DropDownStyle == ComboBoxStyle.Simple) 
				UpdateNCMetrics();

			Invalidate();
		}
		#endregion

		#region DrawComponent Methods
		private void OnPaint(GDISurface surface, RectangleX client, RectangleX clip)
		{
			if(_control.DropDownStyle == ComboBoxStyle.Simple)
			{
				DrawSimple(surface);
			}
			else if(_control.DropDownStyle == ComboBoxStyle.DropDown)
			{
				DrawDropDown(surface);
			}
			else
			{
				DrawDropDownList(surface);
			}
		}

		private void DrawDropDown(GDISurface surface)
		{
			ComboBoxStates state;

			if(!_control.Enabled || ShowDisabled == true) 
				state =	ComboBoxStates.Disabled;
			else if((_mouseState & MouseState.Pressed) != 0)
				state =	ComboBoxStates.Pressed;
			else if((_mouseState & MouseState.Hot) != 0)
				state =	ComboBoxStates.Hot;
			else
				state =	ComboBoxStates.Normal;

			_renderer.DrawComboBox(surface, _layout.Bounds, state);
			_renderer.DrawDropDownButton(surface, _layout.Button, state);
		}

		private void DrawDropDownList(GDISurface surface)
		{
			ComboBoxStates state;

			if(!_control.Enabled || ShowDisabled == true) 
				state =	ComboBoxStates.Disabled;
			else if((_mouseState & MouseState.Pressed) != 0)
				state =	ComboBoxStates.Pressed;
			else if((_mouseState & MouseState.Hot) != 0)
				state =	ComboBoxStates.Hot;
			else
				state =	ComboBoxStates.Normal;

			RectangleX content = _layout.ClientRectangle;
			content.Deflate(1);

			_renderer.DrawComboBox(surface, _layout.Bounds, state);
			_renderer.DrawDropDownButton(surface, _layout.Button, state);

			// Verifies that the DrawMode of the component is the default one
			if(_control.DrawMode == DrawMode.Normal)
			{
				bool focused = _control.Focused;

				// Verifies that the component text isn't owner-drawing.
				if(state == ComboBoxStates.Disabled)
				{
					surface.FillRectangle(content, _renderer.DisabledBkgrdBrush);
				}
				else
				{
					GDIColor backColor = new GDIColor(_control.BackColor);

					// Calls are based in the fact that the color wasn't a system color
					// if the color is a system color it will be looked in the color table.
					if(focused == true)
						surface.FillRectangle(content, _renderer.GetSystemBrush(KnownColor.Highlight));
					else
					{
						if(backColor.ColorIndex == KnownColor.Window)
							surface.FillRectangle(content, _renderer.BkgrdBrush);
						else if(backColor.IsSystemColor == true)
							surface.FillRectangle(content, _renderer.GetSystemBrush(backColor.ColorIndex));
						else
							surface.FillRectangle(content, backColor);
					}
				}

				GDIColor foreColor = new GDIColor(_control.ForeColor);

				// Verifies that the combobox's text isn't owner-drawing
				if(state == ComboBoxStates.Disabled)
				{
					foreColor = _renderer.GetSystemColor(SystemColorIndex.GrayText);
				}
				else
				{
					// If the component is focused the text color must be a particular one.
					if(focused == true)
						foreColor = _renderer.GetSystemColor(SystemColorIndex.HighLightText);
					else
					{
						// Calls are based in the fact that the color wasn't a system color
						// if the color is a system color it will be looked in the color table.
						if(foreColor.ColorIndex == KnownColor.WindowText)
							foreColor = _renderer.TextColor;
						else if(foreColor.IsSystemColor == true)
							foreColor = _renderer.GetSystemColor(foreColor.ColorIndex);
					}
				}

				RectangleX cl = content;
				cl.Deflate(1);

				_renderer.DrawText(surface, _control.Text, cl, _font, foreColor, 
					NativeConstants.DT_LEFT | NativeConstants.DT_VCENTER, 
					state);
			}
		}

		private void DrawSimple(GDISurface surface)
		{
			ComboBoxStates state;

			if(!_control.Enabled || ShowDisabled == true) 
				state = ComboBoxStates.Disabled;
			else
				state = ComboBoxStates.Normal;

			// If the size of the component is integral then the background must
			// be painted using a diferent color without taking account the 
			// active visual style color. 
			if(_control.IntegralHeight == true)
			{
				surface.FillRectangle(_layout.Bounds, _renderer.GetSystemBrush(SystemColorIndex.BtnFace));
			}
			// Retrieves information about the Edit Control so we can include it in the draw
			if(_editHWND == IntPtr.Zero)
			{
				_editHWND = NativeMethods.FindWindowExW(this.Handle, IntPtr.Zero, "Edit", IntPtr.Zero);
			}

			NativeMethods.RECT rect = new NativeMethods.RECT();
			NativeMethods.GetClientRect(_editHWND, ref rect);

			RectangleX clip = new RectangleX(rect.Width, rect.Height);
			clip.Grow(6, 6);

			_renderer.DrawComboBox(surface, clip, state);
		}

		// The combo box will be redraw when the mouse hot state changes and using visual styles
		private void RedrawComboBox(ComboBoxHitCode hitCode, ComboBoxStates state)
		{
			// Do not need to redraw when the control is disabled)
			if(ShowDisabled == true)
			{
				return;
			}

			// Retrives the device context of the control
			IntPtr hdc = NativeMethods.GetDC(Handle);

			NativeMethods.ExcludeClipRect(hdc,
				_layout.ClientRectangle.Left+1,
				_layout.ClientRectangle.Top+1,
				_layout.ClientRectangle.Right-1,
				_layout.ClientRectangle.Bottom-1);

			// Do the rendering
			GDISurface surface = _renderer.GetSurface(_layout.Bounds.Size);

			// Determines the object that must be rendered
			if(hitCode == ComboBoxHitCode.ComboBox)
			{
				_renderer.DrawComboBox(surface, _layout.Bounds, ComboBoxStates.Normal);
				_renderer.DrawDropDownButton(surface, _layout.Button, ComboBoxStates.Normal);
			}
			else
			{
				_renderer.DrawComboBox(surface, _layout.Bounds, state);
				_renderer.DrawDropDownButton(surface, _layout.Button, state);
			}

			// Go form surface to device context
			surface.BitBlt(hdc, _layout.Bounds);

			NativeMethods.SelectClipRgn(hdc, IntPtr.Zero);
			NativeMethods.ReleaseDC(Handle, hdc);
		}
		#endregion

		#region Methods
		private bool IsFlatStylesEnabled()
		{
			return (_renderer.EnableFlatStyles == true && 
				(_control.FlatStyle == FlatStyle.Flat || _control.FlatStyle == FlatStyle.Popup));
		}
		#endregion

		#region Internal Methods
		public GDIBrush GetCustomBkgrdBrush(GDIColor backColor)
		{
			if(backColor.IsEmpty) return null;
			
			if(_customBkgrdBrush == null)
			{
				_customBkgrdBrush = new GDIBrush(backColor);
			}
			else if(backColor != _customBkgrdBrush.Color)
			{
				_customBkgrdBrush.Dispose();
				_customBkgrdBrush = new GDIBrush(backColor);
			}
			return _customBkgrdBrush;
		}
		#endregion
		
		#region Internal Properties
		internal bool ShowDisabled
		{
			get { return _showDisabled; }
			set { _showDisabled = value;}
		}
		internal bool EnableDropDown
		{
			get { return _enableDropDown; }
			set { _enableDropDown = value; }
		}
		#endregion

	}
}
