/*
 * Helpers over NativeMethods: conversions between RECT and RectangleX, the word and point
 * macros of message parameters, window longs, window text and rectangles, and the conversion
 * between screen points and points relative to a window's top-left corner.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using TelsaNex.Drawing;

namespace TelsaNex.UI.Interop
{
	internal static class NativeHelper
	{
		public static RectangleX ToRectangle(this NativeMethods.RECT rect)
		{
			return new RectangleX(rect.left, rect.top, rect.right, rect.bottom);
		}

		public static NativeMethods.RECT FromRectangle(RectangleX rect)
		{
			return new NativeMethods.RECT(rect.Left, rect.Top, rect.Right, rect.Bottom);
		}

		/// <summary>The client area, at the origin.</summary>
		public static RectangleX GetClientRect(this IntPtr hWnd)
		{
			NativeMethods.RECT rect = new NativeMethods.RECT();
			NativeMethods.GetClientRect(hWnd, ref rect);
			return ToRectangle(rect);
		}

		/// <summary>The window's size, at the origin (the coordinates of its window DC).</summary>
		public static RectangleX GetWindowRect(this IntPtr hWnd)
		{
			RectangleX bounds = GetWindowBounds(hWnd);
			return new RectangleX(bounds.Width, bounds.Height);
		}

		/// <summary>The client area in screen coordinates.</summary>
		public static RectangleX GetClientBounds(IntPtr hWnd)
		{
			NativeMethods.RECT rect = new NativeMethods.RECT();
			NativeMethods.GetClientRect(hWnd, ref rect);
			NativeMethods.MapWindowPoints(hWnd, IntPtr.Zero, ref rect, 2);
			return ToRectangle(rect);
		}

		/// <summary>The window in screen coordinates.</summary>
		public static RectangleX GetWindowBounds(IntPtr hWnd)
		{
			NativeMethods.RECT rect = new NativeMethods.RECT();
			NativeMethods.GetWindowRect(hWnd, ref rect);
			return ToRectangle(rect);
		}

		public static int TOINT32(IntPtr value)
		{
			return unchecked((int)value.ToInt64());
		}

		public static int LOWORD(IntPtr value)
		{
			return TOINT32(value) & 0xFFFF;
		}

		public static int HIWORD(IntPtr value)
		{
			return (TOINT32(value) >> 16) & 0xFFFF;
		}

		/// <summary>The signed x and y coordinates packed in a message parameter.</summary>
		public static PointX MAKEPOINTS(IntPtr value)
		{
			int v = TOINT32(value);
			return new PointX((short)(v & 0xFFFF), (short)(v >> 16));
		}

		public static IntPtr MAKEINTPTR(int low, int high)
		{
			return new IntPtr((high << 16) | (low & 0xFFFF));
		}

		public static IntPtr MAKEINTPTR(PointX point)
		{
			return MAKEINTPTR(point.X, point.Y);
		}

		public static string GetWindowText(IntPtr hWnd)
		{
			int length = NativeMethods.GetWindowTextLengthW(hWnd);
			StringBuilder text = new StringBuilder(length + 1);
			NativeMethods.GetWindowTextW(hWnd, text, text.Capacity);
			return text.ToString();
		}

		public static int GetWindowLongInt(this IntPtr hWnd, int nIndex)
		{
			return TOINT32(GetWindowLongPtr(hWnd, nIndex));
		}

		public static uint GetWindowLongUInt(this IntPtr hWnd, int nIndex)
		{
			return unchecked((uint)GetWindowLongInt(hWnd, nIndex));
		}

		public static int GetClassLongInt(IntPtr hWnd, int nIndex)
		{
			return NativeMethods.GetClassLongW(hWnd, nIndex);
		}

		public static IntPtr GetWindowLongPtr(IntPtr hWnd, int nIndex)
		{
			if (IntPtr.Size == 8)
				return NativeMethods.GetWindowLongPtrW(hWnd, nIndex);
			return new IntPtr(NativeMethods.GetWindowLongW(hWnd, nIndex));
		}

		public static int SetWindowLong(IntPtr hWnd, int nIndex, int value)
		{
			return TOINT32(SetWindowLong(hWnd, nIndex, new IntPtr(value)));
		}

		public static IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr value)
		{
			if (IntPtr.Size == 8)
				return NativeMethods.SetWindowLongPtrW(hWnd, nIndex, value);
			return new IntPtr(NativeMethods.SetWindowLongW(hWnd, nIndex, TOINT32(value)));
		}

		/// <summary>The caller keeps the delegate alive for as long as the window uses it.</summary>
		public static IntPtr SetWindowLong(IntPtr hWnd, int nIndex, NativeMethods.WindowProcedure value)
		{
			return SetWindowLong(hWnd, nIndex, Marshal.GetFunctionPointerForDelegate(value));
		}

		/// <summary>A screen point made relative to the window's top-left corner.</summary>
		public static PointX DeviceToLogical(IntPtr hWnd, PointX point)
		{
			RectangleX bounds = GetWindowBounds(hWnd);
			return new PointX(point.X - bounds.Left, point.Y - bounds.Top);
		}

		public static PointX DeviceToLogical(IntPtr hWnd, IntPtr lParam)
		{
			return DeviceToLogical(hWnd, MAKEPOINTS(lParam));
		}

		/// <summary>A point relative to the window's top-left corner made a screen point.</summary>
		public static PointX LogicalToDevice(IntPtr hWnd, PointX point)
		{
			RectangleX bounds = GetWindowBounds(hWnd);
			return new PointX(point.X + bounds.Left, point.Y + bounds.Top);
		}

		/// <summary>Loads the module from dllPath when one is given, else by its name alone.</summary>
		public static IntPtr LoadLibrary(string fileName, string dllPath)
		{
			string path = string.IsNullOrEmpty(dllPath) ? fileName : Path.Combine(dllPath, fileName);
			return NativeMethods.LoadLibraryW(path);
		}
	}
}
