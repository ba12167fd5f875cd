/*
 * Skins the list window of a combo box, or a list window that stands alone. Its border is derived
 * from the window's own style bits, its client colours come from a reflected WM_CTLCOLORLISTBOX,
 * and the scroll-bar style bits are switched on and off as the scroll ranges change. The first
 * WM_PAINT posts a private message that later recomputes the layout bounds if they are still
 * empty. At attach time the window posts its handle to its parent, reads its style and extended
 * style once, and treats itself as simple when WS_EX_TOOLWINDOW is absent. That simple flag
 * decides whether the bounds are computed at once and whether the mouse is captured.
 */
using System;
using TelsaNex.Drawing;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
  /// <summary>
  /// Represents the Windows ComboLBox control extender class.
  /// </summary>
  internal sealed class ComboLBox32Extender : ScrollableControl32Extender
  {
    const uint COMBOLBOX_STYLE_SIMPLE = 0x100;
    
    /// <summary>
    /// Cast from the Renderer setter; it is read when colouring the client, sizing the border and
    /// painting the frame.
    /// </summary>
    private IListBoxRenderer  _renderer;
    /// <summary>
    /// Read once in InitializeControl and used afterwards by the layout and painting code; later
    /// style changes made by OnScroll are not copied back into it.
    /// </summary>
    private int               _style;         // current window style
    private int               _exStyle;       // current window extended style
    private bool              _simple;        // simple combo
    private bool              _initialized;   // bounds check already posted
    #region Initialization
      /// <summary>
      /// Initializes a new instance of the ComboLBox32Extender class.
      /// </summary>
      /// <param name="hWnd">The handle of the window to extend.</param>
      public ComboLBox32Extender(IntPtr hWnd) : 
        base(hWnd, new ScrollableControlLayout())
      {
      }
    #endregion

    #region Overridden members
      /// <summary>
      /// Processes window messages.
      /// </summary>
      /// <param name="m">The Message to process.</param>
      protected override void WndProc(ref Message m)
      {
        // In the design mode the mouse messages go to the default procedure
        if(DesignMode)
        {
          // In design mode these non-client and mouse messages go to the default procedure, so the
          // base extender never acts on them.
          switch(m.Msg)
          {
            case NativeMethods.WM_NCMOUSEMOVE:
            case NativeMethods.WM_NCLBUTTONDOWN:
            case NativeMethods.WM_NCLBUTTONUP:
            case NativeMethods.WM_NCLBUTTONDBLCLK:
            case NativeMethods.WM_NCRBUTTONDOWN:
            case NativeMethods.WM_NCRBUTTONUP:
            case NativeMethods.WM_MOUSEMOVE:
            case NativeMethods.WM_LBUTTONUP:
              DefWndProc(ref m);
              return;
          }
        }

        switch(m.Msg)
        {
          case NativeMethods.WM_PAINT:
            WmPaint(ref m);
            break;
          case NativeMethods.WM_PRINT:
            WmPrint(ref m);
            break;
          case NativeMethods.WM_USER_CHECKBOUNDS:
            SmCheckBounds(ref m);
            break;
          // The parent's colour request arrives reflected here, which lets this window answer with
          // the renderer's brush instead of the system one.
          case NativeMethods.WM_REFLECT+NativeMethods.WM_CTLCOLORLISTBOX:
            SmReflectCtlColorListBox(ref m);
            break;
          default:
            base.WndProc(ref m);
            break;
        }
      }

      private void WmPaint(ref Message m)
      {
        base.WndProc(ref m);

        // Only the first WM_PAINT posts the bounds check. Posting it, rather than acting at once,
        // lets the check run after the current paint has finished.
        if(!_initialized)
        {
          _initialized = true;
          NativeMethods.PostMessageW(Handle, NativeMethods.WM_USER_CHECKBOUNDS, 0, 0);
        }
      }

      private void SmCheckBounds(ref Message m)
      {
        // Bounds are recomputed only while the layout is still empty, so a layout that is already
        // valid is left alone.
        if(Layout.Bounds.IsEmpty)
        {
          UpdateBounds();
        }
        m.Result = IntPtr.Zero;
      }

      private void WmPrint(ref Message m)
      {
        base.WndProc(ref m);

        int flags = NativeHelper.TOINT32(m.LParam);
        // For PRF_NONCLIENT the renderer frame is drawn onto the caller's DC after the default
        // print. A zero region is passed because printing targets the whole window.
        if((flags & NativeMethods.PRF_NONCLIENT) != 0)
        {
          // Paint the non-client area
          IntPtr hDC    = m.WParam;
          RectangleX wRect  = NativeHelper.GetWindowRect(m.HWnd);
          GDISurface surface   = ((IRendererContext)_renderer).GetSurface(wRect.Size);

          surface.Attach(hDC);
            OnNcPaint(surface, wRect, IntPtr.Zero);
          surface.Detach(hDC);
        }
      }
      
      private void SmReflectCtlColorListBox(ref Message m)
      {
        if(IsDisposed || (!IsHandleCreated))
        {
          DefWndProc(ref m);
          return;
        }

        IntPtr  hDC   = m.WParam;

        // A disabled window only gets the disabled background colour and brush, so the text colour
        // stays whatever the DC already has.
        if(!NativeMethods.IsWindowEnabled(Handle))
        {
          NativeMethods.SetBkColor(hDC, _renderer.DisabledBackColor.Value);
          m.Result = _renderer.DisabledBkgrdBrush.Handle;
        }
        else
        {
          NativeMethods.SetTextColor(hDC, _renderer.TextColor.Value);
          NativeMethods.SetBkColor(hDC,  _renderer.BackColor.Value);
          // The brush handle returned in the result is what the list box uses to fill its
          // background.
          m.Result = _renderer.BkgrdBrush.Handle; 
        }
      }
    #endregion

    #region Base class overrides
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
          _renderer = (IListBoxRenderer)value;
          base.Renderer = value;
        }
      }

      /// <summary>
      /// Releases the unmanaged resources used by the ComboLBox32Extender class
      /// and optionally releases the managed resources.
      /// </summary>
      /// <param name="disposing"><c>true</c> an REaleses
      /// both managed and unmanaged resources. Otherwise, <c>false</c> releases
      /// only unmanaged resources.</param>
      protected override void Dispose(bool disposing)
      {
        if(disposing && !IsDisposed)
        {
          // Only the reference is dropped here; the renderer is not disposed by this class.
          _renderer = null;
        }
        base.Dispose(disposing);
      }

      /// <summary>
      /// Initializes the control into the standalone mode.
      /// </summary>
      /// <param name="handle">The native window handle.</param>
      protected override void InitializeControl(IntPtr handle)
      {
        base.InitializeControl(handle);

	_style  = NativeHelper.GetWindowLongInt(handle, NativeMethods.GWL_STYLE);
	_exStyle = NativeHelper.GetWindowLongInt(handle, NativeMethods.GWL_EXSTYLE);
	  
	// The parent is told the handle of this list window through a posted message, so it handles
	// the message after this initialisation returns.
	NativeMethods.PostMessageW(
          NativeMethods.GetParent(handle), 
	  NativeMethods.WM_USER_COMBOCHILD,
	  handle, IntPtr.Zero);
      
	  //Is this a simple combo lbox?
	  _simple = ((_exStyle & NativeMethods.WS_EX_TOOLWINDOW) == 0);
	  // Only a visible list that is treated as simple gets its bounds computed here; any other
	  // list is just invalidated and waits for the bounds check posted by its first WM_PAINT.
	  if(_simple && NativeMethods.IsWindowVisible(handle))
	  {
	    UpdateBounds();
	  }
	  else
	  {
	    Invalidate();
	  }
      }

      /// <summary>
      /// Terminates the control client.
      /// </summary>
      /// <param name="handle">The native window handle.</param>
      protected override void RestoreControl(IntPtr handle)
      {
        base.RestoreControl(handle);
        UpdateBounds();
        Invalidate();
      }
      
      /// <summary>
      /// Calculates the non-client layout.
      /// </summary>
      /// <param name="layout">The layout to calculate.</param>
      protected override void OnNcCalcLayout(IScrollableControlLayout layout)
      {
        // The border width is chosen after the base layout: client or static edge styles use the
        // renderer's border size, WS_BORDER uses 1 pixel, and anything else uses 0.
        base.OnNcCalcLayout(layout);

        // Not a combobox, the listbox might have its own border style..
        if((_exStyle & (NativeMethods.WS_EX_CLIENTEDGE|NativeMethods.WS_EX_STATICEDGE)) != 0)
        {
          layout.BorderWidth = _renderer.BorderSize;
        }
        else if((_style & NativeMethods.WS_BORDER) != 0)
        {
          layout.BorderWidth = 1;
        }
        else
        {
          layout.BorderWidth = 0;
        }
      }

      /// <summary>
      /// Renders the non-client frame of the control.
      /// </summary>
      /// <param name="surface">The drawing surface a control data is written to.</param>
      /// <param name="bounds">The surface bounds.</param>
      /// <param name="region">The client region.</param>
      protected override void OnNcPaint(GDISurface surface, RectangleX bounds, IntPtr region)
      {
        if( (_exStyle & (NativeMethods.WS_EX_CLIENTEDGE|NativeMethods.WS_EX_STATICEDGE)) != 0)
        {
          // The non-client background is filled only when the border is thicker than 1 pixel,
          // since otherwise the border drawing itself covers the frame.
          if(Layout.BorderWidth > 1)
          {
            EraseNcBackground(surface, bounds, _renderer.BkgrdBrush);
          }
          _renderer.DrawBorder(surface, bounds, ListBoxStates.Normal);
        }
        else if((_style & NativeMethods.WS_BORDER) != 0)
        {
          surface.DrawRectangle(bounds, GDIColor.Black);
        }
        base.OnNcPaint(surface, bounds, region);
      }

      /// <summary>
      /// Scrolls the layout.
      /// </summary>
      /// <param name="scrollBar">The scrollBar layout.</param>
      protected override void OnScroll(IScrollBarLayout scrollBar)
      {
	//Ignore messages while we're scrolling, because
	//we are probably changing WS_VSCROLL or WS_HSCROLL
	if(!IsScrolling)
	{
	  // A bar is shown only when the page position lies in (0, Maximum] and the range is not
	  // empty. For example, Minimum 0, Maximum 0 always hides it, while Minimum 0, Maximum 100,
	  // PagePos 20 shows it.
	  bool  visible   = (scrollBar.PagePos > 0) && 
			     (scrollBar.PagePos <= scrollBar.Maximum) && 
			     (scrollBar.Minimum != scrollBar.Maximum);

	  if(visible != scrollBar.Visible)
	  {
	    scrollBar.Visible = visible;

	    // The matching WS_VSCROLL or WS_HSCROLL bit is set or cleared directly in the window
	    // style, and the bounds are then recomputed so the client area makes room for the bar or
	    // gives the space back.
	    int bar   = scrollBar.Type == ScrollBarType.Vertical? 
		       NativeMethods.WS_VSCROLL : NativeMethods.WS_HSCROLL;
	    
	    int style = NativeHelper.GetWindowLongInt(Handle, NativeMethods.GWL_STYLE);
	    if(visible)
	    {
	      style |= bar;
	    }
	    else
	    {
	      style &= ~bar;
	    }
	    NativeHelper.SetWindowLong(Handle, NativeMethods.GWL_STYLE, style);
	    UpdateBounds();
	  }
	} // if(...)
      }
      #endregion

      /// <summary>
      /// Gets a value indicating whether the control should capture the mouse input.
      /// </summary>
      protected override bool CaptureMouse
      {
        get
        {
	  // Only a list treated as simple captures mouse input.
	  return _simple;
        }
      }

  } // class ComboLBox32Extender
}
