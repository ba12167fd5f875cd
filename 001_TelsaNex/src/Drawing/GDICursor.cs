using System;
using TelsaNex.Drawing.Interop;

namespace TelsaNex.Drawing {
	/// <summary>
	/// GDI Cursor Object
	/// </summary>
	internal sealed class GDICursor {
		private IntPtr		_handle;

		/// <summary>
		/// Initialize a new instance of the <see cref="GDICursor"/> class.
		/// </summary>
		public GDICursor(uint resourceID) {
			_handle = NativeMethods.LoadCursorW(IntPtr.Zero, new IntPtr((long) resourceID));
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Initialize a new instance of the <see cref="GDICursor"/> class.
		/// </summary>
		public GDICursor(IntPtr handle) {
			_handle = handle;
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Object Handle
		/// </summary>
		public IntPtr Handle {
			get { return _handle; }
		}
	}
}
