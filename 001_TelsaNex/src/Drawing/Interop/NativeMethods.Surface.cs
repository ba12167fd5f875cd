/*
 * gdi32 and msimg32 functions that GDISurface calls for its memory device context and that the
 * other interop files do not declare.
 */
using System;
using System.Runtime.InteropServices;

namespace TelsaNex.Drawing.Interop
{
	internal static partial class NativeMethods
	{
		private const string MsImg32 = "msimg32.dll";

		internal const int SRCCOPY = 0x00CC0020;
		internal const int AC_SRC_OVER = 0;
		internal const int AC_SRC_ALPHA = 1;

		[DllImport(Gdi32)]
		internal static extern IntPtr CreateCompatibleDC(IntPtr hdc);

		[DllImport(Gdi32)]
		internal static extern int DeleteDC(IntPtr hdc);

		[DllImport(Gdi32)]
		internal static extern int BitBlt(IntPtr hdc, int x, int y, int cx, int cy, IntPtr hdcSrc, int x1, int y1, int rop);

		[DllImport(Gdi32)]
		internal static extern int StretchBlt(IntPtr hdcDest, int xDest, int yDest, int wDest, int hDest, IntPtr hdcSrc, int xSrc, int ySrc, int wSrc, int hSrc, int rop);

		[DllImport(Gdi32)]
		internal static extern int SaveDC(IntPtr hdc);

		[DllImport(Gdi32)]
		internal static extern int RestoreDC(IntPtr hdc, int nSavedDC);

		[DllImport(Gdi32)]
		internal static extern int IntersectClipRect(IntPtr hdc, int left, int top, int right, int bottom);

		[DllImport(Gdi32)]
		internal static extern int OffsetViewportOrgEx(IntPtr hdc, int x, int y, IntPtr lppt);

		/// <summary>
		/// ftn is the BLENDFUNCTION packed in one 32-bit value: BlendOp, BlendFlags,
		/// SourceConstantAlpha and AlphaFormat from the low byte up.
		/// </summary>
		[DllImport(MsImg32)]
		internal static extern int AlphaBlend(IntPtr hdcDest, int xoriginDest, int yoriginDest, int wDest, int hDest, IntPtr hdcSrc, int xoriginSrc, int yoriginSrc, int wSrc, int hSrc, int ftn);
	}
}
