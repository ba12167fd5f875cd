/*
 * Enumerations shared by the drawing code: system color slots, tiling directions, the border
 * styles taken by SystemBorders.GetBorder, and the symbolic shades held by Border sides.
 */
namespace TelsaNex.Drawing
{
 	internal enum SystemColorIndex
	{
		Scrollbar,
		Background,		
		ActiveCaption,
		InActiveCaption,
		Menu,
		Window,
		WindowFrame,
		MenuText,
		WindowText,
		CaptionText,
		ActiveBorder,
		InActiveBorder,
		AppWorkspace,
		HighLight,
		HighLightText,
		BtnFace,
		BtnShadow,
		GrayText,
		BtnText,
		InActiveCaptionText,
		BtnHighLight,
		DkShadow3D,
		Light3D,
		InfoText, 
		InfoBk, 
		BtnAlternateFace,
		HotLight,
		GradientActiveCaption, 
		GradientInActiveCaption,
		MenuHiLight,
		MenuBar,
		/// <summary>
		/// Comes after the last real entry, so its value, 31, equals the number of entries before
		/// it.
		/// </summary>
		Maximum
	}

	internal enum TileMode
	{
		TileXY  = 0,
		TileX   = 1,
		TileY   = 2
	};

	internal enum SystemBorderStyle
	{
		None         = 0,
		Border       = 1,
		ClientEdge   = 2,
		StaticEdge   = 3,
		SizableFrame = 4,
		FixedFrame   = 5,
		Dialog3D     = 6
	};

	internal enum BorderShade
	{
		Fill = 0,
		Light = 1,
		HiLight = 2,
		Shadow = 3,
		DkShadow = 4,
		/// <summary>
		/// Equals the number of real shades, 5.
		/// </summary>
		Maximum = 5
	}
}
