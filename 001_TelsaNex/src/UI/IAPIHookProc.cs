/*
 * Contract for objects that handle intercepted scroll bar, DrawEdge, DrawFrameControl and
 * DrawThemeBackground calls, using the same parameter lists as the native functions. The ref
 * parameters give the implementer the caller's SCROLLINFO or RECT to read or change.
 */
using System;
using System.Windows.Forms;
using TelsaNex.UI.Interop;


namespace TelsaNex.UI
{
	internal interface IAPIHookProc
	{		
		bool ShowScrollBar(IntPtr hwnd, int wBar, bool fShow);
		bool EnableScrollBar(IntPtr hwnd, int wSBflags, uint wArrows);
		int  SetScrollPos(IntPtr hwnd, int nBar, int nPos, bool fRedraw);
		bool GetScrollInfo(IntPtr hwnd, int fnBar, ref SCROLLINFO lpsi);
		int  SetScrollInfo(IntPtr hwnd, int fnBar, ref SCROLLINFO lpsi, bool fRedraw);

		bool DrawEdge(IntPtr HDC, ref NativeMethods.RECT lprc, int edge, int grfFlags);
		bool DrawFrameControl(IntPtr HDC, ref NativeMethods.RECT lprc, int uType, int uState);
		int DrawThemeBackground(IntPtr hTheme, IntPtr HDC, int iPartID, int iStateID, ref NativeMethods.RECT pRect, IntPtr pClipRect);
	}
}
