/*
 * Replaces the painting and mouse handling of a standard scrollable control's non-client area: its
 * scroll bars, size box and border. Scroll-bar API calls on the window reach the IScrollBarHandler
 * methods, which keep range, page and position in two layout objects. The mouse handlers turn
 * hovering, pressing and thumb dragging into WM_VSCROLL/WM_HSCROLL commands sent back to the
 * control. WM_NCCALCSIZE asks the layout for the client rectangle. WM_NCPAINT draws the frame
 * off-screen and copies only the margin strips to the window. InitializeControl must run before
 * any scroll call so the layouts start from the window's real state, and RestoreControl writes
 * that state back.
 */
using System;
using System.Drawing;
using TelsaNex.VisualStyles;
using TelsaNex.Drawing;
using System.Windows.Forms;
using TelsaNex.UI.Interop;
using System.Runtime.InteropServices;

namespace TelsaNex.UI
{
    abstract class ScrollableControlExtender : WinFormsExtenderControl, IScrollBarHandler
    {
        #region Fields

        /// <summary>
        /// SCROLLBAR_TIMER_ID is shared by SetTimer, KillTimer and the WM_TIMER check. A held arrow
        /// or track waits SCROLLBAR_MOUSE_DELAY ms (250) before it first repeats, then repeats
        /// every SCROLLBAR_MOUSE_REPEAT ms (60).
        /// </summary>
        private const int SCROLLBAR_TIMER_ID = 6503;
        private const int SCROLLBAR_MOUSE_DELAY = 250;
        private const int SCROLLBAR_MOUSE_REPEAT = 60;
        private const int SCROLLBAR_MAXIMUM_WIDTH = 64;
        private const int DEFAULT_BORDER_SIZE = 2;

        // DCX_WINDOW | DCX_CACHE | DCX_CLIPSIBLINGS
        private const uint DCX_NCFLAGS = NativeConstants.DCX_WINDOW | NativeConstants.DCX_CACHE | NativeConstants.DCX_CLIPSIBLINGS;
        private const uint SYSMENU_NOTIFY_MESSAGE = NativeMethods.SM_UPDATECAPTION;

        [Flags]
        internal enum ExtenderFlags
        {
            None = 0x00000000,
            Flag1 = 0x00000001,
            Flag2 = 0x00000002,
            Flag3 = 0x00000004,
            Flag4 = 0x00000008,
            Flag5 = 0x00000010,
        }

        Control _control;

        /// <summary>
        /// The renderer is cast to IRendererContext wherever an off-screen GDISurface is needed, so
        /// it must implement both interfaces.
        /// </summary>
        IScrollableControlRenderer _renderer;
        IScrollableControlLayout _layout;

        /// <summary>
        /// Both layouts come from the IScrollableControlLayout in the constructor and are the only
        /// store of scroll state while the hook is active.
        /// </summary>
        HScrollBarLayout _hsbLayout;
        VScrollBarLayout _vsbLayout;

        /// <summary>
        /// These two fields hold the bar and part under the mouse or being pressed. Mouse handlers,
        /// the repeat timer and RedrawScrollBar share them. NoWhere with a null bar means nothing
        /// is hot.
        /// </summary>
        IScrollBarLayout _scrollBarHit;
        ScrollBarHitCode _scrollHitCode;

        /// <summary>
        /// Buttons are tracked from the messages seen here, not read from the system, so a release
        /// outside the window leaves the bit set until a matching up message arrives.
        /// </summary>
        MouseButtons _mouseButtons;

        /// <summary>
        /// _scrollBarHook guards InitializeScrollBars so the native state is read and hooked once
        /// per handle. _captured lasts from a press on a bar until left button up. _redrawBars is
        /// lowered only inside ExecuteScrollCommand.
        /// </summary>
        bool _scrollBarHook;
        bool _mouseTrack;
        bool _scrolling;
        bool _captured;
        bool _redrawBars;
        bool _dragging;

        /// <summary>
        /// Holds the last code produced by WM_NCHITTEST.
        /// </summary>
        int _hitCode;

        /// <summary>
        /// Offset from the thumb's top-left corner to the point where it was grabbed, so the thumb
        /// keeps that offset under the cursor while dragging.
        /// </summary>
        PointX _dragPos;

        #endregion

        #region Constructors and Destructor

        /// <summary>
        /// Only links the layouts and copies the control's Enabled state into them. Range and
        /// visibility are read later, in InitializeScrollBars, once a handle exists.
        /// </summary>
        public ScrollableControlExtender(Control control, IScrollableControlLayout layout) : base(control)
        {
            _redrawBars = true;

            _control = control;
            _layout = layout;
            _dragging = false;

            //Scroll bar layout initialization
            bool active = _control.Enabled;

            _vsbLayout = layout.VScrollBar;
            _vsbLayout.Enabled = active;

            _hsbLayout = layout.HScrollBar;
            _hsbLayout.Enabled = active;
        }

        #endregion

        #region Public Methods

        public override void Refresh()
        {
            base.Refresh();

            // Non-client metrics are recalculated only while the extender is attached to the
            // window.
            if (this.IsExtended)
            {
                UpdateNCMetrics();
            }
        }

        public override object Renderer
        {
            get
            {
                return _renderer;
            }
            // A value that is not an IScrollableControlRenderer throws InvalidCastException before
            // the base setter runs, so both fields stay unchanged.
            set
            {
                _renderer = (IScrollableControlRenderer)value;
                base.Renderer = value;
            }
        }

        public override void Destroy()
        {
            // The scroll bars are unhooked before base teardown, and the flag is cleared so a
            // later InitializeScrollBars hooks again.
            HookManager.UnHookScrollBars(this);
            _scrollBarHook = false;
            base.Destroy();
        }

        #endregion

        #region IScrollbarHook Implementation

        /// <summary>
        /// Returning false for SB_CTL leaves separate scroll bar controls to normal processing. A
        /// bar counts as enabled only for ESB_ENABLE_BOTH. Disabling only one arrow
        /// (ESB_DISABLE_LEFT, for example) disables the whole bar.
        /// </summary>
        bool IScrollBarHandler.EnableScrollBar(IntPtr hWnd, int nBar, uint nFlags)
        {
            if (nBar == NativeMethods.SB_CTL)
            {
                // Scroll bar is not our responsibility.
                return false;
            }

            if (nBar == NativeMethods.SB_HORZ || nBar == NativeMethods.SB_BOTH)
            {
                _hsbLayout.Enabled = (nFlags == NativeMethods.ESB_ENABLE_BOTH ? true : false);
            }

            if (nBar == NativeMethods.SB_VERT || nBar == NativeMethods.SB_BOTH)
            {
                _vsbLayout.Enabled = (nFlags == NativeMethods.ESB_ENABLE_BOTH ? true : false);
            }

            return true;
        }

        /// <summary>
        /// SB_HORZ and SB_VERT always set visibility and force a metrics update. SB_BOTH changes a
        /// bar only when its visibility differs, so ShowScrollBar(SB_BOTH, true) with both bars
        /// already shown does no relayout.
        /// </summary>
        bool IScrollBarHandler.ShowScrollBar(IntPtr hWnd, int nBar, bool fShow)
        {
            if (nBar == NativeMethods.SB_CTL)
            {
                // Scroll bar is not our responsibility.
                return false;
            }

            bool redraw = false;

            if (nBar == NativeMethods.SB_HORZ || (nBar == NativeMethods.SB_BOTH && fShow != _hsbLayout.Visible))
            {
                _hsbLayout.Visible = fShow;
                redraw = true;
            }

            if (nBar == NativeMethods.SB_VERT || (nBar == NativeMethods.SB_BOTH && fShow != _vsbLayout.Visible))
            {
                _vsbLayout.Visible = fShow;
                redraw = true;
            }

            if (redraw)
            {
                // Showing or hiding a bar changes the client area, so the non-client size is
                // recalculated rather than just repainted.
                UpdateNCMetrics();
            }

            return true;
        }

        int IScrollBarHandler.SetScrollPos(IntPtr hWnd, int nBar, int nPos, bool fRedraw)
        {
            if (nBar == NativeMethods.SB_CTL)
            {
                // Scroll bar is not our responsibility.
                return 0;
            }

            IScrollBarLayout scrollBar;

            // Any bar other than SB_VERT, including SB_BOTH, is served by the horizontal layout.
            if (nBar == NativeMethods.SB_VERT)
            {
                scrollBar = _vsbLayout;
            }
            else
            {
                scrollBar = _hsbLayout;
            }

            // Only the position changes. Range and page are passed back unchanged, and the
            // layout's own clamping decides the returned Position.
            scrollBar.SetScrollInfo(scrollBar.Minimum, scrollBar.Maximum, nPos, scrollBar.Page);

            // Redraws the thumb area as Normal or Disabled from the control's state, not from the
            // bar's own Enabled flag.
            ScrollBarStates state = (_control.Enabled ? ScrollBarStates.Normal : ScrollBarStates.Disabled);

            if (fRedraw)
            {
                RedrawScrollBar(scrollBar, ScrollBarHitCode.Thumb, state);
            }

            return scrollBar.Position;
        }

        /// <summary>
        /// Answers from the layout, not the native bar. Only the fields requested in fMask are
        /// written. SIF_TRACKPOS reports the thumb's current position, which moves ahead of
        /// Position during a drag.
        /// </summary>
        bool IScrollBarHandler.GetScrollInfo(IntPtr hWnd, int nBar, ref SCROLLINFO lpsi)
        {
            if (nBar == NativeMethods.SB_CTL)
            {
                // Scroll bar is not our responsibility.
                return false;
            }

            IScrollBarLayout scrollBar;

            if (nBar == NativeMethods.SB_VERT)
            {
                scrollBar = _vsbLayout;
            }
            else
            {
                scrollBar = _hsbLayout;
            }

            if ((lpsi.fMask & (uint)ScrollInfoMask.SIF_POS) != 0)
            {
                lpsi.nPos = scrollBar.Position;
            }

            if ((lpsi.fMask & (uint)ScrollInfoMask.SIF_PAGE) != 0)
            {
                lpsi.nPage = scrollBar.Page;
            }

            if ((lpsi.fMask & (uint)ScrollInfoMask.SIF_TRACKPOS) != 0)
            {
                lpsi.nTrackPos = scrollBar.ThumbPosition;
            }

            if ((lpsi.fMask & (uint)ScrollInfoMask.SIF_RANGE) != 0)
            {
                lpsi.nMin = scrollBar.Minimum;
                lpsi.nMax = scrollBar.Maximum;
            }

            return true;
        }

        /// <summary>
        /// Unrequested fields keep the layout's current values. For example, with fMask = SIF_POS
        /// and nPos = 30, a bar of range 0..100 and page 10 becomes SetScrollInfo(0, 100, 30, 10).
        /// </summary>
        int IScrollBarHandler.SetScrollInfo(IntPtr hWnd, int nBar, ref SCROLLINFO lpsi, bool fRedraw)
        {
            if (nBar == NativeMethods.SB_CTL)
            {
                // Scroll bar is not our responsibility.
                return 0;
            }

            IScrollBarLayout scrollBar;

            if (nBar == NativeMethods.SB_VERT)
            {
                scrollBar = _vsbLayout;
            }
            else
            {
                scrollBar = _hsbLayout;
            }

            int pos = scrollBar.Position;
            int min = scrollBar.Minimum;
            int max = scrollBar.Maximum;
            int page = scrollBar.Page;

            if ((lpsi.fMask & (uint)ScrollInfoMask.SIF_POS) != 0)
            {
                pos = lpsi.nPos;
            }

            if ((lpsi.fMask & (uint)ScrollInfoMask.SIF_PAGE) != 0)
            {
                page = lpsi.nPage;
            }

            if ((lpsi.fMask & (uint)ScrollInfoMask.SIF_RANGE) != 0)
            {
                min = lpsi.nMin;
                max = lpsi.nMax;
            }

            scrollBar.SetScrollInfo(min, max, pos, page);

            // OnScroll runs after every update so subclasses can react to new scroll data before
            // repainting.
            OnScroll(scrollBar);

            ScrollBarStates state = (_control.Enabled ? ScrollBarStates.Normal : ScrollBarStates.Disabled);

            // Repainting follows _redrawBars, not fRedraw. While a thumb drag runs
            // ExecuteScrollCommand with redraw false, updates made by the control are not painted
            // here, and OnMouseMove paints the pressed thumb itself.
            if (_redrawBars)
            {
                RedrawScrollBar(scrollBar, ScrollBarHitCode.Thumb, state);
            }

            return scrollBar.Position;
        }

        #endregion
        
        #region Public Methods

        /// <summary>
        /// Converts a bar and part into the scroll message the control would get from a native
        /// scroll bar. _redrawBars and _scrolling are raised for the whole synchronous SendMessageW
        /// call, so SetScrollInfo calls made while the control handles it can see them, and both
        /// are reset at the end.
        /// </summary>
        public void ExecuteScrollCommand(IScrollBarLayout scrollBar, ScrollBarHitCode hitCode, bool redraw)
        {
            _redrawBars = redraw;
            _scrolling = true;

            switch (hitCode)
            {
                case ScrollBarHitCode.UpLeftArrow:
                    if (scrollBar.Type == ScrollBarType.Vertical)
                    {
                        NativeMethods.SendMessageW(Handle, (uint)WindowCommand.WM_VSCROLL, (int)HitCode.LineUp, IntPtr.Zero);
                    }
                    else
                    {
                        NativeMethods.SendMessageW(Handle, (uint)WindowCommand.WM_HSCROLL, (int)HitCode.LineUp, IntPtr.Zero);
                    }
                    break;
                case ScrollBarHitCode.DownRightArrow:
                    if (scrollBar.Type == ScrollBarType.Vertical)
                    {
                        NativeMethods.SendMessageW(Handle, (uint)WindowCommand.WM_VSCROLL, (int)HitCode.LineDown, IntPtr.Zero);
                    }
                    else
                    {
                        NativeMethods.SendMessageW(Handle, (uint)WindowCommand.WM_HSCROLL, (int)HitCode.LineDown, IntPtr.Zero);
                    }
                    break;
                case ScrollBarHitCode.UpLeftTrack:
                    if (scrollBar.Type == ScrollBarType.Vertical)
                    {
                        NativeMethods.SendMessageW(Handle, (uint)WindowCommand.WM_VSCROLL, (int)HitCode.PageUp, IntPtr.Zero);
                    }
                    else
                    {
                        NativeMethods.SendMessageW(Handle, (uint)WindowCommand.WM_HSCROLL, (int)HitCode.PageUp, IntPtr.Zero);
                    }
                    break;
                case ScrollBarHitCode.DownRightTrack:
                    if (scrollBar.Type == ScrollBarType.Vertical)
                    {
                        NativeMethods.SendMessageW(Handle, (uint)WindowCommand.WM_VSCROLL, (int)HitCode.PageDown, IntPtr.Zero);
                    }
                    else
                    {
                        NativeMethods.SendMessageW(Handle, (uint)WindowCommand.WM_HSCROLL, (int)HitCode.PageDown, IntPtr.Zero);
                    }
                    break;
                case ScrollBarHitCode.Thumb:
                    if (scrollBar.Type == ScrollBarType.Vertical)
                    {
                        if (!_dragging)
                        {
                            // The high word carries the thumb position. For ThumbPosition 120 the
                            // wParam is the code | (120 << 16), that is code + 7,864,320. While
                            // dragging, ThumbTrack is sent instead so the control follows without
                            // ending the operation.
                            NativeMethods.SendMessageW(Handle, (uint)WindowCommand.WM_VSCROLL, (int)HitCode.ThumbPosition | (scrollBar.ThumbPosition << 16), IntPtr.Zero);
                        }
                        else
                        {
                            NativeMethods.SendMessageW(Handle, (uint)WindowCommand.WM_VSCROLL, (int)HitCode.ThumbTrack | (scrollBar.ThumbPosition << 16), IntPtr.Zero);
                        }
                    }
                    else
                    {
                        if (!_dragging)
                        {
                            NativeMethods.SendMessageW(Handle, (uint)WindowCommand.WM_HSCROLL, (int)HitCode.ThumbPosition | (scrollBar.ThumbPosition << 16), IntPtr.Zero);
                        }
                        else
                        {
                            NativeMethods.SendMessageW(Handle, (uint)WindowCommand.WM_HSCROLL, (int)HitCode.ThumbTrack | (scrollBar.ThumbPosition << 16), IntPtr.Zero);
                        }
                    }
                    break;
            }

            // Arrow and track commands end with EndScroll, as native bars do after each step.
            // Thumb commands don't, so a drag stays a single operation.
            if (hitCode != ScrollBarHitCode.Thumb)
            {
                if (scrollBar.Type == ScrollBarType.Vertical)
                {
                    NativeMethods.SendMessageW(Handle, (uint)WindowCommand.WM_VSCROLL, (int)HitCode.EndScroll, IntPtr.Zero);
                }
                else
                {
                    NativeMethods.SendMessageW(Handle, (uint)WindowCommand.WM_HSCROLL, (int)HitCode.EndScroll, IntPtr.Zero);
                }
            }

            _redrawBars = true;
            _scrolling = false;
        }

        /// <summary>
        /// Visibility comes from the WS_VSCROLL and WS_HSCROLL style bits, not from the scroll
        /// info. The native state is read before HookScrollBars is called, so the layouts start
        /// from the window's own range, page and position.
        /// </summary>
        public void InitializeScrollBars()
        {
            if (!_scrollBarHook)
            {
                SCROLLINFO lpsi = new SCROLLINFO();
                // cbSize must be set once before GetScrollInfo. The same struct is then reused for
                // both bars with fMask set again each time.
                lpsi.cbSize = (uint)Marshal.SizeOf(typeof(SCROLLINFO));

                int style = NativeHelper.GetWindowLongInt(Handle, NativeMethods.GWL_STYLE);
                bool enable = _control.Enabled;

                //Initial vertical scroll bar state
                lpsi.fMask = (uint)ScrollInfoMask.SIF_RANGE | (uint)ScrollInfoMask.SIF_PAGE | (uint)ScrollInfoMask.SIF_POS | (uint)ScrollInfoMask.SIF_TRACKPOS;
                NativeMethods.GetScrollInfo(Handle, NativeMethods.SB_VERT, ref lpsi);
                _vsbLayout.SetScrollInfo(lpsi.nMin, lpsi.nMax, lpsi.nPos, lpsi.nPage);
                _vsbLayout.Visible = ((style & NativeMethods.WS_VSCROLL) == 0 ? false : true);
                _vsbLayout.Enabled = enable;

                //Initial horizontal scroll bar state
                lpsi.fMask = (uint)ScrollInfoMask.SIF_RANGE | (uint)ScrollInfoMask.SIF_PAGE | (uint)ScrollInfoMask.SIF_POS | (uint)ScrollInfoMask.SIF_TRACKPOS;
                NativeMethods.GetScrollInfo(Handle, NativeMethods.SB_HORZ, ref lpsi);
                _hsbLayout.SetScrollInfo(lpsi.nMin, lpsi.nMax, lpsi.nPos, lpsi.nPage);
                _hsbLayout.Visible = ((style & NativeMethods.WS_HSCROLL) == 0 ? false : true);
                _hsbLayout.Enabled = enable;

                //Keep track of scroll bar attributes.
                HookManager.HookScrollBars(this);
                _scrollBarHook = true;
            }
        }

        /// <summary>
        /// Unhooks first, so the following SetScrollInfo calls go to the native bars and hand back
        /// the range, page and position that were kept in the layouts. Hidden bars are not written,
        /// and nothing is written while the extender is being destroyed.
        /// </summary>
        protected void RestoreScrollbars()
        {
            SCROLLINFO lpsi = new SCROLLINFO();
            lpsi.cbSize = (uint)Marshal.SizeOf(typeof(SCROLLINFO));

            //Stop keeping track of scroll bar attributes.
            HookManager.UnHookScrollBars(this);
            _scrollBarHook = false;

            if (!this.IsDestroying)
            {
                if (_vsbLayout.Visible)
                {
                    lpsi.fMask = (uint)ScrollInfoMask.SIF_RANGE | (uint)ScrollInfoMask.SIF_PAGE | (uint)ScrollInfoMask.SIF_POS | (uint)ScrollInfoMask.SIF_TRACKPOS;
                    lpsi.nMin = _vsbLayout.Minimum;
                    lpsi.nMax = _vsbLayout.Maximum;
                    lpsi.nPage = _vsbLayout.Page;
                    lpsi.nPos = _vsbLayout.Position;
                    NativeMethods.SetScrollInfo(Handle, NativeMethods.SB_VERT, ref lpsi, false);
                }

                if (_hsbLayout.Visible)
                {
                    lpsi.fMask = (uint)ScrollInfoMask.SIF_RANGE | (uint)ScrollInfoMask.SIF_PAGE | (uint)ScrollInfoMask.SIF_POS | (uint)ScrollInfoMask.SIF_TRACKPOS;
                    lpsi.nMin = _hsbLayout.Minimum;
                    lpsi.nMax = _hsbLayout.Maximum;
                    lpsi.nPage = _hsbLayout.Page;
                    lpsi.nPos = _hsbLayout.Position; 
                    NativeMethods.SetScrollInfo(Handle, NativeMethods.SB_HORZ, ref lpsi, false);
                }
            }
        }

        #endregion

        #region Protected Methods and Event Handlers
        
        /// <summary>
        /// Handled messages are not all passed on: some handlers call base first, some only in
        /// certain cases and some never. Anything not listed goes straight to the base procedure.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            switch ((WindowCommand)m.Msg)
            {
                case WindowCommand.WM_NCPAINT:
                    WmNcPaint(ref m);
                    break;
                case WindowCommand.WM_NCCALCSIZE:
                    WmNcCalcSize(ref m);
                    break;
                case WindowCommand.WM_TIMER:
                    WmTimer(ref m);
                    break;
                case WindowCommand.WM_NCHITTEST:
                    WmNcHitTest(ref m);
                    break;
                case WindowCommand.WM_MOUSEMOVE:
                    WmMouseMove(ref m);
                    break;
                case WindowCommand.WM_ENABLE:
                    WmEnable(ref m);
                    break;
                case WindowCommand.WM_LBUTTONDOWN:
                    WmLButtonDown(ref m);
                    break;
                case WindowCommand.WM_LBUTTONUP:
                    WmLButtonUp(ref m);
                    break;
                case WindowCommand.WM_NCMOUSEMOVE:
                    WmNcMouseMove(ref m);
                    break;
                case WindowCommand.WM_NCLBUTTONUP:
                    WmNcLButtonUp(ref m);
                    break;
                case WindowCommand.WM_NCLBUTTONDOWN:
                    WmNcLButtonDown(ref m);
                    break;
                // A double-click is treated as another press, so quick repeated clicks on an arrow
                // each scroll.
                case WindowCommand.WM_NCLBUTTONDBLCLK:
                    WmNcLButtonDown(ref m);
                    break;
                case WindowCommand.WM_NCRBUTTONUP:
                    WmNcRButtonUp(ref m);
                    break;
                case WindowCommand.WM_NCRBUTTONDOWN:
                    WmNcRButtonDown(ref m);
                    break;
                case WindowCommand.WM_NCMOUSELEAVE:
                    WmNcMouseLeave(ref m);
                    break;
                case WindowCommand.WM_PRINT:
                    WmPrint(ref m);
                    break;
                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        /// <summary>
        /// The base procedure prints the window first. When PRF_NONCLIENT is requested, the themed
        /// frame is then drawn into the caller's DC with the client rectangle clipped out, so the
        /// printed client content stays.
        /// </summary>
        void WmPrint(ref Message m)
        {
            base.WndProc(ref m);

            int flags = NativeHelper.TOINT32(m.LParam);

            if ((flags & NativeMethods.PRF_NONCLIENT) != 0)
            {
                IntPtr hDC = m.WParam;
                RectangleX rc = NativeHelper.GetWindowRect(m.HWnd);
                // The surface is sized to the whole window rectangle because the frame is drawn in
                // window coordinates.
                GDISurface surface = ((IRendererContext)_renderer).GetSurface(rc.Size);

                surface.Attach(hDC);
                surface.ExcludeClip(_layout.ClientRectangle);

                OnNcPaint(surface, rc, IntPtr.Zero);

                surface.ResetClip();
                surface.Detach(hDC);
            }
        }

        void WmNcPaint(ref Message m)
        {
            RectangleX bounds = NativeHelper.GetWindowBounds(m.HWnd);
            RectangleX rcClient = NativeHelper.GetClientBounds(m.HWnd);
            PointX origin = bounds.Location;

            // When the window and client bounds match there is no frame to paint, so default
            // processing handles it.
            if (bounds == rcClient)
            {
                DefWndProc(ref m);
                return;
            }

            IntPtr rgn = IntPtr.Zero;
            IntPtr hDC = NativeMethods.GetDCEx(m.HWnd, IntPtr.Zero, DCX_NCFLAGS);
            GDISurface surface = ((IRendererContext)_renderer).GetSurface(bounds.Size);

            // For a partial update, the region in wParam is in screen coordinates. It is copied so
            // the system's region is left alone, then shifted by the window origin: with the
            // window at (100,50), a region starting at (110,60) becomes (10,10).
            if (NativeHelper.TOINT32(m.WParam) != (int)SpecialRegion.Whole)
            {
                rgn = NativeMethods.CreateRectRgn(0, 0, 0, 0);
                NativeMethods.CombineRgn(rgn, m.WParam, IntPtr.Zero, NativeMethods.RGN_COPY);
                NativeMethods.OffsetRgn(rgn, -origin.X, -origin.Y);
                NativeMethods.SelectClipRgn(hDC, rgn);
 
                surface.SelectClip(rgn);
            }

            // The frame is drawn with the window's top-left corner at (0,0), matching the window
            // DC.
            bounds.Offset(-origin.X, -origin.Y);
            OnNcPaint(surface, bounds, IntPtr.Zero);

            Margins margins = _layout.ClientMargins;

            // Only four margin strips are copied: the full-width top, the left and right sides
            // between the top and bottom margins, and the full-width bottom. The client area on
            // the screen is never overwritten.
            surface.BitBlt(hDC, new RectangleX(bounds.Left, bounds.Top, bounds.Right, bounds.Top + margins.Top));
            surface.BitBlt(hDC, new RectangleX(bounds.Left, bounds.Top + margins.Top, bounds.Left + margins.Left, bounds.Bottom - margins.Bottom));
            surface.BitBlt(hDC, new RectangleX(bounds.Right - margins.Right, bounds.Top + margins.Top, bounds.Right, bounds.Bottom - margins.Bottom));
            surface.BitBlt(hDC, new RectangleX(bounds.Left, bounds.Bottom - margins.Bottom, bounds.Right, bounds.Bottom));

            NativeMethods.SelectClipRgn(hDC, IntPtr.Zero);
            NativeMethods.ReleaseDC(m.HWnd, hDC);

            if (rgn != IntPtr.Zero)
            {
                NativeMethods.DeleteObject(rgn);
            }

            // The overlay gets bounds shifted back to screen coordinates so they match rcClient.
            if (this.DesignOverlay != null)
            {
                bounds.Offset(origin.X, origin.Y);
                this.DesignOverlay.InvalidateOverlays(bounds, rcClient);
            }

            m.Result = IntPtr.Zero;
        }

        /// <summary>
        /// The first rectangle holds the proposed window rectangle in parent coordinates. The
        /// layout works on a zero-origin copy, and the result is shifted back. For example, a
        /// window at (100,50) sized 200x100 whose layout gives a client at (2,2) ends with the
        /// client at (102,52).
        /// </summary>
        void WmNcCalcSize(ref Message m)
        {
            NativeMethods.NCCALCSIZE_PARAMS ncsize = new NativeMethods.NCCALCSIZE_PARAMS();

            // With wParam false, lParam points to a single rectangle in parent coordinates, which
            // stands for rgrc1.
            bool singleRect = m.WParam == IntPtr.Zero;
            if (singleRect)
                ncsize.rgrc1 = (NativeMethods.RECT)Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.RECT));
            else
                ncsize = (NativeMethods.NCCALCSIZE_PARAMS)Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.NCCALCSIZE_PARAMS));

            RectangleX rect = NativeHelper.ToRectangle(ncsize.rgrc1);
            RectangleX window = new RectangleX(rect.Width, rect.Height);
            RectangleX client = window;

            OnNcCalcSize(window, ref client);

            client.Offset(rect.X, rect.Y);
            ncsize.rgrc1 = NativeHelper.FromRectangle(client);

            if (singleRect)
            {
                Marshal.StructureToPtr(ncsize.rgrc1, m.LParam, false);
                m.Result = IntPtr.Zero;
                return;
            }
            Marshal.StructureToPtr(ncsize, m.LParam, false);

            // The result flags are returned instead of default processing, so the system keeps the
            // client rectangle written above.
            m.Result = new IntPtr(NativeConstants.WVR_VALIDRECTS | NativeConstants.WVR_REDRAW);
        }

        void WmTimer(ref Message m)
        {
            int idEvent = NativeHelper.TOINT32(m.WParam);

            if (SCROLLBAR_TIMER_ID == idEvent)
            {
                // The repeat stops as soon as left button up has cleared the tracked bit, even if
                // this tick came before the up message was handled.
                if ((_mouseButtons & MouseButtons.Left) == 0)
                {
                    NativeMethods.KillTimer(m.HWnd, new UIntPtr(SCROLLBAR_TIMER_ID));
                    return;
                }

                //Reduce the scroll buttons' initial delay.
                NativeMethods.SetTimer(m.HWnd, new UIntPtr(SCROLLBAR_TIMER_ID), SCROLLBAR_MOUSE_REPEAT, IntPtr.Zero);

                // _scrollBarHit can be cleared by a mouse move off the bars, and then ticks do
                // nothing while the timer runs.
                if (_scrollBarHit != null)
                {
                    ExecuteScrollCommand(_scrollBarHit, _scrollHitCode, true);
                }
            }
            else
            {
                base.WndProc(ref m);                
            }
        }

        /// <summary>
        /// The screen point is converted before hit testing. Client hits go to default processing
        /// so the control behaves as usual. Any other code is returned directly, and the system
        /// then sends non-client mouse messages carrying it in wParam.
        /// </summary>
        void WmNcHitTest(ref Message m)
        {
            PointX pt = NativeHelper.DeviceToLogical(m.HWnd, NativeHelper.MAKEPOINTS(m.LParam));
            this.OnNcHitTest(pt, out _hitCode);

            if (_hitCode == (int)HitCode.Client)
            {
                DefWndProc(ref m);
                return;
            }

            m.Result = new IntPtr(_hitCode);
        }

        void WmNcMouseMove(ref Message m)
        {
            PointX pt = NativeHelper.DeviceToLogical(m.HWnd, m.LParam);
            int hitTest = NativeHelper.TOINT32(m.WParam);

            // A zero code (HTNOWHERE) is hit-tested again against the layout, so a move reported
            // without a useful code still finds a bar.
            if (hitTest == NativeConstants.HTNOWHERE)
            {
                hitTest = _layout.HitTest(pt);
            }

            // TrackMouseEvent with TME_NONCLIENT | TME_LEAVE is requested once per entry.
            // WM_NCMOUSELEAVE then clears _mouseTrack so the next move counts as a new entry.
            if (!_mouseTrack)
            {
                OnNcMouseEnter(pt, _mouseButtons, hitTest);
                TrackMouseEvent((uint)NativeMethods.TME_NONCLIENT | (uint)NativeMethods.TME_LEAVE);
                _mouseTrack = true;
            }

            OnNcMouseMove(pt, _mouseButtons, hitTest);
        }

        void WmNcLButtonDown(ref Message m)
        {
            PointX pt = NativeHelper.DeviceToLogical(m.HWnd, m.LParam);
            int hitTest = NativeHelper.TOINT32(m.WParam);

            if (hitTest == NativeConstants.HTNOWHERE)
            {
                hitTest = _layout.HitTest(pt);
            }

            _mouseButtons |= MouseButtons.Left;

            // Caption and border presses go to the base procedure so the system can move or resize
            // the window. Other presses are handled only here, so the native scroll bar never sees
            // them.
            if (hitTest == (int)HitCode.Caption || hitTest == (int)HitCode.Border)
            {
                //Dragging can't be ignored
                base.WndProc(ref m);
                return;
            }

            OnNcMouseDown(pt, MouseButtons.Left, hitTest);
        }

        void WmNcLButtonUp(ref Message m)
        {
            PointX pt = NativeHelper.DeviceToLogical(m.HWnd, m.LParam);
            int hitTest = NativeHelper.TOINT32(m.WParam);

            // Unlike the down handlers, a zero hit code is not hit-tested again here.
            _mouseButtons &= ~MouseButtons.Left;

            OnNcMouseUp(pt, MouseButtons.Left, hitTest);
        }

        void WmNcRButtonDown(ref Message m)
        {
            PointX pt = NativeHelper.DeviceToLogical(m.HWnd, m.LParam);
            int hitTest = NativeHelper.TOINT32(m.WParam);

            if (hitTest == NativeConstants.HTNOWHERE)
            {
                hitTest = _layout.HitTest(pt);
            }

            _mouseButtons |= MouseButtons.Right;

            // A system-menu right click posts SYSMENU_NOTIFY_MESSAGE with wParam 1 before default
            // processing, which can enter the menu's modal loop.
            if (hitTest == (int)HitCode.SysMenu)
            {
                NativeMethods.PostMessageW(Handle, SYSMENU_NOTIFY_MESSAGE, 1, IntPtr.Zero);
                base.WndProc(ref m);
                return;
            }

            OnNcMouseDown(pt, MouseButtons.Right, hitTest);
        }

        void WmNcRButtonUp(ref Message m)
        {
            PointX pt = NativeHelper.DeviceToLogical(m.HWnd, m.LParam);
            int hitTest = NativeHelper.TOINT32(m.WParam);

            _mouseButtons &= ~MouseButtons.Right;

            if (hitTest == (int)HitCode.SysMenu)
            {
                base.WndProc(ref m);
                return;
            }

            OnNcMouseUp(pt, MouseButtons.Right, hitTest);
        }

        void WmNcMouseLeave(ref Message m)
        {
            _mouseTrack = false;
            this.OnNcMouseLeave();
        }

        void WmEnable(ref Message m)
        {
            // The base procedure handles enabling first. Both bars then follow wParam, and the
            // whole frame is repainted in the new state.
            base.WndProc(ref m);

            bool enabled = (m.WParam != IntPtr.Zero ? true : false);

            _vsbLayout.Enabled = enabled;
            _hsbLayout.Enabled = enabled;

            RedrawFrame();
        }

        void WmMouseMove(ref Message m)
        {
            // While a scroll bar press is captured, moves are kept from the control so it doesn't
            // act on them during a thumb drag.
            if (!_captured)
            {
                base.WndProc(ref m);
            }

            // The point is used as the message gives it, in client coordinates, with no
            // DeviceToLogical conversion.
            PointX loc = NativeHelper.MAKEPOINTS(m.LParam);
            OnMouseMove(loc, _mouseButtons);
        }

        void WmLButtonDown(ref Message m)
        {
            // With ReflectMouseKeys true, the default, the control sees button messages even while
            // captured. Subclasses that override it to false hide them during a press.
            if (this.ReflectMouseKeys || !_captured)
            {
                base.WndProc(ref m);
            }

            PointX loc = NativeHelper.MAKEPOINTS(m.LParam);

            _mouseButtons |= MouseButtons.Left;

            OnMouseDown(loc, MouseButtons.Left);
        }

        void WmLButtonUp(ref Message m)
        {
            if (this.ReflectMouseKeys || !_captured)
            {
                base.WndProc(ref m);
            }

            PointX loc = NativeHelper.MAKEPOINTS(m.LParam);

            _mouseButtons &= ~MouseButtons.Left;

            OnMouseUp(loc, MouseButtons.Left);
        }

        protected override void Dispose(bool disposing)
        {
            // Scroll bars are unhooked only when a handle exists. References are dropped so
            // handlers running after dispose can't reach the old control or renderer.
            if (disposing && !IsDisposed)
            {
                if (_control.IsHandleCreated)
                {
                    HookManager.UnHookScrollBars(this);
                }

                _control = null;
                _renderer = null;

                _hsbLayout = null;
                _vsbLayout = null;
            }
            base.Dispose(disposing);
        }

        protected override void InitializeControl(IntPtr handle)
        {
            // Base initialization runs first, so Handle is valid when the scroll state is read and
            // hooked.
            base.InitializeControl(handle);
            this.InitializeScrollBars();
        }

        protected override void RestoreControl(IntPtr handle)
        {
            base.RestoreControl(handle);
            this.RestoreScrollbars();
        }

        protected override void OnHandleDestroyed()
        {
            base.OnHandleDestroyed();

            // The hook ends with the handle, so clearing the flag lets InitializeScrollBars read
            // and hook again for a new handle.
            _scrollBarHook = false;
        }

        /// <summary>
        /// Each visible bar is drawn as five parts, all in Normal or Disabled state. The size box
        /// is drawn only when the layout gives it a non-empty rectangle. It uses RightAlign when it
        /// sits in the form's corner.
        /// </summary>
        protected virtual void OnNcPaint(GDISurface surface, RectangleX bounds, IntPtr region)
        {
            if (_vsbLayout.Visible)
            {
                ScrollBarStates state = (_vsbLayout.Enabled ? ScrollBarStates.Normal : ScrollBarStates.Disabled);

                _renderer.DrawVerticalScrollBar(surface, _vsbLayout.UpLeftArrow, ScrollBarPart.UpLeftArrow, state);
                _renderer.DrawVerticalScrollBar(surface, _vsbLayout.DownRightArrow, ScrollBarPart.DownRightArrow, state);
                _renderer.DrawVerticalScrollBar(surface, _vsbLayout.UpLeftTrack, ScrollBarPart.UpLeftTrack, state);
                _renderer.DrawVerticalScrollBar(surface, _vsbLayout.DownRightTrack, ScrollBarPart.DownRightTrack, state);
                _renderer.DrawVerticalScrollBar(surface, _vsbLayout.Thumb, ScrollBarPart.Thumb, state);
            }

            if (_hsbLayout.Visible)
            {
                ScrollBarStates state = (_hsbLayout.Enabled ? ScrollBarStates.Normal : ScrollBarStates.Disabled);

                _renderer.DrawHorizontalScrollBar(surface, _hsbLayout.UpLeftArrow, ScrollBarPart.UpLeftArrow, state);
                _renderer.DrawHorizontalScrollBar(surface, _hsbLayout.DownRightArrow, ScrollBarPart.DownRightArrow, state);
                _renderer.DrawHorizontalScrollBar(surface, _hsbLayout.UpLeftTrack, ScrollBarPart.UpLeftTrack, state);
                _renderer.DrawHorizontalScrollBar(surface, _hsbLayout.DownRightTrack, ScrollBarPart.DownRightTrack, state);
                _renderer.DrawHorizontalScrollBar(surface, _hsbLayout.Thumb, ScrollBarPart.Thumb, state);
            }

            if (!_layout.SizeBox.IsEmpty)
            {
                if (this.SizeBoxVisible)
                {
                    _renderer.DrawSizeBox(surface, _layout.SizeBox, SizeBoxStyle.RightAlign);
                }
                else
                {
                    _renderer.DrawSizeBox(surface, _layout.SizeBox);
                }
            }
        }

        protected virtual void OnNcCalcSize(RectangleX bounds, ref RectangleX client)
        {
            // Renderer sizes are copied into the layout before PerformLayout, so bar widths and
            // the client rectangle use the current theme.
            this.OnNcCalcLayout(_layout);
            _layout.PerformLayout(bounds);

            client = _layout.ClientRectangle;
        }

        protected virtual void OnNcCalcLayout(IScrollableControlLayout layout)
        {
            layout.VerticalScrollBarWidth = _renderer.VerticalScrollBarWidth;
            layout.HorizontalScrollBarHeight = _renderer.HorizontalScrollBarHeight;
        }

        /// <summary>
        /// Subclasses can override to report caption, border or system-menu codes. The base only
        /// asks the layout.
        /// </summary>
        protected virtual void OnNcHitTest(PointX mouse, out int hitCode)
        {
            hitCode = _layout.HitTest(mouse);
        }
        
        protected virtual void OnMouseMove(PointX mouse, MouseButtons buttons)
        {
            // A drag runs only while captured, with exactly the left button tracked and the press
            // on the thumb. The thumb moves to the cursor minus the grab offset: grabbed 10 px
            // below its top, a cursor at y = 90 puts the thumb at y = 80.
            if (_captured && (_mouseButtons == MouseButtons.Left) && (_scrollHitCode == ScrollBarHitCode.Thumb))
            {
                _dragging = true;

                _scrollBarHit.ScrollThumb(mouse - (Size)_dragPos);
                // Redraw is off while the control handles ThumbTrack. The pressed thumb is then
                // painted once here at its new place.
                ExecuteScrollCommand(_scrollBarHit, ScrollBarHitCode.Thumb, false);
                RedrawScrollBar(_scrollBarHit, ScrollBarHitCode.Thumb, ScrollBarStates.Pressed);
            }
        }

        protected virtual void OnMouseDown(PointX mouse, MouseButtons buttons)
        {
        }

        /// <summary>
        /// Ends any press begun in OnNcMouseDown. _dragging is cleared before the final Thumb
        /// command, so that command sends ThumbPosition with redraw on and commits the position the
        /// drag reached.
        /// </summary>
        protected virtual void OnMouseUp(PointX mouse, MouseButtons buttons)
        {
            if (_captured && buttons == MouseButtons.Left)
            {
                RedrawScrollBar(_scrollBarHit, _scrollHitCode, ScrollBarStates.Hot);

                _captured = false;
                _dragging = false;
                _dragPos = PointX.Empty;

                if (this.CaptureMouse)
                {
                    NativeMethods.ReleaseCapture();
                }

                if (_scrollHitCode == ScrollBarHitCode.Thumb)
                {
                    ExecuteScrollCommand(_scrollBarHit, ScrollBarHitCode.Thumb, true);
                }
            }
        }

        /// <summary>
        /// Picks the bar under the cursor. Leaving both bars resets the old hot part to Normal and
        /// forgets it. Hot tracking changes only when no button is tracked, so a pressed part stays
        /// pressed while the mouse moves.
        /// </summary>
        protected virtual void OnNcMouseMove(PointX mouse, MouseButtons buttons, int hitCode)
        {
            if (hitCode == (int)HitCode.VerticalScrollBar)
            {
                _scrollBarHit = _vsbLayout;
            }
            else if (hitCode == (int)HitCode.HorizontalScrollBar)
            {
                _scrollBarHit = _hsbLayout;
            }
            else
            {
                if (_scrollBarHit != null)
                {
                    RedrawScrollBar(_scrollBarHit, _scrollHitCode, ScrollBarStates.Normal);
                    _scrollBarHit = null;
                    _scrollHitCode = ScrollBarHitCode.NoWhere;
                }

                return;
            }

            if (buttons == MouseButtons.None)
            {
                ScrollBarHitCode code = _scrollBarHit.HitTest(mouse);

                // The previous part is painted Normal before the new one turns Hot.
                // RedrawScrollBar skips NoWhere, so the first hover paints only once.
                if (code != _scrollHitCode)
                {
                    RedrawScrollBar(_scrollBarHit, _scrollHitCode, ScrollBarStates.Normal);
                    RedrawScrollBar(_scrollBarHit, code, ScrollBarStates.Hot);

                    _scrollHitCode = code;
                }
            }
        }

        /// <summary>
        /// Only a left press on a bar acts. It paints the part Pressed, runs one command at once,
        /// records the grab offset and captures the mouse. Arrow and track presses also start the
        /// repeat timer with the longer first delay.
        /// </summary>
        protected virtual void OnNcMouseDown(PointX mouse, MouseButtons buttons, int hitCode)
        {
            if (buttons == MouseButtons.Left)
            {
                if (hitCode == (int)HitCode.VerticalScrollBar)
                {
                    _scrollBarHit = _vsbLayout;
                }
                else if (hitCode == (int)HitCode.HorizontalScrollBar)
                {
                    _scrollBarHit = _hsbLayout;
                }
                else
                {
                    _scrollBarHit = null;
                }

                if (_scrollBarHit != null)
                {
                    _scrollHitCode = _scrollBarHit.HitTest(mouse);
                    RedrawScrollBar(_scrollBarHit, _scrollHitCode, ScrollBarStates.Pressed);

                    // A press on the thumb sends ThumbPosition at the current thumb position,
                    // because _dragging is still false.
                    ExecuteScrollCommand(_scrollBarHit, _scrollHitCode, true);

                    _dragPos = mouse - (Size)_scrollBarHit.Thumb.Location;
                    _captured = true;

                    if (this.CaptureMouse)
                    {
                        NativeMethods.SetCapture(Handle);
                    }

                    if (_scrollHitCode != ScrollBarHitCode.Thumb)
                    {
                        NativeMethods.SetTimer(Handle, new UIntPtr(SCROLLBAR_TIMER_ID), SCROLLBAR_MOUSE_DELAY, IntPtr.Zero);
                    }
                }
            }
        }

        protected virtual void OnNcMouseUp(PointX mouse, MouseButtons buttons, int hitCode)
        {
        }

        protected virtual void OnNcMouseEnter(PointX mouse, MouseButtons buttons, int hitCode)
        {
        }

        protected virtual void OnNcMouseLeave()
        {
            // While captured, the hot part and code are kept so the timer and drag keep working
            // after the cursor leaves the frame.
            if (!_captured)
            {
                if (_scrollBarHit != null)
                {
                    RedrawScrollBar(_scrollBarHit, _scrollHitCode, ScrollBarStates.Normal);
                }

                _scrollHitCode = ScrollBarHitCode.NoWhere;
            }
        }

        protected virtual void OnScroll(IScrollBarLayout scrollBar)
        { }

        /// <summary>
        /// Fills a fixed border two pixels wide as four strips, with the same layout as the strips
        /// copied in WmNcPaint. The layout's real client margins are not used.
        /// </summary>
        protected void EraseNcBackground(GDISurface surface, RectangleX bounds, GDIBrush brush)
        {
            Margins margins = new Margins(DEFAULT_BORDER_SIZE);

            surface.FillRectangle(new RectangleX(bounds.Left, bounds.Top, bounds.Right, bounds.Top + margins.Top), brush);
            surface.FillRectangle(new RectangleX(bounds.Left, bounds.Top + margins.Top, bounds.Left + margins.Left, bounds.Bottom - margins.Bottom), brush);
            surface.FillRectangle(new RectangleX(bounds.Right - margins.Right, bounds.Top + margins.Top, bounds.Right, bounds.Bottom - margins.Bottom), brush);
            surface.FillRectangle(new RectangleX(bounds.Left, bounds.Bottom - margins.Bottom, bounds.Right, bounds.Bottom), brush);
        }

        #endregion

        #region Private Utility Methods

        /// <summary>
        /// Repaints one part on the window DC. A disabled or hidden bar, or NoWhere, draws nothing.
        /// Thumb and track hits redraw the whole track, both halves and the thumb, because the
        /// thumb moves across it. Only the rectangle left in window is copied, and a code with no
        /// case leaves it as the full window bounds.
        /// </summary>
        void RedrawScrollBar(IScrollBarLayout scrollBar, ScrollBarHitCode hitCode, ScrollBarStates state)
        {
            if (hitCode == ScrollBarHitCode.NoWhere || !scrollBar.Enabled || !scrollBar.Visible)
            {
                return;
            }

            IntPtr hDC = NativeMethods.GetDCEx(Handle, IntPtr.Zero, DCX_NCFLAGS);
            RectangleX window = NativeHelper.GetWindowBounds(this.Handle);
            GDISurface surface = ((IRendererContext)_renderer).GetSurface(window.Size);

            if (scrollBar.Type == ScrollBarType.Vertical)
            {
                switch (hitCode)
                {
                    case ScrollBarHitCode.UpLeftArrow:
                        window = _vsbLayout.UpLeftArrow;
                        _renderer.DrawVerticalScrollBar(surface, window, ScrollBarPart.UpLeftArrow, state);
                        break;
                    case ScrollBarHitCode.DownRightArrow:
                        window = _vsbLayout.DownRightArrow;
                        _renderer.DrawVerticalScrollBar(surface, window, ScrollBarPart.DownRightArrow, state);
                        break;
                    case ScrollBarHitCode.Thumb:
                        window = _vsbLayout.Track;
                        _renderer.DrawVerticalScrollBar(surface, _vsbLayout.UpLeftTrack, ScrollBarPart.UpLeftTrack, ScrollBarStates.Normal);
                        _renderer.DrawVerticalScrollBar(surface, _vsbLayout.DownRightTrack, ScrollBarPart.DownRightTrack, ScrollBarStates.Normal);
                        _renderer.DrawVerticalScrollBar(surface, _vsbLayout.Thumb, ScrollBarPart.Thumb, state);
                        break;
                    case ScrollBarHitCode.UpLeftTrack:
                    case ScrollBarHitCode.DownRightTrack:
                        window = _vsbLayout.Track;
                        _renderer.DrawVerticalScrollBar(surface, _vsbLayout.UpLeftTrack, ScrollBarPart.UpLeftTrack, state);
                        _renderer.DrawVerticalScrollBar(surface, _vsbLayout.DownRightTrack, ScrollBarPart.DownRightTrack, state);
                        _renderer.DrawVerticalScrollBar(surface, _vsbLayout.Thumb, ScrollBarPart.Thumb, ScrollBarStates.Normal);
                        break;
                }
            }
            else
            {
                switch (hitCode)
                {
                    case ScrollBarHitCode.UpLeftArrow:
                        window = _hsbLayout.UpLeftArrow;
                        _renderer.DrawHorizontalScrollBar(surface, window, ScrollBarPart.UpLeftArrow, state);
                        break;
                    case ScrollBarHitCode.DownRightArrow:
                        window = _hsbLayout.DownRightArrow;
                        _renderer.DrawHorizontalScrollBar(surface, window, ScrollBarPart.DownRightArrow, state);
                        break;
                    case ScrollBarHitCode.Thumb:
                        window = _hsbLayout.Track;
                        _renderer.DrawHorizontalScrollBar(surface, _hsbLayout.UpLeftTrack, ScrollBarPart.UpLeftTrack, ScrollBarStates.Normal);
                        _renderer.DrawHorizontalScrollBar(surface, _hsbLayout.DownRightTrack, ScrollBarPart.DownRightTrack, ScrollBarStates.Normal);
                        _renderer.DrawHorizontalScrollBar(surface, _hsbLayout.Thumb, ScrollBarPart.Thumb, state);
                        break;
                    case ScrollBarHitCode.UpLeftTrack:
                    case ScrollBarHitCode.DownRightTrack:
                        window = _hsbLayout.Track;
                        _renderer.DrawHorizontalScrollBar(surface, _hsbLayout.UpLeftTrack, ScrollBarPart.UpLeftTrack, state);
                        _renderer.DrawHorizontalScrollBar(surface, _hsbLayout.DownRightTrack, ScrollBarPart.DownRightTrack, state);
                        _renderer.DrawHorizontalScrollBar(surface, _hsbLayout.Thumb, ScrollBarPart.Thumb, ScrollBarStates.Normal);
                        break;
                }
            }

            surface.BitBlt(hDC, window);
            NativeMethods.ReleaseDC(Handle, hDC);
        }

        /// <summary>
        /// Repaints the frame outside a WM_NCPAINT cycle, using layout bounds with no clip region,
        /// then copies the same four margin strips as WmNcPaint.
        /// </summary>
        protected virtual void RedrawFrameInternal()
        {
            IntPtr hDC = NativeMethods.GetDCEx(Handle, IntPtr.Zero, DCX_NCFLAGS);
            Rectangle rc = (Rectangle)_layout.Bounds;
            GDISurface surface = ((IRendererContext)_renderer).GetSurface(rc.Size);

            OnNcPaint(surface, (RectangleX)rc, IntPtr.Zero);

            Margins margins = _layout.ClientMargins;

            surface.BitBlt(hDC, new RectangleX(rc.Left, rc.Top, rc.Right, rc.Top + margins.Top));
            surface.BitBlt(hDC, new RectangleX(rc.Left, rc.Top + margins.Top, rc.Left + margins.Left, rc.Bottom - margins.Bottom));
            surface.BitBlt(hDC, new RectangleX(rc.Right - margins.Right, rc.Top + margins.Top, rc.Right, rc.Bottom - margins.Bottom));
            surface.BitBlt(hDC, new RectangleX(rc.Left, rc.Bottom - margins.Bottom, rc.Right, rc.Bottom));

            NativeMethods.ReleaseDC(Handle, hDC);
        }

        #endregion

        #region Properties

        /// <summary>
        /// When true, the default, a press on a bar calls SetCapture so drags and releases outside
        /// the window still arrive.
        /// </summary>
        protected virtual bool CaptureMouse
        {
            get
            {
                return true;
            }
        }

        protected virtual bool ReflectMouseKeys
        {
            get
            {
                return true;
            }
        }

        protected MouseButtons MouseButtons
        {
            get
            {
                return _mouseButtons;
            }
        }

        /// <summary>
        /// True only when the control's right and bottom edges meet the form's client width and
        /// height, so the size box sits in the form's corner. A control with no form returns false.
        /// </summary>
        protected virtual bool SizeBoxVisible
        {
            get
            {
                Form form = _control.FindForm();

                if (form != null)
                {
                    if (_control.Right == form.ClientSize.Width)
                    {
                        if (_control.Bottom == form.ClientSize.Height)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        protected IScrollableControlLayout Layout
        {
            get
            {
                return _layout;
            }
        }

        protected VScrollBarLayout VScrollBar
        {
            get
            {
                return _vsbLayout;
            }
        }

        protected HScrollBarLayout HScrollBar
        {
            get
            {
                return _hsbLayout;
            }
        }

        /// <summary>
        /// True from a left press on a bar until left button up reaches OnMouseUp.
        /// </summary>
        protected bool IsCaptured
        {
            get
            {
                return _captured;
            }
        }

        /// <summary>
        /// True only during ExecuteScrollCommand, that is, while the control handles a scroll
        /// message sent from this class.
        /// </summary>
        protected bool IsScrolling
        {
            get
            {
                return _scrolling;
            }
        }

        #endregion
    }
}
