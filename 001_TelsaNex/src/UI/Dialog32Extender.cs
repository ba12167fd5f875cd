/*
 * Takes over the nonclient area of a native Win32 dialog: it intercepts window messages, derives a
 * frame layout from the window's style bits and the assigned IFormRenderer, and paints caption,
 * frame and caption buttons into an off-screen GDISurface that is then copied onto a window DC.
 * Style bits are cached in _winStyles and re-read on WM_STYLECHANGED and on every layout pass. A
 * bit set in _states coordinates reentrancy: caption-style stripping, initialization, layered mode
 * and region rebuilds. On size and composition changes the window gets either a region carved from
 * the renderer's transparent pixels or a layered color-keyed style. A ShadowExtender sees every
 * message first and is told which edges to shadow.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Security.Permissions;
using TelsaNex.UI.Interop;
using TelsaNex.Drawing;
using TelsaNex.VisualStyles;
using Win32Message = TelsaNex.UI.Win32ExtenderControl.Message;
using MouseButtons = TelsaNex.UI.Win32ExtenderControl.MouseButtons;

namespace TelsaNex.UI
{
	internal sealed class Dialog32Extender : ScrollableControl32Extender, INativeDialog, IShadowWindow
	{
		/// <summary>
		/// Bit flags stored in _states; each is a distinct power of two so several can be set at
		/// once.
		/// </summary>
		const int stateCapStyleChanging = 1;
		const int stateInitializing = 2;
		const int stateCreated = 4;
		const int stateStyleChanged = 8;
		const int stateInternalStyleChanging = 16;
		const int stateLayered = 32;
		const int stateRgnUpdating = 64;
		const int stateWindowRgn = 128;
		const int SM_BORDERPADDING = 4;
		const int SM_CXFRAME = 4;
		const int SM_CYFRAME = 4;
		const int MESSAGEBOX_BANDHEIGHT = 70;

		/// <summary>
		/// Drop shadow helper; it receives every message before this class handles it and is
		/// disposed with this extender.
		/// </summary>
		private ShadowExtender _shadow;
		/// <summary>
		/// Renderer cast to IFormRenderer; almost every layout, paint and region path dereferences
		/// it, so it must be assigned before the window is initialized or painted.
		/// </summary>
		private IFormRenderer _renderer;
		private FormLayout _layout;
		/// <summary>
		/// Caption button currently hot-tracked under the mouse; FormPart.Caption means no button
		/// is hot.
		/// </summary>
		private FormPart _captionButton;
		/// <summary>
		/// Normal while the window is active and InActive otherwise; selects the caption and button
		/// look in every draw call.
		/// </summary>
		private FormStates _formState;
		/// <summary>
		/// Region handle still owned by this class, deleted in Dispose or before being replaced; it
		/// is zero once a region has been handed to SetWindowRgn.
		/// </summary>
		private IntPtr _formRegion;
		private string _cachedText;
		private GDIIcon _icon;
		private WindowStyles _winStyles;
		private WindowStates _winStates;
		private State32 _states;
		/// <summary>
		/// Monitor count sampled once at construction; CreateMaximizedRegion insets borders only
		/// when it is greater than one.
		/// </summary>
		private int _monitors;
		/// <summary>
		/// Cleared in WmInitDialog when the system menu's Close item is disabled, so the close
		/// button is drawn disabled.
		/// </summary>
		private bool _closeEnabled;
		/// <summary>
		/// Desktop composition state, refreshed on WM_DWMCOMPOSITIONCHANGED and read by
		/// IsLayeredDialogEnabled.
		/// </summary>
		private bool _dwmEnabled;

		public Dialog32Extender(IntPtr hWnd) : this(hWnd, WindowStyles.Empty) { }

		/// <summary>
		/// The base class builds the layout from the FormLayout passed here, and _layout keeps it
		/// typed so frame geometry can be set directly.
		/// </summary>
		public Dialog32Extender(IntPtr hWnd, WindowStyles styles) : base(hWnd, new FormLayout())
		{
			_layout = (FormLayout)Layout;
			_formState = FormStates.Normal;
			_captionButton = FormPart.Caption;
			_closeEnabled = true;
			_shadow = new ShadowExtender(this);
			_winStyles = styles;
			_monitors = SystemInformation.MonitorCount;
			_dwmEnabled = Platform.IsDesktopCompositionEnabled;
		}

		public override void Refresh()
		{
			// Passing a null region removes any custom window region, so the next UpdateBounds
			// starts from the plain rectangular window.
			NativeMethods.SetWindowRgn(Handle, IntPtr.Zero, true);
			// Bounds are recomputed only for a visible window; a hidden one keeps no custom region
			// until it is sized again.
			if (NativeMethods.IsWindowVisible(Handle))
			{
				UpdateBounds();
			}
		}

		public override object Renderer
		{
			get
			{
				return _renderer;
			}
			// An explicit cast of a non-null object that is not an IFormRenderer throws
			// InvalidCastException, so the base renderer is not updated either.
			set
			{
				_renderer = (IFormRenderer)value;
				base.Renderer = value;
			}
		}

		public event EventHandler InitDialog;


		/// <summary>
		/// Always reports modal, whatever the window's actual owner state.
		/// </summary>
		public bool IsModal
		{
			get
			{
				return true;
			}
		}

		ShadowExtender IShadowWindow.Shadow
		{
			get
			{
				return _shadow;
			}
		}

		/// <summary>
		/// On both the disposing and finalizer paths the retained GDI region is deleted; managed
		/// members are released only when disposing and not already disposed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (!this.IsDisposed)
				{
					if (_formRegion != IntPtr.Zero)
					{
						NativeMethods.DeleteObject(_formRegion);
					}
					_shadow.Dispose();
					_shadow = null;
					_icon = null;
					_renderer = null;
				}
			}
			else
			{
				if (_formRegion != IntPtr.Zero)
				{
					NativeMethods.DeleteObject(_formRegion);
				}
			}
			base.Dispose(disposing);
		}

		protected override void WndProc(ref Win32Message m)
		{
			// The shadow sees each message before the switch below, including those this class
			// consumes without calling the base.
			_shadow.OnParentMessage(ref m);
			switch (m.Msg)
			{
				case NativeMethods.WM.PAINT: WmPaint(ref m); break;
				case NativeMethods.WM.SETTEXT: WmSetText(ref m); break;
				case NativeMethods.WM.NCPAINT: WmNcPaint(ref m); break;
				case NativeMethods.WM.NCCALCSIZE: WmNcCalcSize(ref m); break;
				case NativeMethods.WM.SETICON: WmSetIcon(ref m); break;
				case NativeMethods.WM.STYLECHANGED: WmStyleChanged(ref m); break;
				case NativeMethods.WM.NCACTIVATE: WmNcActivate(ref m); break;
				case NativeMethods.WM.SIZE: WmSize(ref m); break;
				case NativeMethods.WM.DESTROY: WmDestroy(ref m); break;
				case NativeMethods.WM.NCDESTROY: WmNcDestroy(ref m); break;
				case NativeMethods.WM.WINDOWPOSCHANGED: WmWindowPosChanged(ref m); break;
				case NativeMethods.WM.SETCURSOR: WmSetCursor(ref m); break;
				case NativeMethods.WM.CTLCOLORDLG: WmCtlColorDlg(ref m); break;
				case NativeMethods.WM.DWMCOMPOSITIONCHANGED: WmDWMCompositionChanged(ref m); break;
				case NativeMethods.WM.SYSCOMMAND: WmSysCommand(ref m); break;
				case NativeMethods.WM.INITDIALOG: WmInitDialog(ref m); break;
				case NativeMethods.WM.SETTINGCHANGE: WmSettingChange(ref m); break;
				case NativeMethods.WM.UPDATEUISTATE: WmUpdateUIState(ref m); break;
				case NativeMethods.WM.NCRBUTTONDOWN: WmNcRButtonDown(ref m); break;
				case NativeMethods.SM_UPDATEFRAME: SmUpdateFrame(ref m); break;
				case NativeMethods.SM_PAINTPARENTBKGRD: SmPaintParentBkgrd(ref m); break;
				// Any message not listed falls through to the base extender's handling.
				default:
					base.WndProc(ref m); break;
			}
		}

		/// <summary>
		/// Default painting runs first; on Windows 7 and 8 the bottom band of the client area is
		/// then refilled with the renderer's background brush. Example: a client area 300 pixels
		/// tall gets rows 230 to 300 filled, since MESSAGEBOX_BANDHEIGHT is 70.
		/// </summary>
		private void WmPaint(ref Win32Message m)
		{
			base.WndProc(ref m);
			if (Platform.IsWin70 || Platform.IsWin80)
			{
				IntPtr dc = NativeMethods.GetDCEx(Handle, IntPtr.Zero, NativeConstants.DCX_CACHE | 8/*DCX_CLIPCHILDREN*/);
				NativeMethods.RECT rc = new NativeMethods.RECT();
				NativeMethods.GetClientRect(Handle, ref rc);
				rc.top = rc.bottom - MESSAGEBOX_BANDHEIGHT;
				NativeMethods.FillRect(dc, ref rc, _renderer.BkgrdBrush.Handle);
				NativeMethods.ReleaseDC(m.HWnd, dc);
			}
		}

		private void WmNcPaint(ref Win32Message m)
		{
			// Window DC with a cached handle that clips siblings; it is released at the end of
			// this method.
			IntPtr dc = NativeMethods.GetDCEx(m.HWnd, IntPtr.Zero, NativeConstants.DCX_WINDOW | NativeConstants.DCX_CACHE | NativeConstants.DCX_CLIPSIBLINGS);

			RectangleX windowRect = NativeHelper.GetWindowBounds(m.HWnd);
			RectangleX clientRect = NativeHelper.GetClientBounds(m.HWnd);
			// Both rectangles are moved into window-relative coordinates. Example: a window at
			// (200,100) whose client starts at (208,131) gives a client origin of (8,31) and a
			// window origin of (0,0).
			clientRect.Offset(-windowRect.X, -windowRect.Y);
			windowRect.Offset(-windowRect.X, -windowRect.Y);

			GDISurface mem = ((IRendererContext)_renderer).GetSurface(windowRect.Size);
			// In layered mode the frame area is first filled with the color key so that undrawn
			// pixels become see-through.
			if (_states[stateLayered])
			{
				// Margins are the frame thicknesses on each side: left and top come from the
				// client offset, right and bottom from the gap between the client and window
				// edges.
				Margins frameTH = Margins.FromLTRB(clientRect.Left, clientRect.Top, windowRect.Right - clientRect.Right, windowRect.Bottom - clientRect.Bottom);
				mem.FillRectangle(new RectangleX(windowRect.Size), frameTH, _renderer.TransparentRegionColor);
			}
			// Excluding the client rectangle keeps the blit from overwriting the dialog's client
			// content.
			NativeMethods.ExcludeClipRect(dc, clientRect.Left, clientRect.Top, clientRect.Right, clientRect.Bottom);
			OnNcPaint(mem, windowRect, IntPtr.Zero);

			mem.BitBlt(dc);
			NativeMethods.SelectClipRgn(dc, IntPtr.Zero);
			NativeMethods.ReleaseDC(m.HWnd, dc);

			// Zero tells the system the nonclient area is painted, so no default frame is drawn.
			m.Result = IntPtr.Zero;
		}

		private void WmNcCalcSize(ref Win32Message m)
		{
			// Reentrant NCCALCSIZE sent while the caption style is stripped goes straight to
			// default processing to avoid recursion.
			if (_states[stateCapStyleChanging])
			{
				base.DefWndProc(ref m); return;
			}
			NativeMethods.NCCALCSIZE_PARAMS ncp = new NativeMethods.NCCALCSIZE_PARAMS();
			ncp = (NativeMethods.NCCALCSIZE_PARAMS)Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.NCCALCSIZE_PARAMS));

			// Only a nonzero wParam carries the full NCCALCSIZE_PARAMS that the client rectangle
			// is written into; otherwise default handling applies.
			if (NativeHelper.TOINT32(m.WParam) != 0)
			{
				WmNcUpdateCaptionStyles(ref m);

				// The layout is computed at origin (0,0) and then moved back. Example: a window at
				// (100,50) sized 400x300 is laid out as (0,0,400,300); if OnNcCalcSize shrinks the
				// client to start at (8,30), the offset moves it to (108,80).
				RectangleX oldWindowRect = NativeHelper.ToRectangle(ncp.rgrc1);
				RectangleX newWindowRect = new RectangleX(oldWindowRect.Width, oldWindowRect.Height);
				RectangleX resultWindowRect = newWindowRect;

				OnNcCalcSize(newWindowRect, ref resultWindowRect);

				resultWindowRect.Offset(oldWindowRect.X, oldWindowRect.Y);
				ncp.rgrc1 = NativeHelper.FromRectangle(resultWindowRect);
				Marshal.StructureToPtr(ncp, m.LParam, false);

				// WVR_VALIDRECTS with WVR_VREDRAW makes the system use the rectangles as written
				// and redraw the window vertically after resizing.
				m.Result = (IntPtr)(NativeConstants.WVR_VALIDRECTS | NativeConstants.WVR_VREDRAW);
			}
			else
			{
				base.DefWndProc(ref m); return;
			}
		}

		/// <summary>
		/// When the app is themed only default processing runs; otherwise, for a captioned window,
		/// WS_CAPTION is removed around the default handler and then restored. The flag makes the
		/// NCCALCSIZE and STYLECHANGED messages raised meanwhile skip custom handling, and the flag
		/// is cleared after the style is restored.
		/// </summary>
		private void WmNcUpdateCaptionStyles(ref Win32Message m)
		{
			if (Platform.IsAppThemed)
			{
				DefWndProc(ref m); return;
			}
			if (_winStyles.Caption)
			{
				_states[stateCapStyleChanging] = true;
				int ex = NativeHelper.GetWindowLongInt(m.HWnd, NativeMethods.GWL.STYLE);
				NativeHelper.SetWindowLong(m.HWnd, NativeMethods.GWL.STYLE, ex & ~(NativeMethods.WS_CAPTION));
				DefWndProc(ref m);
				NativeHelper.SetWindowLong(m.HWnd, NativeMethods.GWL.STYLE, ex);
				_states[stateCapStyleChanging] = false;
			}
		}

		private void WmNcActivate(ref Win32Message m)
		{
			// With lParam -1 the default handler updates activation without repainting the
			// nonclient area, so the custom frame drawn below is not overwritten.
			m.LParam = new IntPtr(-1);
			DefWndProc(ref m);
			bool active = !(NativeHelper.TOINT32(m.WParam) == 0);
			if (active)
			{
				_formState = FormStates.Normal;
			}
			else
			{
				_formState = FormStates.InActive;
			}
			if (_winStyles.Framed)
			{
				// An empty clip rectangle makes RedrawFrameInternal repaint and copy the whole
				// frame.
				RedrawFrameInternal(RectangleX.Empty);
				if (!Platform.IsAppThemed)
				{
					InvalidateCaption(false);
				}
			}
		}

		private void WmCtlColorDlg(ref Win32Message m)
		{
			// The renderer's brush becomes the dialog background.
			m.Result = _renderer.BkgrdBrush.Handle;
		}

		private void WmStyleChanged(ref Win32Message m)
		{
			base.WndProc(ref m);
			// Style changes made by WmNcUpdateCaptionStyles are ignored, so the cached styles keep
			// the caption bit.
			if (!_states[stateCapStyleChanging])
			{
				_winStyles = new WindowStyles(Handle);
				_states[stateStyleChanged] = true;
				if (!Platform.IsAppThemed)
				{
					// During InitializeControl the caption is not invalidated; initialization
					// paints everything itself afterwards.
					if (!_states[stateInitializing] && _winStyles.Caption)
					{
						InvalidateCaption(true);
					}
				}
			}
		}

		private void WmWindowPosChanged(ref Win32Message m)
		{
			base.DefWndProc(ref m);
			NativeMethods.WINDOWPOS p = new NativeMethods.WINDOWPOS();
			p = (NativeMethods.WINDOWPOS)Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.WINDOWPOS));
			// Glass is removed only when the size changed, since DWM may re-extend the frame on
			// resize.
			if ((p.flags & NativeMethods.SWP_NOSIZE) == 0)
			{
				RemoveDwmGlassFrame();
			}
		}

		private void WmSize(ref Win32Message m)
		{
			// Skipped while initializing, since InitializeControl sets bounds itself; SIZE_MAXSHOW
			// and SIZE_MAXHIDE leave the region unchanged.
			if (!_states[stateInitializing])
			{
				int sizeType = NativeHelper.TOINT32(m.WParam);
				switch (sizeType)
				{
					case NativeMethods.SIZE_RESTORED:
					case NativeMethods.SIZE_MAXIMIZED:
					case NativeMethods.SIZE_MINIMIZED:
						// The region is rebuilt before default handling, from the screen rectangle
						// of the window.
						UpdateFormRegion(NativeHelper.GetWindowRect(m.HWnd));
						break;
				}
			}
			DefWndProc(ref m);
		}

		private void WmUpdateUIState(ref Win32Message m)
		{
			DefWndProc(ref m);
			// Forces an immediate erase and repaint of the window and every child so focus and
			// accelerator cues redraw.
			NativeMethods.RedrawWindow(Handle, IntPtr.Zero, IntPtr.Zero, NativeMethods.RDW_INVALIDATE | NativeMethods.RDW_ERASE | NativeMethods.RDW_ALLCHILDREN | NativeMethods.RDW_UPDATENOW | 0x0200/*RDW_ERASENOW*/);
		}

		private void WmNcRButtonDown(ref Win32Message m)
		{
			NativeHelper.DeviceToLogical(m.HWnd, NativeHelper.MAKEPOINTS(m.LParam));
			int hitCode = NativeHelper.TOINT32(m.WParam);
			// Right clicks on the caption or system icon get default handling, which opens the
			// system menu.
			if (hitCode == NativeMethods.HT.CAPTION || hitCode == NativeMethods.HT.SYSMENU)
			{
				DefWndProc(ref m);
			}
			else
			{
				base.WndProc(ref m);
			}
		}

		private void WmSysCommand(ref Win32Message m)
		{
			int command = NativeHelper.TOINT32(m.WParam);
			// Window updates are locked while the default handler runs keyboard menu or
			// context-help mode, so the default frame is not painted over the custom one; the lock
			// is released after the call returns.
			if (command == NativeMethods.SC.KEYMENU || command == NativeMethods.SC.CONTEXTHELP)
			{
				NativeMethods.LockWindowUpdate(m.HWnd);
				base.WndProc(ref m);
				NativeMethods.LockWindowUpdate(IntPtr.Zero);
			}
			else
			{
				base.WndProc(ref m);
			}
		}

		private void WmSettingChange(ref Win32Message m)
		{
			DefWndProc(ref m);
			// Only a nonclient metrics change affects frame sizes, so only it triggers
			// UpdateBounds.
			if (NativeHelper.TOINT32(m.WParam) == NativeConstants.SPI_SETNONCLIENTMETRICS)
			{
				UpdateBounds();
			}
		}

		private void WmSetCursor(ref Win32Message m)
		{
			// The low word of lParam is the hit-test code; the high word, the mouse message, is
			// masked off.
			int value = NativeHelper.TOINT32(m.LParam) & 0x0000ffff;
			// Non-sizable dialogs keep whatever cursor the base handler selects, even over border
			// hit codes.
			if (_winStyles.Sizable)
			{
				switch (value)
				{
					case NativeMethods.HT.LEFT:
					case NativeMethods.HT.RIGHT:
						NativeMethods.SetCursor(GDISysCursor.SizeWE.Handle);
						// A result of 1 tells the system the cursor was set, so it does not reset
						// it.
						m.Result = new IntPtr(1);
						break;
					case NativeMethods.HT.TOP:
					case NativeMethods.HT.BOTTOM:
						NativeMethods.SetCursor(GDISysCursor.SizeNS.Handle);
						m.Result = new IntPtr(1);
						break;
					case NativeMethods.HT.TOPLEFT:
					case NativeMethods.HT.BOTTOMRIGHT:
						NativeMethods.SetCursor(GDISysCursor.SizeNWSE.Handle);
						m.Result = new IntPtr(1);
						break;
					case NativeMethods.HT.TOPRIGHT:
					case NativeMethods.HT.BOTTOMLEFT:
						NativeMethods.SetCursor(GDISysCursor.SizeNESW.Handle);
						m.Result = new IntPtr(1);
						break;
					default:
						base.WndProc(ref m); break;
				}
			}
			else
			{
				base.WndProc(ref m);
			}
		}

		private void WmSetText(ref Win32Message m)
		{
			// The default handler stores the new text first; the cache is then read from the same
			// lParam string.
			DefWndProc(ref m);
			_cachedText = Marshal.PtrToStringAuto(m.LParam);
			// With no visible caption the new text is only cached and drawn on the next full
			// paint.
			if (_layout.CaptionVisible)
			{
				RedrawCaptionText(_cachedText);
			}
		}

		private void WmSetIcon(ref Win32Message m)
		{
			base.WndProc(ref m);
			// Only the small icon is tracked, as it is the one drawn as the system menu glyph; a
			// null lParam clears it.
			if (NativeHelper.TOINT32(m.WParam) == (int)NativeMethods.ICON.SMALL)
			{
				_icon = m.LParam != IntPtr.Zero ? new GDIIcon(m.LParam) : null;
			}
		}

		private void WmDWMCompositionChanged(ref Win32Message m)
		{
			base.WndProc(ref m);
			// The composition state is re-read from DWM rather than from Platform, so it reflects
			// the change being reported.
			NativeMethods.DwmIsCompositionEnabled(out _dwmEnabled);
			EnableDWMRendering(false);
			// Switching out of layered mode removes WS_EX_LAYERED before rebuilding the plain
			// region; switching in lets UpdateFormRegion apply the layered style.
			if (_states[stateLayered] && !IsLayeredDialogEnabled())
			{
				UpdateLayeredStyles(false);
				UpdateFormRegion(_layout.Bounds);
			}
			else if (!_states[stateLayered] && IsLayeredDialogEnabled())
			{
				UpdateFormRegion(_layout.Bounds);
			}
			DefWndProc(ref m);
		}

		private void WmInitDialog(ref Win32Message m)
		{
			base.WndProc(ref m);
			// Posted rather than sent, so glass removal runs after dialog initialization returns
			// and the window is fully set up.
			NativeMethods.PostMessageW(Handle, NativeMethods.SM_UPDATEFRAME, 0, 0u);

			IntPtr sys = NativeMethods.GetSystemMenu(m.HWnd, false);
			if (sys != IntPtr.Zero)
			{
				// MF_BYCOMMAND looks up the Close item by command id; a disabled item makes the
				// close button draw disabled from then on.
				int state = NativeMethods.GetMenuState(sys, NativeMethods.SC.CLOSE, NativeMethods.MF_BYCOMMAND);
				if ((state & NativeMethods.MF_DISABLED) != 0)
				{
					_closeEnabled = false;
				}
			}
		}

		private void WmDestroy(ref Win32Message m)
		{
			// The shadow is disabled and refreshed before destruction so its window is hidden
			// while the dialog still exists.
			_shadow.Enabled = false;
			_shadow.Refresh();

			// Scroll bar hooks are removed before the base handler tears down the window.
			HookManager.UnHookScrollBars(this);
			base.WndProc(ref m);
		}

		private void WmNcDestroy(ref Win32Message m)
		{
			base.WndProc(ref m);
			// After the final nonclient message the handle is gone, so handle-dependent state is
			// released here.
			OnHandleDestroyed();
		}

		private void SmUpdateFrame(ref Win32Message m)
		{
			this.RemoveDwmGlassFrame();
			m.Result = IntPtr.Zero;
		}

		private void SmPaintParentBkgrd(ref Win32Message m)
		{
			// lParam carries a GCHandle to the event arguments; a target of any other type is
			// skipped and the message still reports 1 as handled.
			System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)m.LParam;
			PaintParentBkgrdEventArgs e = handle.Target as PaintParentBkgrdEventArgs;

			if (e != null)
			{
				_renderer.EraseBackground(e.Surface, e.Clip, e.Clip);
			}
			m.Result = new IntPtr(1);
		}

		/// <summary>
		/// Posts a deferred caption repaint with wParam 1; InvalidateFrame posts the same message
		/// with wParam 0. lParam 1 requests an erase.
		/// </summary>
		private void InvalidateCaption(bool erase)
		{
			NativeMethods.PostMessageW(Handle, NativeMethods.SM_UPDATECAPTION, 1, erase ? new IntPtr(1) : IntPtr.Zero);
		}

		private void InvalidateFrame(bool erase)
		{
			NativeMethods.PostMessageW(Handle, NativeMethods.SM_UPDATECAPTION, 0, erase ? new IntPtr(1) : IntPtr.Zero);
		}

		/// <summary>
		/// Styles, text and small icon are read from the live window first because the margin and
		/// layout code below depends on them.
		/// </summary>
		protected override void InitializeControl(IntPtr handle)
		{
			base.InitializeControl(handle);

			_winStyles = new WindowStyles(handle);
			_cachedText = NativeHelper.GetWindowText(handle);
			IntPtr icon = NativeMethods.SendMessageW(handle, NativeMethods.WM.GETICON, (int)NativeMethods.ICON.SMALL, IntPtr.Zero);
			if (icon != IntPtr.Zero)
			{
				_icon = new GDIIcon(icon);
			}

			// Set for the rest of initialization so WM_SIZE and WM_STYLECHANGED raised by
			// UpdateBounds do not rebuild regions or invalidate the caption.
			_states[stateInitializing] = true;

			// GetNcRendererMargins reads _renderer whenever the styles have a caption or frame, so
			// Renderer must already be set here.
			Margins ncMargins = GetNcRendererMargins(_winStyles, true);
			RectangleX clientRect = NativeHelper.GetClientRect(handle);
			if (_winStyles.Framed)
			{
				// The window is resized to keep the current client size plus the custom frame
				// margins.
				UpdateBounds(clientRect.Width + ncMargins.Width, clientRect.Height + ncMargins.Height);
			}
			if (_winStyles.Caption && !_winStyles.Child)
			{
				// Only top-level captioned windows get a shadow; child windows never do.
				_shadow.Extend(true);
			}
			UpdateVisualStyles(false);
			EnableDWMRendering(false);
			_states[stateInitializing] = false;
		}

		/// <summary>
		/// Zero margins retract any glass frame, and the policy attribute turns off DWM nonclient
		/// rendering; only sizable windows under composition are affected.
		/// </summary>
		private void RemoveDwmGlassFrame()
		{
			if (Platform.IsDesktopCompositionEnabled && _winStyles.Sizable)
			{
				NativeMethods.MARGINS m = new NativeMethods.MARGINS();
				NativeMethods.DwmExtendFrameIntoClientArea(Handle, ref m);
				int value = NativeMethods.DWMNCRP_DISABLED;
				NativeMethods.DwmSetWindowAttribute(Handle, (uint)NativeMethods.DWMWINDOWATTRIBUTE.DWMWA_NCRENDERING_POLICY, ref value, 4);
			}
		}

		protected override void RestoreControl(IntPtr handle)
		{
			base.RestoreControl(handle);
		}

		protected override void OnNcCalcSize(RectangleX bounds, ref RectangleX client)
		{
			base.OnNcCalcSize(bounds, ref client);
		}

		/// <summary>
		/// For non-sizable dialogs every sizing hit code from LEFT up to, but not including, BORDER
		/// becomes BORDER, so no resize cursor or drag starts.
		/// </summary>
		protected override void OnNcHitTest(PointX mouse, out int hitCode)
		{
			base.OnNcHitTest(mouse, out hitCode);
			if (!_winStyles.Sizable && hitCode >= NativeMethods.HT.LEFT && hitCode < NativeMethods.HT.BORDER)
			{
				hitCode = NativeMethods.HT.BORDER;
			}
		}

		protected override void OnNcCalcLayout(IScrollableControlLayout layout)
		{
			base.OnNcCalcLayout(layout);
			LayoutCore(layout);
		}

		/// <summary>
		/// The style chooses one of three drawing paths; the base paints its own parts afterwards,
		/// on top.
		/// </summary>
		protected override void OnNcPaint(GDISurface surface, RectangleX bounds, IntPtr region)
		{
			if (!_winStyles.Caption)
			{
				DrawFramedWindow(surface, bounds, region);
			}
			else if (_winStyles.ToolWindow)
			{
				DrawToolWindow(surface, bounds, region);
			}
			else
			{
				DrawOverlappedWindow(surface, bounds, region);
			}
			base.OnNcPaint(surface, bounds, region);
		}

		/// <summary>
		/// Tracks which caption button is under the mouse and repaints only when that changes: the
		/// old button returns to Normal and the new one turns Hot.
		/// </summary>
		protected override void OnNcMouseMove(PointX mouse, MouseButtons buttons, int hitCode)
		{
			base.OnNcMouseMove(mouse, buttons, hitCode);

			FormPart newButton = FormPart.Caption;
			if (hitCode == NativeMethods.HT.MINBUTTON)
			{
				newButton = FormPart.MinButton;
			}
			else if (hitCode == NativeMethods.HT.MAXBUTTON)
			{
				newButton = FormPart.MaxButton;
			}
			else if (hitCode == NativeMethods.HT.CLOSE)
			{
				newButton = FormPart.CloseButton;
			}
			else if (hitCode == NativeMethods.HT.HELP)
			{
				newButton = FormPart.HelpButton;
			}

			if (newButton != _captionButton)
			{
				if (_captionButton != FormPart.Caption)
				{
					RedrawCaptionButton(_captionButton, CaptionButtonStates.Normal);
				}
				if (newButton != FormPart.Caption)
				{
					RedrawCaptionButton(newButton, CaptionButtonStates.Hot);
				}
				_captionButton = newButton;
			}
		}

		protected override void OnNcMouseDown(PointX mouse, MouseButtons buttons, int hitCode)
		{
			base.OnNcMouseDown(mouse, buttons, hitCode);
			// A left press on a hot button shows it pressed; the action runs on release in
			// OnNcMouseUp.
			if (buttons == MouseButtons.Left)
			{
				if (_captionButton != FormPart.Caption)
				{
					RedrawCaptionButton(_captionButton, CaptionButtonStates.Pressed);
				}
				else if (hitCode == NativeMethods.HT.CAPTION)
				{
					// SC_MOVE plus HTCAPTION starts the system's move loop as if the caption were
					// dragged by default handling.
					NativeMethods.SendMessageW(this.Handle, NativeMethods.WM.SYSCOMMAND, NativeConstants.SC_MOVE + NativeConstants.HTCAPTION, IntPtr.Zero);
				}
				else if (hitCode == NativeMethods.HT.SYSMENU)
				{
					NativeMethods.SendMessageW(Handle, NativeMethods.WM.CONTEXTMENU, Handle, NativeHelper.MAKEINTPTR(mouse));
				}
				else if (hitCode >= NativeMethods.HT.LEFT && hitCode <= NativeMethods.HT.BORDER && _winStyles.Sizable)
				{
					// Maps a border hit code to a sized system command: HT.LEFT becomes SC.SIZE +
					// 1, the next hit code SC.SIZE + 2, and so on through BORDER.
					int sc = hitCode - NativeMethods.HT.LEFT + 1 + NativeMethods.SC.SIZE;
					NativeMethods.SendMessageW(Handle, NativeMethods.WM.SYSCOMMAND, sc, IntPtr.Zero);
				}
			}
		}

		protected override void OnNcMouseUp(PointX mouse, MouseButtons buttons, int hitCode)
		{
			base.OnNcMouseUp(mouse, buttons, hitCode);
			// The command fires only if the release happens while a caption button is still hot,
			// and minimize or maximize only if the window still has that style bit.
			if (buttons == MouseButtons.Left && _captionButton != FormPart.Caption)
			{
				RedrawCaptionButton(_captionButton, CaptionButtonStates.Hot);
				int dwStyle = NativeHelper.GetWindowLongInt(Handle, NativeMethods.GWL.STYLE);
				switch (_captionButton)
				{
					case FormPart.MDIMinButton:
						break;
					case FormPart.MinButton:
						if ((dwStyle & NativeMethods.WS_MINIMIZEBOX) != 0)
						{
							NativeMethods.SendMessageW(Handle, NativeMethods.WM.SYSCOMMAND, NativeMethods.SC.MINIMIZE, IntPtr.Zero);
						}
						break;
					case FormPart.MaxButton:
						if ((dwStyle & NativeMethods.WS_MAXIMIZEBOX) != 0)
						{
							// An already maximized window restores instead of maximizing again.
							if ((dwStyle & NativeMethods.WS_MAXIMIZE) != 0)
							{
								NativeMethods.SendMessageW(Handle, NativeMethods.WM.SYSCOMMAND, NativeMethods.SC.RESTORE, IntPtr.Zero);
							}
							else
							{
								NativeMethods.SendMessageW(Handle, NativeMethods.WM.SYSCOMMAND, NativeMethods.SC.MAXIMIZE, IntPtr.Zero);
							}
						}
						break;
					case FormPart.CloseButton:
						NativeMethods.SendMessageW(Handle, NativeMethods.WM.SYSCOMMAND, NativeMethods.SC.CLOSE, IntPtr.Zero);
						break;
					case FormPart.HelpButton:
						NativeMethods.SendMessageW(Handle, NativeMethods.WM.SYSCOMMAND, NativeMethods.SC.CONTEXTHELP, IntPtr.Zero);
						break;
				}
			}
			else if (buttons == MouseButtons.Right && hitCode == NativeMethods.HT.CAPTION)
			{
				// Updates are locked around the context menu so the default caption is not drawn
				// over the custom one.
				NativeMethods.LockWindowUpdate(Handle);
				NativeMethods.SendMessageW(Handle, NativeMethods.WM.CONTEXTMENU, Handle, NativeHelper.MAKEINTPTR(mouse));
				NativeMethods.LockWindowUpdate(IntPtr.Zero);
			}
		}

		protected override void OnNcMouseLeave()
		{
			base.OnNcMouseLeave();
			// While the mouse is captured, the hot or pressed button is kept so a release can
			// still trigger it.
			if (!IsCaptured)
			{
				if (_captionButton != FormPart.Caption)
				{
					RedrawCaptionButton(_captionButton, CaptionButtonStates.Normal);
				}
				_captionButton = FormPart.Caption;
			}
		}

		/// <summary>
		/// Sums the nonclient thickness for a set of styles. Example: a captioned, non-tool window
		/// whose renderer gives CaptionHeightAdjust 20 gets Top 21 before the frame width is added;
		/// scroll bars count only when scrollBars is true, vertical on the left and horizontal at
		/// the bottom.
		/// </summary>
		private Margins GetNcRendererMargins(WindowStyles styles, bool scrollBars)
		{
			Margins margins = new Margins(0);
			if (styles.ClientEdge)
			{
				margins.Offset(FormLayout.DefaultBorder3DWidth);
			}
			if (styles.Caption)
			{
				if (!styles.ToolWindow)
				{
					margins.Top += _renderer.CaptionHeightAdjust + 1;
				}
				else
				{
					margins.Top += _renderer.SmallCaptionHeightAdjust + 1;
				}
			}
			// Sizing, fixed and plain borders are mutually exclusive here, checked in that order,
			// so a sizable frame wins.
			if (styles.Sizable)
			{
				margins.Offset(_renderer.SizingFrameWidth);
			}
			else if (styles.FixedFrame)
			{
				margins.Offset(_renderer.FixedFrameWidth);
			}
			else if (styles.Border)
			{
				margins.Offset(1);
			}
			if (styles.VScrollBar)
			{
				if (scrollBars)
				{
					margins.Left += _renderer.VerticalScrollBarWidth;
				}
			}
			if (styles.HScrollBar)
			{
				if (scrollBars)
				{
					margins.Bottom += _renderer.HorizontalScrollBarHeight;
				}
			}
			return margins;
		}

		private void LayoutCore(IScrollableControlLayout layout)
		{
			// Styles are re-read on each layout pass so the layout follows style changes even
			// without WM_STYLECHANGED.
			_winStyles = new WindowStyles(Handle);
			if (!_winStyles.Caption)
			{
				LayoutFramedDialog();
			}
			else if (_winStyles.ToolWindow)
			{
				LayoutToolWindow();
			}
			else
			{
				LayoutOverlappedDialog();
			}
		}

		private void LayoutOverlappedDialog()
		{
			_layout.CaptionVisible = true;
			_layout.CaptionMargins = _renderer.CaptionMargins;
			_layout.CaptionHeight = _renderer.CaptionHeight;
			_layout.CaptionHeightAdjust = _renderer.CaptionHeightAdjust;
			_layout.ButtonSize = _renderer.CaptionButtonSize;
			_layout.IsCustomCaptionButtons = false;

			if (_winStyles.Sizable)
			{
				_layout.SizableLayout = true;
				_layout.BorderWidth = FormLayout.DefaultSizingFrameWidth;
			}
			else
			{
				_layout.SizableLayout = false;
				_layout.BorderWidth = FormLayout.DefaultFixedFrameWidth;
			}
			_layout.CloseButtonVisible = false;
			_layout.MinButtonVisible = false;
			_layout.MaxButtonVisible = false;
			_layout.HelpButtonVisible = false;
			_layout.SysButtonVisible = false;
			_layout.FormState = FormWindowState.Normal;

			if (_winStyles.Maximized && !_winStyles.Child)
			{
				_layout.FormState = FormWindowState.Maximized;
			}
			// Buttons appear only with a system menu: Close always, minimize and maximize together
			// if either box style is set, otherwise help if requested. The system icon is hidden
			// for modal-frame dialogs.
			if (_winStyles.SysMenu)
			{
				_layout.CloseButtonVisible = true;
				if (_winStyles.MinimizeBox || _winStyles.MaximizeBox)
				{
					_layout.MinButtonVisible = true;
					_layout.MaxButtonVisible = true;
				}
				else
				{
					_layout.HelpButtonVisible = _winStyles.HelpBox;
				}
				_layout.SysButtonVisible = !_winStyles.DialogModalFrame;
			}
			// Glyph rectangles are computed only after visibility is decided, and only for visible
			// buttons.
			if (_renderer.IsCustomCaptionButtons)
			{
				_layout.IsCustomCaptionButtons = true;
				if (_layout.MinButtonVisible)
				{
					_layout.MinGlyphRect = _renderer.GetGlyphLayout(FormPart.MinButton, _layout.MinButton);
				}
				if (_layout.MaxButtonVisible)
				{
					_layout.MaxGlyphRect = _renderer.GetGlyphLayout(FormPart.MaxButton, _layout.MaxButton);
				}
				if (_layout.CloseButtonVisible)
				{
					_layout.CloseGlyphRect = _renderer.GetGlyphLayout(FormPart.CloseButton, _layout.CloseButton);
				}
				if (_layout.HelpButtonVisible)
				{
					_layout.HelpGlyphRect = _renderer.GetGlyphLayout(FormPart.HelpButton, _layout.HelpButton);
				}
			}
			if (_winStyles.ClientEdge)
			{
				_layout.ClientBorderWidth = FormLayout.DefaultBorder3DWidth;
			}
			else
			{
				_layout.ClientBorderWidth = 0;
			}
		}

		/// <summary>
		/// Tool windows take the small caption metrics and can show only a close button.
		/// </summary>
		private void LayoutToolWindow()
		{
			_layout.CaptionMargins = Margins.Empty;
			_layout.CaptionHeight = _renderer.SmallCaptionHeight;
			_layout.CaptionHeightAdjust = _renderer.SmallCaptionHeightAdjust;
			_layout.ButtonSize = _renderer.SmallCaptionButtonSize;
			_layout.IsCustomCaptionButtons = false;

			_layout.CaptionVisible = true;
			_layout.CloseButtonVisible = false;
			_layout.MinButtonVisible = false;
			_layout.MaxButtonVisible = false;
			_layout.HelpButtonVisible = false;
			_layout.SysButtonVisible = false;
			_layout.FormState = FormWindowState.Normal;

			if (_winStyles.Maximized && !_winStyles.Child)
			{
				_layout.FormState = FormWindowState.Maximized;
			}
			if (_winStyles.Sizable)
			{
				_layout.SizableLayout = true;
				_layout.BorderWidth = FormLayout.DefaultSizingFrameWidth;
			}
			else
			{
				_layout.SizableLayout = false;
				_layout.BorderWidth = FormLayout.DefaultFixedFrameWidth;
			}
			if (_winStyles.ClientEdge)
			{
				_layout.ClientBorderWidth = FormLayout.DefaultBorder3DWidth;
			}
			else
			{
				_layout.ClientBorderWidth = 0;
			}
			_layout.MenuVisible = false;
			_layout.MDIVisible = false;
			if (_winStyles.SysMenu)
			{
				_layout.CloseButtonVisible = true;
			}
		}

		/// <summary>
		/// Without a caption only a border width is laid out, taken from the renderer for sizing or
		/// fixed frames and 1 for a plain border.
		/// </summary>
		private void LayoutFramedDialog()
		{
			_layout.CaptionVisible = false;
			_layout.CaptionHeight = 0;
			_layout.BorderWidth = 0;
			_layout.ButtonSize = Size.Empty;
			_layout.CaptionMargins = Margins.Empty;
			_layout.IsCustomCaptionButtons = false;

			if (_winStyles.Sizable)
			{
				_layout.BorderWidth = _renderer.SizingFrameWidth;
			}
			else if (_winStyles.FixedFrame)
			{
				_layout.BorderWidth = _renderer.FixedFrameWidth;
			}
			else if (_winStyles.Border)
			{
				_layout.BorderWidth = 1;
			}
			else
			{
				_layout.BorderWidth = 0;
			}
			_layout.MenuVisible = false;
			_layout.MDIVisible = false;
			if (_winStyles.ClientEdge)
			{
				_layout.ClientBorderWidth = FormLayout.DefaultBorder3DWidth;
			}
			else
			{
				_layout.ClientBorderWidth = 0;
			}
		}

		private void DrawOverlappedWindow(GDISurface surface, RectangleX bounds, IntPtr region)
		{
			// Inactive windows use the inactive variants for both the normal and disabled button
			// looks.
			CaptionButtonStates normalButtonState = (_formState == FormStates.Normal) ? CaptionButtonStates.Normal : CaptionButtonStates.InActive;
			CaptionButtonStates disabledButtonState = (_formState == FormStates.Normal) ? CaptionButtonStates.DisabledNormal : CaptionButtonStates.DisabledInActive;

			if (_layout.CaptionVisible)
			{
				if (_winStyles.Maximized)
				{
					_renderer.DrawForm(surface, _layout.Caption, FormPart.MaxCaption, _formState);
				}
				else
				{
					_renderer.DrawForm(surface, _layout.Caption, FormPart.Caption, _formState);
				}
				_renderer.DrawCaptionText(surface, _layout.Caption, _layout.CaptionText, FormPart.Caption, _cachedText, _formState);
				_renderer.DrawForm(surface, _layout.FrameLeft, FormPart.FrameLeft, _formState);
				_renderer.DrawForm(surface, _layout.FrameBottom, FormPart.FrameBottom, _formState);
				_renderer.DrawForm(surface, _layout.FrameRight, FormPart.FrameRight, _formState);

				bool isMinimizeBoxEnabled = _winStyles.MinimizeBox;
				bool isMaximizeBoxEnabled = _winStyles.MaximizeBox;

				if (_layout.CloseButtonVisible)
				{
					// A disabled close button always uses DisabledInActive, whether or not the
					// window is active.
					_renderer.DrawCaptionButton(surface, _layout.CloseButton, FormPart.CloseButton, _closeEnabled ? normalButtonState : CaptionButtonStates.DisabledInActive);
				}
				if (_layout.MinButtonVisible)
				{
					_renderer.DrawCaptionButton(surface, _layout.MinButton, FormPart.MinButton, isMinimizeBoxEnabled ? normalButtonState : disabledButtonState);
				}
				if (_layout.MaxButtonVisible)
				{
					if (_winStyles.Maximized)
					{
						_renderer.DrawCaptionButton(surface, _layout.MaxButton, FormPart.RestoreButton, isMaximizeBoxEnabled ? normalButtonState : disabledButtonState);
					}
					else
					{
						_renderer.DrawCaptionButton(surface, _layout.MaxButton, FormPart.MaxButton, isMaximizeBoxEnabled ? normalButtonState : disabledButtonState);
					}
				}
				if (_layout.HelpButtonVisible)
				{
					_renderer.DrawCaptionButton(surface, _layout.HelpButton, FormPart.HelpButton, normalButtonState);
				}
				if (_layout.SysButtonVisible)
				{
					_renderer.DrawSystemMenu(surface, _layout.SysButton, _icon, _formState);
				}
				if (_winStyles.ClientEdge)
				{
					_renderer.DrawSystemBorder(surface, _layout.ClientBorder, SystemBorderStyle.ClientEdge);
				}
			}
		}

		private void DrawToolWindow(GDISurface surface, RectangleX bounds, IntPtr region)
		{
			CaptionButtonStates normalButtonState = (_formState == FormStates.Normal) ? CaptionButtonStates.Normal : CaptionButtonStates.InActive;

			// A maximized tool window draws only its caption strip, without side or bottom frames.
			if (_winStyles.Maximized)
			{
				_renderer.DrawForm(surface, _layout.Caption, FormPart.SmallCaption, _formState);
			}
			else
			{
				_renderer.DrawForm(surface, _layout.Caption, FormPart.SmallCaption, _formState);
				_renderer.DrawForm(surface, _layout.FrameLeft, FormPart.SmallFrameLeft, _formState);
				_renderer.DrawForm(surface, _layout.FrameBottom, FormPart.SmallFrameBottom, _formState);
				_renderer.DrawForm(surface, _layout.FrameRight, FormPart.SmallFrameRight, _formState);
			}
			_renderer.DrawCaptionText(surface, _layout.Caption, _layout.CaptionText, FormPart.SmallCaption, _cachedText, _formState);
			if (_layout.CloseButtonVisible)
			{
				_renderer.DrawCaptionButton(surface, _layout.CloseButton, FormPart.SmallCloseButton, normalButtonState);
			}
		}

		/// <summary>
		/// Borderless captionless dialogs draw nothing unless they have a client edge.
		/// </summary>
		private void DrawFramedWindow(GDISurface surface, RectangleX bounds, IntPtr region)
		{
			if (_winStyles.Sizable)
			{
				_renderer.DrawSystemBorder(surface, _layout.Bounds, SystemBorderStyle.SizableFrame);
			}
			else if (_winStyles.FixedFrame)
			{
				_renderer.DrawSystemBorder(surface, _layout.Bounds, SystemBorderStyle.FixedFrame);
			}
			else if (_winStyles.Border)
			{
				_renderer.DrawSystemBorder(surface, _layout.Bounds, SystemBorderStyle.Border);
			}
			if (_winStyles.ClientEdge)
			{
				_renderer.DrawSystemBorder(surface, _layout.ClientBorder, SystemBorderStyle.ClientEdge);
			}
		}

		private void RedrawFrameInternal(RectangleX clip)
		{
			IntPtr dc = NativeMethods.GetDCEx(Handle, IntPtr.Zero, NativeConstants.DCX_WINDOW | NativeConstants.DCX_CACHE | NativeConstants.DCX_CLIPSIBLINGS);
			RectangleX windowRect = _layout.Bounds;

			GDISurface mem = ((IRendererContext)_renderer).GetSurface(windowRect.Size);
			// In layered mode the area outside the client margins is pre-filled with the color key
			// before drawing.
			if (_states[stateLayered])
			{
				mem.FillRectangle(_layout.Bounds, _layout.ClientMargins, _renderer.TransparentRegionColor);
			}

			// An empty clip paints everything and copies four strips, built from ClientMargins,
			// around the client area; a non-empty clip copies just that rectangle with the client
			// area excluded from the DC.
			if (clip.IsEmpty)
			{
				OnNcPaint(mem, windowRect, IntPtr.Zero);
				Margins t = _layout.ClientMargins;
				mem.BitBlt(dc, new RectangleX(windowRect.Left, windowRect.Top, windowRect.Right, windowRect.Top + t.Top));
				mem.BitBlt(dc, new RectangleX(windowRect.Left, windowRect.Top + t.Top, windowRect.Left + t.Left, windowRect.Bottom - t.Bottom));
				mem.BitBlt(dc, new RectangleX(windowRect.Right - t.Right, windowRect.Top + t.Top, windowRect.Right, windowRect.Bottom - t.Bottom));
				mem.BitBlt(dc, new RectangleX(windowRect.Left, windowRect.Bottom - t.Bottom, windowRect.Right, windowRect.Bottom));
			}
			else
			{
				mem.SelectClip(clip);
				NativeMethods.ExcludeClipRect(dc,
					_layout.ClientRectangle.Left, _layout.ClientRectangle.Top, _layout.ClientRectangle.Right, _layout.ClientRectangle.Bottom);
				OnNcPaint(mem, windowRect, IntPtr.Zero);
				mem.BitBlt(dc, clip);
				NativeMethods.SelectClipRgn(dc, IntPtr.Zero);
			}
			NativeMethods.ReleaseDC(Handle, dc);
		}

		/// <summary>
		/// Redraws the caption background and text clipped to the text rectangle, then copies only
		/// that rectangle, leaving buttons and frame untouched.
		/// </summary>
		private void RedrawCaptionText(string text)
		{
			IntPtr hdc = NativeMethods.GetDCEx(Handle, IntPtr.Zero, NativeConstants.DCX_WINDOW | NativeConstants.DCX_CACHE | NativeConstants.DCX_CLIPSIBLINGS);
			GDISurface mem = ((IRendererContext)_renderer).GetSurface(_layout.Bounds.Size);
			mem.SelectClip(_layout.CaptionText);

			// The live style is read instead of _winStyles so a just-maximized window gets the
			// maximized caption.
			int winStyle = NativeHelper.GetWindowLongInt(Handle, NativeMethods.GWL.STYLE);
			if ((winStyle & NativeMethods.WS_MAXIMIZE) != 0)
			{
				_renderer.DrawForm(mem, _layout.Caption, FormPart.MaxCaption, _formState);
			}
			else
			{
				_renderer.DrawForm(mem, _layout.Caption, FormPart.Caption, _formState);
			}
			_renderer.DrawCaptionText(mem, _layout.Caption, _layout.CaptionText, FormPart.Caption, text, _formState);
			mem.BitBlt(hdc, _layout.CaptionText);
			NativeMethods.ReleaseDC(Handle, hdc);
		}

		private void RedrawCaptionButton(FormPart part, CaptionButtonStates state)
		{
			IntPtr dc = NativeMethods.GetDCEx(Handle, IntPtr.Zero, NativeConstants.DCX_WINDOW | NativeConstants.DCX_CACHE | NativeConstants.DCX_CLIPSIBLINGS);

			GDISurface mem = ((IRendererContext)_renderer).GetSurface(_layout.Bounds.Size);
			// The text area is excluded except its last 8 pixels, and the blit below starts at
			// that same column, so only the button strip at the caption's right is updated.
			mem.ExcludeClip(new RectangleX(_layout.CaptionText.Left, _layout.CaptionText.Top, _layout.CaptionText.Right - 8, _layout.CaptionText.Bottom));
			if (_states[stateLayered])
			{
				mem.FillRectangle(_layout.Caption, _renderer.TransparentRegionColor);
			}
			int winStyle = NativeHelper.GetWindowLongInt(Handle, NativeMethods.GWL.STYLE);
			CaptionButtonStates nrmlBtnState = (_formState == FormStates.Normal) ? CaptionButtonStates.Normal : CaptionButtonStates.InActive;
			CaptionButtonStates dsblBtnState = (_formState == FormStates.Normal) ? CaptionButtonStates.DisabledNormal : CaptionButtonStates.DisabledInActive;
			if (_formState == FormStates.InActive)
			{
				state += 4; // Hilite : Active/InActive
			}
			bool isMinimizeBoxEnabled = !((winStyle & NativeMethods.WS_MINIMIZEBOX) == 0);
			bool isMaximizeBoxEnabled = !((winStyle & NativeMethods.WS_MAXIMIZEBOX) == 0);
			if ((winStyle & NativeMethods.WS_MAXIMIZE) != 0)
			{
				_renderer.DrawForm(mem, _layout.Caption, FormPart.MaxCaption, _formState);
			}
			else
			{
				_renderer.DrawForm(mem, _layout.Caption, FormPart.Caption, _formState);
			}
			if (_layout.CloseButtonVisible)
			{
				if (_closeEnabled)
				{
					// Only the button named by part gets the requested state; the others show the
					// normal or disabled look for the current activation.
					_renderer.DrawCaptionButton(mem, _layout.CloseButton, FormPart.CloseButton, (part == FormPart.CloseButton) ? state : nrmlBtnState);
				}
				else
				{
					_renderer.DrawCaptionButton(mem, _layout.CloseButton, FormPart.CloseButton, CaptionButtonStates.DisabledInActive);
				}
			}
			if (_layout.MinButtonVisible)
			{
				CaptionButtonStates btnState = isMinimizeBoxEnabled ? state : dsblBtnState;
				_renderer.DrawCaptionButton(mem, _layout.MinButton, FormPart.MinButton, (part == FormPart.MinButton) ? btnState : (isMinimizeBoxEnabled ? nrmlBtnState : dsblBtnState));
			}
			if (_layout.MaxButtonVisible)
			{
				CaptionButtonStates btnState = isMaximizeBoxEnabled ? state : dsblBtnState;
				if ((winStyle & NativeMethods.WS_MAXIMIZE) != 0)
				{
					_renderer.DrawCaptionButton(mem, _layout.MaxButton, FormPart.RestoreButton, (part == FormPart.MaxButton) ? btnState : (isMaximizeBoxEnabled ? nrmlBtnState : dsblBtnState));
				}
				else
				{
					_renderer.DrawCaptionButton(mem, _layout.MaxButton, FormPart.MaxButton, (part == FormPart.MaxButton) ? btnState : (isMaximizeBoxEnabled ? nrmlBtnState : dsblBtnState));
				}
			}
			if (_layout.HelpButtonVisible)
			{
				_renderer.DrawCaptionButton(mem, _layout.HelpButton, FormPart.HelpButton, (part == FormPart.HelpButton) ? state : nrmlBtnState);
			}
			mem.BitBlt(dc, new RectangleX(_layout.CaptionText.Right - 8, _layout.Caption.Top, _layout.Caption.Right, _layout.Caption.Bottom));
			NativeMethods.ReleaseDC(Handle, dc);
		}

		/// <summary>
		/// Does nothing before Vista. It sets the nonclient rendering policy and force-disables DWM
		/// transitions; on Windows 7 and 8 it also excludes the window from peek previews.
		/// </summary>
		private void EnableDWMRendering(bool enabled)
		{
			if (Platform.IsWinVistaPlus)
			{
				int ncrpFlags = enabled ? NativeMethods.DWMNCRP_ENABLED : NativeMethods.DWMNCRP_DISABLED;
				NativeMethods.DwmSetWindowAttribute(Handle, (uint)NativeMethods.DWMWINDOWATTRIBUTE.DWMWA_NCRENDERING_POLICY, ref ncrpFlags, 4);
				int transitionsDisabled = 1;
				NativeMethods.DwmSetWindowAttribute(Handle, (uint)NativeMethods.DWMWINDOWATTRIBUTE.DWMWA_TRANSITIONS_FORCEDISABLED, ref transitionsDisabled, 4);
				NativeMethods.ANIMATIONINFO animationInfo = new NativeMethods.ANIMATIONINFO();
				animationInfo.cbSize = Marshal.SizeOf(typeof(NativeMethods.ANIMATIONINFO));
				NativeMethods.SystemParametersInfoW((uint)NativeMethods.SPI.GETANIMATION, (uint)animationInfo.cbSize, ref animationInfo, 0);

				if (Platform.IsWin70 || Platform.IsWin80)
				{
					int disallowPeek = 1;
					NativeMethods.DwmSetWindowAttribute(Handle, (uint)NativeMethods.DWMWINDOWATTRIBUTE.DWMWA_DISALLOW_PEEK, ref disallowPeek, 4);
				}
			}
		}

		/// <summary>
		/// Toggles WS_EX_LAYERED; when enabling, the renderer's transparent color becomes the color
		/// key at full alpha 255. Any exception from these calls is discarded, and the finally
		/// block always clears stateInternalStyleChanging.
		/// </summary>
		private void UpdateLayeredStyles(bool enable)
		{
			if (!this.IsDisposed)
			{
				GDIColor color = _renderer.TransparentRegionColor;
				_states[stateInternalStyleChanging] = true;
				try
				{
					int winStyle = NativeHelper.GetWindowLongInt(Handle, NativeMethods.GWL.EXSTYLE);
					if (enable)
					{
						NativeMethods.SetWindowLongW(Handle, NativeMethods.GWL.EXSTYLE, winStyle | (int)NativeMethods.WS_EX.LAYERED);
						NativeMethods.SetLayeredWindowAttributes(Handle, color.Value, 255, (uint)NativeMethods.LWA.LWA_COLORKEY);
					}
					else
					{
						NativeMethods.SetWindowLongW(Handle, NativeMethods.GWL.EXSTYLE, winStyle & ~(int)NativeMethods.WS_EX.LAYERED);
					}
				}
				catch { }
				finally
				{
					_states[stateInternalStyleChanging] = false;
				}
			}
		}

		/// <summary>
		/// Chooses layered color keying or a plain window region from IsLayeredDialogEnabled,
		/// records the choice in stateLayered, and brackets the rebuild with stateRgnUpdating.
		/// </summary>
		private void UpdateFormRegion(RectangleX bounds)
		{
			if (IsLayeredDialogEnabled())
			{
				_states[stateLayered] = true;
				_states[stateRgnUpdating] = true;
				CreateLayeredRegion(bounds);
				_states[stateRgnUpdating] = false;
			}
			else
			{
				_states[stateLayered] = false;
				_states[stateRgnUpdating] = true;
				CreateFormRegion(bounds);
				_states[stateRgnUpdating] = false;
			}
		}

		private void CreateFormRegion(RectangleX bounds)
		{
			// A captionless window loses any custom region, which returns it to its plain
			// rectangle.
			if (!_winStyles.Caption)
			{
				if (_formRegion != IntPtr.Zero || _states[stateWindowRgn])
				{
					NativeMethods.DeleteObject(_formRegion);
					_formRegion = IntPtr.Zero;

					// Restore window region to normal
					NativeMethods.SetWindowRgn(Handle, IntPtr.Zero, true);
					_states[stateWindowRgn] = false;
				}
			}
			else
			{
				IntPtr rgn = IntPtr.Zero;
				_winStates = new WindowStates(Handle);

				// The region shape follows the live window state: maximized, minimized, or
				// restored with shadow edges updated.
				if (_winStates.Maximized)
				{
					rgn = CreateMaximizedRegion();
				}
				else if (_winStates.Minimized)
				{
					rgn = CreateMinimizedRegion(bounds);
				}
				else
				{
					rgn = CreateRestoredRegion(bounds);
					UpdateShadowExtender(bounds, rgn);
				}

				if (_formRegion != IntPtr.Zero)
				{
					NativeMethods.DeleteObject(_formRegion);
					_formRegion = IntPtr.Zero;
				}
				// The window owns the region once it is set.
				_formRegion = IntPtr.Zero;
				// After SetWindowRgn the system owns the region, which is why _formRegion stays
				// zero here; a zero rgn removes any custom region.
				NativeMethods.SetWindowRgn(Handle, rgn, true);
				_states[stateWindowRgn] = rgn != IntPtr.Zero;
			}
		}

		private void CreateLayeredRegion(RectangleX bounds)
		{
			_winStates = new WindowStates(Handle);
			// The layered style is applied before the region is built. A minimized layered window
			// gets no region at all.
			UpdateLayeredStyles(true);

			IntPtr rgn = IntPtr.Zero;
			if (_winStates.Maximized)
			{
				rgn = CreateMaximizedRegion();
			}
			else if (_winStates.Restored)
			{
				rgn = CreateRestoredRegion(bounds);
				UpdateShadowExtender(bounds, rgn);
			}

			if (_formRegion != IntPtr.Zero)
			{
				NativeMethods.DeleteObject(_formRegion);
				_formRegion = IntPtr.Zero;
			}
			// A restored window's region is kept in _formRegion rather than applied to the window;
			// only a maximized one is handed to SetWindowRgn.
			_formRegion = rgn;
			if (_winStates.Maximized)
			{
				NativeMethods.SetWindowRgn(Handle, _formRegion, true);
				_formRegion = IntPtr.Zero;
				_states[stateWindowRgn] = true;
			}
		}

		/// <summary>
		/// Starts from the full bounds rectangle and subtracts every run of color-key pixels the
		/// renderer draws for the caption and frame parts it reports as transparent. If no part is
		/// transparent the region is deleted and zero is returned, so the window stays rectangular.
		/// </summary>
		internal IntPtr CreateRestoredRegion(RectangleX bounds)
		{
			IntPtr region = NativeMethods.CreateRectRgn(bounds.Left, bounds.Top, bounds.Right, bounds.Bottom);

			FormPart captionPart;
			FormPart leftPart;
			FormPart rightPart;
			FormPart bottomPart;

			if (_winStyles.ToolWindow)
			{
				captionPart = FormPart.SmallCaption;
				leftPart = FormPart.SmallFrameLeft;
				rightPart = FormPart.SmallFrameRight;
				bottomPart = FormPart.SmallFrameBottom;
			}
			else
			{
				if (_winStates.Maximized)
				{
					captionPart = FormPart.MaxCaption;
				}
				else if (_winStates.Minimized)
				{
					captionPart = FormPart.MaxCaption;
				}
				else
				{
					captionPart = FormPart.Caption;
				}
				leftPart = FormPart.FrameLeft;
				rightPart = FormPart.FrameRight;
				bottomPart = FormPart.FrameBottom;
			}

			// All parts draw into one surface the size of the bounds, so each part's layout
			// rectangle also indexes its pixels in the buffer.
			GDISurface mem = ((IRendererContext)_renderer).GetSurface(bounds.Size);
			int transparentParts = 0;
			GDIColor color = _renderer.TransparentRegionColor;

			if (_renderer.IsTransparent(captionPart))
			{
				transparentParts++;
				_renderer.DrawFormRegion(mem, _layout.Caption, captionPart, _formState);
				CreateTransparentRegion(mem, FormPart.Caption, region, _layout.Caption, color);
			}

			if (_renderer.IsTransparent(leftPart))
			{
				transparentParts++;
				_renderer.DrawFormRegion(mem, _layout.FrameLeft, leftPart, _formState);
				CreateTransparentRegion(mem, FormPart.FrameLeft, region, _layout.FrameLeft, color);
			}

			if (_renderer.IsTransparent(bottomPart))
			{
				transparentParts++;
				_renderer.DrawFormRegion(mem, _layout.FrameBottom, bottomPart, _formState);
				CreateTransparentRegion(mem, FormPart.FrameBottom, region, _layout.FrameBottom, color);
			}

			if (_renderer.IsTransparent(rightPart))
			{
				transparentParts++;
				_renderer.DrawFormRegion(mem, _layout.FrameRight, rightPart, _formState);
				CreateTransparentRegion(mem, FormPart.FrameRight, region, _layout.FrameRight, color);
			}

			if (transparentParts == 0)
			{
				NativeMethods.DeleteObject(region);
				region = IntPtr.Zero;
			}
			return region;
		}

		private IntPtr CreateMinimizedRegion(RectangleX bounds)
		{
			return NativeMethods.CreateRectRgn(bounds.X, bounds.Y, bounds.Width, _renderer.CaptionHeight);
		}

		/// <summary>
		/// On a single monitor the region covers the whole window. With several monitors the border
		/// is inset on each side, except a left or top side whose window coordinate is negative.
		/// </summary>
		private IntPtr CreateMaximizedRegion()
		{
			RectangleX windowRect = NativeHelper.GetWindowBounds(Handle);

			if (_monitors > 1)
			{
				int borderLeft = _layout.BorderWidth;
				int borderTop = _layout.BorderWidth;
				if (Platform.IsWinVistaPlus && Platform.IsAppThemed && _winStyles.Sizable)
				{
					// On themed Vista and later, sizable windows add the gap between the real
					// sizing frame metric and the default width to both insets.
					int d = HookManager.GetRealSystemMetrics((int) SystemMetrics.SM_CXSIZEFRAME) - FormLayout.DefaultSizingFrameWidth;
					borderLeft += d;
					borderTop += d;
				}

				// Example: a window at (-8,-8) sized 1936x1096 with an 8-pixel inset gives the
				// region (0,0)-(1928,1088).
				if (windowRect.X < 0 && windowRect.Y < 0)
				{
					return NativeMethods.CreateRectRgn(
						0, 0,
						windowRect.Width - borderLeft, windowRect.Height - borderLeft);
				}
				if (windowRect.X < 0 && windowRect.Y > 0)
				{
					return NativeMethods.CreateRectRgn(
						0, borderTop,
						windowRect.Width - borderLeft, windowRect.Height - borderLeft);
				}
				if (windowRect.X > 0 && windowRect.Y < 0)
				{
					return NativeMethods.CreateRectRgn(
						borderLeft, 0,
						windowRect.Width, windowRect.Height - borderLeft);
				}
				return NativeMethods.CreateRectRgn(
					borderLeft, borderTop,
					windowRect.Width - borderLeft, windowRect.Height - borderLeft);
			}

			return NativeMethods.CreateRectRgn(0, 0, windowRect.Width, windowRect.Height);
		}

		/// <summary>
		/// Chooses the same caption and frame parts as CreateRestoredRegion and marks a shadow edge
		/// for each part the renderer reports as transparent.
		/// </summary>
		private void UpdateShadowExtender(RectangleX bounds, IntPtr region)
		{
			FormPart captionPart;
			FormPart leftPart;
			FormPart rightPart;
			FormPart bottomPart;

			if (_winStyles.ToolWindow)
			{
				captionPart = FormPart.SmallCaption;
				leftPart = FormPart.SmallFrameLeft;
				rightPart = FormPart.SmallFrameRight;
				bottomPart = FormPart.SmallFrameBottom;
			}
			else
			{
				if (_winStates.Maximized)
				{
					captionPart = FormPart.MaxCaption;
				}
				else if (_winStates.Minimized)
				{
					captionPart = FormPart.MaxCaption;
				}
				else
				{
					captionPart = FormPart.Caption;
				}
				leftPart = FormPart.FrameLeft;
				rightPart = FormPart.FrameRight;
				bottomPart = FormPart.FrameBottom;
			}

			ShadowEdges edges = ShadowEdges.None;
			if (_renderer.IsTransparent(captionPart))
			{
				edges |= ShadowEdges.Top;
			}
			if (_renderer.IsTransparent(leftPart))
			{
				edges |= ShadowEdges.Left;
			}
			if (_renderer.IsTransparent(bottomPart))
			{
				edges |= ShadowEdges.Bottom;
			}
			if (_renderer.IsTransparent(rightPart))
			{
				edges |= ShadowEdges.Right;
			}
			_shadow.UpdateShadowMargins(bounds, region, edges);
		}

		/// <summary>
		/// Reads the surface as 32-bit pixels, where row y starts y * bufferWidth * 4 bytes into
		/// Buffer, and subtracts from region each run of pixels whose RGB equals the key color,
		/// alpha ignored. Each part scans from its outer edge inward and stops at the first row or
		/// column without any key pixel.
		/// </summary>
		private bool CreateTransparentRegion(GDISurface surface, FormPart part, IntPtr region, RectangleX bounds, GDIColor color)
		{
			IntPtr tempRegion = NativeMethods.CreateRectRgn(0, 0, 0, 0);
			int xLeft = bounds.Left;
			int xRight = bounds.Right;
			int yTop = bounds.Top;
			int yBottom = bounds.Bottom;
			int keyColorRGB = color.Value & 0x00FFFFFF;
			bool found = false;
			int bufferWidth = surface.VirtualSize.Width;

			switch (part)
			{
				case FormPart.Caption:
					{
						int[] pixels = new int[bufferWidth + 1];
						// Example: with bufferWidth 300 and yTop 5, scanning starts 6000 bytes
						// into the buffer.
						long ptr = surface.Buffer.ToInt64() + yTop * bufferWidth * 4;
						for (int y = yTop; y < yBottom; ++y)
						{
							found = false;
							IntPtr line = new IntPtr(ptr);
							Marshal.Copy(line, pixels, 0, bufferWidth);
							for (int x = xLeft; x < xRight; ++x)
							{
								int j = x;
								// The run ends at the first non-key pixel or at xRight. Example:
								// key pixels at x 0 to 2 give j = 3, a one-row strip from 0 to 3
								// is subtracted, and scanning resumes after pixel 3.
								for (; (pixels[j] & 0x00FFFFFF) == keyColorRGB && j < xRight; j++) ;
								if (j != x)
								{
									NativeMethods.SetRectRgn(tempRegion, x, y, j, y + 1);
									NativeMethods.CombineRgn(region, region, tempRegion, (int)NativeMethods.RGN.DIFF);
									x = j;
									found = true;
								}
							}
							ptr += bufferWidth * 4;
							if (!found)
							{
								break;
							}
						}
					}
					break;
				case FormPart.FrameBottom:
					{
						int[] pixels = new int[bufferWidth + 1];
						// The bottom frame is scanned from its last row upward, moving back one
						// row stride per step.
						long ptr = surface.Buffer.ToInt64() + (yBottom - 1) * bufferWidth * 4;
						for (int y = yBottom - 1; y >= yTop; --y)
						{
							found = false;
							IntPtr line = new IntPtr(ptr);
							Marshal.Copy(line, pixels, 0, bufferWidth);
							for (int x = xLeft; x < xRight; ++x)
							{
								int j = x;
								for (; (pixels[j] & 0x00FFFFFF) == keyColorRGB && j < xRight; j++) ;
								if (j != x)
								{
									NativeMethods.SetRectRgn(tempRegion, x, y, j, y + 1);
									NativeMethods.CombineRgn(region, region, tempRegion, (int)NativeMethods.RGN.DIFF);
									x = j;
									found = true;
								}
							}
							ptr -= bufferWidth * 4;
							if (!found)
							{
								break;
							}
						}
					}
					break;
				case FormPart.FrameLeft:
					// The left frame is scanned column by column from the outer edge inward; each
					// vertical run of key pixels becomes a one-pixel-wide strip.
					for (int x = xLeft; x < xRight; ++x)
					{
						long ptr = surface.Buffer.ToInt64() + yTop * bufferWidth * 4;
						found = false;
						for (int y = yTop; y < yBottom; ++y)
						{
							int j = y;
							ptr = surface.Buffer.ToInt64() + y * bufferWidth * 4;
							while (j < yBottom && (Marshal.ReadInt32(new IntPtr(ptr + x * 4)) & 0x00FFFFFF) == keyColorRGB)
							{
								j++;
								ptr += bufferWidth * 4;
							}
							if (j != y)
							{
								NativeMethods.SetRectRgn(tempRegion, x, y, (x + 1), j);
								NativeMethods.CombineRgn(region, region, tempRegion, (int)NativeMethods.RGN.DIFF);
								y = j;
								found = true;
							}
						}
						if (!found)
						{
							break;
						}
					}
					break;
				case FormPart.FrameRight:
					// The right frame is scanned from its outermost column leftward, mirroring the
					// left frame.
					for (int x = xRight - 1; x >= xLeft; --x)
					{
						long ptr = surface.Buffer.ToInt64() + yTop * bufferWidth * 4;
						found = false;
						for (int y = yTop; y < yBottom; ++y)
						{
							int j = y;
							ptr = surface.Buffer.ToInt64() + y * bufferWidth * 4;
							while (j < yBottom && (Marshal.ReadInt32(new IntPtr(ptr + x * 4)) & 0x00FFFFFF) == keyColorRGB)
							{
								j++;
								ptr += bufferWidth * 4;
							}
							if (j != y)
							{
								NativeMethods.SetRectRgn(tempRegion, x, y, (x + 1), j);
								NativeMethods.CombineRgn(region, region, tempRegion, (int)NativeMethods.RGN.DIFF);
								y = j;
								found = true;
							}
						}
						if (!found)
						{
							break;
						}
					}
					break;
			}
			NativeMethods.DeleteObject(tempRegion);
			return true;
		}

		/// <summary>
		/// Refreshes _winStates; on unthemed systems a change in either scroll bar style bit, found
		/// by XOR of the old and new bits, invalidates the caption.
		/// </summary>
		private void UpdateWindowStates()
		{
			WindowStates oldStates = _winStates;
			_winStates = new WindowStates(Handle);

			if (!Platform.IsAppThemed)
			{
				int dwDiff = (_winStates.WinStates) ^ oldStates.WinStates;

				if ((dwDiff & (NativeMethods.WS_VSCROLL | NativeMethods.WS_HSCROLL)) != 0)
				{
					InvalidateCaption(true);
				}
			}
		}

		/// <summary>
		/// Layered mode needs a top-level captioned window outside design mode with composition on;
		/// Windows 7 always uses it, and other versions only when the renderer enables aero
		/// optimizations.
		/// </summary>
		private bool IsLayeredDialogEnabled()
		{
			if (DesignMode || !_winStyles.Caption || _winStyles.Child)
			{
				return false;
			}
			else if (_dwmEnabled)
			{
				if (Platform.IsWin70)
				{
					return true;
				}
				return _renderer.EnableAeroOptimizations;
			}
			return false;
		}

		/// <summary>
		/// Always reports the size box as visible.
		/// </summary>
		protected override bool SizeBoxVisible
		{
			get
			{
				return true;
			}
		}
	}
}
