/*
 * Wraps one native GDI pen handle together with the GDIColor it was made from. Every constructor
 * creates the pen immediately with the same leading arguments, so pens differ only in color.
 * Dispose deletes the handle once and zeroes it. The finalizer deletes it only when Dispose was
 * never called.
 */
namespace TelsaNex.Drawing
{
	using System;
	using TelsaNex.Drawing.Interop;

	internal sealed class GDIPen : IDisposable,ICloneable
	{
		private IntPtr _handle;
		private GDIColor _color;
		private bool _disposed=false;

		/// <summary>
		/// Used by Clone. It creates a separate native pen, so each instance owns and deletes only
		/// its own handle.
		/// </summary>
		private GDIPen(GDIPen source)
		{
			_color=source._color;
			_handle=NativeMethods.CreatePen(0,1,_color.Value);
		}

		public GDIPen(GDIColor color)
		{
			_color=color;
			_handle=NativeMethods.CreatePen(0,1,color.Value);
		}

		public GDIPen(System.Drawing.Color color)
		{
			_color = new GDIColor(color);
			_handle=NativeMethods.CreatePen(0,1,_color.Value);
		}

		public GDIPen(int color)
		{
			_color = new GDIColor(color);
			_handle = NativeMethods.CreatePen(0,1,color);
		}

		~GDIPen()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			this.Dispose(true);

			// This object will be cleaned up by the Dispose method.
			// Therefore, you should call GC.SupressFinalize to
			// take this object off the finalization queue 
			// and prevent finalization code for this object
			// from executing a second time.
			GC.SuppressFinalize(this);
		}

		/// <param name="disposing">
		/// False when the method is called from within garbage collector
		/// thread. In this case it is not safe to call Dispose() for other
		/// graphics objects since they was probably already disposed by
		/// GC (the order of disposing is not gauranteed).
		/// </param>
		internal void Dispose(bool disposing)
		{
			if (disposing == false)
			{
				// We can call delete directly since this Finalize method is called from
				// within GC's thread

				if (_handle != IntPtr.Zero)
					NativeMethods.DeleteObject(_handle);
			}
			else if (this._disposed == false)
			{
				// After this branch Handle returns IntPtr.Zero, and a second Dispose call does
				// nothing.
				if (_handle != IntPtr.Zero)
					NativeMethods.DeleteObject(_handle);

				_handle = IntPtr.Zero;
				this._disposed = true;
			}
		}

		public object Clone()
		{
			return new GDIPen(this);
		}

		public bool IsDisposed
		{
			get { return _disposed; }
		}

		public GDIColor Color
		{
			get { return _color; }
		}

		/// <summary>
		/// Becomes IntPtr.Zero after Dispose, so a copy kept across disposal refers to a deleted
		/// pen.
		/// </summary>
		public IntPtr Handle
		{
			get	{ return _handle; }
		}
	}
}
