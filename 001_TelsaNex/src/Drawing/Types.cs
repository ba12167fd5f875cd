/*
 * Enumerations shared by the drawing code for system colours, border styles, border shades and
 * tiling modes.
 */
namespace TelsaNex.Drawing
{
	/// <summary>
	/// The values follow the order of the Win32 COLOR_ system colour indices. Maximum is one past
	/// MenuBar and works as the count.
	/// </summary>
	internal enum SystemColorIndex
	{
		Scrollbar				= 0,
		Background				= 1,
		ActiveCaption			= 2,
		InActiveCaption			= 3,
		Menu					= 4,
		Window					= 5,
		WindowFrame				= 6,
		MenuText				= 7,
		WindowText				= 8,
		CaptionText				= 9,
		ActiveBorder			= 10,
		InActiveBorder			= 11,
		AppWorkspace			= 12,
		HighLight				= 13,
		HighLightText			= 14,
		BtnFace					= 15,
		BtnShadow				= 16,
		GrayText				= 17,
		BtnText					= 18,
		InActiveCaptionText		= 19,
		BtnHighLight			= 20,
		DkShadow3D				= 21,
		Light3D					= 22,
		InfoText				= 23,
		InfoBk					= 24,
		BtnAlternateFace		= 25,
		HotLight				= 26,
		GradientActiveCaption	= 27,
		GradientInActiveCaption	= 28,
		MenuHiLight				= 29,
		MenuBar					= 30,
		Maximum					= 31
	}

	internal enum SystemBorderStyle
	{
		None			= 0,
		Border			= 1, 
		ClientEdge		= 2,
		StaticEdge		= 3,
		SizableFrame	= 4,
		FixedFrame		= 5,
		Dialog3D		= 6
	}
	
	internal enum BorderShade
	{
		Fill			= 0,
		Light			= 1, 
		HiLight			= 2,
		Shadow			= 3,
		DkShadow		= 4,
		/// <summary>
		/// Maximum follows DkShadow and equals the number of shades before it.
		/// </summary>
		Maximum			= 5,
	}

	internal enum TileMode
	{
		/// <summary>
		/// TileXY is the zero default.
		/// </summary>
		TileXY			= 0x00,
		TileX			= 0x01,
		TileY			= 0x02
	}
}
