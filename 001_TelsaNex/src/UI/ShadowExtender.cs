/*
 * The drop shadow of a top-level form or dialog: a layered, click-through tool window kept just
 * behind its owner and ShadowRenderer.ShadowSize pixels beyond it on each shadowed edge. When only
 * the right and bottom edges are shadowed, the window is shifted by the same amount, so the
 * shadow falls below and right of the owner. The owner passes its messages to OnParentMessage so
 * the shadow follows its moves, sizes, showing and hiding. Refresh places and repaints the shadow,
 * or hides it while it is disabled, not extended, without renderer, or the owner is hidden,
 * minimized or maximized. Edges that UpdateShadowMargins reports as transparent in the owner's
 * skinned frame get no shadow.
 */
using System;
using System.Windows.Forms;
using TelsaNex.Drawing;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
	internal sealed class ShadowExtender : NativeWindow, IDisposable
	{
		private const int WS_POPUP = unchecked((int)0x80000000);
		private const int WS_EX_LAYERED = 0x80000;
		private const int WS_EX_TRANSPARENT = 0x20;
		private const int WS_EX_TOOLWINDOW = 0x80;
		private const int WS_EX_NOACTIVATE = 0x8000000;
		private const int WM_DESTROY = 0x02;
		private const int WM_PAINT = 0x0F;
		private const int WM_SHOWWINDOW = 0x18;
		private const int WM_WINDOWPOSCHANGED = 0x47;
		private const int WM_NCHITTEST = 0x84;
		private const int HTTRANSPARENT = -1;
		private const int SW_HIDE = 0;
		private const int SW_SHOWNA = 8;
		private const uint SWP_NOACTIVATE = 0x10;
		private const uint LWA_ALPHA = 2;

		private IExtenderControl _owner;
		private ShadowRenderer _renderer;
		private ShadowEdges _edges;
		private ShadowEdges _transparentEdges;
		private bool _enabled;
		private bool _extended;
		private bool _animateShadow;

		public ShadowExtender(IExtenderControl owner)
		{
			_owner = owner;
			_edges = ShadowEdges.Right | ShadowEdges.Bottom;
			_enabled = true;
		}

		public ShadowRenderer Renderer
		{
			get { return _renderer; }
			set { _renderer = value; }
		}

		public ShadowEdges Edges
		{
			get { return _edges; }
			set { _edges = value; }
		}

		public bool Enabled
		{
			get { return _enabled; }
			set { _enabled = value; }
		}

		public bool AnimateShadow
		{
			get { return _animateShadow; }
			set { _animateShadow = value; }
		}

		public bool IsHandleCreated
		{
			get { return Handle != IntPtr.Zero; }
		}

		public void CreateControl()
		{
			if (!IsHandleCreated)
			{
				CreateParams cp = new CreateParams();
				cp.Style = WS_POPUP;
				cp.ExStyle = WS_EX_LAYERED | WS_EX_TRANSPARENT | WS_EX_TOOLWINDOW | WS_EX_NOACTIVATE;
				cp.Caption = ""; // Mono cannot create a window with a null caption
				CreateHandle(cp);
			}
		}

		public void Extend(bool extend)
		{
			_extended = extend;
			Refresh();
		}

		public void Refresh()
		{
			if (_owner != null && _owner.Handle != IntPtr.Zero)
				UpdateShadow(NativeMethods.IsWindowVisible(_owner.Handle));
		}

		/// <summary>
		/// Called by the owner when its frame region changes; bounds and region are the owner's,
		/// and edges names the frame edges its skin leaves transparent.
		/// </summary>
		public void UpdateShadowMargins(RectangleX bounds, IntPtr region, ShadowEdges edges)
		{
			_transparentEdges = edges;
			Refresh();
		}

		public void OnParentMessage(ref Message m)
		{
			OnParentMessage(m.Msg, m.WParam);
		}

		public void OnParentMessage(ref Win32ExtenderControl.Message m)
		{
			OnParentMessage(m.Msg, m.WParam);
		}

		private void OnParentMessage(int msg, IntPtr wParam)
		{
			if (_owner == null)
				return;
			switch (msg)
			{
				// The owner's visibility changes only after WM_SHOWWINDOW, so wParam tells it.
				case WM_SHOWWINDOW:
					UpdateShadow(wParam != IntPtr.Zero);
					break;
				case WM_WINDOWPOSCHANGED:
					Refresh();
					break;
				case WM_DESTROY:
					UpdateShadow(false);
					break;
			}
		}

		private void UpdateShadow(bool ownerVisible)
		{
			if (!IsHandleCreated)
				return;

			WindowStates states = new WindowStates(_owner.Handle);
			if (!ownerVisible || !_enabled || !_extended || _renderer == null || _renderer.ShadowSize == 0 || states.Minimized || states.Maximized)
			{
				NativeMethods.ShowWindow(Handle, SW_HIDE);
				return;
			}

			ShadowEdges edges = _edges & ~_transparentEdges;
			int size = _renderer.ShadowSize;
			RectangleX bounds = NativeHelper.GetWindowBounds(_owner.Handle);
			bounds.Inflate(
				(edges & ShadowEdges.Left) != 0 ? size : (edges & ShadowEdges.Right) != 0 ? -size : 0,
				(edges & ShadowEdges.Top) != 0 ? size : (edges & ShadowEdges.Bottom) != 0 ? -size : 0,
				(edges & ShadowEdges.Right) != 0 ? size : 0,
				(edges & ShadowEdges.Bottom) != 0 ? size : 0);

			NativeMethods.SetLayeredWindowAttributes(Handle, 0, _renderer.Opacity, LWA_ALPHA);
			NativeMethods.SetWindowPos(Handle, _owner.Handle, bounds.X, bounds.Y, bounds.Width, bounds.Height, SWP_NOACTIVATE);
			NativeMethods.ShowWindow(Handle, SW_SHOWNA);
			NativeMethods.InvalidateRect(Handle, IntPtr.Zero, false);
		}

		protected override void WndProc(ref Message m)
		{
			if (m.Msg == WM_PAINT && _renderer != null)
			{
				NativeMethods.PAINTSTRUCT ps;
				IntPtr hDC = NativeMethods.BeginPaint(m.HWnd, out ps);
				RectangleX client = NativeHelper.GetClientRect(m.HWnd);
				GDISurface surface = _renderer.GetSurface(client.Size);
				_renderer.DrawShadow(surface, client, _edges & ~_transparentEdges);
				surface.BitBlt(hDC, client);
				NativeMethods.EndPaint(m.HWnd, ref ps);
			}
			else if (m.Msg == WM_NCHITTEST)
				m.Result = new IntPtr(HTTRANSPARENT);
			else
				base.WndProc(ref m);
		}

		public void Dispose()
		{
			if (IsHandleCreated)
				try { DestroyHandle(); } catch (InvalidCastException) { ReleaseHandle(); } // Mono destroys only a control's window
			_owner = null;
			_renderer = null;
		}
	}
}
