/*
 * The native-window counterpart of ScrollableControlExtender: paints the non-client scroll bars,
 * size box and border of a window known only by its handle. Scroll-bar API calls on the window
 * reach the IScrollBarHandler methods, which keep range, page and position in two layouts; the
 * non-client mouse handlers turn hovering, pressing and thumb dragging into WM_VSCROLL/WM_HSCROLL
 * commands sent back to the window. InitializeControl reads the window's scroll state and hooks
 * the scroll-bar API, and RestoreControl writes that state back.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using TelsaNex.Drawing;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;

namespace TelsaNex.UI
{
	internal abstract class ScrollableControl32Extender : Win32ExtenderControl, IScrollBarHandler
	{
		private const int SCROLLBAR_TIMER_ID = 6503;
		private const int SCROLLBAR_MOUSE_DELAY = 250;
		private const int SCROLLBAR_MOUSE_REPEAT = 60;
		private const int DEFAULT_BORDER_SIZE = 2;

		// DCX_WINDOW | DCX_CACHE | DCX_CLIPSIBLINGS
		private const uint DCX_NCFLAGS = NativeConstants.DCX_WINDOW | NativeConstants.DCX_CACHE | NativeConstants.DCX_CLIPSIBLINGS;
		private const uint SYSMENU_NOTIFY_MESSAGE = NativeMethods.SM_UPDATECAPTION;
		private const uint SIF_ALL = (uint)ScrollInfoMask.SIF_RANGE | (uint)ScrollInfoMask.SIF_PAGE | (uint)ScrollInfoMask.SIF_POS | (uint)ScrollInfoMask.SIF_TRACKPOS;

		// GWL_STYLE and GWL_EXSTYLE
		protected const int GetStyleIndex = -16;
		protected const int GetExtendedStyleIndex = -20;

		private IScrollableControlRenderer _renderer;
		private IScrollableControlLayout _layout;
		private HScrollBarLayout _hsbLayout;
		private VScrollBarLayout _vsbLayout;

		/// <summary>
		/// The bar and part under the mouse or being pressed; NoWhere with a null bar means
		/// nothing is hot.
		/// </summary>
		private IScrollBarLayout _scrollBarHit;
		private ScrollBarHitCode _scrollHitCode;
		private MouseButtons _mouseButtons;
		private PointX _dragPos;

		private bool _scrollBarHook;
		private bool _mouseTrack;
		private bool _scrolling;
		private bool _captured;
		private bool _redrawBars;
		private bool _dragging;

		public ScrollableControl32Extender(IntPtr hWnd, IScrollableControlLayout layout) : base(hWnd)
		{
			_layout = layout;
			_vsbLayout = layout.VScrollBar;
			_hsbLayout = layout.HScrollBar;
			_scrollHitCode = ScrollBarHitCode.NoWhere;
			_redrawBars = true;
		}

		public override void Refresh()
		{
			base.Refresh();
			if (IsExtended)
				UpdateBounds();
		}

		public override object Renderer
		{
			get { return _renderer; }
			set
			{
				_renderer = (IScrollableControlRenderer)value;
				base.Renderer = value;
			}
		}

		public override void Destroy()
		{
			HookManager.UnHookScrollBars(this);
			_scrollBarHook = false;
			base.Destroy();
		}

		#region IScrollBarHandler

		bool IScrollBarHandler.EnableScrollBar(IntPtr hWnd, int nBar, uint nFlags)
		{
			if (nBar == NativeMethods.SB_CTL)
				return false;
			if (nBar == NativeMethods.SB_HORZ || nBar == NativeMethods.SB_BOTH)
				_hsbLayout.Enabled = nFlags == NativeMethods.ESB_ENABLE_BOTH;
			if (nBar == NativeMethods.SB_VERT || nBar == NativeMethods.SB_BOTH)
				_vsbLayout.Enabled = nFlags == NativeMethods.ESB_ENABLE_BOTH;
			return true;
		}

		bool IScrollBarHandler.ShowScrollBar(IntPtr hWnd, int nBar, bool fShow)
		{
			if (nBar == NativeMethods.SB_CTL)
				return false;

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
			// A shown or hidden bar changes the client area, so the frame is recalculated.
			if (redraw)
				UpdateBounds();
			return true;
		}

		int IScrollBarHandler.SetScrollPos(IntPtr hWnd, int nBar, int nPos, bool fRedraw)
		{
			if (nBar == NativeMethods.SB_CTL)
				return 0;

			IScrollBarLayout scrollBar = GetScrollBar(nBar);
			scrollBar.SetScrollInfo(scrollBar.Minimum, scrollBar.Maximum, nPos, scrollBar.Page);
			if (fRedraw)
				RedrawScrollBar(scrollBar, ScrollBarHitCode.Thumb, WindowState);
			return scrollBar.Position;
		}

		bool IScrollBarHandler.GetScrollInfo(IntPtr hWnd, int nBar, ref SCROLLINFO lpsi)
		{
			if (nBar == NativeMethods.SB_CTL)
				return false;

			IScrollBarLayout scrollBar = GetScrollBar(nBar);
			if ((lpsi.fMask & (uint)ScrollInfoMask.SIF_POS) != 0)
				lpsi.nPos = scrollBar.Position;
			if ((lpsi.fMask & (uint)ScrollInfoMask.SIF_PAGE) != 0)
				lpsi.nPage = scrollBar.Page;
			if ((lpsi.fMask & (uint)ScrollInfoMask.SIF_TRACKPOS) != 0)
				lpsi.nTrackPos = scrollBar.ThumbPosition;
			if ((lpsi.fMask & (uint)ScrollInfoMask.SIF_RANGE) != 0)
			{
				lpsi.nMin = scrollBar.Minimum;
				lpsi.nMax = scrollBar.Maximum;
			}
			return true;
		}

		int IScrollBarHandler.SetScrollInfo(IntPtr hWnd, int nBar, ref SCROLLINFO lpsi, bool fRedraw)
		{
			if (nBar == NativeMethods.SB_CTL)
				return 0;

			IScrollBarLayout scrollBar = GetScrollBar(nBar);
			int pos = scrollBar.Position;
			int min = scrollBar.Minimum;
			int max = scrollBar.Maximum;
			int page = scrollBar.Page;

			if ((lpsi.fMask & (uint)ScrollInfoMask.SIF_POS) != 0)
				pos = lpsi.nPos;
			if ((lpsi.fMask & (uint)ScrollInfoMask.SIF_PAGE) != 0)
				page = lpsi.nPage;
			if ((lpsi.fMask & (uint)ScrollInfoMask.SIF_RANGE) != 0)
			{
				min = lpsi.nMin;
				max = lpsi.nMax;
			}
			scrollBar.SetScrollInfo(min, max, pos, page);

			OnScroll(scrollBar);

			// Repainting follows _redrawBars, which a thumb drag lowers while the window handles
			// the ThumbTrack command.
			if (_redrawBars)
				RedrawScrollBar(scrollBar, ScrollBarHitCode.Thumb, WindowState);
			return scrollBar.Position;
		}

		#endregion

		/// <summary>
		/// Sends the scroll message a native scroll bar would send for the bar and part. Arrow and
		/// track commands end with EndScroll; thumb commands carry the thumb position in the high
		/// word, as ThumbTrack while dragging and as ThumbPosition otherwise.
		/// </summary>
		public void ExecuteScrollCommand(IScrollBarLayout scrollBar, ScrollBarHitCode hitCode, bool redraw)
		{
			_redrawBars = redraw;
			_scrolling = true;

			uint msg = (uint)(scrollBar.Type == ScrollBarType.Vertical ? WindowCommand.WM_VSCROLL : WindowCommand.WM_HSCROLL);
			switch (hitCode)
			{
				case ScrollBarHitCode.UpLeftArrow:
					NativeMethods.SendMessageW(Handle, msg, (int)HitCode.LineUp, IntPtr.Zero);
					break;
				case ScrollBarHitCode.DownRightArrow:
					NativeMethods.SendMessageW(Handle, msg, (int)HitCode.LineDown, IntPtr.Zero);
					break;
				case ScrollBarHitCode.UpLeftTrack:
					NativeMethods.SendMessageW(Handle, msg, (int)HitCode.PageUp, IntPtr.Zero);
					break;
				case ScrollBarHitCode.DownRightTrack:
					NativeMethods.SendMessageW(Handle, msg, (int)HitCode.PageDown, IntPtr.Zero);
					break;
				case ScrollBarHitCode.Thumb:
					int code = _dragging ? (int)HitCode.ThumbTrack : (int)HitCode.ThumbPosition;
					NativeMethods.SendMessageW(Handle, msg, code | (scrollBar.ThumbPosition << 16), IntPtr.Zero);
					break;
			}
			if (hitCode != ScrollBarHitCode.Thumb)
				NativeMethods.SendMessageW(Handle, msg, (int)HitCode.EndScroll, IntPtr.Zero);

			_redrawBars = true;
			_scrolling = false;
		}

		#region Messages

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
					base.WndProc(ref m);
					_mouseButtons |= MouseButtons.Left;
					break;
				case WindowCommand.WM_LBUTTONUP:
					WmLButtonUp(ref m);
					break;
				case WindowCommand.WM_NCMOUSEMOVE:
					WmNcMouseMove(ref m);
					break;
				case WindowCommand.WM_NCLBUTTONDOWN:
				case WindowCommand.WM_NCLBUTTONDBLCLK:
					WmNcButton(ref m, MouseButtons.Left, true);
					break;
				case WindowCommand.WM_NCLBUTTONUP:
					WmNcButton(ref m, MouseButtons.Left, false);
					break;
				case WindowCommand.WM_NCRBUTTONDOWN:
					WmNcButton(ref m, MouseButtons.Right, true);
					break;
				case WindowCommand.WM_NCRBUTTONUP:
					WmNcButton(ref m, MouseButtons.Right, false);
					break;
				case WindowCommand.WM_NCMOUSELEAVE:
					_mouseTrack = false;
					OnNcMouseLeave();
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
		/// After the default print, PRF_NONCLIENT draws the frame into the caller's DC with the
		/// client rectangle clipped out.
		/// </summary>
		private void WmPrint(ref Message m)
		{
			base.WndProc(ref m);

			if ((NativeHelper.TOINT32(m.LParam) & NativeMethods.PRF_NONCLIENT) != 0)
			{
				IntPtr hDC = m.WParam;
				RectangleX rc = NativeHelper.GetWindowRect(m.HWnd);
				GDISurface surface = ((IRendererContext)_renderer).GetSurface(rc.Size);

				surface.Attach(hDC);
				surface.ExcludeClip(_layout.ClientRectangle);
				OnNcPaint(surface, rc, IntPtr.Zero);
				surface.ResetClip();
				surface.Detach(hDC);
			}
		}

		/// <summary>
		/// Draws the frame off-screen with the window's top-left corner at (0,0) and copies only
		/// the four margin strips, so the client area on the screen is never overwritten.
		/// </summary>
		private void WmNcPaint(ref Message m)
		{
			RectangleX bounds = NativeHelper.GetWindowBounds(m.HWnd);
			RectangleX rcClient = NativeHelper.GetClientBounds(m.HWnd);
			PointX origin = bounds.Location;

			if (bounds == rcClient)
			{
				DefWndProc(ref m);
				return;
			}

			IntPtr rgn = IntPtr.Zero;
			IntPtr hDC = NativeMethods.GetDCEx(m.HWnd, IntPtr.Zero, DCX_NCFLAGS);
			GDISurface surface = ((IRendererContext)_renderer).GetSurface(bounds.Size);

			// A partial update region comes in screen coordinates; a copy is moved to the window
			// origin.
			if (NativeHelper.TOINT32(m.WParam) != (int)SpecialRegion.Whole)
			{
				rgn = NativeMethods.CreateRectRgn(0, 0, 0, 0);
				NativeMethods.CombineRgn(rgn, m.WParam, IntPtr.Zero, NativeMethods.RGN_COPY);
				NativeMethods.OffsetRgn(rgn, -origin.X, -origin.Y);
				NativeMethods.SelectClipRgn(hDC, rgn);
				surface.SelectClip(rgn);
			}

			bounds.Offset(-origin.X, -origin.Y);
			OnNcPaint(surface, bounds, IntPtr.Zero);

			Margins margins = _layout.ClientMargins;
			surface.BitBlt(hDC, new RectangleX(bounds.Left, bounds.Top, bounds.Right, bounds.Top + margins.Top));
			surface.BitBlt(hDC, new RectangleX(bounds.Left, bounds.Top + margins.Top, bounds.Left + margins.Left, bounds.Bottom - margins.Bottom));
			surface.BitBlt(hDC, new RectangleX(bounds.Right - margins.Right, bounds.Top + margins.Top, bounds.Right, bounds.Bottom - margins.Bottom));
			surface.BitBlt(hDC, new RectangleX(bounds.Left, bounds.Bottom - margins.Bottom, bounds.Right, bounds.Bottom));

			NativeMethods.SelectClipRgn(hDC, IntPtr.Zero);
			NativeMethods.ReleaseDC(m.HWnd, hDC);
			if (rgn != IntPtr.Zero)
				NativeMethods.DeleteObject(rgn);

			m.Result = IntPtr.Zero;
		}

		/// <summary>
		/// The first rectangle at lParam holds the proposed window rectangle in parent
		/// coordinates; the layout works on a zero-origin copy and the client rectangle it gives
		/// is shifted back and written over it.
		/// </summary>
		private void WmNcCalcSize(ref Message m)
		{
			NativeMethods.RECT proposed = (NativeMethods.RECT)Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.RECT));
			RectangleX rect = NativeHelper.ToRectangle(proposed);
			RectangleX window = new RectangleX(rect.Width, rect.Height);
			RectangleX client = window;

			OnNcCalcSize(window, ref client);

			client.Offset(rect.X, rect.Y);
			Marshal.StructureToPtr(NativeHelper.FromRectangle(client), m.LParam, false);

			m.Result = new IntPtr(NativeConstants.WVR_VALIDRECTS | NativeConstants.WVR_REDRAW);
		}

		private void WmTimer(ref Message m)
		{
			if (NativeHelper.TOINT32(m.WParam) != SCROLLBAR_TIMER_ID)
			{
				base.WndProc(ref m);
				return;
			}
			if ((_mouseButtons & MouseButtons.Left) == 0)
			{
				NativeMethods.KillTimer(m.HWnd, new UIntPtr(SCROLLBAR_TIMER_ID));
				return;
			}
			// After the first, longer delay the command repeats at the shorter interval.
			NativeMethods.SetTimer(m.HWnd, new UIntPtr(SCROLLBAR_TIMER_ID), SCROLLBAR_MOUSE_REPEAT, IntPtr.Zero);
			if (_scrollBarHit != null)
				ExecuteScrollCommand(_scrollBarHit, _scrollHitCode, true);
		}

		/// <summary>
		/// Client hits go to default processing; any other code is returned, and the system then
		/// sends non-client mouse messages carrying it in wParam.
		/// </summary>
		private void WmNcHitTest(ref Message m)
		{
			int hitCode;
			PointX pt = NativeHelper.DeviceToLogical(m.HWnd, NativeHelper.MAKEPOINTS(m.LParam));
			OnNcHitTest(pt, out hitCode);

			if (hitCode == (int)HitCode.Client)
				DefWndProc(ref m);
			else
				m.Result = new IntPtr(hitCode);
		}

		private void WmNcMouseMove(ref Message m)
		{
			PointX pt = NativeHelper.DeviceToLogical(m.HWnd, m.LParam);
			int hitTest = NativeHelper.TOINT32(m.WParam);
			if (hitTest == NativeConstants.HTNOWHERE)
				hitTest = _layout.HitTest(pt);

			// Leave tracking is requested once per entry; WM_NCMOUSELEAVE clears _mouseTrack.
			if (!_mouseTrack)
			{
				NativeMethods.TRACKMOUSEEVENT tme = new NativeMethods.TRACKMOUSEEVENT();
				tme.cbSize = (uint)Marshal.SizeOf(typeof(NativeMethods.TRACKMOUSEEVENT));
				tme.hwndTrack = Handle;
				tme.dwFlags = (uint)NativeMethods.TME_NONCLIENT | (uint)NativeMethods.TME_LEAVE;
				NativeMethods.TrackMouseEvent(ref tme);
				_mouseTrack = true;
			}
			OnNcMouseMove(pt, _mouseButtons, hitTest);
		}

		/// <summary>
		/// Left presses on the caption or border and right clicks on the system menu go to the
		/// default procedure, so the system can move, size or open the menu; every other press
		/// and release goes to OnNcMouseDown or OnNcMouseUp only.
		/// </summary>
		private void WmNcButton(ref Message m, MouseButtons button, bool down)
		{
			PointX pt = NativeHelper.DeviceToLogical(m.HWnd, m.LParam);
			int hitTest = NativeHelper.TOINT32(m.WParam);
			if (down && hitTest == NativeConstants.HTNOWHERE)
				hitTest = _layout.HitTest(pt);

			if (down)
				_mouseButtons |= button;
			else
				_mouseButtons &= ~button;

			if (button == MouseButtons.Right && hitTest == (int)HitCode.SysMenu)
			{
				if (down)
					NativeMethods.PostMessageW(Handle, SYSMENU_NOTIFY_MESSAGE, 1, IntPtr.Zero);
				base.WndProc(ref m);
			}
			else if (down && button == MouseButtons.Left && (hitTest == (int)HitCode.Caption || hitTest == (int)HitCode.Border))
				base.WndProc(ref m);
			else if (down)
				OnNcMouseDown(pt, button, hitTest);
			else
				OnNcMouseUp(pt, button, hitTest);
		}

		private void WmEnable(ref Message m)
		{
			base.WndProc(ref m);

			bool enabled = m.WParam != IntPtr.Zero;
			_vsbLayout.Enabled = enabled;
			_hsbLayout.Enabled = enabled;

			NativeMethods.RedrawWindow(Handle, IntPtr.Zero, IntPtr.Zero, NativeMethods.RDW_INVALIDATE | NativeMethods.RDW_NOCHILDREN | NativeMethods.RDW_FRAME | NativeMethods.RDW_UPDATENOW);
		}

		/// <summary>
		/// While a press on a bar is captured, moves are kept from the window and drag the thumb
		/// when the press was on it.
		/// </summary>
		private void WmMouseMove(ref Message m)
		{
			if (!_captured)
			{
				base.WndProc(ref m);
				return;
			}
			if (_mouseButtons == MouseButtons.Left && _scrollHitCode == ScrollBarHitCode.Thumb)
			{
				_dragging = true;
				_scrollBarHit.ScrollThumb(NativeHelper.MAKEPOINTS(m.LParam) - (Size)_dragPos);
				ExecuteScrollCommand(_scrollBarHit, ScrollBarHitCode.Thumb, false);
				RedrawScrollBar(_scrollBarHit, ScrollBarHitCode.Thumb, ScrollBarStates.Pressed);
			}
		}

		/// <summary>
		/// Ends a press begun in OnNcMouseDown; a thumb drag is committed with a final
		/// ThumbPosition command.
		/// </summary>
		private void WmLButtonUp(ref Message m)
		{
			base.WndProc(ref m);
			_mouseButtons &= ~MouseButtons.Left;

			if (_captured)
			{
				RedrawScrollBar(_scrollBarHit, _scrollHitCode, ScrollBarStates.Hot);
				_captured = false;
				_dragging = false;
				_dragPos = PointX.Empty;

				if (CaptureMouse)
					NativeMethods.ReleaseCapture();
				if (_scrollHitCode == ScrollBarHitCode.Thumb)
					ExecuteScrollCommand(_scrollBarHit, ScrollBarHitCode.Thumb, true);
			}
		}

		#endregion

		#region Virtual members

		protected override void Dispose(bool disposing)
		{
			if (disposing && !IsDisposed)
			{
				if (_scrollBarHook)
					HookManager.UnHookScrollBars(this);
				_renderer = null;
				_hsbLayout = null;
				_vsbLayout = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Reads the window's range, page and position into the layouts, with visibility taken
		/// from the WS_VSCROLL and WS_HSCROLL style bits, before the scroll-bar API is hooked.
		/// </summary>
		protected override void InitializeControl(nint handle)
		{
			base.InitializeControl(handle);

			if (!_scrollBarHook)
			{
				int style = NativeHelper.GetWindowLongInt(handle, NativeMethods.GWL_STYLE);
				bool enabled = NativeMethods.IsWindowEnabled(handle);
				ReadScrollInfo(_vsbLayout, NativeMethods.SB_VERT, (style & NativeMethods.WS_VSCROLL) != 0, enabled);
				ReadScrollInfo(_hsbLayout, NativeMethods.SB_HORZ, (style & NativeMethods.WS_HSCROLL) != 0, enabled);

				HookManager.HookScrollBars(this);
				_scrollBarHook = true;
			}
		}

		/// <summary>
		/// Unhooks first, so the SetScrollInfo calls reach the native bars and hand back the
		/// state kept in the layouts; hidden bars are not written.
		/// </summary>
		protected override void RestoreControl(nint handle)
		{
			base.RestoreControl(handle);

			HookManager.UnHookScrollBars(this);
			_scrollBarHook = false;

			WriteScrollInfo(_vsbLayout, NativeMethods.SB_VERT);
			WriteScrollInfo(_hsbLayout, NativeMethods.SB_HORZ);
		}

		protected override void OnHandleDestroyed()
		{
			base.OnHandleDestroyed();
			_scrollBarHook = false;
		}

		protected virtual void OnNcPaint(GDISurface surface, RectangleX bounds, IntPtr region)
		{
			PaintScrollBar(surface, _vsbLayout);
			PaintScrollBar(surface, _hsbLayout);

			if (!_layout.SizeBox.IsEmpty)
			{
				if (SizeBoxVisible)
					_renderer.DrawSizeBox(surface, _layout.SizeBox, SizeBoxStyle.RightAlign);
				else
					_renderer.DrawSizeBox(surface, _layout.SizeBox);
			}
		}

		protected virtual void OnNcCalcSize(RectangleX bounds, ref RectangleX client)
		{
			OnNcCalcLayout(_layout);
			_layout.PerformLayout(bounds);
			client = _layout.ClientRectangle;
		}

		protected virtual void OnNcCalcLayout(IScrollableControlLayout layout)
		{
			layout.VerticalScrollBarWidth = _renderer.VerticalScrollBarWidth;
			layout.HorizontalScrollBarHeight = _renderer.HorizontalScrollBarHeight;
		}

		protected virtual void OnNcHitTest(PointX mouse, out int hitCode)
		{
			hitCode = _layout.HitTest(mouse);
		}

		/// <summary>
		/// Picks the bar under the cursor; leaving both bars resets the hot part. Hot tracking
		/// changes only while no button is held, so a pressed part stays pressed.
		/// </summary>
		protected virtual void OnNcMouseMove(PointX mouse, MouseButtons buttons, int hitCode)
		{
			IScrollBarLayout scrollBar = GetScrollBarAt(hitCode);
			if (scrollBar == null)
			{
				if (_scrollBarHit != null)
				{
					RedrawScrollBar(_scrollBarHit, _scrollHitCode, ScrollBarStates.Normal);
					_scrollBarHit = null;
					_scrollHitCode = ScrollBarHitCode.NoWhere;
				}
				return;
			}

			_scrollBarHit = scrollBar;
			if (buttons == MouseButtons.None)
			{
				ScrollBarHitCode code = scrollBar.HitTest(mouse);
				if (code != _scrollHitCode)
				{
					RedrawScrollBar(scrollBar, _scrollHitCode, ScrollBarStates.Normal);
					RedrawScrollBar(scrollBar, code, ScrollBarStates.Hot);
					_scrollHitCode = code;
				}
			}
		}

		/// <summary>
		/// A left press on a bar paints the part Pressed, runs one command at once, records the
		/// grab offset and captures the mouse; arrow and track presses also start the repeat timer.
		/// </summary>
		protected virtual void OnNcMouseDown(PointX mouse, MouseButtons buttons, int hitCode)
		{
			if (buttons != MouseButtons.Left)
				return;

			_scrollBarHit = GetScrollBarAt(hitCode);
			if (_scrollBarHit != null)
			{
				_scrollHitCode = _scrollBarHit.HitTest(mouse);
				RedrawScrollBar(_scrollBarHit, _scrollHitCode, ScrollBarStates.Pressed);
				ExecuteScrollCommand(_scrollBarHit, _scrollHitCode, true);

				_dragPos = mouse - (Size)_scrollBarHit.Thumb.Location;
				_captured = true;

				if (CaptureMouse)
					NativeMethods.SetCapture(Handle);
				if (_scrollHitCode != ScrollBarHitCode.Thumb)
					NativeMethods.SetTimer(Handle, new UIntPtr(SCROLLBAR_TIMER_ID), SCROLLBAR_MOUSE_DELAY, IntPtr.Zero);
			}
		}

		protected virtual void OnNcMouseUp(PointX mouse, MouseButtons buttons, int hitCode)
		{
		}

		protected virtual void OnNcMouseLeave()
		{
			// While captured, the hot part is kept so the timer and drag go on outside the frame.
			if (!_captured)
			{
				if (_scrollBarHit != null)
					RedrawScrollBar(_scrollBarHit, _scrollHitCode, ScrollBarStates.Normal);
				_scrollHitCode = ScrollBarHitCode.NoWhere;
			}
		}

		protected virtual void OnScroll(IScrollBarLayout scrollBar)
		{
		}

		/// <summary>
		/// Fills a fixed border two pixels wide as four strips, matching the strips WmNcPaint
		/// copies.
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

		#region Private helpers

		private IScrollBarLayout GetScrollBar(int nBar)
		{
			// Any bar other than SB_VERT, SB_BOTH included, is served by the horizontal layout.
			return nBar == NativeMethods.SB_VERT ? (IScrollBarLayout)_vsbLayout : _hsbLayout;
		}

		private IScrollBarLayout GetScrollBarAt(int hitCode)
		{
			if (hitCode == (int)HitCode.VerticalScrollBar)
				return _vsbLayout;
			if (hitCode == (int)HitCode.HorizontalScrollBar)
				return _hsbLayout;
			return null;
		}

		private void ReadScrollInfo(IScrollBarLayout scrollBar, int nBar, bool visible, bool enabled)
		{
			SCROLLINFO lpsi = new SCROLLINFO();
			lpsi.cbSize = (uint)Marshal.SizeOf(typeof(SCROLLINFO));
			lpsi.fMask = SIF_ALL;
			NativeMethods.GetScrollInfo(Handle, nBar, ref lpsi);

			scrollBar.SetScrollInfo(lpsi.nMin, lpsi.nMax, lpsi.nPos, lpsi.nPage);
			scrollBar.Visible = visible;
			scrollBar.Enabled = enabled;
		}

		private void WriteScrollInfo(IScrollBarLayout scrollBar, int nBar)
		{
			if (scrollBar.Visible)
			{
				SCROLLINFO lpsi = new SCROLLINFO();
				lpsi.cbSize = (uint)Marshal.SizeOf(typeof(SCROLLINFO));
				lpsi.fMask = SIF_ALL;
				lpsi.nMin = scrollBar.Minimum;
				lpsi.nMax = scrollBar.Maximum;
				lpsi.nPage = scrollBar.Page;
				lpsi.nPos = scrollBar.Position;
				NativeMethods.SetScrollInfo(Handle, nBar, ref lpsi, false);
			}
		}

		private void PaintScrollBar(GDISurface surface, IScrollBarLayout scrollBar)
		{
			if (scrollBar.Visible)
			{
				ScrollBarStates state = scrollBar.Enabled ? ScrollBarStates.Normal : ScrollBarStates.Disabled;
				DrawPart(surface, scrollBar, scrollBar.UpLeftArrow, ScrollBarPart.UpLeftArrow, state);
				DrawPart(surface, scrollBar, scrollBar.DownRightArrow, ScrollBarPart.DownRightArrow, state);
				DrawPart(surface, scrollBar, scrollBar.UpLeftTrack, ScrollBarPart.UpLeftTrack, state);
				DrawPart(surface, scrollBar, scrollBar.DownRightTrack, ScrollBarPart.DownRightTrack, state);
				DrawPart(surface, scrollBar, scrollBar.Thumb, ScrollBarPart.Thumb, state);
			}
		}

		private void DrawPart(GDISurface surface, IScrollBarLayout scrollBar, RectangleX bounds, ScrollBarPart part, ScrollBarStates state)
		{
			if (scrollBar.Type == ScrollBarType.Vertical)
				_renderer.DrawVerticalScrollBar(surface, bounds, part, state);
			else
				_renderer.DrawHorizontalScrollBar(surface, bounds, part, state);
		}

		/// <summary>
		/// Repaints one part on the window DC; a disabled or hidden bar, or NoWhere, draws nothing.
		/// Thumb and track hits redraw the whole track, because the thumb moves across it.
		/// </summary>
		private void RedrawScrollBar(IScrollBarLayout scrollBar, ScrollBarHitCode hitCode, ScrollBarStates state)
		{
			if (hitCode == ScrollBarHitCode.NoWhere || !scrollBar.Enabled || !scrollBar.Visible)
				return;

			IntPtr hDC = NativeMethods.GetDCEx(Handle, IntPtr.Zero, DCX_NCFLAGS);
			RectangleX window = NativeHelper.GetWindowBounds(Handle);
			GDISurface surface = ((IRendererContext)_renderer).GetSurface(window.Size);

			switch (hitCode)
			{
				case ScrollBarHitCode.UpLeftArrow:
					window = scrollBar.UpLeftArrow;
					DrawPart(surface, scrollBar, window, ScrollBarPart.UpLeftArrow, state);
					break;
				case ScrollBarHitCode.DownRightArrow:
					window = scrollBar.DownRightArrow;
					DrawPart(surface, scrollBar, window, ScrollBarPart.DownRightArrow, state);
					break;
				default:
					bool thumb = hitCode == ScrollBarHitCode.Thumb;
					window = scrollBar.Track;
					DrawPart(surface, scrollBar, scrollBar.UpLeftTrack, ScrollBarPart.UpLeftTrack, thumb ? ScrollBarStates.Normal : state);
					DrawPart(surface, scrollBar, scrollBar.DownRightTrack, ScrollBarPart.DownRightTrack, thumb ? ScrollBarStates.Normal : state);
					DrawPart(surface, scrollBar, scrollBar.Thumb, ScrollBarPart.Thumb, thumb ? state : ScrollBarStates.Normal);
					break;
			}

			surface.BitBlt(hDC, window);
			NativeMethods.ReleaseDC(Handle, hDC);
		}

		#endregion

		#region Properties

		/// <summary>
		/// When true, the default, a press on a bar captures the mouse so drags and releases
		/// outside the window still arrive.
		/// </summary>
		protected virtual bool CaptureMouse
		{
			get { return true; }
		}

		/// <summary>
		/// Whether the size box sits in the corner of a sizable window and is drawn right-aligned.
		/// </summary>
		protected virtual bool SizeBoxVisible
		{
			get { return false; }
		}

		protected IScrollableControlLayout Layout
		{
			get { return _layout; }
		}

		protected bool IsCaptured
		{
			get { return _captured; }
		}

		protected bool IsScrolling
		{
			get { return _scrolling; }
		}

		private ScrollBarStates WindowState
		{
			get { return NativeMethods.IsWindowEnabled(Handle) ? ScrollBarStates.Normal : ScrollBarStates.Disabled; }
		}

		#endregion
	}
}
