/*
 * Holds bit flags that choose which native calls are intercepted, plus delegate types whose
 * signatures mirror the Win32 scroll bar, DrawEdge, DrawFrameControl, theme and window-procedure
 * calls. Because the signatures match, handlers receive the same arguments as the native
 * functions. Each single flag owns one bit, so flags combine with | and are tested with &.
 */
using System;
using System.Security;
using TelsaNex.UI.Interop;
using TelsaNex.Drawing;

namespace TelsaNex.UI
{
	/// <summary>
	/// Each group value is a union of single bits; for example, ALLUXTHEME is 0x800 | 0x400 |
	/// 0x40000 = 0x40C00. ENABLEDHOOKS holds every single flag up to GETTHEMESYSCOLOR except
	/// SETMENU and GETTHEMESYSSIZE. It includes none of the CLASSIC flags and not CALLWNDPROC.
	/// </summary>
	[Flags]
	internal enum HookApiFlags
	{
		NONE                 = 0x0000000,
		SHOWSCROLLBAR        = 0x0000001,
		ENABLESCROLLBAR      = 0x0000002,
		SETSCROLLPOS         = 0x0000004,
		SETSCROLLINFO        = 0x0000008,
		GETSCROLLINFO        = 0x0000010,
		GETSYSCOLOR          = 0x0000020,
		GETSYSCOLORBRUSH     = 0x0000040,
		GETSYSTEMMETRICS     = 0x0000080,
		DRAWEDGE             = 0x0000100,
		DRAWFRAMECONTROL     = 0x0000200,
		DRAWTHEMEBACKGROUND  = 0x0000400,
		GETTHEMESYSCOLORBRUSH = 0x0000800,
		ADJUSTWINDOWRECT     = 0x0001000,
		ADJUSTWINDOWRECTEX   = 0x0002000,
		SYSTEMPARAMETERSINFO = 0x0004000,
		DRAWMENUBAR          = 0x0008000,
		SETMENU              = 0x0010000,
		GETTHEMESYSSIZE      = 0x0020000,
		GETTHEMESYSCOLOR     = 0x0040000,

		CLASSICGETSYSTEMMETRICS      = 0x0080000,
		CLASSICADJUSTWINDOWRECTEX    = 0x0100000,
		CLASSICSYSTEMPARAMETERSINFOW = 0x0200000,
		CALLWNDPROC                  = 0x0400000,
		COMMDLG                      = 0x0800000,

		ALLUXTHEME           = GETTHEMESYSCOLORBRUSH | DRAWTHEMEBACKGROUND | GETTHEMESYSCOLOR,
		ALLSYSCOLOR          = GETTHEMESYSCOLORBRUSH | GETSYSCOLOR | GETSYSCOLORBRUSH | GETTHEMESYSCOLOR,
		ALLMENU              = DRAWMENUBAR,
		ALLSYSMETRICS        = GETSYSTEMMETRICS | SYSTEMPARAMETERSINFO | ADJUSTWINDOWRECT | ADJUSTWINDOWRECTEX,
		ALLSYSDRAWING        = DRAWEDGE | DRAWFRAMECONTROL,
		ALLDRAWING           = DRAWTHEMEBACKGROUND | ALLSYSDRAWING,
		ALLSCROLLBAR         = SHOWSCROLLBAR |ENABLESCROLLBAR |SETSCROLLPOS |SETSCROLLINFO | GETSCROLLINFO,
		
		ENABLEDHOOKS         = SHOWSCROLLBAR |ENABLESCROLLBAR |SETSCROLLPOS |SETSCROLLINFO | GETSCROLLINFO |
			                   GETSYSCOLOR |GETSYSCOLORBRUSH |GETSYSTEMMETRICS |DRAWEDGE |DRAWFRAMECONTROL |DRAWTHEMEBACKGROUND |
			                   GETTHEMESYSCOLORBRUSH |ADJUSTWINDOWRECT |ADJUSTWINDOWRECTEX | SYSTEMPARAMETERSINFO |DRAWMENUBAR |
			                   GETTHEMESYSCOLOR
	}

	/// <summary>
	/// SuppressUnmanagedCodeSecurity skips the runtime's unmanaged-code permission stack walk for
	/// calls made through these delegate types.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	internal delegate bool ShowScrollBarEvent(IntPtr hwnd, int wBar, bool fShow);

	[SuppressUnmanagedCodeSecurity]
	internal  delegate bool EnableScrollBarEvent(IntPtr hwnd, int wSBflags, uint wArrows);

	[SuppressUnmanagedCodeSecurity]
	internal delegate bool GetScrollInfoEvent(IntPtr hwnd, int fnBar, ref SCROLLINFO lpsi);

	[SuppressUnmanagedCodeSecurity]
	internal delegate int SetScrollPosEvent(IntPtr hwnd, int nBar, int nPos, bool fRedraw);

	[SuppressUnmanagedCodeSecurity]
	internal delegate int SetScrollInfoEvent(IntPtr hwnd, int fnBar, ref SCROLLINFO lpsi, bool fRedraw);

	[SuppressUnmanagedCodeSecurity]
	internal delegate bool DrawEdgeEvent(IntPtr HDC, ref NativeMethods.RECT lprc, int edge, int grfFlags);

	[SuppressUnmanagedCodeSecurity]
	internal delegate bool DrawFrameControlEvent(IntPtr HDC, ref NativeMethods.RECT lprc, int uType, int uState);

	/// <summary>
	/// Returns an int result code, like the theme function it mirrors, while DrawEdge and
	/// DrawFrameControl return bool.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	internal delegate int DrawThemeBackgroundEvent(IntPtr hTheme, IntPtr hDC, int iPartID, int iStateID, ref NativeMethods.RECT pRect, IntPtr pClipRect);

	/// <summary>
	/// The color comes back through the ref int, not through the return value.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	internal delegate int GetThemeColorEvent(IntPtr hTheme, int iPartId, int iStateId, int iPropId, ref int pColor);	

	[SuppressUnmanagedCodeSecurity]
	internal delegate bool HookCallWndProcEvent(IntPtr hWnd, int nMsg, IntPtr wParam, IntPtr lParam);

}
