/*
 * Keeps a snapshot of the Windows system colors as GDIColor values in one static array indexed by
 * SystemColorIndex. The static constructor fills each slot once through GDIColor.FromSystemColor
 * the first time the type is touched, and nothing here refreshes the slots afterwards. Callers
 * read values through FromIndex, either directly by SystemColorIndex or by a KnownColor translated
 * with ColorIndexConverter. The named properties each read one fixed slot. ColorTable hands out
 * the array itself, so every reader shares the same storage.
 */
namespace TelsaNex.Drawing
{
	internal sealed class SystemColorCache
	{
		/// <summary>
		/// Every SystemColorIndex used as a slot here must be below 31, or the static constructor
		/// throws and the type cannot be used.
		/// </summary>
		private const int SYSTEMCOLOR_MAX = (int)SystemColorIndex.Maximum;

		/// <summary>
		/// Indexed by the integer value of SystemColorIndex and written only in the static
		/// constructor.
		/// </summary>
		private static GDIColor[] _colorTable;
		
		static SystemColorCache()
		{
			// Sized with this class's own SYSTEMCOLOR_MAX. That value must stay equal to
			// ColorIndexConverter's so that any index the converter returns fits in this array.
			_colorTable = new GDIColor[SystemColorCache.SYSTEMCOLOR_MAX];

			_colorTable[(int)SystemColorIndex.Scrollbar] = GDIColor.FromSystemColor(SystemColorIndex.Scrollbar);
			_colorTable[(int)SystemColorIndex.Background] = GDIColor.FromSystemColor(SystemColorIndex.Background);
			_colorTable[(int)SystemColorIndex.ActiveCaption] = GDIColor.FromSystemColor(SystemColorIndex.ActiveCaption);
			_colorTable[(int)SystemColorIndex.InActiveCaption] = GDIColor.FromSystemColor(SystemColorIndex.InActiveCaption);
			_colorTable[(int)SystemColorIndex.Menu] = GDIColor.FromSystemColor(SystemColorIndex.Menu);
			_colorTable[(int)SystemColorIndex.Window] = GDIColor.FromSystemColor(SystemColorIndex.Window);
			_colorTable[(int)SystemColorIndex.WindowFrame] = GDIColor.FromSystemColor(SystemColorIndex.WindowFrame);
			_colorTable[(int)SystemColorIndex.MenuText] = GDIColor.FromSystemColor(SystemColorIndex.MenuText);
			_colorTable[(int)SystemColorIndex.WindowText] = GDIColor.FromSystemColor(SystemColorIndex.WindowText);
			_colorTable[(int)SystemColorIndex.CaptionText] = GDIColor.FromSystemColor(SystemColorIndex.CaptionText);
			_colorTable[(int)SystemColorIndex.ActiveBorder] = GDIColor.FromSystemColor(SystemColorIndex.ActiveBorder);
			_colorTable[(int)SystemColorIndex.InActiveBorder] = GDIColor.FromSystemColor(SystemColorIndex.InActiveBorder);
			_colorTable[(int)SystemColorIndex.AppWorkspace] = GDIColor.FromSystemColor(SystemColorIndex.AppWorkspace);
			_colorTable[(int)SystemColorIndex.HighLight] = GDIColor.FromSystemColor(SystemColorIndex.HighLight);
			_colorTable[(int)SystemColorIndex.HighLightText] = GDIColor.FromSystemColor(SystemColorIndex.HighLightText);
			_colorTable[(int)SystemColorIndex.BtnFace] = GDIColor.FromSystemColor(SystemColorIndex.BtnFace);
			_colorTable[(int)SystemColorIndex.BtnShadow] = GDIColor.FromSystemColor(SystemColorIndex.BtnShadow);
			_colorTable[(int)SystemColorIndex.GrayText] = GDIColor.FromSystemColor(SystemColorIndex.GrayText);
			_colorTable[(int)SystemColorIndex.BtnText] = GDIColor.FromSystemColor(SystemColorIndex.BtnText);
			_colorTable[(int)SystemColorIndex.InActiveCaptionText] = GDIColor.FromSystemColor(SystemColorIndex.InActiveCaptionText);
			_colorTable[(int)SystemColorIndex.BtnHighLight] = GDIColor.FromSystemColor(SystemColorIndex.BtnHighLight);
			_colorTable[(int)SystemColorIndex.DkShadow3D] = GDIColor.FromSystemColor(SystemColorIndex.DkShadow3D);
			_colorTable[(int)SystemColorIndex.Light3D] = GDIColor.FromSystemColor(SystemColorIndex.Light3D);
			_colorTable[(int)SystemColorIndex.InfoText] = GDIColor.FromSystemColor(SystemColorIndex.InfoText);
			_colorTable[(int)SystemColorIndex.InfoBk] = GDIColor.FromSystemColor(SystemColorIndex.InfoBk);
			// No entry in ColorIndexConverter names BtnAlternateFace, so this slot is reachable
			// only by SystemColorIndex or through ButtonAlternateFace.
			_colorTable[(int)SystemColorIndex.BtnAlternateFace] = GDIColor.FromSystemColor(SystemColorIndex.BtnAlternateFace);
			_colorTable[(int)SystemColorIndex.HotLight] = GDIColor.FromSystemColor(SystemColorIndex.HotLight);
			_colorTable[(int)SystemColorIndex.GradientActiveCaption] = GDIColor.FromSystemColor(SystemColorIndex.GradientActiveCaption);
			_colorTable[(int)SystemColorIndex.GradientInActiveCaption] = GDIColor.FromSystemColor(SystemColorIndex.GradientInActiveCaption);
			_colorTable[(int)SystemColorIndex.MenuHiLight] = GDIColor.FromSystemColor(SystemColorIndex.MenuHiLight);
			_colorTable[(int)SystemColorIndex.MenuBar] = GDIColor.FromSystemColor(SystemColorIndex.MenuBar);
		}

		/// <summary>
		/// Reads the slot directly; a value outside 0..30 throws IndexOutOfRangeException.
		/// </summary>
		public static GDIColor FromIndex(SystemColorIndex index)
		{
			return _colorTable[(int)index];
		}

        /// <summary>
        /// Translates first, so KnownColor.Control and KnownColor.ButtonFace both return the
        /// BtnFace slot, the same value as the ButtonFace property. A KnownColor with no mapping
        /// reads the slot named by whatever its converter entry holds, which is slot 0 when the
        /// entry is unassigned.
        /// </summary>
        public static GDIColor FromIndex(System.Drawing.KnownColor index)
        {
            return _colorTable[(int)ColorIndexConverter.ToSystemColor(index)];
        }


		/// <summary>
		/// Returns the live array, not a copy. A caller that writes an element changes what
		/// FromIndex and every named property return from then on.
		/// </summary>
		public static GDIColor[] ColorTable
		{
			get { return _colorTable; }
		}
		
		public static GDIColor ScrollBar
		{
			get { return _colorTable[(int)SystemColorIndex.Scrollbar]; }
		}
		
		public static GDIColor Background
		{
			get { return _colorTable[(int)SystemColorIndex.Background]; }
		}

		public static GDIColor ActiveCaption
		{
			get { return _colorTable[(int)SystemColorIndex.ActiveCaption]; }
		}

		public static GDIColor InActiveCaption
		{
			get { return _colorTable[(int)SystemColorIndex.InActiveCaption]; }
		}

		public static GDIColor Menu
		{
			get { return _colorTable[(int)SystemColorIndex.Menu]; }
		}

		public static GDIColor Window
		{
			get { return _colorTable[(int)SystemColorIndex.Window]; }
		}

		public static GDIColor WindowFrame
		{
			get { return _colorTable[(int)SystemColorIndex.WindowFrame]; }
		}

		public static GDIColor MenuText
		{
			get { return _colorTable[(int)SystemColorIndex.MenuText]; }
		}

		public static GDIColor WindowText
		{
			get { return _colorTable[(int)SystemColorIndex.WindowText]; }
		}

		public static GDIColor CaptionText
		{
			get { return _colorTable[(int)SystemColorIndex.CaptionText]; }
		}

		public static GDIColor ActiveBorder
		{
			get { return _colorTable[(int)SystemColorIndex.ActiveBorder]; }
		}

		public static GDIColor InActiveBorder
		{
			get { return _colorTable[(int)SystemColorIndex.InActiveBorder]; }
		}

		public static GDIColor AppWorkspace
		{
			get { return _colorTable[(int)SystemColorIndex.AppWorkspace]; }
		}

		public static GDIColor HighLight
		{
			get { return _colorTable[(int)SystemColorIndex.HighLight]; }
		}

		public static GDIColor HighLightText
		{
			get { return _colorTable[(int)SystemColorIndex.HighLightText]; }
		}

		/// <summary>
		/// Property names differ from index names in places: ButtonFace reads BtnFace, while the
		/// neighbouring BtnShadow keeps the short index name.
		/// </summary>
		public static GDIColor ButtonFace
		{
			get { return _colorTable[(int)SystemColorIndex.BtnFace]; }
		}

		public static GDIColor BtnShadow
		{
			get { return _colorTable[(int)SystemColorIndex.BtnShadow]; }
		}

		public static GDIColor GrayText
		{
			get { return _colorTable[(int)SystemColorIndex.GrayText]; }
		}

		public static GDIColor ButtonText
		{
			get { return _colorTable[(int)SystemColorIndex.BtnText]; }
		}

		public static GDIColor InActiveCaptionText
		{
			get { return _colorTable[(int)SystemColorIndex.InActiveCaptionText]; }
		}

		public static GDIColor ButtonHighLight
		{
			get { return _colorTable[(int)SystemColorIndex.BtnHighLight]; }
		}

		/// <summary>
		/// Reads the DkShadow3D slot, which ColorIndexConverter pairs with
		/// KnownColor.ControlDarkDark.
		/// </summary>
		public static GDIColor DarkShadow3D
		{
			get { return _colorTable[(int)SystemColorIndex.DkShadow3D]; }
		}

		public static GDIColor Light3D
		{
			get { return _colorTable[(int)SystemColorIndex.Light3D]; }
		}

		public static GDIColor InfoText
		{
			get { return _colorTable[(int)SystemColorIndex.InfoText]; }
		}

		/// <summary>
		/// Reads InfoBk, the slot that KnownColor.Info maps to.
		/// </summary>
		public static GDIColor InfoBackground
		{
			get { return _colorTable[(int)SystemColorIndex.InfoBk]; }
		}

		public static GDIColor ButtonAlternateFace
		{
			get { return _colorTable[(int)SystemColorIndex.BtnAlternateFace]; }
		}

		/// <summary>
		/// Reads the HotLight slot, the one that KnownColor.HotTrack maps to.
		/// </summary>
		public static GDIColor HotTracking
		{
			get { return _colorTable[(int)SystemColorIndex.HotLight]; }
		}

		public static GDIColor GradientActiveCaption
		{
			get { return _colorTable[(int)SystemColorIndex.GradientActiveCaption]; }
		}

		public static GDIColor GradientInActiveCaption
		{
			get { return _colorTable[(int)SystemColorIndex.GradientInActiveCaption]; }
		}

		/// <summary>
		/// Reads MenuHiLight, the slot for KnownColor.MenuHighlight.
		/// </summary>
		public static GDIColor MenuHighLight
		{
			get { return _colorTable[(int)SystemColorIndex.MenuHiLight]; }
		}

        /// <summary>
        /// Like every accessor here, returns the value captured at type initialization rather than
        /// querying the system again.
        /// </summary>
        public static GDIColor MenuBar
        {
            get { return _colorTable[(int)SystemColorIndex.MenuBar]; }
        }
	}
}
