/*
 * Translates between System.Drawing.KnownColor values and SystemColorIndex values through two
 * lookup arrays that the static constructor builds once. ToSystemColor masks the KnownColor into
 * the forward array's 64 slots before reading it. ToKnownColor indexes the reverse array directly.
 * Both arrays are written only during type initialization, so every later lookup is a plain array
 * read. Slots that no line assigns keep the default 0 and come back as 0 cast to the target enum.
 */
namespace TelsaNex.Drawing
{
	using System.Drawing;

	internal sealed class ColorIndexConverter
	{
		/// <summary>
		/// Serves both as the highest index of the forward table and as a bit mask. And-ing with 63
		/// keeps the low six bits, so any KnownColor value lands in 0..63.
		/// </summary>
		const int KNOWNCOLOR_MAX = 63;
		/// <summary>
		/// Length of the reverse table, so every SystemColorIndex written or looked up must be
		/// below 31. An out-of-range write in the static constructor makes the type fail to
		/// initialize.
		/// </summary>
		const int SYSTEMCOLOR_MAX = (int)SystemColorIndex.Maximum; 

		/// <summary>
		/// Forward table, indexed by the KnownColor value masked with KNOWNCOLOR_MAX.
		/// </summary>
		static int[] _known2System;
		/// <summary>
		/// Reverse table, indexed by the SystemColorIndex value.
		/// </summary>
		static int[] _system2Known;
		
		static ColorIndexConverter()
		{
			_known2System = new int[KNOWNCOLOR_MAX+1];
			_known2System[(int)KnownColor.ActiveBorder] = (int)SystemColorIndex.ActiveBorder;
			_known2System[(int)KnownColor.ActiveCaption] = (int)SystemColorIndex.ActiveCaption;
			_known2System[(int)KnownColor.ActiveCaptionText] = (int)SystemColorIndex.CaptionText;
			_known2System[(int)KnownColor.AppWorkspace] = (int)SystemColorIndex.AppWorkspace;
			_known2System[(int)KnownColor.Control] = (int)SystemColorIndex.BtnFace;
			_known2System[(int)KnownColor.ControlDark] = (int)SystemColorIndex.BtnShadow;
			_known2System[(int)KnownColor.ControlDarkDark] = (int)SystemColorIndex.DkShadow3D;
			_known2System[(int)KnownColor.ControlLight] = (int)SystemColorIndex.Light3D;
			_known2System[(int)KnownColor.ControlLightLight] = (int)SystemColorIndex.BtnHighLight;
			_known2System[(int)KnownColor.ControlText] = (int)SystemColorIndex.BtnText;
			_known2System[(int)KnownColor.Desktop] = (int)SystemColorIndex.Background;
			_known2System[(int)KnownColor.GrayText] = (int)SystemColorIndex.GrayText;
			_known2System[(int)KnownColor.Highlight] = (int)SystemColorIndex.HighLight;
			_known2System[(int)KnownColor.HighlightText] = (int)SystemColorIndex.HighLightText;
			_known2System[(int)KnownColor.HotTrack] = (int)SystemColorIndex.HotLight;
			_known2System[(int)KnownColor.InactiveBorder] = (int)SystemColorIndex.InActiveBorder;
			_known2System[(int)KnownColor.InactiveCaption] = (int)SystemColorIndex.InActiveCaption;
			_known2System[(int)KnownColor.InactiveCaptionText] = (int)SystemColorIndex.InActiveCaptionText;
			_known2System[(int)KnownColor.Info] = (int)SystemColorIndex.InfoBk;
			_known2System[(int)KnownColor.InfoText] = (int)SystemColorIndex.InfoText;
			_known2System[(int)KnownColor.Menu] = (int)SystemColorIndex.Menu;
			_known2System[(int)KnownColor.MenuText] = (int)SystemColorIndex.MenuText;
			_known2System[(int)KnownColor.ScrollBar] = (int)SystemColorIndex.Scrollbar;
			_known2System[(int)KnownColor.Window] = (int)SystemColorIndex.Window;
			_known2System[(int)KnownColor.WindowFrame] = (int)SystemColorIndex.WindowFrame;
			_known2System[(int)KnownColor.WindowText] = (int)SystemColorIndex.WindowText;
			// The button, gradient and menu-bar KnownColor members lie above 63, so they are
			// masked to fit. For example, ButtonFace (168) & 63 gives slot 40, clear of slots
			// 1..26 used above. As a result, ButtonFace and Control both map to BtnFace.
			_known2System[(int)KnownColor.ButtonFace & KNOWNCOLOR_MAX] = (int)SystemColorIndex.BtnFace;
			_known2System[(int)KnownColor.ButtonHighlight & KNOWNCOLOR_MAX] = (int)SystemColorIndex.BtnHighLight;
			_known2System[(int)KnownColor.ButtonShadow & KNOWNCOLOR_MAX] = (int)SystemColorIndex.BtnShadow;
			_known2System[(int)KnownColor.GradientActiveCaption & KNOWNCOLOR_MAX] = (int)SystemColorIndex.GradientActiveCaption;
			_known2System[(int)KnownColor.GradientInactiveCaption & KNOWNCOLOR_MAX] = (int)SystemColorIndex.GradientInActiveCaption;
			_known2System[(int)KnownColor.MenuBar & KNOWNCOLOR_MAX] = (int)SystemColorIndex.MenuBar;
			_known2System[(int)KnownColor.MenuHighlight & KNOWNCOLOR_MAX] = (int)SystemColorIndex.MenuHiLight;

			// Some indexes are written twice below, and the last write wins, which decides what a
			// round trip returns.
			_system2Known = new int[SYSTEMCOLOR_MAX];
			_system2Known[(int)SystemColorIndex.ActiveBorder] = (int)KnownColor.ActiveBorder;
			_system2Known[(int)SystemColorIndex.ActiveCaption] = (int)KnownColor.ActiveCaption;
			_system2Known[(int)SystemColorIndex.CaptionText] = (int)KnownColor.ActiveCaptionText;
			_system2Known[(int)SystemColorIndex.AppWorkspace] = (int)KnownColor.AppWorkspace;
			_system2Known[(int)SystemColorIndex.BtnFace] = (int)KnownColor.Control;
			_system2Known[(int)SystemColorIndex.BtnShadow] = (int)KnownColor.ControlDark;
			_system2Known[(int)SystemColorIndex.DkShadow3D] = (int)KnownColor.ControlDarkDark;
			_system2Known[(int)SystemColorIndex.Light3D] = (int)KnownColor.ControlLight;
			_system2Known[(int)SystemColorIndex.BtnHighLight] = (int)KnownColor.ControlLightLight;
			_system2Known[(int)SystemColorIndex.BtnText] = (int)KnownColor.ControlText;
			_system2Known[(int)SystemColorIndex.Background] = (int)KnownColor.Desktop;
			_system2Known[(int)SystemColorIndex.GrayText] = (int)KnownColor.GrayText;
			_system2Known[(int)SystemColorIndex.HighLight] = (int)KnownColor.Highlight;
			_system2Known[(int)SystemColorIndex.HighLightText] = (int)KnownColor.HighlightText;
			_system2Known[(int)SystemColorIndex.HotLight] = (int)KnownColor.HotTrack;
			_system2Known[(int)SystemColorIndex.InActiveBorder] = (int)KnownColor.InactiveBorder;
			_system2Known[(int)SystemColorIndex.InActiveCaption] = (int)KnownColor.InactiveCaption;
			_system2Known[(int)SystemColorIndex.InActiveCaptionText] = (int)KnownColor.InactiveCaptionText;
			_system2Known[(int)SystemColorIndex.InfoBk] = (int)KnownColor.Info;
			_system2Known[(int)SystemColorIndex.InfoText] = (int)KnownColor.InfoText;
			_system2Known[(int)SystemColorIndex.Menu] = (int)KnownColor.Menu;
			_system2Known[(int)SystemColorIndex.MenuText] = (int)KnownColor.MenuText;
			_system2Known[(int)SystemColorIndex.Scrollbar] = (int)KnownColor.ScrollBar;
			_system2Known[(int)SystemColorIndex.Window] = (int)KnownColor.Window;
			_system2Known[(int)SystemColorIndex.WindowFrame] = (int)KnownColor.WindowFrame;
			_system2Known[(int)SystemColorIndex.WindowText] = (int)KnownColor.WindowText;
			// Overwrites the Control entry written above. ToKnownColor(BtnFace) now returns
			// ButtonFace, so ToSystemColor(Control) followed by ToKnownColor gives ButtonFace, not
			// Control. BtnHighLight and BtnShadow behave the same way.
			_system2Known[(int)SystemColorIndex.BtnFace] = (int)KnownColor.ButtonFace;
			_system2Known[(int)SystemColorIndex.BtnHighLight] = (int)KnownColor.ButtonHighlight;
			_system2Known[(int)SystemColorIndex.BtnShadow] = (int)KnownColor.ButtonShadow;
			_system2Known[(int)SystemColorIndex.GradientActiveCaption] = (int)KnownColor.GradientActiveCaption;
			_system2Known[(int)SystemColorIndex.GradientInActiveCaption] = (int)KnownColor.GradientInactiveCaption;
			_system2Known[(int)SystemColorIndex.MenuBar] = (int)KnownColor.MenuBar;
			_system2Known[(int)SystemColorIndex.MenuHiLight] = (int)KnownColor.MenuHighlight;
		}

		/// <summary>
		/// Applies the same mask used when the table was filled, so lookups agree with how entries
		/// were stored. A KnownColor without its own entry reads whatever its masked slot holds,
		/// which is 0 unless another color folds to the same slot.
		/// </summary>
		public static SystemColorIndex ToSystemColor(System.Drawing.KnownColor index)
		{
			return (SystemColorIndex)_known2System[((int)index) & KNOWNCOLOR_MAX];
		}

		/// <summary>
		/// No mask is applied here, so index must lie in 0..30; any other value throws
		/// IndexOutOfRangeException.
		/// </summary>
		public static System.Drawing.KnownColor ToKnownColor(SystemColorIndex index)
		{
			return (System.Drawing.KnownColor)_system2Known[(int)index];
		}
	}
}
