/*
 * Subclasses a native popup menu window so its vertical position can be forced. Each instance adds
 * itself to a shared popup count when constructed and removes itself in Destroy. While that count
 * is at most one, a non-empty shared MenuOffset overrides the Y coordinate of every move the
 * window makes.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using TelsaNex.Drawing;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{

	/// <summary>
	/// Handles the subclassing of a plain Win32 menu.
	/// </summary>
	internal sealed class Menu32Extender : Win32ExtenderControl
	{
		private IMenuRenderer _renderer;

		public Menu32Extender(IntPtr hWnd)
			: base(hWnd)
		{
			// Paired with the decrement in Destroy. The count decides whether the position
			// override below applies.
			PopupCount++;
		}

		private static PointX _menuOffset  = PointX.Empty;
		private static int _popupCount;

		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				case NativeMethods.WM_WINDOWPOSCHANGING:
					WmWindowPosChanging(ref m);
					return;
			}

			base.WndProc(ref m);
		}

		private void WmEraseBkgrd(ref Message m)
		{
			IntPtr hDc = m.WParam;
			NativeMethods.RECT r;
			NativeMethods.GetClipBox(hDc, out r);

			RectangleX clipRect = NativeHelper.ToRectangle(r);

			if (clipRect.IsValid)
			{
				GDISurface surface = _renderer.GetSurface(NativeHelper.GetClientRect(m.HWnd).Size);
				surface.Attach(hDc);
				surface.FillRectangle(clipRect, _renderer.GetSystemBrush(KnownColor.Menu));
				surface.Detach(hDc);
			}

			m.Result = new IntPtr(1);
		}

		private void WmWindowPosChanging(ref Message m)
		{
			// Default handling runs first, so the override is applied on top of the position the
			// system has already chosen.
			base.WndProc(ref m);

			// The position is changed only while a single popup is open, so any further popups
			// keep their own placement.
			if (Menu32Extender.PopupCount <= 1)
			{
				PointX offset = Menu32Extender.MenuOffset;

				if (!offset.IsEmpty)
				{
					NativeMethods.WINDOWPOS position = new NativeMethods.WINDOWPOS();
					position = (NativeMethods.WINDOWPOS) Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.WINDOWPOS));

					// When the move is allowed, the new Y is written back into the message's
					// structure and X keeps the system's value. For example, an offset of (0, 120)
					// moves a popup from y 300 to y 120.
					if ((position.flags & NativeMethods.SWP_NOMOVE) != NativeMethods.SWP_NOMOVE)
					{
						position.y = Menu32Extender.MenuOffset.Y;
						Marshal.StructureToPtr(position, m.LParam, false);
					}
				}
			}
		}

		#region Destruction

		public override object Renderer
		{
			get { return _renderer; }
			set
			{
				// Any renderer that is not an IMenuRenderer makes this cast throw.
				_renderer = (IMenuRenderer) value;
				base.Renderer = value;
			}
		}

		public override void Destroy()
		{
			base.Destroy();
			Menu32Extender.PopupCount--;
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && !IsDisposed)
			{
				_renderer = null;
			}

			base.Dispose(disposing);
		}

		protected override void InitializeControl(IntPtr handle)
		{
			base.InitializeControl(handle);
		}

		#endregion

		#region Static Properties

		public static PointX MenuOffset
		{
			get { return _menuOffset; }
			set { _menuOffset = value; }
		}

		public static int PopupCount
		{
			get { return _popupCount; }
			set { _popupCount = value; }
		}

		#endregion
	}
}
