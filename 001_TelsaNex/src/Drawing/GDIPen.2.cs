/*
 * Wraps a native GDI pen of width 1 in a given colour and owns its handle, deleting it on Dispose
 * or finalization. Clone creates a separate native pen of the same colour rather than sharing the
 * handle.
 */
using System;
using System.Drawing;

using TelsaNex.Drawing.Interop;

namespace TelsaNex.Drawing
{
	internal sealed class GDIPen : IDisposable, ICloneable
	{
		#region Class Data Members

		private IntPtr		_handle;
		private GDIColor	_color;
		private bool		_disposed;

		#endregion

		private GDIPen(GDIPen source)
		{
			_color	= source._color;
			_handle = NativeMethods.CreatePen(0, 1, _color.Value);
		}

		public GDIPen(GDIColor color)
		{
			_color	= color;
			_handle = NativeMethods.CreatePen(0, 1, color.Value);
		}

		public GDIPen(Color color)
		{
			_color	= new GDIColor(color);
			_handle = NativeMethods.CreatePen(0, 1, _color.Value);
		}

		public GDIPen(int color)
		{
			_color	= new GDIColor(color);
			// The int is passed to CreatePen unchanged as the native colour value.
			_handle = NativeMethods.CreatePen(0, 1, color);
		}

		~GDIPen()
		{
			Dispose(false);
		}

		#region IDisposable Implementation

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		internal void Dispose(bool disposing)
		{
			// On the finalizer path the handle is deleted without touching managed state. The
			// explicit path runs once, guarded by _disposed, and zeroes the handle so Handle reads
			// IntPtr.Zero afterwards.
			if (!disposing)
			{
				if (_handle != IntPtr.Zero)
					NativeMethods.DeleteObject(_handle);

				return;
			}
		
			if (!_disposed)
			{
				if (_handle != IntPtr.Zero)
					NativeMethods.DeleteObject(_handle);
			
				_handle		= IntPtr.Zero;
				_disposed	= true;
			}
		}

		#endregion
		#region ICloneable Implementation

		public object Clone()
		{
			return new GDIPen(this);
		}
       
		#endregion
		#region System Properties

		public bool IsDisposed
		{
			get
			{
				return _disposed;
			}
		}

		public GDIColor Color
		{
			get 
			{ 
				return _color;
			}
		}
		
		public IntPtr Handle
		{
			get
			{
				return _handle;
			}
		}

		#endregion
	}
}
