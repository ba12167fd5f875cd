/*
 * Defines the text keys of a skin schema as compile-time string constants. The keys cover file
 * header entries, window class names, system metrics and colors, per-part drawing properties,
 * section names and part names. Nearly every key appears twice: once in upper case and once in
 * CamelCase, under the same name with the suffix _CC. The trailing comment on a key names the type
 * its value should carry, such as int32, bool, Color, Font, Size, Margins or an enum; nothing here
 * parses or checks that type. The class has no state and no methods, so there is no call order.
 * Because each member is const, its text is copied into every compiled reference, so changing a
 * value only takes effect where the referencing code is rebuilt.
 */
namespace TelsaNex.VisualStyles
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Resources;

	//=============================================================
	internal sealed class Schema10
	//=============================================================
	{
		/// <summary>
		/// The FILE_PROP_* keys name entries of a skin file's header. This upper-case group is
		/// mirrored by the CamelCase group further down, and within a pair only the letter case
		/// differs. For example, FILE_PROP_FONTSIZE holds "FONTSIZE" and FILE_PROP_FONTSIZE_CC
		/// holds "FontSize", so an ordinal comparison tells them apart but a case-insensitive one
		/// treats them as the same key.
		/// </summary>
		public const string FILE_PROP_NAME				= "NAME";		// string
		public const string FILE_PROP_SKINVERSION		= "SKINVERSION";
		public const string FILE_PROP_STYLEVERSION		= "STYLEVERSION";
		public const string FILE_PROP_REVISION			= "REVISION";	// int (1,2,3...)
		public const string FILE_PROP_COLORSCHEME		= "COLORSCHEME";	// string
		public const string FILE_PROP_FONTSIZE			= "FONTSIZE";	// int (10,12,14 or 16)
		public const string FILE_PROP_DESCRIPTION		= "DESCRIPTION";	// string
		public const string FILE_PROP_AUTHOR			= "AUTHOR";		// string
		public const string FILE_PROP_RENAMEMODE		= "RENAMEMODE";	// string
		public const string FILE_PROP_URL				= "URL";		// string
		public const string FILE_PROP_LASTUPDATED		= "LASTUPDATED"; // string
		/// <summary>
		/// CamelCase twins of the header keys above. Most match their upper-case partner letter for
		/// letter, e.g. "Description" and "DESCRIPTION" or "LastUpdated" and "LASTUPDATED". Code
		/// that accepts either spelling must therefore check both constants, or compare without
		/// regard to case.
		/// </summary>
		public const string FILE_PROP_NAME_CC			= "Name";		// string
		/// <summary>
		/// FILE_PROP_VERSION_CC ("Version") has no upper-case partner in this class, and
		/// FILE_PROP_STYLEVERSION has no CamelCase partner. These two keys can only be matched in
		/// the one spelling defined for each.
		/// </summary>
		public const string FILE_PROP_VERSION_CC		= "Version";
		public const string FILE_PROP_SKINVERSION_CC	= "SkinVersion";
		public const string FILE_PROP_REVISION_CC		= "Revision";	// int (1,2,3...)
		public const string FILE_PROP_COLORSCHEME_CC	= "ColorScheme";	// string
		public const string FILE_PROP_FONTSIZE_CC		= "FontSize";	// int (10,12,14 or 16)
		public const string FILE_PROP_DESCRIPTION_CC	= "Description";	// string
		public const string FILE_PROP_AUTHOR_CC			= "Author";		// string
		public const string FILE_PROP_RENAMEMODE_CC		= "RenameMode";	// string
		/// <summary>
		/// Unlike the other CamelCase keys, this one holds exactly the same text as FILE_PROP_URL,
		/// namely "URL". Comparing a value against either constant gives the same answer, and the
		/// two cannot both be case labels of one switch statement, because C# rejects duplicate
		/// constant case labels.
		/// </summary>
		public const string FILE_PROP_URL_CC			= "URL";		// string
		public const string FILE_PROP_LASTUPDATED_CC	= "LastUpdated"; // string

		// These are the VisualStyle classes supported by .Net Framework (based on uxTheme.h)
		public const string THEME_CLASS_BUTTON			= "BUTTON";
		/// <summary>
		/// The THEME_CLASS_* values are bare class names with no dot. Several of them recur
		/// elsewhere in this class with identical text: "BUTTON", "COMBOBOX", "EDIT", "LISTBOX" and
		/// other class names are also PART_* values, and "MENU", "WINDOW" and "SCROLLBAR" are also
		/// METRIC_* values. Testing a string against these constants alone therefore cannot say
		/// which group it belongs to.
		/// </summary>
		public const string THEME_CLASS_COMBOBOX		= "COMBOBOX";
		public const string THEME_CLASS_LISTBOX			= "LISTBOX";
		public const string THEME_CLASS_HEADER			= "HEADER";
		public const string THEME_CLASS_LISTVIEW		= "LISTVIEW";
		/// <summary>
		/// MENU, MENUBAND, PAGE and REBAR are defined here as class names, but no PART_* value in
		/// this class starts with any of them. Parts of those classes are therefore not named by
		/// this schema.
		/// </summary>
		public const string THEME_CLASS_MENU			= "MENU";
		public const string THEME_CLASS_MENUBAND		= "MENUBAND";
		public const string THEME_CLASS_PAGE			= "PAGE";
		public const string THEME_CLASS_PROGRESS		= "PROGRESS";
		public const string THEME_CLASS_SCROLLBAR		= "SCROLLBAR";
		public const string THEME_CLASS_SPIN			= "SPIN";
		public const string THEME_CLASS_STATUS			= "STATUS";
		public const string THEME_CLASS_TAB				= "TAB";
		public const string THEME_CLASS_EDIT			= "EDIT";
		public const string THEME_CLASS_TOOLBAR			= "TOOLBAR";
		public const string THEME_CLASS_REBAR			= "REBAR";
		public const string THEME_CLASS_TRACKBAR		= "TRACKBAR";
		public const string THEME_CLASS_TREEVIEW		= "TREEVIEW";	// Classes for Whidbey
		/// <summary>
		/// "WINDOW" is the value of THEME_CLASS_WINDOW, METRIC_WINDOW and PART_WINDOW alike. As
		/// with the shared "URL" key, any two of these in one switch statement would be duplicate
		/// case labels.
		/// </summary>
		public const string THEME_CLASS_WINDOW			= "WINDOW";

		// These are the "Metrics" that can be overrided inside a skin file
		public const string METRIC_CAPTIONFONT			= "CAPTIONFONT";			// [Font]
		/// <summary>
		/// The six *FONT metric keys each carry a Font, as their trailing comments state. Their
		/// CamelCase twins begin with METRIC_CAPTIONFONT_CC and keep the same order.
		/// </summary>
		public const string METRIC_SMALLCAPTIONFONT		= "SMALLCAPTIONFONT";		// [Font]
		public const string METRIC_MENUFONT				= "MENUFONT";				// [Font]
		public const string METRIC_STATUSFONT			= "STATUSFONT";				// [Font]
		public const string METRIC_MSGBOXFONT			= "MSGBOXFONT";				// [Font]
		public const string METRIC_ICONTITLEFONT		= "ICONTITLEFONT";			// [Font]

		/// <summary>
		/// These pixel metrics mostly come in width and height pairs, for the scroll bar, the
		/// caption bar, the small caption bar and the menu bar. SIZINGBORDERWIDTH stands alone,
		/// with no height key.
		/// </summary>
		public const string METRIC_SIZINGBORDERWIDTH	= "SIZINGBORDERWIDTH";		// int32 (pixels)
		public const string METRIC_SCROLLBARWIDTH		= "SCROLLBARWIDTH";			// int32 (pixels)
		public const string METRIC_SCROLLBARHEIGHT		= "SCROLLBARHEIGHT";		// int32 (pixels)
		public const string METRIC_CAPTIONBARWIDTH		= "CAPTIONBARWIDTH";		// int32 (pixels)
		public const string METRIC_CAPTIONBARHEIGHT		= "CAPTIONBARHEIGHT";		// int32 (pixels)
		public const string METRIC_SMCAPTIONBARWIDTH	= "SMCAPTIONBARWIDTH";		// int32 (pixels)
		public const string METRIC_SMCAPTIONBARHEIGHT	= "SMCAPTIONBARHEIGHT";		// int32 (pixels)
		public const string METRIC_MENUBARWIDTH			= "MENUBARWIDTH";			// int32 (pixels)
		public const string METRIC_MENUBARHEIGHT		= "MENUBARHEIGHT";			// int32 (pixels)

		/// <summary>
		/// FLATMENUS is the only bool among the METRIC_* keys. CSSNAME and XMLNAME are the only
		/// string-typed metrics, so all other metric keys in this class carry a Font, a pixel
		/// count, a color depth or a color.
		/// </summary>
		public const string METRIC_FLATMENUS			= "FLATMENUS";				// bool	
		public const string METRIC_CSSNAME				= "CSSNAME";				// string	
		public const string METRIC_XMLNAME				= "XMLNAME";				// string	
		public const string METRIC_MINCOLORDEPTH		= "MINCOLORDEPTH";			// int32 (16, 24, 32, 48)

		/// <summary>
		/// The color metrics run from SCROLLBAR to MENUBAR, each carrying one color. Their values
		/// have no class prefix and no dot, which sets them apart from PART_* values. Three of
		/// them, "SCROLLBAR", "MENU" and "WINDOW", reuse the text of a class name, and "SCROLLBAR"
		/// and "WINDOW" also reuse the text of a part name.
		/// </summary>
		public const string METRIC_SCROLLBAR			= "SCROLLBAR";				// [color]
		public const string METRIC_BACKGROUND			= "BACKGROUND";				// [color]
		public const string METRIC_ACTIVECAPTION		= "ACTIVECAPTION";			// [color]
		public const string METRIC_INACTIVECAPTION		= "INACTIVECAPTION";		// [color]
		public const string METRIC_MENU					= "MENU";					// [color]
		public const string METRIC_WINDOW				= "WINDOW";					// [color]
		public const string METRIC_WINDOWFRAME			= "WINDOWFRAME";			// [color]
		public const string METRIC_MENUTEXT				= "MENUTEXT";				// [color]
		public const string METRIC_WINDOWTEXT			= "WINDOWTEXT";				// [color]
		public const string METRIC_CAPTIONTEXT			= "CAPTIONTEXT";			// [color]
		public const string METRIC_ACTIVEBORDER			= "ACTIVEBORDER";			// [color]
		public const string METRIC_INACTIVEBORDER		= "INACTIVEBORDER";			// [color]
		public const string METRIC_APPWORKSPACE			= "APPWORKSPACE";			// [color]
		public const string METRIC_HIGHLIGHT			= "HIGHLIGHT";				// [color]
		public const string METRIC_HIGHLIGHTTEXT		= "HIGHLIGHTTEXT";			// [color]
		public const string METRIC_BTNFACE				= "BTNFACE";				// [color]
		public const string METRIC_BTNSHADOW			= "BTNSHADOW";				// [color]
		public const string METRIC_GRAYTEXT				= "GRAYTEXT";				// [color]
		public const string METRIC_BTNTEXT				= "BTNTEXT";				// [color]
		public const string METRIC_INACTIVECAPTIONTEXT	= "INACTIVECAPTIONTEXT";	// [color]
		public const string METRIC_BTNHIGHLIGHT			= "BTNHIGHLIGHT";			// [color]
		public const string METRIC_DKSHADOW3D			= "DKSHADOW3D";				// [color]
		public const string METRIC_LIGHT3D				= "LIGHT3D";				// [color]
		public const string METRIC_INFOTEXT				= "INFOTEXT";				// [color]
		public const string METRIC_INFOBK				= "INFOBK";					// [color]
		public const string METRIC_BUTTONALTERNATEFACE	= "BUTTONALTERNATEFACE";	// [color]
		public const string METRIC_HOTTRACKING			= "HOTTRACKING";			// [color]
		public const string METRIC_GRADIENTACTIVECAPTION = "GRADIENTACTIVECAPTION";	// [color]
		public const string METRIC_GRADIENTINACTIVECAPTION	= "GRADIENTINACTIVECAPTION"; // [color]
		public const string METRIC_MENUHILIGHT			= "MENUHILIGHT";			// [color]
		public const string METRIC_MENUBAR				= "MENUBAR";				// [color]

		/// <summary>
		/// FIXEDSINGLE carries a color, while the four keys after it carry pixel counts.
		/// </summary>
		public const string METRIC_FIXEDSINGLE			= "FIXEDSINGLE";			// [color]	
		/// <summary>
		/// The two *ADJUST keys are signed offsets, not absolute sizes as FIXEDFRAMEWIDTH and
		/// SIZINGFRAMEWIDTH are. Per their comments, a value of 3 adds three pixels and a value of
		/// -2 takes two pixels away, while 0 leaves the size as it is.
		/// </summary>
		public const string METRIC_CAPTIONHEIGHTADJUST	= "CAPTIONHEIGHTADJUST";	// int32 (pixels), +ve adds, -ve subtracts
		public const string METRIC_FIXEDFRAMEWIDTH		= "FIXEDFRAMEWIDTH";		// int32 (pixels)
		public const string METRIC_SIZINGFRAMEWIDTH		= "SIZINGFRAMEWIDTH";		// int32 (pixels)
		public const string METRIC_SMCAPTIONHEIGHTADJUST = "SMCAPTIONHEIGHTADJUST";	// int32 (pixels), +ve adds, -ve subtracts

		// CamelCase for Metrics
		public const string METRIC_CAPTIONFONT_CC		= "CaptionFont";			// [Font]
		/// <summary>
		/// CamelCase twins of the metric keys, in the same order as the upper-case block. Most
		/// differ only in letter case, e.g. "MenuFont" against "MENUFONT" or "MsgBoxFont" against
		/// "MSGBOXFONT".
		/// </summary>
		public const string METRIC_SMALLCAPTIONFONT_CC	= "SmallCaptionFont";		// [Font]
		public const string METRIC_MENUFONT_CC			= "MenuFont";				// [Font]
		public const string METRIC_STATUSFONT_CC		= "StatusFont";				// [Font]
		public const string METRIC_MSGBOXFONT_CC		= "MsgBoxFont";				// [Font]
		public const string METRIC_ICONTITLEFONT_CC		= "IconTitleFont";			// [Font]

		public const string METRIC_SIZINGBORDERWIDTH_CC	= "SizingBorderWidth";		// int32 (pixels)
		public const string METRIC_SCROLLBARWIDTH_CC	= "ScrollBarWidth";			// int32 (pixels)
		public const string METRIC_SCROLLBARHEIGHT_CC	= "ScrollBarHeight";		// int32 (pixels)
		public const string METRIC_CAPTIONBARWIDTH_CC	= "CaptionBarWidth";		// int32 (pixels)
		public const string METRIC_CAPTIONBARHEIGHT_CC	= "CaptionHeight";			// int32 (pixels)
		public const string METRIC_SMCAPTIONBARWIDTH_CC	= "SMCaptionBarWidth";		// int32 (pixels)
		public const string METRIC_SMCAPTIONBARHEIGHT_CC= "SMCaptionHeight";		// int32 (pixels)
		public const string METRIC_MENUBARWIDTH_CC		= "MenuBarWidth";			// int32 (pixels)
		public const string METRIC_MENUBARHEIGHT_CC		= "MenuBarHeight";			// int32 (pixels)

		/// <summary>
		/// These CamelCase twins of the bool, string and color-depth metrics keep the value types
		/// stated for their upper-case partners.
		/// </summary>
		public const string METRIC_FLATMENUS_CC			= "FlatMenus";				// bool	 	
		public const string METRIC_CSSNAME_CC			= "CssName";				// string	
		public const string METRIC_XMLNAME_CC			= "XmlName";				// string	
		public const string METRIC_MINCOLORDEPTH_CC		= "MinColorDepth";			// int32 (16, 24, 32, 48)

		/// <summary>
		/// CamelCase color metrics. Letter case varies inside some values, e.g. "Scrollbar",
		/// "AppWorkSpace" and "BtnHighLight", but each still has the same letters as its upper-case
		/// partner, so only a case-insensitive comparison pairs them.
		/// </summary>
		public const string METRIC_SCROLLBAR_CC			= "Scrollbar";				// [color]
		public const string METRIC_BACKGROUND_CC		= "Background";				// [color]
		public const string METRIC_ACTIVECAPTION_CC		= "ActiveCaption";			// [color]
		public const string METRIC_INACTIVECAPTION_CC	= "InactiveCaption";		// [color]
		public const string METRIC_MENU_CC				= "Menu";					// [color]
		public const string METRIC_WINDOW_CC			= "Window";					// [color]
		public const string METRIC_WINDOWFRAME_CC		= "WindowFrame";			// [color]
		public const string METRIC_MENUTEXT_CC			= "MenuText";				// [color]
		public const string METRIC_WINDOWTEXT_CC		= "WindowText";				// [color]
		public const string METRIC_CAPTIONTEXT_CC		= "CaptionText";			// [color]
		public const string METRIC_ACTIVEBORDER_CC		= "ActiveBorder";			// [color]
		public const string METRIC_INACTIVEBORDER_CC	= "InactiveBorder";			// [color]
		public const string METRIC_APPWORKSPACE_CC		= "AppWorkSpace";			// [color]
		public const string METRIC_HIGHLIGHT_CC			= "Highlight";				// [color]
		public const string METRIC_HIGHLIGHTTEXT_CC		= "HighlightText";			// [color]
		public const string METRIC_BTNFACE_CC			= "BtnFace";				// [color]
		public const string METRIC_BTNSHADOW_CC			= "BtnShadow";				// [color]
		public const string METRIC_GRAYTEXT_CC			= "GrayText";				// [color]
		public const string METRIC_BTNTEXT_CC			= "BtnText";				// [color]
		public const string METRIC_INACTIVECAPTIONTEXT_CC= "InactiveCaptionText";	// [color]
		public const string METRIC_BTNHIGHLIGHT_CC		= "BtnHighLight";			// [color]
		public const string METRIC_DKSHADOW3D_CC		= "DkShadow3D";				// [color]
		public const string METRIC_LIGHT3D_CC			= "Light3D";				// [color]
		public const string METRIC_INFOTEXT_CC			= "InfoText";				// [color]
		public const string METRIC_INFOBK_CC			= "InfoBk";					// [color]
		public const string METRIC_BUTTONALTERNATEFACE_CC= "ButtonAlternateFace";	// [color]
		public const string METRIC_HOTTRACKING_CC		= "HotTracking";			// [color]
		public const string METRIC_GRADIENTACTIVECAPTION_CC = "GradientActiveCaption"; // [color]
		public const string METRIC_GRADIENTINACTIVECAPTION_CC = "GradientInactiveCaption"; // [color]
		public const string METRIC_MENUHILIGHT_CC		= "MenuHilight";			// [color]
		public const string METRIC_MENUBAR_CC			= "MenuBar";				// [color]
		
		public const string METRIC_FIXEDSINGLE_CC		= "FixedSingle";			// [color]
		/// <summary>
		/// Only a CamelCase spelling is defined for this key; there is no METRIC_INACTIVEMENUBAR. A
		/// check against upper-case METRIC_* constants therefore never matches it.
		/// </summary>
		public const string METRIC_INACTIVEMENUBAR_CC	= "InactiveMenuBar";		// [color]  NB_reverse engineered & missing in HARVEST.INI

		/// <summary>
		/// CamelCase twins of the signed adjustment and frame-width keys. As in the upper-case
		/// group, the *ADJUST values are offsets that can be negative.
		/// </summary>
		public const string METRIC_CAPTIONHEIGHTADJUST_CC = "CaptionHeightAdjust";	// int32 (pixels), +ve adds, -ve subtracts
		public const string METRIC_FIXEDFRAMEWIDTH_CC	= "FixedFrameWidth";		// int32 (pixels)
		public const string METRIC_SIZINGFRAMEWIDTH_CC	= "SizingFrameWidth";		// int32 (pixels)
		public const string METRIC_SMCAPTIONHEIGHTADJUST_CC = "SMCaptionHeightAdjust";	// int32 (pixels), +ve adds, -ve subtracts

		/// <summary>
		/// The PROP_* keys are grouped by the type of value they carry: bools first, then int32s,
		/// Fonts, image file names, text, Sizes, Margins, Colors and enum-valued keys. Each group
		/// is followed by its CamelCase twin. All keys in this first group are bools.
		/// </summary>
		public const string PROP_TRANSPARENT			= "TRANSPARENT";		// bool
		public const string PROP_AUTOSIZE				= "AUTOSIZE";			// bool
		public const string PROP_BORDERONLY				= "BORDERONLY";			// bool
		public const string PROP_COMPOSITED				= "COMPOSITED";			// bool
		public const string PROP_BGFILL					= "BGFILL";				// bool
		public const string PROP_GLYPHTRANSPARENT		= "GLYPHTRANSPARENT";	// bool
		public const string PROP_GLYPHONLY				= "GLYPHONLY";			// bool
		public const string PROP_ALWAYSSHOWSIZINGBAR	= "ALWAYSSHOWSIZINGBAR"; // bool
		public const string PROP_MIRRORIMAGE			= "MIRRORIMAGE";		// bool
		public const string PROP_UNIFORMSIZING			= "UNIFORMSIZING";		// bool
		public const string PROP_INTEGRALSIZING			= "INTEGRALSIZING";		// bool
		public const string PROP_SOURCEGROW				= "SOURCEGROW";			// bool
		public const string PROP_SOURCESHRINK			= "SOURCESHRINK";		// bool


		// CamelCase next...
		public const string PROP_TRANSPARENT_CC			= "Transparent";		// bool
		/// <summary>
		/// CamelCase twins of the bool properties, e.g. "BgFill" for "BGFILL" and
		/// "AlwaysShowSizingBar" for "ALWAYSSHOWSIZINGBAR".
		/// </summary>
		public const string PROP_AUTOSIZE_CC			= "AutoSize";			// bool
		public const string PROP_BORDERONLY_CC			= "BorderOnly";			// bool
		public const string PROP_COMPOSITED_CC			= "Composited";			// bool
		public const string PROP_BGFILL_CC				= "BgFill";				// bool
		public const string PROP_GLYPHTRANSPARENT_CC	= "GlyphTransparent";	// bool
		public const string PROP_GLYPHONLY_CC			= "GlyphOnly";			// bool
		public const string PROP_ALWAYSSHOWSIZINGBAR_CC	= "AlwaysShowSizingBar"; // bool
		public const string PROP_MIRRORIMAGE_CC			= "MirrorImage";		// bool
		public const string PROP_UNIFORMSIZING_CC		= "UniformSizing";		// bool
		public const string PROP_INTEGRALSIZING_CC		= "IntegralSizing";		// bool
		public const string PROP_SOURCEGROW_CC			= "SourceGrow";			// bool
		public const string PROP_SOURCESHRINK_CC		= "SourceShrink";		// bool

		/// <summary>
		/// The int32 properties begin here and run through MINDPI5.
		/// </summary>
		public const string PROP_IMAGECOUNT				= "IMAGECOUNT";			// int32
		public const string PROP_ALPHALEVEL				= "ALPHALEVEL";			// int32
		public const string PROP_BORDERSIZE				= "BORDERSIZE";			// int32
		public const string PROP_ROUNDCORNERWIDTH		= "ROUNDCORNERWIDTH";	// int32
		public const string PROP_ROUNDCORNERHEIGHT		= "ROUNDCORNERHEIGHT";	// int32
		/// <summary>
		/// GRADIENTRATIO keys form a numbered series with suffixes 1 to 5 and no unnumbered member.
		/// The same suffixes appear on GRADIENTCOLOR1 to GRADIENTCOLOR5 further down, so a sixth
		/// entry in one series needs a new constant in each series that should stay matched.
		/// </summary>
		public const string PROP_GRADIENTRATIO1			= "GRADIENTRATIO1";		// int32
		public const string PROP_GRADIENTRATIO2			= "GRADIENTRATIO2";		// int32
		public const string PROP_GRADIENTRATIO3			= "GRADIENTRATIO3";		// int32
		public const string PROP_GRADIENTRATIO4			= "GRADIENTRATIO4";		// int32
		public const string PROP_GRADIENTRATIO5			= "GRADIENTRATIO5";		// int32
		public const string PROP_PROGRESSCHUNKSIZE		= "PROGRESSCHUNKSIZE";	// int32
		public const string PROP_PROGRESSSPACESIZE		= "PROGRESSSPACESIZE";	// int32
		public const string PROP_SATURATION				= "SATURATION";			// int32
		public const string PROP_TEXTBORDERSIZE			= "TEXTBORDERSIZE";		// int32
		public const string PROP_ALPHATHRESHOLD			= "ALPHATHRESHOLD";		// int32
		public const string PROP_WIDTH					= "WIDTH";				// int32
		public const string PROP_HEIGHT					= "HEIGHT";				// int32
 		public const string PROP_GLYPHINDEX				= "GLYPHINDEX";			// int32
		public const string PROP_TRUESIZESTRETCHMARK	= "TRUESIZESTRETCHMARK"; // int32
		/// <summary>
		/// MINDPI is a second numbered series running 1 to 5, like GRADIENTRATIO. Unlike IMAGEFILE
		/// and MINSIZE, it has no unnumbered key.
		/// </summary>
		public const string PROP_MINDPI1				= "MINDPI1";			// int32
		public const string PROP_MINDPI2				= "MINDPI2";			// int32
		public const string PROP_MINDPI3				= "MINDPI3";			// int32
		public const string PROP_MINDPI4				= "MINDPI4";			// int32
		public const string PROP_MINDPI5				= "MINDPI5";			// int32


		// CamelCase next...
		public const string PROP_IMAGECOUNT_CC			= "ImageCount";			// int32
		/// <summary>
		/// CamelCase twins of the int32 properties. The numbered ones keep their digit suffix
		/// unchanged, e.g. "GradientRatio3" and "MinDPI5".
		/// </summary>
		public const string PROP_ALPHALEVEL_CC			= "AlphaLevel";			// int32
		public const string PROP_BORDERSIZE_CC			= "BorderSize";			// int32
		public const string PROP_ROUNDCORNERWIDTH_CC	= "RoundCornerWidth";	// int32
		public const string PROP_ROUNDCORNERHEIGHT_CC	= "RoundCornerHeight";	// int32
		public const string PROP_GRADIENTRATIO1_CC		= "GradientRatio1";		// int32
		public const string PROP_GRADIENTRATIO2_CC		= "GradientRatio2";		// int32
		public const string PROP_GRADIENTRATIO3_CC		= "GradientRatio3";		// int32
		public const string PROP_GRADIENTRATIO4_CC		= "GradientRatio4";		// int32
		public const string PROP_GRADIENTRATIO5_CC		= "GradientRatio5";		// int32
		public const string PROP_PROGRESSCHUNKSIZE_CC	= "ProgressChunkSize";	// int32
		public const string PROP_PROGRESSSPACESIZE_CC	= "ProgressSpaceSize";	// int32
		public const string PROP_SATURATION_CC			= "Saturation";			// int32
		public const string PROP_TEXTBORDERSIZE_CC		= "TextBorderSize";		// int32
		public const string PROP_ALPHATHRESHOLD_CC		= "AlphaThreshold";		// int32
		public const string PROP_WIDTH_CC				= "Width";				// int32
		public const string PROP_HEIGHT_CC				= "Height";				// int32
 		public const string PROP_GLYPHINDEX_CC			= "GlyphIndex";			// int32
		public const string PROP_TRUESIZESTRETCHMARK_CC	= "TrueSizeStretchMark"; // int32
		public const string PROP_MINDPI1_CC				= "MinDPI1";			// int32
		public const string PROP_MINDPI2_CC				= "MinDPI2";			// int32
		public const string PROP_MINDPI3_CC				= "MinDPI3";			// int32
		public const string PROP_MINDPI4_CC				= "MinDPI4";			// int32
		public const string PROP_MINDPI5_CC				= "MinDPI5";			// int32

		/// <summary>
		/// The only two Font-typed properties are GLYPHFONT and FONT.
		/// </summary>
		public const string PROP_GLYPHFONT				= "GLYPHFONT";			// Font
		public const string PROP_FONT					= "FONT";				// Font

		// CamelCase next...
		public const string PROP_GLYPHFONT_CC			= "GlyphFont";			// Font
		public const string PROP_FONT_CC				= "Font";				// Font

		/// <summary>
		/// These file name properties are plain strings: an unnumbered IMAGEFILE, IMAGEFILE1 to
		/// IMAGEFILE5, and the STOCKIMAGEFILE and GLYPHIMAGEFILE variants. The unnumbered key plus
		/// five numbered ones gives six image file keys in all.
		/// </summary>
		public const string PROP_IMAGEFILE				= "IMAGEFILE";			// string
		public const string PROP_IMAGEFILE1				= "IMAGEFILE1";			// string
		public const string PROP_IMAGEFILE2				= "IMAGEFILE2";			// string
		public const string PROP_IMAGEFILE3				= "IMAGEFILE3";			// string
		public const string PROP_IMAGEFILE4				= "IMAGEFILE4";			// string
		public const string PROP_IMAGEFILE5				= "IMAGEFILE5";			// string
		public const string PROP_STOCKIMAGEFILE			= "STOCKIMAGEFILE";		// string
 		public const string PROP_GLYPHIMAGEFILE			= "GLYPHIMAGEFILE";		// string

		// CamelCase next...
		public const string PROP_IMAGEFILE_CC			= "ImageFile";			// string
		/// <summary>
		/// CamelCase twins of the image file keys. Note that "ImageFile" is a prefix of
		/// "ImageFile1" through "ImageFile5", so a key must be compared in full, not by its start.
		/// </summary>
		public const string PROP_IMAGEFILE1_CC			= "ImageFile1";			// string
		public const string PROP_IMAGEFILE2_CC			= "ImageFile2";			// string
		public const string PROP_IMAGEFILE3_CC			= "ImageFile3";			// string
		public const string PROP_IMAGEFILE4_CC			= "ImageFile4";			// string
		public const string PROP_IMAGEFILE5_CC			= "ImageFile5";			// string
		public const string PROP_STOCKIMAGEFILE_CC		= "StockImageFile";		// string
 		public const string PROP_GLYPHIMAGEFILE_CC		= "GlyphImageFile";		// string

		/// <summary>
		/// TEXT is the only plain-text property in this class apart from the file names above.
		/// </summary>
		public const string PROP_TEXT					= "TEXT";				// string

		// CamelCase next...
		public const string PROP_TEXT_CC				= "Text";				// string

		/// <summary>
		/// The Size-typed properties are OFFSET and TEXTSHADOWOFFSET here, followed by the MINSIZE
		/// series and NORMALSIZE.
		/// </summary>
		public const string PROP_OFFSET					= "OFFSET";				// Size
		public const string PROP_TEXTSHADOWOFFSET		= "TEXTSHADOWOFFSET";	// Size

		/// <summary>
		/// MINSIZE, like IMAGEFILE, has an unnumbered key plus MINSIZE1 to MINSIZE5, giving six
		/// minimum-size keys. As with the image file keys, "MINSIZE" is a prefix of each numbered
		/// value.
		/// </summary>
		public const string PROP_MINSIZE				= "MINSIZE";			// Size
		public const string PROP_MINSIZE1				= "MINSIZE1";			// Size
		public const string PROP_MINSIZE2				= "MINSIZE2";			// Size
		public const string PROP_MINSIZE3				= "MINSIZE3";			// Size
		public const string PROP_MINSIZE4				= "MINSIZE4";			// Size
		public const string PROP_MINSIZE5				= "MINSIZE5";			// Size
		public const string PROP_NORMALSIZE				= "NORMALSIZE";			// Size

		// CamelCase next...
		public const string PROP_OFFSET_CC				= "Offset";				// Size
		/// <summary>
		/// CamelCase twins of the Size-typed properties, differing only in letter case, e.g.
		/// "TextShadowOffset" and "NormalSize".
		/// </summary>
		public const string PROP_TEXTSHADOWOFFSET_CC	= "TextShadowOffset";	// Size

		public const string PROP_MINSIZE_CC				= "MinSize";			// Size
		public const string PROP_MINSIZE1_CC			= "MinSize1";			// Size
		public const string PROP_MINSIZE2_CC			= "MinSize2";			// Size
		public const string PROP_MINSIZE3_CC			= "MinSize3";			// Size
		public const string PROP_MINSIZE4_CC			= "MinSize4";			// Size
		public const string PROP_MINSIZE5_CC			= "MinSize5";			// Size
		public const string PROP_NORMALSIZE_CC			= "NormalSize";			// Size


		/// <summary>
		/// The only three Margins-typed properties are SIZINGMARGINS, CONTENTMARGINS and
		/// CAPTIONMARGINS.
		/// </summary>
		public const string PROP_SIZINGMARGINS			= "SIZINGMARGINS";		// Margins
		public const string PROP_CONTENTMARGINS			= "CONTENTMARGINS";		// Margins
		public const string PROP_CAPTIONMARGINS			= "CAPTIONMARGINS";		// Margins

		/// <summary>
		/// CamelCase twins of the three Margins keys.
		/// </summary>
		public const string PROP_SIZINGMARGINS_CC		= "SizingMargins";		// Margins
		public const string PROP_CONTENTMARGINS_CC		= "ContentMargins";		// Margins
		public const string PROP_CAPTIONMARGINS_CC		= "CaptionMargins";		// Margins

		/// <summary>
		/// The Color-typed properties run from COLOR to ACCENTCOLORHINT. "COLOR" is contained in
		/// every other value of this group, e.g. "FILLCOLOR" and "GLOWCOLOR", so matching by
		/// substring rather than by whole value would confuse them.
		/// </summary>
		public const string PROP_COLOR					= "COLOR";				// Color
		public const string PROP_BORDERCOLOR			= "BORDERCOLOR";		// Color
		public const string PROP_FILLCOLOR				= "FILLCOLOR";			// Color
		public const string PROP_TEXTCOLOR				= "TEXTCOLOR";			// Color
		public const string PROP_EDGELIGHTCOLOR			= "EDGELIGHTCOLOR";		// Color
		public const string PROP_EDGEHIGHLIGHTCOLOR		= "EDGEHIGHLIGHTCOLOR";	// Color
		public const string PROP_EDGESHADOWCOLOR		= "EDGESHADOWCOLOR";	// Color
		public const string PROP_EDGEDKSHADOWCOLOR		= "EDGEDKSHADOWCOLOR";	// Color
		public const string PROP_EDGEFILLCOLOR			= "EDGEFILLCOLOR";		// Color
		public const string PROP_TRANSPARENTCOLOR		= "TRANSPARENTCOLOR";	// Color
		/// <summary>
		/// GRADIENTCOLOR1 to GRADIENTCOLOR5 carry the same suffixes as GRADIENTRATIO1 to
		/// GRADIENTRATIO5, and there is no unnumbered GRADIENTCOLOR key.
		/// </summary>
		public const string PROP_GRADIENTCOLOR1			= "GRADIENTCOLOR1";		// Color
		public const string PROP_GRADIENTCOLOR2			= "GRADIENTCOLOR2";		// Color
		public const string PROP_GRADIENTCOLOR3			= "GRADIENTCOLOR3";		// Color
		public const string PROP_GRADIENTCOLOR4			= "GRADIENTCOLOR4";		// Color
		public const string PROP_GRADIENTCOLOR5			= "GRADIENTCOLOR5";		// Color
		public const string PROP_SHADOWCOLOR			= "SHADOWCOLOR";		// Color
		public const string PROP_GLOWCOLOR				= "GLOWCOLOR";			// Color
		public const string PROP_TEXTBORDERCOLOR		= "TEXTBORDERCOLOR";	// Color
		public const string PROP_TEXTSHADOWCOLOR		= "TEXTSHADOWCOLOR";	// Color
		public const string PROP_GLYPHTEXTCOLOR			= "GLYPHTEXTCOLOR";		// Color
 		public const string PROP_GLYPHTRANSPARENTCOLOR	= "GLYPHTRANSPARENTCOLOR"; // Color
		/// <summary>
		/// The three *HINT keys also carry colors, and each ends in "COLORHINT".
		/// </summary>
		public const string PROP_FILLCOLORHINT			= "FILLCOLORHINT";		// Color
		public const string PROP_BORDERCOLORHINT		= "BORDERCOLORHINT";	// Color
		public const string PROP_ACCENTCOLORHINT		= "ACCENTCOLORHINT";	// Color

		// CamelCase next...
		public const string PROP_COLOR_CC				= "Color";				// Color
		/// <summary>
		/// CamelCase twins of the Color properties, e.g. "EdgeDkShadowColor" for
		/// "EDGEDKSHADOWCOLOR" and "GradientColor2" for "GRADIENTCOLOR2".
		/// </summary>
		public const string PROP_BORDERCOLOR_CC			= "BorderColor";		// Color
		public const string PROP_FILLCOLOR_CC			= "FillColor";			// Color
		public const string PROP_TEXTCOLOR_CC			= "TextColor";			// Color
		public const string PROP_EDGELIGHTCOLOR_CC		= "EdgeLightColor";		// Color
		public const string PROP_EDGEHIGHLIGHTCOLOR_CC	= "EdgeHighlightColor";	// Color
		public const string PROP_EDGESHADOWCOLOR_CC		= "EdgeShadowColor";	// Color
		public const string PROP_EDGEDKSHADOWCOLOR_CC	= "EdgeDkShadowColor";	// Color
		public const string PROP_EDGEFILLCOLOR_CC		= "EdgeFillColor";		// Color
		public const string PROP_TRANSPARENTCOLOR_CC	= "TransparentColor";	// Color
		public const string PROP_GRADIENTCOLOR1_CC		= "GradientColor1";		// Color
		public const string PROP_GRADIENTCOLOR2_CC		= "GradientColor2";		// Color
		public const string PROP_GRADIENTCOLOR3_CC		= "GradientColor3";		// Color
		public const string PROP_GRADIENTCOLOR4_CC		= "GradientColor4";		// Color
		public const string PROP_GRADIENTCOLOR5_CC		= "GradientColor5";		// Color
		public const string PROP_SHADOWCOLOR_CC			= "ShadowColor";		// Color
		public const string PROP_GLOWCOLOR_CC			= "GlowColor";			// Color
		public const string PROP_TEXTBORDERCOLOR_CC		= "TextBorderColor";	// Color
		public const string PROP_TEXTSHADOWCOLOR_CC		= "TextShadowColor";	// Color
		public const string PROP_GLYPHTEXTCOLOR_CC		= "GlyphTextColor";		// Color
  		public const string PROP_GLYPHTRANSPARENTCOLOR_CC= "GlyphTransparentColor"; // Color
		public const string PROP_FILLCOLORHINT_CC		= "FillColorHint";		// Color
		public const string PROP_BORDERCOLORHINT_CC		= "BorderColorHint";	// Color
		public const string PROP_ACCENTCOLORHINT_CC		= "AccentColorHint";	// Color

		/// <summary>
		/// The enum-valued properties are fifteen keys, from BGTYPE to TRUESIZESCALINGTYPE. The
		/// trailing comment on each except CONTENTALIGNMENT marks it as a part enum.
		/// </summary>
		public const string PROP_BGTYPE					= "BGTYPE";				// part enum
		public const string PROP_BORDERTYPE				= "BORDERTYPE";			// part enum
		public const string PROP_FILLTYPE				= "FILLTYPE";			// part enum
		public const string PROP_SIZINGTYPE				= "SIZINGTYPE";			// part enum
		public const string PROP_HALIGN					= "HALIGN";				// part enum
		public const string PROP_CONTENTALIGNMENT		= "CONTENTALIGNMENT";	// ContentAlignment
		public const string PROP_VALIGN					= "VALIGN";				// part enum
		public const string PROP_OFFSETTYPE				= "OFFSETTYPE";			// part enum
		public const string PROP_ICONEFFECT				= "ICONEFFECT";			// part enum
		public const string PROP_TEXTSHADOWTYPE			= "TEXTSHADOWTYPE";		// part enum
		public const string PROP_IMAGELAYOUT			= "IMAGELAYOUT";		// part enum
  		public const string PROP_GLYPHTYPE				= "GLYPHTYPE";			// part enum
		public const string PROP_IMAGESELECTTYPE		= "IMAGESELECTTYPE";	// part enum
		public const string PROP_GLYPHFONTSIZINGTYPE	= "GLYPHFONTSIZINGTYPE"; // part enum
		public const string PROP_TRUESIZESCALINGTYPE	= "TRUESIZESCALINGTYPE"; // part enum

		// CamelCase next...
		public const string PROP_BGTYPE_CC				= "BgType";				// part enum
		/// <summary>
		/// CamelCase twins of the enum-valued keys, e.g. "HAlign" and "VAlign" for "HALIGN" and
		/// "VALIGN".
		/// </summary>
		public const string PROP_BORDERTYPE_CC			= "BorderType";			// part enum
		public const string PROP_FILLTYPE_CC			= "FillType";			// part enum
		public const string PROP_SIZINGTYPE_CC			= "SizingType";			// part enum
		public const string PROP_HALIGN_CC				= "HAlign";				// part enum
		public const string PROP_CONTENTALIGNMENT_CC	= "ContentAlignment";	// ContentAlignment
		public const string PROP_VALIGN_CC				= "VAlign";				// part enum
		public const string PROP_OFFSETTYPE_CC			= "OffsetType";			// part enum
		public const string PROP_ICONEFFECT_CC			= "IconEffect";			// part enum
		public const string PROP_TEXTSHADOWTYPE_CC		= "TextShadowType";		// part enum
		public const string PROP_IMAGELAYOUT_CC			= "ImageLayout";		// part enum
  		public const string PROP_GLYPHTYPE_CC			= "GlyphType";			// part enum
		public const string PROP_IMAGESELECTTYPE_CC		= "ImageSelectType";	// part enum
		public const string PROP_GLYPHFONTSIZINGTYPE_CC	= "GlyphFontSizingType"; // part enum
		public const string PROP_TRUESIZESCALINGTYPE_CC	= "TrueSizeScalingType"; // part enum

		// These are our various sections
		public const string SECTION_GLOBALS				= "GLOBALS";
		/// <summary>
		/// Section names exist in upper case only; no CamelCase twins are defined for them.
		/// </summary>
		public const string SECTION_PART				= "PART";
		public const string SECTION_IMAGE				= "IMAGE";
		public const string SECTION_SYSMETRICS			= "SYSMETRICS";
		/// <summary>
		/// The constant is named SECTION_INFO, but its value is "SKIN", and any comparison is
		/// against that value.
		/// </summary>
		public const string SECTION_INFO				= "SKIN";
		public const string SECTION_SYSCOLORS			= "SYSCOLORS";
		/// <summary>
		/// "IMAGE" (SECTION_IMAGE) is a prefix of "IMAGES" (SECTION_IMAGES). A test that checks
		/// only the start of a section name would accept both, so the two must be compared in full.
		/// </summary>
		public const string SECTION_IMAGES              = "IMAGES";

		// These are the VisualStyle *Parts* supported by .Net Framework (based on uxTheme.h)

		public const string PART_BUTTON					= "BUTTON";
		/// <summary>
		/// Most part values have the form class, dot, part name, where the text before the dot
		/// equals a THEME_CLASS_* value. For example, "BUTTON.CHECKBOX" splits into "BUTTON", the
		/// text of THEME_CLASS_BUTTON, and "CHECKBOX". The bare "BUTTON" of PART_BUTTON has no dot
		/// and equals the class name itself.
		/// </summary>
		public const string PART_BUTTON_PUSHBUTTON		= "BUTTON.PUSHBUTTON";
		public const string PART_BUTTON_CHECKBOX		= "BUTTON.CHECKBOX";
		public const string PART_BUTTON_RADIOBUTTON		= "BUTTON.RADIOBUTTON";
		public const string PART_BUTTON_GROUPBOX		= "BUTTON.GROUPBOX";

		public const string PART_COMBOBOX				= "COMBOBOX";
		/// <summary>
		/// PART_COMBOBOX_HOT and PART_COMBOBOX_DISABLED are the only part values here that put a
		/// qualifier in parentheses instead of after a dot. Splitting "COMBOBOX(HOT)" at a dot
		/// leaves it whole, and its text before the parenthesis equals PART_COMBOBOX.
		/// </summary>
		public const string PART_COMBOBOX_HOT			= "COMBOBOX(HOT)";
		public const string PART_COMBOBOX_DISABLED		= "COMBOBOX(DISABLED)";
		public const string PART_COMBOBOX_DROPDOWNBUTTON= "COMBOBOX.DROPDOWNBUTTON";

		/// <summary>
		/// EDIT and LISTBOX are defined only as bare part names, with no dotted sub-parts.
		/// </summary>
		public const string PART_EDIT					= "EDIT";

		public const string PART_LISTBOX				= "LISTBOX";

		public const string PART_SCROLLBAR				= "SCROLLBAR";
		/// <summary>
		/// Scroll bar parts mostly come in HORZ and VERT pairs, for the thumb button, the gripper,
		/// the lower track and the upper track. ARROWBTN and SIZEBOX have no such split.
		/// </summary>
		public const string PART_SCROLLBAR_ARROWBTN		= "SCROLLBAR.ARROWBTN";
		public const string PART_SCROLLBAR_THUMBBTNHORZ	= "SCROLLBAR.THUMBBTNHORZ";
		public const string PART_SCROLLBAR_GRIPPERHORZ	= "SCROLLBAR.GRIPPERHORZ";
		public const string PART_SCROLLBAR_THUMBBTNVERT	= "SCROLLBAR.THUMBBTNVERT";
		public const string PART_SCROLLBAR_GRIPPERVERT	= "SCROLLBAR.GRIPPERVERT";
		public const string PART_SCROLLBAR_LOWERTRACKHORZ = "SCROLLBAR.LOWERTRACKHORZ";
		public const string PART_SCROLLBAR_UPPERTRACKHORZ = "SCROLLBAR.UPPERTRACKHORZ";
		public const string PART_SCROLLBAR_LOWERTRACKVERT = "SCROLLBAR.LOWERTRACKVERT";
		public const string PART_SCROLLBAR_UPPERTRACKVERT = "SCROLLBAR.UPPERTRACKVERT";
		public const string PART_SCROLLBAR_SIZEBOX		= "SCROLLBAR.SIZEBOX";

		public const string PART_SPIN					= "SPIN";
		/// <summary>
		/// Spin parts pair UP with DOWN, with separate UPHORZ and DOWNHORZ values for the
		/// horizontal case.
		/// </summary>
		public const string PART_SPIN_UP				= "SPIN.UP";
		public const string PART_SPIN_DOWN				= "SPIN.DOWN";
		public const string PART_SPIN_UPHORZ			= "SPIN.UPHORZ";
		public const string PART_SPIN_DOWNHORZ			= "SPIN.DOWNHORZ";

		public const string PART_TOOLBAR				= "TOOLBAR";
		public const string PART_TOOLBAR_BUTTON			= "TOOLBAR.BUTTON";
		public const string PART_TOOLBAR_SEPERATOR		= "TOOLBAR.SEPARATOR";
		public const string PART_TOOLBAR_SEPERATORVERT	= "TOOLBAR.SEPARATORVERT";
		public const string PART_TOOLBAR_DROPDOWNBUTTON	= "TOOLBAR.DROPDOWNBUTTON";
		public const string PART_TOOLBAR_SPLITBUTTON	= "TOOLBAR.SPLITBUTTON";
		public const string PART_TOOLBAR_SPLITBUTTONDROPDOWN= "TOOLBAR.SPLITBUTTONDROPDOWN";
		/// <summary>
		/// The toolbar gripper follows the same pattern as the separator: a plain value plus a VERT
		/// one.
		/// </summary>
		public const string PART_TOOLBAR_GRIPPER		= "TOOLBAR.GRIPPER";
		public const string PART_TOOLBAR_GRIPPERVERT	= "TOOLBAR.GRIPPERVERT";

		public const string PART_STATUS					= "STATUS";
		/// <summary>
		/// Status parts are the pane, the gripper pane and the gripper itself, all under the
		/// "STATUS" prefix.
		/// </summary>
		public const string PART_STATUS_PANE			= "STATUS.PANE";
		public const string PART_STATUS_GRIPPERPANE		= "STATUS.GRIPPERPANE";
		public const string PART_STATUS_GRIPPER			= "STATUS.GRIPPER";

		public const string PART_LISTVIEW				= "LISTVIEW";
		public const string PART_LISTVIEW_LISTITEM		= "LISTVIEW.LISTITEM";
		public const string PART_LISTVIEW_LISTGROUP		= "LISTVIEW.LISTGROUP";
		public const string PART_LISTVIEW_LISTDETAIL	= "LISTVIEW.LISTDETAIL";
		public const string PART_LISTVIEW_LISTSORTEDDETAIL = "LISTVIEW.LISTSORTEDDETAI";
		public const string PART_LISTVIEW_EMPTYTEXT		= "LISTVIEW.EMPTYTEXT";

		public const string PART_TREEVIEW				= "TREEVIEW";
		/// <summary>
		/// Tree view parts are the item, the glyph and the branch, all under the "TREEVIEW" prefix.
		/// </summary>
		public const string PART_TREEVIEW_TREEITEM		= "TREEVIEW.TREEITEM";
		public const string PART_TREEVIEW_GLYPH			= "TREEVIEW.GLYPH";
		public const string PART_TREEVIEW_BRANCH		= "TREEVIEW.BRANCH";

		public const string PART_HEADER					= "HEADER";
		/// <summary>
		/// Header items come plain or as LEFT and RIGHT variants, and the sort arrow is a separate
		/// part.
		/// </summary>
		public const string PART_HEADER_HEADERITEM		= "HEADER.HEADERITEM";
		public const string PART_HEADER_HEADERITEMLEFT	= "HEADER.HEADERITEMLEFT";
		public const string PART_HEADER_HEADERITEMRIGHT	= "HEADER.HEADERITEMRIGHT";
		public const string PART_HEADER_HEADERSORTARROW	= "HEADER.HEADERSORTARROW";

		public const string PART_PROGRESS				= "PROGRESS";
		/// <summary>
		/// Progress parts pair BAR with CHUNK, and each has a VERT variant.
		/// </summary>
		public const string PART_PROGRESS_BAR			= "PROGRESS.BAR";
		public const string PART_PROGRESS_CHUNK			= "PROGRESS.CHUNK";
		public const string PART_PROGRESS_BARVERT		= "PROGRESS.BARVERT";
		public const string PART_PROGRESS_CHUNKVERT		= "PROGRESS.CHUNKVERT";

		public const string PART_TAB					= "TAB";
		/// <summary>
		/// Tab items come as TABITEM and TOPTABITEM, each in a plain, LEFTEDGE, RIGHTEDGE and
		/// BOTHEDGE form, giving four values per item kind. PANE and BODY are separate parts.
		/// </summary>
		public const string PART_TAB_PANE				= "TAB.PANE";
		public const string PART_TAB_TABITEM			= "TAB.TABITEM";
		public const string PART_TAB_TABITEMLEFTEDGE	= "TAB.TABITEMLEFTEDGE";
		public const string PART_TAB_TABITEMRIGHTEDGE	= "TAB.TABITEMRIGHTEDGE";
		public const string PART_TAB_TABITEMBOTHEDGE	= "TAB.TABITEMBOTHEDGE";
		public const string PART_TAB_TOPTABITEM			= "TAB.TOPTABITEM";
		public const string PART_TAB_TOPTABITEMLEFTEDGE	= "TAB.TOPTABITEMLEFTEDGE";
		public const string PART_TAB_TOPTABITEMRIGHTEDGE = "TAB.TOPTABITEMRIGHTEDGE";
		public const string PART_TAB_TOPTABITEMBOTHEDGE	= "TAB.TOPTABITEMBOTHEDGE";
		public const string PART_TAB_BODY				= "TAB.BODY";

		public const string PART_TRACKBAR				= "TRACKBAR";
		/// <summary>
		/// The trackbar thumb has a plain value and TOP, BOTTOM, VERT, LEFT and RIGHT variants.
		/// TRACK and TICS each have a plain and a VERT value.
		/// </summary>
		public const string PART_TRACKBAR_THUMB			= "TRACKBAR.THUMB";
		public const string PART_TRACKBAR_THUMBTOP		= "TRACKBAR.THUMBTOP";
		public const string PART_TRACKBAR_THUMBBOTTOM	= "TRACKBAR.THUMBBOTTOM";
		public const string PART_TRACKBAR_THUMBVERT		= "TRACKBAR.THUMBVERT";
		public const string PART_TRACKBAR_THUMBLEFT		= "TRACKBAR.THUMBLEFT";
		public const string PART_TRACKBAR_THUMBRIGHT	= "TRACKBAR.THUMBRIGHT";
		public const string PART_TRACKBAR_TRACK			= "TRACKBAR.TRACK";
		public const string PART_TRACKBAR_TRACKVERT		= "TRACKBAR.TRACKVERT";
		public const string PART_TRACKBAR_TICS			= "TRACKBAR.TICS";
		public const string PART_TRACKBAR_TICSVERT		= "TRACKBAR.TICSVERT";

		/// <summary>
		/// Its prefix "TOOLTIP" has no THEME_CLASS_* constant in this class, unlike most other
		/// dotted part values.
		/// </summary>
		public const string PART_TOOLTIP_CLOSE			= "TOOLTIP.CLOSE";

		public const string PART_WINDOW					= "WINDOW";
		/// <summary>
		/// Window caption parts come in normal and SMALL forms, for the plain, MIN and MAX
		/// captions. The frame parts LEFT, RIGHT and BOTTOM each have a SMALL form too.
		/// </summary>
		public const string PART_WINDOW_CAPTION			= "WINDOW.CAPTION";
		public const string PART_WINDOW_SMALLCAPTION	= "WINDOW.SMALLCAPTION";
		public const string PART_WINDOW_MINCAPTION		= "WINDOW.MINCAPTION";
		public const string PART_WINDOW_SMALLMINCAPTION	= "WINDOW.SMALLMINCAPTION";
		public const string PART_WINDOW_MAXCAPTION		= "WINDOW.MAXCAPTION";
		public const string PART_WINDOW_SMALLMAXCAPTION	= "WINDOW.SMALLMAXCAPTION";
		public const string PART_WINDOW_FRAMELEFT		= "WINDOW.FRAMELEFT";
		public const string PART_WINDOW_FRAMERIGHT		= "WINDOW.FRAMERIGHT";
		public const string PART_WINDOW_FRAMEBOTTOM		= "WINDOW.FRAMEBOTTOM";
		public const string PART_WINDOW_SMALLFRAMELEFT	= "WINDOW.SMALLFRAMELEFT";
		public const string PART_WINDOW_SMALLFRAMERIGHT	= "WINDOW.SMALLFRAMERIGHT";
		public const string PART_WINDOW_SMALLFRAMEBOTTOM= "WINDOW.SMALLFRAMEBOTTOM";
		/// <summary>
		/// Caption buttons mostly pair a plain value with an MDI one: SYS, MIN, CLOSE, RESTORE and
		/// HELP. CLOSE also has a SMALL form, and MAXBUTTON has no MDI or SMALL form.
		/// </summary>
		public const string PART_WINDOW_SYSBUTTON		= "WINDOW.SYSBUTTON";
		public const string PART_WINDOW_MDISYSBUTTON	= "WINDOW.MDISYSBUTTON";
		public const string PART_WINDOW_MINBUTTON		= "WINDOW.MINBUTTON";
		public const string PART_WINDOW_MDIMINBUTTON	= "WINDOW.MDIMINBUTTON";
		public const string PART_WINDOW_MAXBUTTON		= "WINDOW.MAXBUTTON";
		public const string PART_WINDOW_CLOSEBUTTON		= "WINDOW.CLOSEBUTTON";
		public const string PART_WINDOW_SMALLCLOSEBUTTON = "WINDOW.SMALLCLOSEBUTTON";
		public const string PART_WINDOW_MDICLOSEBUTTON	= "WINDOW.MDICLOSEBUTTON";
		public const string PART_WINDOW_RESTOREBUTTON	= "WINDOW.RESTOREBUTTON";
		public const string PART_WINDOW_MDIRESTOREBUTTON = "WINDOW.MDIRESTOREBUTTON";
		public const string PART_WINDOW_HELPBUTTON		= "WINDOW.HELPBUTTON";
		public const string PART_WINDOW_MDIHELPBUTTON	= "WINDOW.MDIHELPBUTTON";
		public const string PART_WINDOW_HORZSCROLL		= "WINDOW.HORZSCROLL";
		public const string PART_WINDOW_HORZTHUMB		= "WINDOW.HORZTHUMB";
		public const string PART_WINDOW_VERTSCROLL		= "WINDOW.VERTCROLL";
		public const string PART_WINDOW_VERTTHUMB		= "WINDOW.VERTHUMB";
		public const string PART_WINDOW_DIALOG			= "WINDOW.DIALOG";
		/// <summary>
		/// The two caption sizing templates follow the normal and SMALL split used by the captions.
		/// </summary>
		public const string PART_WINDOW_CAPTIONSIZINGTEMPLATE = "WINDOW.CAPTIONSIZINGTEMPLATE";
		public const string PART_WINDOW_SMALLCAPTIONSIZINGTEMPLATE = "WINDOW.SMALLCAPTIONSIZINGTEMPLATE";

		/// <summary>
		/// DATETIMEPICKER, HSCROLLBAR, VSCROLLBAR, TOOLWINDOW and LABEL have no THEME_CLASS_*
		/// constant with the same text. "DATETIMEPICKER.DROPDOWNBUTTON" still follows the dotted
		/// form, with "DATETIMEPICKER" before the dot.
		/// </summary>
		public const string PART_DATETIMEPICKER			= "DATETIMEPICKER";  // Whidbey
		public const string PART_DATETIMEPICKER_DROPDOWNBUTTON = "DATETIMEPICKER.DROPDOWNBUTTON";  // Whidbey
		public const string PART_HSCROLLBAR				= "HSCROLLBAR";  // Whidbey
		public const string PART_VSCROLLBAR				= "VSCROLLBAR";  // Whidbey
		public const string PART_TOOLWINDOW				= "TOOLWINDOW";  // Whidbey
		public const string PART_LABEL					= "LABEL";  // Whidbey

		/// <summary>
		/// The BOTTOM tab values mirror the TOPTABITEM set: plain, LEFTEDGE, RIGHTEDGE and
		/// BOTHEDGE. BOTTOMPANE and BOTTOMBODY mirror PANE and BODY.
		/// </summary>
		public const string PART_TAB_BOTTOMTABITEM			= "TAB.BOTTOMTABITEM";  // Not in uxTheme. reverse engineered. Whidbey
		public const string PART_TAB_BOTTOMTABITEMLEFTEDGE	= "TAB.BOTTOMTABITEMLEFTEDGE";  // Not in uxTheme. reverse engineered. Whidbey 
		public const string PART_TAB_BOTTOMTABITEMRIGHTEDGE	= "TAB.BOTTOMTABITEMRIGHTEDGE";  // Not in uxTheme. reverse engineered. Whidbey 
		public const string PART_TAB_BOTTOMTABITEMBOTHEDGE	= "TAB.BOTTOMTABITEMBOTHEDGE";  // Not in uxTheme. reverse engineered. Whidbey 
		public const string PART_TAB_BOTTOMPANE				= "TAB.BOTTOMPANE";  // Not in uxTheme. reverse engineered. Whidbey 
		public const string PART_TAB_BOTTOMBODY				= "TAB.BOTTOMBODY";  // Not in uxTheme. reverse engineered. Whidbey 

		// CamelCase next...
		public const string PART_DATETIMEPICKER_CC		= "DateTimePicker";  // Whidbey
		/// <summary>
		/// These six are the only parts with CamelCase twins; every other PART_* value exists in
		/// upper case only. The dotted twin keeps the dot, e.g. "DateTimePicker.DropDownButton"
		/// against "DATETIMEPICKER.DROPDOWNBUTTON".
		/// </summary>
		public const string PART_DATETIMEPICKER_DROPDOWNBUTTON_CC = "DateTimePicker.DropDownButton";  // Whidbey
		public const string PART_HSCROLLBAR_CC			= "HScrollBar";  // Whidbey
		public const string PART_VSCROLLBAR_CC			= "VScrollBar";  // Whidbey
		public const string PART_TOOLWINDOW_CC			= "ToolWindow";  // Whidbey
		public const string PART_LABEL_CC				= "Label";  // Whidbey

		/// <summary>
		/// These four properties sit apart from the typed PROP_* groups above and carry no type
		/// comment. As with the others, each has a CamelCase twin that differs only in letter case.
		/// </summary>
		public const string PROP_BACKCOLOR					= "BACKCOLOR";  // Whidbey
		public const string PROP_DISABLEDBACKCOLOR			= "DISABLEDBACKCOLOR";  // Whidbey
		public const string PROP_DISABLEDTEXTCOLOR			= "DISABLEDTEXTCOLOR";  // Whidbey
		public const string PROP_BUTTONOFFSET				= "BUTTONOFFSET";  // Whidbey

		// CamelCase next...
		public const string PROP_BACKCOLOR_CC				= "BackColor";  // Whidbey
		/// <summary>
		/// CamelCase twins of the four properties above, e.g. "DisabledTextColor" for
		/// "DISABLEDTEXTCOLOR" and "ButtonOffset" for "BUTTONOFFSET".
		/// </summary>
		public const string PROP_DISABLEDBACKCOLOR_CC		= "DisabledBackColor";  // Whidbey
		public const string PROP_DISABLEDTEXTCOLOR_CC		= "DisabledTextColor";  // Whidbey
		public const string PROP_BUTTONOFFSET_CC			= "ButtonOffset";  // Whidbey
	}
}
