/*
 * Wraps a native GDI bitmap handle. The handle is loaded from a file, stream, PNG bytes, icon or
 * managed Bitmap, or created empty as a 32-bit top-down DIB section. Loading goes through Create,
 * which takes the handle from the managed image and then calls VerifyImage to sample pixels and
 * set the transparent or translucent flag. Pixel work (Flip, Copy and the transparency scans)
 * reads and writes the handle's bits as one 32-bit int per pixel. Dispose or the finalizer deletes
 * the handle.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using TelsaNex.Drawing.Interop;

namespace TelsaNex.Drawing
{
	internal sealed class GDIBitmap : IDisposable, ICloneable {

		/// <summary>
		/// Split a 32-bit pixel into its low color bytes and its top alpha byte.
		/// </summary>
		const int RGB_MASK = 0x00FFFFFF;
		const int ALPHA_MASK = unchecked((int)0xFF000000);
		const int DEFAULT_TRANSPARENT_COLOR = 0x00FF00FF;
		const int BITMAP_DEFAULT_BPP = 32;
		const uint LR_CREATEDIBSECTION = 0x00002000;

		private IntPtr _handle;
		/// <summary>
		/// Set only when Create runs with savePNG true; Save then writes these bytes back without
		/// re-encoding.
		/// </summary>
		private byte[] _rawData;
		
		private Size _size;
		private bool _transparent;
		private bool _translucent;
		/// <summary>
		/// Pixel pointer, set only by the size constructor and by Clone; loaded images leave it
		/// zero.
		/// </summary>
		private IntPtr _dibBuffer;

		private bool _disposed;

		/// <summary>
		/// Copies the flags and a separate copy of the PNG bytes, then duplicates the native
		/// bitmap. CopyImage with zero width and height keeps the source size, and the DIB-section
		/// flag gives the copy its own pixel buffer, whose pointer GetObjectW then reads.
		/// </summary>
		private GDIBitmap(GDIBitmap source)
		{
			_size = source._size;
			_transparent = source._transparent;
			_translucent = source._translucent;

			if (source._rawData != null)
				_rawData = (byte[])source._rawData.Clone();

			_handle = NativeMethods.CopyImage(source.Handle, 0, 0, 0, LR_CREATEDIBSECTION);

			NativeMethods.BITMAP bitmap = new NativeMethods.BITMAP();
			NativeMethods.GetObjectW(_handle, Marshal.SizeOf(typeof(NativeMethods.BITMAP)), ref bitmap);
			_dibBuffer = bitmap.bmBits;
		}

		/// <summary>
		/// Keeps the PNG encoding. The file stream stays open until Create returns, because an
		/// image read by Image.FromStream needs its stream while it is in use.
		/// </summary>
		public GDIBitmap(string fileName)
		{
			using (FileStream stream = File.OpenRead(fileName))
			{				
				using (Bitmap bitmap = (Bitmap)Image.FromStream(stream, false, false))
					Create(bitmap, true);
			}
		}
		
		public GDIBitmap(Bitmap bitmap)
		{
			Create(bitmap, true);
		}

		public GDIBitmap(int width, int height)
		{
			Create(new Size(width, height));
		}

		public GDIBitmap(Icon icon)
		{
			using (Bitmap bitmap = icon.ToBitmap())
				Create(bitmap, false);
		}

		public GDIBitmap(Stream stream)
		{
			using (Bitmap bitmap = (Bitmap)Image.FromStream(stream, false, false))
				Create(bitmap, false);
		}

		public GDIBitmap(Stream stream, bool verify)
		{
			using (Bitmap bitmap = (Bitmap)Image.FromStream(stream, false, false))
				Create(bitmap, false);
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
		
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The finalizer path deletes the handle only if it is still set. The explicit path deletes
		/// it once, guarded by _disposed, and clears the handle so a later finalizer call finds
		/// zero and does nothing.
		/// </summary>
		internal void Dispose(bool disposing)
		{
			if (!disposing)
			{
				if (_handle != IntPtr.Zero)
					NativeMethods.DeleteObject(_handle);
			}
			else
			{
				if (!_disposed)
				{
					NativeMethods.DeleteObject(_handle);
					
					_handle = IntPtr.Zero;
					_rawData = null;
					_disposed = true;
				}			
			}		
		}

		public object Clone()
		{
			return new GDIBitmap(this);
		}

		/// <summary>
		/// The handle must exist before VerifyImage runs, because VerifyImage reads pixels back
		/// from it. Transparent areas are filled with the black background passed to GetHbitmap.
		/// </summary>
		private void Create(Bitmap bitmap, bool savePNG)
		{
			_size = bitmap.Size;
			
			if (savePNG)
				_rawData = GetPNGData(bitmap);
			
			_handle = bitmap.GetHbitmap(Color.Black);
			
			if (_handle == IntPtr.Zero)
				throw new Win32Exception(Marshal.GetLastWin32Error(), "GDIBitmap.Create (Invalid bitmap handle)");
			
			VerifyImage(bitmap);
			
		}

		/// <summary>
		/// The negative height makes the DIB top-down. With 32 bits per pixel and BI_RGB, each
		/// pixel is one uncompressed int.
		/// </summary>
		private void Create(Size size)
		{
			NativeMethods.BITMAPINFO bitmapInfo = new NativeMethods.BITMAPINFO();
			bitmapInfo.bmiHeader.biSize = (uint)Marshal.SizeOf(typeof(NativeMethods.BITMAPINFO));
			bitmapInfo.bmiHeader.biWidth = size.Width;
			bitmapInfo.bmiHeader.biHeight = -size.Height;
			bitmapInfo.bmiHeader.biPlanes = 1;
			bitmapInfo.bmiHeader.biBitCount = BITMAP_DEFAULT_BPP ;
			bitmapInfo.bmiHeader.biCompression = NativeMethods.BI_RGB;
			_handle = NativeMethods.CreateDIBSection(IntPtr.Zero, ref bitmapInfo, NativeMethods.DIB_RGB_COLORS, out _dibBuffer, IntPtr.Zero, 0);
			
			if (_handle == IntPtr.Zero)
				throw new Win32Exception(Marshal.GetLastWin32Error(), "Unable to create DIB Bitmap");
			
			_size = size;
		}

		/// <summary>
		/// Writes the stored PNG bytes when present and otherwise re-encodes the handle, so the
		/// stream always receives PNG data.
		/// </summary>
		public void Save(Stream stream)
		{
			if (_rawData != null)
				stream.Write(_rawData, 0, _rawData.Length);
			else
				using (Bitmap bitmap = Bitmap.FromHbitmap(_handle))
					bitmap.Save(stream, ImageFormat.Png);
		}

		/// <summary>
		/// Reads all pixels (4 bytes each, hence pixels &lt;&lt; 2), writes them into a new array
		/// in mirrored order and puts that array back into the handle. The rearranging runs only
		/// when GetBitmapBits read some bytes.
		/// </summary>
		public void Flip(RotateFlipType flipType)
		{
			int pixels = _size.Width * _size.Height;
			int[] bits = new int[pixels];

			if (NativeMethods.GetBitmapBits(_handle, (pixels << 2), bits) > 0)
			{
				int[] dest = new int[pixels];
				
				// Horizontal mirror: each row is refilled from its right end. For width 3, row 0
				// writes indices 2, 1, 0.
				if (flipType == RotateFlipType.RotateNoneFlipX)
				{
					int n = 0;
					
					for (int y = 0; y < _size.Height; y++)
					{
						int destIndex = (y * _size.Width) + (_size.Width - 1);
						
						for (int x = 0; x < _size.Width; x++)
							dest[destIndex--] = bits[n++];
					}
				}
				else
					if (flipType == RotateFlipType.Rotate180FlipX)
				{
					int n = 0;

					for (int y = 0; y < _size.Height; y++)
					{
						// Rotate180FlipX is a vertical flip: source row y is copied unchanged into
						// row Height - y - 1.
						int destIndex = ((_size.Height - y - 1) * _size.Width);

						for (int x = 0; x < _size.Width; x++)
							dest[destIndex++] = bits[n++];
					}
				}
				else
				{
					int n = 0;

					for (int y = 0; y < _size.Height; y++)
					{
						// Any other flip type mirrors both ways: row y goes to row Height - y - 1
						// and is written right to left.
						int destIndex = ((_size.Height - y - 1) * _size.Width) + (_size.Width - 1);

						for (int x = 0; x < _size.Width; x++)
							dest[destIndex--] = bits[n++];
					}
				}
		
				NativeMethods.SetBitmapBits(_handle, (pixels << 2), dest);
			}			
		}

		/// <summary>
		/// Does nothing unless both bitmaps have the same size. It pins a temporary array so the
		/// native call can fill it from the source, and writes it into this handle only if some
		/// bytes were read.
		/// </summary>
		public void Copy(GDIBitmap bitmap)
		{
			if (_size == bitmap.Size)
			{
				int pixels = _size.Width * _size.Height;
				int bytes = pixels << 2;
				int[] dest = new int[pixels];
				GCHandle destHandle = GCHandle.Alloc(dest, GCHandleType.Pinned);
				IntPtr addr = destHandle.AddrOfPinnedObject();
				
				if (NativeMethods.GetBitmapBits(bitmap.Handle, bytes, addr) > 0)
					NativeMethods.SetBitmapBits(_handle, bytes, addr);
				
				destHandle.Free();
			}			
		}

		/// <summary>
		/// Images that are not translucent go through FromHbitmap. Translucent images are wrapped
		/// around the handle's pixel memory as premultiplied 32-bit ARGB with a stride of width × 4
		/// bytes, then flipped vertically.
		/// </summary>
		public Bitmap ToBitmap()
		{
			Bitmap bitmap = null;
			if (!_translucent)
				
				bitmap = Image.FromHbitmap(_handle);
			
			else
			{
				NativeMethods.BITMAP bmp = new NativeMethods.BITMAP();
				NativeMethods.GetObjectW(_handle, Marshal.SizeOf(typeof(NativeMethods.BITMAP)), ref bmp);				
				bitmap = new Bitmap(bmp.bmWidth, bmp.bmHeight, bmp.bmWidth * 4, PixelFormat.Format32bppPArgb, bmp.bmBits);
				bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
			}
			return bitmap;
		}

		private byte[] GetPNGData(Bitmap bitmap)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				bitmap.Save(ms, ImageFormat.Png);
				return ms.ToArray();
			}			
		}

		/// <summary>
		/// Returns true at the first pixel whose low 24 bits equal the masked color, ignoring alpha
		/// on both sides. For example, 0x80FF00FF masks to 0x00FF00FF and then matches the pixel
		/// 0xFFFF00FF. Returns false when nothing matches or no bits were read.
		/// </summary>
		public bool IsTransparentPixels(GDIColor gdiColor)
		{
			int color = gdiColor.Value;
			int pixels = _size.Width * _size.Height;
			int[] bits = new int[pixels];
			color &= RGB_MASK;
			bool transparent = false;

			if (NativeMethods.GetBitmapBits(_handle, (pixels<<2), bits) > 0)
			{				
				for (int i = 0; i < pixels; i++)
				{
					if ((bits[i] & RGB_MASK) == color)
					{
						transparent = true;
						break;
					}							
				}
			}			
			return transparent;
		}

		public bool IsTransparentPixels(int color)
		{
			int pixels = _size.Width * _size.Height;
			int[] bits = new int[pixels];
			color &= RGB_MASK;
			bool transparent = false;

			if (NativeMethods.GetBitmapBits(_handle, (pixels<<2), bits) > 0)
			{				
				for (int i = 0; i < pixels; i++)
				{
					if ((bits[i] & RGB_MASK) == color)
					{
						transparent = true;
						break;
					}							
				}
			}			
			return transparent;
		}

		/// <summary>
		/// Returns true at the first pixel whose alpha byte is not 0xFF. A fully opaque image, or
		/// one whose bits cannot be read, gives false.
		/// </summary>
		public bool IsTranslucentPixels()
		{
			int pixels = _size.Width * _size.Height;
			int[] bits = new int[pixels];
			bool translucent = false;

			if (NativeMethods.GetBitmapBits(_handle, (pixels<<2), bits) > 0)
			{				
				for (int i = 0; i < pixels; i++)
				{
					if ((bits[i] & ALPHA_MASK) != ALPHA_MASK)
					{
						translucent = true;
						break;
					}							
				}
			}			
			return translucent;
		}

		/// <summary>
		/// Probes only five pixels, the four corners and the center, and compares the full 32-bit
		/// value including alpha. It reads the handle's pixel memory directly, so it relies on 4
		/// bytes per pixel.
		/// </summary>
		private bool IsTransparent(int color)
		{
			NativeMethods.BITMAP bmp = new NativeMethods.BITMAP();

			if (NativeMethods.GetObjectW(_handle, Marshal.SizeOf(typeof(NativeMethods.BITMAP)), ref bmp) != 0)
			{
				// Top-Left
				int offset = GetPixelOffset(0, 0);
				if (Marshal.ReadInt32(bmp.bmBits, offset * 4) == color)
					return true;
				// Top-Right
				offset = GetPixelOffset(_size.Width - 1, 0);
				if (Marshal.ReadInt32(bmp.bmBits, offset * 4) == color)
					return true;

				// Bottom-Right
				offset = GetPixelOffset(_size.Width - 1, _size.Height - 1);
				if (Marshal.ReadInt32(bmp.bmBits, offset * 4) == color)
					return true;
				
				// Bottom-Left
				offset = GetPixelOffset(0, _size.Height - 1);
				if (Marshal.ReadInt32(bmp.bmBits, offset * 4) == color)
					return true;

				offset = GetPixelOffset(_size.Width / 2, _size.Height / 2);
				if (Marshal.ReadInt32(bmp.bmBits, offset * 4) == color)
					return true;
			}			
			return false;		
		}

		/// <summary>
		/// Maps (x, y), with y counted from the top, to an index in bottom-up row order. For width
		/// 4 and height 3, (0, 0) gives (3 - 0 - 1) × 4 + 0 = 8; callers multiply by 4 to get a
		/// byte offset.
		/// </summary>
		private int GetPixelOffset(int x, int y)
		{
			return (((_size.Height - y - 1) * _size.Width) + x);
		}

		/// <summary>
		/// Samples instead of scanning everything: pixels is halved and the loop steps by 2. For a
		/// 10 × 10 image that means 100 pixels, halved to 50, with indices 0, 2, ... 48 checked.
		/// Bit 2 of Flags is the GDI+ has-alpha flag. The loop stops at the first hit, so at most
		/// one flag is set, and translucency wins when both apply to the same pixel.
		/// </summary>
		internal bool VerifyImage(Bitmap bitmap)
		{
			bool hasAlpha = ((bitmap.Flags & 2) != 0);
			int pixels = bitmap.Width * bitmap.Height;
			int[] bits = new int[pixels];

			if (NativeMethods.GetBitmapBits(_handle, (pixels<<2), bits) > 0)
			{				
				pixels >>= 1;
				
				for (int i = 0; i < pixels; i += 2)
				{
					if (hasAlpha && ((bits[i] & ALPHA_MASK) != ALPHA_MASK))
					{
						_translucent = true;
						break;
					}
					else
						if ((bits[i] & RGB_MASK) == DEFAULT_TRANSPARENT_COLOR)
					{
						_transparent = true;
						break;					
					}
				}
			}			
			return (_transparent || _translucent);				
		}
	
		/// <summary>
		/// Unlike the scan methods, this throws when no bytes could be read instead of returning
		/// empty data.
		/// </summary>
		public int[] GetBitmapBits()
		{
			int pixels = _size.Width * _size.Height;
			int[] bits = new int[pixels];

			if (NativeMethods.GetBitmapBits(_handle, (pixels<<2), bits) == 0)
				throw new Win32Exception("Unable to read bitmap data (GetBitmapBits)");

			return bits;
		}

		public byte[] RawData
		{
			get { return _rawData; }
		}

		public bool Transparent
		{
			get { return _transparent; }
		}

		public bool Translucent
		{
			get { return _translucent; }
		}

		public Size Size
		{
			get { return _size; }
		}

		public int Width
		{
			get { return _size.Width; }
		}

		public int Height
		{
			get { return _size.Height; }
		}

		public bool IsDisposed
		{
			get { return _disposed; }
		}

		public IntPtr Handle
		{
			get { return _handle; }
		}
	}

}
