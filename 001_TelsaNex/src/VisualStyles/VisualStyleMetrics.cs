/*
 * Keeps one set of window metrics, fonts and system colours for a visual style, seeded from
 * operating-system values and overridable one property at a time. The constructor copies the
 * cached system colour table into an array and mirrors each entry into a named field. It then
 * builds the background and window brushes plus one pen per 3D edge colour, while other system
 * brushes are made lazily by GetSystemBrush. Every colour setter maps an empty value to the
 * operating-system colour, then rewrites the array slot and swaps any brush or pen already built
 * from it, so field, slot, brush and pen stay in step. Fonts, brushes and pens are owned here and
 * freed by Dispose, after which the arrays are null and the instance must not be used.
 */
#region Using Directives

using System;
using System.Drawing ;

using TelsaNex.Drawing ;
using System.Windows.Forms ;

#endregion

namespace TelsaNex.VisualStyles
{
	internal sealed class VisualStyleMetrics : IDisposable{ 

		#region Defines

		/// <summary>
		/// Default sizes that seed the metrics in the constructor and are exposed unchanged by the
		/// static Default properties. The caption, small caption and menu heights also seed the
		/// matching width fields.
		/// </summary>
		const Int32 DEFAULT_CAPTION_HEIGHT		= 19 ; 
		const Int32 DEFAULT_SMCAPTION_HEIGHT	= 16 ;
		const Int32 DEFAULT_MENU_HEIGHT			= 19 ;
		const Int32 DEFAULT_FIXEDFRAME_WIDTH	= 3 ;
		const Int32 DEFAULT_SIZINGFRAME_WIDTH	= 4 ;
		const Int32 DEFAULT_MENU_CHECKSIZE		= 13 ;
		const Int32 DEFAULT_SCROLLBAR_HEIGHT	= 16 ;
		const Int32 DEFAULT_SCROLLBAR_WIDTH		= 16 ;
		const Int32 DEFAULT_BORDER3D_WIDTH		= 2 ;

		#endregion

		#region Fields

		#region Simple Fields

		/// <summary>
		/// Current metrics, each read and written only through a plain property with no validation
		/// or range check. _minColorDepth and the two height adjusts have no default constant, so
		/// as Int32 fields they start at zero.
		/// </summary>
		Int32					_captionWidth ;
		Int32					_captionHeight ;
		Int32					_smCaptionWidth ;
		Int32					_smCaptionHeight ;
		Int32					_menuBarWidth ;
		Int32					_menuBarHeight ;
		Int32					_scrollBarWidth ;
		Int32					_scrollBarHeight ;
		Int32					_fixedFrameWidth ;
		Int32					_sizingFrameWidth ;
		Int32					_menuCheckSize ;
		Int32					_minColorDepth ;

		// Any area on				
		// top of the caption		
		Int32					_captionHeightAdjust ;
		// Any area on				
		// top of the caption		
		Int32					_smCaptionHeightAdjust ;

		/// <summary>
		/// Names stored for the theme; the code shown only stores and returns them.
		/// </summary>
		String					_cssName ;
		String					_xmlName ;

		#endregion

		/// <summary>
		/// _systemColors and _systemBrushes are parallel arrays indexed by the integer value of
		/// SystemColorIndex, and a brush slot stays null until GetSystemBrush asks for it.
		/// _edge3DColors and _edge3Dpens are parallel arrays indexed by EdgeColorIndex.
		/// </summary>
		GDIColor[]				_systemColors ;
		GDIBrush[]				_systemBrushes ;
		GDIColor[]				_edge3DColors;
		GDIPen[]				_edge3Dpens;

		/// <summary>
		/// Brushes built eagerly rather than on request: _bkgrdBrush from the button face colour
		/// and _windowBrush from the window colour. The ButtonFace and Window setters dispose and
		/// replace them.
		/// </summary>
		GDIBrush				_bkgrdBrush ;
		GDIBrush				_windowBrush ;

		/// <summary>
		/// Set once Dispose(true) has run, so a second call does nothing.
		/// </summary>
		Boolean					_disposed;


		/// <summary>
		/// Owned fonts. Caption, small caption, status and menu start from the SystemFonts values,
		/// while the message box and icon title fonts stay null until assigned.
		/// </summary>
		GDIFont					_captionFont ;
		GDIFont					_smallCaptionFont ;
		GDIFont					_menuFont ;
		GDIFont					_statusFont ;
		GDIFont					_msgBoxFont ;
		GDIFont					_iconTitleFont ;

		Boolean					_flatMenus ;

		#region GDI Color fields

		#region Invidual Fields

		/// <summary>
		/// Named copies of the system colours. Each starts equal to its slot in _systemColors and
		/// its setter writes that slot again, so reading the property and calling GetSystemColor
		/// give the same colour.
		/// </summary>
		GDIColor				_scrollBar;	
		GDIColor				_background;	
		GDIColor				_activeCaption;	
		GDIColor				_inActiveCaption;	
		GDIColor				_menu;	
		GDIColor				_window;	
		GDIColor				_windowFrame;	
		GDIColor				_menuText;	
		GDIColor				_windowText;	
		GDIColor				_captionText;	
		GDIColor				_activeBorder;	
		GDIColor				_inActiveBorder;	
		GDIColor				_appWorkspace;	

		GDIColor				_highLight;	
		GDIColor				_highLightText;	
		GDIColor				_buttonFace;
		GDIColor				_btnShadow;	
		GDIColor				_grayText;	
		GDIColor				_btnText;	
		GDIColor				_inActiveCaptionText;	
		GDIColor				_buttonHighLight;	
		GDIColor				_darkShadow3D;	
		GDIColor				_light3D;	
		GDIColor				_infoText;	
		GDIColor				_infoBk;	
		GDIColor				_buttonAlternateFace;	
		GDIColor				_hotTracking;	
		GDIColor				_gradientActiveCaption;	
		GDIColor				_gradientInActiveCaption;	
		GDIColor				_menuHiLight;	
		GDIColor				_menuBar;	

		/// <summary>
		/// Has no system slot and no brush; only its setter assigns it.
		/// </summary>
		GDIColor				_fixedSingle;

		// Client created
		GDIColor				_mdiClient ;
		// Client created
		GDIColor				_inactiveMenubar ;

		#endregion		

		#endregion


		#endregion

	
		#region Construction/Destruction

		public VisualStyleMetrics()
		{
			_captionWidth		= DEFAULT_CAPTION_HEIGHT ;
			_captionHeight		= DEFAULT_CAPTION_HEIGHT ;
			_smCaptionWidth		= DEFAULT_SMCAPTION_HEIGHT ;
			_smCaptionHeight	= DEFAULT_SMCAPTION_HEIGHT ;
			_menuBarWidth		= DEFAULT_MENU_HEIGHT ;
			_menuBarHeight		= DEFAULT_MENU_HEIGHT ;
			_scrollBarWidth		= DEFAULT_SCROLLBAR_WIDTH ;
			_scrollBarHeight	= DEFAULT_SCROLLBAR_HEIGHT ;
			_fixedFrameWidth	= DEFAULT_FIXEDFRAME_WIDTH ;
			_sizingFrameWidth	= DEFAULT_SIZINGFRAME_WIDTH ;
			_menuCheckSize		= DEFAULT_MENU_CHECKSIZE ;

			// Each font wraps a SystemFonts value and is disposed together with this instance.
			_captionFont		= new GDIFont(SystemFonts.CaptionFont) ;
			_smallCaptionFont	= new GDIFont(SystemFonts.SmallCaptionFont) ;
			_statusFont			= new GDIFont(SystemFonts.StatusFont) ;
			_menuFont			= new GDIFont(SystemFonts.MenuFont) ;

			
			#region Init from System Metrics

			// Both arrays have 31 slots, so every SystemColorIndex used as an index must be below
			// 31. The cached table copied in must not be longer, or CopyTo throws.
			_systemColors		= new GDIColor[(Int32)SystemColorIndex.Maximum] ;
			_systemBrushes		= new GDIBrush[(Int32)SystemColorIndex.Maximum] ;

			// Grab current System metrics
			SystemColorCache.ColorTable.CopyTo(_systemColors,0) ;
		   
			// Cache them
			_scrollBar				= _systemColors[(Int32)SystemColorIndex.Scrollbar];
			_background				= _systemColors[(Int32)SystemColorIndex.Background];
			_activeCaption			= _systemColors[(Int32)SystemColorIndex.ActiveCaption];
			_inActiveCaption		= _systemColors[(Int32)SystemColorIndex.InActiveCaption];
			_menu					= _systemColors[(Int32)SystemColorIndex.Menu];
			_window					= _systemColors[(Int32)SystemColorIndex.Window];
			_windowFrame			= _systemColors[(Int32)SystemColorIndex.WindowFrame];
			_menuText				= _systemColors[(Int32)SystemColorIndex.MenuText];
			_windowText				= _systemColors[(Int32)SystemColorIndex.WindowText];
			_captionText			= _systemColors[(Int32)SystemColorIndex.CaptionText];
			_activeBorder			= _systemColors[(Int32)SystemColorIndex.ActiveBorder];
			_inActiveBorder			= _systemColors[(Int32)SystemColorIndex.InActiveBorder];

			_highLight				= _systemColors[(Int32)SystemColorIndex.HighLight];
			_highLightText			= _systemColors[(Int32)SystemColorIndex.HighLightText];
			_buttonFace				= _systemColors[(Int32)SystemColorIndex.BtnFace];
			_btnShadow				= _systemColors[(Int32)SystemColorIndex.BtnShadow];
			_grayText				= _systemColors[(Int32)SystemColorIndex.GrayText];
			_btnText				= _systemColors[(Int32)SystemColorIndex.BtnText];
			_inActiveCaptionText	= _systemColors[(Int32)SystemColorIndex.InActiveCaptionText];
			_buttonHighLight		= _systemColors[(Int32)SystemColorIndex.BtnHighLight];
			_darkShadow3D			= _systemColors[(Int32)SystemColorIndex.DkShadow3D];
			_light3D				= _systemColors[(Int32)SystemColorIndex.Light3D];
			_infoText				= _systemColors[(Int32)SystemColorIndex.InfoText];
			_infoBk					= _systemColors[(Int32)SystemColorIndex.InfoBk];
			_buttonAlternateFace	= _systemColors[(Int32)SystemColorIndex.BtnAlternateFace];
			_hotTracking			= _systemColors[(Int32)SystemColorIndex.HotLight];
			_gradientActiveCaption	= _systemColors[(Int32)SystemColorIndex.GradientActiveCaption];
			_gradientInActiveCaption= _systemColors[(Int32)SystemColorIndex.GradientInActiveCaption];
			_menuHiLight			= _systemColors[(Int32)SystemColorIndex.MenuHiLight];
			_menuBar				= _systemColors[(Int32)SystemColorIndex.MenuBar];

			_appWorkspace			= _systemColors[(Int32)SystemColorIndex.AppWorkspace];

			// Built as a separate colour from the menu bar's value. Later MenuBar changes do not
			// reach it; only the InactiveMenuBar setter does.
			_inactiveMenubar		= new GDIColor(_menuBar.Value) ;


			// Built after the named fields are read, so both brushes start from the
			// operating-system button face and window colours.
			_bkgrdBrush				= new GDIBrush(_buttonFace) ;
			_windowBrush			= new GDIBrush(_window) ;
			_mdiClient				= new GDIColor(ControlPaint.Light(_buttonFace.ToColor(),0.2f));
			
			// Edge colours reuse the named 3D fields. The array is sized by EdgeColorIndex.Max, so
			// each edge index must be below it.
			_edge3DColors			= new GDIColor[(Int32)EdgeColorIndex.Max];

			// Cache them
			_edge3DColors[(Int32)EdgeColorIndex.Fill]			= _buttonFace;
			_edge3DColors[(Int32)EdgeColorIndex.Light]			= _light3D;
			_edge3DColors[(Int32)EdgeColorIndex.HightLight]		= _buttonHighLight;
			_edge3DColors[(Int32)EdgeColorIndex.Shadow]			= _btnShadow;
			_edge3DColors[(Int32)EdgeColorIndex.DarkShadow]		= _darkShadow3D;

			// All five pens are created here, so UpdateSystemPen always finds one to replace until
			// Dispose clears the array.
			_edge3Dpens				= new GDIPen[(Int32)EdgeColorIndex.Max];

			_edge3Dpens[(Int32)EdgeColorIndex.Fill]			= new GDIPen(_buttonFace);
			_edge3Dpens[(Int32)EdgeColorIndex.Light]		= new GDIPen(_light3D);
			_edge3Dpens[(Int32)EdgeColorIndex.HightLight]	= new GDIPen(_buttonHighLight);
			_edge3Dpens[(Int32)EdgeColorIndex.Shadow]		= new GDIPen(_btnShadow);
			_edge3Dpens[(Int32)EdgeColorIndex.DarkShadow]	= new GDIPen(_darkShadow3D);

			#endregion
		}

		/// <summary>
		/// Passes false, and Dispose(bool) does no work unless disposing is true, so the finalizer
		/// path frees nothing.
		/// </summary>
		~VisualStyleMetrics()
		{
			Dispose(false) ;
		}

		#endregion


		#region Overrides

		public override String ToString()
		{
			// Returns a fixed tag regardless of the current metric values.
			return "SYSMETRICS";
		}

		#endregion


		#region IDisposable Members

		/// <summary>
		/// Frees the owned fonts, brushes and pens, then suppresses finalization.
		/// </summary>
		public void Dispose () 
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Runs its body once, because the _disposed flag turns later calls into no-ops. It
		/// disposes the fonts, the two eager brushes, every lazily created system brush and the
		/// five edge pens, then nulls all references and arrays.
		/// </summary>
		internal void Dispose(bool disposing)
		{
			if ( disposing && !_disposed) 
			{
				#region Dispose Base Metrics

				if(_captionFont != null)
				{
					_captionFont.Dispose() ;
				}

				if(_smallCaptionFont != null)
				{
					_smallCaptionFont.Dispose() ;
				}

				if(_statusFont != null)
				{
					_statusFont.Dispose() ;
				}

				if(_menuFont != null)
				{
					_menuFont.Dispose() ;
				}

				if(_msgBoxFont != null)
				{
					_msgBoxFont.Dispose() ;
				}
 
				if(_iconTitleFont != null)
				{
					_iconTitleFont.Dispose() ;
				}

				#endregion

				#region Dispose Brush cache

				if(_bkgrdBrush != null)
					_bkgrdBrush.Dispose();

				if(_windowBrush != null)
					_windowBrush.Dispose();

				// Only slots that GetSystemBrush has filled hold a brush, since UpdateSystemBrush
				// replaces existing brushes and never creates new ones; null slots are skipped.
				for (Int32 i = 0 ; i < _systemBrushes.Length ; ++i)
				{
					if(_systemBrushes[i]!= null)
					{
						_systemBrushes[i].Dispose();
						_systemBrushes[i] = null;
					}
				}

				if(_edge3Dpens[(Int32)EdgeColorIndex.Fill] != null)
					_edge3Dpens[(Int32)EdgeColorIndex.Fill].Dispose();
				
				if(_edge3Dpens[(Int32)EdgeColorIndex.Light] != null)
					_edge3Dpens[(Int32)EdgeColorIndex.Light].Dispose();

				if(_edge3Dpens[(Int32)EdgeColorIndex.HightLight] != null)
					_edge3Dpens[(Int32)EdgeColorIndex.HightLight].Dispose();

				if(_edge3Dpens[(Int32)EdgeColorIndex.Shadow] != null)
					_edge3Dpens[(Int32)EdgeColorIndex.Shadow].Dispose();

				if(_edge3Dpens[(Int32)EdgeColorIndex.DarkShadow] != null)
					_edge3Dpens[(Int32)EdgeColorIndex.DarkShadow].Dispose();

				#endregion

				_captionFont			= null;
				_smallCaptionFont		= null;
				_statusFont				= null;
				_menuFont				= null;
				_msgBoxFont				= null;
				_iconTitleFont			= null;
				_systemBrushes			= null;
				_systemColors			= null;
				_edge3Dpens				= null;
				_edge3DColors			= null;
				_bkgrdBrush				= null;
				_windowBrush			= null;

				_disposed				= true;
			}
		}

		#endregion



		#region GDI GetSystemColor / GetSystemBrush methods

		/// <summary>
		/// Reads straight from the array, so an override made through a colour setter is returned
		/// here too.
		/// </summary>
		public GDIColor GetSystemColor(SystemColorIndex index)
		{
			return _systemColors[(Int32)index] ;
		}

		/// <summary>
		/// Maps the KnownColor to a SystemColorIndex through ColorIndexConverter, then reads the
		/// same array as the other overload.
		/// </summary>
		public GDIColor GetSystemColor(KnownColor index)
		{
			return _systemColors[(Int32)ColorIndexConverter.ToSystemColor(index)] ;
		}


		/// <summary>
		/// Uses the same conversion and then the lazy cache below, so both overloads share one
		/// brush per slot.
		/// </summary>
		public GDIBrush GetSystemBrush(KnownColor index)
		{
			return GetSystemBrush(ColorIndexConverter.ToSystemColor(index));
		}

		/// <summary>
		/// Lazy cache: the first request builds a brush from the colour currently in the slot and
		/// stores it, and later requests return that same instance. The brush stays owned here and
		/// is freed by Dispose, so callers must not dispose it.
		/// </summary>
		public GDIBrush GetSystemBrush(SystemColorIndex index)
		{
			GDIBrush brush = _systemBrushes[(Int32)index];

			if(brush == null)
			{
				brush = new GDIBrush(_systemColors[(Int32)index]) ;
				_systemBrushes[(Int32)index] = brush;
			}

			return brush;
		}

		/// <summary>
		/// Writes the colour slot first, so a brush built later by GetSystemBrush picks up the new
		/// colour. A brush already built is disposed and rebuilt, which leaves any caller still
		/// holding the old reference with a disposed brush.
		/// </summary>
		private void UpdateSystemBrush(SystemColorIndex index,GDIColor color)
		{
			_systemColors[(Int32)index] = color;

			GDIBrush brush = _systemBrushes[(Int32)index];
			// Update if already created
			if(brush != null)
			{
				brush.Dispose();
				brush = new GDIBrush(color);
				_systemBrushes[(Int32)index] = brush;
			}
		}

		/// <summary>
		/// Follows the same pattern for edge pens: it stores the colour in _edge3DColors and
		/// replaces the pen in place. Pens taken from Edge3DPens before the change are then
		/// disposed.
		/// </summary>
		private void UpdateSystemPen(EdgeColorIndex index,GDIColor color)
		{
			_edge3DColors[(Int32)index] = color;

			GDIPen pen = _edge3Dpens[(Int32)index];

			// Update if already created
			if(pen != null)
			{
				pen.Dispose();
				pen = new GDIPen(color);
				_edge3Dpens[(Int32)index] = pen;
			}
		}
		#endregion


		#region Properties

		/// <summary>
		/// Returns the live array, not a copy. Its entries are swapped by the edge colour setters,
		/// and the property returns null after Dispose.
		/// </summary>
		public GDIPen[] Edge3DPens
		{ 
			get { return _edge3Dpens;}
		}

		public GDIColor[] Edge3DColors
		{ 
			get { return _edge3DColors;}
		}


		/// <summary>
		/// Always built from the current button face colour, and replaced, with the old brush
		/// disposed, whenever ButtonFace is set.
		/// </summary>
		public GDIBrush BkgrdBrush
		{
			get { return _bkgrdBrush ; }
		}

		// Cached window color brush
		public GDIBrush WindowBrush
		{
			get { return _windowBrush ; }
		}

		/// <summary>
		/// Takes ownership of the assigned font: the previous font is disposed before the new one
		/// is stored, and the stored one is disposed by Dispose. Assigning the font already held
		/// therefore disposes the very font that ends up stored.
		/// </summary>
		public GDIFont CaptionFont
		{
			set 
			{ 
				if(_captionFont != null)
				{
					_captionFont.Dispose();
				}

				_captionFont = value ;
			}
			get { return _captionFont ; }
		}

		/// <summary>
		/// Follows the same ownership rule as CaptionFont; a caller must not keep using a font
		/// after replacing it.
		/// </summary>
		public GDIFont SmallCaptionFont
		{
			set 
			{ 
				if(_smallCaptionFont != null)
				{
					_smallCaptionFont.Dispose();
				}
				_smallCaptionFont = value ;
			}
			get { return _smallCaptionFont ; }
		}

		public GDIFont MenuFont
		{
			set 
			{ 
				if(_menuFont != null)
				{
					_menuFont.Dispose();
				}

				_menuFont = value ;
			}
			get { return _menuFont ; }
		}

		public GDIFont StatusFont
		{
			set 
			{ 
				if(_statusFont != null)
				{
					_statusFont.Dispose();
				}

				_statusFont = value ;
			}
			get { return _statusFont ; }
		}

		/// <summary>
		/// Null until first set, so the first assignment has nothing to dispose.
		/// </summary>
		public GDIFont MsgBoxFont
		{
			set 
			{ 
				if(_msgBoxFont != null)
				{
					_msgBoxFont.Dispose();
				}

				_msgBoxFont = value ;
			}
			get { return _msgBoxFont ; }
		}

		public GDIFont IconTitleFont
		{
			set 
			{ 
				if(_iconTitleFont != null)
				{
					_iconTitleFont.Dispose();
				}

				_iconTitleFont = value ;
			}
			get { return _iconTitleFont ; }
		}

		public Boolean FlatMenus
		{
			set { _flatMenus = value ; }
			get { return _flatMenus ; }
		}

		/// <summary>
		/// These size properties only store values. Setting one rebuilds no brush, pen or font and
		/// checks no range.
		/// </summary>
		public Int32 CaptionWidth
		{
			set { _captionWidth = value ; }
			get { return _captionWidth ; }
		}

		public Int32 CaptionHeight
		{
			set { _captionHeight = value ; }
			get { return _captionHeight ; }
		}

		/// <summary>
		/// Not seeded from a constant, so it reads zero until a theme sets it.
		/// </summary>
		public Int32 CaptionHeightAdjust
		{
			set { _captionHeightAdjust	= value ; }
			get { return _captionHeightAdjust ; }
		}

		public Int32 FixedFrameWidth
		{
			set { _fixedFrameWidth = value ; }
			get { return _fixedFrameWidth ; }
		}

		public Int32 SizingFrameWidth
		{
			set { _sizingFrameWidth = value ; }
			get { return _sizingFrameWidth ; }
		}

		public Int32 SMCaptionHeightAdjust
		{
			set { _smCaptionHeightAdjust	= value ; }
			get { return _smCaptionHeightAdjust ; }
		}

		public Int32 SMCaptionWidth
		{
			set { _smCaptionWidth = value ; }
			get { return _smCaptionWidth ; }
		}

		public Int32 SMCaptionHeight
		{
			set { _smCaptionHeight = value ; }
			get { return _smCaptionHeight ; }
		}

		public Int32 MenuBarWidth
		{
			set { _menuBarWidth = value ; }
			get { return _menuBarWidth ; }
		}

		public Int32 MenuBarHeight
		{
			set { _menuBarHeight = value ; }
			get { return _menuBarHeight ; }
		}

		public Int32 ScrollBarWidth
		{
			set { _scrollBarWidth = value ; }
			get { return _scrollBarWidth ; }
		}

		public Int32 ScrollBarHeight
		{
			set { _scrollBarHeight = value ; }
			get { return _scrollBarHeight ; }
		}

		public Int32 MenuCheckSize
		{
			set { _menuCheckSize = value ; }
			get { return _menuCheckSize ; }
		}

		/// <summary>
		/// Starts at zero and is only stored and returned here.
		/// </summary>
		public Int32 MinColorDepth
		{
			set { _minColorDepth = value ; }
			get { return _minColorDepth ; }
		}


		public String CssName
		{
			set { _cssName = value ; }
			get { return _cssName ; }
		}

		public String XmlName
		{
			set { _xmlName = value ; }
			get { return _xmlName ; }
		}


		/// <summary>
		/// All colour setters follow the pattern shown here. An empty value is replaced by the
		/// matching SystemColorCache colour, and the result goes to the field and, through
		/// UpdateSystemBrush, to the array slot and any cached brush. For example, assigning an
		/// empty colour after a theme set a custom scroll bar colour restores the operating-system
		/// colour in the field, the slot and the brush.
		/// </summary>
		public GDIColor ScrollBar
		{ 
			get
			{
				return _scrollBar ;
			}

			set
			{
				if(value.IsEmpty)
				{
					_scrollBar = SystemColorCache.ScrollBar ;
				}
				else
				{
					_scrollBar = value;
				}

				UpdateSystemBrush(SystemColorIndex.Scrollbar,_scrollBar);
			}
		}


		public GDIColor Background
		{ 
			get
			{
				return _background ;
			}

			set
			{
				if(value.IsEmpty)
				{
					_background = SystemColorCache.Background ;
				}
				else
				{
					_background = value;
				}

				UpdateSystemBrush(SystemColorIndex.Background,_background);
			}
		}


		public GDIColor ActiveCaption
		{ 
			get { return _activeCaption ; }
			set
			{
				if(value.IsEmpty)
				{
					_activeCaption = SystemColorCache.ActiveCaption ;
				}
				else
				{
					_activeCaption = value;
				}

				UpdateSystemBrush(SystemColorIndex.ActiveCaption,_activeCaption);
			}
		}


		public GDIColor InActiveCaption
		{ 
			get { return _inActiveCaption ; }
			set
			{
				if(value.IsEmpty)
				{
					_inActiveCaption = SystemColorCache.InActiveCaption ;
				}
				else
				{
					_inActiveCaption = value;
				}

				UpdateSystemBrush(SystemColorIndex.InActiveCaption,_inActiveCaption);
			}
		}


		public GDIColor Menu
		{ 
			get { return _menu ; }
			set
			{
				if(value.IsEmpty)
				{
					_menu = SystemColorCache.Menu ;
				}
				else
				{
					_menu = value;
				}

				UpdateSystemBrush(SystemColorIndex.Menu,_menu);
			}
		}


		public GDIColor Window
		{ 
			get { return _window ; }
			set
			{
				if(value.IsEmpty)
				{
					_window = SystemColorCache.Window ;
				}
				else
				{
					_window = value;
				}

				// Dispose & Realloc
				if(_windowBrush != null)
				{
					_windowBrush.Dispose();
				}
				
				// Rebuilt on every set, even when the colour is unchanged, unlike the lazy slot
				// brush updated next. This is the brush returned by WindowBrush.
				_windowBrush = new GDIBrush(_window) ;
				UpdateSystemBrush(SystemColorIndex.Window,_window);
			}
		}


		public GDIColor WindowFrame
		{ 
			get { return _windowFrame ; }
			set
			{
				if(value.IsEmpty)
				{
					_windowFrame = SystemColorCache.WindowFrame ;
				}
				else
				{
					_windowFrame = value;
				}

				UpdateSystemBrush(SystemColorIndex.WindowFrame,_windowFrame);
			}
		}


		public GDIColor MenuText
		{ 
			get { return _menuText ; }
			set
			{
				if(value.IsEmpty)
				{
					_menuText = SystemColorCache.MenuText ;
				}
				else
				{
					_menuText = value;
				}

				UpdateSystemBrush(SystemColorIndex.MenuText,_menuText);
			}
		}


		public GDIColor WindowText
		{ 
			get { return _windowText ; }
			set
			{
				if(value.IsEmpty)
				{
					_windowText = SystemColorCache.WindowText ;
				}
				else
				{
					_windowText = value;
				}

				UpdateSystemBrush(SystemColorIndex.WindowText,_windowText);
			}
		}


		public GDIColor CaptionText
		{ 
			get { return _captionText ; }
			set
			{
				if(value.IsEmpty)
				{
					_captionText = SystemColorCache.CaptionText ;
				}
				else
				{
					_captionText = value;
				}

				UpdateSystemBrush(SystemColorIndex.CaptionText,_captionText);
			}
		}


		public GDIColor ActiveBorder
		{ 
			get { return _activeBorder ; }
			set
			{
				if(value.IsEmpty)
				{
					_activeBorder = SystemColorCache.ActiveBorder ;
				}
				else
				{
					_activeBorder = value;
				}

				UpdateSystemBrush(SystemColorIndex.ActiveBorder,_activeBorder);
			}
		}


		public GDIColor InActiveBorder
		{ 
			get { return _inActiveBorder ; }
			set
			{
				if(value.IsEmpty)
				{
					_inActiveBorder = SystemColorCache.InActiveBorder ;
				}
				else
				{
					_inActiveBorder = value;
				}
				
				UpdateSystemBrush(SystemColorIndex.InActiveBorder,_inActiveBorder);
			}
		}

		/// <summary>
		/// Changing this also changes what MDIClient returns once the colour differs from the
		/// operating-system value.
		/// </summary>
		public GDIColor AppWorkspace
		{ 
			get { return _appWorkspace ; }
			set
			{
				if(value.IsEmpty)
				{
					_appWorkspace = SystemColorCache.AppWorkspace ;
				}
				else
				{
					_appWorkspace = value;
				}
				
				UpdateSystemBrush(SystemColorIndex.AppWorkspace,_appWorkspace);
			}
		}


		public GDIColor HighLight
		{ 
			get { return _highLight ; }
			set
			{
				if(value.IsEmpty)
				{
					_highLight = SystemColorCache.HighLight ;
				}
				else
				{
					_highLight = value;
				}

				UpdateSystemBrush(SystemColorIndex.HighLight,_highLight);
			}
		}


		public GDIColor HighLightText
		{ 
			get { return _highLightText ; }
			set
			{
				if(value.IsEmpty)
				{
					_highLightText = SystemColorCache.HighLightText ;
				}
				else
				{
					_highLightText = value;
				}

				UpdateSystemBrush(SystemColorIndex.HighLightText,_highLightText);
			}
		}

		/// <summary>
		/// The button face colour feeds four things: the background brush, the derived MDI client
		/// colour, the Fill edge pen and the BtnFace slot brush.
		/// </summary>
		public GDIColor ButtonFace
		{ 
			get
			{
				return _buttonFace ;
			}

			set
			{
				// Dispose & Realloc
				if(value.IsEmpty)
				{
					_buttonFace = SystemColorCache.ButtonFace ;
				}
				else
				{
					_buttonFace = value;
				}

				if(_bkgrdBrush != null)
				{
					_bkgrdBrush.Dispose();
				}

				_bkgrdBrush = new GDIBrush(_buttonFace) ;
				// ControlPaint.Light with 0.2 gives a lighter shade of the button face. Only the
				// constructor and this setter assign _mdiClient, so the fallback in MDIClient
				// reflects the current button face.
				_mdiClient = new GDIColor(ControlPaint.Light(_buttonFace.ToColor(),0.2f));
				UpdateSystemPen(EdgeColorIndex.Fill,_buttonFace);
				UpdateSystemBrush(SystemColorIndex.BtnFace,_buttonFace);
			}
		}


		public GDIColor BtnShadow
		{ 
			get
			{
				return _btnShadow ;
			}
			set
			{
				if(value.IsEmpty)
				{
					_btnShadow = SystemColorCache.BtnShadow ;
				}
				else
				{
					_btnShadow = value;
				}
				
				// 3D edge colours update both the pen in the edge cache and the brush in the
				// system cache; the two updates do not depend on each other.
				UpdateSystemPen(EdgeColorIndex.Shadow,_btnShadow);
				UpdateSystemBrush(SystemColorIndex.BtnShadow,_btnShadow);
			}
		}


		public GDIColor GrayText
		{ 
			get { return _grayText ; }
			set
			{
				if(value.IsEmpty)
				{
					_grayText = SystemColorCache.GrayText ;
				}
				else
				{
					_grayText = value;
				}
				
				UpdateSystemBrush(SystemColorIndex.GrayText,_grayText);
			}
		}


		public GDIColor BtnText
		{ 
			get
			{
				return _btnText ;
			}
			set
			{
				if(value.IsEmpty)
				{
					_btnText = SystemColorCache.ButtonText ;
				}
				else
				{
					_btnText = value;
				}

				UpdateSystemBrush(SystemColorIndex.BtnText,_btnText);
			}
		}


		public GDIColor InActiveCaptionText
		{ 
			get
			{
				return _inActiveCaptionText ;
			}
			set
			{
				if(value.IsEmpty)
				{
					_inActiveCaptionText = SystemColorCache.InActiveCaptionText ;
				}
				else
				{
					_inActiveCaptionText = value;
				}

				UpdateSystemBrush(SystemColorIndex.InActiveCaptionText,_inActiveCaptionText);
			}
		}


		public GDIColor ButtonHighLight
		{ 
			get { return _buttonHighLight ; }
			set
			{
				if(value.IsEmpty)
				{
					_buttonHighLight = SystemColorCache.ButtonHighLight ;
				}
				else
				{
					_buttonHighLight = value;
				}

				// Updates the HightLight edge pen and the BtnHighLight slot brush together,
				// keeping EdgeHightLight and the pen in agreement.
				UpdateSystemPen(EdgeColorIndex.HightLight,_buttonHighLight);
				UpdateSystemBrush(SystemColorIndex.BtnHighLight,_buttonHighLight);
			}
		}


		public GDIColor DarkShadow3D
		{ 
			get
			{
				return _darkShadow3D ;
			}
			set
			{
				if(value.IsEmpty)
				{
					_darkShadow3D = SystemColorCache.DarkShadow3D ;
				}
				else
				{
					_darkShadow3D = value;
				}

				// Updates the DarkShadow edge pen and the DkShadow3D slot brush together.
				UpdateSystemPen(EdgeColorIndex.DarkShadow,_darkShadow3D);
				UpdateSystemBrush(SystemColorIndex.DkShadow3D,_darkShadow3D);
			}
		}


		public GDIColor Light3D
		{ 
			get { return _light3D ; }
			set
			{
				if(value.IsEmpty)
				{
					_light3D = SystemColorCache.Light3D ;
				}
				else
				{
					_light3D = value;
				}

				// Updates the Light edge pen and the Light3D slot brush together.
				UpdateSystemPen(EdgeColorIndex.Light,_light3D);
				UpdateSystemBrush(SystemColorIndex.Light3D,_light3D);
			}
		}


		public GDIColor InfoText
		{ 
			get
			{
				return _infoText ;
			}
			set
			{
				if(value.IsEmpty)
				{
					_infoText = SystemColorCache.InfoText ;
				}
				else
				{
					_infoText = value;
				}

				UpdateSystemBrush(SystemColorIndex.InfoText,_infoText);
			}
		}


		public GDIColor InfoBk
		{
			get
			{
				return _infoBk ;
			}
			set
			{
				if(value.IsEmpty)
				{
					_infoBk = SystemColorCache.InfoBackground ;
				}
				else
				{
					_infoBk = value;
				}

				UpdateSystemBrush(SystemColorIndex.InfoBk,_infoBk);
			}
		}


		public GDIColor ButtonAlternateFace
		{ 
			get
			{
				return _buttonAlternateFace ;
			}
			set
			{
				if(value.IsEmpty)
				{
					_buttonAlternateFace = SystemColorCache.ButtonAlternateFace ;
				}
				else
				{
					_buttonAlternateFace = value;
				}

				UpdateSystemBrush(SystemColorIndex.BtnAlternateFace,_buttonAlternateFace);
			}
		}


		public GDIColor HotTracking
		{ 
			get
			{
				return _hotTracking ;
			}
			set
			{
				if(value.IsEmpty)
				{
					_hotTracking = SystemColorCache.HotTracking ;
				}
				else
				{
					_hotTracking = value;
				}

				// The colour is stored in the HotLight slot of the system arrays.
				UpdateSystemBrush(SystemColorIndex.HotLight,_hotTracking);
			}
		}

		
		public GDIColor GradientActiveCaption
		{ 
			get
			{
				return _gradientActiveCaption ;
			}
			set
			{
				if(value.IsEmpty)
				{
					_gradientActiveCaption = SystemColorCache.GradientActiveCaption ;
				}
				else
				{
					_gradientActiveCaption = value;
				}

				UpdateSystemBrush(SystemColorIndex.GradientActiveCaption,_gradientActiveCaption);
			}
		}


		public GDIColor GradientInActiveCaption
		{ 
			get
			{
				return _gradientInActiveCaption ;
			}
			set
			{
				if(value.IsEmpty)
				{
					_gradientInActiveCaption = SystemColorCache.GradientInActiveCaption ;
				}
				else
				{
					_gradientInActiveCaption = value;
				}

				UpdateSystemBrush(SystemColorIndex.GradientInActiveCaption,_gradientInActiveCaption);
			}
		}


		public GDIColor MenuHiLight
		{ 
			get { return _menuHiLight ; }
			set
			{
				if(value.IsEmpty)
				{
					_menuHiLight = SystemColorCache.MenuHighLight ;
				}
				else
				{
					_menuHiLight = value;
				}

				UpdateSystemBrush(SystemColorIndex.MenuHiLight,_menuHiLight);
			}
		}


		public GDIColor MenuBar
		{ 
			get { return _menuBar ; }
			set
			{
				if(value.IsEmpty)
				{
					_menuBar = SystemColorCache.MenuBar ;
				}
				else
				{
					_menuBar = value;
				}

				UpdateSystemBrush(SystemColorIndex.MenuBar,_menuBar);
			}
		}

		/// <summary>
		/// Not backed by a system slot or brush, so setting it rebuilds nothing. An empty value
		/// falls back to the current MenuBar property, which may already be a theme colour, rather
		/// than to an operating-system value.
		/// </summary>
		public GDIColor InactiveMenuBar
		{ 
			get { return _inactiveMenubar ; }
			set 
			{
				if(value.IsEmpty)
				{
					_inactiveMenubar = MenuBar ;
				}
				else
				{
					_inactiveMenubar = value;
				}
			}
		}


		/// <summary>
		/// An empty value chains two fallbacks: the window frame colour, or black if that is empty
		/// too.
		/// </summary>
		public GDIColor FixedSingle
		{ 
			get { return _fixedSingle ; }
			set 
			{
				if(value.IsEmpty)
				{
					_fixedSingle = _windowFrame.IsEmpty 
						? GDIColor.Black : _windowFrame ; 
				}
				else
				{
					_fixedSingle = value;
				}
			}
		}


		/// <summary>
		/// Returns the app workspace colour when a theme has made it differ from the cached
		/// operating-system value, using the GDIColor equality operator. Otherwise it returns
		/// _mdiClient. For example, with AppWorkspace left at its system value and ButtonFace set,
		/// the result is the lightened button face.
		/// </summary>
		internal GDIColor MDIClient
		{ 
			get 
			{ 
				if(!(_appWorkspace == SystemColorCache.AppWorkspace))
				{
					return _appWorkspace;
				}
				else
				{
					return _mdiClient ; 
				}
			}
		}
	

		/// <summary>
		/// Edge accessors return the same fields that feed Edge3DColors, so they agree with the
		/// edge pens after any setter.
		/// </summary>
		public GDIColor EdgeFill
		{
			get
			{
				return _buttonFace;
			}
		}

		public GDIColor EdgeLight
		{
			get
			{
				return _light3D;
			}
		}

		public GDIColor EdgeHightLight
		{
			get
			{
				return _buttonHighLight;
			}
		}

		public GDIColor EdgeShadow
		{
			get
			{
				return _btnShadow;
			}
		}

		public GDIColor EdgeDarkShadow
		{
			get
			{
				return _darkShadow3D;
			}
		}

		#region Default Caption Height

		/// <summary>
		/// Static defaults return the constants, not the current metrics of any instance.
		/// </summary>
		public static Int32 DefaultCaptionHeight
		{
			get { return DEFAULT_CAPTION_HEIGHT ; }
		}

		#endregion

		#region Default Small Caption Height

		public static Int32 DefaultSmCaptionHeight
		{
			get { return DEFAULT_SMCAPTION_HEIGHT ; }
		}

		#endregion

		#region Default Menu Height

		public static Int32 DefaultMenuHeight
		{
			get { return DEFAULT_MENU_HEIGHT ; }
		}

		#endregion

		#region Default Fixed Frame Width

		public static Int32 DefaultFixedFrameWidth
		{
			get { return DEFAULT_FIXEDFRAME_WIDTH ; }
		}

		#endregion

		#region Default Sizing Frame Width

		public static Int32 DefaultSizingFrameWidth
		{
			get { return DEFAULT_SIZINGFRAME_WIDTH ; }
		}

		#endregion


		#region Scrollbar Height
		
		public static Int32 DefaultScrollBarHeight
		{
			get { return DEFAULT_SCROLLBAR_HEIGHT ; }
		}

		#endregion

		#region Scrollbar Width

		/// <summary>
		/// A theme's ScrollBarWidth does not change this value.
		/// </summary>
		public static Int32 DefaultScrollBarWidth
		{
			get { return DEFAULT_SCROLLBAR_WIDTH ; }
		}

		#endregion

		#endregion

	}
}
