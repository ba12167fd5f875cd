/*
 * Enums shared by the extenders, their layouts and the renderer. ScrollBarHitCode values index
 * the scroll bar layouts' part arrays, ScrollableControlPart values are the Windows hit-test codes
 * (HTNOWHERE, HTCLIENT, HTHSCROLL, HTVSCROLL, HTBORDER) that FormLayout also returns, and the state
 * enums count from 0 like the skin's other state enums.
 */
using System;

namespace TelsaNex.UI
{
	[Flags]
	internal enum MouseState
	{
		None = 0,
		Hot = 1,
		Pressed = 2
	}

	internal enum ScrollBarHitCode
	{
		UpLeftArrow = 0,
		DownRightArrow = 1,
		Thumb = 2,
		UpLeftTrack = 4,
		DownRightTrack = 5,
		NoWhere = 6
	}

	internal enum ScrollBarType
	{
		Horizontal = 0,
		Vertical = 1
	}

	internal enum ScrollableControlPart
	{
		None = 0,
		Client = 1,
		HorizontalScrollBar = 6,
		VerticalScrollBar = 7,
		Border = 18
	}

	internal enum UpDownType
	{
		Vertical = 0,
		Horizontal
	}

	[Flags]
	internal enum ShadowEdges
	{
		None = 0,
		Top = 1,
		Left = 2,
		Bottom = 4,
		Right = 8,
		All = Top | Left | Bottom | Right
	}

	internal enum ProfessionalToolStripStyle
	{
		System = 0,
		Professional,
		Mixed,
		OfficeBlue,
		OfficeOlive,
		OfficeSilver,
		OfficeRoyale,
		OfficeAero
	}

	internal enum Win32Class
	{
		Button = 0,
		ComboBox,
		ComboBoxEx,
		Edit,
		ListBox,
		ComboLBox,
		MDIClient,
		ScrollBar,
		Static,
		Header,
		ListView,
		TreeView,
		TabControl,
		ToolBar,
		Rebar,
		StatusBar,
		TrackBar,
		UpDown,
		ProgressBar,
		MonthCal,
		TravelBand,
		AddressBand,
		SearchBand,
		UpBand,
		GenericControl,
		ViewControl,
		Dialog,
		Menu
	}

	internal enum LabelStates
	{
		Normal = 0,
		Disabled
	}

	internal enum ListBoxStates
	{
		Normal = 0
	}

	internal enum PictureBoxStates
	{
		Normal = 0
	}

	internal enum PanelStates
	{
		Normal = 0
	}
}
