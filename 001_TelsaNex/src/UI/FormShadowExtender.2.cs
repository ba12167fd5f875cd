using System;
using System.Windows.Forms;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
	/// <summary>
	/// Extender that adds a drop shadow to a top-level form.
	/// </summary>
	internal sealed class FormShadowExtender : WinFormsExtenderControl, IShadowWindow
	{
		/// <summary>
		/// message posted to resize and redraw the shadow
		/// </summary>
		private const int WM_SV2UPDATEREGION = 0x390D;

		/// <summary>
		/// DWMWA_DISALLOW_PEEK window attribute
		/// </summary>
		private const uint DWMWA_DISALLOW_PEEK = 11;

		/// <summary>
		/// reference to the hosted form
		/// </summary>
		private Form _form;

		/// <summary>
		/// shadow of the hosted form
		/// </summary>
		private ShadowExtender _shadow;

		#region public methods

		public FormShadowExtender(Form form) : base(form)
		{
			_form = form;
			_shadow = new ShadowExtender(this);

			_form.FormClosed += new FormClosedEventHandler(form_FormClosed);
		}

		/// <summary>
		/// See base class implementation.
		/// </summary>
		public override void Refresh()
		{
			if (!IsExtended)
				return;
		}

		#endregion

		#region public properties

		public override object Renderer
		{
			get { return base.Renderer; }
			set { base.Renderer = value; }
		}

		public override bool IsForm
		{
			get { return true; }
		}

		/// <summary>
		/// Gets the shadow of the hosted form.
		/// </summary>
		public ShadowExtender Shadow
		{
			get { return _shadow; }
		}

		#endregion

		#region private methods

		#region WndProc

		/// <summary>
		/// See base class implementation.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			if (DesignMode)
			{
				DefWndProc(ref m);
				return;
			}

			if (m.Msg == NativeMethods.WM_SHOWWINDOW)
			{
				WmShowWindow(ref m);
				return;
			}

			if (_shadow != null)
				_shadow.OnParentMessage(ref m);

			switch(m.Msg)
			{
				case WM_SV2UPDATEREGION :
				{
					// message received from the shadow window ->
					// resize and redraw shadow
					SmUpdateRegion(ref m);
					break;
				}

				default :
					base.WndProc(ref m);
					break;
			}

		}

		private void WmShowWindow(ref Message m)
		{
			int wParam = NativeHelper.TOINT32(m.WParam);
			int lParam = NativeHelper.TOINT32(m.LParam);

			base.WndProc(ref m);

			if (IsDisposed || _shadow == null)
				return;

			_shadow.OnParentMessage(ref m);
		}

		#endregion

		private void SmUpdateRegion(ref Message m)
		{
			_shadow.Refresh();
			m.Result = IntPtr.Zero;
		}

		protected override void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
				_form.FormClosed -= new FormClosedEventHandler(form_FormClosed);

				_shadow.Dispose();

				_form = null;
				_shadow = null;
			}
			base.Dispose(disposing);
		}

		private void form_FormClosed(object sender, FormClosedEventArgs e)
		{
			if (IsDisposed || _shadow == null)
				return;

			_shadow.Enabled = false;
			_shadow.Refresh();
		}

		protected override void InitializeControl(IntPtr handle)
		{
			base.InitializeControl(handle);

			// avoid to call this methods if the DLL is running in the context
			// of a visual designer
			if (!DesignMode)
				InitializeRuntimeForm(handle);
		}

		/// <summary>
		/// Enables/disables Windows DWM rendering.
		/// </summary>
		private void EnableDWMRendering(bool enabled)
		{
			if (!Platform.IsWinVistaPlus)
				return;

			int enable = enabled ? NativeMethods.DWMNCRP_ENABLED : NativeMethods.DWMNCRP_DISABLED;
			NativeMethods.DwmSetWindowAttribute(Handle,
				NativeMethods.DWMWA_NCRENDERING_POLICY, ref enable, sizeof(int));

			NativeMethods.ANIMATIONINFO ani = new NativeMethods.ANIMATIONINFO();
			ani.cbSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(NativeMethods.ANIMATIONINFO));
			NativeMethods.SystemParametersInfoW(NativeMethods.SPI_GETANIMATION,
				(uint)ani.cbSize, ref ani, 0);

			// disallow peek for forms if running under Win 7 and Win 8
			if (Platform.IsWin70 || Platform.IsWin80)
			{
				int on = 1;
				NativeMethods.DwmSetWindowAttribute(Handle,
					DWMWA_DISALLOW_PEEK, ref on, sizeof(uint));
			}

			// animate the shadow only with desktop composition and window animation enabled
			if (Platform.IsDesktopCompositionEnabled && ani.iMinAnimate != 0)
				_shadow.AnimateShadow = true;
			else
				_shadow.AnimateShadow = false;
		}

		/// <summary>
		/// Performs layout for the runtime form control.
		/// </summary>
		private void InitializeRuntimeForm(IntPtr handle)
		{
			EnableDWMRendering(true);

			WindowStyles windowStyles = new WindowStyles(handle);

			// if the handle was recreated,
			// send WM_SV2UPDATEREGION to restore cutted region based on 
			// current client size
			if (_form.RecreatingHandle && windowStyles.Caption)
				NativeMethods.PostMessageW(handle, WM_SV2UPDATEREGION, 0, 0);

			if (!windowStyles.Child && _form.TopLevel)
				_shadow.Extend(true);
		}

		protected override void RestoreControl(IntPtr handle)
		{
			base.RestoreControl(handle);
			_shadow.Enabled = false;
			_shadow.Refresh();
		}

		#endregion

	}
}
