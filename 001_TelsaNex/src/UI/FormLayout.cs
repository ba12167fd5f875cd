/*
 * Computes the rectangles of a custom-drawn window frame from its outer bounds and answers
 * non-client hit tests against them. Callers first set the sizes and flags (caption and button
 * heights, border widths, ButtonSize, which buttons show, menu, MDI, form state and scroll bar
 * visibility), then call PerformLayout. PerformLayout works from the top of the bounds downward:
 * frame edges, caption and its buttons, menu bar with optional MDI buttons, client border, client
 * area, and last the scroll bars and the corner box between them. Results go into the shared
 * _parts array, indexed by the PART_ constants, plus a few separate rectangles. The accessors and
 * HitTest read these, so they reflect the last PerformLayout call. The two scroll bar layouts are
 * owned here and are placed inside the client area, which shrinks to make room for them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TelsaNex.VisualStyles;
using TelsaNex.Drawing;

namespace TelsaNex.UI
{	
	/// <summary>
	/// System Window Layout Model
	/// </summary>
	internal sealed class FormLayout: IScrollableControlLayout, ILayoutManager
	{	
		#region Private data members
		/// <summary>
		/// Pixel gap between the caption buttons and the frame edge; each step from one caption
		/// button to the next is the button width plus this value.
		/// </summary>
		private const int CAPTION_BUTTON_MARGINS		= 2;
		private const int CAPTION_BUTTON_SPACING		= 2;
		private const int CAPTION_ICON_SPACING			= 2;
		private const int CAPTION_ICON_SIZE				= 16;
		
		private const int CAPTION_TEXT_LEFT				= 1;
		/// <summary>
		/// Downward shift of the caption text rectangle, applied in every state except maximized.
		/// </summary>
		private const int CAPTION_TEXT_TOP				= 4;
		
		private const int HITTEST_BORDER_SPACING		= 2;
		
		
		/// <summary>
		/// Fallback metrics, exposed through the static Default* properties at the end of the
		/// class.
		/// </summary>
		private const int DEFAULT_CAPTION_HEIGHT		= 19;
		private const int DEFAULT_SMCAPTION_HEIGHT		= 16;
		
		private const int DEFAULT_MENU_HEIGHT			= 19;
		private const int DEFAULT_FIXEDFRAME_WIDTH		= 3;
		private const int DEFAULT_SIZINGFRAME_WIDTH		= 4;
		private const int DEFAULT_MENU_CHECKSIZE		= 13;
		private const int DEFAULT_SCROLLBAR_HEIGHT		= 16;
		private const int DEFAULT_SCROLLBAR_WIDTH		= 16;
		private const int DEFAULT_BORDER3D_WIDTH		= 2;
		
		/// <summary>
		/// Indices into _parts. The array has 26 slots, so a new index must stay below 26 or the
		/// allocation in the constructor must grow with it.
		/// </summary>
		private const int PART_CAPTION					= 0;
		private const int PART_FRAME_LEFT				= 6;
		private const int PART_FRAME_RIGHT				= 7;
		private const int PART_FRAME_BOTTOM				= 8;
		private const int PART_SYS_BUTTON				= 12;
		private const int PART_MDI_SYS					= 13;
		private const int PART_MIN_BUTTON				= 14;
		private const int PART_MDI_MIN					= 15;
		private const int PART_MAX_BUTTON				= 16;
		private const int PART_CLOSE_BUTTON				= 17;
		private const int PART_MDI_CLOSE				= 19;
		private const int PART_MDI_RESTORE				= 21;
		private const int PART_HELP_BUTTON				= 22;
		private const int PART_CLIENT					= 24;
		private const int PART_SIZEBOX					= 25;
		
		/// <summary>
		/// Codes returned by HitTest. The values up to 21 match the Win32 WM_NCHITTEST codes, while
		/// 30 to 32 are extra codes for the MDI buttons in the menu bar.
		/// </summary>
		private const int HTNOWHERE						= 0;
		private const int HTCLIENT						= 1;
		private const int HTCAPTION						= 2;
		private const int HTSYSMENU						= 3;
		private const int HTGROWBOX						= 4;
		private const int HTMENU						= 5;
		private const int HTHSCROLL						= 6;
		private const int HTVSCROLL						= 7;
		private const int HTMINBUTTON					= 8;
		private const int HTMAXBUTTON					= 9;
		private const int HTLEFT						= 10;
		private const int HTRIGHT						= 11;
		private const int HTTOP							= 12;
		private const int HTTOPLEFT						= 13;
		private const int HTTOPRIGHT					= 14;
		private const int HTBOTTOM						= 15;
		private const int HTBOTTOMLEFT					= 16;
		private const int HTBOTTOMRIGHT					= 17;
		private const int HTCLOSE						= 20;
		private const int HTHELP						= 21;
		private const int HTMDIMINBUTTON				= 30;
		private const int HTMDIRESTOREBUTTON			= 31;
		private const int HTMDICLOSEBUTTON				= 32;
		
		
		private HScrollBarLayout	 _hsbLayout;
		private VScrollBarLayout	 _vsbLayout;
		
		private RectangleX		 _bounds;
		private RectangleX		 _captionText;
		private RectangleX		 _clientBorder;			
		private RectangleX		 _menuBar;
		
		/// <summary>
		/// Caption button rectangles supplied by the caller. HitTest checks these instead of the
		/// computed button parts when IsCustomCaptionButtons is set.
		/// </summary>
		private RectangleX  		 _minGlyphRect;				
		private RectangleX  		 _maxGlyphRect;				
		private RectangleX  		 _closeGlyphRect;			
		private RectangleX  		 _helpGlyphRect;			
		
		private RectangleX[]		_parts;		
		private Margins			_captionMargins;
		private FormWindowState	_formState;
		
		private bool _sysBtnVisible;
		private bool _captionVisible;
		private bool _minimizeVisible;
		private bool _maximizeVisible;
		private bool _closeVisible;
		private bool _helpVisible;
		
		private bool _menuVisible;		
		private bool _mdiVisible;
		private bool _sizableLayout;
		private bool _isCustomCapButtons;
		
		private int  _vsbWidth;
		private int  _hsbHeight;
		private int  _menuHeight;
		/// <summary>
		/// _captionHeight sizes the caption buttons, which are four pixels shorter.
		/// _captionHeightAdjust plus the border width plus one gives the height of the caption
		/// strip itself.
		/// </summary>
		private int  _captionHeight;
		private int  _captionHeightAdjust;
		private int  _borderWidth;
		private int  _borderWidthAdjust;
		private int  _clientBorderWidth;
		
		private PointX _captionTextOffset;
		private Size _buttonSize;
		
		/// <summary>
		/// System frame widths used to place caption buttons in PerformLayout; _sysBorderPadding is
		/// extra frame thickness measured on Vista and later.
		/// </summary>
		private int _sysFixedFrameWidth;
		private int _sysSizingFrameWidth;
		private int _sysBorderPadding;

		#endregion

		public FormLayout()
		{				
			_vsbLayout = new VScrollBarLayout();
			_hsbLayout = new HScrollBarLayout();
			// 26 slots, one per PART_ index up to PART_SIZEBOX (25).
			_parts = new RectangleX[26];
			
			_captionVisible		= true;
			_minimizeVisible	= true;
			_maximizeVisible	= true;
			_closeVisible		= true;
			_helpVisible		= false;			
			_sysBtnVisible      = true;
			
			_formState = FormWindowState.Normal;	
			_sysFixedFrameWidth	 = FormLayout.DefaultFixedFrameWidth;
			_sysSizingFrameWidth = FormLayout.DefaultSizingFrameWidth;	
			
			if (Platform.IsWinVistaPlus)
			{
				// The padding is the real sizing-frame metric minus the default 4-pixel sizing
				// frame; for example, a metric of 8 gives 4. On earlier systems it stays 0, so the
				// maximized deflate and button shift in PerformLayout change nothing.
				_sysBorderPadding = HookManager.GetRealSystemMetrics((int) Interop.SystemMetrics.SM_CXSIZEFRAME) - _sysSizingFrameWidth;					
			}
		}
		
		public VScrollBarLayout VScrollBar
		{
			get { return _vsbLayout; }
		}
		 
		public HScrollBarLayout HScrollBar
		{
			get { return _hsbLayout; }
		}
		
		public RectangleX ClientRectangle
		{
			get{ return _parts[PART_CLIENT]; }
		}
		
		/// <summary>
		/// Left and top are the client rectangle's own coordinates, while right and bottom are
		/// measured in from the far edges of _bounds. For example, bounds (0,0,400,300) and client
		/// (4,50,380,280) give margins 4, 50, 20, 20.
		/// </summary>
		public Margins ClientMargins
		{
			get
			{
				RectangleX clientRect = _parts[PART_CLIENT];
				return new Margins(clientRect.Left, clientRect.Top, _bounds.Right - clientRect.Right, _bounds.Bottom - clientRect.Bottom);
			}
		}
		
		public RectangleX SizeBox
		{
			get{ return _parts[PART_SIZEBOX]; }
		}
		
		/// <summary>
		/// Setting the width also passes it to the vertical bar as its arrow size.
		/// </summary>
		public int VerticalScrollBarWidth 
		{
			get{ return _vsbWidth; }
			set
			{
				_vsbWidth = value;
				_vsbLayout.ArrowSize = value;
			}
		}
		
		/// <summary>
		/// Setting the height also passes it to the horizontal bar as its arrow width.
		/// </summary>
		public int HorizontalScrollBarHeight
		{
			get{ return _hsbHeight; }
			set
			{	
				_hsbHeight = value;
				_hsbLayout.ArrowSize = value;
			}
		}
		
		public int BorderWidth 
		{
			get { return _borderWidth; }
			set { _borderWidth = value; }
		}
			
		public int BorderWidthAdjust 
		{
			get { return _borderWidthAdjust; }
			set { _borderWidthAdjust = value; }
		} 
		
		/// <summary>
		/// Lays everything out from the top of bounds downward, moving rect.Top past each strip.
		/// The order matters because the menu, client border and scroll bars are all placed in
		/// whatever space the caption and menu left. ButtonSize, CaptionHeight and the visibility
		/// flags need their values before the call.
		/// </summary>
		public void PerformLayout(RectangleX bounds)
		{	
			_bounds = bounds;
			RectangleX rect = bounds;

			// Frame strips, caption and caption buttons are computed only when a caption is shown.
			// Otherwise only the top border is skipped, and those parts keep whatever they held
			// before.
			if (_captionVisible)
			{
				bool bNC3DBorder = false;				
				// Only a maximized, themed window on Vista or later with a border of at least 4
				// pixels is deflated by the system padding. The flag set here also shifts the
				// caption buttons further down.
				if (_formState == FormWindowState.Maximized && _borderWidth >= 4 && Platform.IsWinVistaPlus && Platform.IsAppThemed)
				{
					bNC3DBorder = true;
					rect.Deflate(_sysBorderPadding);					
				}
					
				// ********************************* BORDERS **********************************   
				// bottom border frame
				_parts[PART_FRAME_BOTTOM] = new RectangleX(rect.Left, rect.Bottom - _borderWidth, rect.Right, rect.Bottom);
				// left border frame
				_parts[PART_FRAME_LEFT] = new RectangleX(rect.Left, rect.Top + _borderWidth + _captionHeightAdjust + 1, rect.Left + _borderWidth, rect.Bottom - _borderWidth);
				// right border frame		
				_parts[PART_FRAME_RIGHT] = new RectangleX(rect.Right - _borderWidth, rect.Top + _borderWidth + _captionHeightAdjust + 1, rect.Right, rect.Bottom - _borderWidth);
									
				// ********************************* CAPTION **********************************   
				RectangleX caption = new RectangleX(rect.Left, rect.Top, rect.Right, rect.Top + _captionHeightAdjust + _borderWidth + 1);
				
				// The caption strip is captionHeightAdjust + borderWidth + 1 pixels tall, which is
				// where the left and right frame strips begin; for example, adjust 19 and border 4
				// give 24. A minimized window takes one pixel less.
				if (_formState == FormWindowState.Minimized)
				{
					caption.Bottom -= 1;
				}
								
				// rect moves down by the full caption height before the maximized inset below, so
				// the menu and client start at the same place whether or not that inset applies.
				rect.Top += caption.Height;
				
				// When maximized, the caption rectangle is pulled in by the border on the top,
				// left and right. This also narrows the caption.Width used to place the buttons.
				if (_formState == FormWindowState.Maximized)
				{
					caption.Top	  += _borderWidth;
					caption.Left  += _borderWidth;
					caption.Right -= _borderWidth;
				}
				
				_parts[PART_CAPTION] = caption;
				_captionText = caption;
				// The caption text starts as the whole caption and is narrowed on both sides
				// below.
				_captionText.Top += ((_formState != FormWindowState.Maximized) ? CAPTION_TEXT_TOP : (0));
				
				// ********************************* BUTTONS **********************************   
				float ratio = (float)_buttonSize.Width / (float)_buttonSize.Height;
				// Button height is the caption height minus 4, and width follows ButtonSize's
				// width-to-height ratio. Wide ratios (1.5 and up) get 3 extra pixels. For example,
				// ButtonSize 16x14 with CaptionHeight 19 gives 17x15, and 26x14 gives round(27.86
				// + 3) = 31 wide.
				RectangleX button;
				if (ratio < 1.5f)
				{					
					button = new RectangleX((int)Math.Round(ratio * (_captionHeight - 4)), _captionHeight - 4);
				}
				else
				{
					button = new RectangleX((int)Math.Round(ratio * (_captionHeight - 4) + 3.0f) , _captionHeight - 4);
				}
								 
				// The first button (the rightmost) is placed at the caption width less the button
				// width, a frame width and the margin. Maximized windows use the sizing or fixed
				// system frame, depending on SizableLayout, plus a border-width shift to the
				// right.
				if (_formState == FormWindowState.Maximized)
				{
					int frameWidth = _sizableLayout ? _sysSizingFrameWidth : _sysFixedFrameWidth;					
					button.Offset(caption.Width - button.Width - frameWidth - CAPTION_BUTTON_MARGINS, frameWidth + CAPTION_BUTTON_MARGINS);
					
					// With equal caption heights the maximized buttons get no extra downward
					// pixel; otherwise they move down one.
					if (_captionHeight == _captionHeightAdjust)
					{
						button.Offset(_borderWidth, 0);
					}
					else
					{
						button.Offset(_borderWidth, 1);
					}
				}
				else if (_formState != FormWindowState.Minimized)
				{
					// Normal state, for example: caption width 300 and button width 17 with the
					// default fixed frame 3 give x = 300 - 17 - 3 - 2 = 278 and y = 5.
					button.Offset(caption.Width - button.Width - _sysFixedFrameWidth - CAPTION_BUTTON_MARGINS, _sysFixedFrameWidth + CAPTION_BUTTON_MARGINS);
				}
				else
				{
					// Minimized windows leave out the frame width and keep only the margin.
					button.Offset(caption.Width - button.Width - CAPTION_BUTTON_MARGINS, CAPTION_BUTTON_MARGINS);
				}
				
				// Matches the deflate applied to rect for the themed maximized case.
				if (bNC3DBorder)
				{
					button.Offset(_sysBorderPadding, _sysBorderPadding);
				}
				
				// Slots are filled right to left (close, maximize, minimize, help), each one delta
				// further left. The caption text gives up the same width, plus one pixel for each
				// slot after close.
				int delta = button.Width + CAPTION_BUTTON_MARGINS;
				if (_closeVisible)
				{
					_parts[PART_CLOSE_BUTTON] = button;
					button.X    -= delta;
					_captionText.Right -= delta;
				}

				// Maximize and minimize always take two slots together when either is shown, so
				// hiding just one still reserves its place and rectangle.
				if (_minimizeVisible | _maximizeVisible)
				{
					_parts[PART_MAX_BUTTON] = button;
					button.X    -= delta;
					_captionText.Right -= delta + 1;
					
					_parts[PART_MIN_BUTTON] = button;
					button.X    -= delta;
					_captionText.Right -= delta + 1;
				}

				if (_helpVisible)
				{
					_parts[PART_HELP_BUTTON] = button;
					button.X    -= delta;
					_captionText.Right -= delta + 1;
				}				

				// Two more pixels come off the text's right side once all button slots are taken
				// out.
				_captionText.Width -= 2;
												
				// The system icon keeps the last button's vertical position but moves to the
				// caption's left edge inside the border and is 16 pixels wide. The caption text
				// then starts after it, plus CaptionMargins.Left.
				if (_sysBtnVisible)
				{
					button.Left  = caption.Left + _borderWidth + CAPTION_BUTTON_MARGINS;
					button.Width = CAPTION_ICON_SIZE;

					_parts[PART_SYS_BUTTON] = button;
					_captionText.Left = button.Right + _captionMargins.Left;							
				}
				else
				{
					_captionText.Left = caption.Left + _borderWidth + _captionMargins.Left;															
				}
			}
			else 
			{
				rect.Top += _borderWidth;
			}			

			// Many buttons in a narrow caption can drive the text width negative; it is clamped to
			// 0 before the caller's CaptionTextOffset is applied.
			if (_captionText.Width < 0)
			{
				_captionText.Width = 0;
			}
			
			_captionText.Offset(_captionTextOffset);
			
			// ********************************* MENU **********************************   		
			if (_menuVisible || _mdiVisible)
			{
				// The menu bar fills the width inside the side borders at the current rect.Top and
				// pushes the client area down by MenuHeight.
				_menuBar = new RectangleX(rect.Left + _borderWidth, rect.Top, rect.Right - _borderWidth, rect.Top + _menuHeight);
				rect.Top += _menuHeight;
				
				if (_mdiVisible)
				{
					// MDI buttons are the system menu button size minus one pixel each way,
					// aligned to the menu bar's bottom. Close sits 1 pixel from the right edge,
					// and restore and minimize each step left by the width plus 1.
					Size mdiButtonsSize = SystemInformation.MenuButtonSize + new Size(-1, -1);
					RectangleX mdiButton = new RectangleX(_menuBar.Right - mdiButtonsSize.Width - 1, _menuBar.Bottom - mdiButtonsSize.Height, mdiButtonsSize);
					_parts[PART_MDI_CLOSE] = mdiButton;

					mdiButton.X -= (mdiButtonsSize.Width + 1);
					_parts[PART_MDI_RESTORE] = mdiButton;

					mdiButton.X -= (mdiButtonsSize.Width + 1);
					_parts[PART_MDI_MIN] = mdiButton;

					// The MDI system button moves to the menu bar's left edge plus the border
					// width and 2 pixels, at the menu bar's top.
					mdiButton.X = _menuBar.Left + _borderWidth + 2;
					mdiButton.Y = _menuBar.Top + 1 - 1;
					_parts[PART_MDI_SYS] = mdiButton;
				}
			}
						
			// ********************************* CLIENT BORDER **********************************   		
			if (_captionVisible)
			{
				// The client border takes whatever space is left below the caption and menu, inset
				// by the border width on the left, right and bottom.
				_clientBorder = new RectangleX(
												rect.Left + _borderWidth,
												rect.Top,
												rect.Right - _borderWidth,
                                                rect.Bottom - _borderWidth
											  );
			}
			else 
			{
				_clientBorder = new RectangleX(
												rect.Left + _borderWidth,
												rect.Top ,
												rect.Right - _borderWidth,
												rect.Bottom - _borderWidth
											  );
			}	
			
			// ************************ CLIENT INNER BORDER **************************
			RectangleX r = _clientBorder;
			// A positive client border width shrinks the client area by that amount on every side;
			// zero or negative leaves it the same as the client border.
			if (_clientBorderWidth > 0)
			{							
				r.Inflate(-_clientBorderWidth, -_clientBorderWidth);					
			}
			_parts[PART_CLIENT] = r;
			
			// ********************************* SCROLLBARS **********************************   		
			if (_vsbLayout.Visible && _hsbLayout.Visible)
			{
				// The corner box exists only when both bars are shown. It is the square where they
				// meet, at the bottom-right of the inner client rectangle; otherwise it is empty,
				// and HitTest skips it.
				_parts[PART_SIZEBOX] = new RectangleX(r.Right - _vsbWidth, r.Bottom - _hsbHeight, r.Right, r.Bottom);
			} else
			{
				_parts[PART_SIZEBOX] = RectangleX.Empty;
			}
				
			if (_vsbLayout.Visible)
			{
				// The vertical bar runs down the right edge of the inner client rectangle and
				// stops above the horizontal bar when that bar is also visible.
				RectangleX temp = new RectangleX(r.Right - _vsbWidth, r.Top, r.Right, r.Bottom);
				if (_hsbLayout.Visible) temp.Height -= _hsbHeight;
				_vsbLayout.PerformLayout(temp);
				// The client part is narrowed after the bar is placed; r still holds the unshrunk
				// rectangle, so the horizontal bar below is measured from the same edges.
				_parts[PART_CLIENT].Width -= _vsbWidth;									
			}				
												
			if (_hsbLayout.Visible)
			{
				// The horizontal bar runs along the bottom edge and stops before the vertical bar
				// when that bar is also visible.
				RectangleX temp = new RectangleX(r.Left, r.Bottom - _hsbHeight, r.Right, r.Bottom);
				if (_vsbLayout.Visible) temp.Width -= _vsbWidth;
				_hsbLayout.PerformLayout(temp);
				_parts[PART_CLIENT].Height -= _hsbHeight;					
			}
		
		}
		
		/// <summary>
		/// Returns one of the HT codes for a point in the same coordinates as the laid-out parts.
		/// Checks run in a fixed order: resize edges, client, caption and its buttons, menu bar and
		/// MDI buttons, scroll bars, corner box. The first match wins.
		/// </summary>
		int ILayoutManager.HitTest(PointX mouse)
		{		
			// Resize edges are tested only for a bordered, non-maximized window. For example,
			// border 4 in 400x300 bounds gives left for x < 6, right for x > 394 and bottom for y
			// > 294.
			if (_borderWidth > 0 && _formState != FormWindowState.Maximized)
			{
				bool left   = mouse.X < _borderWidth + 2;
				// The top band uses the system sizing frame width, not the border width, so with
				// the defaults it is y < 4.
				bool top    = mouse.Y < _sysSizingFrameWidth;
                bool right  = mouse.X > _bounds.Width - _borderWidth - 2;
				bool bottom = mouse.Y > _bounds.Height - _borderWidth - 2;

				// now we are at the corners...
				if (top)
				{
					// Corners are resolved before single edges, so a point in both the top and
					// left bands is a top-left corner.
					if (left)
						return HTTOPLEFT;
				}
				if (top)
				{
					if (right)
						return HTTOPRIGHT;
				}
				if (bottom)
				{
					if (right)
						return HTBOTTOMRIGHT;
				}
				if (bottom)
				{
					if (left)
						return HTBOTTOMLEFT;
				}
				
				if (left)
					return HTLEFT;
				
				// Caption buttons can reach into the top band, so they are checked here before the
				// point counts as the top edge.
				if (top)
				{						
					if (!_isCustomCapButtons)
					{
						if (_closeVisible && _parts[PART_CLOSE_BUTTON].Contains(mouse))
							return HTCLOSE;
						if (_maximizeVisible && _parts[PART_MAX_BUTTON].Contains(mouse))
							return HTMAXBUTTON;
						if (_minimizeVisible && _parts[PART_MIN_BUTTON].Contains(mouse))
							return HTMINBUTTON;
						if (_helpVisible && _parts[PART_HELP_BUTTON].Contains(mouse))
							return HTHELP;
						
						return HTTOP;
					}
					else 
					{
						if (_closeVisible && _closeGlyphRect.Contains(mouse))
							return HTCLOSE;
						if (_maximizeVisible && _maxGlyphRect.Contains(mouse))
							return HTMAXBUTTON;
						if (_minimizeVisible && _minGlyphRect.Contains(mouse))
							return HTMINBUTTON;
						if (_helpVisible && _helpGlyphRect.Contains(mouse))
							return HTHELP;
						
						return HTTOP;
					}
				}
				if (right)
					return HTRIGHT;
				if (bottom)
					return HTBOTTOM;
			}
										
			// The client part was shrunk by the scroll bars, so a point on a bar does not match
			// here and falls through to the scroll bar checks.
			if (_parts[PART_CLIENT].Contains(mouse))
				return HTCLIENT;
					
			// Buttons are checked before the system icon, and any other caption point drags the
			// window.
			if (_captionVisible && _parts[PART_CAPTION].Contains(mouse))
			{					
				if (!_isCustomCapButtons)
				{
					if (_closeVisible && _parts[PART_CLOSE_BUTTON].Contains(mouse))
						return HTCLOSE;
					if (_maximizeVisible && _parts[PART_MAX_BUTTON].Contains(mouse))
						return HTMAXBUTTON;
					if (_minimizeVisible && _parts[PART_MIN_BUTTON].Contains(mouse))
						return HTMINBUTTON;
					if (_helpVisible && _parts[PART_HELP_BUTTON].Contains(mouse))
						return HTHELP;
					if (_sysBtnVisible && _parts[PART_SYS_BUTTON].Contains(mouse))
						return HTSYSMENU;
					
					return HTCAPTION;
				} 
				else
				{
					if (_closeVisible && _closeGlyphRect.Contains(mouse))
						return HTCLOSE;
					if (_maximizeVisible && _maxGlyphRect.Contains(mouse))
						return HTMAXBUTTON;
					if (_minimizeVisible && _minGlyphRect.Contains(mouse))
						return HTMINBUTTON;
					if (_helpVisible && _helpGlyphRect.Contains(mouse))
						return HTHELP;
					if (_sysBtnVisible && _parts[PART_SYS_BUTTON].Contains(mouse))
						return HTSYSMENU;
					
					return HTCAPTION;
				}
			}
			
			// Any menu bar point that misses the MDI buttons counts as the menu.
			if (_menuVisible || _mdiVisible)
			{
				if (_menuBar.Contains(mouse))
				{
					if (_parts[PART_MDI_MIN].Contains(mouse))
						return HTMDIMINBUTTON;
					if (_parts[PART_MDI_RESTORE].Contains(mouse))
						return HTMDIRESTOREBUTTON;
					if (_parts[PART_MDI_CLOSE].Contains(mouse))
						return HTMDICLOSEBUTTON;
					
					return HTMENU;
				}
			}
			
			// The bars' own bounds come from their PerformLayout calls in this class's layout
			// pass.
			if (_vsbLayout.Visible)
			{
				RectangleX vbar = _vsbLayout.Bounds; 
				if (vbar.Contains(mouse))
					return HTVSCROLL;
			}
			
			if (_hsbLayout.Visible)
			{
				if (_hsbLayout.Bounds.Contains(mouse))
					return HTHSCROLL;	
			}
			
			
			if (!_parts[PART_SIZEBOX].IsEmpty)
			{
				if (_parts[PART_SIZEBOX].Contains(mouse))
					return HTGROWBOX;	
			}			
			
			return HTNOWHERE;
		}
		
		/// <summary>
		/// Returns borders/scrollbars/ caption and menubar bounds 
		/// </summary>
		public RectangleX[] Parts { get { return _parts; } }
		
		/// <summary>
		/// The control's bounds
		/// </summary>
		public RectangleX Bounds { get {  return _bounds; } }		
		
		/// <summary>
		/// Only its width-to-height ratio is used, to derive the caption button width in
		/// PerformLayout.
		/// </summary>
		public Size ButtonSize
		{
			get{ return _buttonSize; }
			set{ _buttonSize = value; }
		}
		
		/// <summary>
		/// Inset applied on all sides between the client border and the client rectangle.
		/// </summary>
		public int ClientBorderWidth
		{
			get{ return _clientBorderWidth; }
			set{ _clientBorderWidth = value; }
		}
		
		public RectangleX ClientBorder
		{
			get{ return _clientBorder; }
		}
		
		public int MenuHeight
		{
			get{ return _menuHeight; }
			set{ _menuHeight = value; }
		}
		
		public int CaptionHeight
		{
			get{ return _captionHeight; }
			set{ _captionHeight = value; }
		}
		
		public int CaptionHeightAdjust
		{
			get { return _captionHeightAdjust; }
			set { _captionHeightAdjust = value; }
		}
		
		public Margins CaptionMargins
		{
			get { return _captionMargins; }
			set { _captionMargins = value; }
		}
		
		/// <summary>
		/// Switches HitTest from the computed button parts to the caller-supplied glyph rectangles.
		/// </summary>
		public bool IsCustomCaptionButtons
		{
			get { return _isCustomCapButtons; }
			set { _isCustomCapButtons = value; }
		}
		
		public RectangleX MinGlyphRect
		{
			get{ return _minGlyphRect; }
			set{ _minGlyphRect = value; }
		}
		
		public RectangleX MaxGlyphRect
		{
			get{ return _maxGlyphRect; }
			set{ _maxGlyphRect = value; }
		}
		
		public RectangleX CloseGlyphRect
		{
			get{ return _closeGlyphRect; }
			set{ _closeGlyphRect = value; }
		}
		
		public RectangleX HelpGlyphRect
		{
			get{ return _helpGlyphRect; }
			set{ _helpGlyphRect = value; }
		}
		
		/// <summary>
		/// The caption bar rectangle
		/// </summary>
		public RectangleX Caption { get { return _parts[PART_CAPTION]; } }
		
		/// <summary>
		/// The menubar bounds 
		/// </summary>
		public RectangleX MenuBar { get { return _menuBar; } }
		
		/// <summary>
		/// Area left for the caption title after the system icon and caption buttons are taken out,
		/// shifted by CaptionTextOffset.
		/// </summary>
		public RectangleX CaptionText { get { return _captionText; } }
		
		/// <summary>
		/// The minimize button bounds
		/// </summary>
		public RectangleX MinButton { get { return _parts[PART_MIN_BUTTON]; } }
		
		/// <summary>
		/// The maximize button bounds
		/// </summary>
		public RectangleX MaxButton { get { return _parts[PART_MAX_BUTTON]; } }
		
		/// <summary>
		/// The close button bounds
		/// </summary>
		public RectangleX CloseButton { get { return _parts[PART_CLOSE_BUTTON]; } }
		
		/// <summary>
		/// The help button bounds
		/// </summary>
		public RectangleX HelpButton { get { return _parts[PART_HELP_BUTTON]; } }
		
		/// <summary>
		/// The system button bounds
		/// </summary>
		public RectangleX SysButton { get { return _parts[PART_SYS_BUTTON]; } }
		
		/// <summary>
		/// The mdi minimize button bounds
		/// </summary>
		public RectangleX MDIMinButton { get { return _parts[PART_MDI_MIN]; } }
		
		/// <summary>
		/// The mdi restore button bounds
		/// </summary>
		public RectangleX MDIRestoreButton { get { return _parts[PART_MDI_RESTORE]; } }
		
		/// <summary>
		/// The mdi close button bounds
		/// </summary>
		public RectangleX MDICloseButton { get { return _parts[PART_MDI_CLOSE]; } }
		
		/// <summary>
		/// The mdi system button bounds
		/// </summary>
		public RectangleX MDISysButton { get { return _parts[PART_MDI_SYS]; } }
		
		/// <summary>
		/// Left border bounds
		/// </summary>
		public RectangleX FrameLeft { get { return _parts[PART_FRAME_LEFT]; } }
		
		/// <summary>
		/// Right border bounds
		/// </summary>
		public RectangleX FrameRight { get { return _parts[PART_FRAME_RIGHT]; } }
		
		/// <summary>
		/// Bottom border bounds
		/// </summary>
		public RectangleX FrameBottom { get { return _parts[PART_FRAME_BOTTOM]; } }
		
		/// <summary>
		/// Final shift applied to the caption text rectangle at the end of its layout.
		/// </summary>
		public PointX CaptionTextOffset
		{
			get { return _captionTextOffset; }
			set { _captionTextOffset = value; }
		}
		
		
		/// <summary>
		/// Should caption bar be displayed?
		/// </summary>
		public bool CaptionVisible
		{
			get{ return _captionVisible; }
			set{ _captionVisible = value; }
		}
		
		/// <summary>
		/// Should menubar be displayed?
		/// </summary>
		public bool MenuVisible
		{
			get{ return _menuVisible; }
			set{ _menuVisible = value; }
		}
		
		/// <summary>
		/// Is MDI layout type?
		/// </summary>
		public bool MDIVisible
		{
			get{ return _mdiVisible; }
			set{ _mdiVisible = value; }
		}
		
		/// <summary>
		/// Should minimize button be displayed?
		/// </summary>
		public bool MinButtonVisible
		{
			get{ return _minimizeVisible; }
			set{ _minimizeVisible = value; }
		}
		
		/// <summary>
		/// Should maximize button be displayed?
		/// </summary>
		public bool MaxButtonVisible
		{
			get{ return _maximizeVisible; }
			set{ _maximizeVisible = value; }
		}

		/// <summary>
		/// Should close button be displayed?
		/// </summary>
		public bool CloseButtonVisible
		{
			get{ return _closeVisible; }
			set{ _closeVisible = value; }
		}
		
		/// <summary>
		/// Should Help button be displayed?
		/// </summary>
		public bool HelpButtonVisible
		{
			get{ return _helpVisible; }
			set{ _helpVisible = value; }
		}
				
		/// <summary>
		/// Should system button be displayed?
		/// </summary>
		public bool SysButtonVisible
		{
			get{ return _sysBtnVisible; }
			set{ _sysBtnVisible = value; }
		}
		
		/// <summary>
		/// Form state (normal, maximized, minimized)
		/// </summary>
		public FormWindowState FormState
		{
			get{ return _formState; }
			set{ _formState = value; }
		}
		
		/// <summary>
		/// Picks the sizing rather than the fixed system frame width when placing the caption
		/// buttons of a maximized window.
		/// </summary>
		public bool SizableLayout
		{
			get{ return _sizableLayout; }
			set{ _sizableLayout = value; }
		}
		
		/// <summary>
		/// Static defaults for callers that have no system metrics to supply.
		/// </summary>
		public static int DefaultCaptionHeight { get { return DEFAULT_CAPTION_HEIGHT; } }
		public static int DefaultSmCaptionHeight { get { return DEFAULT_SMCAPTION_HEIGHT; } }
		public static int DefaultMenuHeight { get { return DEFAULT_MENU_HEIGHT; } }
		public static int DefaultFixedFrameWidth { get { return DEFAULT_FIXEDFRAME_WIDTH; } }
		public static int DefaultSizingFrameWidth { get { return DEFAULT_SIZINGFRAME_WIDTH; } }
		public static int DefaultScrollBarHeight { get { return DEFAULT_SCROLLBAR_HEIGHT; } }
		public static int DefaultScrollBarWidth { get { return DEFAULT_SCROLLBAR_WIDTH; } }
		public static int DefaultBorder3DWidth { get { return DEFAULT_BORDER3D_WIDTH; } }
	}	
}
