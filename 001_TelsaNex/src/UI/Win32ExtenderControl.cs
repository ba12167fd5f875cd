/*
 * Subclasses an existing native window by swapping its window procedure for a managed callback, so
 * the skin engine can intercept messages while all others go on to the procedure it replaced.
 * Extend(true) installs the hook and then calls InitializeControl, and Extend(false) restores the
 * old procedure and then calls RestoreControl; derived classes override WndProc and those two
 * hooks. Color messages are reflected to the control in lParam, notifications are answered by
 * senders that identify themselves through a query message, and some command codes are passed on
 * to the sending control. The other methods resize, repaint and restyle the same handle, and
 * disposal puts the old procedure back.
 */
using System;
using System.Runtime.InteropServices;
using TelsaNex.Drawing;
using TelsaNex.UI.Interop;
using TelsaNex.UI.Renderers;

namespace TelsaNex.UI
{
	internal abstract class Win32ExtenderControl : IExtenderControl, IDisposable
	{
		/// <summary>
		/// Mutable copy of one window message; handlers write their answer into Result, which
		/// Callback returns to Windows.
		/// </summary>
		internal struct Message
		{
			public nint HWnd;
			public int  Msg;
			public nint LParam;
			public nint WParam;
			public nint Result;

			public Message(nint handle, int message, nint wparam, nint lparam)
			{
				this.HWnd   = handle;
				this.Msg    = message;
				this.LParam = lparam;
				this.WParam = wparam;
				this.Result = IntPtr.Zero;
			}
		} //Message

		[Flags]
		internal enum MouseButtons
		{
			None   = 0,
			Left   = 0x00100000,
			Right  = 0x00200000,
			Middle = 0x00400000
		} //MouseButtons

		/// <summary>
		/// Held in a field so the delegate stays reachable for as long as the window's procedure
		/// points to it.
		/// </summary>
		private NativeMethods.WindowProcedure _WndProc;

		private object	_renderer;
		/// <summary>
		/// Procedure found on the window before subclassing; DefWndProc forwards to it and
		/// UnSubclassWindow writes it back.
		/// </summary>
		private nint	_previousWndProc;
		/// <summary>
		/// Address read back after installing the callback; zero means not subclassed.
		/// </summary>
		private nint	_subclassedWndProc;
		private nint	_handle;

		private bool	_designMode;
		private bool	_overrideVS;

		private bool	_extended;
		private bool	_subclassed;
		private bool	_disposed;

		private EventHandler	_handleDestroyed;

		public Win32ExtenderControl(nint hWND)
		{
			_handle     = hWND;
			// The override is on by default, so UpdateVisualStyles acts unless
			// OverrideVisualStyles is cleared.
			_overrideVS = true;

			_WndProc = new NativeMethods.WindowProcedure(Callback);
		} //Win32ExtenderControl

		~Win32ExtenderControl()
		{
			Dispose(false);
		} //~Win32ExtenderControl

		private nint Callback(nint hwnd, int msg, nint wparam, nint lparam)
		{
			Message m = new Message(hwnd, msg, wparam, lparam);

			// Messages arriving while _subclassedWndProc is zero skip the custom handlers and go
			// straight on.
			if(_subclassedWndProc != IntPtr.Zero)
				WndProc(ref m);
			else
				DefWndProc(ref m);

			return m.Result;
		} //Callback

		protected virtual void WndProc(ref Message m)
		{
			switch(m.Msg)
			{
				case ShellApi.WM_NOTIFY:
					WmNotify(ref m);
					return;
				case ShellApi.WM_COMMAND:
					WmCommand(ref m);
					return;
				case ShellApi.WM_CTLCOLOREDIT:
				case ShellApi.WM_CTLCOLORLISTBOX:
				case ShellApi.WM_CTLCOLORBTN:
				case ShellApi.WM_CTLCOLORSTATIC:
					WmCtlColor(ref m);
					return;
				// A query message answered with a fixed marker; WmNotify sends the same query to
				// other windows to recognize instances of this class.
				case 0x3904:
					SmQueryExtender(ref m);
					return;
			}
			DefWndProc(ref m);
		} //WndProc

		private void WmCtlColor(ref Message m)
		{
			// Reflects the message to the control in lParam as 0x9000 plus the original number,
			// e.g. 0x0133 becomes 0x9133; a zero reply means the control did not answer, so the
			// previous procedure does.
			m.Result = NativeMethods.SendMessageW(m.LParam, (uint)(NativeMethods.WM_REFLECT + m.Msg), m.WParam, m.LParam);
			if(m.Result == IntPtr.Zero)
				DefWndProc(ref m);
		} //WmCtlColor

		private void SmQueryExtender(ref Message m)
		{
			m.Result = new IntPtr(0x328B9119);
		} //SmQueryExtender

		private void WmCommand(ref Message m)
		{
			// The previous procedure handles the command first and its result is kept; only codes
			// 7 and 8 from the high word of wParam are then passed to the control in lParam, and
			// that reply is ignored.
			DefWndProc(ref m);

			int code = NativeHelper.HIWORD(m.WParam);

			if(code == NativeMethods.CBN_DROPDOWN || code == NativeMethods.CBN_CLOSEUP)
				NativeMethods.SendMessageW(m.LParam, (int)SubclassMessages.SM_REFLECTCOMMAND, code, (nint)0);
		} //WmCommand

		private void WmNotify(ref Message m)
		{
			NativeMethods.NMHDR pnmh = (NativeMethods.NMHDR)Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.NMHDR));
			// Only notifications with code -12 from a known sender qualify, and the sender must
			// answer the query with the marker before it receives the notification as message
			// 0x9400.
			if(pnmh.code == NativeMethods.NM_CUSTOMDRAW && pnmh.hwndFrom != IntPtr.Zero)
			{
				if(NativeMethods.SendMessageW(pnmh.hwndFrom, 0x3904, 0, 0) == 0x328B9119)
				{
					m.Result = NativeMethods.SendMessageW(pnmh.hwndFrom, (int)UserMessages.SM_REFLECTNMCUSTOMDRAW, m.WParam, m.LParam);
					// Any reply other than 0x01000000 is final; that value, or a sender without
					// the marker, lets the previous procedure handle the notification.
					if (NativeHelper.TOINT32(m.Result) != 0x01000000)
						return;
				}
			}
			DefWndProc(ref m);
		} //WmNotify

		/// <summary>
		/// Subscribers are combined without a lock: each attempt builds a new delegate and stores
		/// it only if the field still holds the value read, retrying otherwise.
		/// </summary>
		public event EventHandler HandleDestroyed
		{
			add
			{
				EventHandler expected;
				EventHandler current = _handleDestroyed;
				do
				{
					expected = current;
					EventHandler updated = (EventHandler)Delegate.Combine(expected, value);
					current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _handleDestroyed, updated, expected);
				}
				while(current != expected);
			}
			remove
			{
				EventHandler expected;
				EventHandler current = _handleDestroyed;
				do
				{
					expected = current;
					EventHandler updated = (EventHandler)Delegate.Remove(expected, value);
					current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _handleDestroyed, updated, expected);
				}
				while(current != expected);
			}
		} //HandleDestroyed

		/// <summary>
		/// Does nothing when the state is unchanged, so the window is never hooked or restored
		/// twice in a row.
		/// </summary>
		public void Extend(bool activate)
		{
			if(_extended != activate)
			{
				_extended = activate;
				if(_extended)
				{
					SubclassWindow(_handle);
					InitializeControl(_handle);
				}
				else
				{
					UnSubclassWindow(_handle);
					RestoreControl(_handle);
				}
			}
		} //Extend

		public bool IsExtended
		{
			get { return _extended; }
		} //IsExtended

		public bool IsDisposed
		{
			get	{ return _disposed; }
		} //IsDisposed

		public bool IsCompositeControl
		{
			get { return false; }
		} //IsCompositeControl 

		public bool DesignMode
		{
			get { return _designMode; }
			set { _designMode = value; }
		} //DesignMode

		public virtual void Refresh()
		{
			Invalidate();
		} //Refresh

		/// <summary>
		/// Only removes the hook; _extended keeps its value and the instance is not disposed.
		/// </summary>
		public virtual void Destroy()
		{
			UnSubclassWindow(_handle);
		} //Destroy

		public virtual object Renderer {
			get { return _renderer; }
			set { _renderer = value; }
		} //Renderer

		public System.Windows.Forms.Control Control
		{
			get { return null; }
		} //Control

		public nint Handle
		{
			get {return _handle; }
		} //Handle

		public virtual bool IsToolStrip
		{
			get { return false; }
		} //IsToolStrip

		public virtual bool IsForm
		{
			get { return false; }
		} //IsForm

		public bool IsHandleCreated
		{
			get { return _handle != IntPtr.Zero; }
		} //IsHandleCreated

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		} //Dispose

		protected virtual void Dispose(bool disposing)
		{
			// Finalizer path: the previous procedure is written back when the window was
			// subclassed, the handle is set and it still names a window.
			if(!disposing)
			{
				if(_subclassed && _handle != IntPtr.Zero && NativeMethods.IsWindow(_handle))
					NativeHelper.SetWindowLong(_handle, Constants.GWLP_WNDPROC, _previousWndProc);
			}
			else if(!_disposed)
			{
				// Runs once; clearing the handle afterwards makes the handle-based methods do
				// nothing.
				UnSubclassWindow(_handle);

				_handle            = IntPtr.Zero;
				_WndProc           = null;
				_previousWndProc   = IntPtr.Zero;
				_subclassedWndProc = IntPtr.Zero;

				_renderer = null;

				_handleDestroyed = null;

				_disposed = true;
			}
		} //Dispose

		protected void DefWndProc(ref Message m)
		{
			// Falls back to DefWindowProcW when no previous procedure was recorded.
			if(_previousWndProc != IntPtr.Zero)
				m.Result = NativeMethods.CallWindowProcW(_previousWndProc, m.HWnd, m.Msg, m.WParam, m.LParam);
			else
				m.Result = NativeMethods.DefWindowProcW(m.HWnd, m.Msg, m.WParam, m.LParam);
		} //DefWndProc

		public void PreTranslateMessage(ref Message m)
		{
			DefWndProc(ref m);
		} //PreTranslateMessage

		protected void SubclassWindow(nint handle)
		{
			if(!_subclassed)
			{
				// Reading the current procedure first skips the swap when the window already runs
				// this callback.
				nint wndProc = NativeHelper.GetWindowLongPtr(handle, Constants.GWLP_WNDPROC);
				if(wndProc != _subclassedWndProc)
				{
					_previousWndProc = wndProc;

					NativeHelper.SetWindowLong(handle, Constants.GWLP_WNDPROC, _WndProc);
					_subclassedWndProc = NativeHelper.GetWindowLongPtr(handle, Constants.GWLP_WNDPROC);

					_subclassed = true;
				}
			}
		} //SubclassWindow

		protected void UnSubclassWindow(nint handle)
		{
			if(_subclassed)
			{
				if(_handle != IntPtr.Zero)
				{
					// The window may already be destroyed; then only the flags are reset.
					if(NativeMethods.IsWindow(handle))
						NativeHelper.SetWindowLong(handle, Constants.GWLP_WNDPROC, _previousWndProc);

					_subclassedWndProc = IntPtr.Zero;
					_subclassed        = false;
				}
			}
		} //UnSubclassWindow

		protected virtual void OnHandleDestroyed()
		{
			if(_handleDestroyed != null)
				_handleDestroyed(this, EventArgs.Empty);
		} //OnHandleDestroyed

		internal virtual void OnInitDialog(){/*override this whether you want*/}

		protected virtual void InitializeControl(nint handle){/*override if needed*/}
		protected virtual void RestoreControl(nint handle){/*override if needed*/}

		public void UpdateBounds()
		{
			if(_handle != IntPtr.Zero)
				NativeMethods.SetWindowPos(_handle, IntPtr.Zero, 0, 0, 0, 0,
					NativeMethods.SWP.NOZORDER | NativeMethods.SWP.NOSIZE | NativeMethods.SWP.NOMOVE | NativeMethods.SWP.NOCOPYBITS | NativeMethods.SWP.NOREPOSITION | NativeMethods.SWP.NOACTIVATE | NativeMethods.SWP.FRAMECHANGED);
		} //UpdateBounds
	
		public void UpdateBounds2()
		{
			if(_handle != IntPtr.Zero)
			{
				NativeMethods.RECT r = new NativeMethods.RECT();

				// GetWindowRect gives screen coordinates, but NOMOVE makes SetWindowPos ignore
				// left and top, so only the size is applied.
				NativeMethods.GetWindowRect(_handle, ref r);
				NativeMethods.SetWindowPos(_handle, IntPtr.Zero, r.left, r.top, r.Width, r.Height,
					NativeMethods.SWP.NOZORDER | NativeMethods.SWP.NOMOVE | NativeMethods.SWP.NOCOPYBITS | NativeMethods.SWP.NOREPOSITION | NativeMethods.SWP.NOACTIVATE | NativeMethods.SWP.FRAMECHANGED);
			}
		} //UpdateBounds2

		public void UpdateBounds(int width, int height)
		{
			if(_handle != IntPtr.Zero)
			{
				NativeMethods.RECT r = new NativeMethods.RECT();

				NativeMethods.GetWindowRect(_handle, ref r);
				NativeMethods.SetWindowPos(_handle, IntPtr.Zero, r.left, r.top, width, height,
					NativeMethods.SWP.NOZORDER | NativeMethods.SWP.NOMOVE | NativeMethods.SWP.NOCOPYBITS | NativeMethods.SWP.NOREPOSITION | NativeMethods.SWP.NOACTIVATE | NativeMethods.SWP.FRAMECHANGED);
			}
		} //UpdateBounds

		public void UpdateBounds(int x, int y, int width, int height)
		{
			// The only overload that moves as well; x and y are used as given, in the parent's
			// client coordinates.
			if(_handle != IntPtr.Zero)
				NativeMethods.SetWindowPos(_handle, IntPtr.Zero, x, y, width, height,
					NativeMethods.SWP.NOZORDER | NativeMethods.SWP.NOCOPYBITS | NativeMethods.SWP.NOACTIVATE | NativeMethods.SWP.FRAMECHANGED);
		} //UpdateBounds

		public virtual void Invalidate()
		{
			if(_handle != IntPtr.Zero)
				NativeMethods.InvalidateRect(_handle, IntPtr.Zero, true);
		} //Invalidate

		public virtual void Redraw()
		{
			if(_handle != IntPtr.Zero)
				NativeMethods.RedrawWindow(_handle, IntPtr.Zero, IntPtr.Zero,
					NativeMethods.RDW_ERASE|NativeMethods.RDW_INVALIDATE|NativeMethods.RDW_UPDATENOW|NativeMethods.RDW_NOCHILDREN);
		} //Redraw

		protected void UpdateVisualStyles(bool enable)
		{
			// Empty strings turn the window's visual style off; a null list restores the default
			// theme.
			if(Platform.IsWinXPPlus && _overrideVS && _handle != IntPtr.Zero)
			{
				if(enable)
					NativeMethods.SetWindowTheme(_handle, string.Empty, null);
				else
					NativeMethods.SetWindowTheme(_handle, string.Empty, string.Empty);
			}
		} //UpdateVisualStyles

		protected void DrawParentBackground(GDISurface surface, RectangleX bounds, RectangleX clip)
		{
			// Recursively invoke parent backround + draw
			nint parentHandle = NativeMethods.GetParent(_handle);

			/* Note: Messaging architecture discriminates between client/non-client windows
			It is therefore required to pass second handle, which would actually be the
			window which is expecting to receive the paint background callback, while the
			first handle contains the bounds, and the surface (DC) for drawing it.
			*/
			PaintParentBkgrdEventArgs args = new PaintParentBkgrdEventArgs(surface, _handle, clip);

			// The GCHandle lets the parent recover the event-args object from lParam; SendMessageW
			// returns only after the parent handled it, so it is freed right after.
			GCHandle gch = GCHandle.Alloc(args);
			nint ret = NativeMethods.SendMessageW(parentHandle, NativeMethods.SM_PAINTPARENTBKGRD, IntPtr.Zero, (nint)gch);
			gch.Free();

			// A zero reply means the parent painted nothing, so the clip area is filled with the
			// renderer's default brush; without a renderer it stays unpainted.
			if(ret == IntPtr.Zero && this._renderer != null)
				surface.FillRectangle(clip, ((IRendererContext)this._renderer).DefaultBkgrdBrush);
		} //DrawParentBackground

		public bool OverrideVisualStyles
		{
			get { return _overrideVS; }
			set { _overrideVS = value; }
		} //OverrideVisualStyles

		public bool IsSubClassed
		{
			get	{
				// Checked live, so it turns false once another procedure replaces this one.
				IntPtr wndProc = NativeHelper.GetWindowLongPtr(_handle, Constants.GWLP_WNDPROC);
				return _subclassedWndProc != IntPtr.Zero && wndProc == _subclassedWndProc;
			}
		} //IsSubClassed
	} //Win32ExtenderControl
} //namespace
