/*
 * Declares delegate types whose signatures match the Win32 functions EnableScrollBar, DrawEdge,
 * DrawFrameControl and DrawThemeBackground. It also declares a struct that holds one handler of
 * each hooked kind.
 */
#region Using directives

using System;
using System.Security;

using TelsaNex.UI.Interop;
using TelsaNex.Drawing.Interop;

#endregion

namespace TelsaNex.UI
{
	[SuppressUnmanagedCodeSecurity]
	internal delegate bool EnableScrollBarEvent(IntPtr hwnd, int wSBflags, uint wArrows);
	[SuppressUnmanagedCodeSecurity]
	internal delegate bool DrawEdgeEvent(IntPtr HDC, ref TelsaNex.UI.Interop.NativeMethods.RECT lprc, int edge, int grfFlags);
	[SuppressUnmanagedCodeSecurity]
	internal delegate bool DrawFrameControlEvent(IntPtr HDC, ref TelsaNex.UI.Interop.NativeMethods.RECT lprc, int uType, int uState);
	/// <summary>
	/// Returns an int in the HRESULT style of DrawThemeBackground, while the user32 hooks return
	/// bool.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	internal delegate int  DrawThemeBackgroundEvent(IntPtr hTheme, IntPtr hDC, int iPartID, int iStateID, ref TelsaNex.UI.Interop.NativeMethods.RECT pRect, IntPtr pClipRect);

	/// <summary>
	/// Groups the scroll-bar, drawing and theme handlers in one value type, so the whole set is
	/// copied as a unit.
	/// </summary>
	internal struct APIHOOKHANDLER
	{
		public ShowScrollBarEvent			_showScrollBarEvent;
		public EnableScrollBarEvent			_enableScrollBarEvent;
		public SetScrollPosEvent			_setScrollPosEvent;
		public GetScrollInfoEvent			_getScrollInfoEvent;
		public SetScrollInfoEvent			_setScrollInfoEvent;
	
		public DrawEdgeEvent				_drawEdgeEvent;
		public DrawFrameControlEvent		_drawFrameControlEvent;
		public DrawThemeBackgroundEvent		_drawThemeBackgroundEvent;
		public GetThemeColorEvent			_getThemeColorEvent;
	}
}
