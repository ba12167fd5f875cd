using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;
using TelsaNex.Drawing;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
	/// <summary>
	/// Represents an extender object that extends the capabilities of the base
	/// <see cref="Win32ExtenderControl">Win32ExtenderControl</see> class to provide additional functionality.
	/// </summary>
	internal sealed class ViewControl32Extender : Win32ExtenderControl
	{
		private IRendererContext _renderer;

		/// <summary>
		/// Initializes a new instance of the <see cref="ViewControl32Extender">ViewControl32Extender</see>.
		/// </summary>
		/// <param name="hWnd">A <see cref="IntPtr">IntPtr</see> that specifies the original window handle.</param>
		/// <exception cref="ArgumentNullException">The <i>hWnd</i> parameter was NULL.</exception>
		public ViewControl32Extender(IntPtr hWnd)
			: base(hWnd)
		{
		}

		///
		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				case NativeMethods.WM_ERASEBKGND:		WmEraseBkgrd(ref m);		return;
				case NativeMethods.WM_NOTIFY:			WmNotify(ref m);			return;
			}
			base.WndProc(ref m);
		}

		/// <summary>
		/// Processes Windows WM_NOTIFY messages.
		/// </summary>
		/// <param name="m">The Windows <see cref="Message">Message</see> to process.</param>
		private void WmNotify(ref Message m)
		{
			NativeMethods.NMHDR nmh = (NativeMethods.NMHDR) Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.NMHDR));
			// A custom draw notification?
			if (nmh.code == NativeMethods.NM_CUSTOMDRAW)
			{
				NativeMethods.NMCUSTOMDRAW nmcd = (NativeMethods.NMCUSTOMDRAW) Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.NMCUSTOMDRAW));
				// A notification before the paint cycle begins?
				if (nmcd.dwDrawStage == NativeMethods.CDDS_PREPAINT)
				{
					// Request the item related notifications
					m.Result = (IntPtr)NativeMethods.CDRF_NOTIFYITEMDRAW;
				}
				else if (nmcd.dwDrawStage == NativeMethods.CDDS_ITEMPREPAINT)
				{
					int iItem = (int) nmcd.dwItemSpec.ToInt64();
					if (iItem == 1)
					{
						RectangleX viewRect = NativeHelper.GetClientRect(m.HWnd);
						GDISurface memDC = _renderer.GetSurface(viewRect.Size);
						memDC.Attach(nmcd.hdc);
						memDC.FillRectangle(viewRect, _renderer.DefaultBkgrdBrush);
						memDC.Detach(nmcd.hdc);
					}
					// Ok, the parent control, like a page, will continue drawing the background
					m.Result = (IntPtr)NativeMethods.CDRF_DODEFAULT;
				}
				else
				{
					// Ok, the parent control, like a page, will continue drawing the background for unhandled notifications
					m.Result = (IntPtr)NativeMethods.CDRF_DODEFAULT;
				}
			}
			else
			{
				base.WndProc(ref m);
			}
		}

		/// <summary>
		/// Processes Windows WM_ERASEBKGRD messages.
		/// </summary>
		/// <param name="m">The Windows <see cref="Message">Message</see> to process.</param>
		private void WmEraseBkgrd(ref Message m)
		{
			NativeMethods.RECT rect;
			NativeMethods.GetClipBox(m.WParam, out rect);
			RectangleX bounds = NativeHelper.ToRectangle(rect);
			if (bounds.IsValid)
			{
				RectangleX viewRect = NativeHelper.GetClientRect(m.HWnd);
				GDISurface memDC = _renderer.GetSurface(viewRect.Size);
				memDC.SelectClip(bounds);
				memDC.FillRectangle(bounds, _renderer.DefaultBkgrdBrush);
				memDC.BitBlt(m.WParam, bounds);
			}
			// The control does not require further processing
			m.Result = (IntPtr) 1;
		}

		#region IExtenderControl Members

		///
		public override object Renderer
		{
			get
			{
				return _renderer;
			}
			set
			{
				_renderer = (IRendererContext) value;
				base.Renderer = value;
			}
		}

		#endregion

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="ViewControl32Extender">ViewControl32Extender</see> and optionally
		/// releases the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && !IsDisposed)
			{
				_renderer = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Called when the <see cref="IExtenderControl">IExtenderControl</see> is gonna be extended.
		/// </summary>
		/// <param name="handle">A <see cref="IntPtr">IntPtr</see> that specifies the handle to the control.</param>
		protected override void InitializeControl(IntPtr handle)
		{
			base.InitializeControl(handle);
		}
	}
}
