/*
 * Replaces the native push button's painting with drawing done by a pluggable renderer, while the
 * native window keeps handling input and text. WndProc routes selected messages to handlers that
 * first let the base procedure run, then update cached state (text, focus, hot/pressed mouse
 * state, accelerator and focus-cue visibility) and request a redraw. WmPaint reads that cached
 * state and the window style to pick one ButtonStates value. It then draws into an off-screen
 * surface and copies the dirty area to the screen. A renderer must be assigned before the first
 * paint, since WmPaint uses it without a null check.
 */
using System;
using System.Runtime.InteropServices;
using TelsaNex.UI.Interop;
using TelsaNex.Drawing;
using TelsaNex.VisualStyles;

namespace TelsaNex.UI
{
	internal sealed class Button32Extender : Win32ExtenderControl
	{
		// Constants
		private const int MAX_WINDOWTEXT = 512;


		// Fields
		private IButtonRenderer _renderer;
		/// <summary>
		/// Bit flags: Hot is set when the mouse enters and cleared on leave, and Pressed follows
		/// BM_SETSTATE or a held left button on entry.
		/// </summary>
		private MouseState _mouseState;
		private RectangleX _textLayout;
		private string _text;
		private bool _hideAccel;
		private bool _hideFocus;
		private bool _focused;
		/// <summary>
		/// True while a TrackMouseEvent leave request is active, so that request is registered only
		/// once per hover.
		/// </summary>
		private bool _mouseTrack;


		// Constructors
		public Button32Extender(IntPtr hWND) : base(hWND)
		{
			// Keyboard prefixes start hidden until a WM_UPDATEUISTATE with UIS_CLEAR turns them
			// on.
			_hideAccel = true;
		}

		public override object Renderer
		{
			get { return _renderer; }
			set
			{
				_renderer = (IButtonRenderer)value;
				base.Renderer = value;
			}
		}





		// Windows messages
		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				case NativeMethods.WM_PAINT:
					WmPaint(ref m);
					break;
				case NativeMethods.WM_ERASEBKGND:
					WmEraseBkgrd(ref m);
					break;
				case NativeMethods.WM_SETFOCUS:
					WmSetFocus(ref m);
					break;
				case NativeMethods.WM_ENABLE:
					WmEnable(ref m);
					break;
				case NativeMethods.WM_SETTEXT:
					WmSetText(ref m);
					break;
				case NativeMethods.WM_KILLFOCUS:
					WmKillFocus(ref m);
					break;
				case NativeMethods.WM_MOUSEMOVE:
					WmMouseMove(ref m);
					break;
				case NativeMethods.WM_MOUSELEAVE:
					WmMouseLeave(ref m);
					break;
				case NativeMethods.BM_SETSTATE:
					BmSetState(ref m);
					break;
				case NativeMethods.WM_UPDATEUISTATE:
					WmUpdateUIState(ref m);
					break;
				default:
					base.WndProc(ref m);
					break;
			}
		}

		private void WmPaint(ref Message m)
		{
			NativeMethods.PAINTSTRUCT ps;
			IntPtr hDC = NativeMethods.BeginPaint(m.HWnd, out ps);
			RectangleX clip = NativeHelper.ToRectangle(ps.rcPaint);
			// BeginPaint and EndPaint stay paired even when the clip is empty, so the update
			// region is always validated.
			if (clip.IsValid)
			{
				RectangleX client = NativeHelper.GetClientRect(m.HWnd);
				GDISurface surface = ((IRendererContext)_renderer).GetSurface(client.Size);
				surface.SelectClip(clip);

				// Determine button state
				int style = NativeHelper.GetWindowLongInt(
					m.HWnd, NativeMethods.GWL_STYLE);
				ButtonStates state;
				// Priority is Disabled, then Pressed, then Hot, then Defaulted (focused or
				// BS_DEFPUSHBUTTON), then Normal; a focused button under the mouse is therefore
				// drawn Hot.
				if ((style & NativeMethods.WS_DISABLED) != 0)
					state = ButtonStates.Disabled;
				else if ((_mouseState & MouseState.Pressed) != 0)
					state = ButtonStates.Pressed;
				else if ((_mouseState & MouseState.Hot) != 0)
					state = ButtonStates.Hot;
				else if (_focused || (style & NativeMethods.BS_DEFPUSHBUTTON) != 0)
					state = ButtonStates.Defaulted;
				else
					state = ButtonStates.Normal;

				// Draw button
				if (_renderer.IsTransparent)
				{
					// A transparent renderer leaves gaps, so the parent's background is painted
					// into the surface before the button face.
					this.DrawParentBackground(surface, client, clip);
				}

				_renderer.DrawButton(surface, client, state);

				uint flags =
					NativeMethods.DT_NOCLIP |
					NativeMethods.DT_WORDBREAK;
				if (_hideAccel)
					flags |= NativeMethods.DT_HIDEPREFIX;
				flags |= NativeMethods.DT_CENTER | NativeMethods.DT_VCENTER;

				if (_text != null)
				{
					_textLayout = client;
					_renderer.DrawText(surface, _text, client, null, flags,
						GDIColor.Empty, state);
				}

				if (_focused && !_hideFocus)
					_renderer.DrawFocusRectangle(surface, _text, client, null, flags);

				// The whole client is drawn off-screen, but only the clip area is copied to the
				// window DC.
				surface.BitBlt(hDC, clip);
			}
			NativeMethods.EndPaint(m.HWnd, ref ps);
			m.Result = IntPtr.Zero;
		}

		private void WmSetText(ref Message m)
		{
			// The base procedure runs first so the native window stores the text; the same lParam
			// string is then cached for painting.
			base.WndProc(ref m);

			_text = Marshal.PtrToStringAuto(m.LParam);
			this.Redraw();

			// TRUE tells the sender the text was set.
			m.Result = new IntPtr(1);
		}

		private void WmUpdateUIState(ref Message m)
		{
			int action = NativeHelper.LOWORD(m.WParam);
			int flags = NativeHelper.HIWORD(m.WParam);
			if (action == NativeMethods.UIS_INITIALIZE)
			{
				// UIS_INITIALIZE only ever hides cues and UIS_CLEAR only ever shows them; other
				// actions leave both flags unchanged.
				if ((flags & NativeMethods.UISF_HIDEACCEL) != 0)
					_hideAccel = true;
				if ((flags & NativeMethods.UISF_HIDEFOCUS) != 0)
					_hideFocus = true;
			}
			else if (action == NativeMethods.UIS_CLEAR)
			{
				if ((flags & NativeMethods.UISF_HIDEACCEL) != 0)
					_hideAccel = false;
				if ((flags & NativeMethods.UISF_HIDEFOCUS) != 0)
					_hideFocus = false;
			}

			base.WndProc(ref m);
			this.Redraw();
		}

		private void WmEnable(ref Message m)
		{
			base.WndProc(ref m);

			this.Redraw();
		}

		private void WmEraseBkgrd(ref Message m)
		{
			// A nonzero result marks the background as erased, so the default erase is skipped and
			// WmPaint paints every pixel itself.
			m.Result = new IntPtr(1);
		}

		private void WmSetFocus(ref Message m)
		{
			base.WndProc(ref m);

			_focused = true;
			this.Redraw();
		}

		private void WmKillFocus(ref Message m)
		{
			base.WndProc(ref m);
			_focused = false;
			this.Redraw();
		}

		private void WmMouseMove(ref Message m)
		{
			base.WndProc(ref m);

			// Hot is set only on the first move after entering; later moves change nothing until
			// WM_MOUSELEAVE resets the state to None.
			if (_mouseState == MouseState.None)
			{
				_mouseState = MouseState.Hot;
				if ((NativeHelper.TOINT32(m.WParam) & NativeMethods.MK_LBUTTON) != 0)
					_mouseState |= MouseState.Pressed;
				this.Invalidate();
			}

			// Request mouse leave message
			if (_mouseTrack == false)
			{
				NativeMethods.TRACKMOUSEEVENT tme;
				tme.cbSize = (uint)Marshal.SizeOf(typeof(NativeMethods.TRACKMOUSEEVENT));
				tme.hwndTrack = m.HWnd;
				tme.dwFlags = NativeMethods.TME_LEAVE;
				tme.dwHoverTime = 0;
				NativeMethods.TrackMouseEvent(ref tme);

				// Reset in WmMouseLeave, so the next entry registers a new leave request.
				_mouseTrack = true;
			}
		}

		private void BmSetState(ref Message m)
		{
			base.WndProc(ref m);
			// wParam TRUE adds Pressed and any other value removes it, leaving Hot untouched.
			if (NativeHelper.TOINT32(m.WParam) == NativeMethods.TRUE)
				_mouseState |= MouseState.Pressed;
			else
				_mouseState &= ~MouseState.Pressed;
			this.Redraw();
		}

		private void WmMouseLeave(ref Message m)
		{
			_mouseState = MouseState.None;
			_mouseTrack = false;
			this.Invalidate();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && !this.IsDisposed)
			{
				_renderer = null;
				_text = null;
			}
			base.Dispose(disposing);
		}

		private void DrawParentBackground(GDISurface surface, RectangleX bounds, RectangleX clip)
		{
			IntPtr hParentWnd = NativeMethods.GetParent(this.Handle);
			PaintParentBkgrdEventArgs e = new PaintParentBkgrdEventArgs(surface, this.Handle, clip);
			// The GCHandle passes the managed event args through lParam; freeing it right after
			// SendMessageW is possible because SendMessageW returns only after the parent has
			// handled the message.
			GCHandle gch = GCHandle.Alloc(e);
			IntPtr result = NativeMethods.SendMessageW(
				hParentWnd, NativeMethods.SM_PAINTPARENTBKGRD, IntPtr.Zero, (IntPtr)gch);
			gch.Free();

			// A zero result means the parent did not paint, so the clip is filled with a fallback
			// brush instead.
			if (result == IntPtr.Zero && _renderer != null)
			{
				if (Platform.IsWinVistaPlus || Platform.IsWin70)
				{
					surface.FillRectangle(clip, SystemColorCache.Menu);
				}
				else if (Platform.IsWin80)
				{
					surface.FillRectangle(clip, SystemColorCache.Menu);
				}
				else
				{
					surface.FillRectangle(clip, _renderer.DefaultBkgrdBrush);
				}
			}
		}

		protected override void InitializeControl(IntPtr handle)
		{
			base.InitializeControl(handle);

			_text = NativeHelper.GetWindowText(handle);
			// Seeds the cached text and focus from the window as it stands, so the first paint
			// matches it.
			_focused = NativeMethods.GetFocus() == this.Handle;
		}
	}
}
