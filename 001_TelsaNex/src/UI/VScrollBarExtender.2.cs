/*
 * Replaces the painting and left-button handling of a WinForms VScrollBar with skinned drawing,
 * while still reporting to the parent the same WM_VSCROLL notifications a native scroll bar sends.
 * Window messages arrive in WndProc and go to handlers that update mouse state, hit-test through
 * the shared VScrollBarLayout, and then either redraw one part at once or send a scroll command.
 * Full repaints draw every part into the renderer's off-screen surface and blit the dirty area to
 * the window. The renderer must be assigned before InitializeControl runs, because the arrow size
 * and every drawing call come from it.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using TelsaNex.Drawing;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;

namespace TelsaNex.UI
{
    /// <summary>
    /// Hooks one VScrollBar's window. It keeps the hovered part, the button and drag state, and the
    /// layout that converts between pixels and scroll values.
    /// </summary>
    internal sealed class VScrollBarExtender : WinFormsExtenderControl
    {
        /// <summary>
        /// Timer id for the auto-repeat. WmTimer uses it to tell its own ticks from any other
        /// timer.
        /// </summary>
        private const int SCROLLBAR_TIMER_ID = 6503;
        /// <summary>
        /// Milliseconds the button must be held before auto-repeat starts.
        /// </summary>
        private const int SCROLLBAR_MOUSE_DELAY = 280;
        /// <summary>
        /// Milliseconds between repeats once auto-repeat is running.
        /// </summary>
        private const int SCROLLBAR_MOUSE_REPEAT = 90;
        private const int MAXIMUM_HITCODES = 6;

        private VScrollBar _control;
        private IVScrollBarRenderer _renderer;
        private VScrollBarLayout _VScrollLayout;

        /// <summary>
        /// Part found by the last mouse-move hit test. Button down, button up and timer ticks all
        /// act on this part, not on the click point.
        /// </summary>
        private ScrollBarHitCode _hitCode;
        private MouseButtons _mouseButtons;
        private MouseState _mouseState;
        /// <summary>
        /// Pointer offset inside the thumb, recorded when the thumb is pressed. It is empty for a
        /// press on the thumb's top-left pixel, so _dragging, not this offset, tells
        /// ExecScrollCommand whether to send the track or the final position.
        /// </summary>
        private PointX _dragPos;
        private bool _dragging;
        /// <summary>
        /// Last thumb position sent during a drag. It starts at -1 so the first real movement
        /// always differs and gets reported.
        /// </summary>
        private int _thumbPos;

        private bool _focused;

        /// <summary>
        /// True once TrackMouseEvent has been armed for the current hover, so it is not requested
        /// again on every move.
        /// </summary>
        private bool _mouseTrack;

        public VScrollBarExtender(VScrollBar control)
            : base(control)
        {
            _control = control;
            _thumbPos = -1;
            _VScrollLayout = new VScrollBarLayout();
        }

        protected override void WndProc(ref Message m)
        {
            // In the designer, focus and mouse messages go to the default handler so the design
            // surface keeps selection and dragging of the control.
            if (DesignMode)
            {
                switch (m.Msg)
                {
                    case WM_SETFOCUS:
                    case WM_KILLFOCUS:
                    case WM_MOUSEMOVE:
                    case WM_LBUTTONDOWN:
                    case WM_LBUTTONUP:
                    case WM_LBUTTONDBLCLK:
                        base.WndProc(ref m);
                        return;
                }
            }

            switch (m.Msg)
            {
                case WM_PAINT:
                    WmPaint(ref m);
                    break;
                case WM_ERASEBKGND:
                    WmEraseBkgrd(ref m);
                    break;
                case WM_SIZE:
                    WmSize(ref m);
                    break;
                case WM_SETFOCUS:
                    WmSetFocus(ref m);
                    break;
                case WM_KILLFOCUS:
                    WmKillFocus(ref m);
                    break;
                case WM_PRINTCLIENT:
                    WmPrintClient(ref m);
                    break;
                case WM_TIMER:
                    WmTimer(ref m);
                    break;
                case WM_MOUSEMOVE:
                    WmMouseMove(ref m);
                    break;
                case WM_MOUSELEAVE:
                    WmMouseLeave(ref m);
                    break;
                case WM_LBUTTONUP:
                    WmLButtonUp(ref m);
                    break;
                case WM_LBUTTONDOWN:
                case WM_LBUTTONDBLCLK:
                    WmLButtonDown(ref m);
                    break;
                case SBM_SETSCROLLINFO:
                    SbmSetScrollInfo(ref m);
                    break;
                case SBM_GETSCROLLINFO:
                    SbmGetScrollInfo(ref m);
                    break;
                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        private void WmPaint(ref Message m)
        {
            // A non-zero WParam carries a device context supplied by the caller, so painting goes
            // straight into it and BeginPaint is skipped.
            if (m.WParam != IntPtr.Zero)
            {
                WmPaint(m.WParam);
            }
            else
            {
                // Call default proc to validate update region
                if (CustomPaint)
                {
                    DefWndProc(ref m);
                }

                NativeMethods.PAINTSTRUCT ps;
                IntPtr hDC = NativeMethods.BeginPaint(m.HWnd, out ps);

                // BeginPaint and EndPaint are always paired, but drawing happens only when the
                // update rectangle is non-empty.
                RectangleX clip = NativeHelper.ToRectangle(ps.rcPaint);
                if (clip.IsValid)
                {
                    RectangleX client = NativeHelper.GetClientRect(m.HWnd);
                    // The surface covers the whole client area. Every part is drawn off-screen and
                    // only the clip rectangle is copied, which avoids flicker.
                    GDISurface surface = ((IRendererContext)_renderer).GetSurface(client.Size);

                    surface.SelectClip(clip);
                    OnPaint(surface, client, clip);
                    surface.BitBlt(hDC, clip);
                }

                NativeMethods.EndPaint(m.HWnd, ref ps);

                // Overlays are invalidated after EndPaint so they repaint on top of the freshly
                // drawn scroll bar.
                if (DesignOverlay != null)
                {
                    DesignOverlay.InvalidateOverlays(clip);
                }
            }

            m.Result = IntPtr.Zero;
        }

        private void WmPrintClient(ref Message m)
        {
            IntPtr hDC = m.WParam;
            if (hDC != IntPtr.Zero)
            {
                WmPaint(hDC);
            }

            m.Result = IntPtr.Zero;
        }

        private void WmPaint(IntPtr hDC)
        {
            RectangleX client = NativeHelper.GetClientRect(Handle);

            GDISurface surface = ((IRendererContext)_renderer).GetSurface(client.Size);
            OnPaint(surface, client, client);
            surface.BitBlt(hDC, client);
        }

        private void WmEraseBkgrd(ref Message m)
        {
            // Returning non-zero reports the background as erased. WM_PAINT covers the whole
            // client area, so erasing first would only cause flicker.
            m.Result = new IntPtr(1);
        }

        /// <summary>
        /// Merges only the fields whose mask bits are set into the current layout values. For
        /// example, a mask of just SIF.POS with nPos 40 keeps the minimum, maximum and page and
        /// changes only the position to 40.
        /// </summary>
        private void SbmSetScrollInfo(ref Message m)
        {
            SCROLLINFO si = (SCROLLINFO)Marshal.PtrToStructure(m.LParam, typeof(SCROLLINFO));

            int minimum = _VScrollLayout.Minimum;
            int maximum = _VScrollLayout.Maximum;
            int position = _VScrollLayout.Position;
            int page = _VScrollLayout.Page;

            if ((si.fMask & (uint)SIF.POS) != 0)
            {
                position = si.nPos;
            }

            if ((si.fMask & (uint)SIF.PAGE) != 0)
            {
                page = si.nPage;
            }

            if ((si.fMask & (uint)SIF.RANGE) != 0)
            {
                minimum = si.nMin;
                maximum = si.nMax;
            }

            _VScrollLayout.SetScrollInfo(minimum, maximum, position, page);

            // While the thumb is hot or being dragged, it is left alone so a Normal redraw does
            // not overwrite its hot or pressed look.
            if (_hitCode != ScrollBarHitCode.Thumb)
            {
                RedrawScrollBar(ScrollBarHitCode.Thumb, ScrollBarStates.Normal);
            }

            // The reply is the position as the layout holds it after the update.
            m.Result = new IntPtr(_VScrollLayout.Position);
        }

        private void SbmGetScrollInfo(ref Message m)
        {
            // Only nTrackPos is filled, from the layout's thumb position. Every other field goes
            // back to the caller as it was passed in, and a result of 1 reports success.
            SCROLLINFO si = (SCROLLINFO)Marshal.PtrToStructure(m.LParam, typeof(SCROLLINFO));

            if ((si.fMask & (uint)SIF.TRACKPOS) != 0)
            {
                si.nTrackPos = _VScrollLayout.ThumbPosition;
            }
            Marshal.StructureToPtr(si, m.LParam, false);
            m.Result = new IntPtr(1);
        }

        /// <summary>
        /// The first tick comes after the 280 ms delay set on button down. Each tick resets the
        /// same timer id to 90 ms and repeats the command for the held part, and the timer is
        /// stopped on the first tick after the button is released.
        /// </summary>
        private void WmTimer(ref Message m)
        {
            int timerId = NativeHelper.TOINT32(m.WParam);
            if (timerId == SCROLLBAR_TIMER_ID)
            {
                if ((_mouseButtons & MouseButtons.Left) == 0)
                {
                    NativeMethods.KillTimer(m.HWnd, (UIntPtr)SCROLLBAR_TIMER_ID);
                }
                else
                {
                    NativeMethods.SetTimer(m.HWnd,
                        (UIntPtr)SCROLLBAR_TIMER_ID, SCROLLBAR_MOUSE_REPEAT, IntPtr.Zero);

                    ExecScrollCommand(_hitCode, false);
                }
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        private void WmSize(ref Message m)
        {
            // The default handler runs first. The layout is then rebuilt from the new client size,
            // which the low word (width) and high word (height) of LParam carry.
            base.WndProc(ref m);

            Size client = (Size)NativeHelper.MAKEPOINTS(m.LParam);
            _VScrollLayout.PerformLayout(new RectangleX(client));
        }

        private void WmSetFocus(ref Message m)
        {
            base.WndProc(ref m);
            _focused = true;
        }

        private void WmKillFocus(ref Message m)
        {
            base.WndProc(ref m);
            _focused = false;
        }

        /// <summary>
        /// Bit 1 of WParam is the left-button flag. If the pointer enters while already held, that
        /// is counted as pressed, so a drag can continue.
        /// </summary>
        private void WmMouseMove(ref Message m)
        {
            PointX point = NativeHelper.MAKEPOINTS(m.LParam);
            ScrollBarHitCode hitTest = _VScrollLayout.HitTest(point);

            if (_mouseState == MouseState.None)
            {
                _mouseState = MouseState.Hot;
                if ((NativeHelper.TOINT32(m.WParam) & 1) != 0)
                {
                    _mouseState |= MouseState.Pressed;
                    _mouseButtons = MouseButtons.Left;
                }
            }

            if (!_mouseTrack)
            {
                // WM_MOUSELEAVE comes only after an explicit request, and that request has to be
                // renewed after each leave.
                TrackMouseEvent(TME_LEAVE);
                _mouseTrack = true;
            }

            // With no button held, hovering moves the highlight: the old part goes back to normal
            // and the new part becomes hot. A NoWhere part draws nothing.
            if (_mouseButtons == MouseButtons.None)
            {
                if (hitTest != _hitCode)
                {
                    if (_hitCode != ScrollBarHitCode.NoWhere)
                    {
                        RedrawScrollBar(_hitCode, ScrollBarStates.Normal);
                    }
                    _hitCode = hitTest;
                    RedrawScrollBar(_hitCode, ScrollBarStates.Hot);
                }
            }
            else if (_dragging && _mouseButtons == MouseButtons.Left)
            {
                // Subtracting the grab offset keeps the thumb fixed under the pointer. If the
                // thumb is pressed at y=50 with its top at 40, the offset is 10, so moving to y=70
                // places the thumb top at 60.
                _VScrollLayout.ScrollThumb(point - (Size)_dragPos);

                RedrawScrollBar(ScrollBarHitCode.Thumb, ScrollBarStates.Pressed);

                int thumbPos = _VScrollLayout.ThumbPosition;
                // The parent is notified only when the scroll value actually changes, not on every
                // pixel of movement.
                if (thumbPos != _thumbPos)
                {
                    _thumbPos = thumbPos;
                    ExecScrollCommand(ScrollBarHitCode.Thumb, false);
                }
            }
            else if (hitTest == ScrollBarHitCode.NoWhere)
            {
                // When the held pointer is over no part, the repeat timer is stopped so no further
                // line or page commands are sent.
                if (_mouseButtons == MouseButtons.Left)
                {
                    NativeMethods.KillTimer(m.HWnd, (UIntPtr)SCROLLBAR_TIMER_ID);
                }
            }
        }

        private void WmLButtonDown(ref Message m)
        {
            PointX point = NativeHelper.MAKEPOINTS(m.LParam);

            _mouseState |= MouseState.Pressed;
            _mouseButtons = MouseButtons.Left;

            // Mouse capture keeps move and button-up messages coming even after the pointer leaves
            // the control.
            NativeMethods.SetCapture(m.HWnd);

            if (_hitCode != ScrollBarHitCode.Thumb)
            {
                // Arrows and track act once at once, then auto-repeat after the initial delay.
                RedrawScrollBar(_hitCode, ScrollBarStates.Pressed);
                ExecScrollCommand(_hitCode, false);
                NativeMethods.SetTimer(m.HWnd,
                    (UIntPtr)SCROLLBAR_TIMER_ID, SCROLLBAR_MOUSE_DELAY, IntPtr.Zero);
            }
            else
            {
                // The grab offset is recorded and _dragging set before the command so
                // ExecScrollCommand sees a drag in progress and sends SB_THUMBTRACK.
                _dragPos = point - (Size)_VScrollLayout.Thumb.Location;
                _dragging = true;
                ExecScrollCommand(_hitCode, false);
            }

        }

        private void WmLButtonUp(ref Message m)
        {
            _mouseState &= ~MouseState.Pressed;
            _mouseButtons = MouseButtons.None;

            NativeMethods.ReleaseCapture();

            // The drag is ended first, so the thumb command that follows is sent as
            // SB_THUMBPOSITION with the final value, before SB_ENDSCROLL.
            if (_dragging)
            {
                _dragPos = PointX.Empty;
                _dragging = false;
                if (_hitCode == ScrollBarHitCode.Thumb)
                {
                    ExecScrollCommand(_hitCode, false);
                }
            }

            ExecScrollCommand(_hitCode, true);

            RedrawScrollBar(_hitCode, ScrollBarStates.Hot);
        }


        private void WmMouseLeave(ref Message m)
        {
            base.WndProc(ref m);

            // The state is reset and the hit code cleared, so the next move re-highlights whatever
            // part it lands on.
            _mouseState = MouseState.None;
            _mouseTrack = false;

            RedrawScrollBar(_hitCode, ScrollBarStates.Normal);
            _hitCode = ScrollBarHitCode.NoWhere;
        }

        public override object Renderer
        {
            get
            {
                return _renderer;
            }
            set
            {
                // The value must implement IVScrollBarRenderer, or the cast throws. Its arrow
                // height becomes the layout's arrow size.
                _renderer = (IVScrollBarRenderer)value;
                _VScrollLayout.ArrowSize = _renderer.ScrollArrowHeight;
                base.Renderer = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !IsDisposed)
            {
                _renderer = null;
                _VScrollLayout = null;
                _control = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Parts are drawn only as Normal or Disabled, so a full repaint drops any hot or pressed
        /// look until the next targeted redraw. The thumb is drawn last so it sits on top of both
        /// track halves.
        /// </summary>
        private void OnPaint(GDISurface surface, RectangleX client, RectangleX clip)
        {
            ScrollBarStates state = ScrollBarStates.Normal;
            if (!_control.Enabled)
            {
                state = ScrollBarStates.Disabled;
            }

            _renderer.DrawScrollBar(surface, _VScrollLayout.UpLeftArrow, ScrollBarPart.UpLeftArrow, state);
            _renderer.DrawScrollBar(surface, _VScrollLayout.DownRightArrow, ScrollBarPart.DownRightArrow, state);
            _renderer.DrawScrollBar(surface, _VScrollLayout.UpLeftTrack, ScrollBarPart.UpLeftTrack, state);
            _renderer.DrawScrollBar(surface, _VScrollLayout.DownRightTrack, ScrollBarPart.DownRightTrack, state);
            _renderer.DrawScrollBar(surface, _VScrollLayout.Thumb, ScrollBarPart.Thumb, state);

            if (_focused)
            {
                if (!_VScrollLayout.Thumb.IsEmpty)
                {
                    _renderer.DrawFocusRectangle(surface, _VScrollLayout.Thumb);
                }
            }
        }

        protected override void InitializeControl(IntPtr handle)
        {
            base.InitializeControl(handle);

            // The arrow size is set before the layout runs so the track and thumb are sized from
            // it. LargeChange is used as the page size.
            _VScrollLayout.ArrowSize = _renderer.ScrollArrowHeight;
            _VScrollLayout.SetScrollInfo(_control.Minimum, _control.Maximum, _control.Value, _control.LargeChange);
            _VScrollLayout.PerformLayout((RectangleX)_control.ClientRectangle);

            _focused = _control.Focused;
            Invalidate();
        }

        protected override void RestoreControl(IntPtr handle)
        {
            base.RestoreControl(handle);
            Invalidate();
        }

        /// <summary>
        /// Draws outside WM_PAINT through the window DC and copies only the affected area. The
        /// thumb and track share one rectangle, so redrawing either one repaints the whole track.
        /// In that redraw only the targeted piece gets the requested state and the other is drawn
        /// normal. For NoWhere the clipping rectangle stays empty, so nothing is drawn.
        /// </summary>
        private void RedrawScrollBar(ScrollBarHitCode hitCode, ScrollBarStates state)
        {
            IntPtr hDC = NativeMethods.GetDC(_control.Handle);

            GDISurface surface = ((IRendererContext)_renderer).GetSurface(_control.ClientRectangle.Size);
            RectangleX clipping = RectangleX.Empty;
            switch (hitCode)
            {
                case ScrollBarHitCode.UpLeftArrow:
                    clipping = _VScrollLayout.UpLeftArrow;
                    _renderer.DrawScrollBar(surface, clipping, ScrollBarPart.UpLeftArrow, state);
                    break;
                case ScrollBarHitCode.DownRightArrow:
                    clipping = _VScrollLayout.DownRightArrow;
                    _renderer.DrawScrollBar(surface, clipping, ScrollBarPart.DownRightArrow, state);
                    break;
                case ScrollBarHitCode.Thumb:
                    clipping = _VScrollLayout.Track;
                    _renderer.DrawScrollBar(surface, _VScrollLayout.UpLeftTrack, ScrollBarPart.UpLeftTrack, ScrollBarStates.Normal);
                    _renderer.DrawScrollBar(surface, _VScrollLayout.DownRightTrack, ScrollBarPart.DownRightTrack, ScrollBarStates.Normal);
                    _renderer.DrawScrollBar(surface, _VScrollLayout.Thumb, ScrollBarPart.Thumb, state);
                    break;
                case ScrollBarHitCode.UpLeftTrack:
                case ScrollBarHitCode.DownRightTrack:
                    clipping = _VScrollLayout.Track;
                    _renderer.DrawScrollBar(surface, _VScrollLayout.UpLeftTrack, ScrollBarPart.UpLeftTrack, state);
                    _renderer.DrawScrollBar(surface, _VScrollLayout.DownRightTrack, ScrollBarPart.DownRightTrack, state);
                    _renderer.DrawScrollBar(surface, _VScrollLayout.Thumb, ScrollBarPart.Thumb, ScrollBarStates.Normal);
                    break;
            }

            surface.BitBlt(hDC, clipping);
            NativeMethods.ReleaseDC(_control.Handle, hDC);
        }

        /// <summary>
        /// Sends WM_VSCROLL to the parent with this scroll bar's handle as lParam, the way a native
        /// scroll bar control notifies its owner.
        /// </summary>
        private void ExecScrollCommand(ScrollBarHitCode hitCode, bool endScroll)
        {
            if (endScroll)
            {
                NativeMethods.SendMessageW(_control.Parent.Handle, WM_VSCROLL,
                    (int)ScrollBarParam.SB_ENDSCROLL, _control.Handle);
            }
            else
            {
                switch (hitCode)
                {
                    case ScrollBarHitCode.UpLeftArrow:
                        NativeMethods.SendMessageW(_control.Parent.Handle, WM_VSCROLL,
                            (int)ScrollBarParam.SB_LINEUP, _control.Handle);
                        break;
                    case ScrollBarHitCode.DownRightArrow:
                        NativeMethods.SendMessageW(_control.Parent.Handle, WM_VSCROLL,
                            (int)ScrollBarParam.SB_LINEDOWN, _control.Handle);
                        break;
                    case ScrollBarHitCode.UpLeftTrack:
                        NativeMethods.SendMessageW(_control.Parent.Handle, WM_VSCROLL,
                            (int)ScrollBarParam.SB_PAGEUP, _control.Handle);
                        break;
                    case ScrollBarHitCode.DownRightTrack:
                        NativeMethods.SendMessageW(_control.Parent.Handle, WM_VSCROLL,
                            (int)ScrollBarParam.SB_PAGEDOWN, _control.Handle);
                        break;
                    case ScrollBarHitCode.Thumb:
                        // For thumb commands the position goes in the high word of wParam and the
                        // request code in the low word. A thumb position of 37 gives 37 × 65536
                        // plus the code, and SB_THUMBTRACK is sent during a drag, SB_THUMBPOSITION
                        // otherwise.
                        if (_dragging)
                        {
                            NativeMethods.SendMessageW(_control.Parent.Handle, WM_VSCROLL,
                                (int)ScrollBarParam.SB_THUMBTRACK + _VScrollLayout.ThumbPosition * (1 << 16), _control.Handle);
                        }
                        else
                        {
                            NativeMethods.SendMessageW(_control.Parent.Handle, WM_VSCROLL,
                                (int)ScrollBarParam.SB_THUMBPOSITION + _VScrollLayout.ThumbPosition * (1 << 16), _control.Handle);
                        }
                        break;
                }
            }
        }
    }
}
