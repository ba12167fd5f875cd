/*
 * Skins a native toolbar window by intercepting its messages: background erase is painted through
 * an IToolBarRenderer, and custom-draw notifications arriving as SM_REFLECT_NOTIFY messages are
 * answered by drawing backgrounds, buttons, images, text and separators with that renderer. Window
 * style bits and whether the parent is an explorer band are read once in InitializeControl and
 * steer the later draw paths. Button data is read from the toolbar through GetButtonInfo into a
 * growable array, and the image list and its icon size are fetched the first time a button image
 * is drawn. The Renderer must be set before painting starts, since the paint handlers call it
 * without a null check.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using TelsaNex.Drawing;
using TelsaNex.VisualStyles;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI {

	internal sealed class ToolBar32Extender : Win32ExtenderControl {
		#region Constants
		
		private const int MAX_BUTTON_SEPERATORS			= 32;
		private const int MAX_TOOLBUTTONS				= 32;
		private const int MAX_TEXTLENGTH				= 128;
		private const int DEFAULT_IMAGE_WIDTH			= 16;
		private const int DEFAULT_DROPDOWN_WIDTH		= 18;
		/// <summary>
		/// Width in pixels of the arrow part of a drop-down button, measured from the right edge of
		/// its bounds in DrawButtonBkgrd.
		/// </summary>
		private const int DEFAULT_SPLITBUTTON_WIDTH 	= 11;

		/// <summary>
		/// Messages with this number are read as notifications whose LParam points to an NMHDR;
		/// only NM_CUSTOMDRAW codes are handled here, other codes go to the base handler.
		/// </summary>
		private const int SM_REFLECT_NOTIFY				= 0x9400;
   
		#endregion

		#region Private fields
		private IToolBarRenderer _renderer;
		/// <summary>
		/// Per-index button info, 32 slots at first and grown by GetButtonInfo when a higher index
		/// is requested.
		/// </summary>
		private NativeMethods.TBBUTTONINFO[] _buttons; 
		private IntPtr _imageList = IntPtr.Zero;		//Current imagelist
		/// <summary>
		/// Stays 16 by 16 until GetImageList reads the real icon size; DrawButtonText uses it for
		/// its text offsets either way.
		/// </summary>
		private Size _imageSize = new Size(DEFAULT_IMAGE_WIDTH, DEFAULT_IMAGE_WIDTH);
		private int _style;
		private int _exStyle;
		/// <summary>
		/// Set when the parent answers TB_ISEXPLORERBAND with nonzero; erase then uses the menu bar
		/// system brush.
		/// </summary>
		private bool _isExplorerBand;
		#endregion

		#region Public Constructors

		public ToolBar32Extender(IntPtr hWnd) : base(hWnd) {
			_buttons = new NativeMethods.TBBUTTONINFO[MAX_TOOLBUTTONS];
		}
		#endregion

		#region Windows Message Handlers
		protected override void WndProc(ref Win32ExtenderControl.Message m) {
			switch (m.Msg) {
				case (int) Win32.Msg.WM_ERASEBKGND :
					WmEraseBkgrd(ref m);
					break;

				case SM_REFLECT_NOTIFY :
					SmReflectNmCustomDraw(ref m);
					break;

				default:
					base.WndProc(ref m);
					break;
			}
		}

		/// <summary>
		/// Fills only the clip box of the DC passed in WParam, choosing among three fills: the menu
		/// bar brush for an explorer band, the flat background brush for a transparent toolbar, or
		/// the renderer's full background over the client rectangle. The surface is sized to the
		/// whole client area so any of these fits.
		/// </summary>
		private void WmEraseBkgrd(ref Win32ExtenderControl.Message m) {
			IntPtr hDC = m.WParam;

			//Find clip rectangle
			NativeMethods.RECT rc;
			NativeMethods.GetClipBox(hDC, out rc);
			RectangleX paintRect = NativeHelper.ToRectangle(rc);

			if(paintRect.IsValid) {
				RectangleX clipRect = NativeHelper.GetClientRect(m.HWnd);
				GDISurface surface = _renderer.GetSurface(clipRect.Size);

				surface.Attach(hDC);

				//Erase the background
				if(_isExplorerBand) {
					surface.FillRectangle(paintRect, _renderer.GetSystemBrush(TelsaNex.Drawing.SystemColorIndex.MenuBar));
				}
				else if((_style & NativeConst.TBSTYLE_TRANSPARENT) != 0) {
					surface.FillRectangle(paintRect, _renderer.BkgrdBrush);
				}
				else {
					_renderer.DrawBackground(surface, clipRect, ToolBarStates.Normal);
				}

				surface.Detach(hDC);
			}

			// Nonzero tells Windows the background was erased, even when the clip box was empty
			// and nothing was drawn.
			m.Result = new IntPtr(1);
		}

		/// <summary>
		/// Custom draw arrives in stages; each branch returns CDRF flags telling the toolbar what
		/// it should still draw itself, so background and items are taken over here and separators
		/// are painted after the rest.
		/// </summary>
		private void SmReflectNmCustomDraw(ref Win32ExtenderControl.Message m) {
			NativeMethods.NMHDR nmhdr = (NativeMethods.NMHDR)Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.NMHDR));
			if(nmhdr.code == NativeConst.NM_CUSTOMDRAW) {
				NativeMethods.NMCUSTOMDRAW nmcd = (NativeMethods.NMCUSTOMDRAW)Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.NMCUSTOMDRAW));

				#region CDDS_PREPAINT
				//Handling CDDS_PREPAINT notification
				if(nmcd.dwDrawStage == NativeConst.CDDS_PREPAINT) {
					// Requests per-item and post-paint notifications so the later stages reach
					// this handler.
					m.Result = new IntPtr(NativeConst.CDRF_NOTIFYITEMDRAW | NativeConst.CDRF_NOTIFYPOSTPAINT);
				}
				#endregion

				#region CDDS_PREERASE
				//Handling CDDS_PREERASE notification
				else if(nmcd.dwDrawStage == NativeConst.CDDS_PREERASE) {
					if(nmcd.rc.IsValid) {
						RectangleX rect = NativeHelper.ToRectangle(nmcd.rc);
						GDISurface surface = _renderer.GetSurface(rect.Size);
						surface.Attach(nmcd.hdc);

						surface.FillRectangle(rect, _renderer.BkgrdBrush);

						surface.Detach(nmcd.hdc);
					}

					// The toolbar's own erase is skipped after the flat fill.
					m.Result = new IntPtr(NativeConst.CDRF_SKIPDEFAULT);
				}
				#endregion

				#region CDDS_POSTPAINT
				else if(nmcd.dwDrawStage == NativeConst.CDDS_POSTPAINT) {
					//Test if there are seperators
					if((_style & NativeConst.TBSTYLE_FLAT) != 0) {
						RectangleX[] seperators = GetToolBarSeperators();
						if(seperators != null && nmcd.rc.IsValid) {
							RectangleX paintRect = NativeHelper.ToRectangle(nmcd.rc);
							GDISurface surface = _renderer.GetSurface(paintRect.Size);
							surface.Attach(nmcd.hdc);

							for(int i=0;i< seperators.Length;i++) {
								if((_style & NativeConst.TBSTYLE_TRANSPARENT) != 0) {
									surface.FillRectangle(seperators[i], _renderer.BkgrdBrush);
								}
								else {
									_renderer.DrawBackground(surface, seperators[i], ToolBarStates.Normal);
								}

								_renderer.DrawToolbar(
										surface, 
										seperators[i], 
										ToolBarParts.Separator, 
										ToolBarStates.Normal
										);
							}

							surface.Detach(nmcd.hdc);
						}
					}

					m.Result = new IntPtr(NativeConst.CDRF_DODEFAULT);
				}
				#endregion

				#region CDDS_ITEMPREPAINT
				else if(nmcd.dwDrawStage == NativeConst.CDDS_ITEMPREPAINT) {
					// The item is drawn entirely here and SKIPDEFAULT returned, so the toolbar
					// draws nothing for it; separator items get no drawing in this stage.
					if(nmcd.rc.IsValid) {
						RectangleX controlRect = NativeHelper.GetClientRect(Handle);
						GDISurface surface = _renderer.GetSurface(controlRect.Size);
						surface.Attach(nmcd.hdc);

						// dwItemSpec holds a command ID, which TB_COMMANDTOINDEX turns into the
						// index GetButtonInfo expects.
						int index = GetButtonIndex((int)nmcd.dwItemSpec.ToInt64());
						NativeMethods.TBBUTTONINFO button = GetButtonInfo(index);
						RectangleX rect = NativeHelper.ToRectangle(nmcd.rc);

						ToolBarParts part;
						// Drop-down style bits win over the separator bit if both are set.
						if((button.fsStyle & (NativeConst.TBSTYLE_DROPDOWN | NativeConst.BTNS_WHOLEDROPDOWN)) != 0) {
							part = ToolBarParts.DropDownButton;
						}
						else if((button.fsStyle & NativeConst.TBSTYLE_SEP) != 0) {
							part = ToolBarParts.Separator;
						}
						else {
							part = ToolBarParts.Button;
						}

						if(part != ToolBarParts.Separator) {
							ToolBarButtonStates state;

							//Check if disabled
							int uItemState = nmcd.uItemState;
							if((uItemState & NativeConst.CDIS_DISABLED) != 0) {
								state = ToolBarButtonStates.Disabled;
							}
							else if((uItemState & NativeConst.CDIS_SELECTED) != 0) {
								state = ToolBarButtonStates.Pressed;
							}
							else if((uItemState & NativeConst.CDIS_CHECKED) != 0) {
								if((uItemState & NativeConst.CDIS_HOT) != 0) {
									state = ToolBarButtonStates.HotChecked;
								}
								else {
									state = ToolBarButtonStates.Checked;
								}
							}
							else if((uItemState & NativeConst.CDIS_HOT) != 0) {
								state = ToolBarButtonStates.Hot;
							}
							else {
								state = ToolBarButtonStates.Normal;
							}
				
							//Button background
							DrawButtonBkgrd(surface, part, ref button, rect, state);

							//Draw text if any
							if(button.pszText != "") {
								DrawButtonText(surface, part, ref button, rect, state);
							}
						}

						surface.Detach(nmcd.hdc);
					}

					m.Result = new IntPtr(NativeConst.CDRF_SKIPDEFAULT);
				}
				#endregion

				else {
					m.Result =  new IntPtr(NativeConst.CDRF_DODEFAULT);
				}
			}
			else {
				base.WndProc(ref m);
			}
		}
		#endregion

		#region Properties
		public override object Renderer {
			get { return _renderer; }
			set {
				// The cast throws if a value of another type is assigned; the typed field serves
				// the draw code while the base class also receives the value.
				_renderer = (IToolBarRenderer)value;
				base.Renderer = value;
			}
		}
		#endregion

		#region Object Overriding and Disposing
		protected override void Dispose(bool disposing) {
			if(disposing) {
				// References are dropped only while the base is not yet disposed; base disposal
				// runs in every case.
				if(!base.IsDisposed) {
					_renderer = null;
					_buttons = null;
				}
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Privates -> Windows Control Initialization
		protected override void InitializeControl(IntPtr handle) {
			base.InitializeControl(handle);
			// Style bits are read once here; the draw paths test these stored values, so a later
			// style change on the window is not seen.
			_style = NativeHelper.GetWindowLongInt(handle, NativeConst.GWL_STYLE);
			_exStyle = NativeHelper.GetWindowLongInt(handle, NativeConst.GWL_EXSTYLE);

			// TB_ISEXPLORERBAND is sent to the parent window, not to the toolbar.
			if(NativeMethods.SendMessageW(
								NativeMethods.GetParent(handle), 
								NativeConst.TB_ISEXPLORERBAND, 
								0, 
								0
								) != 0) {
				_isExplorerBand = true;
			}				
		}
		#endregion

		#region Priviates -> ToolBar
		
		/// <summary>
		/// Returns rectangles for seperators
		/// </summary>
		private RectangleX[] GetToolBarSeperators() {
			// Scans every button and collects the item rectangles of those with TBSTYLE_SEP; the
			// scratch array is sized to the button count only when a first separator turns up,
			// then copied down to the exact count. Returns null, not an empty array, when there
			// are none, which the post-paint caller checks.
			RectangleX[] result = null;
			RectangleX[] temp   = null;

			int count = 0;
			int buttonCount = GetButtonCount();
			for(int i=0;i< buttonCount;i++) {
				NativeMethods.TBBUTTONINFO button = GetButtonInfo(i);
				if((button.fsStyle & NativeConst.TBSTYLE_SEP) != 0) {
					if(temp == null) {
						temp = new RectangleX[buttonCount];
					}
					temp[count++] = GetButtonRect(i);
				}
			}

			if(count > 0) {
				result = new RectangleX[count];
				Array.Copy(temp, result, count);
			}

			return result;
		}

		/// <summary>
		/// Draws the button face, then its image. A plain button is one part; a drop-down button is
		/// split at x = bounds.Right - 11, the part left of it drawn as SplitButton and the last 11
		/// pixels as SplitButtonDropDown, both in the same state. Example: bounds from 20 to 60
		/// split at 49.
		/// </summary>
		private void DrawButtonBkgrd(
								GDISurface surface, 
								ToolBarParts part, 
								ref NativeMethods.TBBUTTONINFO button, 
								Rectangle bounds, 
								ToolBarButtonStates state) {
			if(part != ToolBarParts.DropDownButton) {
				_renderer.DrawButton(surface, bounds, part, state);
			}
			else {
				_renderer.DrawButton(surface, 
						new RectangleX(
							bounds.Left, 
							bounds.Top, 
							bounds.Right - DEFAULT_SPLITBUTTON_WIDTH, 
							bounds.Bottom
							), 
						ToolBarParts.SplitButton, 
						state
					);
						
				_renderer.DrawButton(surface, 
						new RectangleX(
							bounds.Right - DEFAULT_SPLITBUTTON_WIDTH, 
							bounds.Top, 
							bounds.Right, 
							bounds.Bottom
							), 
						ToolBarParts.SplitButtonDropDown, 
						state
				);
			}

			//Paint image if any
			if(button.iImage >= 0) {
				//Get content margins first

				Margins margins = _renderer.GetContentMargins(part);

				//We always expect a content margin. Adjust destination rect here
				if((margins.Width < bounds.Width) && (margins.Height < bounds.Height)) {
					// Bounds shrink by the part's content margins only when the margins are
					// smaller than the bounds in both directions; otherwise the image is placed
					// against the full bounds.
					bounds = Rectangle.FromLTRB(
										bounds.Left + margins.Left, 
										bounds.Top + margins.Top,
										bounds.Right - margins.Right, 
										bounds.Bottom - margins.Bottom);
				}
	
				// GetImageList also updates _imageSize, which the offsets below depend on.
				if(_imageList == IntPtr.Zero) {
					_imageList = GetImageList();
				}

				RectangleX imgRect;
				// imgRect is a cell used only for centring: without TBSTYLE_LIST the image sits
				// above the text, so the cell spans the full width and the image height plus 6;
				// with TBSTYLE_LIST the image sits left of the text, so the cell is the image
				// width plus 6 by the full height.
				if((_style & NativeConst.TBSTYLE_LIST) == 0) {
					imgRect = new RectangleX(bounds.Location, bounds.Width, _imageSize.Height + 6);
				}
				else {
					imgRect = new RectangleX(bounds.Location, _imageSize.Width + 6, bounds.Height);
				}

				int flags = NativeConst.ILD_TRANSPARENT;
				if(part != ToolBarParts.DropDownButton) {
					// Centres the image in the cell. Example without TBSTYLE_LIST: bounds width 40
					// and a 16 by 16 image give x = X + 12 and y = Y + (22 - 16)/2 = Y + 3.
					NativeMethods.ImageList_Draw(
						_imageList, 
						button.iImage, 
						surface.Handle, 
						bounds.X + (imgRect.Width - _imageSize.Width)/2, 
						bounds.Y + (imgRect.Height - _imageSize.Height)/2, 
						flags
					);
				}
				else {
					// A drop-down image is placed 2 pixels from the left edge instead of centred,
					// because centring across bounds would include the arrow part.
					NativeMethods.ImageList_Draw(
						_imageList, 
						button.iImage, 
						surface.Handle, 
						bounds.X + 2, 
						bounds.Y + (imgRect.Height - _imageSize.Height)/2, 
						flags
					);
				}
			}
		}

		/// <summary>
		/// Text goes below the image and centred, unless TBSTYLE_LIST puts it right of the image
		/// and centred vertically; either way it starts 4 pixels past the image edge. Example: a
		/// 16-pixel-tall image puts the text top at bounds.Top + 20.
		/// </summary>
		private void DrawButtonText(
								GDISurface surface, 
								ToolBarParts part, 
								ref NativeMethods.TBBUTTONINFO button, 
								Rectangle bounds, 
								ToolBarButtonStates state) {
			RectangleX textRect;
			uint textFlags = NativeConst.DT_NOCLIP;

			//Check truncate flag either the text wrapped or not
			if((_style & NativeConst.TBSTYLE_WRAPABLE) == 0) {
				textFlags |= NativeConst.DT_END_ELLIPSIS;
			}
			else {
				textFlags |= NativeConst.DT_WORDBREAK;
			}

			if((_style & NativeConst.TBSTYLE_LIST) == 0) {
				textFlags |= NativeConst.DT_CENTER;
				textRect = new RectangleX(
					bounds.Left, 
					bounds.Top + _imageSize.Height + 4, 
					bounds.Right, 
					bounds.Bottom
					);
			}
			else {
				textFlags |= NativeConst.DT_VCENTER;
				textRect = new RectangleX(
					bounds.Left + _imageSize.Width + 4, 
					bounds.Top, 
					bounds.Right, 
					bounds.Bottom
					);
			}

			_renderer.DrawText(surface, 
							button.pszText, 
							textRect, 
							part, 
							null, 
							textFlags, 
							state);
		}

		private int GetButtonCount() {
			return NativeMethods.SendMessageW(this.Handle, NativeConst.TB_BUTTONCOUNT, 0, 0);
		}

		private System.Drawing.Size GetButtonSize() {
			int size = NativeMethods.SendMessageW(this.Handle, NativeConst.TB_GETBUTTONSIZE, 0, 0);
			// TB_GETBUTTONSIZE packs width in the low word and height in the high word; 0x00160018
			// gives 24 wide by 22 tall.
			return new Size(size & 0xFFFF, (size >> 16) & 0xFFFF);
		}

		private IntPtr GetImageList() {
			IntPtr handle = NativeMethods.SendMessageW(this.Handle, NativeConst.TB_GETIMAGELIST, 0, IntPtr.Zero);
			if(handle != IntPtr.Zero) {
				// The image list gets the renderer's back colour as its background, and its icon
				// size then replaces _imageSize.
				NativeMethods.ImageList_SetBkColor(handle, _renderer.BackColor.Value);
				
				//Get image size
				int width = 0, height = 0;
				NativeMethods.ImageList_GetIconSize(handle, ref width, ref height);
				_imageSize = new Size(width, height);
			}

			return handle;
		}

		private Size GetImageListSize(IntPtr handle) {
			int width = 0, height = 0;
			NativeMethods.ImageList_GetIconSize(handle, ref width, ref height);
			return new Size(width, height);
		}

		private int GetButtonIndex(int commandID) {
			return NativeMethods.SendMessageW(this.Handle, NativeConst.TB_COMMANDTOINDEX, commandID, 0);
		}

		private RectangleX GetButtonRect(int index) {
			NativeMethods.RECT rect = new NativeMethods.RECT();
			NativeMethods.SendMessageW(this.Handle, NativeConst.TB_GETITEMRECT, index, ref rect);
			return NativeHelper.ToRectangle(rect);
		}

		private NativeMethods.TBBUTTONINFO GetButtonInfo(int index) {
			// Grows to the larger of index + 1 and double the length: with 32 slots, index 40
			// gives 64 and index 100 gives 101.
			if(index >= _buttons.Length) {
				NativeMethods.TBBUTTONINFO[] grown = new NativeMethods.TBBUTTONINFO[Math.Max(index + 1, _buttons.Length * 2)];
				Array.Copy(_buttons, grown, _buttons.Length);
				_buttons = grown;
			}
			// The toolbar is queried by index whenever the slot's lParam is zero.
			if(_buttons[index].lParam == IntPtr.Zero) {
				NativeMethods.TBBUTTONINFO button = new NativeMethods.TBBUTTONINFO();
				button.cbSize = Marshal.SizeOf(typeof(NativeMethods.TBBUTTONINFO));
				button.dwMask = 0x8000004F;	//TBIF_BYINDEX | TBIF_SIZE | TBIF_STYLE | TBIF_STATE | TBIF_TEXT | TBIF_IMAGE
				// pszText is preset to a buffer of MAX_TEXTLENGTH characters for TB_GETBUTTONINFO
				// to write into; cchText is one less, leaving room for the terminator.
				button.pszText = new string('\x0', MAX_TEXTLENGTH);
				button.cchText  = MAX_TEXTLENGTH - 1;

				NativeMethods.SendMessageW(this.Handle, NativeConst.TB_GETBUTTONINFO, index, ref button);

				_buttons[index] = button;
				button.lParam = new IntPtr(-1);
			}

			return _buttons[index];
		}

		#endregion
	}
}
