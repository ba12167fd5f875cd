/*
 * gdi32 and user32 functions, structures and constants that the GDI wrappers in TelsaNex.Drawing
 * call: bitmaps and DIB sections, brushes, pens, fonts, cursors, icons and system colours.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace TelsaNex.Drawing.Interop
{
	[SuppressUnmanagedCodeSecurity]
	internal static partial class NativeMethods
	{
		private const string User32 = "user32.dll";
		private const string Gdi32 = "gdi32.dll";

		/// <summary>
		/// Uncompressed pixels; CreateBuffer in GDISurface pairs it with a 32-bit bit count.
		/// </summary>
		internal const int BI_RGB = 0;
		/// <summary>
		/// Tells CreateDIBSection that any colour table holds literal RGB values rather than
		/// palette indices.
		/// </summary>
		internal const int DIB_RGB_COLORS = 0;

		/// <summary>
		/// Sequential layout keeps the managed field order and padding the same as the native
		/// BITMAP, so bmBits lands at the right offset when GetObjectW fills the struct.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct BITMAP
		{
			public int bmType;
			public int bmWidth;
			public int bmHeight;
			public int bmWidthBytes;
			public short bmPlanes;
			public short bmBitsPixel;
			public IntPtr bmBits;
		}

		/// <summary>
		/// Callers must set biSize to the marshalled size of this struct. A negative biHeight makes
		/// the DIB top-down, which GDISurface relies on for Buffer's row order.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct BITMAPINFOHEADER
		{
			public uint biSize;
			public int biWidth;
			public int biHeight;
			public short biPlanes;
			public short biBitCount;
			public uint biCompression;
			public uint biSizeImage;
			public int biXPelsPerMeter;
			public int biYPelsPerMeter;
			public uint biClrUsed;
			public uint biClrImportant;
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct BITMAPINFO
		{
			public BITMAPINFOHEADER bmiHeader;
			/// <summary>
			/// The first colour table entry as one 32-bit RGBQUAD; 32-bit BI_RGB DIBs use no colour
			/// table, so this one entry is enough.
			/// </summary>
			public int bmiColors;
		}

		/// <summary>
		/// type and flags take the Win32 IMAGE_ and LR_ values; the result is a new handle that the
		/// caller owns.
		/// </summary>
		[DllImport(User32)]
		internal static extern IntPtr CopyImage(IntPtr h, int type, int cx, int cy, uint flags);

		/// <summary>
		/// Returns a COLORREF, 0x00BBGGRR, the same packing CreateSolidBrush and CreatePen expect.
		/// </summary>
		[DllImport(User32)]
		internal static extern int GetSysColor(int nIndex);

		/// <summary>
		/// The name is an IntPtr so a resource ID can be passed, for example a system cursor with
		/// hInstance zero.
		/// </summary>
		[DllImport(User32, CharSet = CharSet.Unicode)]
		internal static extern IntPtr LoadCursorW(IntPtr hInstance, IntPtr lpCursorName);

		[DllImport(User32, CharSet = CharSet.Unicode)]
		internal static extern IntPtr LoadIconW(IntPtr hInstance, IntPtr lpIconName);

		/// <summary>
		/// ppvBits receives the pixel pointer that GDISurface exposes as Buffer. With hSection
		/// zero, the system allocates the pixel memory itself.
		/// </summary>
		[DllImport(Gdi32)]
		internal static extern IntPtr CreateDIBSection(IntPtr hdc, ref BITMAPINFO pbmi, uint usage, out IntPtr ppvBits, IntPtr hSection, uint offset);

		[DllImport(Gdi32, CharSet = CharSet.Unicode)]
		internal static extern int GetObjectW(IntPtr h, int c, ref BITMAP pv);

		/// <summary>
		/// cb counts bytes, so a 32-bit bitmap needs four bytes per int element and pixel.
		/// </summary>
		[DllImport(Gdi32)]
		internal static extern int GetBitmapBits(IntPtr hbit, int cb, [Out] int[] lpvBits);

		/// <summary>
		/// Same call, but it writes into unmanaged memory the caller has already allocated with at
		/// least cb bytes.
		/// </summary>
		[DllImport(Gdi32)]
		internal static extern int GetBitmapBits(IntPtr hbit, int cb, IntPtr lpvBits);

		[DllImport(Gdi32)]
		internal static extern int SetBitmapBits(IntPtr hbm, int cb, int[] pvBits);

		[DllImport(Gdi32)]
		internal static extern int SetBitmapBits(IntPtr hbm, int cb, IntPtr pvBits);

		[DllImport(Gdi32)]
		internal static extern IntPtr CreateSolidBrush(int color);

		[DllImport(Gdi32)]
		internal static extern IntPtr CreatePatternBrush(IntPtr hbm);

		[DllImport(Gdi32)]
		internal static extern IntPtr CreatePen(int iStyle, int cWidth, int color);

		[DllImport(Gdi32)]
		internal static extern IntPtr GetStockObject(int i);

		/// <summary>
		/// Frees brushes, pens and bitmaps from the Create functions above. Objects from
		/// GetStockObject need no deleting.
		/// </summary>
		[DllImport(Gdi32)]
		internal static extern bool DeleteObject(IntPtr ho);
	}
}
