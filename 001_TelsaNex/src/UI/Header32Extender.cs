/*
 * Takes over the painting of a native column header through custom-draw notifications reflected
 * back to it, so that the header background, each item and the empty strip past the last item are
 * drawn by an IHeaderRenderer. It also tracks which item is under the mouse when no button is
 * held. When that item changes, it invalidates the old and new item rectangles, so the next
 * item-prepaint pass draws the new one as Hot. Item text, format and image index are read from the
 * control with HDM_GETITEMW for each item that is painted. The image list, its icon size and the
 * header font are fetched from the control on first use and kept.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

using TelsaNex.Drawing;
using TelsaNex.VisualStyles;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
  /// <summary>
  /// Represents the Windows SysHeader32 control extender class.
  /// </summary>
  internal sealed class Header32Extender : Win32ExtenderControl
  {
    #region Constants
      /// <summary>
      /// Size in characters of the text buffer that GetHeaderItem hands to the control; the control
      /// is told it may fill one less than this.
      /// </summary>
      private const int MAX_TEXTLENGTH  = 512;
      private const int MAX_HEADERITEMS = 32;
      /// <summary>
      /// Message code under which parent notifications arrive at this window; the handler reads an
      /// NMHDR from LParam and acts only on NM_CUSTOMDRAW.
      /// </summary>
      private const int SM_REFLECTNOTIFY = 0x9400;
    #endregion

    #region Private fields
      private IHeaderRenderer _renderer;
      /// <summary>
      /// Cached on the first GetImageList call that finds a list, together with _imageSize, and not
      /// queried again after that.
      /// </summary>
      private IntPtr          _imageList;
      private GDIFont         _font;
      private Size            _imageSize;
      /// <summary>
      /// Window rectangle captured at the prepaint stage; the item and post-paint stages of the
      /// same cycle reuse it for the surface size and the free background area.
      /// </summary>
      private Rectangle       _bounds;
      /// <summary>
      /// Index of the item under the mouse, or -1 when none; an item whose index matches is drawn
      /// Hot even when the control does not flag it as hot.
      /// </summary>
      private int             _hitCode;
      /// <summary>
      /// True once TrackMouseEvent has been armed; WM_MOUSELEAVE clears it so the next move arms
      /// tracking again.
      /// </summary>
      private bool            _mouseTrack;
    #endregion

    #region Initialization
      /// <summary>
      /// Initializes a new instance of the Header32Extender class.
      /// </summary>
      /// <param name="hWnd">The handle of the Header32 control.</param>
      public Header32Extender(IntPtr hWnd) : base(hWnd)
      {
        // -1 means no item is hovered; HitTest uses the same value for a miss.
        _hitCode     = -1;
      }
    #endregion

    #region Virtual members
      /// <summary>
      /// Processes the messages sent to the Header32 control.
      /// </summary>
      /// <param name="m">The Message to process.</param>
      protected override void WndProc(ref Message m)
      {
        switch(m.Msg)
        {
          case NativeMethods.WM_MOUSEMOVE:
            WmMouseMove(ref m);
            break;
          case NativeMethods.WM_MOUSELEAVE:
            WmMouseLeave(ref m);
            break;
          // Custom draw is handled here, while other reflected notifications fall through to the
          // base procedure inside SmReflectNmCustomDraw.
          case SM_REFLECTNOTIFY:
            SmReflectNmCustomDraw(ref m);
            break;
          default:
            base.WndProc(ref m);
            break;
        } // switch...
      }
    #endregion

    #region Private members
      private void SmReflectNmCustomDraw(ref Message m)
      {
        NativeMethods.NMHDR nmhdr = (NativeMethods.NMHDR)Marshal.PtrToStructure(
          m.LParam, typeof(NativeMethods.NMHDR));

        if(nmhdr.code == NativeMethods.NM_CUSTOMDRAW)
        {
          NativeMethods.NMCUSTOMDRAW nmcd = (NativeMethods.NMCUSTOMDRAW)Marshal.PtrToStructure(
            m.LParam, typeof(NativeMethods.NMCUSTOMDRAW));

          // The whole background is painted first, and the returned flags skip native drawing
          // while asking for per-item and post-paint notifications for this paint cycle.
          if(nmcd.dwDrawStage == NativeMethods.CDDS_PREPAINT)
          {
            _bounds = NativeHelper.GetWindowRect(m.HWnd);
            
            GDISurface surface = ((IRendererContext)_renderer).GetSurface(_bounds.Size);
            surface.Attach(nmcd.hdc);
            _renderer.DrawBackground(surface, _bounds);
            surface.Detach(nmcd.hdc);

            m.Result = new IntPtr(
              NativeMethods.CDRF_SKIPDEFAULT|NativeMethods.CDRF_NOTIFYPOSTPAINT|
              NativeMethods.CDRF_NOTIFYITEMDRAW|NativeMethods.CDRF_NOTIFYPOSTERASE);
          }
          else if(nmcd.dwDrawStage == (NativeMethods.CDDS_ITEMPREPAINT))
          {
            // Items with an invalid rectangle are not drawn, but the same result flags are still
            // returned so native drawing stays suppressed.
            if(nmcd.rc.IsValid)
            {
              GDISurface surface = ((IRendererContext)_renderer).GetSurface(_bounds.Size);
              surface.Attach(nmcd.hdc);

              // dwItemSpec carries the item index at this stage; it is also what is compared with
              // _hitCode and passed to GetHeaderItem.
              int itemCode          = (int)nmcd.dwItemSpec.ToInt64();
              RectangleX bounds     = NativeHelper.ToRectangle(nmcd.rc);
              NativeMethods.HDITEM item = GetHeaderItem(itemCode);
              HeaderItemStates state;
              
              // The checks run in priority order: a disabled item is always Normal, a pressed item
              // beats a hot one, and the tracked _hitCode only counts when the control itself
              // reports no state.
              if((nmcd.uItemState & NativeMethods.CDIS_DISABLED) != 0)
              {
                state = HeaderItemStates.Normal;
              }
              else if((nmcd.uItemState & NativeMethods.CDIS_SELECTED) != 0)
              {
                state = HeaderItemStates.Pressed;
              }
              else if((nmcd.uItemState & NativeMethods.CDIS_HOT) != 0)
              {
                state = HeaderItemStates.Hot;
              }
              else if(itemCode == _hitCode)
              {
                state = HeaderItemStates.Hot;
              }
              else
              {
                state = HeaderItemStates.Normal;
              }

              DrawItem(surface, ref item, (Rectangle)bounds, state);
              
              surface.Detach(nmcd.hdc);
            }
            m.Result = new IntPtr(
              NativeMethods.CDRF_SKIPDEFAULT|NativeMethods.CDRF_NOTIFYPOSTPAINT|
              NativeMethods.CDRF_NOTIFYITEMDRAW|NativeMethods.CDRF_NOTIFYPOSTERASE);
          }
          else if(nmcd.dwDrawStage == (NativeMethods.CDDS_POSTPAINT))
          {
            // Get the first free item bounds and draw the background
            // (the background is drawn upon the item borders)
            RectangleX bounds = GetBkgrdRectangle(_bounds);
            
            // The empty rectangle comes back when the items fill or overrun the width, and in that
            // case nothing is drawn.
            if(!bounds.IsEmpty)
            {
              GDISurface surface = ((IRendererContext)_renderer).GetSurface(_bounds.Size);
              surface.Attach(nmcd.hdc);

              _renderer.DrawBackground(
                surface, 
                bounds
                );

              surface.Detach(nmcd.hdc);
            }
            m.Result = IntPtr.Zero;
          }
          else
          {
            m.Result = IntPtr.Zero;
          }
        } // if(...)        
        else
        {
          base.WndProc(ref m);
        } // else..
      }

      private void WmMouseMove(ref Message m)
      {
        base.WndProc(ref m);

        // Hover is updated only while neither the left nor the right button is down, so a column
        // drag or click does not move the hot item.
        int   fwKeys    = NativeHelper.TOINT32(m.WParam);

        if((fwKeys & (NativeMethods.MK_LBUTTON|NativeMethods.MK_RBUTTON)) == 0)
        {
          PointX mouse   = NativeHelper.MAKEPOINTS(m.LParam);
          int   hitcode = HitTest(mouse);

          if(hitcode != _hitCode)
          {
            // One RECT is reused for both items; GetItemRect overwrites it before each
            // invalidation.
            NativeMethods.RECT rect = new NativeMethods.RECT();
            // the old item should be invalidated
            if(_hitCode != -1)
            {
              GetItemRect(_hitCode, ref rect);
              NativeMethods.InvalidateRect(m.HWnd, ref rect, true);
            }

            // so is the new one..
            if(hitcode != -1)
            {
              GetItemRect(hitcode, ref rect);
              NativeMethods.InvalidateRect(m.HWnd, ref rect, true);
            }

            // Stored only after both invalidations, so the following item-prepaint pass compares
            // against the new index.
            _hitCode = hitcode;
          }
        }

        // Leave tracking is requested once per entry into the window; without it WM_MOUSELEAVE
        // would never arrive to clear the hot item.
        if(!_mouseTrack)
        {
          NativeMethods.TRACKMOUSEEVENT tme = new NativeMethods.TRACKMOUSEEVENT();
          tme.cbSize      = (uint)Marshal.SizeOf(typeof(NativeMethods.TRACKMOUSEEVENT));
          tme.hwndTrack   = m.HWnd;
          tme.dwFlags     = (uint)NativeMethods.TME.TME_LEAVE;
          tme.dwHoverTime = 0;

          NativeMethods.TrackMouseEvent(ref tme);

          _mouseTrack = true;
        }
      }

      private void WmMouseLeave(ref Message m)
      {
        // Cleared first so the next WM_MOUSEMOVE re-arms tracking, then the last hot item is
        // repainted as Normal.
        _mouseTrack = false;

        if(_hitCode != -1)
        {
          NativeMethods.RECT rect = new NativeMethods.RECT();
          GetItemRect(_hitCode, ref rect);
          NativeMethods.InvalidateRect(m.HWnd, ref rect, true);
        }

        _hitCode = -1;
      }
    #endregion

    #region Public members
      /// <summary>
      /// Gets or sets the renderer used to render the control client.
      /// </summary>
      public override object Renderer
      {
        get
        {
          return _renderer;
        }
        set
        {
          // A value that does not implement IHeaderRenderer makes the cast throw before the base
          // renderer is changed.
          _renderer = (IHeaderRenderer)value;
          base.Renderer = value;
        }
      }
    #endregion

    #region Base class overrides
      /// <summary>
      /// Releases the unmanaged resources used by the Header32Extender class
      /// and optionally releases the managed resources.
      /// </summary>
      /// <param name="disposing"><c>true</c> an REaleses
      /// both managed and unmanaged resources. Otherwise, <c>false</c> releases
      /// only unmanaged resources.</param>
      protected override void Dispose(bool disposing)
      {
        if(disposing && !IsDisposed)
        {
          // The font is disposed here because this class creates it from the header's font handle
          // in InitializeControl or GetHeaderFont.
          if(_font != null)
          {
            _font.Dispose();
          }
          _font = null;
          _renderer = null;
        }
      
        base.Dispose(disposing);
      }

      // gets the bounds of the free area beside the items
      private RectangleX GetBkgrdRectangle(RectangleX client)
      {
        // Returns the part of the given rectangle to the right of the summed item widths. For
        // example, with the rectangle spanning 0 to 300 and items 100 and 120 wide, Left becomes
        // 220 and 220 to 300 is returned.
        RectangleX rect = client;
        int     count = GetItemCount();

        for(int i = 0; i < count; i++)
        {
          NativeMethods.RECT item = new NativeMethods.RECT();
          NativeMethods.SendMessageW(
            Handle,
            NativeMethods.HDM_GETITEMRECT,
            i,
            ref item
            );
    
          rect.Left += item.Width;
        }

        // When the items are as wide as or wider than the rectangle, Left reaches or passes Right
        // and the empty rectangle is returned.
        if(rect.Left < rect.Right)
        {
          return rect;
        }
        
        return RectangleX.Empty;
      }

      /// <summary>
      /// The point is tested against each item rectangle in index order, with left and top
      /// inclusive and right and bottom exclusive, and the first match wins; -1 means no item
      /// contains the point.
      /// </summary>
      private int HitTest(PointX mouse)
      {
        int count = GetItemCount();

        for(int i = 0; i < count; i++)
        {
          NativeMethods.RECT item = new NativeMethods.RECT();
          NativeMethods.SendMessageW(
            Handle,
            NativeMethods.HDM_GETITEMRECT,
            i,
            ref item
            );
      
          if(mouse.X >= item.left && mouse.X < item.right)
          {
            if(mouse.Y >= item.top && mouse.Y < item.bottom)
            {
              return i;
            }
          }
        }
        return -1;
      }

      private void GetItemRect(int index, ref NativeMethods.RECT rect)
      {
        NativeMethods.SendMessageW(
          Handle,
          NativeMethods.HDM_GETITEMRECT,
          index,
          ref rect
          );
      }

      private void DrawItemBkgrd(GDISurface surface, ref NativeMethods.HDITEM item, Rectangle bounds, HeaderItemStates state)
      {
        _renderer.DrawHeaderItem(
          surface, 
          bounds, HeaderParts.HeaderItem, state
          );
      }

      private void DrawItem(GDISurface surface, ref NativeMethods.HDITEM item, Rectangle bounds, HeaderItemStates state)
      {
        _renderer.DrawHeaderItem(
          surface, 
          bounds, HeaderParts.HeaderItem, state
          );

        RectangleX client = (RectangleX)bounds;
        
        // The item rectangle is shrunk by 4 pixels horizontally and 2 vertically on each side to
        // give the content area that the image and text share.
        client.Deflate(4, 2, 4, 2);

        RectangleX text     = client;
        // Only the horizontal alignment bits of the format are kept; left alignment needs no
        // DrawText flag, so only center and right add one.
        int align           = item.fmt & (NativeMethods.HDF_LEFT|NativeMethods.HDF_CENTER|NativeMethods.HDF_RIGHT);

        uint textFormat     = NativeMethods.DT_SINGLELINE|NativeMethods.DT_VCENTER;

        switch(align)
        {
          case NativeMethods.HDF_CENTER:
            textFormat |= NativeMethods.DT_CENTER;
            break;
          case NativeMethods.HDF_RIGHT:
            textFormat |= NativeMethods.DT_RIGHT;
            break;
        }

        // A negative image index means the item has no image, even when HDF_IMAGE is set.
        if(((item.fmt & NativeMethods.HDF_IMAGE) != 0) && (item.iImage >= 0))
        {
          IntPtr imgList    = GetImageList();
      
          if(imgList != IntPtr.Zero && (!_imageSize.IsEmpty))
          {
            // Text starts past the image plus a 6 pixel gap and is clamped to zero width on narrow
            // columns.
            text.Left += (_imageSize.Width + 6);
            if(text.Width < 0)
            {
              text.Width = 0;
            }

            // The text is measured inside the shifted area so that centered or right-aligned text
            // gets its image placed just before the text instead of at the column edge.
            RectangleX measure  = (item.pszText != "") ? 
                                   surface.MeasureText(item.pszText, text, GetHeaderFont(), textFormat) : 
                                   text;

              // The image is placed 8 pixels left of the measured text, but never left of the
              // content area. For example, with client.Left 4, a 16 pixel image and left-aligned
              // text at 26, the result is max(4, 2) = 4. Vertically it is centred plus one pixel:
              // a 24 pixel item with a 16 pixel icon gives Y + 5.
              NativeMethods.ImageList_Draw(
                _imageList, 
                item.iImage, 
                surface.Handle, 
                Math.Max(client.Left, measure.X - _imageSize.Width - 8),
                (bounds.Y+(bounds.Height-_imageSize.Height)/2+1),
                NativeMethods.ILD_TRANSPARENT
                );
          }
        }

        if(item.pszText != "")
        {
          // DT_END_ELLIPSIS is added only for drawing, so the text is cut with an ellipsis inside
          // the column while the measurement above stays unclipped.
          _renderer.DrawText(
            surface,
            item.pszText, 
            text, 
            GetHeaderFont(),
            textFormat|NativeMethods.DT_END_ELLIPSIS,
            state
            );
        }
      }

      private int GetItemCount()
      {
        return NativeMethods.SendMessageW(Handle, NativeMethods.HDM_GETITEMCOUNT, 0, 0);
      }

      private RectangleX HitTest(int index)
      {
        NativeMethods.RECT rect = new NativeMethods.RECT();
        
        NativeMethods.SendMessageW(
          Handle,
          NativeMethods.HDM_GETITEMRECT,
          index,
          ref rect
          );

        return new RectangleX(rect.left, rect.top, rect.right, rect.bottom);
      }
      
      private IntPtr GetImageList()
      {
        if(_imageList == IntPtr.Zero)
        {
          // A zero result leaves the cache empty, so the next call asks the control again;
          // DrawItem draws no image while it stays zero.
          _imageList = NativeMethods.SendMessageW(
            Handle, NativeMethods.HDM_GETIMAGELIST, IntPtr.Zero, IntPtr.Zero);
          
          if(_imageList != IntPtr.Zero)
          {
            int cx = 0, cy = 0;
            
            NativeMethods.ImageList_GetIconSize(_imageList, ref cx, ref cy);
            
            _imageSize = new Size(
              cx, cy);
          }
        }
        return _imageList;
      }

      private GDIFont GetHeaderFont()
      {
        // The font handle is wrapped only when the control reports one, so callers can receive
        // null for a header that has no font set.
        if(_font == null)
        {
          IntPtr hFont  = NativeMethods.SendMessageW(
            Handle, NativeMethods.WM_GETFONT, 0, IntPtr.Zero);

          if(hFont != IntPtr.Zero)
          {
            _font = new GDIFont(hFont);
          }
        }
        return _font;
      }

      private NativeMethods.HDITEM GetHeaderItem(int index)
      {
        NativeMethods.HDITEM item = new NativeMethods.HDITEM();

        // The mask requests width, text, format, bitmap, image and order in a single HDM_GETITEMW
        // call.
        item.mask       = (uint)(NativeMethods.HDI_WIDTH|NativeMethods.HDI_TEXT|NativeMethods.HDI_FORMAT|
                                 NativeMethods.HDI_BITMAP|NativeMethods.HDI_IMAGE|NativeMethods.HDI_ORDER);
        // The string is pre-filled with 512 null characters to serve as the receive buffer, and
        // cchTextMax leaves room for the terminator.
        item.pszText    = new String('\0', MAX_TEXTLENGTH);
        item.cchTextMax = MAX_TEXTLENGTH-1;

        NativeMethods.SendMessageW(
          Handle,
          NativeMethods.HDM_GETITEMW,
          index,
          ref item
          );

        return item;
      }

      /// <summary>
      /// Initialize the native window control.
      /// </summary>
      /// <param name="handle">The native window handle.</param>
      protected override void InitializeControl(IntPtr handle)
      {
        base.InitializeControl(handle);

        int   style = NativeHelper.GetWindowLongInt(handle, NativeMethods.GWL_STYLE);
              // HDS_HOTTRACK is added so that the control reports CDIS_HOT for items under the
              // mouse during custom draw.
              style |= NativeMethods.HDS_HOTTRACK;

        NativeHelper.SetWindowLong(handle, NativeMethods.GWL_STYLE, style);
      
        IntPtr  hFont     = NativeMethods.SendMessageW(handle, NativeMethods.WM_GETFONT, 0, IntPtr.Zero);
      
        if(hFont != IntPtr.Zero)
        {
          // A font present at attach time is wrapped here; otherwise GetHeaderFont tries again on
          // the first paint.
          _font = new GDIFont(hFont);
        } // if(...)
      
        // A repaint is forced so the themed drawing replaces what the control has already painted.
        Invalidate();
      }

      /// <summary>
      /// Terminates the control.
      /// </summary>
      /// <param name="handle">The native window handle.</param>
      protected override void RestoreControl(IntPtr handle)
      {
        base.RestoreControl(handle);
        // The control is repainted after the base class detaches, so that the header shows its
        // native appearance again.
        Invalidate();
      }
    
    #endregion

  } // class Header32Extender
}
