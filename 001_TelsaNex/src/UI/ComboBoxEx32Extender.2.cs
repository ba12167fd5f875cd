using System;
using System.Windows.Forms;
using TelsaNex.Drawing;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
	/// <summary>
	/// Represents an extender object that extends the capabilities of the base
	/// <see cref="Win32ExtenderControl">Win32ExtenderControl</see> class to provide additional functionality for the
	/// <see cref="ComboBoxEx32Extender">ComboBoxEx32Extender</see> control.
	/// </summary>
	internal sealed class ComboBoxEx32Extender : Win32ExtenderControl
	{
		private IComboBoxRenderer _renderer;
		private int _style;

		/// <summary>
		/// Initializes a new instance of the <see cref="ComboBoxEx32Extender">ComboBoxEx32Extender</see>.
		/// </summary>
		/// <param name="hWnd">A <see cref="IntPtr">IntPtr</see> that specifies the original window handle.</param>
		/// <exception cref="ArgumentNullException">The <i>hWnd</i> parameter was NULL.</exception>
		public ComboBoxEx32Extender(IntPtr hWnd)
			: base(hWnd)
		{
		}

		///
		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				case 0x9111:		SmReflectCommand(ref m);	return;		// SM_REFLECTCOMMAND
			}
			base.WndProc(ref m);
		}

		/// <summary>
		/// Processes Windows SM_REFLECTCOMMAND messages.
		/// </summary>
		/// <param name="m">The Windows <see cref="Message">Message</see> to process.</param>
		private void SmReflectCommand(ref Message m)
		{
			int cmd = NativeHelper.TOINT32(m.WParam);
			if ((cmd == 7) || (cmd == 8))		// CBN_DROPDOWN || CBN_CLOSEUP
			{
				if ((_style & 0x0030) != 0)		// CBS_DROPDOWN || CBS_DROPDOWNLIST
				{
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Processes Windows WM_CTLCOLORLISTBOX messages.
		/// </summary>
		/// <param name="m">The Windows <see cref="Message">Message</see> to process.</param>
		private void WmCtlColorListBox(ref Message m)
		{
			DefWndProc(ref m);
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
				_renderer = (IComboBoxRenderer) value;
				base.Renderer = value;
			}
		}

		#endregion

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="ComboBoxEx32Extender">ComboBoxEx32Extender</see> and
		/// optionally releases the managed resources.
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

			UpdateVisualStyles(false);
			_style = NativeHelper.GetWindowLongInt(handle, NativeMethods.GWL_STYLE);
		}
	}
}
