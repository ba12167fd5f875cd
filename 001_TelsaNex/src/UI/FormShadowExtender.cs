/*
 * Gives a top-level form a drop shadow that follows its window messages and turns on
 * desktop-composition rendering for it. Once the form's handle exists, InitializeControl sets up
 * the DWM attributes and the shadow's animation. It then extends the shadow to top-level,
 * non-child forms. WndProc passes the form's messages to the ShadowExtender so the shadow can
 * track the form, and handles its own posted region-update message. When the form closes or the
 * extender is restored, the shadow is disabled and refreshed. The form and shadow references are
 * owned here and released in Dispose.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TelsaNex.Drawing;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
	/// <summary>
	/// Implements the Form Shadow extender control.
	/// </summary>
	internal sealed class FormShadowExtender : WinFormsExtenderControl, IShadowWindow
	{
		/// <summary>
		/// Posted to the form to refresh its shadow region.
		/// </summary>
		private const int SM_UPDATEREGION = 14605;

		/// <summary>
		/// The form object that is being extended.
		/// </summary>
		private Form _form;

		/// <summary>
		/// The shadow control for the form.
		/// </summary>
		private ShadowExtender _shadow;

		/// <summary>
		/// Initializes a new instance of the FormShadowExtender class.
		/// </summary>
		/// <param name="form">The form to extend.</param>
		public FormShadowExtender(Form form) : base(form)
		{
			// The shadow is built around this extender, which it reaches through IShadowWindow;
			// the FormClosed subscription made here is removed again in Dispose.
			_form = form;
			_shadow = new ShadowExtender(this);
			_form.FormClosed += new FormClosedEventHandler(form_FormClosed);
		}

		#region Virtual Functions

		/// <summary>
		/// Refreshes the state of the extender control.
		/// </summary>
		public override void Refresh()
		{
			if (IsExtended)
			{
			}
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the renderer object used by the extender control.
		/// </summary>
		public override object Renderer
		{
			get { return base.Renderer; }
			set { base.Renderer = value; }
		}

		/// <summary>
		/// Gets a value indicating whether the extender control hosts a Form.
		/// </summary>
		public override bool IsForm
		{
			get { return true; }
		}

		#endregion

		#region IShadowWindow Members

		public ShadowExtender Shadow
		{
			get { return _shadow; }
		}

		#endregion

		#region WinFormsExtenderControl Members

		/// <summary>
		/// Processes the client and non-client window messages.
		/// </summary>
		/// <param name="m">Specifies the message to process.</param>
		protected override void WndProc(ref Message m)
		{
			// In the designer no shadow work is done at all; every message goes straight to the
			// default window procedure.
			if (DesignMode)
			{
				DefWndProc(ref m);
				return;
			}

			// WM_SHOWWINDOW is handled apart from the general forwarding below so that base
			// processing runs first and the shadow sees the message only after the form's
			// visibility has changed; every other message reaches the shadow before the base
			// handler.
			if (m.Msg == NativeConstants.WM_SHOWWINDOW)
			{
				this.WmShowWindow(ref m);
				return;
			}

			if (_shadow != null)
				_shadow.OnParentMessage(ref m);

			switch (m.Msg)
			{
				// This private message is only posted by InitializeRuntimeForm; it is consumed
				// here and never reaches the base handler.
				case SM_UPDATEREGION:
					this.SmUpdateRegion(ref m);
					break;


				default:
					base.WndProc(ref m);
					break;
			}
		}

		/// <summary>
		/// Called when WM_SHOWWINDOW message is received.
		/// </summary>
		/// <param name="m">A Message, representing the message to process.</param>
		private void WmShowWindow(ref Message m)
		{
			base.WndProc(ref m);

			if (!IsDisposed && _shadow != null)
			{
				_shadow.OnParentMessage(ref m);
			}
		}

		/// <summary>
		/// Called when SM_UPDATEREGION message is received.
		/// </summary>
		/// <param name="m">A Message, representing the message to process.</param>
		private void SmUpdateRegion(ref Message m)
		{
			_shadow.Refresh();
			m.Result = IntPtr.Zero;
		}

		/// <summary>
		/// Releases the unmanaged resources used by the object and optionally releases
		/// the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; 
		/// false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
                // Removing a new delegate with the same target and method detaches the handler
                // added in the constructor. The IsDisposed guard makes the teardown run only once,
                // whether or not disposing is true.
                _form.FormClosed -= new FormClosedEventHandler(form_FormClosed);

                _shadow.Dispose();
				_form = null;
				_shadow = null;
			}
			base.Dispose(disposing);
		}

		private void form_FormClosed(object sender, FormClosedEventArgs e)
		{
			// On close the shadow is disabled and then refreshed, so it is redrawn in its disabled
			// state instead of staying on screen.
			if (!IsDisposed && _shadow != null)
			{
				_shadow.Enabled = false;
				_shadow.Refresh();
			}
		}

		#endregion

		#region WinFormsControlExtender Members

		/// <summary>
		/// Initializes the control that is being extended.
		/// </summary>
		/// <param name="handle">Handle to the control being extended.</param>
		protected override void InitializeControl(IntPtr handle)
		{
			// call default implementation
			base.InitializeControl(handle);

			// runtime only
			if (!DesignMode)
			{
				this.InitializeRuntimeForm(handle);
			}
		}

		/// <summary>
		/// Turns on DWM rendering of the form.
		/// </summary>
		private void EnableDWMRendering(bool enabled)
		{
			if (Platform.IsWinVistaPlus)
			{
				// For DWMWA_NCRENDERING_POLICY, 2 turns non-client rendering on and 1 turns it
				// off; size is the byte count of the int being passed.
				int value = (enabled) ? NativeMethods.DWMNCRP_ENABLED : NativeMethods.DWMNCRP_DISABLED;
				int size = 4;
				NativeMethods.DwmSetWindowAttribute(Handle,
					(uint)DwmWindowAttributes.DWMWA_NCRENDERING_POLICY, ref value, (uint)size);

				NativeMethods.ANIMATIONINFO info = new NativeMethods.ANIMATIONINFO();
				info.cbSize = Marshal.SizeOf(typeof(NativeMethods.ANIMATIONINFO));
				// SPI_GETANIMATION fills info with the system's minimize and restore animation
				// setting; iMinAnimate is zero when that animation is off.
				NativeMethods.SystemParametersInfoW(NativeConstants.SPI_GETANIMATION, (uint)info.cbSize, ref info, 0);
				if (Platform.IsWin70 || Platform.IsWin80)
				{
					// Only on Windows 7 and 8 is the form kept out of the taskbar's Aero Peek
					// preview.
					int disallowPeek = 1;
					NativeMethods.DwmSetWindowAttribute(Handle,
						(uint)DwmWindowAttributes.DWMWA_DISALLOW_PEEK, ref disallowPeek, (uint)size);
				}

				// The shadow animates only when desktop composition is on and the system's window
				// animation is enabled.
				if (!Platform.IsDesktopCompositionEnabled || info.iMinAnimate == 0)
					_shadow.AnimateShadow = false;
				else
					_shadow.AnimateShadow = true;
			}
		}

		/// <summary>
		/// Initializes the forms that is being created at runtime.
		/// </summary>
		/// <param name="handle">Handle to the Form control.</param>
		private void InitializeRuntimeForm(IntPtr handle)
		{
			this.EnableDWMRendering(true);

			// get the window styles
			WindowStyles styles = new WindowStyles(handle);

			// update the shadow form
			if (_form.RecreatingHandle && styles.Caption)
			{
				// While the handle is being recreated, the region refresh is posted rather than
				// done now. It is handled from the queue by SmUpdateRegion after recreation
				// finishes.
				NativeMethods.PostMessageW(handle, SM_UPDATEREGION, 0, 0);
			}

			// extend the form border?
			if (!styles.Child && _form.TopLevel)
				_shadow.Extend(true);
		}

		/// <summary>
		/// Restores the control to its original state.
		/// </summary>
		/// <param name="handle">A handle to the control that is being restored.</param>
		protected override void RestoreControl(IntPtr handle)
		{
			// default behavior
			base.RestoreControl(handle);

			// lose shadow
			_shadow.Enabled = false;
			// Restoring the form turns the shadow off and refreshes it, the same steps as when the
			// form closes.
			_shadow.Refresh();
		}

		#endregion
	}
}
