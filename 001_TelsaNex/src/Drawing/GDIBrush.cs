/*
 * Wraps a native GDI brush, solid or pattern, whose handle is created in the constructor and owned
 * by the instance until Dispose or the finalizer deletes it. Clone builds a new native brush from
 * the stored color or pattern bitmap instead of sharing the handle, so every copy has to be disposed on its own.
 */
using System;

using TelsaNex.Drawing.Interop;

namespace TelsaNex.Drawing
{

	/// <summary>
	/// Handles the drawing interface for solid color brushes.
	/// </summary>
	internal sealed class GDIBrush : IDisposable, ICloneable
	{
		/// <summary>
		/// Native brush owned by this instance. Dispose sets it to zero, so Handle returns zero
		/// after disposal.
		/// </summary>
		private IntPtr _handle;
		private GDIColor _color;
		private GDIBitmap _bitmap;
		private bool _disposed;

		private GDIBrush(GDIBrush source)
		{
			_color = source._color;
			_bitmap = source._bitmap;
			_handle = _bitmap != null ? NativeMethods.CreatePatternBrush(_bitmap.Handle) : NativeMethods.CreateSolidBrush(_color.Value);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="GDIBrush"/> class.
		/// </summary>
		public GDIBrush(GDIColor color)
		{
			_color = color;
			_handle = NativeMethods.CreateSolidBrush(color.Value);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="GDIBrush"/> class.
		/// </summary>
		public GDIBrush(System.Drawing.Color color)
		{
			_color = new GDIColor(color);
			_handle = NativeMethods.CreateSolidBrush(_color.Value);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="GDIBrush"/> class.
		/// </summary>
		public GDIBrush(int color)
		{
			_color = new GDIColor(color);
			// The integer goes to the native call unchanged, as the native color value.
			_handle = NativeMethods.CreateSolidBrush(color);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="GDIBrush"/> class.
		/// </summary>
		public GDIBrush(GDIBitmap bitmap)
		{
			// A pattern brush has no single color, so Color reports Empty.
			_color = GDIColor.Empty;
			_bitmap = bitmap;
			_handle = NativeMethods.CreatePatternBrush(bitmap.Handle);
		}

		/// <summary>
		/// Reflects a transparent (null) brush.
		/// </summary>
		public static GDIBrush Transparent = new GDIBrush(GDIColor.Transparent);

		~GDIBrush()
		{
			Dispose(false);
		}

		/// <summary>
		/// Creates a copy of the current <see cref="GDIBrush"/> instance.
		/// </summary>
		/// <returns>A new <see cref="GDIBrush"/> that is identical to the current instance.</returns>
		public object Clone()
		{
			return new GDIBrush(this);
		}
		/// <summary>
		/// Releases all managed and unmanaged resources held by the current instance.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		internal void Dispose(bool disposing)
		{
			// This path runs only from the finalizer, which Dispose suppresses. It frees the
			// handle but leaves the fields alone, because the object is being collected.
			if (!disposing)
			{
				// Didn't receive a Dispose() call, but most likely we
				// are being destroyed and already have been disposed.
				if (_handle != IntPtr.Zero)
				{
					NativeMethods.DeleteObject(_handle);
				}
			}
			else if (!_disposed)
			{
				// Received a proper call to Dispose()
				// we have to dispose managed and unmanaged resources.
				NativeMethods.DeleteObject(_handle);
				_handle = IntPtr.Zero;
				_disposed = true;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the current instance has already been disposed.
		/// </summary>
		public bool IsDisposed
		{
			get { return _disposed; }
		}

		/// <summary>
		/// Gets a <see cref="GDIColor"/> value that reflects the color of the brush.
		/// </summary>
		/// <remarks>This property returns <see cref="GDIColor.Empty"/> if the brush is a pattern brush.</remarks>
		public GDIColor Color
		{
			get { return _color; }
		}
		/// <summary>
		/// Reflects the handle for the current instance.
		/// </summary>
		public IntPtr Handle
		{
			get { return _handle; }
		}
	}

}
