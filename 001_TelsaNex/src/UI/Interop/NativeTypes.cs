/*
 * Enumerations and small holders of Win32 values (and of the library's own messages) that the UI
 * files name under their own member names.
 */
using System;

namespace TelsaNex.UI.Interop
{
	/// <summary>The messages ScrollableControlExtender switches on.</summary>
	internal enum WindowCommand
	{
		WM_ENABLE = 0xA,
		WM_NCCALCSIZE = 0x83,
		WM_NCHITTEST = 0x84,
		WM_NCPAINT = 0x85,
		WM_NCMOUSEMOVE = 0xA0,
		WM_NCLBUTTONDOWN = 0xA1,
		WM_NCLBUTTONUP = 0xA2,
		WM_NCLBUTTONDBLCLK = 0xA3,
		WM_NCRBUTTONDOWN = 0xA4,
		WM_NCRBUTTONUP = 0xA5,
		WM_TIMER = 0x113,
		WM_HSCROLL = 0x114,
		WM_VSCROLL = 0x115,
		WM_MOUSEMOVE = 0x200,
		WM_LBUTTONDOWN = 0x201,
		WM_LBUTTONUP = 0x202,
		WM_NCMOUSELEAVE = 0x2A2,
		WM_PRINT = 0x317
	}

	/// <summary>
	/// Scroll codes (wParam of WM_HSCROLL/WM_VSCROLL) and non-client hit-test codes.
	/// </summary>
	internal enum HitCode
	{
		LineUp = 0,
		LineDown = 1,
		PageUp = 2,
		PageDown = 3,
		ThumbPosition = 4,
		ThumbTrack = 5,
		EndScroll = 8,
		Client = 1,
		Caption = 2,
		SysMenu = 3,
		HorizontalScrollBar = 6,
		VerticalScrollBar = 7,
		Border = 0x12
	}

	/// <summary>
	/// Indexes of the metrics that the hook module overrides (HookManager.SetSystemMetrics): the
	/// GetSystemMetrics index where one exists, else an index of the module's own above that range.
	/// </summary>
	internal enum MetricType
	{
		ScrollWidth = 2,
		ScrollHeight = 3,
		CaptionHeight = 4,
		BorderWidth = 5,
		FixedFrameWidth = 7,
		MenuHeight = 0xF,
		SMCaptionHeight = 0x33,
		CaptionToolWidth = 0x34,
		CaptionToolHeight = 0x35,
		MinCaptionHeight = 0x1000,
		MaxCaptionHeight = 0x1001,
		SMMinCaptionHeight = 0x1002,
		SMMaxCaptionHeight = 0x1003,
		MouseVanishPercent = 0x1004
	}

	/// <summary>GetSystemMetrics indexes that FormExtender reads.</summary>
	internal enum SystemMetrics
	{
		SM_CXVSCROLL = 2,
		SM_CYHSCROLL = 3,
		SM_CYCAPTION = 4,
		SM_CXFIXEDFRAME = 7,
		SM_CYMENU = 0xF,
		SM_CXSIZEFRAME = 0x20,
		SM_CYSMCAPTION = 0x33
	}

	/// <summary>The wParam of WM_NCPAINT that stands for the whole frame.</summary>
	internal enum SpecialRegion
	{
		Whole = 1
	}

	[Flags]
	internal enum RDW
	{
		INVALIDATE = 1,
		ERASE = 4,
		ALLCHILDREN = 0x80,
		UPDATENOW = 0x100,
		FRAME = 0x400
	}

	internal enum GA
	{
		ROOT = 2
	}

	/// <summary>WM_CHANGEUISTATE actions.</summary>
	internal enum UISA
	{
		SET = 1,
		CLEAR = 2
	}

	/// <summary>WM_CHANGEUISTATE state bits.</summary>
	[Flags]
	internal enum UISS
	{
		HIDEFOCUS = 1,
		HIDEACCEL = 2
	}

	/// <summary>The message posted to the SystemEvents window so that listeners repaint.</summary>
	internal enum SKWM
	{
		SYSCOLORCHANGE = 0x15
	}

	/// <summary>Key state bits of mouse messages.</summary>
	[Flags]
	internal enum MouseKeys
	{
		LeftButton = 1,
		RightButton = 2
	}

	internal static class TrackingOptions
	{
		internal const uint TrackMouseLeave = NativeConstants.TME_LEAVE;
	}

	internal static class ListViewMessages
	{
		internal const int SETEXTENDEDLISTVIEWSTYLE = 0x1036;
		internal const int GETEXTENDEDLISTVIEWSTYLE = 0x1037;
	}

	/// <summary>A colour message reflected by the library (WM_REFLECT + WM_CTLCOLORSTATIC).</summary>
	internal enum ReflectMessages
	{
		OCM_CTLCOLORSTATIC = 0x9138
	}

	/// <summary>The library's own messages to subclassed windows.</summary>
	internal enum SubclassMessages
	{
		SM_INITEXTENDER = 0x3908,
		SM_REFLECTCOMMAND = 0x9111
	}

	internal enum UserMessages
	{
		SM_PAINTPARENTBKGRD = 0x3900,
		SM_REFLECTNMCUSTOMDRAW = 0x9400
	}
}

namespace TelsaNex.UI.Win32
{
	internal enum Msg
	{
		WM_SIZE = 0x0005,
		WM_PAINT = 0x000F,
		WM_ERASEBKGND = 0x0014,
		WM_MOUSEMOVE = 0x0200,
		WM_LBUTTONDOWN = 0x0201,
		WM_LBUTTONUP = 0x0202,
		WM_LBUTTONDBLCLK = 0x0203,
		WM_MOUSELEAVE = 0x02A3,
		WM_PRINTCLIENT = 0x0318
	}

	internal enum TrackMouseEvent
	{
		TME_LEAVE = 0x2
	}
}
