/*
 * Event data carrying either a native child handle or a Windows Forms control, depending on the
 * constructor used; the other property stays IntPtr.Zero or null.
 */
using System;
using System.Windows.Forms;

namespace TelsaNex.UI
{
	internal sealed class ChildHandleCreatedEventArgs : EventArgs
	{
		public ChildHandleCreatedEventArgs(IntPtr handle)
		{
			_handle = handle;
		}

		public ChildHandleCreatedEventArgs(Control control)
		{
			_control = control;
		}

		internal IntPtr Handle {
			get {
				return (_handle);
			}
		}

		internal Control Control {
			get {
				return(_control);
			}
		}

		private IntPtr _handle;
		private Control _control;
	}
}
