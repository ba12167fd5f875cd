/*
 * Colours a native static control, known only by its handle, from an IStaticRenderer: the
 * WM_CTLCOLORSTATIC its parent receives is reflected here (as 0x9138) and answered with the
 * renderer's text and background colours and background brush. The renderer must be assigned
 * before the first colour request.
 */
using System;
using TelsaNex.Drawing;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
	internal sealed class Static32Extender : Win32ExtenderControl
	{
		private const int SM_REFLECT_CTLCOLORSTATIC = 0x9138;

		private IStaticRenderer _renderer;

		public Static32Extender(IntPtr hWnd) : base(hWnd) { }

		protected override void WndProc(ref Win32ExtenderControl.Message m)
		{
			if (m.Msg == SM_REFLECT_CTLCOLORSTATIC)
				SmReflectCtlColorStatic(ref m);
			else
				base.WndProc(ref m);
		}

		/// <summary>
		/// WParam is the static's device context; the returned brush belongs to the renderer.
		/// </summary>
		private void SmReflectCtlColorStatic(ref Win32ExtenderControl.Message m)
		{
			NativeMethods.SetTextColor(m.WParam, _renderer.TextColor.Value);
			NativeMethods.SetBkColor(m.WParam, _renderer.BackColor.Value);
			m.Result = _renderer.BkgrdBrush.Handle;
		}

		public override object Renderer
		{
			get { return _renderer; }
			set
			{
				_renderer = (IStaticRenderer)value;
				base.Renderer = value;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && !IsDisposed)
				_renderer = null;
			base.Dispose(disposing);
		}
	}
}
