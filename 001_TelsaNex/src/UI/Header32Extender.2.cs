/*
 * Takes over the message handling of an existing native header window and paints it through an
 * IHeaderRenderer, using custom-draw notifications that arrive as message 0x9400. The prepaint
 * stage paints the window background. The item stage draws each item with a state taken from the
 * custom-draw flags or from the tracked hover index. Post-paint repaints the strip to the right of
 * the last item. Mouse moves update _hitCode and invalidate the affected items, and a leave
 * notification clears the hover.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using TelsaNex.Drawing;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;

namespace TelsaNex.UI {
	internal sealed class Header32Extender : Win32ExtenderControl {
		private const int MAX_TEXTLENGTH = 512;
		private const int MAX_HEADERITEMS = 32;

		private const int SM_REFLECT_NOTIFY = 0x9400;
		private const int HDS_HOTTRACK = 0x0004;
		private const int ILD_TRANSPARENT = 0x0001;

		private IHeaderRenderer _renderer;
		/// <summary>
		/// Fetched from the control and cached by GetImageList, which also fills _imageSize.
		/// </summary>
		private nint /*Handle*/ _imageList;
		private GDIFont _font;
		private Size _imageSize;
		/// <summary>
		/// Window rectangle captured at prepaint; its size sizes the shared surface in the later
		/// stages of the same paint.
		/// </summary>
		private Rectangle _bounds;
		/// <summary>
		/// Index of the item under the mouse, -1 when none; item painting reads it to show Hot when
		/// the control sets no hot flag.
		/// </summary>
		private int _hitCode;
		/// <summary>
		/// True once TrackMouseEvent has been asked for a leave message; reset on WM_MOUSELEAVE so
		/// the next move requests it again.
		/// </summary>
		private bool _mouseTrack;

		public Header32Extender(nint hWnd) : base(hWnd) {
			_hitCode = -1;
		}

		protected override void WndProc(ref Message m) {
			switch(m.Msg) {
				case Win32Message.WM_MOUSEMOVE:
					WmMouseMove(ref m);
					break;
				case Win32Message.WM_MOUSELEAVE:
					WmMouseLeave(ref m);
					break;
				case SM_REFLECT_NOTIFY:
					SmReflectNmCustomDraw(ref m);
					break;
				default:
					base.WndProc(ref m);
					break;
			}
		}

		private void SmReflectNmCustomDraw(ref Message m) {
			NativeMethods.NMHDR nmhdr;
			nmhdr = (NativeMethods.NMHDR)Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.NMHDR));

			if(nmhdr.code == Win32Message.NM_CUSTOMDRAW) {
				NativeMethods.NMCUSTOMDRAW nmcustomdraw;
				nmcustomdraw = (NativeMethods.NMCUSTOMDRAW)Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.NMCUSTOMDRAW));

				if(nmcustomdraw.dwDrawStage == (int)CustomDrawDrawStage.CDDS_PREPAINT) {
					_bounds = (Rectangle)NativeHelper.GetWindowRect(m.HWnd);
					// Renderer must be set before painting starts, since it is cast to
					// IRendererContext here.
					GDISurface surface = ((IRendererContext)_renderer).GetSurface(_bounds.Size);
					
					surface.Attach(nmcustomdraw.hdc);
					_renderer.DrawBackground(surface, (RectangleX)_bounds);
					surface.Detach(nmcustomdraw.hdc);

					// SKIPDEFAULT suppresses the control's own painting, while the notify flags
					// still request per-item and post-paint notifications.
					m.Result = (nint)(CustomDrawReturnFlags.CDRF_SKIPDEFAULT | CustomDrawReturnFlags.CDRF_NOTIFYPOSTPAINT | CustomDrawReturnFlags.CDRF_NOTIFYITEMDRAW | CustomDrawReturnFlags.CDRF_NOTIFYPOSTERASE);
				}
				else if(nmcustomdraw.dwDrawStage == (int)(CustomDrawDrawStage.CDDS_ITEM | CustomDrawDrawStage.CDDS_PREPAINT)) {
					// An invalid item rectangle skips drawing but returns the same flags.
					if(nmcustomdraw.rc.IsValid) {
						GDISurface surface = ((IRendererContext)_renderer).GetSurface(_bounds.Size);
						
						surface.Attach(nmcustomdraw.hdc);
						int iItem = (int)(nint)nmcustomdraw.dwItemSpec;
						RectangleX itemRect = NativeHelper.ToRectangle(nmcustomdraw.rc);
						NativeMethods.HDITEM hItem = GetHeaderItem(iItem);
						
						HeaderItemStates state;
						int hState = nmcustomdraw.uItemState;
						// Precedence: disabled renders Normal, then pressed, then hot, then the
						// tracked index; e.g. item 2 with no flags while _hitCode is 2 draws Hot.
						if((hState & (int)CustomDrawItemState.CDIS_DISABLED) != 0)
							state = HeaderItemStates.Normal;
						else if((hState & (int)CustomDrawItemState.CDIS_SELECTED) != 0)
							state = HeaderItemStates.Pressed;
						else if((hState & (int)CustomDrawItemState.CDIS_HOT) != 0)
							state = HeaderItemStates.Hot;
						else
							state = (iItem == _hitCode) ? HeaderItemStates.Hot : HeaderItemStates.Normal;

						DrawItem(surface, ref hItem, (Rectangle)itemRect, state);

						surface.Detach(nmcustomdraw.hdc);
					}

					m.Result = (nint)(CustomDrawReturnFlags.CDRF_SKIPDEFAULT | CustomDrawReturnFlags.CDRF_NOTIFYPOSTPAINT | CustomDrawReturnFlags.CDRF_NOTIFYITEMDRAW | CustomDrawReturnFlags.CDRF_NOTIFYPOSTERASE);
				}
				else if(nmcustomdraw.dwDrawStage == (int)CustomDrawDrawStage.CDDS_POSTPAINT) {
					// Fills only the area past the items, which the item stage never paints.
					RectangleX bkgrdRect = GetBkgrdRectangle((RectangleX)_bounds);

					if(!bkgrdRect.IsEmpty) {
						GDISurface surface = ((IRendererContext)_renderer).GetSurface(_bounds.Size);
						
						surface.Attach(nmcustomdraw.hdc);
						_renderer.DrawBackground(surface, bkgrdRect);
						surface.Detach(nmcustomdraw.hdc);
					}

					m.Result = (nint)CustomDrawReturnFlags.CDRF_DODEFAULT;
				}
				else
					m.Result = (nint)CustomDrawReturnFlags.CDRF_DODEFAULT;
			}
			else
				base.WndProc(ref m);

		}

		private void WmMouseMove(ref Message m) {
			base.WndProc(ref m);

			int fwKeys = NativeHelper.TOINT32(m.WParam);
			// Hover is not updated while the left or right button is held, so a pressed or dragged
			// item keeps its earlier hover index.
			if((fwKeys & (Win32Message.MK_LBUTTON | Win32Message.MK_RBUTTON)) == 0) {
				PointX mousePoint = NativeHelper.MAKEPOINTS(m.LParam);
				int itemIndex = HitTest(mousePoint);

				// Only on change: the old and new items are both invalidated, so moving from item
				// 1 to item 3 repaints just those two.
				if(itemIndex != _hitCode) {
					NativeMethods.RECT itemRectOld = new NativeMethods.RECT();
					if(_hitCode != -1) {
						GetItemRect(_hitCode, ref itemRectOld);
						NativeMethods.InvalidateRect(m.HWnd, ref itemRectOld, true);
					}

					if(itemIndex != -1) {
						GetItemRect(itemIndex, ref itemRectOld);
						NativeMethods.InvalidateRect(m.HWnd, ref itemRectOld, true);
					}

					_hitCode = itemIndex;
				}
			}

			// A TME_LEAVE request yields one leave message, so it is re-armed after each leave.
			if(!_mouseTrack) {
				NativeMethods.TRACKMOUSEEVENT tme = new NativeMethods.TRACKMOUSEEVENT();
				tme.cbSize = (uint)Marshal.SizeOf(typeof(NativeMethods.TRACKMOUSEEVENT));
				tme.hwndTrack = m.HWnd;
				tme.dwFlags = NativeMethods.TME_LEAVE;
				tme.dwHoverTime = 0;
				NativeMethods.TrackMouseEvent(ref tme);
				_mouseTrack = true;
			}

		}

		private void WmMouseLeave(ref Message m) {
			// WM_MOUSELEAVE is consumed here and not passed to the base procedure.
			_mouseTrack = false;
			if(_hitCode != -1) {
				NativeMethods.RECT itemRectOld = new NativeMethods.RECT();
				GetItemRect(_hitCode, ref itemRectOld);
				NativeMethods.InvalidateRect(m.HWnd, ref itemRectOld, true);
			}
			
			_hitCode = -1;
		}

		public override object Renderer {
			get { return _renderer; }
			// A value that is not an IHeaderRenderer throws at the cast, before the base renderer
			// is assigned.
			set {
				_renderer = (IHeaderRenderer)value;
				base.Renderer = value;
			}
		}

		protected override void Dispose(bool disposing) {
			// Releases the cached font and drops the renderer only once, when disposing
			// explicitly.
			if(disposing && !IsDisposed) {
				if(_font != null)
					_font.Dispose();
				_font = null;

				_renderer = null;
			}
			
			base.Dispose(disposing);
		}

		/// <summary>
		/// Advances Left by the sum of the item widths, assuming items sit side by side from the
		/// left edge. E.g. 0..400 with widths 100 and 150 gives 250..400, and widths totalling 400
		/// or more give Empty.
		/// </summary>
		private RectangleX GetBkgrdRectangle(RectangleX client) {
			RectangleX bkgrdRect = client;

			int itemCount = GetItemCount();
			for(int i = 0; i < itemCount; i++) {
				NativeMethods.RECT itemRect = new NativeMethods.RECT();
				NativeMethods.SendMessageW(Handle, Win32Message.HDM_GETITEMRECT, i, ref itemRect);
				bkgrdRect.Left += itemRect.Width;
			}

			return bkgrdRect.Left < bkgrdRect.Right ? bkgrdRect : RectangleX.Empty;
		}

		/// <summary>
		/// Uses half-open edges, so a point on a shared border belongs to the right-hand item. The
		/// first match wins, and -1 means no item.
		/// </summary>
		private int HitTest(PointX mouse) {
			int itemCount = GetItemCount();
			for(int i = 0; i < itemCount; i++) {
				NativeMethods.RECT itemRect = new NativeMethods.RECT();
				NativeMethods.SendMessageW(Handle, Win32Message.HDM_GETITEMRECT, i, ref itemRect);

				if(mouse.X >= itemRect.left && mouse.X < itemRect.right && 
					mouse.Y >= itemRect.top && mouse.Y < itemRect.bottom)
				{
					return i;
				}
			}

			return -1;
		}

		private void GetItemRect(int index, ref NativeMethods.RECT rect) {
			NativeMethods.SendMessageW(Handle, Win32Message.HDM_GETITEMRECT, index, ref rect);
		}

		/// <summary>
		/// Draws only the item face, without text or image.
		/// </summary>
		private void DrawItemBkgrd(GDISurface surface, ref NativeMethods.HDITEM item, Rectangle bounds, HeaderItemStates state) {
			_renderer.DrawHeaderItem(surface, (RectangleX)bounds, HeaderParts.HeaderItem, state);
		}

		private void DrawItem(GDISurface surface, ref NativeMethods.HDITEM item, Rectangle bounds, HeaderItemStates state) {
			// The face is drawn first, so the image and text paint over it.
			_renderer.DrawHeaderItem(surface, (RectangleX)bounds, HeaderParts.HeaderItem, state);

			RectangleX faceRect = (RectangleX)bounds;
			// Insets content by 4 pixels horizontally and 2 vertically.
			faceRect.Deflate(4, 2, 4, 2);
			
			RectangleX textRect = faceRect;

			// Keeps only the alignment bits; HDF_LEFT or any unmatched value leaves the default
			// left alignment.
			int align = item.fmt & (int)(HdiFormat.HDF_LEFT | HdiFormat.HDF_CENTER | HdiFormat.HDF_RIGHT);
			uint textFlags = (uint)(TextFormat.DT_SINGLELINE | TextFormat.DT_VCENTER);

			switch(align) {
				case (int)HdiFormat.HDF_LEFT:
					// No further flags needed
					break;
				case (int)HdiFormat.HDF_RIGHT:
					textFlags |= (uint)TextFormat.DT_RIGHT;
					break;
				case (int)HdiFormat.HDF_CENTER:
					textFlags |= (uint)TextFormat.DT_CENTER;
					break;
			}

			// An image is drawn only with HDF_IMAGE, a non-negative index, a non-null list and a
			// non-empty icon size.
			if((item.fmt & (int)HdiFormat.HDF_IMAGE) != 0 && item.iImage >= 0) {
				nint imageList = GetImageList();

				if(imageList != IntPtr.Zero && !_imageSize.IsEmpty) {
					// Shifts text right by the icon width plus 6, e.g. +22 for a 16-pixel icon,
					// clamping the width at zero.
					textRect.Left += _imageSize.Width + 6;
					if(textRect.Width < 0)
						textRect.Width = 0;

					// The measured text position places the icon 8 pixels left of the text, but
					// never left of the face. E.g. text at X 120 with a 16-pixel icon draws at 96,
					// and the icon is vertically centred plus 1.
					RectangleX textSize = 
						item.pszText == null || item.pszText.Length == 0 
							? textRect 
							: surface.MeasureText(item.pszText, textRect, GetHeaderFont(), textFlags);

					NativeMethods.ImageList_Draw(_imageList, item.iImage, surface.Handle,
						Math.Max(faceRect.Left, textSize.X - _imageSize.Width - 8),
						bounds.Y + (bounds.Height - _imageSize.Height) / 2 + 1, ILD_TRANSPARENT);
				}
			}

			// DT_END_ELLIPSIS truncates overflowing text with an ellipsis.
			if(item.pszText != null && item.pszText.Length > 0)
				_renderer.DrawText(surface, item.pszText, textRect, GetHeaderFont(), textFlags | (uint)TextFormat.DT_END_ELLIPSIS, state);
		}

		private int GetItemCount() {
			return NativeMethods.SendMessageW(Handle, Win32Message.HDM_GETITEMCOUNT, 0, 0);
		}

		/// <summary>
		/// Returns an item's rectangle by passing its four edges to RectangleX.
		/// </summary>
		private RectangleX HitTest(int index) {
			NativeMethods.RECT itemRect = new NativeMethods.RECT();
			NativeMethods.SendMessageW(Handle, Win32Message.HDM_GETITEMRECT, index, ref itemRect);
			return new RectangleX(itemRect.left, itemRect.top, itemRect.right, itemRect.bottom);
		}

		private nint /*Handle*/ GetImageList() {
			// A zero handle is not cached, so every call queries the control again until a list
			// exists.
			if(_imageList == IntPtr.Zero) {
				_imageList = NativeMethods.SendMessageW(Handle, Win32Message.HDM_GETIMAGELIST, IntPtr.Zero, IntPtr.Zero);
				if(_imageList != IntPtr.Zero) {
					int width = 0;
					int height = 0;
					NativeMethods.ImageList_GetIconSize(_imageList, ref width, ref height);
					_imageSize = new Size(width, height);
				}
			}
			return _imageList;
		}

		private GDIFont GetHeaderFont() {
			// Returns null when the control reports no font.
			if(_font == null) {
				IntPtr handle = NativeMethods.SendMessageW(Handle, Win32Message.WM_GETFONT, 0, IntPtr.Zero);
				if(handle != IntPtr.Zero)
					_font = new GDIFont(handle);
			}
			return _font;
		}

		private NativeMethods.HDITEM GetHeaderItem(int index) {
			NativeMethods.HDITEM item = new NativeMethods.HDITEM();
			item.mask = (uint)(HdiMask.HDI_WIDTH | HdiMask.HDI_TEXT | HdiMask.HDI_FORMAT | HdiMask.HDI_BITMAP | HdiMask.HDI_IMAGE | HdiMask.HDI_ORDER);
			// A 512-character buffer with a 511-character limit leaves room for the terminator.
			item.pszText = new String('\0', MAX_TEXTLENGTH);
			item.cchTextMax = 511;

			NativeMethods.SendMessageW(Handle, Win32Message.HDM_GETITEMW, index, ref item);
			return item;
		}

		protected override void InitializeControl(nint handle) {
			base.InitializeControl(handle);
			
			int style = NativeHelper.GetWindowLongInt(handle, NativeHelper.GWL_STYLE);
			// HDS_HOTTRACK lets the control report the hot state that item painting reads.
			style |= HDS_HOTTRACK;
			NativeHelper.SetWindowLong(handle, NativeHelper.GWL_STYLE, style);
			
			IntPtr hFont = NativeMethods.SendMessageW(handle, Win32Message.WM_GETFONT, 0, IntPtr.Zero);
			if(hFont != IntPtr.Zero)
				_font = new GDIFont(hFont);

			// Forces a repaint so the renderer takes over at once.
			Invalidate();
		}

		protected override void RestoreControl(nint handle) {
			base.RestoreControl(handle);
			Invalidate();
		}

	}
}
