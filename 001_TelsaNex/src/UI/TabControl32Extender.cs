/*
 * Repaints a native Win32 tab control through a pluggable tab renderer, with every tab drawn along
 * the top edge. Window messages are routed to handlers. The paint handler composes the background,
 * the pane and every tab into an off-screen surface taken from the renderer, then copies only the
 * invalid region to the screen. The focus and mouse handlers keep the state that painting reads.
 * Tab count, selection, rectangles and text are queried from the native control by message; the
 * display rectangle is cached until the window's size changes, and the text of the first 16 tabs
 * after its first query.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TelsaNex.Drawing;
using TelsaNex.UI.Interop;
using static TelsaNex.UI.Interop.NativeMethods;
using TelsaNex.VisualStyles;

namespace TelsaNex.UI
{
  internal sealed class TabControl32Extender : Win32ExtenderControl
  {
    private ITabControlRenderer _renderer;

    private PointX _padding;

    /// <summary>
    /// Last cursor position in client coordinates. It is (-1, -1) after the cursor leaves, which
    /// fails the non-negative check in WmPaint.
    /// </summary>
    private PointX _mousePos;

    private RectangleX _displayRect;

    private RectangleX _displayBounds;

    /// <summary>
    /// Text cache filled lazily by GetTabText, indexed by tab position, with 16 entries, so only
    /// indexes 0 through 15 can be cached.
    /// </summary>
    private string[] _tabText;

    private bool _hotTrack;

    private bool _focused;

    public TabControl32Extender (IntPtr hWnd) : base(hWnd)
    {
      _tabText = new string[MAX_TABCOUNT];
      // One pixel of inset on each side between a tab's rectangle and its text.
      _padding = new PointX(1, 1);
      _hotTrack = true;
    }

    protected override void WndProc (ref Message m)
    {
      switch (m.Msg)
      {
      case WM_PAINT:
        WmPaint(ref m);
        break;
      case WM_ERASEBKGND:
        WmEraseBkgrd(ref m);
        break;
      case WM_SETFOCUS:
        WmSetFocus(ref m);
        break;
      case WM_KILLFOCUS:
        WmKillFocus(ref m);
        break;
      case WM_MOUSEMOVE:
        WmMouseMove(ref m);
        break;
      case WM_MOUSELEAVE:
        WmMouseLeave(ref m);
        break;
      default:
        base.WndProc(ref m);
        break;
      }
    }

    private void WmPaint (ref Message m)
    {
      NativeMethods.PAINTSTRUCT ps;
      IntPtr hDC = NativeMethods.BeginPaint(m.HWnd, out ps);

      // The surface is sized to the whole window, but the clip and the final copy use only
      // rcPaint, so pixels outside the invalid area are left untouched.
      RectangleX paintRect = ps.rcPaint.ToRectangle();
      if (paintRect.IsValid)
      {
        RectangleX ctrlRect = m.HWnd.GetWindowRect();
        GDISurface surface = ((IRendererContext) _renderer).GetSurface(ctrlRect.Size);

        surface.SelectClip(paintRect);
        _renderer.EraseBackground(surface, ctrlRect, paintRect);

        RectangleX dispRect = GetDisplayRectangle();
        // The pane extends 4 pixels left, right and bottom and 2 pixels up past the display area
        // so that its border surrounds the page content. For example, a display area of (4, 24,
        // 196, 150) becomes (0, 22, 200, 154).
        _renderer.DrawPane(surface, new RectangleX(dispRect.Left - 4, dispRect.Top - 2, dispRect.Right + 4, dispRect.Bottom + 4),
          TabPaneStates.Normal, TabAlignment.Top);

        bool enabled = NativeMethods.IsWindowEnabled(m.HWnd);
        int sel = GetSelectedIndex();
        // Unselected tabs are drawn first, and those outside the invalid area are skipped. The
        // selected tab is drawn last so that its enlarged rectangle lies over its neighbours.
        for (int i = 0, cnt = GetTabCount(); i < cnt; i++)
        {
          RectangleX rect = GetTabRect(i);
          if (rect.IntersectsWith(paintRect) && sel != i)
          {
            TabItemStates state = TabItemStates.Normal;
            if (!enabled) 
            {
              state = TabItemStates.Disabled;
            }
            else if (_hotTrack && rect.Contains(_mousePos) && _mousePos.X >= 0 && _mousePos.Y >= 0)
            {
              state = TabItemStates.Hot;
            }

            DrawTab(surface, ctrlRect, rect, i, state);
          }
        }

        if (sel >= 0)
        {
          DrawTab(surface, ctrlRect, GetTabRect(sel), sel, TabItemStates.Selected);
        }

        surface.BitBlt(hDC, paintRect);
      }
      NativeMethods.EndPaint(m.HWnd, ref ps);

      m.Result = IntPtr.Zero;
    }

    private void WmEraseBkgrd (ref Message m)
    {
      // Reporting the background as already erased stops the default erase, because WmPaint fills
      // the background itself.
      m.Result = (IntPtr) 1;
    }

    private void WmSetFocus (ref Message m)
    {
      // Only the selected tab is invalidated, because the focus rectangle is drawn only on that
      // tab.
      base.WndProc(ref m);
      _focused = true;

      int sel = GetSelectedIndex();
      if (sel >= 0)
      {
        NativeMethods.RECT rect = NativeHelper.FromRectangle(GetTabRect(sel));
        NativeMethods.InvalidateRect(Handle, ref rect, false);
      }
    }

    private void WmKillFocus (ref Message m)
    {
      base.WndProc(ref m);
      _focused = false;

      int sel = GetSelectedIndex();
      if (sel >= 0)
      {
        NativeMethods.RECT rect = NativeHelper.FromRectangle(GetTabRect(sel));
        NativeMethods.InvalidateRect(Handle, ref rect, false);
      }
    }

    private void WmMouseMove (ref Message m)
    {
      base.WndProc(ref m);
      _mousePos = NativeHelper.MAKEPOINTS(m.LParam);
    }

    private void WmMouseLeave (ref Message m)
    {
      base.WndProc(ref m);
      _mousePos = new PointX(-1, -1);
    }

    public override object Renderer
    {
      get
      {
        return _renderer;
      }
      set
      {
        _renderer = (ITabControlRenderer) value;
        base.Renderer = value;
      }
    }

    protected override void Dispose (bool disposing)
    {
      if (disposing && !IsDisposed)
        _renderer = null;  
      base.Dispose(disposing);
    }

    protected override void InitializeControl (IntPtr handle)
    {
      base.InitializeControl(handle);
      _focused = (NativeMethods.GetFocus() == this.Handle);
    }

    private void DrawTab (GDISurface surface, RectangleX bounds, RectangleX tab, int index, TabItemStates state)
    {
      if (state != TabItemStates.Selected)
      {
        TabPart tabPart;
        // An unselected tab within 4 pixels of either window edge uses the edge part. In a
        // 200-pixel-wide control, a tab starting at x = 2 is a left-edge tab, and one ending at
        // 198 (past 196) is a right-edge tab.
        if (tab.X < TAB_BORDER_MARGIN)
          tabPart = TabPart.TopTabItemLeftEdge;
        else if (tab.Right > bounds.Width - TAB_BORDER_MARGIN)
          tabPart = TabPart.TopTabItemRightEdge;
        else
          tabPart = TabPart.TopTabItem;

        _renderer.DrawTab(surface, tab, tabPart, state, TabAlignment.Top);
      }
      else
      {
        // The selected tab grows 2 pixels on every side, so the edge test here needs an exact
        // match. A tab at x = 2 becomes x = 0 and counts as a left-edge tab.
        tab = new RectangleX(tab.Left - 2, tab.Top - 2, tab.Right + 2, tab.Bottom + 2);

        TabPart tabPart;
        if (tab.X == 0)
          tabPart = TabPart.TopTabItemLeftEdge;
        else if (tab.Right == bounds.Width)
          tabPart = TabPart.TopTabItemRightEdge;
        else
          tabPart = TabPart.TopTabItem;

        _renderer.DrawTab(surface, tab, tabPart, state, TabAlignment.Top);

        // Takes back the 2 extra vertical pixels so the selected tab's text sits at the same
        // height as the text in the other tabs.
        tab.Inflate(0, -2);
      }

      tab.Inflate(-_padding.X, -_padding.Y);

      string text = GetTabText(index);
      uint format = (uint) (DrawTextFlag.DT_CENTER | DrawTextFlag.DT_SINGLELINE | DrawTextFlag.DT_NOCLIP | DrawTextFlag.DT_END_ELLIPSIS);

      _renderer.DrawText(surface, text, tab, null, format);
      if (_focused && state == TabItemStates.Selected)
        _renderer.DrawFocusRectangle(surface, text, tab, null, format);
    }

    private RectangleX GetDisplayRectangle ()
    {
      // The window bounds are in screen coordinates. TCM_ADJUSTRECT with wParam 0 shrinks them in
      // place to the area where pages are shown.
      RectangleX bounds = NativeHelper.GetWindowBounds(Handle);
      if (!_displayRect.IsEmpty && bounds.Width == _displayBounds.Width && bounds.Height == _displayBounds.Height)
        return _displayRect;
      _displayBounds = bounds;
      NativeMethods.RECT dr = NativeHelper.FromRectangle(bounds);

      NativeMethods.SendMessageW(Handle, TCM_ADJUSTRECT, 0, ref dr);
      RectangleX dispRect = new RectangleX(dr.left, dr.top, dr.right, dr.bottom);

      //  convert display rectangle to client coordinates
      dispRect.X -= bounds.X;
      dispRect.Y -= bounds.Y;

      _displayRect = dispRect;
      return dispRect;
    }

    private int GetFocusedTab ()
    {
      return NativeMethods.SendMessageW(Handle, TCM_GETCURFOCUS, 0, 0);
    }

    private int GetSelectedIndex ()
    {
      return NativeMethods.SendMessageW(Handle, TCM_GETCURSEL, 0, 0);
    }

    private int GetTabCount ()
    {
      return NativeMethods.SendMessageW(Handle, TCM_GETITEMCOUNT, 0, 0);
    }

    private RectangleX GetTabRect (int index)
    {
      NativeMethods.RECT rect = new NativeMethods.RECT();
      NativeMethods.SendMessageW(Handle, TCM_GETITEMRECT, index, ref rect);

      return new RectangleX(rect.left, rect.top, rect.right, rect.bottom);
    }

    private string GetTabText (int index)
    {
      if (index < _tabText.Length && _tabText[index] != null)
        return _tabText[index];

      NativeMethods.TCITEM item = new NativeMethods.TCITEM();

      item.mask = TCIF_TEXT;	
      // A 64-character buffer of nulls is passed with a limit of 63, which leaves room for the
      // terminator.
      item.pszText = new string('\0', MAX_TEXTLENGTH);
      item.cchTextMax = MAX_TEXTLENGTH - 1;

      NativeMethods.SendMessageW(Handle, TCM_GETITEMW, index, ref item);
      if (index < _tabText.Length)
        _tabText[index] = item.pszText;

      return item.pszText;  
    }

    private const int TAB_BORDER_MARGIN = 4;
    private const int MAX_TEXTLENGTH = 64;
    private const int MAX_TABCOUNT = 16;
  }
}
