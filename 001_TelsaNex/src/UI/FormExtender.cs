/*
 * Replaces the native non-client area of a Windows Forms form with skinned drawing. It intercepts
 * the form's window messages, computes its own frame margins, and paints the caption, borders,
 * caption buttons and menu bar through an IFormRenderer. WndProc sends standard messages to Wm*
 * handlers and private messages at or above WM_USER to Sm* handlers; several handlers post those
 * private messages to defer caption, frame, region and metric updates. A FormLayout holds the
 * rectangles of the frame parts and is refilled by the Layout* methods, and the drawing, hit-test
 * and region code all read it. A set of state flags shared by every handler records menu, sizing,
 * layering and initialization phases; several are set only around one default-processing call so
 * that re-entrant messages are handled differently. InitializeControl turns the skin on for a
 * handle and RestoreControl turns it off, and each resizes the form so its client size survives
 * the change in frame margins.
 */
namespace TelsaNex.UI {
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using TelsaNex.Drawing;
	using TelsaNex.UI.Interop;
	using TelsaNex.VisualStyles;

	/// <summary>
	/// Form-specific extender: adds frame layout, painting, regions and menu handling to
	/// ScrollableControlExtender. It is also the host passed to its ShadowExtender and a palette
	/// control whose colors the renderer can apply and restore.
	/// </summary>
	internal sealed class FormExtender: ScrollableControlExtender, IShadowWindow, IPaletteControl {

		#region Constants

		/// <summary>
		/// Bit masks for the flags kept in _states; each is a distinct power of two, so several can
		/// be set at once. Some record lasting facts (MDI child, layered, created). Others are set
		/// only for the length of one default-processing call (sizing, minimizing, internal style
		/// change, menu update lock).
		/// </summary>
		const int stateNone				= 0x00;
		const int stateUIQuery			= 0x01;
		const int stateMdiChild			= 0x02;
		const int stateHideAccel		= 0x04;
		const int stateHideFocus		= 0x08;
		const int stateRedrawCap		= 0x10;
		const int stateRgnUpdating		= 0x20;
		const int stateShowWindow		= 0x40;
		const int stateFormShown		= 0x80;
		const int stateFormClosing		= 0x100;
		const int stateCapBtnEnabled	= 0x200;
		const int stateCapVisible		= 0x400;
		const int stateFormClosed		= 0x800;
		const int stateMenuVisible		= 0x1000;
		const int stateMenuActive		= 0x2000;
		const int stateMouseMenu		= 0x4000;
		const int stateLockMenuUpdate	= 0x8000;
		const int stateSwpWndActivate	= 0x10000;
		const int stateSwpStateChanged	= 0x20000;
		const int stateUpdateMdiBtn		= 0x40000;
		const int stateBorderStyleChanging = 0x80000;
		const int stateInternalStyleChanging = 0x100000;
		const int stateInitializing		= 0x200000;
		const int stateCreated			= 0x400000;
		const int stateStyleChanged		= 0x800000;
		const int stateNoCloseBtn		= 0x1000000;
		const int stateLayered			= 0x2000000;
		const int stateDblBuffer		= 0x4000000;
		const int stateFormSizing		= 0x8000000;
		const int stateFormMinimizing	= 0x10000000;
		const int stateFormRestoring	= 0x20000000;
		const int stateFormMaximizing	= 0x40000000;

		/// <summary>
		/// Private message ids handled by the second switch in WndProc because they lie at or above
		/// WM_USER. Several are posted by this class to itself or to the MDI parent, so the work
		/// runs after the current message has been processed.
		/// </summary>
		const int smPaintParentBkgrd	= 0x3900;
		const int smRedrawMdiFrame		= 0x3902;
		const int smRedrawFrame			= 0x3903;
		const int smUpdateNCMetrics		= 0x390B;
		const int smUpdateRegion		= 0x390D;
		const int smDrawMenuBar			= 0x3910;
		const int smUpdateBorderStyle	= 0x3912;
		const int smGetFormState		= 0x3917;
		const int smRedrawCaptionText	= 0x3918;

		/// <summary>
		/// Values of WM_SIZE's wParam stored in _sizeState: restored 0, minimized 1, maximized 2.
		/// </summary>
		const int sizeRestored			= 0;
		const int sizeMinimized			= 1;
		const int sizeMaximized			= 2;

		/// <summary>
		/// Hit-test codes for the MDI child buttons drawn in the menu bar; OnNcMouseUp acts on the
		/// inclusive range 30 to 32.
		/// </summary>
		const int hitMdiMinButton		= 30;
		const int hitMdiRestoreButton	= 31;
		const int hitMdiCloseButton		= 32;

		#endregion

		#region Private Fields

		/// <summary>
		/// The same object as the base Layout, kept with its concrete type so that form-only
		/// members such as Caption, MenuBar and the button rectangles are reachable.
		/// </summary>
		FormLayout _layout;
		Form _form;
		MdiClient _mdiClient;
		ShadowExtender _shadow;
		IFormRenderer _renderer;
		/// <summary>
		/// Caption button now under the mouse; FormPart.Caption means none. The mouse handlers and
		/// redraw code compare against it to draw hot, pressed and normal looks.
		/// </summary>
		FormPart _captionButton;
		/// <summary>
		/// Active or inactive look set by WM_NCACTIVATE; it picks the frame drawing and the button
		/// state masks, and SmGetFormState returns it.
		/// </summary>
		FormStates _formState;
		FormBorderStyle _borderStyle;
		GDIIcon _icon;
		/// <summary>
		/// Client size saved before a minimize or maximize command; OnWindowStateChanged posts it
		/// back so that a restore keeps that client size.
		/// </summary>
		Size _restoredSize;
		DrawItemEventHandler _drawItemEventHandler;
		MeasureItemEventHandler	_measureItemEventHandler;
		/// <summary>
		/// Menus whose items were hooked for owner drawing, keyed by the menu itself; created on
		/// the first hook and set to null when cleared.
		/// </summary>
		Hashtable _menuCache;
		MainMenu _mainMenu;
		/// <summary>
		/// Frame thickness the skin adds around the client area, from GetNcMargins; it is added to
		/// client sizes whenever the form is resized.
		/// </summary>
		Margins _ncMargins;
		/// <summary>
		/// Region built for the current frame shape, owned by this object and deleted when replaced
		/// or on dispose; the window itself only ever receives a copy. It is zero when no frame
		/// part is transparent.
		/// </summary>
		IntPtr _formRegion;
		/// <summary>
		/// Scratch region created once in the constructor and reused for clipping by WmNcPaint and
		/// MenuItem_DrawItem.
		/// </summary>
		IntPtr _clipRgn;
		Color _backColor;
		/// <summary>
		/// Position where the system would lay out the menu bar, from GetSystemMenuOffset; its Y is
		/// subtracted from native menu item rectangles to place them on the skinned bar.
		/// </summary>
		PointX _menuOffset;
		State32	_states;
		WindowStyles _winStyles;
		WindowStates _winStates;
		/// <summary>
		/// Menu bar height: SM_CYMENU minus one by default, replaced by the real bar height from
		/// GetMenuBarInfo when a menu is shown.
		/// </summary>
		int	_menuHeight;
		/// <summary>
		/// Latest WM_SIZE type; _prevState keeps the one before it.
		/// </summary>
		int	_sizeState;
		int	_prevState;
		int _sysCommand;
		/// <summary>
		/// Monitor count read once at construction; when it is above one, CreateMaximizedRegion
		/// trims the maximized region.
		/// </summary>
		int _monitors;
		bool _dwmEnabled;
		/// <summary>
		/// True when the window class has CS_NOCLOSE, which forces the close button to be drawn
		/// disabled.
		/// </summary>
		bool _csNoClose;
		/// <summary>
		/// True while LockWindowUpdate is in effect because the cursor is over the MDI buttons
		/// during a menu loop; WmEnterIdle and WmExitMenuLoop release it.
		/// </summary>
		bool _mdiLocked;
		bool _doubleBuffered;
		/// <summary>
		/// Form text as last set, read from WM_SETTEXT, so that captions can be drawn without
		/// querying the window.
		/// </summary>
		string _cachedText;

		#endregion

		#region Constructors

		/// <summary>
		/// Empty styles make InitializeControl read the styles from the window handle instead of
		/// deriving them from form properties.
		/// </summary>
		public FormExtender(Form form) : this(form, WindowStyles.Empty) {}
		public FormExtender(Form form, WindowStyles styles) : base(form, new FormLayout()) {
			_form = form;
			_backColor = _form.BackColor;
			_ncMargins = new Margins(0);
			_layout = (FormLayout) Layout;
			_formState = FormStates.Normal;
			_captionButton = FormPart.Caption;
			// Empty region made once here and reused as a clip; Dispose deletes it.
			_clipRgn = NativeMethods.CreateRectRgn(0, 0, 0, 0);
			_shadow = new ShadowExtender(this);
			_winStyles = styles;
			_doubleBuffered = false;
			_monitors = SystemInformation.MonitorCount;
            _dwmEnabled = Platform.IsDesktopCompositionEnabled;
			_drawItemEventHandler = new DrawItemEventHandler(MenuItem_DrawItem);
			_measureItemEventHandler = new MeasureItemEventHandler(MenuItem_MeasureItem);
			// Keyboard cues start hidden and caption buttons start enabled; WM_UPDATEUISTATE later
			// changes the cue flags.
			_states = new State32(stateHideAccel | stateHideFocus | stateCapBtnEnabled);
			if(_form.IsMdiChild) _states[stateMdiChild] = true;
			// Dispose removes these handlers with new but equal delegates, which compare equal by
			// target and method.
			_form.FormClosed += new FormClosedEventHandler(form_FormClosed);
			_form.MdiChildActivate += new EventHandler(form_MdiChildActivate);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Reapplies the skin after a renderer or palette change: margins, size and region first,
		/// then form colors. It does nothing while the extender is not active.
		/// </summary>
		public override void Refresh() { 
			if(IsExtended) {
				RefreshNonClientSkin();
				UpdateControlColors();
			}
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// The setter casts to IFormRenderer, so assigning any other renderer type throws
		/// InvalidCastException.
		/// </summary>
		public override object Renderer { 
			get { return _renderer; } 
			set {
				_renderer = (IFormRenderer) value;
				base.Renderer = value;
			}
		}

		public bool DoubleBufferUI {
			get { return _doubleBuffered; }
			set { _doubleBuffered = value; }
		}

		/// <summary>
		/// Current frame region handle, still owned by this object, so callers must not delete it;
		/// zero when no part is transparent.
		/// </summary>
		public IntPtr NonClientRegion {
			get { return _formRegion; }
		}

		public Margins NonClientMargins {
			get { return _ncMargins; }
		}

		/// <summary>
		/// When false, OnNcHitTest turns hits on the close, minimize, maximize and help buttons
		/// into HTNOWHERE, and OnNcMouseUp sends no commands for them.
		/// </summary>
		public bool EnableCaptionButtons {
			get { return _states[stateCapBtnEnabled]; }
			set { _states[stateCapBtnEnabled] = value; }
		}

		#endregion

		#region Internal Properties

		protected override bool SizeBoxVisible { 
			get { return true; } 
		}

		public override bool IsForm {
			get { return true; }
		}

		public ShadowExtender Shadow {
			get { return _shadow; }
		}

		void IPaletteControl.UpdateControlColors() {
			UpdateControlColors();
		}

		void IPaletteControl.RestoreControlColors() {
			RestoreControlColors();
		}

		#endregion

		#region Methods: Form Message Handlers

		/// <summary>
		/// In design mode, mouse, cursor and position messages go straight to default processing so
		/// the designer handles them. WM_SHOWWINDOW is handled before the shadow sees any message,
		/// and WmShowWindow forwards it to the shadow itself after default processing. Every other
		/// message reaches the shadow first and then at most one handler; messages without a case
		/// go to the base extender.
		/// </summary>
		protected override void WndProc(ref Message m){
			if(DesignMode) {
				switch(m.Msg) {
					case HookManager.WM_ENABLE:
					case HookManager.WM_SETCURSOR:
					case HookManager.WM_WINDOWPOSCHANGING:
					case HookManager.WM_NCMOUSEMOVE:
					case HookManager.WM_NCLBUTTONDOWN:
					case HookManager.WM_NCLBUTTONUP:
					case HookManager.WM_NCLBUTTONDBLCLK:
					case HookManager.WM_NCRBUTTONDOWN:
					case HookManager.WM_NCRBUTTONUP:
					case HookManager.WM_MOUSEMOVE:
					case HookManager.WM_LBUTTONDOWN:
					case HookManager.WM_LBUTTONUP:
					case HookManager.WM_NCMOUSELEAVE:
						DefWndProc(ref m);
						return;
				}
			}
			if(m.Msg == HookManager.WM_SHOWWINDOW){
				WmShowWindow(ref m);
				return;
			}
			if(_shadow != null) _shadow.OnParentMessage(ref m);
			// The private sm* ids are at or above WM_USER, so this split keeps them apart from the
			// standard messages.
			if(m.Msg < WindowMessage.WM_USER) {
				switch(m.Msg){
					case WindowMessage.WM_PRINTCLIENT:		WmPrintClient(ref m);		break;
					case WindowMessage.WM_PAINT:			WmPaint(ref m);				break;
					case WindowMessage.WM_NCPAINT:			WmNcPaint(ref m);			break;
					case WindowMessage.WM_WINDOWPOSCHANGING:WmWindowPosChanging(ref m);	break;
					case WindowMessage.WM_WINDOWPOSCHANGED: WmWindowPosChanged(ref m);	break;
					case WindowMessage.WM_SETCURSOR:		WmSetCursor(ref m);			break;
					case WindowMessage.WM_NCCALCSIZE:		WmNcCalcSize(ref m);		break;
					case WindowMessage.WM_NCACTIVATE:		WmNcActivate(ref m);		break;
					case WindowMessage.WM_NCLBUTTONDOWN:	WmNcLButtonDown(ref m);		break;
					case WindowMessage.WM_NCLBUTTONDBLCLK:	WmNcLButtonDblClk(ref m);	break;
					case WindowMessage.WM_GETMINMAXINFO:	WmGetMinMaxInfo(ref m);		break;
					case WindowMessage.WM_SETTEXT:			WmSetText(ref m);			break;
					case WindowMessage.WM_SETICON:			WmSetIcon(ref m);			break;
					case WindowMessage.WM_ERASEBKGND:		WmEraseBkgrd(ref m);		break;
					case WindowMessage.WM_SIZE:				WmSize(ref m);				break;
					case WindowMessage.WM_CREATE:			WmCreate(ref m);			break;
					case WindowMessage.WM_SYSCOMMAND:		WmSysCommand(ref m);		break;
					case WindowMessage.WM_CLOSE:			WmClose(ref m);				break;
					case WindowMessage.WM_SETTINGCHANGE:	WmSettingChange(ref m);		break;
					case WindowMessage.WM_STYLECHANGED:		WmStyleChanged(ref m);		break;
					case WindowMessage.WM_SYNCPAINT: 		WmSyncPaint(ref m);		break;
					case WindowMessage.WM_ACTIVATEAPP: 		WmActivateApp(ref m);		break;
					case WindowMessage.WM_UPDATEUISTATE: 	WmUpdateUIState(ref m);		break;
					case WindowMessage.WM_INITMENUPOPUP: 	WmInitMenuPopup(ref m);		break;
					case WindowMessage.WM_ENTERIDLE: 		WmEnterIdle(ref m);			break;
					case WindowMessage.WM_NCUAHDRAWCAPTION:	WmNcUahDrawCaption(ref m);	break;
					case WindowMessage.WM_NCUAHDRAWFRAME:	WmNcUahDrawFrame(ref m);	break;
					case WindowMessage.WM_DWMCOMPOSITIONCHANGED:
						WmDWMCompositionChanged(ref m);
						break;
					case WindowMessage.WM_ENTERMENULOOP:
						WmEnterMenuLoop(ref m);
						break;
					case WindowMessage.WM_EXITMENULOOP:
						WmExitMenuLoop(ref m);
						break;
					default:
						base.WndProc(ref m);
						break;
				}
			}
			else {
				switch(m.Msg) {
					case smPaintParentBkgrd:		SmPaintParentBkgrd(ref m);	break;
					case smRedrawMdiFrame:			SmRedrawMdiFrame(ref m);	break;
					case smRedrawFrame:				SmRedrawFrame(ref m);		break;
					case smUpdateNCMetrics:			SmUpdateNCMetrics(ref m);	break;
					case smUpdateRegion:			SmUpdateRegion(ref m);		break;
					case smDrawMenuBar:				SmDrawMenuBar(ref m);		break;
					case smUpdateBorderStyle:		SmUpdateBorderStyle(ref m); break;
					case smGetFormState:			SmGetFormState(ref m);		break;
					case smRedrawCaptionText:		SmRedrawCaptionText(ref m); break;
					default:
						base.WndProc(ref m);
						break;
				}
			}
		}

		/// <summary>
		/// When the renderer paints backgrounds and a DC is given, WM_PRINTCLIENT is answered by
		/// painting the client into that DC; otherwise the base handles it.
		/// </summary>
		private void WmPrintClient(ref Message m) {
			if(_renderer.EraseControlBackground && EraseBackground && m.WParam!=IntPtr.Zero) {
				WmPaint(m.WParam);
				m.Result = IntPtr.Zero;
			}
			else base.WndProc(ref m);
		}

		private void WmPaint(ref Message m) {
			base.WndProc(ref m);
		}

		/// <summary>
		/// Renders the whole client rectangle into the renderer's shared surface and copies it to
		/// the given DC.
		/// </summary>
		private void WmPaint(IntPtr hDC) {
			RectangleX client = NativeHelper.GetClientRect(Handle);
			GDISurface surface = ((IRendererContext) _renderer).GetSurface(client.Size);
			OnPaint(surface, client, client);
			surface.BitBlt(hDC, client);
		}

		/// <summary>
		/// Paints only the DC's clip box: the background is drawn into a client-sized buffer
		/// clipped to that box, and only that box is copied out. The result 1 tells Windows the
		/// background is erased, even when the clip box is empty and nothing is drawn.
		/// </summary>
		private void WmEraseBkgrd(ref Message m) {
			if(_renderer.EraseControlBackground && EraseBackground && m.WParam!=IntPtr.Zero) {
				IntPtr hDC = m.WParam;
				NativeMethods.RECT clip;
				NativeMethods.GetClipBox(hDC, out clip);
				RectangleX clipRect = NativeHelper.ToRectangle(clip);
				if(clipRect.IsValid) {
					RectangleX rcClient = NativeHelper.GetClientRect(m.HWnd);
					GDISurface surface = ((IRendererContext) _renderer).GetSurface(rcClient.Size);
					surface.SelectClip(clipRect);
					OnPaintBackground(surface, rcClient, clipRect);
					surface.BitBlt(hDC, clipRect);
				}
				m.Result = new IntPtr(1);
			}
			else base.WndProc(ref m);
		}

		/// <summary>
		/// After default sync painting, child controls are made to repaint at once.
		/// </summary>
		private void WmSyncPaint(ref Message m) {
			DefWndProc(ref m);
			UpdateControls();
		}

		/// <summary>
		/// Rereads whether composition is on and keeps DWM non-client rendering off. It then
		/// switches between layered and region mode: a layered form that can no longer be layered
		/// drops its layered style and gets a region, and a region form that now can be layered
		/// gets rebuilt. UpdateFormRegion sets stateLayered to match.
		/// </summary>
		private void WmDWMCompositionChanged(ref Message m) {
			base.WndProc(ref m);
			NativeMethods.DwmIsCompositionEnabled(out _dwmEnabled);
			EnableDWMRendering(false);
			if(_states[stateLayered] && !IsLayeredFormEnabled()) {
				UpdateLayeredStyles(false);
				UpdateFormRegion(_layout.Bounds);
			}
			else if(!_states[stateLayered]&& IsLayeredFormEnabled()){
				UpdateFormRegion(_layout.Bounds);
			}
			DefWndProc(ref m);
		}

		/// <summary>
		/// A non-zero wParam means the application is being activated.
		/// </summary>
		private void WmActivateApp(ref Message m) {
			DefWndProc(ref m);
			if(m.WParam != IntPtr.Zero) UpdateControls();
		}

		/// <summary>
		/// Paint window non-client area.
		/// </summary>
		/// <param name="m">A Windows Message.</param>
		private void WmNcPaint(ref Message m) {
			// A wParam equal to the whole-window value, or a region rebuild in progress, repaints
			// the entire frame. Otherwise the update region in wParam, given in screen
			// coordinates, is copied into _clipRgn, shifted by the window origin into window
			// coordinates and used as the clip.
			IntPtr dc = NativeMethods.GetDCEx(m.HWnd, IntPtr.Zero, 
				HookManager.DCX_WINDOW|HookManager.DCX_CACHE|HookManager.DCX_CLIPSIBLINGS);
			RectangleX bounds  = NativeHelper.GetWindowBounds(m.HWnd);
			GDISurface surface = ((IRendererContext) _renderer).GetSurface(bounds.Size);

			// Layered forms first fill the frame area with the renderer's transparent color, so
			// pixels the frame leaves unpainted are keyed out.
			if(_states[stateLayered]) surface.FillRectangle(
				new RectangleX(bounds.Size), _layout.ClientMargins,
				_renderer.TransparentRegionColor);
			
			if(NativeHelper.TOINT32(m.WParam) == (int)SpecialRegion.Whole || _states[stateRgnUpdating]) {
				// Moves bounds to window coordinates with the origin at 0,0.
				bounds.Offset(-bounds.X, -bounds.Y);
				if(IsDoubleBufferedEnabled() && _states[stateDblBuffer]) {
                    _states[stateDblBuffer] = false;
					try {
						GDISurface dBuffer = ((IRendererContext) _renderer).GetDoubleBuffer(bounds.Size);
						NativeMethods.SendMessageW(Handle, HookManager.WM_PRINT, dBuffer.Handle,
							new IntPtr(HookManager.PRF_CHILDREN|HookManager.PRF_CLIENT|
							HookManager.PRF_ERASEBKGND|HookManager.PRF_NONCLIENT));
						dBuffer.BitBlt(dc, bounds);
					}
					catch {}
				}
				else {
					OnNcPaint(surface, bounds, IntPtr.Zero);
					Margins margins = _layout.ClientMargins;
					// Copies only the four strips around the client area, so client content is not
					// overwritten. With bounds 800x600 and client margins top 30, left 4, right 4,
					// bottom 4 the strips are (0,0)-(800,30), (0,30)-(4,596), (796,30)-(800,596)
					// and (0,596)-(800,600).
					surface.BitBlt(dc, new RectangleX(bounds.Left, bounds.Top, bounds.Right, bounds.Top + margins.Top));
					surface.BitBlt(dc, new RectangleX(bounds.Left, bounds.Top + margins.Top, bounds.Left + margins.Left, bounds.Bottom - margins.Bottom));
					surface.BitBlt(dc, new RectangleX(bounds.Right - margins.Right, bounds.Top + margins.Top, bounds.Right, bounds.Bottom - margins.Bottom));
					surface.BitBlt(dc, new RectangleX(bounds.Left, bounds.Bottom -margins.Bottom, bounds.Right, bounds.Bottom));
				}
			}
			else {
				// RGN_COPY with no second region copies the update region into _clipRgn, so the
				// region owned by the message is left unchanged.
				NativeMethods.CombineRgn(_clipRgn, m.WParam, IntPtr.Zero, RegionCombineMode.RGN_COPY);
				NativeMethods.OffsetRgn(_clipRgn, -bounds.X, -bounds.Y);
				NativeMethods.SelectClipRgn(dc, _clipRgn);
				// The client area is excluded so its content stays. During a menu loop the menu
				// bar is excluded too, leaving the system's drawing of the open menu untouched.
				NativeMethods.ExcludeClipRect(dc, _layout.ClientRectangle.Left, _layout.ClientRectangle.Top, _layout.ClientRectangle.Right, _layout.ClientRectangle.Bottom);
				if(_states[stateMenuActive]) {
					NativeMethods.ExcludeClipRect(dc, _layout.MenuBar.Left, _layout.MenuBar.Top, _layout.MenuBar.Right, _layout.MenuBar.Bottom);
				}
				surface.SelectClip(_clipRgn);
				bounds.Offset(-bounds.X, -bounds.Y);
				OnNcPaint(surface, bounds, IntPtr.Zero);
				Margins margins = _layout.ClientMargins;
				surface.BitBlt(dc, new RectangleX(bounds.Left, bounds.Top, bounds.Right, bounds.Top + margins.Top));
				surface.BitBlt(dc, new RectangleX(bounds.Left, bounds.Top + margins.Top, bounds.Left + margins.Left, bounds.Bottom - margins.Bottom));
				surface.BitBlt(dc, new RectangleX(bounds.Right - margins.Right, bounds.Top + margins.Top, bounds.Right, bounds.Bottom - margins.Bottom));
				surface.BitBlt(dc, new RectangleX(bounds.Left, bounds.Bottom -margins.Bottom, bounds.Right, bounds.Bottom));
				NativeMethods.SelectClipRgn(dc, IntPtr.Zero);
			}
			// The DC from GetDCEx is released on both paths, and a zero result marks the message
			// handled.
			NativeMethods.ReleaseDC(m.HWnd, dc);
			m.Result = IntPtr.Zero;
		}

		/// <summary>
		/// Calculate window non-client area.
		/// </summary>
		/// <param name="m">A Windows Message.</param>
		private void WmNcCalcSize(ref Message m) {
			// During an internal style change the message goes to default processing, because
			// WmNcUpdateCaptionStyles itself causes this message. Otherwise window states are
			// refreshed, except while initializing.
			if(_states[stateInternalStyleChanging]) {
				DefWndProc(ref m);
				return;
			}
			NativeMethods.NCCALCSIZE_PARAMS ncsp = new NativeMethods.NCCALCSIZE_PARAMS();
			// The structure is read before any default processing, so rgrc1 here holds the
			// proposed window rectangle.
			ncsp = (NativeMethods.NCCALCSIZE_PARAMS) Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.NCCALCSIZE_PARAMS));
			
			if(!_states[stateInitializing]) UpdateWindowStates();
			
			// With a non-zero wParam the skin computes the client rectangle in window-local
			// coordinates through OnNcCalcSize, then shifts it back by the proposed window origin.
			// For example, a proposed window at (100,50) is measured from (0,0), and a local
			// client left of 4 and top of 30 becomes 104 and 80. The structure written back
			// carries the values read before default processing.
			if(NativeHelper.TOINT32(m.WParam) != 0) {
				WmNcUpdateCaptionStyles(ref m);
				RectangleX client = NativeHelper.ToRectangle(ncsp.rgrc1);
				RectangleX clientBounds  = new RectangleX(client.Width, client.Height);
				RectangleX originalClientBounds = clientBounds;
				OnNcCalcSize(clientBounds, ref originalClientBounds);
				originalClientBounds.Offset(client.X, client.Y);
				ncsp.rgrc1 = NativeHelper.FromRectangle(originalClientBounds);
				Marshal.StructureToPtr(ncsp, m.LParam, false);
				// WVR_VALIDRECTS together with WVR_REDRAW makes Windows redraw the whole window
				// instead of keeping its old pixels.
				m.Result = (IntPtr) (HookManager.WVR_VALIDRECTS|HookManager.WVR_REDRAW);
			}
			else DefWndProc(ref m);
		}

		/// <summary>
		/// On unthemed systems, for a captioned form that is not an MDI container, default
		/// processing runs with WS_BORDER and WS_DLGFRAME removed, so Windows reserves no room for
		/// its own caption; the style is restored right after. The internal-change flag keeps
		/// WmNcCalcSize and WmStyleChanged from reacting to these two style writes. Themed systems,
		/// and cases where the combined menu-visible and MDI-child state test is true, get plain
		/// default processing.
		/// </summary>
		private void WmNcUpdateCaptionStyles(ref Message m) {
			if(Platform.IsAppThemed || _states[stateMenuVisible|stateMdiChild]) {
				DefWndProc(ref m);
				return;
			}
			if(_winStyles.Caption && !_form.IsMdiContainer) {
				_states[stateInternalStyleChanging] = true;
				int tmp = NativeHelper.GetWindowLongInt(m.HWnd, HookManager.GWL_STYLE);
				NativeHelper.SetWindowLong(m.HWnd, HookManager.GWL_STYLE, tmp&~(HookManager.WS_BORDER|HookManager.WS_DLGFRAME));
				DefWndProc(ref m);
				NativeHelper.SetWindowLong(m.HWnd, HookManager.GWL_STYLE, tmp);
				_states[stateInternalStyleChanging] = false;
			}
		}

		/// <summary>
		/// An lParam of -1 stops default processing from repainting the frame, which the skin
		/// paints itself. Becoming inactive also marks the caption for a redraw on the next
		/// non-client cursor message.
		/// </summary>
		private void WmNcActivate(ref Message m) {
			m.LParam = new IntPtr(-1);
			DefWndProc(ref m);
			bool active = NativeHelper.TOINT32(m.WParam) != 0;
			if(active) _formState = FormStates.Normal;
			else {
				_formState = FormStates.InActive;
				_states[stateRedrawCap] = true;
			}
			// In design mode the frame is drawn directly through RedrawFrameInternal. At runtime
			// the frame is redrawn, and on activation the child controls are also repainted at
			// once.
			if(DesignMode) {
				if(_winStyles.Framed) RedrawFrameInternal(RectangleX.Empty);
			}
			else if(_winStyles.Framed) {
				RedrawFrame();
				if(!Platform.IsAppThemed) InvalidateCaption(false);
				if(active) UpdateControls();
			}
		}

		/// <summary>
		/// Caption clicks get default processing first. On unthemed captioned forms, a hovered
		/// button is then drawn pressed, or the caption is invalidated. Unless the window is
		/// maximized, caption and border presses are turned into WM_SYSCOMMAND move or size
		/// commands.
		/// </summary>
		private void WmNcLButtonDown(ref Message m){
			int hitCode = NativeHelper.TOINT32(m.WParam);
			if(hitCode == HookManager.HTCAPTION) DefWndProc(ref m);
			if(!Platform.IsAppThemed && _winStyles.Caption) {
				if(_captionButton != FormPart.Caption)
					RedrawCaptionButton(_captionButton, CaptionButtonStates.Pressed);
				else InvalidateCaption(true);
				_states[stateRedrawCap] = false;
			}
			if(_sizeState != sizeMaximized) {
				if(hitCode == HookManager.HTCAPTION) {
					NativeMethods.SendMessageW(Handle, HookManager.WM_SYSCOMMAND, HookManager.SC_MOVE + HookManager.HTCAPTION, m.LParam);
				}
				else if(hitCode >= HookManager.HTSIZEFIRST && hitCode <= HookManager.HTBORDER){
					// Turns a border hit code into SC_SIZE plus an edge number. HTLEFT, the first
					// sizing code, gives SC_SIZE+1; HTBOTTOMRIGHT gives SC_SIZE+8; HTBORDER gives
					// SC_SIZE+9.
					NativeMethods.SendMessageW(Handle, WindowMessage.WM_SYSCOMMAND, hitCode-HookManager.HTSIZEFIRST+1+ HookManager.SC_SIZE, m.LParam);
				}
				else {
					base.WndProc(ref m);
				}
			}
			else {
				base.WndProc(ref m);
			}
		}

		/// <summary>
		/// Double clicks outside the caption are swallowed with a zero result; on the caption,
		/// default processing does the maximize or restore.
		/// </summary>
		private void WmNcLButtonDblClk(ref Message m){
			int hitCode = NativeHelper.TOINT32(m.WParam);
			if(hitCode == HookManager.HTCAPTION) {
				DefWndProc(ref m);
				return;
			}
			m.Result = IntPtr.Zero;
		}

		/// <summary>
		/// After a style change not made by the extender itself, styles are reread from the handle
		/// and the margins recomputed; stateStyleChanged records that this happened.
		/// </summary>
		private void WmStyleChanged(ref Message m) {
			base.WndProc(ref m);
			if(!_states[stateInternalStyleChanging]) {
                _winStyles = new WindowStyles(Handle);
				_ncMargins = GetNcMargins(_winStyles, true);
				_states[stateStyleChanged] = true;
				if(!Platform.IsAppThemed && !_states[stateInitializing] && _winStyles.Caption) {
					InvalidateCaption(true);
				}
			}
		}

		/// <summary>
		/// Returning zero without default processing suppresses the system's own caption and frame
		/// drawing for these messages.
		/// </summary>
		private void WmNcUahDrawCaption(ref Message m) {
			m.Result = IntPtr.Zero;
		}

		private void WmNcUahDrawFrame(ref Message m) {
			m.Result = IntPtr.Zero;
		}

		/// <summary>
		/// For a maximized MDI child whose proposed x and y are both negative, the position and
		/// size are replaced with GetMaximizedMDIBounds, so the skinned frame fits the MDI client
		/// area. An empty result leaves the proposal as it was.
		/// </summary>
		private void WmWindowPosChanging(ref Message m) {
			if(_states[stateMdiChild]) {
				NativeMethods.WINDOWPOS swp = new NativeMethods.WINDOWPOS();
				swp = (NativeMethods.WINDOWPOS) Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.WINDOWPOS));
				if(swp.y < 0 && swp.x < 0 && NativeMethods.IsZoomed(m.HWnd)) {
					RectangleX childMaximized = GetMaximizedMDIBounds(); //Client area of MDI
					if(!childMaximized.IsEmpty) {
						swp.x = childMaximized.Left;
						swp.y = childMaximized.Top;
						swp.cx = childMaximized.Width;
						swp.cy = childMaximized.Height;
						Marshal.StructureToPtr(swp, m.LParam, false);
					}
				}
			}
			DefWndProc(ref m);
		}

		private void WmWindowPosChangingOld(ref Message m) {
			if(_states[stateMdiChild]) {
				NativeMethods.WINDOWPOS swp = new NativeMethods.WINDOWPOS();
				swp = (NativeMethods.WINDOWPOS) Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.WINDOWPOS));
				if(swp.y < 0 && swp.x < 0 && NativeMethods.IsZoomed(m.HWnd)) {
					int dy = -swp.y;
					int dx = -swp.x;
					swp.x = -_ncMargins.Left;
					swp.y = -_ncMargins.Top;
					swp.cx = swp.cx - dx*2 + _ncMargins.Left + _ncMargins.Right;
					swp.cy = swp.cy - dy - dx + _ncMargins.Top + _ncMargins.Bottom;
					Marshal.StructureToPtr(swp, m.LParam, false);
				}
			}
			DefWndProc(ref m);
		}

		private void WmWindowPosChanged(ref Message m) {
			if(m.LParam == IntPtr.Zero) { DefWndProc(ref m); return; } // Mono sends it without a WINDOWPOS
			NativeMethods.WINDOWPOS wp = new NativeMethods.WINDOWPOS();
			wp = (NativeMethods.WINDOWPOS) Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.WINDOWPOS));
			// Both swp flags are reset on every message. In design mode one exact flag combination
			// only invalidates the frame. At runtime another marks an activation reposition, which
			// later makes unthemed forms invalidate the caption.
			_states[stateSwpWndActivate] = false;
			_states[stateSwpStateChanged] = false;
			if(DesignMode) {
				if(wp.flags == 0x1837) {
					InvalidateFrame();
					m.Result = IntPtr.Zero;
					return;
				}
				else {
					DefWndProc(ref m);
					return;
				}
			}
			else {
				if(wp.flags == 0x1803) {
					_states[stateSwpWndActivate] = true;
				}
			}
			DefWndProc(ref m);
			// A reported state change sets its flag and goes to OnWindowStateChanged, after
			// default processing has applied it.
			if((wp.flags&HookManager.SWP_STATECHANGED) != 0) {
				_states[stateSwpStateChanged] = true;
				OnWindowStateChanged(wp.flags);
			}
			if(_states[stateSwpWndActivate] && !Platform.IsAppThemed) {
				InvalidateCaption(true);
			}
		}

		/// <summary>
		/// Records the previous and the new WM_SIZE type. Outside initialization the region is
		/// rebuilt from the window rectangle for restored and maximized sizes; for minimized sizes
		/// only when the window is a child.
		/// </summary>
		private void WmSize(ref Message m) {
			_prevState = _sizeState;
			_sizeState = NativeHelper.TOINT32(m.WParam);
			if(!_states[stateInitializing]) {
				switch(_sizeState) {
					case sizeMinimized:
						if(_winStyles.Child) {
							UpdateFormRegion(NativeHelper.GetWindowRect(m.HWnd));
						}
						break;
					case sizeRestored:
					case sizeMaximized:
						UpdateFormRegion(NativeHelper.GetWindowRect(m.HWnd));
						break;
				}
			}
			base.WndProc(ref m);
		}

		/// <summary>
		/// The low word is the action and the high word the cue flags. The flags are updated from
		/// the action, and the frame is redrawn only when one of them changes. For example,
		/// UIS_CLEAR with UISF_HIDEACCEL while accelerators are hidden clears the flag and
		/// repaints, while a repeated UIS_SET does not repaint.
		/// </summary>
		private void WmUpdateUIState(ref Message m) {
			base.WndProc(ref m);
			int action = NativeHelper.LOWORD(m.WParam);
			int state = NativeHelper.HIWORD(m.WParam);
			bool hideFocus = _states[stateHideFocus];
			bool hideAccel = _states[stateHideAccel];
			if(action == HookManager.UIS_SET) {
				if((state&HookManager.UISF_HIDEFOCUS) != 0) hideFocus = true;
				if((state&HookManager.UISF_HIDEACCEL) != 0) hideAccel = true;
			}
			else if(action == HookManager.UIS_CLEAR) {
				if((state&HookManager.UISF_HIDEFOCUS) != 0) hideFocus = false;
				if((state&HookManager.UISF_HIDEACCEL) != 0) hideAccel = false;
			}
			if(hideAccel != _states[stateHideAccel] || hideFocus != _states[stateHideFocus]) {
				_states[stateHideAccel] = hideAccel;
				_states[stateHideFocus] = hideFocus;
				RedrawFrameInternal(RectangleX.Empty);
			}
			else { 
				_states[stateHideAccel] = hideAccel;
				_states[stateHideFocus] = hideFocus;
			}
		}

		/// <summary>
		/// A zero wParam means the loop was not started by TrackPopupMenu, so it is the menu bar or
		/// system menu. The popup count and menu offset are reset before the loop starts, so
		/// WmInitMenuPopup measures from fresh values.
		/// </summary>
		private void WmEnterMenuLoop(ref Message m) {
			if(m.WParam == IntPtr.Zero) {
				_states[stateMenuActive] = true;
				//reset count
				Menu32Extender.PopupCount = 0;
				//reset offset
				_menuOffset = GetSystemMenuOffset();
				if(_layout.MenuVisible || _layout.MDIVisible) {
					RedrawMenuBar();
				}
				InvalidateCaption(true);
				DefWndProc(ref m);
			} 
			else DefWndProc(ref m);
		}

		/// <summary>
		/// Clears the popup offset. If a menu-bar loop was active, any MDI-button update lock is
		/// released before the menu bar is redrawn in its idle look.
		/// </summary>
		private void WmExitMenuLoop(ref Message m) {
			Menu32Extender.MenuOffset = PointX.Empty;
			if(_states[stateMenuActive]){
				_states[stateMenuActive] = false;
				//reset count
				Menu32Extender.PopupCount = 0;
				if(_layout.MenuVisible || _layout.MDIVisible) {
					if(_mdiLocked) {
						_mdiLocked = false;
						NativeMethods.LockWindowUpdate(IntPtr.Zero);
					}
					RedrawMenuBar();
				}
			} 
			DefWndProc(ref m);
		}

		/// <summary>
		/// An offset is computed only for popups of the form's menu: a high word of zero means it
		/// is not the window menu, and Menu32Extender.PopupCount must be zero. The low word of
		/// lParam is the item index. The offset moves the item's bottom from the system menu
		/// position onto the skinned bar: item Y 31, menu offset Y 31, bar Y 30 and height 20 give
		/// 50, or 48 on themed Vista and later.
		/// </summary>
		private void WmInitMenuPopup(ref Message m) {
			Menu32Extender.MenuOffset = PointX.Empty;
			if(NativeHelper.HIWORD(m.LParam) == 0 && Menu32Extender.PopupCount == 0) {
				MainMenu mMenu = GetActiveMenu();
				if(mMenu != null) {
					int index = NativeHelper.LOWORD(m.LParam);
					if(index >= 0) {
						RectangleX rect = GetMenuItemRect(mMenu.Handle, index, RectangleX.Empty);
						if(Platform.IsWinVistaPlus && Platform.IsAppThemed) {
							Menu32Extender.MenuOffset = new PointX(0, (rect.Y - _menuOffset.Y) + _layout.MenuBar.Y + rect.Height - 2);
						}
						else {
							Menu32Extender.MenuOffset = new PointX(0, (rect.Y - _menuOffset.Y) + _layout.MenuBar.Y + rect.Height);
						}
					}
				}
			}
			// The update lock makes SmDrawMenuBar skip re-hooking while default processing
			// initializes the popup.
			_states[stateLockMenuUpdate] = true;
			DefWndProc(ref m);
			_states[stateLockMenuUpdate] = false;
		}

		/// <summary>
		/// While a menu is shown, this tracks the cursor near the MDI buttons at the right end of
		/// the menu bar. The hot zone starts 80 pixels left of the bar's right edge and has 6
		/// pixels of slack: a bar with right 800, top 30 and bottom 50 gives (720,24)-(806,56).
		/// Entering the zone redraws the buttons and locks window updates until the cursor leaves
		/// or the loop ends; leaving unlocks first and then redraws.
		/// </summary>
		private void WmEnterIdle(ref Message m) {
			DefWndProc(ref m);
			if(NativeHelper.TOINT32(m.WParam) == HookManager.MSGF_MENU) {
				if(_states[stateMenuActive] || _layout.MDIVisible) {
					NativeMethods.POINT nativePoint;
					NativeMethods.GetCursorPos(out nativePoint);
					PointX pos = new PointX(nativePoint.X, nativePoint.Y);
					if(_layout.MDIVisible) {
						RectangleX rcMdi = new RectangleX(_layout.MenuBar.Right - 80, _layout.MenuBar.Top - 6, _layout.MenuBar.Right + 6, _layout.MenuBar.Bottom + 6);
						PointX ptLogical = NativeHelper.DeviceToLogical(Handle, pos);
						if(rcMdi.Contains(ptLogical)) {
							if(!_mdiLocked) {
								_mdiLocked = true;
								RedrawMDIButtons((Rectangle) rcMdi);
								NativeMethods.LockWindowUpdate(Handle);
							}
						}
						else {
							if(_mdiLocked) {
								_mdiLocked = false;
								NativeMethods.LockWindowUpdate(IntPtr.Zero);
								RedrawMDIButtons((Rectangle) rcMdi);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// A change to the non-client metrics in the system settings makes the frame metrics be
		/// recomputed.
		/// </summary>
		private void WmSettingChange(ref Message m) {
			DefWndProc(ref m);
			if(NativeHelper.TOINT32(m.WParam) == HookManager.SPI_SETNONCLIENTMETRICS) {
				UpdateNCMetrics();
			}
		}

		/// <summary>
		/// Showing the window, or a show caused by another window's un-maximize or by the parent
		/// opening, sets the double-buffer flag. After default processing, MDI children post a
		/// frame redraw, layered MDI containers get their layered style, and the shadow is told
		/// about the show. All of this is skipped if the extender was disposed during default
		/// processing.
		/// </summary>
		private void WmShowWindow(ref Message m) {
			int showWindow = NativeHelper.TOINT32(m.WParam);
			int status = NativeHelper.TOINT32(m.LParam);
			if(showWindow != 0 || 
				status == HookManager.SW_OTHERUNZOOM || 
				status == HookManager.SW_PARENTOPENING) {
				_states[stateDblBuffer] = true;
			}
			base.WndProc(ref m);
			if(!IsDisposed) {
				_states[stateShowWindow] = true;
				if(_states[stateMdiChild] && showWindow != 0) {
					_states[stateFormShown] = true;
					NativeMethods.PostMessageW(m.HWnd, smRedrawMdiFrame, IntPtr.Zero, IntPtr.Zero);
				}
				if(IsLayeredFormEnabled() && _form.IsMdiContainer) UpdateLayeredStyles(true);
				if(_shadow != null) _shadow.OnParentMessage(ref m);
			}
		}

		private void WmMdiActivate(ref Message m) {
			DefWndProc(ref m);
			NativeMethods.PostMessageW(m.HWnd, smRedrawMdiFrame, IntPtr.Zero, IntPtr.Zero);
		}

		/// <summary>
		/// The low word of lParam is the hit-test code. On a sizable window that is not maximized,
		/// edge and corner codes set the matching resize cursor and return 1, which stops further
		/// cursor handling. Any non-client hit also performs a caption redraw that deactivation or
		/// a state change had requested.
		/// </summary>
		private void WmSetCursor(ref Message m){
			int test = NativeHelper.TOINT32(m.LParam) & 0xFFFF;
			if(_winStyles.Sizable && _sizeState != sizeMaximized) {
				switch(test) {
					case HookManager.HTLEFT:
					case HookManager.HTRIGHT:
						NativeMethods.SetCursor(GDISysCursor.SizeWE.Handle);
						m.Result = new IntPtr(1);
						break;
					case HookManager.HTTOP:
					case HookManager.HTBOTTOM:
						NativeMethods.SetCursor(GDISysCursor.SizeNS.Handle);
						m.Result = new IntPtr(1);
						break;
					case HookManager.HTTOPLEFT:
					case HookManager.HTBOTTOMRIGHT:
						NativeMethods.SetCursor(GDISysCursor.SizeNWSE.Handle);
						m.Result = new IntPtr(1);
						break;
					case HookManager.HTTOPRIGHT:
					case HookManager.HTBOTTOMLEFT:
						NativeMethods.SetCursor(GDISysCursor.SizeNESW.Handle);
						m.Result = new IntPtr(1);
						break;
					default:
						base.WndProc(ref m);
						break;
				}
			}
			else {
				base.WndProc(ref m);
			}
			if(test != HookManager.HTCLIENT && _states[stateRedrawCap]) {
				_states[stateRedrawCap] = false;
				if(!Platform.IsAppThemed) InvalidateCaption(true);
			}
		}


		/// <summary>
		/// Masks off the low four bits, which Windows uses internally; for example,
		/// SC_MOVE+HTCAPTION (0xF012) becomes SC_MOVE (0xF010). Each phase flag is set only for the
		/// length of default processing, so handlers reached from inside it can tell that a sizing,
		/// minimizing, maximizing or restoring operation is under way.
		/// </summary>
		private void WmSysCommand(ref Message m) {
			_sysCommand = NativeHelper.TOINT32(m.WParam)&0xFFF0;
			switch(_sysCommand) {
				case HookManager.SC_SIZE: //resize
					_states[stateFormSizing] = true;
					base.WndProc(ref m);
					_states[stateFormSizing] = false;
					break;
				case HookManager.SC_MOUSEMENU: //system menu
					_states[stateMouseMenu] = true;
					base.WndProc(ref m);
					_states[stateMouseMenu] = false;
					break;
				case HookManager.SC_MINIMIZE: //minimize
					// Saves the client size before the form leaves the normal state, so
					// OnWindowStateChanged can reapply it on restore.
					_restoredSize = _form.ClientSize;
					RedrawNonThemedCaption();
					_states[stateFormMinimizing] = true;
					base.WndProc(ref m);
					_states[stateFormMinimizing] = false;
					break;
				case HookManager.SC_MAXIMIZE: //maximize
					_restoredSize = _form.ClientSize;
					RedrawNonThemedCaption();
					_states[stateFormMaximizing] = true;
					base.WndProc(ref m);
					_states[stateFormMaximizing] = false;
					break;
				case HookManager.SC_RESTORE: //restore (un-maximize or un-minimize)
					RedrawNonThemedCaption();
					_states[stateDblBuffer] = true;
					_states[stateFormRestoring] = true;
					base.WndProc(ref m);
					_states[stateFormRestoring] = false;
					break;
				case HookManager.SC_MOVE: //move
					RedrawNonThemedCaption();
					base.WndProc(ref m);
					break;
				case HookManager.SC_CONTEXTHELP: //Leave this to Windows
					InvalidateFrame();
					base.WndProc(ref m);
					break;
				default:
					base.WndProc(ref m);
					break;
			}
		}

		/// <summary>
		/// After default processing, captioned skins raise the minimum tracking size so the frame
		/// always fits. Height is caption adjust + 2 client borders + 2 frame borders + 1: with 24,
		/// 2 and 4 that is 24+4+8+1 = 37. A 17-pixel vertical scroll bar adds twice its width,
		/// giving 71, and a visible horizontal bar adds its height. The form's MinimumSize wins
		/// when it is larger.
		/// </summary>
		private void WmGetMinMaxInfo(ref Message m) {
			base.WndProc(ref m);
			if(_layout.CaptionVisible) {
				NativeMethods.MINMAXINFO minMaxInfo = new NativeMethods.MINMAXINFO();
				minMaxInfo = (NativeMethods.MINMAXINFO) Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.MINMAXINFO));  
				int minWidth, minHeight;
				minWidth =  SystemInformation.MinimumWindowSize.Width;
				minHeight = _layout.CaptionHeightAdjust + _layout.ClientBorderWidth * 2 
					+ _layout.BorderWidth * 2 + 1;
                if (_layout.VScrollBar.Visible) {
                    minHeight += (_layout.VScrollBar.Bounds.Width) * 2;
                }
                if (_layout.HScrollBar.Visible) {
                    minHeight += _layout.HScrollBar.Bounds.Height;
                }
				minMaxInfo.ptMinTrackSize.X = Math.Max(minWidth, _form.MinimumSize.Width);
				minMaxInfo.ptMinTrackSize.Y = Math.Max(minHeight, _form.MinimumSize.Height);
				Marshal.StructureToPtr(minMaxInfo, m.LParam, false);
				m.Result = IntPtr.Zero;
			}
		}

		/// <summary>
		/// The text is cached after default processing has stored it. A maximized MDI child asks
		/// its parent to redraw, because the parent caption shows the child's text. Themed windows
		/// at runtime redraw only the caption text; otherwise the frame is redrawn.
		/// </summary>
		private void WmSetText(ref Message m) {
			if(!Platform.IsAppThemed) InvalidateCaption(true);
			base.WndProc(ref m);
			_cachedText = Marshal.PtrToStringAuto(m.LParam);
			if(_form.IsMdiChild && _form.WindowState == FormWindowState.Maximized) {
				if(_form.MdiParent != null) {
					NativeMethods.PostMessageW(_form.MdiParent.Handle, smRedrawCaptionText, IntPtr.Zero, IntPtr.Zero);
				}
			}
			if(_layout.CaptionVisible) {
				if(!DesignMode && Platform.IsAppThemed) {
					RedrawCaptionText(_cachedText);
				}
				else {
					RedrawFrame();
				}
			}
		}

		/// <summary>
		/// Only the small icon is cached, for the system menu button; a zero handle clears it.
		/// </summary>
		private void WmSetIcon(ref Message m) {
			base.WndProc(ref m);
			if(NativeHelper.TOINT32(m.WParam) == HookManager.ICON_SMALL) {
				_icon = m.LParam != IntPtr.Zero ? 
					new GDIIcon(m.LParam): null;
			}
			if(!Platform.IsAppThemed) InvalidateCaption(false);
		}

		private void WmCreate(ref Message m) {
			DefWndProc(ref m);
			_states[stateCreated] = true;
		}

		private void WmClose(ref Message m) {
			_states[stateFormClosing] = true;
			DefWndProc(ref m);
		}

		/// <summary>
		/// lParam carries a GCHandle to the event arguments; the handle is only read here, not
		/// freed. The result is 1 whether or not the target was of the expected type.
		/// </summary>
		private void SmPaintParentBkgrd(ref Message m) {
			GCHandle gch = (GCHandle) m.LParam;
			PaintParentBkgrdEventArgs e = gch.Target as PaintParentBkgrdEventArgs;
            if(e != null) {
				OnPaintParentBackground(e);
			}
			m.Result = new IntPtr(1);
		}

		private void SmRedrawMdiFrame(ref Message m) {
			InvalidateFrame();
			m.Result = IntPtr.Zero;
		}

		/// <summary>
		/// On themed systems the caption is rebuilt with the text of a maximized active child:
		/// parent text "Editor" and child "Doc1" give "Editor - [Doc1]", and an empty child text
		/// adds nothing. Unthemed systems redraw the whole caption.
		/// </summary>
		private void SmRedrawCaptionText(ref Message m) {
			if(Platform.IsAppThemed) {
				string text = _cachedText;
				Form mdiChild = _form.IsMdiContainer ? _form.ActiveMdiChild : null;
				if(mdiChild != null && mdiChild.WindowState == FormWindowState.Maximized) {
					if(mdiChild.Text !="") text += string.Format(" - [{0}]", mdiChild.Text);
				}
				RedrawCaptionText(text);
			}
			else {
				RedrawCaption();
			}
			m.Result = IntPtr.Zero;
		}

		/// <summary>
		/// Re-hooks the active menu unless a menu update is in progress, in which case hooking
		/// would re-enter the rebuild.
		/// </summary>
		private void SmDrawMenuBar(ref Message m) {
			if(!_states[stateLockMenuUpdate]) {
				RefreshFormMenu();
			}
			m.Result = IntPtr.Zero;
		}

		/// <summary>
		/// A wParam of 1 redraws only the caption, and only on captioned windows; any other value
		/// redraws the whole frame. An lParam of 1 also invalidates and erases the client area.
		/// InvalidateCaption and InvalidateFrame post this message.
		/// </summary>
		private void SmRedrawFrame(ref Message m) {
			if(NativeHelper.TOINT32(m.WParam) == 1) {
				if(_winStyles.Caption) RedrawCaption();
			}
			else {
				RedrawFrame();
			}
			if(NativeHelper.TOINT32(m.LParam) == 1) {
				NativeMethods.InvalidateRect(m.HWnd, IntPtr.Zero, true);
			}
			m.Result = IntPtr.Zero;
		}

		/// <summary>
		/// Refreshes the shadow, then rebuilds the region from the current window rectangle; posted
		/// when the region could not be built while the handle was being created.
		/// </summary>
		private void SmUpdateRegion(ref Message m){
			_shadow.Refresh();
			UpdateFormRegion(NativeHelper.GetWindowRect(m.HWnd));
			m.Result = IntPtr.Zero;
		}

		private void SmGetFormState(ref Message m) {
			m.Result = new IntPtr((int)_formState);
		}

		/// <summary>
		/// lParam packs a client size as two 16-bit values, and the form is resized to that size
		/// plus the skin margins. A 400x300 client with margins 8 wide and 38 high gives a 408x338
		/// window.
		/// </summary>
		private void SmUpdateNCMetrics(ref Message m) {
			Size clientSize = (Size)NativeHelper.MAKEPOINTS(m.LParam);
			_form.SetBounds(0,0, clientSize.Width+_ncMargins.Width, 
				clientSize.Height+_ncMargins.Height, BoundsSpecified.Size);
		}

		/// <summary>
		/// wParam holds the new FormBorderStyle and lParam the client size to keep. Setting the
		/// style causes WM_STYLECHANGED, which recomputes _ncMargins before the resize below uses
		/// them.
		/// </summary>
		private void SmUpdateBorderStyle(ref Message m) {
			_borderStyle = (FormBorderStyle) NativeHelper.TOINT32(m.WParam);
			Size clientSize = (Size) NativeHelper.MAKEPOINTS(m.LParam);
			_form.FormBorderStyle = _borderStyle;
			_form.SetBounds(0,0, clientSize.Width+_ncMargins.Width, 
				clientSize.Height+_ncMargins.Height, BoundsSpecified.Size);
			if(_winStyles.Caption) RedrawCaption();
			_states[stateBorderStyleChanging] = false;
		}

		private void SmShowWindow(ref Message m) {
			if(IsLayeredFormEnabled() && !_states[stateLayered]) UpdateLayeredStyles(true);
			if(_shadow != null) {
				Message shadowm = Message.Create(m.HWnd, HookManager.WM_SHOWWINDOW, m.WParam, m.LParam);
				_shadow.OnParentMessage(ref shadowm);
			}
		}

		#endregion

		#region Event Handling Connection

		/// <summary>
		/// A finalizer call frees only the two GDI regions. An explicit dispose also detaches
		/// events, disposes the shadow and unhooks cached menus, redrawing them only when the
		/// handle is being recreated. If the window still exists, it removes the layered style and
		/// window region, then frees the regions and drops all references.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(!disposing) {
				if(_formRegion != IntPtr.Zero) NativeMethods.DeleteObject(_formRegion);
				if(_clipRgn != IntPtr.Zero) NativeMethods.DeleteObject(_clipRgn);
			}
			else if(!IsDisposed) {
				_form.FormClosed -= new FormClosedEventHandler(form_FormClosed);
				_form.MdiChildActivate -= new EventHandler(form_MdiChildActivate);
				_shadow.Dispose();
				if(_menuCache != null) ClearMenuCache(_form.RecreatingHandle);
				if(!_states[stateFormClosed] && !_form.Disposing) {
					if(_states[stateLayered]) UpdateLayeredStyles(false);
					if(_formRegion != IntPtr.Zero) 
						NativeMethods.SetWindowRgn(Handle, IntPtr.Zero, true);
				}
				if(_formRegion != IntPtr.Zero) NativeMethods.DeleteObject(_formRegion);
				if(_clipRgn != IntPtr.Zero) NativeMethods.DeleteObject(_clipRgn);
				_form = null;
				_mdiClient = null;
				_icon = null;
				_shadow = null;
				_renderer = null;
				_mainMenu = null;
				_menuCache = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Hides and refreshes the shadow once the form has closed.
		/// </summary>
		private void form_FormClosed(object sender, FormClosedEventArgs e) {
			if(!IsDisposed && _shadow != null) {
				_shadow.Enabled = false;
				_shadow.Refresh();
			}
		}

		/// <summary>
		/// When no MDI child is active any more, a frame redraw is posted.
		/// </summary>
		private void form_MdiChildActivate(object sender, EventArgs e) {
			if(_form.ActiveMdiChild == null) {
				NativeMethods.PostMessageW(Handle, smRedrawMdiFrame, IntPtr.Zero, IntPtr.Zero);
			}
		}

		/// <summary>
		/// Item height is set to SM_CYMENU. Width is the item text measured in the renderer's menu
		/// font, on a surface as wide as the form.
		/// </summary>
		private void MenuItem_MeasureItem(object sender, MeasureItemEventArgs e) {
			MenuItem mi = (MenuItem) sender;
			GDISurface surface = ((IRendererContext) _renderer).GetSurface(new Size(_layout.Bounds.Width, 64));
			uint format = HookManager.DT_VCENTER|HookManager.DT_SINGLELINE|HookManager.DT_NOCLIP;
			Size mis = surface.MeasureText(mi.Text, _renderer.MenuFont, format);
			e.ItemHeight = HookManager.GetRealSystemMetrics((int) SystemMetrics.SM_CYMENU); //max
			e.ItemWidth = mis.Width; //max
		}

		/// <summary>
		/// Paints one menu bar item in the skin, clipped to the menu bar. Inactive forms and
		/// disabled or grayed items map to Disabled; selected or hot items map to Selected. The
		/// item rectangle moves from the system menu position onto the skinned bar by subtracting
		/// _menuOffset.Y and adding MenuBar.Y. The HDC is always released.
		/// </summary>
		private void MenuItem_DrawItem(object sender, DrawItemEventArgs e) {
			MenuItem mi = (MenuItem) sender;
			IntPtr hDC = IntPtr.Zero;
			try {
				hDC = e.Graphics.GetHdc();

				RectangleX rcMenu = _layout.MenuBar;
                
                NativeMethods.SetRectRgn(_clipRgn, rcMenu.Left, rcMenu.Top, rcMenu.Right, rcMenu.Bottom);
				NativeMethods.SelectClipRgn(hDC, _clipRgn);

				MenuStates menuState;
				if(_formState == FormStates.InActive || 
					(e.State & (DrawItemState.Disabled|DrawItemState.Grayed)) != 0) {
					menuState = MenuStates.Disabled;
				}
				else if((e.State&DrawItemState.Selected) != 0) {
					menuState = MenuStates.Selected;
				}
				else if((e.State&DrawItemState.HotLight) != 0) { 
					menuState = MenuStates.Selected;
				}
				else {
					menuState = MenuStates.Normal;
				}

				GDISurface surface = ((IRendererContext) _renderer).GetSurface(rcMenu.Size);
				RectangleX rct = new RectangleX(e.Bounds.X, e.Bounds.Y-_menuOffset.Y+rcMenu.Y, 
					e.Bounds.Size);

				_renderer.DrawMenuItem(surface, MenuParts.MenuBarItem, rct, menuState);

				uint format = HookManager.DT_CENTER|HookManager.DT_VCENTER|HookManager.DT_SINGLELINE|HookManager.DT_NOCLIP;
				// Access-key underlines show only during a menu loop that was not started with the
				// mouse.
				if(!_states[stateMenuActive] || _states[stateMouseMenu])
					format |= HookManager.DT_HIDEPREFIX;

				_renderer.DrawMenuText(surface, MenuParts.MenuBarItem, rct, mi.Text, 
					format, menuState);
				
				surface.BitBlt(hDC, rct);
			}
			finally {
				if(hDC != IntPtr.Zero) e.Graphics.ReleaseHdc(hDC);
			}
		}

		/// <summary>
		/// Forgets a disposed menu and detaches from its Disposed event.
		/// </summary>
		private void MainMenu_Disposed(object sender, EventArgs e) {
			if(!IsDisposed && _menuCache != null) {
				MainMenu menu = (MainMenu) sender;
				menu.Disposed-=new EventHandler(MainMenu_Disposed);
				_menuCache.Remove(sender);
			}
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// The order matters. Icon, text, size state, MDI and menu flags, and class style are read
		/// first. Styles then come from the handle when none were given, else from form properties,
		/// and the menu height and margins follow. stateInitializing is set only around the
		/// design-time or runtime setup, so WmNcCalcSize, WmSize and WmStyleChanged skip their
		/// usual reactions to the resizing it causes.
		/// </summary>
		protected override void InitializeControl(IntPtr handle) {
			base.InitializeControl(handle);
			IntPtr hIcon = NativeMethods.SendMessageW(handle, HookManager.WM_GETICON, HookManager.ICON_SMALL, IntPtr.Zero);
			if(hIcon != IntPtr.Zero) _icon = new GDIIcon(hIcon);
			_cachedText = _form.Text;
			if(_form.WindowState == FormWindowState.Maximized) _sizeState = sizeMaximized;
			else if(_form.WindowState == FormWindowState.Minimized) _sizeState = sizeMinimized;
			else _sizeState = sizeRestored;
			_states[stateMdiChild] = _form.IsMdiChild;
			_states[stateMenuVisible] = IsMainMenuVisible();
			_borderStyle = _form.FormBorderStyle;
			//check NOCLOSEBUTTON in class-style
			int classStyle = NativeHelper.GetClassLongInt(handle, HookManager.GCL_STYLE);
			_csNoClose = (classStyle&HookManager.CS_NOCLOSE) != 0;
			if(_winStyles.IsEmpty) {
				_winStyles = new WindowStyles(handle);
				_winStates = new WindowStates(handle);
			}
			else {
				_winStyles = GetWindowStyles(_form);
				_winStates = new WindowStates(handle);
			}
			// SM_CYMENU minus one until UpdateMenuLayout reads the real bar height.
			_menuHeight = HookManager.GetRealSystemMetrics((int) SystemMetrics.SM_CYMENU)-1;
			if(_states[stateMenuVisible]) UpdateMenuLayout();
			_ncMargins = GetNcMargins(_winStyles, true);
			_states[stateInitializing] = true;
			if(DesignMode) {
				InitializeDesigntimeForm(handle);
			}
			else {
				InitializeRuntimeForm(handle);
			}
			_states[stateInitializing] = false;
		}

		/// <summary>
		/// Grows the designer form so its client size stays the same with the skin margins, then
		/// lays out the frame and builds the region.
		/// </summary>
		private void InitializeDesigntimeForm(IntPtr handle) {
			RectangleX rcClient;
			Size clientSize = _form.ClientSize;
			rcClient = new RectangleX(clientSize.Width + _ncMargins.Width, 
				_form.ClientSize.Height + _ncMargins.Height);
			UpdateVisualStyles(false);
			_form.SetBounds(0,0, rcClient.Width, rcClient.Height, BoundsSpecified.Size);
			LayoutCore(_layout);
			_layout.PerformLayout(rcClient);
			UpdateFormRegion(rcClient);
		}

		/// <summary>
		/// Turns DWM frame rendering off, then resizes or re-measures the form for the skin
		/// margins. It builds the region now or posts a request for it, gives top-level framed
		/// non-child forms a shadow, and applies colors and the menu hook.
		/// </summary>
		private void InitializeRuntimeForm(IntPtr handle) {
			Size clientSize = _form.ClientSize;
			UpdateVisualStyles(false);
            EnableDWMRendering(false);
            // A normal form is resized so it keeps its client size: a 400x300 client with margins
            // 8x38 gives 408x338. A maximized MDI child instead gets its metrics from the MDI
            // bounds.
            if(_form.WindowState == FormWindowState.Normal && clientSize.Width > 0 && clientSize.Height > 0) {
				_form.SetBounds(0,0, clientSize.Width + _ncMargins.Width, 
					clientSize.Height + _ncMargins.Height, BoundsSpecified.Size);
				// MDI children also refresh their metrics, and the frame is invalidated when the
				// skin adds any margin.
				if(_states[stateMdiChild]) {
					UpdateNCMetrics();
					if(!_ncMargins.IsEmpty()) InvalidateFrame();
				}
			}
			else if(_form.WindowState == FormWindowState.Maximized && _states[stateMdiChild] && _form.Created) {
				RectangleX rcMdi = GetMaximizedMDIBounds();
				UpdateNCMetrics(rcMdi);
			}
			// A visible window gets its region at once; a hidden captioned window whose handle is
			// being recreated gets it later through smUpdateRegion.
			if(NativeMethods.IsWindowVisible(handle)) {
				UpdateFormRegion(NativeHelper.GetWindowRect(handle));
			}
			else if(_form.RecreatingHandle && _winStyles.Caption) {
				NativeMethods.PostMessageW(handle, smUpdateRegion, IntPtr.Zero, IntPtr.Zero);
			}
			if(_winStyles.Framed && !_winStyles.Child && _form.TopLevel) {
				_shadow.Extend(true);
			}
			UpdateControlColors();
			if(_states[stateMenuVisible]) RefreshFormMenu();
			if(_form.Visible) _form.Invalidate();
		}

		/// <summary>
		/// Undoes the skin. It hides the shadow, unhooks menus with redraw, removes the region and
		/// layered style, and turns DWM rendering back on at runtime.
		/// </summary>
		protected override void RestoreControl(IntPtr handle) {
			base.RestoreControl(handle);
			Size clientSize = _form.ClientSize;
			_shadow.Enabled = false;
			_shadow.Refresh();
			if(_menuCache != null) ClearMenuCache(true);
			if(_formRegion != IntPtr.Zero) {
				NativeMethods.DeleteObject(_formRegion);
				_formRegion = IntPtr.Zero;
				if(_states[stateLayered]) UpdateLayeredStyles(false);
				NativeMethods.SetWindowRgn(Handle, IntPtr.Zero, true);
			}
			UpdateVisualStyles(true);
            if(!DesignMode) EnableDWMRendering(true);
			// A restored form is resized with the system margins so its client size is kept; a
			// form sited in the designer just has its ClientSize set. A maximized MDI child uses
			// the system MDI bounds.
			if(_sizeState == sizeRestored) {
				Margins margins = GetNcSystemMargins(_winStyles, true);
				if(!DesignMode) {
					_form.SetBounds(0,0, clientSize.Width + margins.Width, 
						clientSize.Height + margins.Height, BoundsSpecified.Size);
				}
				else if(_form.Site == null) {
					_form.SetBounds(0,0, clientSize.Width + margins.Width, 
						clientSize.Height + margins.Height, BoundsSpecified.Size);
				}
				else {
					_form.ClientSize = clientSize;
				}
			}
			else if(_sizeState == sizeMaximized && _states[stateMdiChild]) {
				RectangleX rcMdi = GetSystemMaximizedMDIBounds();
				UpdateNCMetrics(rcMdi);
			}
			else UpdateNCMetrics();
			if(_states[stateMenuVisible]) {
				InvalidateFrame();
			}
			_form.Invalidate();
			RestoreControlColors();
		}

		protected override void OnNcCalcSize(RectangleX bounds, ref RectangleX client) {
			base.OnNcCalcSize(bounds, ref client);
		}

		/// <summary>
		/// Disabled caption buttons hit-test as HTNOWHERE, so they neither highlight nor act. On
		/// fixed-size windows any sizing code becomes HTBORDER, so no resize starts.
		/// </summary>
		protected override void OnNcHitTest(PointX mouse, out int hitCode){
			base.OnNcHitTest(mouse, out hitCode);
			if(!_states[stateCapBtnEnabled]) {
				switch(hitCode) {
					case HookManager.HTCLOSE:
					case HookManager.HTMINBUTTON:
					case HookManager.HTMAXBUTTON:
					case HookManager.HTHELP:
						hitCode = HookManager.HTNOWHERE;
						return;
					default:
						break;
				}
			}
			if(!_winStyles.Sizable && hitCode >= HookManager.HTSIZEFIRST && hitCode <= HookManager.HTSIZELAST){
				hitCode = HookManager.HTBORDER;
			}
		}

		protected override void OnNcCalcLayout(IScrollableControlLayout layout) {
			base.OnNcCalcLayout(layout);
			LayoutCore(layout);
		}

		/// <summary>
		/// Chooses the frame drawing by style: no caption, tool window, minimized MDI child, or
		/// normal overlapped window. The minimized MDI case returns before the base painting.
		/// </summary>
		protected override void OnNcPaint(GDISurface surface, RectangleX bounds, IntPtr region) {
			if(!_winStyles.Caption) {
				DrawFramedWindow(surface, bounds, region);
			}
			else if(_winStyles.ToolWindow) {
				DrawToolWindow(surface, bounds, region);
			}
			else {
				if(_states[stateMdiChild]  && _winStates.Minimized) {
					DrawMinimizedMDIWindow(surface, bounds, region);
					return;
				}
				else {
					DrawOverlappedWindow(surface, bounds, region);
				}
			}
			base.OnNcPaint(surface, bounds, region);
		}

		/// <summary>
		/// Fills the clip with the form back color. The Control system color uses the renderer's
		/// default brush, other system colors use the renderer's brush for that index, and any
		/// other color is used as is. A background image is then drawn over the display rectangle.
		/// </summary>
		private void OnPaint(GDISurface surface, RectangleX client, RectangleX clip) {
            GDIColor backColor = new GDIColor(_form.BackColor);

            if (backColor.ColorIndex == KnownColor.Control) {
                surface.FillRectangle(clip, _renderer.DefaultBkgrdBrush);
            }
            else if(backColor.IsSystemColor) {
                surface.FillRectangle(clip, ((IRendererContext) _renderer).GetSystemBrush(backColor.ColorIndex));
            }
            else {
                surface.FillRectangle(clip, backColor);
            }

            if (_form.BackgroundImage != null) {
				RectangleX displayRect = (RectangleX) _form.DisplayRectangle;
				SystemPaint.DrawBackgroundImage(surface, _form, displayRect, clip, displayRect.Location);
			}
		}

		/// <summary>
		/// The same fill as OnPaint; used for WM_ERASEBKGND and for children that ask for their
		/// parent's background.
		/// </summary>
		internal void OnPaintBackground(GDISurface surface, RectangleX client, RectangleX clip) {
            GDIColor backColor = new GDIColor(_form.BackColor);

            if (backColor.ColorIndex == KnownColor.Control) {
                surface.FillRectangle(clip, _renderer.DefaultBkgrdBrush);
            }
            else if(backColor.IsSystemColor) {
                surface.FillRectangle(clip, ((IRendererContext) _renderer).GetSystemBrush(backColor.ColorIndex));
            }
            else {
                surface.FillRectangle(clip, backColor);
            }

            if (_form.BackgroundImage != null) {
				RectangleX displayRect = (RectangleX) _form.DisplayRectangle;
				SystemPaint.DrawBackgroundImage(surface, _form, displayRect, clip, displayRect.Location);
			}
		}

		/// <summary>
		/// When the renderer paints backgrounds, the background is drawn straight onto the child's
		/// surface; otherwise the form is asked to print its client area into that surface's DC.
		/// </summary>
		internal void OnPaintParentBackground(PaintParentBkgrdEventArgs e) {
			if(_renderer.EraseControlBackground && EraseBackground) {
				RectangleX client = NativeHelper.GetClientRect(Handle);
				OnPaintBackground(e.Surface, client, e.Clip);
			}
			else
				NativeMethods.SendMessageW(Handle, HookManager.WM_PRINTCLIENT, e.Surface.Handle, new IntPtr(HookManager.PRF_CLIENT));
		}

		/// <summary>
		/// Tracks which caption button is under the mouse. Only when the part changes is the
		/// previous button drawn normal and the new one drawn hot, so moving within one button
		/// causes no redraw.
		/// </summary>
		protected override void OnNcMouseMove(PointX mouse, MouseButtons buttons, int hitCode){
			base.OnNcMouseMove(mouse, buttons, hitCode);
			FormPart part = FormPart.Caption;
			switch(hitCode) {
				case HookManager.HTMINBUTTON:	part = FormPart.MinButton;		break;
				case HookManager.HTMAXBUTTON:	part = FormPart.MaxButton;		break;
				case HookManager.HTCLOSE:		part = FormPart.CloseButton;	break;
				case HookManager.HTHELP:		part = FormPart.HelpButton;		break;
			}
			if(part != _captionButton) {
				if(_captionButton != FormPart.Caption)
					RedrawCaptionButton(_captionButton, CaptionButtonStates.Normal);
				if(part != FormPart.Caption) 
					RedrawCaptionButton(part, CaptionButtonStates.Hot);
                _captionButton = part;
			}
		}

		/// <summary>
		/// A left press draws the tracked button pressed. On the system menu icon it instead opens
		/// the system menu at the mouse position converted by LogicalToDevice.
		/// </summary>
		protected override void OnNcMouseDown(PointX mouse, MouseButtons buttons, int hitCode){
			base.OnNcMouseDown(mouse, buttons, hitCode);
			if(buttons == MouseButtons.Left) {
				if(_captionButton != FormPart.Caption) {
					RedrawCaptionButton(_captionButton, CaptionButtonStates.Pressed);
				}
				else if(hitCode == HookManager.HTSYSMENU){
					NativeMethods.SendMessageW(Handle, HookManager.WM_SYSCOMMAND, HookManager.SC_MOUSEMENU + HookManager.HTSYSMENU, 
						NativeHelper.MAKEINTPTR(NativeHelper.LogicalToDevice(Handle, mouse)));
				}
			}
		}

		/// <summary>
		/// A left release over a tracked button restores its hot look. If buttons are enabled, it
		/// sends the matching system command, choosing minimize or restore and maximize or restore
		/// from the current window state. A left release on the MDI hit codes acts on the active
		/// child, and a right release on the caption shows the context menu with window updates
		/// locked.
		/// </summary>
		protected override void OnNcMouseUp(PointX mouse, MouseButtons buttons, int hitCode){
			base.OnNcMouseUp(mouse, buttons, hitCode);
			if(buttons == MouseButtons.Left && _captionButton != FormPart.Caption) {
				RedrawCaptionButton(_captionButton, CaptionButtonStates.Hot);
				if(_states[stateCapBtnEnabled]) {
					switch(_captionButton) {
						case FormPart.MDIMinButton:
							break;
						case FormPart.MinButton:
							if(_winStyles.MinimizeBox) {
								if(_form.WindowState != FormWindowState.Minimized) {
									NativeMethods.SendMessageW (Handle, WindowMessage.WM_SYSCOMMAND,
										HookManager.SC_MINIMIZE, IntPtr.Zero);
								}
								else {
									NativeMethods.SendMessageW (Handle, WindowMessage.WM_SYSCOMMAND,
										HookManager.SC_RESTORE, IntPtr.Zero);
								}
							}
							break;
						case FormPart.MaxButton:
							if(_winStyles.MaximizeBox) {
								if(_form.WindowState == FormWindowState.Maximized) {
									NativeMethods.SendMessageW (Handle, WindowMessage.WM_SYSCOMMAND,
										HookManager.SC_RESTORE, IntPtr.Zero);
								}
								else {
									NativeMethods.SendMessageW(Handle, WindowMessage.WM_SYSCOMMAND,
										HookManager.SC_MAXIMIZE, IntPtr.Zero);
								}
							}
							break;
						case FormPart.CloseButton:
							if(!_states[stateNoCloseBtn]) {
								NativeMethods.SendMessageW (Handle, WindowMessage.WM_SYSCOMMAND,
									HookManager.SC_CLOSE, IntPtr.Zero);
							}
							break;
						case FormPart.HelpButton:
							NativeMethods.SendMessageW (Handle, WindowMessage.WM_SYSCOMMAND,
								HookManager.SC_CONTEXTHELP, IntPtr.Zero);
							break;
					}
				}
			}
			else if(buttons == MouseButtons.Left && 
				hitCode >= hitMdiMinButton && hitCode <= hitMdiCloseButton) {
				if(_form.ActiveMdiChild != null) {
					if(hitCode == hitMdiMinButton) { 
						_form.ActiveMdiChild.WindowState = FormWindowState.Minimized;
					}
					else if(hitCode == hitMdiRestoreButton) {
						_form.ActiveMdiChild.WindowState = FormWindowState.Normal;
					}
					else if(hitCode == hitMdiCloseButton && !_states[stateNoCloseBtn]) {
						_form.ActiveMdiChild.Close();
					}
				}
			}
			else if(buttons == MouseButtons.Right && hitCode == HookManager.HTCAPTION) {
				NativeMethods.LockWindowUpdate(Handle);
				NativeMethods.SendMessageW (Handle, NativeMethods.WM.CONTEXTMENU, Handle, 
					NativeHelper.MAKEINTPTR(NativeHelper.LogicalToDevice(Handle, mouse)));
				NativeMethods.LockWindowUpdate(IntPtr.Zero);
			}
		}

		/// <summary>
		/// While the mouse is captured the tracked button is kept; otherwise it is drawn normal and
		/// tracking is reset.
		/// </summary>
		protected override void OnNcMouseLeave(){
			base.OnNcMouseLeave();
			if(!IsCaptured) {
				if(_captionButton != FormPart.Caption) 
					RedrawCaptionButton(_captionButton, CaptionButtonStates.Normal);
				_captionButton = FormPart.Caption;
			}
		}

		/// <summary>
		/// Marks the caption for a redraw. On returning to the normal state with scroll bars, or
		/// with a menu bar taller than the default, it posts the client size saved before minimize
		/// or maximize so it is reapplied with the current margins. For example, SM_CYMENU 20 makes
		/// the default 19, so a wrapped bar of 38 triggers the post.
		/// </summary>
		private void OnWindowStateChanged(uint swpFlags) {
			_states[stateRedrawCap] = true;
			if(_winStates.Restored) {
				if(_winStates.HScrollBar || _winStates.VScrollBar || 
					(_menuHeight > (HookManager.GetRealSystemMetrics((int) SystemMetrics.SM_CYMENU)-1))) {
					NativeMethods.PostMessageW(Handle, smUpdateNCMetrics, IntPtr.Zero,
						NativeHelper.MAKEINTPTR((PointX) _restoredSize));
				}
			}
			if(!Platform.IsAppThemed) InvalidateCaption(true);
		}
		#endregion

		#region Frame Layout

		/// <summary>
		/// Scroll-bar visibility follows the window states. One of four layouts is then chosen,
		/// with the same order of tests as OnNcPaint.
		/// </summary>
		private void LayoutCore(IScrollableControlLayout layout) {
			layout.VScrollBar.Visible = _winStates.VScrollBar;
			layout.HScrollBar.Visible = _winStates.HScrollBar;
			if(!_winStyles.Caption) {
				LayoutFramedForm();
			}
			else if(_winStyles.ToolWindow) {
				LayoutToolWindow();
			}
			else if(_states[stateMdiChild] && _winStates.Minimized) {
				LayoutMinimizedForm();
			}
			else {
				LayoutOverlappedForm();
			}
		}

		/// <summary>
		/// Fills the layout for a normal captioned form from the renderer's sizes; maximized
		/// windows use the default frame widths. The layout is marked maximized only for non-child
		/// windows without a MaximumSize. Minimize and maximize buttons are shown together if
		/// either style bit is set; the help button is shown only when neither is.
		/// </summary>
		private void LayoutOverlappedForm() {
			_layout.CaptionVisible = true;
			_layout.CaptionMargins = _renderer.CaptionMargins;
			_layout.CaptionHeight = _renderer.CaptionHeight;
			_layout.CaptionHeightAdjust = _renderer.CaptionHeightAdjust;
			_layout.ButtonSize = _renderer.CaptionButtonSize;
			_layout.IsCustomCaptionButtons = false;
			//Border width
			if(_winStyles.Sizable) { 
				_layout.SizableLayout = true;
				if(_winStates.Maximized) {
					_layout.BorderWidth = FormLayout.DefaultSizingFrameWidth;
				}
				else {
					_layout.BorderWidth = _renderer.SizingFrameWidth;
				}
			}
			else {
				_layout.SizableLayout = false;
				if(_winStates.Maximized) {
					_layout.BorderWidth = FormLayout.DefaultFixedFrameWidth;
				}
				else {
					_layout.BorderWidth = _renderer.FixedFrameWidth;
				}
			}
			//Buttons
			_layout.CloseButtonVisible = false;
			_layout.MinButtonVisible = false;
			_layout.MaxButtonVisible = false;
			_layout.HelpButtonVisible = false;
			_layout.SysButtonVisible = false;
			_layout.FormState = FormWindowState.Normal;
			if(_winStates.Maximized && !_winStyles.Child) {
				if(_form.MaximumSize.IsEmpty) {
					_layout.FormState = FormWindowState.Maximized;
				}
			}
			if(_winStyles.SysMenu) {
				_layout.CloseButtonVisible = true;
				if(_winStyles.MinimizeBox || _winStyles.MaximizeBox) {
					_layout.MinButtonVisible = true;
					_layout.MaxButtonVisible = true;
				}
				else {
					_layout.HelpButtonVisible = _winStyles.HelpBox;
				}
				_layout.SysButtonVisible = _form.ShowIcon;
			}
			// Renderers with custom buttons supply a glyph rectangle for each visible button,
			// computed from its layout rectangle.
			if(_renderer.IsCustomCaptionButtons) {
				_layout.IsCustomCaptionButtons = true;
				if(_layout.MinButtonVisible) {
					_layout.MinGlyphRect = _renderer.GetGlyphLayout( FormPart.MinButton, _layout.MinButton);
				}
				if(_layout.MaxButtonVisible) {
					_layout.MaxGlyphRect = _renderer.GetGlyphLayout( FormPart.MaxButton, _layout.MaxButton);
				}
				if(_layout.CloseButtonVisible) {
					_layout.CloseGlyphRect = _renderer.GetGlyphLayout( FormPart.CloseButton, _layout.CloseButton);
				}
				if(_layout.HelpButtonVisible) {
					_layout.HelpGlyphRect = _renderer.GetGlyphLayout( FormPart.HelpButton, _layout.HelpButton);
				}
			}
			_layout.MDIVisible = IsMdiMenuVisible();
			_layout.MenuHeight = _menuHeight;
			_layout.MenuVisible = _states[stateMenuVisible];
			if(_winStyles.ClientEdge) {
				_layout.ClientBorderWidth = FormLayout.DefaultBorder3DWidth;
			}
			else {
				_layout.ClientBorderWidth = 0;
			}
		}

		/// <summary>
		/// Tool windows use the small caption sizes and show only a close button, and only when
		/// they have a system menu.
		/// </summary>
		private void LayoutToolWindow() {
			_layout.CaptionVisible	  = true;
			_layout.CloseButtonVisible= false;
			_layout.MinButtonVisible  = false;
			_layout.MaxButtonVisible  = false;
			_layout.HelpButtonVisible = false;
			_layout.SysButtonVisible  = false;
			_layout.FormState = FormWindowState.Normal;
			_layout.IsCustomCaptionButtons = false;
			if(_winStates.Maximized && !_winStyles.Child) {
				if(_form.MaximumSize.IsEmpty) {
					_layout.FormState = FormWindowState.Maximized;
				}
			}
			if(_winStyles.Sizable) {
				_layout.SizableLayout = true;
				if(_winStates.Maximized) {
					_layout.BorderWidth = FormLayout.DefaultSizingFrameWidth;
				}
				else {
					_layout.BorderWidth = _renderer.SizingFrameWidth;
				}
			}
			else {
				_layout.SizableLayout = false;
				if(_winStates.Maximized) {
					_layout.BorderWidth = FormLayout.DefaultFixedFrameWidth;
				}
				else {
					_layout.BorderWidth = _renderer.FixedFrameWidth;
				}
			}
			if(_winStyles.ClientEdge) {
				_layout.ClientBorderWidth = FormLayout.DefaultBorder3DWidth;
			}
			else {
				_layout.ClientBorderWidth = 0;
			}
			_layout.CaptionMargins = _renderer.SmallCaptionMargins;
			_layout.CaptionHeight  = _renderer.SmallCaptionHeight;
			_layout.CaptionHeightAdjust  = _renderer.SmallCaptionHeightAdjust;
			_layout.ButtonSize	   = _renderer.SmallCaptionButtonSize;
			if(_winStyles.SysMenu) _layout.CloseButtonVisible = true;
			_layout.MenuHeight  = _menuHeight;
			_layout.MenuVisible = _states[stateMenuVisible];
			_layout.MDIVisible  = IsMdiMenuVisible();
		}

		/// <summary>
		/// A minimized MDI child shows only a caption bar, with no borders, menu or sizing.
		/// </summary>
		private void LayoutMinimizedForm() {
			_layout.FormState = FormWindowState.Minimized;
			_layout.CaptionVisible = true;
			_layout.MenuVisible = false;
			_layout.MDIVisible = false;
			_layout.BorderWidth=0;
			_layout.ClientBorderWidth = 0;
			_layout.IsCustomCaptionButtons = false;
			_layout.SizableLayout = false;
			int minimizedHeight = SystemInformation.MinimizedWindowSize.Height;
			_layout.CaptionMargins = Margins.Empty;
			_layout.CaptionHeight = _renderer.CaptionHeight;
			_layout.CaptionHeightAdjust = _renderer.CaptionHeightAdjust;
			if(_layout.CaptionHeightAdjust < minimizedHeight) _layout.CaptionHeightAdjust =  _renderer.CaptionHeightAdjust;
			else _layout.CaptionHeightAdjust = minimizedHeight;
			_layout.ButtonSize = _renderer.CaptionButtonSize;
			//Buttons
			_layout.CloseButtonVisible = false;
			_layout.MinButtonVisible = false;
			_layout.MaxButtonVisible = false;
			_layout.HelpButtonVisible = false;
			_layout.SysButtonVisible = false;
			if(_winStyles.SysMenu) {
				_layout.CloseButtonVisible = true;
				if(_winStyles.MinimizeBox || _winStyles.MaximizeBox) {
					_layout.MinButtonVisible = true;
					_layout.MaxButtonVisible = true;
				}
				else {
					_layout.HelpButtonVisible = _winStyles.HelpBox;
				}
				_layout.SysButtonVisible = _form.ShowIcon;
			}
			if(_renderer.IsCustomCaptionButtons) {
				_layout.IsCustomCaptionButtons = true;
				if(_layout.MinButtonVisible) {
					_layout.MinGlyphRect = _renderer.GetGlyphLayout( FormPart.MinButton, _layout.MinButton);
				}
				if(_layout.MaxButtonVisible) {
					_layout.MaxGlyphRect = _renderer.GetGlyphLayout( FormPart.MaxButton, _layout.MaxButton);
				}
				if(_layout.CloseButtonVisible) {
					_layout.CloseGlyphRect = _renderer.GetGlyphLayout( FormPart.CloseButton, _layout.CloseButton);
				}
				if(_layout.HelpButtonVisible) {
					_layout.HelpGlyphRect = _renderer.GetGlyphLayout( FormPart.HelpButton, _layout.HelpButton);
				}
			}
		}

		/// <summary>
		/// Windows without a caption get only a border: the sizing frame width, the fixed frame
		/// width, 1 pixel for a thin border, or none.
		/// </summary>
		private void LayoutFramedForm() {
			_layout.FormState = FormWindowState.Normal;
			_layout.CaptionVisible = false;
			_layout.CaptionHeight = 0;
			_layout.BorderWidth = 0;
			_layout.ButtonSize = Size.Empty;
			_layout.CaptionMargins = Margins.Empty;
			_layout.IsCustomCaptionButtons = false;
			if(_winStyles.Sizable) { //Border width
				_layout.BorderWidth = _renderer.SizingFrameWidth;
			}
			else if(_winStyles.FixedFrame) {
				_layout.BorderWidth = _renderer.FixedFrameWidth;
			}
			else if(_winStyles.Border) {
				_layout.BorderWidth = 1;
			}
			else {
				_layout.BorderWidth = 0;
			}
			_layout.MenuHeight = _menuHeight;
			_layout.MenuVisible = _states[stateMenuVisible];
			_layout.MDIVisible = IsMdiMenuVisible();
			if(_winStyles.ClientEdge) {
				_layout.ClientBorderWidth = FormLayout.DefaultBorder3DWidth;
			}
			else {
				_layout.ClientBorderWidth = 0;
			}
		}

		#endregion

		#region Non-Client Layout

		private FormBorderStyle GetFormBorderStyle(WindowStyles styles) {
			if((styles.Border)) {
				if(styles.ToolWindow) {
					if(styles.Sizable) return FormBorderStyle.SizableToolWindow;
					else return FormBorderStyle.FixedToolWindow;
				}
				else {
					if(styles.Sizable) {
						return FormBorderStyle.Sizable;
					}
					else if(styles.DialogModalFrame) {
						return FormBorderStyle.FixedDialog;
					}
					else if(styles.ClientEdge) {
						return FormBorderStyle.Fixed3D;
					}
					else return FormBorderStyle.FixedSingle;
				}
			}
			return FormBorderStyle.None;
		}

		/// <summary>
		/// Computes where Windows itself would place the menu bar, from system metrics for the
		/// client edge, caption and frame; only Left and Top are returned.
		/// </summary>
		private PointX GetSystemMenuOffset() {
			Margins margins = new Margins(0);
			if(_winStyles.ClientEdge) { 
				margins.Offset(FormLayout.DefaultBorder3DWidth); 
			}
			if(_winStyles.Caption) { 
				margins.Top += (_winStyles.ToolWindow ? HookManager.GetRealSystemMetrics((int) SystemMetrics.SM_CYSMCAPTION) : HookManager.GetRealSystemMetrics((int) SystemMetrics.SM_CYCAPTION)); 
			}
			if(_winStyles.Sizable) { 
				margins.Offset(HookManager.GetRealSystemMetrics((int) SystemMetrics.SM_CXSIZEFRAME)); 
			}
			else if(_winStyles.FixedFrame) { 
				margins.Offset(HookManager.GetRealSystemMetrics((int) SystemMetrics.SM_CXFIXEDFRAME)); 
			}
			else if(_winStyles.Border) { 
				margins.Offset(1); 
			}
			return new PointX(margins.Left, margins.Top);
		}

		/// <summary>
		/// True when the window has no system menu, or when the command is neither disabled nor
		/// grayed in it.
		/// </summary>
		private bool IsSystemMenuButtonEnabled(uint commandID) {
			IntPtr hSysMenu = NativeMethods.GetSystemMenu(Handle, false);
			if(hSysMenu != IntPtr.Zero) {
				uint state = (uint) NativeMethods.GetMenuState(hSysMenu, commandID, 0);
				if((state&(HookManager.MF_DISABLED|HookManager.MF_GRAYED)) != 0) 
					return false;
			}
			return true;
		}

		/// <summary>
		/// Builds the skin frame margins from the renderer's sizes: client edge, caption height
		/// adjust plus one, frame width, menu height and, when asked, scroll bar sizes. For
		/// example, a non-tool caption with adjust 24 adds 25 to the top, and a visible menu of
		/// height 19 adds 19 more, besides the frame width.
		/// </summary>
		private Margins GetNcMargins(WindowStyles styles, bool scrollBars) {
			Margins margins = new Margins(0);
			if(styles.ClientEdge) { 
				margins.Offset(FormLayout.DefaultBorder3DWidth); 
			}
			if(styles.Caption) { 
				if(!styles.ToolWindow) {
					margins.Top = margins.Top + _renderer.CaptionHeightAdjust + 1; //Margin
				}
				else {
					margins.Top = margins.Top + _renderer.SmallCaptionHeightAdjust + 1; //Margin
				}
			}
			if(styles.Sizable) { 
				margins.Offset(_renderer.SizingFrameWidth); 
			}
			else if(styles.FixedFrame) { 
				margins.Offset(_renderer.FixedFrameWidth); 
			}
			else if(styles.Border) { 
				margins.Offset(1); 
			}
			if(IsMainMenuVisible() || IsMdiMenuVisible()) {
				margins.Top = margins.Top + _menuHeight; 
			}
			if(styles.VScrollBar) {
				if(scrollBars) margins.Left = margins.Left + _renderer.VerticalScrollBarWidth; 
			}
			if(styles.HScrollBar) {
				if(scrollBars) margins.Bottom = margins.Bottom + _renderer.HorizontalScrollBarHeight; 
			}
			return margins;
		}

		/// <summary>
		/// Has the same shape as GetNcMargins but uses system metrics, giving the margins Windows
		/// would use without the skin; RestoreControl sizes the form with these.
		/// </summary>
		internal Margins GetNcSystemMargins(WindowStyles styles, bool scrollbars) {
			Margins margins = new Margins(0);
			if(styles.ClientEdge) { 
				margins.Offset(FormLayout.DefaultBorder3DWidth); 
			}
			if(styles.Caption) { 
				margins.Top = margins.Top + (styles.ToolWindow ? HookManager.GetRealSystemMetrics((int) SystemMetrics.SM_CYSMCAPTION) : HookManager.GetRealSystemMetrics((int) SystemMetrics.SM_CYCAPTION)); 
			}
			if(styles.Sizable) { 
				margins.Offset(HookManager.GetRealSystemMetrics((int) SystemMetrics.SM_CXSIZEFRAME)); 
			}
			else if(styles.FixedFrame) { 
				margins.Offset(HookManager.GetRealSystemMetrics((int) SystemMetrics.SM_CXFIXEDFRAME)); 
			}
			else if(styles.Border) { 
				margins.Offset(1); 
			}
			if(IsMainMenuVisible() || IsMdiMenuVisible()) {
				margins.Top = margins.Top + HookManager.GetRealSystemMetrics((int) SystemMetrics.SM_CYMENU); 
			}
			if(styles.VScrollBar) {
				if(scrollbars) margins.Left = margins.Left + HookManager.GetRealSystemMetrics((int) SystemMetrics.SM_CXVSCROLL); 
			}
			if(styles.HScrollBar) {
				if(scrollbars) margins.Bottom = margins.Bottom + HookManager.GetRealSystemMetrics((int) SystemMetrics.SM_CYHSCROLL); 
			}
			return margins;
		}

		/// <summary>
		/// Bounds for a maximized MDI child: the MDI client's window rectangle grown by the skin
		/// margins without scroll bars. It is then shrunk by how much wider the renderer frame is
		/// than the default, and trimmed by two 3D border widths on the right and bottom. Empty
		/// when the parent has no MdiClient.
		/// </summary>
		private RectangleX GetMaximizedMDIBounds() {
			MdiClient mdiClient = GetMDIClientControl(_form.MdiParent);
			if(mdiClient != null) {
				Margins margins = GetNcMargins(_winStyles, false);
				RectangleX childMaximized = NativeHelper.GetWindowRect(mdiClient.Handle);
				childMaximized.Inflate(margins);
				if(_winStyles.Sizable) {
					childMaximized.Deflate(_renderer.SizingFrameWidth-FormLayout.DefaultSizingFrameWidth);
				}
				else {
					childMaximized.Deflate(_renderer.FixedFrameWidth-FormLayout.DefaultFixedFrameWidth);
				}
				childMaximized.Right -= FormLayout.DefaultBorder3DWidth*2;
				childMaximized.Bottom -= FormLayout.DefaultBorder3DWidth*2;
				return childMaximized;
			}
			return RectangleX.Empty;
		}

		/// <summary>
		/// System-metrics version of GetMaximizedMDIBounds, without the frame-width correction;
		/// used when the skin is removed.
		/// </summary>
		private RectangleX GetSystemMaximizedMDIBounds() {
			MdiClient mdiClient = GetMDIClientControl(_form.MdiParent);
			if(mdiClient != null) {
				Margins margins = GetNcSystemMargins(_winStyles, false);
				RectangleX childMaximized = NativeHelper.GetWindowRect(mdiClient.Handle);
				childMaximized.Inflate(margins);
				childMaximized.Right -= FormLayout.DefaultBorder3DWidth*2;
				childMaximized.Bottom -= FormLayout.DefaultBorder3DWidth*2;
				return childMaximized;
			}
			return RectangleX.Empty;
		}

		/// <summary>
		/// Builds window styles from form properties rather than from the handle. With no control
		/// box and empty text, WS_DLGFRAME is cleared, leaving a border without a caption.
		/// </summary>
		private WindowStyles GetWindowStyles(Form form) {
			WindowStyles styles = WindowStyles.Empty;
			bool hasCaption = form.ControlBox || _form.Text != null && _form.Text != "";
			switch(form.FormBorderStyle) {
				case FormBorderStyle.FixedSingle:
					styles.WinStyle |= HookManager.WS_CAPTION;
					break;
				case FormBorderStyle.FixedDialog:
					styles.WinStyle |= HookManager.WS_CAPTION;
					styles.WinExStyle |= HookManager.WS_EX_DLGMODALFRAME;
					break;
				case FormBorderStyle.Fixed3D:
					styles.WinStyle |= HookManager.WS_CAPTION;
					styles.WinExStyle |= HookManager.WS_EX_CLIENTEDGE;
					break;
				case FormBorderStyle.Sizable:
					styles.WinStyle |= HookManager.WS_CAPTION;
					styles.WinStyle |= HookManager.WS_SIZEBOX;
					break;
				case FormBorderStyle.FixedToolWindow:
					styles.WinStyle |= HookManager.WS_CAPTION;
					styles.WinExStyle |= HookManager.WS_EX_TOOLWINDOW;
					break;
				case FormBorderStyle.SizableToolWindow:
					styles.WinStyle |= HookManager.WS_CAPTION;
					styles.WinStyle |= HookManager.WS_SIZEBOX;
					styles.WinExStyle |= HookManager.WS_EX_TOOLWINDOW;
					break;
				case FormBorderStyle.None:
					break;
			}
			if(form.MaximizeBox) styles.WinStyle |= HookManager.WS_MAXIMIZEBOX;
			if(form.MinimizeBox) styles.WinStyle |= HookManager.WS_MINIMIZEBOX;
			if(form.ControlBox)  styles.WinStyle |= HookManager.WS_SYSMENU;
			if(!hasCaption) styles.WinStyle &= ~HookManager.WS_DLGFRAME; 
			return styles;
		}
		#endregion

		#region Frame Drawing

		/// <summary>
		/// Draws the caption, frame, text and buttons of a normal window. The close button is
		/// disabled by CS_NOCLOSE or by a grayed SC_CLOSE in the system menu, and that result is
		/// stored for the mouse handlers. A maximized MDI child's text is appended to the caption.
		/// </summary>
		private void DrawOverlappedWindow(GDISurface surface, RectangleX bounds, IntPtr region) {
			CaptionButtonStates normalButtonMask = _formState == FormStates.Normal ? 
				CaptionButtonStates.Normal : CaptionButtonStates.InActive;
			CaptionButtonStates disabledButtonMask = _formState == FormStates.Normal ? 
				CaptionButtonStates.Disabled : (CaptionButtonStates.Disabled|CaptionButtonStates.InActive);
			if(_csNoClose) {
				_states[stateNoCloseBtn] = true;
			}
			else {
				_states[stateNoCloseBtn] = !IsSystemMenuButtonEnabled(HookManager.SC_CLOSE);
			}
			RectangleX rcCaption = _layout.Caption;
			string text = _cachedText;
			Form mdiChild = _form.IsMdiContainer ? _form.ActiveMdiChild : null;
			if(_layout.MenuVisible || _layout.MDIVisible) { 
				DrawMenuBar(surface, mdiChild);
			}
			if(mdiChild != null && mdiChild.WindowState == FormWindowState.Maximized) {
				if(mdiChild.Text !="") text += String.Format(" - [{0}]", mdiChild.Text);
			}
			// A maximized form draws only the maximized caption, plus side and bottom borders when
			// it has a MaximumSize.
			if(_sizeState == sizeMaximized) {
				_renderer.DrawForm(surface, rcCaption, FormPart.MaxCaption, _formState);
				if(!_form.MaximumSize.IsEmpty) {
					_renderer.DrawForm(surface, _layout.FrameLeft, FormPart.FrameLeft, _formState);
					_renderer.DrawForm(surface, _layout.FrameBottom, FormPart.FrameBottom, _formState);
					_renderer.DrawForm(surface, _layout.FrameRight, FormPart.FrameRight, _formState);
					if(_winStyles.ClientEdge) _renderer.DrawSystemBorder(surface, _layout.ClientBorder, SystemBorderStyle.ClientEdge);
				}
			}
			else {
				_renderer.DrawForm(surface, rcCaption, FormPart.Caption, _formState);
				_renderer.DrawForm(surface, _layout.FrameLeft, FormPart.FrameLeft, _formState);
				_renderer.DrawForm(surface, _layout.FrameBottom, FormPart.FrameBottom, _formState);
				_renderer.DrawForm(surface, _layout.FrameRight, FormPart.FrameRight, _formState);
				if(_winStyles.ClientEdge) _renderer.DrawSystemBorder(surface, _layout.ClientBorder, SystemBorderStyle.ClientEdge);
			}
			_renderer.DrawCaptionText(surface, _layout.Caption, _layout.CaptionText, FormPart.Caption, text, _formState);
			bool haveMinBtn = _winStyles.MinimizeBox;
			bool haveMaxBtn = _winStyles.MaximizeBox;
			if(_layout.CloseButtonVisible)
				_renderer.DrawCaptionButton(surface, _layout.CloseButton, FormPart.CloseButton, (!_states[stateNoCloseBtn] ? normalButtonMask : disabledButtonMask));
			if(_layout.MinButtonVisible)
				_renderer.DrawCaptionButton(surface, _layout.MinButton,FormPart.MinButton, (haveMinBtn ? normalButtonMask : disabledButtonMask));
			if(_layout.MaxButtonVisible) { 
				if(_winStates.Maximized) {
					_renderer.DrawCaptionButton(surface, _layout.MaxButton,FormPart.RestoreButton, (haveMaxBtn ? normalButtonMask : disabledButtonMask));
				}
				else {
					_renderer.DrawCaptionButton(surface, _layout.MaxButton,FormPart.MaxButton, (haveMaxBtn ? normalButtonMask : disabledButtonMask));
				}
			}
			if(_layout.HelpButtonVisible) 
				_renderer.DrawCaptionButton(surface, _layout.HelpButton, FormPart.HelpButton, normalButtonMask);
			if(_layout.SysButtonVisible) 
				_renderer.DrawSystemMenu(surface, _layout.SysButton, _icon, _formState);
		}

		/// <summary>
		/// Small-caption version for tool windows, drawing only a close button.
		/// </summary>
		private void DrawToolWindow(GDISurface surface, RectangleX bounds, IntPtr region) {
			string text = _cachedText;
			Form mdiChild = _form.IsMdiContainer ? _form.ActiveMdiChild : null;
			CaptionButtonStates normalButtonMask = _formState == FormStates.Normal ? CaptionButtonStates.Normal : CaptionButtonStates.InActive;
			CaptionButtonStates disabledButtonMask = _formState == FormStates.Normal ? CaptionButtonStates.Disabled : (CaptionButtonStates.Disabled|CaptionButtonStates.InActive);
			if(_csNoClose) {
				_states[stateNoCloseBtn] = true;
			}
			else {
				_states[stateNoCloseBtn] = !IsSystemMenuButtonEnabled(HookManager.SC_CLOSE);
			}
			if(_layout.MenuVisible || _layout.MDIVisible) { 
				DrawMenuBar(surface, mdiChild);
			}
			if(mdiChild != null && mdiChild.WindowState == FormWindowState.Maximized) {
				text += String.Format(" - [{0}]", mdiChild.Text);
			}
			if(_sizeState == sizeMaximized) {
				_renderer.DrawForm(surface, _layout.Caption, FormPart.SmallCaption, _formState);
				if(!_form.MaximumSize.IsEmpty) {
					_renderer.DrawForm(surface, _layout.FrameLeft, FormPart.SmallFrameLeft, _formState);
					_renderer.DrawForm(surface, _layout.FrameBottom, FormPart.SmallFrameBottom, _formState);
					_renderer.DrawForm(surface, _layout.FrameRight, FormPart.SmallFrameRight, _formState);
				}
			}
			else {
				_renderer.DrawForm(surface, _layout.Caption, FormPart.SmallCaption, _formState);
				_renderer.DrawForm(surface, _layout.FrameLeft, FormPart.SmallFrameLeft, _formState);
				_renderer.DrawForm(surface, _layout.FrameBottom, FormPart.SmallFrameBottom, _formState);
				_renderer.DrawForm(surface, _layout.FrameRight, FormPart.SmallFrameRight, _formState);
			}
			_renderer.DrawCaptionText(surface, _layout.Caption, _layout.CaptionText,
				FormPart.SmallCaption, text, _formState);
			if(_layout.CloseButtonVisible)
				_renderer.DrawCaptionButton(surface, _layout.CloseButton, FormPart.SmallCloseButton, (!_states[stateNoCloseBtn] ? normalButtonMask : disabledButtonMask));
		}

		/// <summary>
		/// Minimized MDI children use the maximized caption style and draw a restore glyph in the
		/// minimize slot.
		/// </summary>
		private void DrawMinimizedMDIWindow(GDISurface surface, RectangleX bounds, IntPtr region) { 
			_renderer.DrawForm(surface, _layout.Caption, FormPart.MaxCaption, _formState);
			_renderer.DrawCaptionText(surface, _layout.Caption, _layout.CaptionText, FormPart.Caption, _cachedText, _formState);
			CaptionButtonStates normalButtonMask = _formState == FormStates.Normal ? CaptionButtonStates.Normal : CaptionButtonStates.InActive;
			CaptionButtonStates disabledButtonMask = _formState == FormStates.Normal ? CaptionButtonStates.Disabled : (CaptionButtonStates.Disabled|CaptionButtonStates.InActive);
			bool haveMinBtn = _winStyles.MinimizeBox;
			bool haveMaxBtn = _winStyles.MaximizeBox;
			if(_layout.CloseButtonVisible) {
				_renderer.DrawCaptionButton(surface, _layout.CloseButton, FormPart.CloseButton, (!_states[stateNoCloseBtn] ? normalButtonMask : disabledButtonMask));
			}
			if(_layout.MinButtonVisible)  {
				if(!_winStates.Minimized)
					_renderer.DrawCaptionButton(surface, _layout.MinButton, FormPart.MinButton, (haveMinBtn ? normalButtonMask : disabledButtonMask));
				else 
					_renderer.DrawMinimizedRestoreButton(surface, _layout.MinButton, (haveMinBtn ? normalButtonMask : disabledButtonMask));
			}
			if(_layout.MaxButtonVisible)
				_renderer.DrawCaptionButton(surface, _layout.MaxButton, FormPart.MaxButton, (haveMaxBtn ? normalButtonMask : disabledButtonMask));
			if(_layout.HelpButtonVisible) 
				_renderer.DrawCaptionButton(surface, _layout.HelpButton, FormPart.HelpButton, normalButtonMask);
			if(_layout.SysButtonVisible) 
				_renderer.DrawSystemMenu(surface, _layout.SysButton, _icon, _formState);
		}

		/// <summary>
		/// Frames thicker than the system default get their extra band painted with the active or
		/// inactive border color before the system-style border is drawn over it.
		/// </summary>
		private void DrawFramedWindow(GDISurface surface, RectangleX bounds, IntPtr region) { 
			if(_layout.MenuVisible || _layout.MDIVisible) { //menu
				Form mdiChild = _form.IsMdiContainer ? _form.ActiveMdiChild : null;
				DrawMenuBar(surface, mdiChild);
			}
			if(_winStyles.Sizable) { 
				if(_renderer.SizingFrameWidth> FormLayout.DefaultSizingFrameWidth) {
					if(_formState == FormStates.Normal) {
						EraseFrameBackground(surface, bounds, ((IRendererContext) _renderer).GetSystemBrush(SystemColorIndex.ActiveBorder), _renderer.SizingFrameWidth);
					}
					else {
						EraseFrameBackground(surface, bounds, ((IRendererContext) _renderer).GetSystemBrush(SystemColorIndex.InActiveBorder), _renderer.SizingFrameWidth);
					}
				}
				_renderer.DrawSystemBorder(surface, _layout.Bounds, SystemBorderStyle.SizableFrame);
			}
			else if(_winStyles.FixedFrame) {
				if(_renderer.FixedFrameWidth > FormLayout.DefaultFixedFrameWidth) {
					if(_formState == FormStates.Normal) {
						EraseFrameBackground(surface, bounds, ((IRendererContext) _renderer).GetSystemBrush(SystemColorIndex.ActiveBorder),  _renderer.FixedFrameWidth);
					}
					else {
						EraseFrameBackground(surface, bounds, ((IRendererContext) _renderer).GetSystemBrush(SystemColorIndex.InActiveBorder),  _renderer.FixedFrameWidth);
					}
				}
				_renderer.DrawSystemBorder(surface, _layout.Bounds, SystemBorderStyle.FixedFrame);
			}
			else if(_winStyles.Border) { 
				_renderer.DrawSystemBorder(surface, _layout.Bounds, SystemBorderStyle.Border);
			}
			if(_winStyles.ClientEdge) { 
				_renderer.DrawSystemBorder(surface, _layout.ClientBorder, SystemBorderStyle.ClientEdge);
			}
		}

		/// <summary>
		/// Paints the bar background, then the maximized MDI child's icon and buttons, then the
		/// text of each visible item at its native rectangle moved onto the skinned bar. When the
		/// MDI buttons show, native indexes are shifted by one because the maximized child's system
		/// menu takes the first place in the bar. MDI children draw no items.
		/// </summary>
		public void DrawMenuBar(GDISurface surface, Form mdiChild) {
			_renderer.DrawMenuBar(surface, _layout.MenuBar, MenuBarStates.Normal);
			bool mdiMenuVisible = IsMdiMenuVisible();
			if(mdiMenuVisible && mdiChild != null) {
				IntPtr hIcon = NativeMethods.SendMessageW(mdiChild.Handle, HookManager.WM_GETICON, HookManager.ICON_SMALL, IntPtr.Zero);
				if(hIcon != IntPtr.Zero) {
					_renderer.DrawSystemMenu(surface, _layout.MDISysButton, new GDIIcon(hIcon), FormStates.Normal);
				}
				_renderer.DrawForm(surface, _layout.MDIMinButton, FormPart.MDIMinButton, FormStates.Normal);
				_renderer.DrawForm(surface, _layout.MDIRestoreButton, FormPart.MDIRestoreButton, FormStates.Normal);
				_renderer.DrawForm(surface, _layout.MDICloseButton, FormPart.MDICloseButton, FormStates.Normal);
			}
			uint textFormat = HookManager.DT_CENTER|HookManager.DT_VCENTER|HookManager.DT_SINGLELINE|HookManager.DT_NOCLIP;
			if(!_states[stateMenuActive] || _states[stateMouseMenu])
				textFormat |= HookManager.DT_HIDEPREFIX;
			if(!_states[stateMdiChild]) {
				Menu menu = GetActiveMenu();
				if(menu != null) {
					RectangleX windowBounds = NativeHelper.GetWindowBounds(Handle);
					MenuStates itemState = _formState == FormStates.Normal ? MenuStates.Normal : MenuStates.Disabled;
					Menu.MenuItemCollection items = menu.MenuItems;
					for(int i = 0; i < items.Count; i++) {
						MenuItem item = items[i];
						if(item.Visible) {
							RectangleX rcItem;
							if(!mdiMenuVisible) {
								rcItem = GetMenuItemRect(item, windowBounds);
							}
							else {
								rcItem = GetMenuItemRect(menu.Handle, i + 1, windowBounds);
							}
							rcItem.Offset(0, _layout.MenuBar.Y - _menuOffset.Y);
							_renderer.DrawMenuText(surface, MenuParts.MenuBarItem, rcItem, items[i].Text, 
								textFormat, item.Enabled ? itemState : MenuStates.Disabled);
						}
					}
				}
			}
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// When the renderer leaves backgrounds to the form and overrides colors, a system back
		/// color is replaced by the renderer's version: Control becomes the renderer back color,
		/// other system colors their renderer equivalents. Only forms created with a system back
		/// color are changed, so RestoreControlColors can put the original back.
		/// </summary>
		private void UpdateControlColors(){
			try {
				if(!_renderer.EraseControlBackground || !EraseBackground) {
					if(_renderer.OverrideControlColors && _backColor.IsSystemColor) {
                        GDIColor backColor = new GDIColor(_form.BackColor);
                        if (backColor.ColorIndex == KnownColor.Control) {
                            _form.BackColor = _renderer.BackColor.ToColor();
                        }
                        else if(backColor.IsSystemColor) {
                            _form.BackColor = ((IRendererContext) _renderer).GetSystemColor(backColor.ColorIndex).ToColor();
                        }
                        else {
                            _form.BackColor = backColor.ToColor();
                        }
					}
				}
			}
			catch {}
		}

		private void RestoreControlColors() { 
			try {
				if(!_renderer.EraseControlBackground && _backColor.IsSystemColor) {
						_form.BackColor = _backColor;
				}
			}
			catch {}
		}

		/// <summary>
		/// Rereads the window states and updates menu visibility and real menu height before layout
		/// uses them. On unthemed systems a change in either scroll bar bit invalidates the
		/// caption; the XOR keeps only the bits that differ.
		/// </summary>
		private void UpdateWindowStates() {
			WindowStates lastState = _winStates;
			_winStates = new WindowStates(Handle);
            //Metrics must be adjusted BEFORE handling layout
			_states[stateMenuVisible] = IsMainMenuVisible();
            if(_states[stateMenuVisible]) UpdateMenuLayout();
			if(!Platform.IsAppThemed) {
				int dirty = _winStates.WinStates ^ lastState.WinStates;
				if((dirty & (HookManager.WS_VSCROLL|HookManager.WS_HSCROLL)) != 0) {
					InvalidateCaption(true);
				}
			}
		}

        /// <summary>
        /// Keeps the previous height when GetMenuBarInfo fails or reports a zero-height bar.
        /// </summary>
        private void UpdateMenuLayout() {
            _menuOffset = GetSystemMenuOffset();
            NativeMethods.MENUBARINFO mbi = new NativeMethods.MENUBARINFO();
            mbi.cbSize = Marshal.SizeOf(typeof(NativeMethods.MENUBARINFO));
            if(NativeMethods.GetMenuBarInfo(Handle, unchecked((uint) HookManager.OBJID_MENU), 0, ref mbi) && mbi.rcBar.Height > 0) {
                _menuHeight = mbi.rcBar.Height;
            }
        }

		/// <summary>
		/// Layered mode is used only at runtime, for top-level captioned forms without a parent,
		/// when composition is on and either the system is Windows 7 or the renderer allows aero
		/// optimizations.
		/// </summary>
		private bool IsLayeredFormEnabled() {
			if(!DesignMode && _winStyles.Caption && _form.TopLevel && _form.Parent == null) {
				//Test for Windows Vista and above...
                if(_dwmEnabled && Platform.IsWin70) return true;
                return _dwmEnabled && _renderer.EnableAeroOptimizations;
			}
			return false;
		}

		private bool IsDoubleBufferedEnabled() { 
			return false;
		}

		/// <summary>
		/// With composition off, child controls are repainted at once; DataGridView is skipped, and
		/// a failure in one control does not stop the rest.
		/// </summary>
		private void UpdateControls() { 
			if(!Platform.IsDesktopCompositionEnabled && _form != null) {
				for(int i = 0; i < _form.Controls.Count; i++) {
					if(!(_form.Controls[i] is DataGridView)) {
                        try {
                            _form.Controls[i].Update();
                        }
                        catch {}
                    }
				}
			}
		}

		/// <summary>
		/// Posts smRedrawFrame with wParam 1 for a caption-only redraw; the client is also
		/// invalidated when asked.
		/// </summary>
		private void InvalidateCaption(bool invalidateClient) {
			NativeMethods.PostMessageW(Handle, smRedrawFrame, new IntPtr(1), 
				!invalidateClient ? IntPtr.Zero : new IntPtr(1));
		}

		/// <summary>
		/// Posts smRedrawFrame with wParam 0 for a full frame redraw.
		/// </summary>
		private void InvalidateFrame(bool invalidateClient) {
			NativeMethods.PostMessageW(Handle, smRedrawFrame, IntPtr.Zero, 
				!invalidateClient ? IntPtr.Zero : new IntPtr(1));
		}

		/// <summary>
		/// Draws the frame synchronously through a window DC. An empty clip paints the four strips
		/// around the client area; otherwise the frame is painted clipped to the given rectangle
		/// with the client area excluded.
		/// </summary>
		private void RedrawFrameInternal(RectangleX clip) {
			IntPtr dc = NativeMethods.GetDCEx(Handle, IntPtr.Zero,
				HookManager.DCX_WINDOW|HookManager.DCX_CACHE|HookManager.DCX_CLIPSIBLINGS);
			Rectangle bounds = (Rectangle) _layout.Bounds;
			GDISurface surface = ((IRendererContext) _renderer).GetSurface(bounds.Size);
            if(_states[stateLayered]) surface.FillRectangle(_layout.Bounds, _layout.ClientMargins, _renderer.TransparentRegionColor);

			if(clip.IsEmpty) {
				OnNcPaint(surface, (RectangleX) bounds, IntPtr.Zero);
				Margins margins = _layout.ClientMargins;
				surface.BitBlt(dc, new RectangleX(bounds.Left, bounds.Top, bounds.Right, bounds.Top + margins.Top));
				surface.BitBlt(dc, new RectangleX(bounds.Left, bounds.Top + margins.Top, bounds.Left + margins.Left, bounds.Bottom - margins.Bottom));
				surface.BitBlt(dc, new RectangleX(bounds.Right - margins.Right, bounds.Top + margins.Top, bounds.Right, bounds.Bottom - margins.Bottom));
				surface.BitBlt(dc, new RectangleX(bounds.Left, bounds.Bottom -margins.Bottom, bounds.Right, bounds.Bottom));
			}
			else {
				surface.SelectClip(clip);
				NativeMethods.ExcludeClipRect(dc, _layout.ClientRectangle.Left, _layout.ClientRectangle.Top, _layout.ClientRectangle.Right, _layout.ClientRectangle.Bottom);
				OnNcPaint(surface, (RectangleX) bounds, IntPtr.Zero);
				surface.BitBlt(dc, clip);
				NativeMethods.SelectClipRgn(dc, IntPtr.Zero);
			}
			NativeMethods.ReleaseDC(Handle, dc);
		}

		/// <summary>
		/// Repaints only the caption rectangle from a buffer, then resets hot tracking because
		/// every button was redrawn in its plain look.
		/// </summary>
		private void RedrawCaption() {
			IntPtr dc  = NativeMethods.GetDCEx(Handle, IntPtr.Zero,
				HookManager.DCX_WINDOW|HookManager.DCX_CACHE|HookManager.DCX_CLIPSIBLINGS);
			GDISurface buffer = ((IRendererContext) _renderer).GetSurface(_layout.Bounds.Size);
			if(_states[stateLayered]) buffer.FillRectangle(_layout.Bounds, _layout.ClientMargins, _renderer.TransparentRegionColor);
			RectangleX rcCaption = _layout.Caption;
			buffer.SelectClip(rcCaption);
			if(_winStyles.ToolWindow) {
				DrawToolWindow(buffer, _layout.Bounds, IntPtr.Zero);
			}
			else {
				if(_states[stateMdiChild] && _winStates.Minimized) {
					DrawMinimizedMDIWindow(buffer, _layout.Bounds, IntPtr.Zero);
				}
				else {
					DrawOverlappedWindow(buffer, _layout.Bounds, IntPtr.Zero); 
				}
			}
			buffer.BitBlt(dc, rcCaption);
			_captionButton = FormPart.Caption;
			NativeMethods.ReleaseDC(Handle, dc);
		}

		/// <summary>
		/// Redraws the caption buttons with one part in the given state and the others normal or
		/// disabled. The caption text is clipped out except its last 8 pixels, and only the area
		/// from there to the caption's right edge is copied, so the text itself is not redrawn.
		/// Tool windows copy just the close button.
		/// </summary>
		private void RedrawCaptionButton(FormPart part, CaptionButtonStates state) {
			IntPtr dc  = NativeMethods.GetDCEx(Handle, IntPtr.Zero,
				HookManager.DCX_WINDOW|HookManager.DCX_CACHE|HookManager.DCX_CLIPSIBLINGS);
			GDISurface buffer = ((IRendererContext) _renderer).GetSurface(_layout.Bounds.Size);
            buffer.ExcludeClip(new RectangleX(_layout.CaptionText.Left, _layout.CaptionText.Top,
                _layout.CaptionText.Right - 8, _layout.CaptionText.Bottom)); //clip prefix which has alpha
			if(_formState == FormStates.InActive) {
				state = (CaptionButtonStates) ((int)state + 4);
			}
			CaptionButtonStates normalButtonMask = _formState == FormStates.Normal ? CaptionButtonStates.Normal : CaptionButtonStates.InActive;
			CaptionButtonStates disabledButtonMask= _formState == FormStates.Normal ? CaptionButtonStates.Disabled : (CaptionButtonStates.Disabled|CaptionButtonStates.InActive);
			if(_states[stateLayered]) buffer.FillRectangle(_layout.Caption, _renderer.TransparentRegionColor);
			if(_winStyles.ToolWindow) {
				if(_winStates.Maximized) {
					_renderer.DrawForm(buffer, _layout.Caption, FormPart.SmallCaption, _formState);
				}
				else {
					_renderer.DrawForm(buffer, _layout.Caption, FormPart.SmallCaption, _formState);
				}
				if(_layout.CloseButtonVisible) {
					_renderer.DrawCaptionButton(buffer, _layout.CloseButton, FormPart.SmallCloseButton, (!_states[stateNoCloseBtn] ? state : disabledButtonMask));
				}
				buffer.BitBlt(dc, _layout.CloseButton);
			}
			else {
				if(_winStates.Maximized) {
					_renderer.DrawForm(buffer, _layout.Caption, FormPart.MaxCaption, _formState);
				}
				else if(_winStates.Minimized) {
					_renderer.DrawForm(buffer, _layout.Caption, FormPart.MaxCaption, _formState);
				}
				else {
					_renderer.DrawForm(buffer, _layout.Caption, FormPart.Caption, _formState);
				}
				bool haveMinBtn = _winStyles.MinimizeBox;
				bool haveMaxBtn = _winStyles.MaximizeBox;
				if(_layout.CloseButtonVisible) {
					if(!_states[stateNoCloseBtn]) {
						_renderer.DrawCaptionButton(buffer, _layout.CloseButton, FormPart.CloseButton, (part == FormPart.CloseButton ? state : normalButtonMask));
					}
					else {
						_renderer.DrawCaptionButton(buffer, _layout.CloseButton, FormPart.CloseButton, disabledButtonMask);
					}
				}
				if(_layout.MinButtonVisible) {
					CaptionButtonStates tempState = haveMinBtn ? state : disabledButtonMask;
					if(!_winStates.Minimized)
						_renderer.DrawCaptionButton(buffer, _layout.MinButton, FormPart.MinButton, (part == FormPart.MinButton ? tempState : (haveMinBtn ? normalButtonMask : disabledButtonMask)));
					else 
						_renderer.DrawMinimizedRestoreButton(buffer, _layout.MinButton, (part == FormPart.MinButton ? tempState : (haveMinBtn ? normalButtonMask : disabledButtonMask)));
				}
				if(_layout.MaxButtonVisible)  {
					CaptionButtonStates tempState = haveMaxBtn ? state : disabledButtonMask;
					if(_winStates.Maximized)
						_renderer.DrawCaptionButton(buffer, _layout.MaxButton,FormPart.RestoreButton, (part == FormPart.MaxButton ? tempState : (haveMaxBtn ? normalButtonMask : disabledButtonMask)));
					else
						_renderer.DrawCaptionButton(buffer, _layout.MaxButton,FormPart.MaxButton, (part == FormPart.MaxButton ? tempState : (haveMaxBtn ? normalButtonMask : disabledButtonMask)));
				}
				if(_layout.HelpButtonVisible) 
					_renderer.DrawCaptionButton(buffer, _layout.HelpButton, FormPart.HelpButton, (part == FormPart.HelpButton ? state : normalButtonMask));
				buffer.BitBlt(dc, new RectangleX(_layout.CaptionText.Right - 8, _layout.Caption.Top, 
                    _layout.Caption.Right, _layout.Caption.Bottom));
			}
			NativeMethods.ReleaseDC(Handle, dc);
		}

		/// <summary>
		/// Repaints the caption background and text, clipped to the text rectangle, leaving the
		/// buttons untouched.
		/// </summary>
		private void RedrawCaptionText(string text){
			IntPtr dc = NativeMethods.GetDCEx(Handle, IntPtr.Zero,
				HookManager.DCX_WINDOW|HookManager.DCX_CACHE|HookManager.DCX_CLIPSIBLINGS);
			GDISurface buffer = ((IRendererContext) _renderer).GetSurface(_layout.Bounds.Size);
			buffer.SelectClip(_layout.CaptionText);
			if(_winStyles.ToolWindow) {
				_renderer.DrawForm(buffer, _layout.Caption, FormPart.SmallCaption, _formState);
				_renderer.DrawCaptionText(buffer, _layout.Caption, _layout.CaptionText,
					FormPart.SmallCaption, text, _formState);
			}
			else {
				if(_winStates.Maximized) {
					_renderer.DrawForm(buffer, _layout.Caption, FormPart.MaxCaption, _formState);
				}
				else if(_winStates.Minimized) {
					_renderer.DrawForm(buffer, _layout.Caption, FormPart.MaxCaption, _formState);
				}
				else {
					_renderer.DrawForm(buffer, _layout.Caption, FormPart.Caption, _formState);
				}
				_renderer.DrawCaptionText(buffer, _layout.Caption, _layout.CaptionText, FormPart.Caption,
					text, _formState);
			}
			buffer.BitBlt(dc, _layout.CaptionText);
			NativeMethods.ReleaseDC(Handle, dc);
		}

		private void RedrawNonThemedCaption() {
			if(!Platform.IsAppThemed && _winStyles.Caption) RedrawCaption(); 
		}

		/// <summary>
		/// Repaints the whole menu bar from a buffer.
		/// </summary>
		private void RedrawMenuBar() {
			IntPtr dc  = NativeMethods.GetDCEx(Handle, IntPtr.Zero,
				HookManager.DCX_WINDOW|HookManager.DCX_CACHE|HookManager.DCX_CLIPSIBLINGS);
			GDISurface buffer = ((IRendererContext) _renderer).GetSurface(_layout.Bounds.Size);
			Form mdiChild = _form.IsMdiContainer ? _form.ActiveMdiChild : null;
			DrawMenuBar(buffer, mdiChild);
			buffer.BitBlt(dc, _layout.MenuBar);
			NativeMethods.ReleaseDC(Handle, dc);
		}

		/// <summary>
		/// Repaints the menu bar and MDI buttons, clipped to the given rectangle.
		/// </summary>
		private void RedrawMDIButtons(Rectangle clip) {
			IntPtr dc  = NativeMethods.GetDCEx(Handle, IntPtr.Zero,
				HookManager.DCX_WINDOW|HookManager.DCX_CACHE|HookManager.DCX_CLIPSIBLINGS);
			GDISurface buffer  = ((IRendererContext) _renderer).GetSurface(_layout.Bounds.Size);
			buffer.SelectClip((RectangleX) clip);
			_renderer.DrawMenuBar(buffer, _layout.MenuBar, MenuBarStates.Normal);
			_renderer.DrawForm(buffer, _layout.MDIMinButton, FormPart.MDIMinButton, FormStates.Normal);
			_renderer.DrawForm(buffer, _layout.MDIRestoreButton, FormPart.MDIRestoreButton, FormStates.Normal);
			_renderer.DrawForm(buffer, _layout.MDICloseButton, FormPart.MDICloseButton, FormStates.Normal);
			buffer.BitBlt(dc, _layout.MenuBar);
			NativeMethods.ReleaseDC(Handle, dc);
		}

		/// <summary>
		/// Fills a band borderWidth wide inside bounds. When the bounds are no wider or taller than
		/// two bands, the whole rectangle is filled: width 6 with border 4 fills everything, since
		/// 6 &lt;= 8.
		/// </summary>
		private void EraseFrameBackground(GDISurface surface, RectangleX bounds, GDIBrush brush, int borderWidth) {
			if(bounds.Width <= borderWidth*2 || bounds.Height <= borderWidth*2) {
				surface.FillRectangle(bounds, brush);
				return;
			}
			surface.FillRectangle(new RectangleX(bounds.Left, bounds.Top, bounds.Left + borderWidth, bounds.Bottom), brush);
			surface.FillRectangle(new RectangleX(bounds.Left, bounds.Top, bounds.Right, bounds.Top + borderWidth), brush);
			surface.FillRectangle(new RectangleX(bounds.Right - borderWidth, bounds.Top, bounds.Right, bounds.Bottom), brush);
			surface.FillRectangle(new RectangleX(bounds.Left, bounds.Bottom - borderWidth, bounds.Right, bounds.Bottom), brush);
		}

		/// <summary>
		/// stateRgnUpdating is held while the region is built, so a WM_NCPAINT sent in the meantime
		/// repaints the whole frame instead of only its update region.
		/// </summary>
		private void UpdateFormRegion(RectangleX bounds) {
			if(IsLayeredFormEnabled()) {
				_states[stateLayered] = true;
				_states[stateRgnUpdating] = true;
				CreateLayeredRegion(bounds);
				_states[stateRgnUpdating] = false;
			}
			else {
				_states[stateLayered] = false;
				_states[stateRgnUpdating] = true;
				CreateFormRegion(bounds);
				_states[stateRgnUpdating] = false;
			}
		}

		/// <summary>
		/// Forms without a caption have their window region removed. Otherwise a region for the
		/// maximized, minimized or restored state replaces _formRegion, and the window gets a copy,
		/// because Windows owns any region passed to SetWindowRgn.
		/// </summary>
		private void CreateFormRegion(RectangleX bounds) {
			if(!_winStyles.Caption) { 
				if(_formRegion != IntPtr.Zero) {
					NativeMethods.DeleteObject(_formRegion);
					_formRegion = IntPtr.Zero;
					NativeMethods.SetWindowRgn(Handle, IntPtr.Zero, true);
				}
				return;
			}
			IntPtr hRegion = IntPtr.Zero;
			_winStates = new WindowStates(Handle);
			// A maximized form without MaximumSize is clipped to the maximized region, and a
			// minimized one to a caption-high strip. Otherwise the restored shape is used and
			// passed on to the shadow.
			if(_winStates.Maximized && _form.MaximumSize.IsEmpty) { 
				hRegion = CreateMaximizedRegion(); 
			}
			else if (_winStates.Minimized) {
				hRegion = this.CreateMinimizedRegion(bounds);
			}
			else {
				hRegion = CreateRestoredRegion(bounds);
				UpdateShadowExtender(bounds, hRegion);
			}
			if(_formRegion != IntPtr.Zero) { 
				NativeMethods.DeleteObject(_formRegion);
				_formRegion = IntPtr.Zero;
			}
            _formRegion = hRegion;
			IntPtr hWndRgn = IntPtr.Zero;
			if(_formRegion != IntPtr.Zero) {
				hWndRgn = NativeMethods.CreateRectRgn(0, 0, 0, 0);
				NativeMethods.CombineRgn(hWndRgn, _formRegion, IntPtr.Zero, RegionCombineMode.RGN_COPY);
			}
		    NativeMethods.SetWindowRgn(_form.Handle, hWndRgn, true);
		}

		/// <summary>
		/// Layered forms key out transparent pixels through the layered style, so their window
		/// region is cleared. The exception is a maximized form without MaximumSize, which is
		/// clipped to its maximized region. _formRegion still keeps the restored shape for
		/// NonClientRegion and the shadow.
		/// </summary>
		private void CreateLayeredRegion(RectangleX bounds) {
			_winStates = new WindowStates(Handle);
			UpdateLayeredStyles(true);
			IntPtr hRegion = IntPtr.Zero;
			if(_winStates.Maximized) { 
				Size maxSize = _form.MaximumSize;
				if(maxSize.IsEmpty) {
					//set the region bounds to screen size
					hRegion = CreateMaximizedRegion(); 
				}
				else hRegion = IntPtr.Zero;
			}
			else if(_winStates.Restored) {
				hRegion = CreateRestoredRegion(bounds);
				UpdateShadowExtender(bounds, hRegion);
			}
			if(_formRegion != IntPtr.Zero) {
				NativeMethods.DeleteObject(_formRegion);
				_formRegion = IntPtr.Zero;
			}
			_formRegion = hRegion;
			if(_winStates.Maximized) { 
				if(_form.MaximumSize.IsEmpty) {
					IntPtr hWndRgn = IntPtr.Zero;
					if(_formRegion != IntPtr.Zero) {
						hWndRgn = NativeMethods.CreateRectRgn(0, 0, 0, 0);
						NativeMethods.CombineRgn(hWndRgn, _formRegion, IntPtr.Zero, RegionCombineMode.RGN_COPY);
					}
                    NativeMethods.SetWindowRgn(_form.Handle, hWndRgn, true);
				}
				else {
					NativeMethods.SetWindowRgn(_form.Handle, IntPtr.Zero, true);
				}
				return;
			}
			NativeMethods.SetWindowRgn(_form.Handle, IntPtr.Zero, true);
		}

		/// <summary>
		/// Starts from a region covering bounds and cuts out the transparent pixels of each frame
		/// part the renderer marks transparent, drawing that part's mask first. Returns zero when
		/// no part is transparent; otherwise the caller owns the region. Designer forms are first
		/// laid out to the new bounds.
		/// </summary>
		internal IntPtr CreateRestoredRegion(RectangleX bounds){
			IntPtr hPaintRgn = NativeMethods.CreateRectRgn(bounds.Left, bounds.Top, 
				bounds.Right, bounds.Bottom);
			if(DesignMode && bounds != _layout.Bounds) _layout.PerformLayout(bounds);
            FormPart captionPart, leftPart, rightPart, bottomPart;
            if(_winStyles.ToolWindow) {
				captionPart = FormPart.SmallCaption;
				leftPart = FormPart.SmallFrameLeft;
				rightPart = FormPart.SmallFrameRight;
				bottomPart = FormPart.SmallFrameBottom;
			}
			else { 
				if(_winStates.Maximized) {
					captionPart = FormPart.MaxCaption;
				}
				else if(_winStates.Minimized) {
					captionPart = FormPart.MaxCaption;
				}
				else {
					captionPart = FormPart.Caption;
				}
				leftPart = FormPart.FrameLeft;
				rightPart = FormPart.FrameRight;
				bottomPart = FormPart.FrameBottom;
			}
			GDISurface surface = ((IRendererContext) _renderer).GetSurface(bounds.Size);
			int transparentNumber = 0;
			GDIColor transparentColor = _renderer.TransparentRegionColor;
			if(_renderer.IsTransparent(captionPart)) {
				transparentNumber++;
				_renderer.DrawFormRegion(surface, _layout.Caption, 
					captionPart, _formState);
				CreateTransparentRegion(surface, FormPart.Caption, hPaintRgn, 
					_layout.Caption, transparentColor);
			}
			if(_renderer.IsTransparent(leftPart)) {
				transparentNumber++;
				_renderer.DrawFormRegion(surface, _layout.FrameLeft, 
					leftPart, _formState);
				CreateTransparentRegion(surface, FormPart.FrameLeft, hPaintRgn, 
					_layout.FrameLeft, transparentColor);
			}
			if(_renderer.IsTransparent(bottomPart)) {
				transparentNumber++;
				_renderer.DrawFormRegion(surface, _layout.FrameBottom, 
					bottomPart, _formState);
				CreateTransparentRegion(surface, FormPart.FrameBottom, hPaintRgn, 
					_layout.FrameBottom, transparentColor);
			}
			if(_renderer.IsTransparent(rightPart)) {
				transparentNumber++;
				_renderer.DrawFormRegion(surface, _layout.FrameRight, 
					rightPart, _formState);
				CreateTransparentRegion(surface, FormPart.FrameRight, hPaintRgn, 
					_layout.FrameRight, transparentColor);
			}
			if(transparentNumber == 0) {//no transparent parts
				NativeMethods.DeleteObject(hPaintRgn);
				hPaintRgn = IntPtr.Zero;
			}
			return hPaintRgn;
		}

		private IntPtr CreateMinimizedRegion(RectangleX bounds) {
				return NativeMethods.CreateRectRgn(
					bounds.X, 
					bounds.Y, 
					bounds.Width, 
					_renderer.CaptionHeight);
		}

		/// <summary>
		/// MDI children get no maximized region, and with one monitor the region is the whole
		/// window. With several monitors the border is trimmed on the sides chosen by the window's
		/// offset: bounds at (-8,-8) sized 1936x1056 with border 8 give (0,0)-(1928,1048). Themed
		/// Vista-plus sizable frames add the extra system frame width.
		/// </summary>
		private IntPtr CreateMaximizedRegion() {
			RectangleX bounds = NativeHelper.GetWindowBounds(Handle);
			if(_states[stateMdiChild]) {
				return IntPtr.Zero;
			}
			if(_monitors > 1) { //fix region bounds for previous monitors
                int left = _layout.BorderWidth;
                int top = _layout.BorderWidth;
                if(Platform.IsWinVistaPlus && Platform.IsAppThemed && _winStyles.Sizable) {
                    int diff = HookManager.GetRealSystemMetrics((int) SystemMetrics.SM_CXSIZEFRAME) - FormLayout.DefaultSizingFrameWidth;
                    left += diff;
                    top += diff;
                }
                if(bounds.X < 0 && bounds.Y < 0) { //top-left
					return NativeMethods.CreateRectRgn(0, 0, bounds.Width - left, bounds.Height - left);
				}
				else if(bounds.X < 0 && bounds.Y > 0) { //bottom-left
					return NativeMethods.CreateRectRgn(0, top, bounds.Width - left, bounds.Height - left);
				}
				else if(bounds.X > 0 && bounds.Y < 0) { //top-right
					return NativeMethods.CreateRectRgn(left, 0, bounds.Width, bounds.Height - left);
				}
				else { //bottom-right
					return NativeMethods.CreateRectRgn(left, top, bounds.Width - left, bounds.Height - left);
				}
			}
			return NativeMethods.CreateRectRgn(0, 0, bounds.Width, bounds.Height);
		}

		/// <summary>
		/// Native menu item rectangles are in screen coordinates; subtracting the window origin
		/// makes them window-relative.
		/// </summary>
		private RectangleX GetMenuItemRect(MenuItem item, RectangleX bounds) {
			NativeMethods.RECT nativeRect;
			NativeMethods.GetMenuItemRect(Handle, item.Parent.Handle, item.Index, out nativeRect);
			return new RectangleX(nativeRect.left-bounds.X, nativeRect.top-bounds.Y, 
				nativeRect.right-bounds.X, nativeRect.bottom-bounds.Y);
		}

		private RectangleX GetMenuItemRect(IntPtr hMenu, int index, RectangleX bounds) {
			NativeMethods.RECT nativeRect;
			NativeMethods.GetMenuItemRect(Handle, hMenu, index, out nativeRect);
			return new RectangleX(nativeRect.left-bounds.X, nativeRect.top-bounds.Y, 
				nativeRect.right-bounds.X, nativeRect.bottom-bounds.Y);
		}

		/// <summary>
		/// Recomputes the skin margins and resizes by window state. A normal form keeps its client
		/// size and gets a new region. Maximized forms recompute metrics, MDI children from the MDI
		/// bounds, and minimized child windows refresh their metrics.
		/// </summary>
		private void RefreshNonClientSkin() {
			_ncMargins = GetNcMargins(_winStyles, true);
			Size clientSize = _form.ClientSize;
			switch(_form.WindowState) {
				case FormWindowState.Normal:
					_form.SetBounds(0,0, clientSize.Width + _ncMargins.Width, 
						clientSize.Height + _ncMargins.Height, BoundsSpecified.Size);
					UpdateFormRegion(NativeHelper.GetWindowRect(Handle));
                    if(!_winStyles.Caption && !_ncMargins.IsEmpty()) InvalidateFrame();
                    if(_states[stateMdiChild] && _form.Parent is MdiClient) {
                        _form.Parent.Refresh();
                    }
                    else if(_form.IsMdiContainer && !Platform.IsAppThemed) {
						InvalidateCaption(false);
					}
                    break;
				case FormWindowState.Maximized:
					if(_states[stateMdiChild]) {
						RectangleX rcMdi = GetMaximizedMDIBounds();
						UpdateNCMetrics(rcMdi);
					}
					else {
						UpdateNCMetrics();
					}
					break;
				case FormWindowState.Minimized:
					if(_winStyles.Child) UpdateNCMetrics();
					break;
			}
		}

        /// <summary>
        /// On Vista and later, switches DWM non-client rendering on or off. Transitions are
        /// disabled unless DWM rendering is on or the renderer allows them, and always for a
        /// maximized MDI container; Windows 7 and 8 also disallow peek. The shadow animates only
        /// when transitions stay enabled, composition is on and the system minimize animation is
        /// on.
        /// </summary>
        private void EnableDWMRendering(bool enabled) {
            if(Platform.IsWinVistaPlus) {
                int ncrpEnabled = enabled ? NativeMethods.DWMNCRP_ENABLED : NativeMethods.DWMNCRP_DISABLED;
                NativeMethods.DwmSetWindowAttribute(_form.Handle, HookManager.DWMWA_NCRENDERING_POLICY, ref ncrpEnabled, 4); 
                int disableTransitions = (enabled || _renderer.EnableAeroTransitions ? 0 : 1);
                if(_form.IsMdiContainer && _form.WindowState == FormWindowState.Maximized) { 
                    disableTransitions = 1;
                } 
                NativeMethods.DwmSetWindowAttribute(_form.Handle, (uint)NativeMethods.DWMWINDOWATTRIBUTE.DWMWA_TRANSITIONS_FORCEDISABLED, ref disableTransitions, 4);
                NativeMethods.ANIMATIONINFO anim = new NativeMethods.ANIMATIONINFO();
                anim.cbSize = Marshal.SizeOf(typeof(NativeMethods.ANIMATIONINFO));
                NativeMethods.SystemParametersInfoW(
                    HookManager.SPI_GETANIMATION, (uint) anim.cbSize, ref anim, 0);
                if(Platform.IsWin70 || Platform.IsWin80) {
                    //Disable the Aero Peek preview...
                    int disallowPeek = 1;
                    NativeMethods.DwmSetWindowAttribute(_form.Handle, HookManager.DWMWA_DISALLOW_PEEK, ref disallowPeek, 4); 
                }
                if(disableTransitions == 1 || !_dwmEnabled || anim.iMinAnimate == 0) { 
                    _shadow.AnimateShadow = false;
                }
                else {
                    _shadow.AnimateShadow = true;
                }
            }
        }

		/// <summary>
		/// MDI containers get WS_EX_LAYERED with the renderer's color key, plus an alpha from
		/// Opacity when it is below 1: 0.5 gives (byte)127.5 = 127. Other forms use TransparencyKey
		/// instead. The internal-change flag is held throughout, so the style change is not treated
		/// as an outside style change.
		/// </summary>
		private void UpdateLayeredStyles(bool enable) {
			if(_form != null && !IsDisposed) {
				GDIColor transparentColor = _renderer.TransparentRegionColor;
				_states[stateInternalStyleChanging] = true;
				try {
					if(_form.IsMdiContainer) {
						int tmp = NativeHelper.GetWindowLongInt(Handle, HookManager.GWL_EXSTYLE);
						if(enable) {
							NativeMethods.SetWindowLongW(Handle, HookManager.GWL_EXSTYLE, tmp|HookManager.WS_EX_LAYERED);
							if(_form.Opacity < 1.0) 
								NativeMethods.SetLayeredWindowAttributes(Handle, transparentColor.Value, (byte)(0xFF*_form.Opacity), HookManager.LWA_ALPHA|HookManager.LWA_COLORKEY);
							else
								NativeMethods.SetLayeredWindowAttributes(Handle, transparentColor.Value, 0xFF, HookManager.LWA_COLORKEY);
						}
						else {
							NativeMethods.SetWindowLongW(Handle, HookManager.GWL_EXSTYLE, tmp&~HookManager.WS_EX_LAYERED);
						}
					}
					else if(enable) {
						if(_form.TransparencyKey.IsEmpty || _form.TransparencyKey != transparentColor.ToColor())
							_form.TransparencyKey = transparentColor.ToColor();
					}
					else {
						_form.TransparencyKey = Color.Empty;
					}
				}
				catch {}
				finally {
					_states[stateInternalStyleChanging] = false;
				}
			}
		}

		/// <summary>
		/// Tells the shadow which edges are transparent, choosing parts the same way as
		/// CreateRestoredRegion.
		/// </summary>
		private void UpdateShadowExtender(RectangleX bounds, IntPtr region) {
			FormPart capPart, leftPart, rightPart, bottomPart;
			if(_winStyles.ToolWindow) {
				capPart = FormPart.SmallCaption;
				leftPart = FormPart.SmallFrameLeft;
				rightPart = FormPart.SmallFrameRight;
				bottomPart = FormPart.SmallFrameBottom;
			}
			else { 
				if(_winStates.Maximized) {
					capPart = FormPart.MaxCaption;
				}
				else if(_winStates.Minimized) {
					capPart = FormPart.MaxCaption;
				}
				else {
					capPart = FormPart.Caption;
				}
				leftPart = FormPart.FrameLeft;
				rightPart = FormPart.FrameRight;
				bottomPart = FormPart.FrameBottom;
			}
			ShadowEdges edges = ShadowEdges.None;
			if(_renderer.IsTransparent(capPart)) edges |= ShadowEdges.Top;
			if(_renderer.IsTransparent(leftPart)) edges |= ShadowEdges.Left;
			if(_renderer.IsTransparent(bottomPart)) edges |= ShadowEdges.Bottom;
			if(_renderer.IsTransparent(rightPart)) edges |= ShadowEdges.Right;
			_shadow.UpdateShadowMargins(bounds, region, edges);
		}

		private void RefreshFormMenu() {
				MainMenu activeMenu = GetActiveMenu();
				if(activeMenu != null) {
					_mainMenu = activeMenu;
					HookMainMenu(activeMenu);
				}
		}

		/// <summary>
		/// Makes each top-level item that is not yet owner-drawn owner-drawn through this extender.
		/// Removing each handler before adding it keeps an item from being subscribed twice. Menu
		/// bar drawing is suspended during the changes, and if any item changed, the native menu is
		/// rebuilt.
		/// </summary>
		private void HookMainMenu(MainMenu menu) {
			menu.Disposed -= new EventHandler(MainMenu_Disposed);
			menu.Disposed += new EventHandler(MainMenu_Disposed);
			if(_menuCache == null) _menuCache = new Hashtable();
			_menuCache[menu] = menu;
			HookManager.EnableDrawMenuBar(false);
			bool mustUpdate = false;
			for(int i = 0; i < menu.MenuItems.Count; i++) {
				MenuItem mi = menu.MenuItems[i];
				if(!mi.OwnerDraw) {
					mi.DrawItem -= _drawItemEventHandler;
					mi.MeasureItem -= _measureItemEventHandler;
					mi.DrawItem += _drawItemEventHandler;
					mi.MeasureItem += _measureItemEventHandler;
					mi.OwnerDraw = true;
					mustUpdate = true;
				}
			}
			HookManager.EnableDrawMenuBar(true);
			if(mustUpdate) {
				UpdateMenuBarInternal(null);
			}
		}

		/// <summary>
		/// Detaches the handlers; with redraw, the items go back to system drawing and the menu is
		/// rebuilt.
		/// </summary>
		private void UnHookMainMenu(MainMenu menu, bool redraw) {
			menu.Disposed -= new EventHandler(MainMenu_Disposed);
			_menuCache.Remove(menu);
			HookManager.EnableDrawMenuBar(false);
			for(int i = 0; i < menu.MenuItems.Count; i++) {
				MenuItem mi = menu.MenuItems[i];
				mi.DrawItem -= _drawItemEventHandler;
				mi.MeasureItem -= _measureItemEventHandler;
				if(redraw) mi.OwnerDraw = false;
			}
			HookManager.EnableDrawMenuBar(true);
			if(redraw) UpdateMenuBarInternal(menu);
		}

		/// <summary>
		/// Unhooks the menus of all MDI children and of the form, then empties and drops the cache.
		/// </summary>
		private void ClearMenuCache(bool redraw) {
			if(_form.IsMdiContainer) {
				Form[] mdiChilds = _form.MdiChildren;
				for(int i = 0; i < mdiChilds.Length; i++) {
					if(mdiChilds[i].Menu != null) UnHookMainMenu(mdiChilds[i].Menu, redraw);
				}
			}
			if(_form.Menu != null) UnHookMainMenu(_form.Menu, redraw);
			if(redraw) UpdateMenuBarInternal(null);
			_menuCache.Clear();
			_menuCache = null;
		}

		/// <summary>
		/// Adding and removing a throw-away item changes the collection, which makes Windows Forms
		/// rebuild the native menu so the owner-draw settings take effect. The update lock stops
		/// SmDrawMenuBar from re-hooking during the rebuild.
		/// </summary>
		private void UpdateMenuBarInternal(MainMenu menu) {
			if(menu == null) menu = GetActiveMenu();
			if(menu != null) {
				_states[stateLockMenuUpdate] = true;
				MenuItem mi = new MenuItem("");
				menu.MenuItems.Add(mi);
				menu.MenuItems.Remove(mi);
				mi.Dispose();
				_states[stateLockMenuUpdate] = false;
			}
		}

		private bool IsKeyboardCuesVisible() {
			if(!_states[stateUIQuery]) {
				if(SystemInformation.MenuAccessKeysUnderlined) {
					_states[stateHideAccel] = false;
					_states[stateHideFocus] = false;
					_states[stateUIQuery] = true;
					return true;
				}
				IntPtr root = NativeMethods.GetAncestor(Handle, HookManager.GA_ROOT);
				_states[stateUIQuery] = true;
				NativeMethods.SendMessageW(root, HookManager.WM_CHANGEUISTATE, 
					NativeHelper.MAKEINTPTR(HookManager.UIS_SET, HookManager.UISF_HIDEFOCUS|HookManager.UISF_HIDEACCEL), IntPtr.Zero);
			}
			return !_states[stateHideAccel];
		}

		/// <summary>
		/// Design mode and MDI children never show a main menu; a container shows one when the
		/// active child has a merged menu.
		/// </summary>
		private bool IsMainMenuVisible() {
			if(DesignMode) return false;
			if(_states[stateMdiChild]) return false;
			if(_form.Menu != null) return true;
			return _form.IsMdiContainer && _form.ActiveMdiChild != null && _form.ActiveMdiChild.MergedMenu != null;
		}

		/// <summary>
		/// The MDI menu (child buttons in the bar) shows when some child is maximized, judged by
		/// WS_MAXIMIZE in its window style. It does not show when that child is the only one and is
		/// disposing. When a MainMenuStrip exists, it shows only if the strip is hidden; otherwise
		/// the renderer decides.
		/// </summary>
		private bool IsMdiMenuVisible() {
			if(DesignMode) return false;
			if(_form.IsMdiContainer) {
				Form maximizedChild = null;
				for(int i = 0; i < _form.MdiChildren.Length; i++) {
					if(_form.MdiChildren[i].IsHandleCreated &&
						(NativeHelper.GetWindowLongInt(_form.MdiChildren[i].Handle, HookManager.GWL_STYLE) & HookManager.WS_MAXIMIZE) != 0) {
						maximizedChild = _form.MdiChildren[i];
						break;
					}
				}
				if(maximizedChild != null) {
					if(_form.MdiChildren.Length == 1 && maximizedChild.Disposing) 
						return false;
					if(_form.MainMenuStrip != null) {
						return !_form.MainMenuStrip.Visible;
					}
					return _renderer.ShowMDIMenu;
				}
			}
			return false;
		}

		/// <summary>
		/// Cuts the transparent pixels of one frame part out of region. The surface buffer is read
		/// as 32-bit pixels with a row stride of virtualWidth*4 bytes, and only the low 24 bits are
		/// compared with the key. The caption and bottom are scanned row by row inward from the
		/// outer edge, and the left and right frames column by column. Each scan stops at the first
		/// row or column with no transparent pixel, so only the outer transparent shape is removed.
		/// </summary>
		private bool CreateTransparentRegion(GDISurface surface, FormPart part, IntPtr region, 
			RectangleX bounds, GDIColor color) {
			IntPtr temp = NativeMethods.CreateRectRgn(0, 0, 0, 0);
			int start, end;
			start = bounds.Left;
			end = bounds.Right;
			int bottom, top, rgbColor;
			top = bounds.Top;
			bottom = bounds.Bottom;
			rgbColor = color.Value & 0xFFFFFF;
			bool foundPixel = false;
            int virtualWidth = surface.VirtualSize.Width;
			switch(part) {
				case FormPart.Caption:
					//-start from (start,top) to (end-1,bottom-1)
					int[] pixels = new int[virtualWidth + 1];
					long ptr = surface.Buffer.ToInt64() + top*virtualWidth*4;
					for(int l = top; l < bottom; l++) {
						foundPixel = false;
						IntPtr nativePtr = new IntPtr(ptr);
						Marshal.Copy(nativePtr, pixels, 0, virtualWidth);
						for(int i = start; i < end; i++) {
							// Extends a run of key-colored pixels: a run from 3 to 6 removes the
							// rectangle (3,l)-(6,l+1), and the scan resumes after the run.
							int nextPos = i;
							while((pixels[nextPos] & 0xFFFFFF) == rgbColor && nextPos < end) nextPos++;
							if(nextPos != i) {
								NativeMethods.SetRectRgn(temp, i, l, nextPos, l+1);
								NativeMethods.CombineRgn(region, region, temp, RegionCombineMode.RGN_DIFF);
								i = nextPos;
								foundPixel = true;
							}
						}
						ptr = ptr + (virtualWidth*4);
						if(!foundPixel) break;//we've found nothing in this line-so abort
					}
					break;
				case FormPart.FrameBottom:
					pixels = new int[virtualWidth + 1];
					// The bottom frame starts at its last row and moves upward.
					ptr = surface.Buffer.ToInt64() + (bottom-1)*virtualWidth*4;
					for(int l = bottom-1; l >= top; l--) {
						foundPixel = false;
						IntPtr nativePtr = new IntPtr(ptr);
						Marshal.Copy(nativePtr, pixels, 0, virtualWidth);
						for(int i = start; i < end; i++) {
							int nextPos = i;
							while((pixels[nextPos] & 0xFFFFFF) == rgbColor && nextPos < end) nextPos++;
							if(nextPos != i) {
								NativeMethods.SetRectRgn(temp, i, l, nextPos, l+1);
								NativeMethods.CombineRgn(region, region, temp, RegionCombineMode.RGN_DIFF);
								i = nextPos;
								foundPixel = true;
							}
						}
						ptr = ptr - (virtualWidth*4);
						if(!foundPixel) break;//we've found nothing in this line-so abort
					}
					break;
				case FormPart.FrameLeft:
					//-start from (start,top) to (end-1, bottom-1)
					for(int i = start; i < end; i++) {
						// Each column is walked downward pixel by pixel with Marshal.ReadInt32; a
						// vertical run from j to nextPos removes a strip one pixel wide.
						ptr = surface.Buffer.ToInt64() + top * (virtualWidth*4);
						foundPixel = false;
						for(int j = top; j < bottom; j++) {
							int nextPos = j;
							ptr = surface.Buffer.ToInt64() + j * (virtualWidth*4);
							while(nextPos < bottom
								&& (Marshal.ReadInt32(new IntPtr(ptr + (i*4)))& 0xFFFFFF) == rgbColor) {
								nextPos++;
								ptr += (virtualWidth*4);
							}
							if(nextPos != j) {
								NativeMethods.SetRectRgn(temp, i, j, i+1, nextPos);
								NativeMethods.CombineRgn(region, region, temp, RegionCombineMode.RGN_DIFF);
								j = nextPos;
								foundPixel = true;
							}
						}
						if(!foundPixel) break;//we've found nothing in this line-so abort
					}
					break;
				case FormPart.FrameRight:
					//-start from (start,top) to (end-1, bottom-1)
					for(int i = end-1; i >= start; i--) {
						// The right frame scans columns from its outer edge inward.
						ptr = surface.Buffer.ToInt64() + top * (virtualWidth*4);
						foundPixel = false;
						for(int j = top; j < bottom; j++) {
							int nextPos = j;
							ptr = surface.Buffer.ToInt64() + j * (virtualWidth*4);
							while(nextPos < bottom
								&& (Marshal.ReadInt32(new IntPtr(ptr + (i*4))) & 0xFFFFFF) == rgbColor) {
								nextPos++;
								ptr += (virtualWidth*4);
							}
							if(nextPos != j) {
								NativeMethods.SetRectRgn(temp, i, j, i+1, nextPos);
								NativeMethods.CombineRgn(region, region, temp, RegionCombineMode.RGN_DIFF);
								j = nextPos;
								foundPixel = true;
							}
						}
						if(!foundPixel) break;//we've found nothing in this line-so abort
					}
					break;
			}
			NativeMethods.DeleteObject(temp);
			return true;
		}

		/// <summary>
		/// Caches the first MdiClient found among the parent's controls; a parent without one gives
		/// null on every call.
		/// </summary>
		private MdiClient GetMDIClientControl(Control mdiParent) {
			if(_mdiClient == null) {
				Control.ControlCollection ctls = mdiParent.Controls;
				for(int i = 0; i < ctls.Count; i++) {
					if(ctls[i] is MdiClient) {
						_mdiClient = (MdiClient) ctls[i];
						break;
					}
				}
			}
			return _mdiClient;
		}

		/// <summary>
		/// MDI containers use the active child's merged menu, or their own menu when no child is
		/// active; MDI children have none.
		/// </summary>
		private MainMenu GetActiveMenu() {
			if(DesignMode) return null;
			if(_form.IsMdiContainer) {
				if(_form.ActiveMdiChild != null) return _form.ActiveMdiChild.MergedMenu;
				return _form.Menu;
			}
			else if(!_states[stateMdiChild]) {
				return _form.Menu;
			}
			return null;
		}
		#endregion
	}
}
