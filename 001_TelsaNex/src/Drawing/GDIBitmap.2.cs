/*
 * Wraps a native bitmap handle built from a file, stream, PNG bytes, icon or managed Bitmap, or as
 * an empty 32-bit DIB of a given size. Construction from a managed bitmap converts it to an
 * HBITMAP and then scans its pixels to set the Transparent and Translucent flags. Those flags
 * later decide how ToBitmap rebuilds a managed image. PNG bytes are kept only for file and Bitmap
 * sources, so Save can write them back unchanged. The pixel helpers read and write the whole
 * bitmap as one int per pixel through GetBitmapBits and SetBitmapBits.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

using TelsaNex.Drawing.Interop;

namespace TelsaNex.Drawing
{
	internal sealed class GDIBitmap : IDisposable, ICloneable
	{
		#region Class Data Members

		private const int		RGB_MASK						= 0x00ffffff;
		/// <summary>
		/// ALPHA_MASK keeps the top byte of a 32-bit pixel and RGB_MASK keeps the lower three.
		/// Comparisons against DEFAULT_TRANSPARENT_COLOR use only the RGB bits.
		/// </summary>
		private const int		ALPHA_MASK						= unchecked(((int)0xFF000000));
		private const int		DEFAULT_TRANSPARENT_COLOR		= 0x00FF00FF;
		private const int		BITMAP_DEFAULT_BPP				= 32;

		private	IntPtr			_handle;
		/// <summary>
		/// Holds the original PNG encoding, kept only when Create was called with savePNG true; it
		/// is null otherwise.
		/// </summary>
		private byte[]			_rawData;
		private Size			_size;
		private bool			_transparent;
		private bool			_translucent;
		/// <summary>
		/// Pointer to the DIB's pixel memory, set only by the size constructor and the copy
		/// constructor. The memory belongs to the section and goes away with DeleteObject.
		/// </summary>
		private IntPtr			_dibBuffer;
		private bool			_disposed;

		#endregion

		private GDIBitmap(GDIBitmap source)
		{
			_size			= source._size;
			_transparent	= source._transparent;
			_translucent	= source._translucent;

			if (source._rawData != null)
				_rawData = (byte[])source._rawData.Clone();

			// CopyImage with LR_CREATEDIBSECTION gives the copy its own DIB section, whose pixel
			// pointer is then read back through GetObjectW.
			_handle = NativeMethods.CopyImage(source.Handle, 0, 0, 0, 0x2000 /*LR_CREATEDIBSECTION*/);

			NativeMethods.BITMAP	bmp = new NativeMethods.BITMAP();
			NativeMethods.GetObjectW(_handle, Marshal.SizeOf(typeof(NativeMethods.BITMAP)), ref bmp);
			_dibBuffer = bmp.bmBits;
		}

		public GDIBitmap(string fileName)
		{
			using (FileStream fs = File.OpenRead(fileName))
			{
				using (Bitmap bitmap = (Bitmap)Image.FromStream(fs, false, false))
					Create(bitmap, true);
			}
		}

		public GDIBitmap(Bitmap bitmap)
		{
			this.Create(bitmap, true);
		}

		public GDIBitmap(int width, int height)
		{
			this.Create(new Size(width, height));
		}

		public GDIBitmap(Icon icon)
		{
			using (Bitmap bitmap = icon.ToBitmap())
				this.Create(bitmap, false);
		}

		public GDIBitmap(Stream stream)
		{
			using (Bitmap bitmap = (Bitmap)Image.FromStream(stream, false, false))
				Create(bitmap, false);
		}

		public GDIBitmap(Stream stream, bool verify)
		{
			using (Bitmap bitmap = (Bitmap)Image.FromStream(stream, false, false))
				this.Create(bitmap, false);
		}

		public GDIBitmap(byte[] pngData)
		{
			using (MemoryStream stream = new MemoryStream(pngData))
			{
				using (Bitmap bitmap = (Bitmap)Image.FromStream(stream, false, false))
					Create(bitmap, false);
			}
		}

		~GDIBitmap()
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
			if (!disposing)
			{
				if (_handle != IntPtr.Zero)
					NativeMethods.DeleteObject(_handle);

				return;
			}
		
			if (!_disposed)
			{
				NativeMethods.DeleteObject(_handle);
			
				_handle		= IntPtr.Zero;
				_rawData	= null;
				_disposed	= true;
			}
		}
		
		#endregion
		#region ICloneable Implementation

		public object Clone()
		{
			return new GDIBitmap(this);
		}
		#endregion
        #region Internal methods

		private void Create(Bitmap bitmap, bool savePNG)
		{
			_size	= bitmap.Size;

			if (savePNG)
				_rawData	= GetPNGData(bitmap);

			// GetHbitmap uses black as the background colour. VerifyImage must run after this line
			// because it reads pixels from the new handle.
			_handle	= bitmap.GetHbitmap(Color.Black);

			if (_handle == IntPtr.Zero)
				throw new Win32Exception(Marshal.GetLastWin32Error(), "GDIBitmap.Create (Invalid bitmap handle)");

			this.VerifyImage(bitmap);
		}

		private void Create(Size size)
		{
			NativeMethods.BITMAPINFO	bmi = new NativeMethods.BITMAPINFO();

			bmi.bmiHeader.biSize			= (uint)Marshal.SizeOf(typeof(NativeMethods.BITMAPINFO));
			bmi.bmiHeader.biWidth			= size.Width;
			// A negative height makes the DIB top-down, so row 0 is the top row in memory.
			bmi.bmiHeader.biHeight			= -size.Height;
			bmi.bmiHeader.biPlanes			= 1;
			bmi.bmiHeader.biBitCount		= BITMAP_DEFAULT_BPP;
			bmi.bmiHeader.biCompression		= NativeMethods.BI_RGB;

			_handle	= NativeMethods.CreateDIBSection(IntPtr.Zero, ref bmi, NativeMethods.DIB_RGB_COLORS, out _dibBuffer, IntPtr.Zero, 0);

			if (_handle == IntPtr.Zero)
				throw new Win32Exception(Marshal.GetLastWin32Error(), "Unable to create DIB Bitmap");

			_size = size;
		}

		public void Save(Stream stream)
		{
			// Stored PNG bytes are written verbatim. Otherwise the HBITMAP is encoded to PNG
			// through Image.FromHbitmap, which does not keep alpha.
			if (_rawData != null)
			{
				stream.Write(_rawData, 0, _rawData.Length);
			}
			else
			{
				using (Bitmap bmp = Image.FromHbitmap(_handle))
					bmp.Save(stream, ImageFormat.Png);
			}
		}

		#endregion New Methods

		#region Public Methods

		public void Flip(RotateFlipType flipType)
		{
			int		bits = _size.Width * _size.Height;
			int[]	rgbBits = new int[bits];

			if (NativeMethods.GetBitmapBits(_handle, bits * 4, rgbBits) > 0)
			{
				int[]	newBits = new int[bits];

				// Each branch reads pixels in source order and writes them to a mirrored index.
				// FlipX reverses each row: with width 3, row 0 starts at si=2, so source pixels 0,
				// 1, 2 land at 2, 1, 0.
				if (flipType == RotateFlipType.RotateNoneFlipX)
				{
					int index = 0;

					for (int y = 0; y < _size.Height; y++) 
					{
						int x, si = (y * _size.Width) + (_size.Width - 1);

						for (x = 0; x < _size.Width; x++)
							newBits[si--] = rgbBits[index++];
					}
				}
				else if (flipType == RotateFlipType.Rotate180FlipX)
				{
					int index = 0;

					for (int y  = 0; y < _size.Height; y++) 
					{
						int x;
						// Rotate180FlipX keeps each row intact but reverses the row order: source
						// row y goes to row Height-y-1.
						int	si = ((_size.Height - y - 1) * _size.Width);

						for (x = 0; x < _size.Width; x++)
							newBits[si++] = rgbBits[index++];
					}
				}
				else
				{
					int index = 0;

					for (int y  = 0; y < _size.Height; y++)
					{
						// Any other flip type reverses both rows and columns, which is a
						// 180-degree turn: the last pixel of the buffer receives the first source
						// pixel.
						int x, si = ((_size.Height - y - 1) * _size.Width) + (_size.Width - 1);

						for (x = 0;  x < _size.Width; x++) 
							newBits[si--] = rgbBits[index++];
					}
				}

				NativeMethods.SetBitmapBits(_handle, bits * 4, newBits);
			} 
		}

		public void Copy(GDIBitmap bitmap)
		{
			// Bitmaps of a different size are skipped silently. The pinned array serves as the
			// transfer buffer, and the destination is written only if at least one byte was read.
			if (_size != bitmap.Size)
				return;

			int	pixels = _size.Width * _size.Height;
			int bits = pixels * 4;

			int[]		rgbBits = new int[pixels];
			GCHandle	pHandle = GCHandle.Alloc(rgbBits, GCHandleType.Pinned);

			IntPtr	buffer = pHandle.AddrOfPinnedObject();

			if (NativeMethods.GetBitmapBits(bitmap.Handle, bits, buffer) > 0)
				NativeMethods.SetBitmapBits(_handle, bits, buffer);

			pHandle.Free();
		}

		public Bitmap ToBitmap()
		{
			Bitmap	bitmap = null;

			if (!_translucent)
			{
				// Opaque images go through FromHbitmap, which ignores alpha.
				bitmap = Image.FromHbitmap(_handle);
			}
			else
			{
				NativeMethods.BITMAP	bmp = new NativeMethods.BITMAP();
				NativeMethods.GetObjectW(_handle, Marshal.SizeOf(typeof(NativeMethods.BITMAP)), ref bmp);

				// Translucent images wrap the bitmap's own bits as premultiplied ARGB with a
				// stride of width*4. The rows are then flipped vertically.
				bitmap = new Bitmap(bmp.bmWidth, bmp.bmHeight, bmp.bmWidth * 4, 
					PixelFormat.Format32bppPArgb, bmp.bmBits);

				bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
			}

			return bitmap;
		}

		private byte[] GetPNGData(Bitmap bitmap)
		{
			byte[] rawData = null;

			using (MemoryStream stream = new MemoryStream())
			{
				bitmap.Save(stream, ImageFormat.Png);
				rawData = stream.ToArray();
			}

			return rawData;
		
		}

		public bool IsTransparentPixels(GDIColor gdiColor)
		{
			int nativeColor = gdiColor.Value;

			int		bits = _size.Width * _size.Height;
			int[]	rgbBits = new int[bits];

			// Alpha is masked off on both sides, so 0xFF102030 and 0x00102030 match the same
			// pixels. A failed read returns false.
			nativeColor &= RGB_MASK;
			bool	success = false;

			if (NativeMethods.GetBitmapBits(_handle, bits * 4, rgbBits) > 0)
			{
				for (int index = 0; index < bits; index++)
				{
					if ((rgbBits[index] & RGB_MASK) == nativeColor)
					{
						success = true;
						break;
					}
				}
			}

			return success;
		}

		/// <summary>
		/// Runs the same scan as the GDIColor overload, with the colour given as a raw int.
		/// </summary>
		public bool IsTransparentPixels(int color)
		{
			int		bits = _size.Width * _size.Height;
			int[]	rgbBits = new int[bits];

			color &= RGB_MASK;
			bool	success = false;

			if (NativeMethods.GetBitmapBits(_handle, bits * 4, rgbBits) > 0)
			{
				for (int index = 0; index < bits; index++)
				{
					if ((rgbBits[index]	& RGB_MASK) == color)
					{
						success = true;
						break;
					}
				}
			}

			return success;
		}

		public bool IsTranslucentPixels()
		{
			int		bits = _size.Width * _size.Height;
			int[]	rgbBits = new int[bits];

			bool	success = false;

			if (NativeMethods.GetBitmapBits(_handle, bits * 4, rgbBits) > 0)
			{
				for (int index = 0; index < bits; index++)
				{
					// Any pixel whose top byte is not 0xFF counts. The buffer is scanned until the
					// first hit.
					if ((rgbBits[index] & ALPHA_MASK) != ALPHA_MASK)
					{
						success = true;
						break;
					}
				}
			}

			return success;
		}
		#endregion
		#region Private Methods

		/// <summary>
		/// Compares the full 32-bit value, alpha included, at the four corners and the centre. It
		/// reads straight from the DIB memory that GetObjectW reports.
		/// </summary>
		private bool IsTransparent(int color)
		{
			NativeMethods.BITMAP	bmp = new NativeMethods.BITMAP();

			if (NativeMethods.GetObjectW(this.Handle, Marshal.SizeOf(typeof(NativeMethods.BITMAP)), ref bmp) != 0)
			{
				// Check top left point
				int pixelOffset = this.GetPixelOffset(0, 0);

				if (Marshal.ReadInt32(bmp.bmBits, pixelOffset * 4) == color) 
					return true;

				// Check top right point
				pixelOffset = this.GetPixelOffset(_size.Width - 1, 0);

				if (Marshal.ReadInt32(bmp.bmBits, pixelOffset * 4) == color) 
					return true;

				// Bottom right point
				pixelOffset = this.GetPixelOffset(_size.Width - 1, _size.Height - 1);

				if (Marshal.ReadInt32(bmp.bmBits, pixelOffset * 4) == color) 
					return true;

				// Bottom left point
				pixelOffset = this.GetPixelOffset(0, _size.Height - 1);

				if (Marshal.ReadInt32(bmp.bmBits, pixelOffset * 4) == color) 
					return true;

				// Center
				pixelOffset = this.GetPixelOffset(_size.Width / 2, _size.Height / 2);

				if (Marshal.ReadInt32(bmp.bmBits, pixelOffset * 4) == color) 
					return true;
			}

			return false;
		}

		private int GetPixelOffset(int x, int y)
		{
			// Counts rows from the bottom. In a 4x3 bitmap, (0,0) maps to index (3-0-1)*4+0 = 8,
			// the start of the last stored row.
			return (_size.Height - y - 1) * _size.Width + x;
		}

		#endregion
		#region Im-Er-Export Facilities

		internal bool VerifyImage(Bitmap bitmap)
		{
			bool hasAlpha = ((bitmap.Flags & (int)ImageFlags.HasAlpha) != 0);

			int		bits = bitmap.Width * bitmap.Height;
			int[] rgbBits = new int[bits];

			if (NativeMethods.GetBitmapBits(this.Handle, bits * 4, rgbBits) > 0)
			{
				// Only every second pixel of the first half of the buffer is examined: 100 pixels
				// give bits=50 and indices 0, 2, ... 48, which is 25 samples. Alpha is tested only
				// when the source reports HasAlpha. The first hit of either kind ends the scan, so
				// at most one flag is set.
				bits /= 2;

				for (int index = 0; index < bits; index += 2)
				{
					if (hasAlpha && (rgbBits[index] & ALPHA_MASK) != ALPHA_MASK)
					{
						_translucent = true;
						break;
					}
					
					if ((rgbBits[index] & RGB_MASK) == DEFAULT_TRANSPARENT_COLOR)
					{
						_transparent = true;
						break;
					}
				}
			}

			return (_transparent || _translucent);
		}

		#endregion Im-Er-Export Facilities
		#region System Properties

		public int[] GetBitmapBits()
		{
			int		bits = _size.Width * _size.Height;
			int[]	rgbBits = new int[bits];

			// Reading zero bytes is treated as a failure and raises Win32Exception.
			if (NativeMethods.GetBitmapBits(_handle, bits * 4, rgbBits) == 0)
				throw new Win32Exception("Unable to read bitmap data (GetBitmapBits)");
				
			return rgbBits;
		}


		public byte[] RawData
		{
			get
			{
				return _rawData;
			}
		}

		public bool Transparent
		{
			get
			{
				return _transparent;
			}
		}

		public bool Translucent
		{
			get
			{
				return _translucent;
			}
		}

		public Size Size
		{
			get
			{
				return _size;
			}
		}

		public int Width
		{
			get
			{
				return _size.Width;
			}
		}

		public int Height
		{
			get
			{
				return _size.Height;
			}
		}

		public bool IsDisposed
		{
			get
			{
				return _disposed;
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
