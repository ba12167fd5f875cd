/*
 * Paints tool strips, menus, status strips and their items in one of several looks chosen by a
 * ProfessionalToolStripStyle value, on top of the WinForms professional renderer. The constructor
 * builds a SkinnedColorTable and hands it to the base renderer, which reads it whenever it paints.
 * That table holds either fixed per-style colors or blends of system colors fetched through the
 * IToolStripRenderer. Most OnRender overrides test the style and the _officeTheme flag: in the
 * styled modes they defer to the base, otherwise they substitute renderer-supplied system colors
 * or draw theme parts through RenderThemeBackground. Button-like parts get their theme state from
 * GetToolBarState or the split-button state helpers, and a static cache shared by every instance
 * records bitmaps whose background has already been made transparent.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

using TelsaNex.Drawing;

namespace TelsaNex.UI
{
	/// <summary>
	/// Provides a skinned look to the Office 2003 Toolstrip renderer.
	/// </summary>
	internal sealed class ProfessionalToolstripRenderer : ToolStripProfessionalRenderer
	{
		/// <summary>
		/// Source of system colors, the FlatMenus and MenuItem values, and theme and grip drawing;
		/// the same object is also passed to the color table in the base constructor call.
		/// </summary>
		private IToolStripRenderer _renderer;
		/// <summary>
		/// Chosen once at construction and never changed; it decides, together with _officeTheme,
		/// which overrides draw themselves and which call the base.
		/// </summary>
		private ProfessionalToolStripStyle _style;
		/// <summary>
		/// True for every style whose enum value is greater than Mixed; when set, most overrides
		/// hand painting to the base professional renderer and its color table.
		/// </summary>
		private bool _officeTheme;
		/// <summary>
		/// Static, so every renderer instance shares it. Keys are bitmap hash codes and values are
		/// always null; the table only answers whether a bitmap was already made transparent, and
		/// entries are only ever added.
		/// </summary>
		private static Hashtable _imageCache;

		// Static Constructor()
		
		static ProfessionalToolstripRenderer()
		{
			// Initialize the cache
			_imageCache = new Hashtable ();
		}
		
		// Constructor

		public ProfessionalToolstripRenderer (IToolStripRenderer renderer,
			ProfessionalToolStripStyle style) :
			base (new SkinnedColorTable (renderer, style))
		{
			// Initialize the instance variables
			
			_renderer = renderer;
			// The color table was already built in the base constructor call, before these fields
			// are assigned, which is why it receives the renderer and style as arguments instead
			// of reading them from this instance.
			_style = style;
			
			// Do we use office theme?
			if ( _style > ProfessionalToolStripStyle.Mixed )
			{
				// The comparison uses the enum's underlying values, so it depends on the
				// declaration order of ProfessionalToolStripStyle: every member declared with a
				// value above Mixed counts as an office theme here.
				_officeTheme = true;
			}
			
			if (_style == ProfessionalToolStripStyle.System)
			{
				// RoundedEdges is the base renderer's switch for rounded strip corners; the System
				// style turns it off so strips get square corners.
				RoundedEdges = false;
			}
		}

		// Methods

		protected override void OnRenderItemCheck(ToolStripItemImageRenderEventArgs e)
		{
			// Office-theme styles keep the base check drawing, which takes its colors from the
			// SkinnedColorTable check properties.
			if (_officeTheme)
			{
				// Let the base handle things
				base.OnRenderItemCheck (e);
				return;
			}

			// Here we tweak things a little

			Color textColor, checkBackground;
			
			// Disabled items get the renderer's GrayText color and enabled ones its BtnText color,
			// so the checkmark matches the text colors chosen in OnRenderItemText.
			if (!e.Item.Enabled)
			{
				textColor = _renderer.GetSystemColor (SystemColorIndex.GrayText).ToColor();
			}
			else
			{
				textColor = _renderer.GetSystemColor (SystemColorIndex.BtnText).ToColor();
			}

			// A transparent glyph background leaves the item background painted earlier visible
			// behind the checkmark.
			checkBackground = Color.Transparent;

			// The glyph box is always 16 by 16, placed at the image rectangle's top-left and
			// raised 2 pixels; an image rectangle at (4, 3) gives a box from (4, 1) to (20, 17),
			// whatever size the image rectangle has.
			ControlPaint.DrawMenuGlyph (
				e.Graphics,
				new Rectangle (e.ImageRectangle.Location + new Size(0, -2), new Size(16, 16)),
				MenuGlyph.Checkmark, textColor, checkBackground
				);
		}
		
		/// <summary>
		/// Before the base draws the image, a 16 by 16 bitmap with an alpha-capable pixel format is
		/// tested once: if its pixel at (1, 1) equals the cached ButtonFace color, every pixel of
		/// that color is made transparent in the bitmap itself. Because the item's own Image is
		/// changed, the result persists for every later paint of that item.
		/// </summary>
		protected override void OnRenderItemImage(ToolStripItemImageRenderEventArgs e)
		{
			// Only 16x16 icons are tweaked

			if (e.Item.Image is Bitmap)
			{
				Bitmap bmp = (Bitmap)e.Item.Image;

				if (bmp.Width == 16 && bmp.Height == 16 && System.Drawing.Image.IsAlphaPixelFormat(bmp.PixelFormat))
				{
					// The cache key is the value of GetHashCode, not the bitmap object itself.
					int hashCode = bmp.GetHashCode ();

					// Only converted bitmaps are recorded, so a bitmap whose sample pixel does not
					// match ButtonFace is sampled again on each paint.
					if (!_imageCache.ContainsKey (hashCode))
					{
						Color pixelColor = bmp.GetPixel (1, 1);

						if (pixelColor == SystemColorCache.ButtonFace.ToColor())
						{
							// MakeTransparent works in place on the item's image; the cache entry
							// added next stops the same bitmap from being converted twice.
							bmp.MakeTransparent (pixelColor);
							_imageCache.Add (hashCode, null);
						}
					}
				}
				
			}
			
			// Reached for every image, converted or not, so the base still does the actual
			// drawing.
			base.OnRenderItemImage (e);
		}
		
		protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
		{
			// Only non-office styles remap the color. A disabled item always gets GrayText; an
			// enabled item whose color is a system color gets the renderer's value for that same
			// known color; any other color set on the item is kept as is.
			if (!_officeTheme)
			{
				if (!e.Item.Enabled)
				{
					e.TextColor = _renderer.GetSystemColor (SystemColorIndex.GrayText).ToColor();
				}
				else if (e.TextColor.IsSystemColor)
				{
					e.TextColor = _renderer.GetSystemColor (e.TextColor.ToKnownColor()).ToColor();
				}
			}

			// The base draws the text with whatever color was left in e.TextColor.
			base.OnRenderItemText (e);
		}
		
		protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e)
		{
			// Only a system arrow color is replaced, with the renderer's BtnText; an explicit
			// non-system arrow color passes through unchanged, as does every color in office-theme
			// styles.
			if ( !_officeTheme && e.ArrowColor.IsSystemColor )
			{
				e.ArrowColor = _renderer.GetSystemColor (SystemColorIndex.BtnText).ToColor();
			}
			
			base.OnRenderArrow (e);
		}
		
		protected override void OnRenderGrip(ToolStripGripRenderEventArgs e)
		{
			// Styles other than Professional that are not office themes draw the grip themselves.
			// The same two-part test decides the sizing grip, button, drop-down button, split
			// button and menu item backgrounds below.
			if (_style != ProfessionalToolStripStyle.Professional && !_officeTheme)
			{
				RenderGripperInternal (e);
			}
			else
			{
				base.OnRenderGrip (e);
			}
		}
		
		protected override void OnRenderStatusStripSizingGrip(ToolStripRenderEventArgs e)
		{
			// The status strip sizing grip becomes the status bar theme's Gripper part.
			if (_style != ProfessionalToolStripStyle.Professional && !_officeTheme)
			{
				RenderSizingGripperInternal (e);
			}
			else
			{
				base.OnRenderStatusStripSizingGrip (e);
			}
		}
		
		protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
		{
			// Plain buttons become a toolbar theme button covering the whole item.
			if (_style != ProfessionalToolStripStyle.Professional && !_officeTheme)
			{
				RenderItemInternal (e);
			}
			else
			{
				base.OnRenderButtonBackground (e);
			}
		}
		
		protected override void OnRenderDropDownButtonBackground(ToolStripItemRenderEventArgs e)
		{
			// Drop-down buttons reuse the plain button painting, so the whole item, arrow area
			// included, is one themed button.
			if (_style != ProfessionalToolStripStyle.Professional && !_officeTheme)
			{
				RenderItemInternal (e);
			}
			else
			{
				base.OnRenderDropDownButtonBackground (e);
			}
		}
		
		protected override void OnRenderSplitButtonBackground(ToolStripItemRenderEventArgs e)
		{
			// Written as the inverse of the other overrides' condition: Professional and
			// office-theme styles return early to the base.
			if (_style == ProfessionalToolStripStyle.Professional || _officeTheme)
			{
				base.OnRenderSplitButtonBackground (e);
				return;
			}

			// Precondition: the item is a ToolStripSplitButton, since its button, drop-down and
			// splitter bounds are read below.
			ToolStripSplitButton splitButton = e.Item as ToolStripSplitButton;
			
			bool rightToLeft = splitButton.RightToLeft == RightToLeft.Yes;

			Color arrowColor;

			// A disabled split button gets a BtnShadow arrow and an enabled one BtnText, both
			// taken from the renderer.
			if (!splitButton.Enabled)
			{
				arrowColor = _renderer.GetSystemColor (SystemColorIndex.BtnShadow).ToColor();
			}
			else
			{
				arrowColor = _renderer.GetSystemColor (SystemColorIndex.BtnText).ToColor();
			}

			// Pick the theme parts for the button and the drop down components
			VisualStyleElement dropDownElement = (rightToLeft) ? VisualStyleElement.ToolBar.SplitButton.Normal : VisualStyleElement.ToolBar.SplitButtonDropDown.Normal;
			// In right-to-left layout the two halves swap theme parts: the main button takes the
			// DropDownButton part and the drop-down half takes the SplitButton part, instead of
			// SplitButton and SplitButtonDropDown.
			VisualStyleElement buttonElement = (rightToLeft) ? VisualStyleElement.ToolBar.DropDownButton.Normal : VisualStyleElement.ToolBar.SplitButton.Normal;

			Rectangle buttonBounds = splitButton.ButtonBounds;

			if (rightToLeft)
			{
				// Inflating by 2 on each side widens the rectangle by 4 pixels; X 10 with width 20
				// becomes X 8 with width 24.
				buttonBounds.Inflate (2, 0);
			}

			// The two halves are drawn with separate state ids from GetSplitButtonToolBarState, so
			// the drop-down half can light up while the main half stays normal.
			this.RenderThemeBackground (UxThemeHandles.Toolbar, e.Graphics, buttonBounds, buttonElement.Part, this.GetSplitButtonItemState (splitButton));
			this.RenderThemeBackground (UxThemeHandles.Toolbar, e.Graphics, splitButton.DropDownButtonBounds, dropDownElement.Part, this.GetSplitButtonDropDownItemState (splitButton));

			// Render the splitter
			this.RenderSeparatorInternal (e.Graphics, splitButton, splitButton.SplitterBounds, true);

			// The arrow is painted here only in right-to-left layout or when the button has a
			// background image. DrawArrow is the base renderer method that raises OnRenderArrow,
			// so the arrow passes through this class's arrow override too.
			if (rightToLeft || splitButton.BackgroundImage != null)
			{
				this.DrawArrow (new ToolStripArrowRenderEventArgs (e.Graphics, splitButton, splitButton.DropDownButtonBounds, arrowColor, ArrowDirection.Down));
			}
		}
		
		protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
		{
			// Non-Professional, non-office styles go through RenderMenuItemInternal, which in turn
			// falls back to the base for flat menus and for items in the Normal state.
			if (_style != ProfessionalToolStripStyle.Professional && !_officeTheme)
			{
				RenderMenuItemInternal (e);
			}
			else
			{
				base.OnRenderMenuItemBackground (e);
			}
		}
		
		protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
		{
			// Only the System style draws separators as theme parts, over the item's full client
			// area from (0, 0); every other style, office themes included, keeps the base
			// separator.
			if (_style == ProfessionalToolStripStyle.System)
			{
				RenderSeparatorInternal (e.Graphics, e.Item, new Rectangle(Point.Empty, e.Item.Size), e.Vertical);
			}
			else
			{
				base.OnRenderSeparator (e);
			}
		}
		
		protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
		{
			// The System style draws no tool strip border at all; every other style keeps the base
			// border.
			if (_style != ProfessionalToolStripStyle.System)
			{
				base.OnRenderToolStripBorder (e);
			}
		}
		
		protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
		{
			// Chooses a painter by strip kind in this order: status strip, drop-down, menu strip,
			// then any other tool strip. The custom branches apply only when ShouldPaintBackground
			// allows them; otherwise the base paints the background from the color table.
			ToolStrip toolStrip = e.ToolStrip;
			Rectangle bounds = e.AffectedBounds;
			
			// If the control's back color is system and the background image is empty
			if (ShouldPaintBackground (toolStrip))
			{
				if (toolStrip is StatusStrip)
				{
					// Status strips get the status bar theme background, part 0 and state 0, for
					// the System style and for office themes; every other style uses the base
					// gradient.
					if (_style == ProfessionalToolStripStyle.System || _officeTheme)
					{
						// Render ToolbarTheme StatusBar
						this.RenderThemeBackground (UxThemeHandles.StatusBar, e.Graphics, Rectangle.FromLTRB (bounds.Left, bounds.Top, bounds.Right, bounds.Bottom), 0, 0);
					}
					else
					{
						// Use the base implementation
						base.OnRenderToolStripBackground (e);
					}
				}
				else if (toolStrip.IsDropDown)
				{
					// Office-theme drop-downs keep the base look; every other style, System
					// included, fills the drop-down with the renderer's MenuItem color.
					if (_officeTheme)
					{
						base.OnRenderToolStripBackground(e);
						return;
					}

					// Render ToolbarTheme DropDowns
					
					GDIColor backColor = _renderer.MenuItem;
					
					// A new brush is created on each paint and disposed in finally, so it is freed
					// even if FillRectangle throws.
					SolidBrush solidBrush = new SolidBrush (backColor.ToColor());
					
					try
					{
						// Draw the drop down background
						e.Graphics.FillRectangle (solidBrush, bounds);
					}
					finally
					{
						if (solidBrush != null)
						{
							solidBrush.Dispose ();
						}
					}
				}
				else if (toolStrip is MenuStrip)
				{
					// Render ToolbarTheme
					if (_style == ProfessionalToolStripStyle.System && !_officeTheme)
					{
						// Only the System style fills the menu strip with the renderer's flat
						// MenuBar color; every other style takes the base gradient.
						SolidBrush solidBrush = new SolidBrush(_renderer.GetSystemColor(SystemColorIndex.MenuBar).ToColor());
					
						try
						{
							e.Graphics.FillRectangle (solidBrush, bounds);
						}
						finally
						{
							if (solidBrush != null)
							{
								solidBrush.Dispose ();
							}
						}
					}
					else
					{
						// Use the base implementation
						base.OnRenderToolStripBackground (e);
						return;
					}
				}
				else
				{
					// Render ToolbarTheme
					if (_style == ProfessionalToolStripStyle.System && !_officeTheme)
					{
						// Other tool strips in the System style get the toolbar theme background,
						// part 0 and state 0; Rectangle.FromLTRB rebuilds the affected bounds
						// unchanged.
						this.RenderThemeBackground (UxThemeHandles.Toolbar, e.Graphics, Rectangle.FromLTRB (bounds.Left, bounds.Top, bounds.Right, bounds.Bottom), 0, 0);
					}
					else
					{
						// Use the base implementation
						base.OnRenderToolStripBackground (e);
						return;
					}
				}
			}
			else
			{
				// Use the base implementation
				base.OnRenderToolStripBackground (e);
			}
		}

		#region Implementation
		
		/// <summary>
		/// Draws the toolbar theme's Button part over the item's whole client area. The
		/// ToolBarState value is cast straight to the theme state id, for example Hot is 2 and
		/// Pressed is 3.
		/// </summary>
		private void RenderItemInternal(ToolStripItemRenderEventArgs e)
		{
			// Get the pertinent item, bounds and state
			
			ToolStripItem item = e.Item;
			
			ToolBarState state = this.GetToolBarState (item);
				
			// Render ToolbarTheme Button

			VisualStyleElement element = VisualStyleElement.ToolBar.Button.Normal;
				
			this.RenderThemeBackground (UxThemeHandles.Toolbar, e.Graphics, new Rectangle (0, 0, item.Width, item.Height), element.Part, (int) state);
		}

		private void RenderSizingGripperInternal(ToolStripRenderEventArgs e)
		{
			// The status bar theme's Gripper part is drawn with state 0 over the affected bounds.
			VisualStyleElement element = VisualStyleElement.Status.Gripper.Normal;

			this.RenderThemeBackground (UxThemeHandles.StatusBar, e.Graphics, e.AffectedBounds, element.Part, 0);
		}
		
		private void RenderGripperInternal(ToolStripGripRenderEventArgs e)
		{
			// Nothing is drawn unless the grip is visible. The HDC is held only around the
			// renderer's DrawGripper call and released in finally, because GDI+ drawing on this
			// Graphics cannot continue while its HDC is out.
			if (e.GripStyle == ToolStripGripStyle.Visible)
			{
				IntPtr hdc = e.Graphics.GetHdc ();
				
				try
				{
					// The Horizontal display style maps to Orientation.Horizontal and every other
					// display style to Orientation.Vertical.
					if (e.GripDisplayStyle == ToolStripGripDisplayStyle.Horizontal)
					{
						_renderer.DrawGripper (hdc, e.GripBounds, Orientation.Horizontal);
					}
					else
					{
						_renderer.DrawGripper (hdc, e.GripBounds, Orientation.Vertical);
					}
				}
				catch {}
				finally
				{
					if (hdc != IntPtr.Zero)
					{
						e.Graphics.ReleaseHdc (hdc);
					}
				}
			}
		}

		private void RenderMenuItemInternal(ToolStripItemRenderEventArgs e)
		{
			// Get the pertinent item, bounds and state
			
			ToolStripItem item = e.Item;
			
			ToolBarState state = GetToolBarState (item);
			
			// Flat menus and items in the Normal state use the base menu item painting; hot,
			// pressed, checked or disabled items become a toolbar theme button instead.
			if ( (_renderer.FlatMenus ) || state == ToolBarState.Normal )
			{
				// Use the base implementation
				base.OnRenderMenuItemBackground (e);
			}
			else
			{
				// Render ToolbarTheme Button
				
				VisualStyleElement element = VisualStyleElement.ToolBar.Button.Normal;
				
				Rectangle buttonBounds;
				
				// Top-level items on a MenuStrip fill the whole item; items elsewhere are inset,
				// so a 120 by 22 drop-down item gets the rectangle (2, 0, 117, 22).
				if (e.ToolStrip is MenuStrip)
				{
					buttonBounds = new Rectangle (0, 0, item.Width, item.Height);
				}
				else
				{
					buttonBounds = new Rectangle (2, 0, item.Width - 3, item.Height);
				}
				
				this.RenderThemeBackground (UxThemeHandles.Toolbar, e.Graphics, buttonBounds, element.Part, (int)state);
			}
		}
		
		private void RenderSeparatorInternal (Graphics g, ToolStripItem item, Rectangle bounds, bool vertical)
		{
			// Separators take their state from the same GetToolBarState rules as buttons. The
			// vertical flag picks the element: true selects the SeparatorHorizontal part and false
			// the SeparatorVertical part.
			ToolBarState state = this.GetToolBarState (item);

			// Render the separators
			VisualStyleElement element = (vertical) ? VisualStyleElement.ToolBar.SeparatorHorizontal.Normal: VisualStyleElement.ToolBar.SeparatorVertical.Normal;

			this.RenderThemeBackground (UxThemeHandles.Toolbar, g, bounds, element.Part, (int)state);
		}
		
		private void RenderStatusStripBackground(ToolStripRenderEventArgs e)
		{
			VisualStyleElement element = VisualStyleElement.Status.Bar.Normal;

			// Render the control border
			this.RenderThemeBackground (UxThemeHandles.StatusBar, e.Graphics, new Rectangle (0, 0, e.ToolStrip.Width - 1, e.ToolStrip.Height - 1), element.Part, 0);
		}
		
		private void RenderThemeBackground (UxThemeHandles.IThemeHandle theme, Graphics graphics, Rectangle bounds, int part, int state)
		{
			// Every themed drawing path here comes through this method. It borrows the Graphics
			// HDC, passes the theme handle, raw part id, state id and bounds to the renderer's
			// DrawThemeBackground, and releases the HDC in finally so that GDI+ drawing can resume
			// on the same Graphics.
			IntPtr hdc = graphics.GetHdc ();
			
			try
			{
				_renderer.DrawThemeBackground (theme.Handle, hdc, part, state, bounds);
			}
			catch {}
			finally
			{
				if (hdc != IntPtr.Zero)
				{
					graphics.ReleaseHdc (hdc);
				}
			}
		}
		
		// Method to determine if a Toolstrip Container should paint its background
		private bool ShouldPaintBackground (Control control)
		{
			// True only when the back color is a system color and there is no background image; a
			// custom back color or any image leaves background painting to the base.
			return ( (control.BackColor.IsSystemColor) && control.BackgroundImage == null );
		}

		/// <summary>
		/// The main half of the split button reads only its own pressed and selected flags.
		/// </summary>
		private int GetSplitButtonItemState (ToolStripSplitButton item)
		{
			// Get the state for the button component
			return (int)this.GetSplitButtonToolBarState (item, false);
		}

		/// <summary>
		/// The drop-down half lights up when either half is pressed or selected.
		/// </summary>
		private int GetSplitButtonDropDownItemState (ToolStripSplitButton item)
		{
			// Get the state for the drop down button component
			return (int)this.GetSplitButtonToolBarState (item, true);
		}
		
		private ToolBarState GetSplitButtonToolBarState (ToolStripSplitButton button, bool dropDownButton)
		{
			// A disabled button always returns Disabled and a null button Normal. For the
			// drop-down half, Pressed beats Hot and checks both halves; for the main half,
			// ButtonPressed gives Pressed, then ButtonSelected gives Hot.
			ToolBarState result = ToolBarState.Normal;
			
			if (button != null)
			{
				if (!button.Enabled)
				{
					result = ToolBarState.Disabled;

					return result;
				}
				else
				{
					if ( dropDownButton )
					{
						if (button.DropDownButtonPressed || button.ButtonPressed)
						{
							result = ToolBarState.Pressed;
						}
						else if (button.DropDownButtonSelected || button.ButtonSelected)
						{
							result = ToolBarState.Hot;
						}

						return result;
					}
					else
					{
						if ( button.ButtonPressed )
						{
							result = ToolBarState.Pressed;
						}
						else if ( button.ButtonSelected )
						{
							result = ToolBarState.Hot;
						}
					}
				}
			}

			return result;
		}
		
		// Method to determine the ToolStripItem Button appearance
		private ToolBarState GetToolBarState(ToolStripItem item)
		{
			// Precedence: a checked ToolStripButton returns Checked and a pressed item returns
			// Pressed at once, even when disabled. Otherwise a selected item is Hot, which
			// overrides Disabled; an unselected disabled item is Disabled, anything else Normal,
			// and a null item Normal.
			ToolBarState result = ToolBarState.Normal;
			
			if (item != null)
			{
				if (!item.Enabled)
				{
					result = ToolBarState.Disabled;
				}
				
				if (item is ToolStripButton && ((ToolStripButton)item).Checked)
				{
					return ToolBarState.Checked;
				}
				
				if (item.Pressed)
				{
					return ToolBarState.Pressed;
				}

				if (item.Selected)
				{
					result = ToolBarState.Hot;
				}
			}

			return result;
		}

		#endregion

		#region Provisional ColorTables

		/// <summary>
		/// The color table handed to the base renderer. Each overridden property reads one
		/// _rgbTable slot, filled once in the constructor by the Init method for the style; a few
		/// properties instead ask the renderer on every read. UseSystemColors is switched off on
		/// the base table in the constructor.
		/// </summary>
		internal class SkinnedColorTable : ProfessionalColorTable
		{
			private ProfessionalToolStripStyle _style;
			private IToolStripRenderer _renderer;
			/// <summary>
			/// Indexed by KnownColorIndex values and sized LastColorIndex + 1, which is 58 slots;
			/// slot 0 is never written, and a slot that no Init method sets keeps the default
			/// Color, which is Color.Empty.
			/// </summary>
			private Color[] _rgbTable;
			
			/// <summary>
			/// Slot numbers into _rgbTable. InitSystemColorTable writes the same slots as bare
			/// integer literals, so renumbering a member means changing those literals too.
			/// </summary>
			internal enum KnownColorIndex
			{
				ButtonCheckedHighlight = 1,
				ButtonPressedHighlight = 2,
				ButtonSelectedHighlight = 3,
				msocbvcrCBBkgd = 4,
				msocbvcrCBCtlBdrMouseDown = 5,
				msocbvcrCBCtlBdrMouseOver = 6,
				msocbvcrCBCtlBdrSelected = 7,
				msocbvcrCBCtlBdrSelectedMouseOver = 8,
				msocbvcrCBCtlBkgdLight = 9,
				msocbvcrCBCtlBkgdMouseDown = 10,
				msocbvcrCBCtlBkgdMouseOver = 11,
				msocbvcrCBCtlBkgdSelected = 12,
				msocbvcrCBCtlBkgdSelectedMouseOver = 13,
				msocbvcrCBCtlText = 14,
				msocbvcrCBCtlTextDisabled = 15,
				msocbvcrCBCtlTextLight = 16,
				msocbvcrCBCtlTextMouseDown = 17,
				msocbvcrCBCtlTextMouseOver = 18,
				msocbvcrCBDragHandle = 19,
				msocbvcrCBDragHandleShadow = 20,
				msocbvcrCBGradMainMenuHorzBegin = 21,
				msocbvcrCBGradMainMenuHorzEnd = 22,
				msocbvcrCBGradMenuIconBkgdDroppedBegin = 23,
				msocbvcrCBGradMenuIconBkgdDroppedEnd = 24,
				msocbvcrCBGradMenuIconBkgdDroppedMiddle = 25,
				msocbvcrCBGradMenuTitleBkgdBegin = 26,
				msocbvcrCBGradMenuTitleBkgdEnd = 27,
				msocbvcrCBGradMouseDownBegin = 28,
				msocbvcrCBGradMouseDownEnd = 29,
				msocbvcrCBGradMouseDownMiddle = 30,
				msocbvcrCBGradMouseOverBegin = 31,
				msocbvcrCBGradMouseOverEnd = 32,
				msocbvcrCBGradMouseOverMiddle = 33,
				msocbvcrCBGradOptionsBegin = 34,
				msocbvcrCBGradOptionsEnd = 35,
				msocbvcrCBGradOptionsMiddle = 36,
				msocbvcrCBGradOptionsSelectedMiddle = 37,
				msocbvcrCBGradSelectedBegin = 38,
				msocbvcrCBGradSelectedEnd = 39,
				msocbvcrCBGradSelectedMiddle = 40,
				msocbvcrCBGradVertBegin = 41,
				msocbvcrCBGradVertEnd = 42,
				msocbvcrCBGradVertMiddle = 43,
				msocbvcrCBIconDisabledDark = 44,
				msocbvcrCBIconDisabledLight = 45,
				msocbvcrCBLabelBkgnd = 46,
				msocbvcrCBMainMenuBkgd = 47,
				msocbvcrCBMenuBdrOuter = 48,
				msocbvcrCBMenuBkgd = 49,
				msocbvcrCBMenuCtlText = 50,
				msocbvcrCBMenuCtlTextDisabled = 51,
				msocbvcrCBMenuIconBkgdDropped = 52,
				msocbvcrCBMenuSplitArrow = 53,
				msocbvcrCBShadow = 54,
				msocbvcrCBSplitterLine = 55,
				msocbvcrCBSplitterLineLight = 56,
				/// <summary>
				/// Used only to size the table; no color is stored at this index.
				/// </summary>
				LastColorIndex = 57
			}
			
			public SkinnedColorTable (IToolStripRenderer renderer, ProfessionalToolStripStyle style)
			{
				// Initialize the instance variables
				
				_renderer = renderer;
				_style = style;
				
				// Allocated before the switch so that every Init method can write into it.
				_rgbTable = new Color[(int)KnownColorIndex.LastColorIndex + 1];
				
				UseSystemColors = false;
				
				// Initialize the color table
				switch (style)
				{
					case ProfessionalToolStripStyle.OfficeBlue:
						InitXPBlueColors();
						break;
					
					case ProfessionalToolStripStyle.OfficeOlive:
						InitXPOliveColors();
						break;
					
					case ProfessionalToolStripStyle.OfficeSilver:
						InitXPSilverColors();
						break;
					
					case ProfessionalToolStripStyle.OfficeRoyale:
						InitXPRoyaleColors();
						break;
					
					case ProfessionalToolStripStyle.OfficeAero:
						InitAeroColors();
						break;
					
					// Any style without its own case, System and Professional included, uses the
					// table derived from system colors.
					default:
						this.InitSystemColorTable();
						break;
				}
			}
			
			#region Initialization code
			
			/// <summary>
			/// Fills slots 1 to 56 from twelve colors fetched through the renderer, each copied
			/// directly or blended with the window or highlight color. Slots 37 to 40, the checked
			/// and option-selected gradients, are set to Color.Empty.
			/// </summary>
			internal void InitSystemColorTable ()
			{
				Color menuBar, menuText, menuBack, menuBorder, menuSelectedText,
				buttonShadow, highlight, window, buttonHighlight, grayText, highLightText, windowText;

				GDIColor color = _renderer.GetSystemColor (SystemColorIndex.MenuBar);

				// 1. MenuBar background color
				menuBar = color.ToColor();
				
				// Masking with 0x00FFFFFF ignores alpha, so only a pure black menu bar is
				// replaced, by a dark gray with 0x10 in each channel; this replacement feeds every
				// blend below that uses menuBar.
				if ((menuBar.ToArgb() & 0x00FFFFFF) == 0)
				{
					menuBar = Color.FromArgb(0x10, 0x10, 0x10);
				}

				color = _renderer.GetSystemColor (SystemColorIndex.MenuText);
				
				// 2. MenuText color
				menuText = color.ToColor();
				
				// menuBack reads MenuBar a second time, so it keeps the original value even when
				// menuBar was replaced above.
				color = _renderer.GetSystemColor (SystemColorIndex.MenuBar);
				
				// 3. General menu background color
				menuBack = color.ToColor();
				
				color = _renderer.MenuItem;
				
				// 4. Menu Item Border
				menuBorder = color.ToColor();
				
				color = _renderer.GetSystemColor (SystemColorIndex.MenuText);
				
				// 5. Menu Item Selected
				menuSelectedText = color.ToColor();
				
				color = _renderer.GetSystemColor (SystemColorIndex.BtnShadow);
				
				// 6. Button shadow color
				buttonShadow = color.ToColor();
				
				color = _renderer.GetSystemColor (SystemColorIndex.HighLight);
				
				// 7. Highlight color
				highlight = color.ToColor();
				
				color = _renderer.GetSystemColor (SystemColorIndex.Window);
				
				// 8. Window background color
				window = color.ToColor();

				color = _renderer.GetSystemColor (SystemColorIndex.BtnHighLight);
				
				// 9. Button highlight color
				buttonHighlight = color.ToColor();

				color = _renderer.GetSystemColor (SystemColorIndex.GrayText);
				
				// 10. Gray Text for the disabled Text Items
				grayText = color.ToColor();
				
				color = _renderer.GetSystemColor (SystemColorIndex.HighLightText);
				
				// 11. Highlight Text
				highLightText = color.ToColor();
				
				// 12. Window Text Color
				windowText = _renderer.GetSystemColor (SystemColorIndex.WindowText).ToColor();
				
				#region Initialize the RGBTable
				
				// Compute the alpha blended colors
				Color alphaMenu1 = GetAlphaBlendedColorHighRes(menuBar, window, 23);
				// alphaMenu1 and alphaMenu2 take 23 and 50 percent of the menu bar over the window
				// color; alphaBtn1 and alphaBtn2 take 30 and 50 percent of the highlight. With
				// menu bar red 200 and window red 255, 23 percent gives (23*200 + 77*255 + 50) /
				// 100 = 242.
				Color alphaMenu2 = GetAlphaBlendedColorHighRes(menuBar, window, 50);
				Color alphaBtn1 = GetAlphaBlendedColorHighRes(highlight, window, 30);
				Color alphaBtn2 = GetAlphaBlendedColorHighRes(highlight, window, 50);

				// Slot 2, ButtonPressedHighlight, is a two-step blend on the 255 scale: first
				// 160/255 of highlight over window, then 50/255 of window over that result. With
				// highlight red 0 and window red 255: (95*255)/255 = 95, then (255*50 +
				// 205*95)/255 = 126.
				_rgbTable[2] = GetAlphaBlendedColor (
					null,
                    window,
                    GetAlphaBlendedColor(null, highlight, window, 160),
                    50 );
				
				// Slot 1, ButtonCheckedHighlight, uses the same two steps with weights 80 and 20;
				// slot 3, ButtonSelectedHighlight, then copies it.
				_rgbTable[1] = GetAlphaBlendedColor (
					null,
                    window,
                    GetAlphaBlendedColor(null, highlight, window, 80),
                    20
                    );
				
				
				_rgbTable[3] = _rgbTable[1];
				
				// Weight 165 is read per mille, because values of 100 or more switch
				// GetAlphaBlendedColorHighRes to a 1000 scale, so slot 4 is 16.5 percent window
				// over menu bar; slot 54, the tool strip border, reuses it.
				_rgbTable[4] = GetAlphaBlendedColorHighRes (window, menuBar, 165);
				
				_rgbTable[13] = GetAlphaBlendedColorHighRes (highlight, window, 50);
				
				// The option gradients in slots 34 and 36 and the icon-dropped gradients in slots
				// 23, 25 and 24 take 70, 90, 40, 70 and 90 percent of menu bar over window.
				_rgbTable[34] = GetAlphaBlendedColorHighRes (menuBar, window, 70);
				_rgbTable[36] = GetAlphaBlendedColorHighRes (menuBar, window, 90);
				_rgbTable[23] = GetAlphaBlendedColorHighRes (menuBar, window, 40);
				_rgbTable[25] = GetAlphaBlendedColorHighRes (menuBar, window, 70);
				_rgbTable[24] = GetAlphaBlendedColorHighRes (menuBar, window, 90);
				// The outer menu border mixes 20 percent menu text into button shadow; slot 49,
				// the drop-down background, takes 143 per mille, that is 14.3 percent, of menu bar
				// over window.
				_rgbTable[48] = GetAlphaBlendedColorHighRes (menuText, buttonShadow, 20);
				_rgbTable[49] = GetAlphaBlendedColorHighRes (menuBar, window, 143);
				
				// The control border slots 5 to 8 and the selected and pressed control backgrounds
				// in slots 12 and 10 all use the plain highlight color, while slot 9, the light
				// control background, is the window color.
				_rgbTable[5] = highlight;
				_rgbTable[6] = highlight;
				_rgbTable[7] = highlight;
				_rgbTable[8] = highlight;
				_rgbTable[12] = highlight;
				_rgbTable[9] = window;
				_rgbTable[10] = highlight;
				
				// The mouse-over control background is 40 percent highlight over window.
				_rgbTable[11] = GetAlphaBlendedColorHighRes (highlight, window, 40);
				
				_rgbTable[14] = menuText;
				_rgbTable[15] = buttonShadow;
				_rgbTable[16] = grayText;
				_rgbTable[17] = highLightText;
				_rgbTable[18] = windowText;
				
				// The drag handle is menuBack darkened through ControlPaint.Dark with 0.08, and
				// its shadow in slot 20 is alphaMenu1.
				_rgbTable[19] = ControlPaint.Dark (menuBack, 0.08f);
				_rgbTable[20] = alphaMenu1;
				_rgbTable[21] = menuBar;

				// Slot 22 is 205 per mille of menu bar over window, so the main menu gradient runs
				// from the plain menu bar in slot 21 to a mostly-window end.
				_rgbTable[22] = GetAlphaBlendedColorHighRes (menuBar, window, 205);
				
				// All three mouse-over gradient stops hold alphaBtn1, so that gradient paints as
				// one flat color; the option gradient ends on button shadow.
				_rgbTable[31] = alphaBtn1;
				_rgbTable[32] = alphaBtn1;
				_rgbTable[33] = alphaBtn1;
				_rgbTable[35] = buttonShadow;

				// ButtonCheckedGradientBegin, End and Middle read slots 38 to 40, so they return
				// Color.Empty for every table built here.
				_rgbTable[37] = Color.Empty;
				_rgbTable[38] = Color.Empty;
				_rgbTable[39] = Color.Empty;
				_rgbTable[40] = Color.Empty;
				
				// The vertical gradient goes from alphaMenu1 through alphaMenu2 to the plain menu
				// bar color.
				_rgbTable[41] = alphaMenu1;
				_rgbTable[43] = alphaMenu2;
		
				_rgbTable[42] = menuBar;
				
				// All three mouse-down stops hold alphaBtn2, so pressed gradients are also one
				// flat color.
				_rgbTable[28] = alphaBtn2;
				_rgbTable[30] = alphaBtn2;
				_rgbTable[29] = alphaBtn2;
				
				// The menu title gradient, also used for pressed menu items, goes from alphaMenu1
				// to alphaMenu2.
				_rgbTable[26] = alphaMenu1;
				_rgbTable[27] = alphaMenu2;
				
				// The remaining slots copy base colors directly: button shadow for disabled icons,
				// labels, dropped icons and the split arrow, menuBar for the main menu background,
				// and windowText and grayText for menu text.
				_rgbTable[44] = buttonShadow;
				_rgbTable[45] = menuBar;
				_rgbTable[46] = buttonShadow;
				_rgbTable[47] = menuBar;
				_rgbTable[50] = windowText;
				_rgbTable[51] = grayText;
				_rgbTable[52] = buttonShadow;
				_rgbTable[53] = buttonShadow;
				_rgbTable[54] = _rgbTable[4]; //ToolstripBorder
				_rgbTable[55] = menuBack;
				_rgbTable[56] = alphaMenu1;
				#endregion
			}
			
			/// <summary>
			/// Writes fixed colors into slots 4 to 56, then derives slots 1 to 3 from the system
			/// Window and HighLight colors with the same two-step blend InitSystemColorTable uses,
			/// so only those three slots follow the system settings.
			/// </summary>
			internal void InitXPBlueColors ()
			{
				_rgbTable[(int)KnownColorIndex.msocbvcrCBBkgd] = Color.FromArgb(0xc4, 0xdb, 0xf9);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBdrMouseDown] = Color.FromArgb(0x00, 0x00, 0x80);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBdrMouseOver] = Color.FromArgb(0x00, 0x00, 0x80);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBdrSelected] = Color.FromArgb(0x00, 0x00, 0x80);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBdrSelectedMouseOver] = Color.FromArgb(0x00, 0x00, 0x80);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBkgdLight] = Color.FromArgb(0xff, 0xff, 0xff);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBkgdMouseDown] = Color.FromArgb(0xfe, 0x80, 0x3e);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBkgdMouseOver] = Color.FromArgb(0xff, 0xee, 0xc2);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBkgdSelected] = Color.FromArgb(0xff, 0xc0, 0x6f);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBkgdSelectedMouseOver] = Color.FromArgb(0xfe, 0x80, 0x3e);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlText] = Color.FromArgb(0x00, 0x00, 0x00);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlTextDisabled] = Color.FromArgb(0x8d, 0x8d, 0x8d);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlTextLight] = Color.FromArgb(0x80, 0x80, 0x80);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlTextMouseDown] = Color.FromArgb(0x00, 0x00, 0x00);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlTextMouseOver] = Color.FromArgb(0x00, 0x00, 0x00);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBDragHandle] = Color.FromArgb(0x27, 0x41, 0x76);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBDragHandleShadow] = Color.FromArgb(0xff, 0xff, 0xff);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMainMenuHorzBegin] = Color.FromArgb(0x9e, 0xbe, 0xf5);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMainMenuHorzEnd] = Color.FromArgb(0xc4, 0xda, 0xfa);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMenuIconBkgdDroppedBegin] = Color.FromArgb(0xcb, 0xdd, 0xf6);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMenuIconBkgdDroppedEnd] = Color.FromArgb(0x72, 0x9b, 0xd7);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMenuIconBkgdDroppedMiddle] = Color.FromArgb(0xa1, 0xc5, 0xf9);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMenuTitleBkgdBegin] = Color.FromArgb(0xe3, 0xef, 0xff);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMenuTitleBkgdEnd] = Color.FromArgb(0x7b, 0xa4, 0xe0);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMouseDownBegin] = Color.FromArgb(0xfe, 0x80, 0x3e);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMouseDownEnd] = Color.FromArgb(0xff, 0xdf, 0x9a);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMouseDownMiddle] = Color.FromArgb(0xff, 0xb1, 0x6d);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMouseOverBegin] = Color.FromArgb(0xff, 0xff, 0xde);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMouseOverEnd] = Color.FromArgb(0xff, 0xcb, 0x88);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMouseOverMiddle] = Color.FromArgb(0xff, 0xe1, 0xac);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradOptionsBegin] = Color.FromArgb(0x7f, 0xb1, 0xfa);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradOptionsEnd] = Color.FromArgb(0x00, 0x35, 0x91);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradOptionsMiddle] = Color.FromArgb(0x52, 0x7f, 0xd0);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradOptionsSelectedMiddle] = Color.FromArgb(0xff, 0xb8, 0x74);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradSelectedBegin] = Color.FromArgb(0xff, 0xdf, 0x9a);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradSelectedEnd] = Color.FromArgb(0xff, 0xa6, 0x4c);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradSelectedMiddle] = Color.FromArgb(0xff, 0xc3, 0x74);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradVertBegin] = Color.FromArgb(0xe3, 0xef, 0xff);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradVertEnd] = Color.FromArgb(0x7b, 0xa4, 0xe0);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradVertMiddle] = Color.FromArgb(0xcb, 0xe1, 0xfc);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBIconDisabledDark] = Color.FromArgb(0x61, 0x7a, 0xac);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBIconDisabledLight] = Color.FromArgb(0xe9, 0xec, 0xf2);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBLabelBkgnd] = Color.FromArgb(0xba, 0xd3, 0xf5);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBMainMenuBkgd] = Color.FromArgb(0x99, 0xcc, 0xff);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBMenuBdrOuter] = Color.FromArgb(0x00, 0x2d, 0x96);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBMenuBkgd] = Color.FromArgb(0xf6, 0xf6, 0xf6);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBMenuCtlText] = Color.FromArgb(0x00, 0x00, 0x00);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBMenuCtlTextDisabled] = Color.FromArgb(0x8d, 0x8d, 0x8d);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBMenuIconBkgdDropped] = Color.FromArgb(0xac, 0xb7, 0xc9);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBMenuSplitArrow] = Color.FromArgb(0x80, 0x80, 0x80);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBShadow] = Color.FromArgb(0x3b, 0x61, 0x9c);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBSplitterLine] = Color.FromArgb(0x6a, 0x8c, 0xcb);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBSplitterLineLight] = Color.FromArgb(0xf1, 0xf9, 0xff);
				
				// Setup the alpha colors for the blue scheme
				Color menuColor, highlightColor;
				
				// menuColor is the system Window color; it is the base that both highlight blends
				// fade towards.
				GDIColor color = _renderer.GetSystemColor (SystemColorIndex.Window);
				
				menuColor = color.ToColor();
				
				highlightColor = _renderer.GetSystemColor (SystemColorIndex.HighLight).ToColor();

				// Same weights, 160 then 50, as slot 2 in InitSystemColorTable.
				_rgbTable[(int)KnownColorIndex.ButtonPressedHighlight] = GetAlphaBlendedColor (
					null,
                    menuColor,
                    GetAlphaBlendedColor(null, highlightColor, menuColor, 160),
                    50
                    );
				
				// Same weights, 80 then 20, as slot 1 in InitSystemColorTable.
				_rgbTable[(int)KnownColorIndex.ButtonSelectedHighlight] = GetAlphaBlendedColor (
					null,
                    menuColor,
                    GetAlphaBlendedColor(null, highlightColor, menuColor, 80),
                    20
                    );
				
				// The checked highlight copies the selected highlight, so checked and hovered
				// buttons share one highlight.
				_rgbTable[(int)KnownColorIndex.ButtonCheckedHighlight] = _rgbTable[(int)KnownColorIndex.ButtonSelectedHighlight];
			}
			
			/// <summary>
			/// Same layout as InitXPBlueColors with its own fixed values for slots 4 to 56; slots 1
			/// to 3 are again blended from the system Window and HighLight colors.
			/// </summary>
			internal void InitXPOliveColors()
			{
				_rgbTable[(int)KnownColorIndex.msocbvcrCBBkgd] = Color.FromArgb(0xd1, 0xde, 0xad);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBdrMouseDown] = Color.FromArgb(0x3f, 0x5d, 0x38);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBdrMouseOver] = Color.FromArgb(0x3f, 0x5d, 0x38);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBdrSelected] = Color.FromArgb(0x3f, 0x5d, 0x38);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBdrSelectedMouseOver] = Color.FromArgb(0x3f, 0x5d, 0x38);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBkgdLight] = Color.FromArgb(0xff, 0xff, 0xff);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBkgdMouseDown] = Color.FromArgb(0xfe, 0x80, 0x3e);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBkgdMouseOver] = Color.FromArgb(0xff, 0xee, 0xc2);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBkgdSelected] = Color.FromArgb(0xff, 0xc0, 0x6f);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBkgdSelectedMouseOver] = Color.FromArgb(0xfe, 0x80, 0x3e);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlText] = Color.FromArgb(0x00, 0x00, 0x00);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlTextDisabled] = Color.FromArgb(0x8d, 0x8d, 0x8d);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlTextLight] = Color.FromArgb(0x80, 0x80, 0x80);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlTextMouseDown] = Color.FromArgb(0x00, 0x00, 0x00);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlTextMouseOver] = Color.FromArgb(0x00, 0x00, 0x00);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBDragHandle] = Color.FromArgb(0x51, 0x5e, 0x33);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBDragHandleShadow] = Color.FromArgb(0xff, 0xff, 0xff);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMainMenuHorzBegin] = Color.FromArgb(0xd9, 0xd9, 0xa7);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMainMenuHorzEnd] = Color.FromArgb(0xf2, 0xf1, 0xe4);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMenuIconBkgdDroppedBegin] = Color.FromArgb(0xe6, 0xe6, 0xd1);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMenuIconBkgdDroppedEnd] = Color.FromArgb(0xa0, 0xb1, 0x74);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMenuIconBkgdDroppedMiddle] = Color.FromArgb(0xba, 0xc9, 0x8f);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMenuTitleBkgdBegin] = Color.FromArgb(0xed, 0xf0, 0xd6);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMenuTitleBkgdEnd] = Color.FromArgb(0xb5, 0xc4, 0x8f);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMouseDownBegin] = Color.FromArgb(0xfe, 0x80, 0x3e);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMouseDownEnd] = Color.FromArgb(0xff, 0xdf, 0x9a);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMouseDownMiddle] = Color.FromArgb(0xff, 0xb1, 0x6d);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMouseOverBegin] = Color.FromArgb(0xff, 0xff, 0xde);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMouseOverEnd] = Color.FromArgb(0xff, 0xcb, 0x88);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMouseOverMiddle] = Color.FromArgb(0xff, 0xe1, 0xac);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradOptionsBegin] = Color.FromArgb(0xba, 0xcc, 0x96);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradOptionsEnd] = Color.FromArgb(0x60, 0x77, 0x6b);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradOptionsMiddle] = Color.FromArgb(0x8d, 0xa0, 0x6b);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradOptionsSelectedMiddle] = Color.FromArgb(0xff, 0xb8, 0x74);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradSelectedBegin] = Color.FromArgb(0xff, 0xdf, 0x9a);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradSelectedEnd] = Color.FromArgb(0xff, 0xa6, 0x4c);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradSelectedMiddle] = Color.FromArgb(0xff, 0xc3, 0x74);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradVertBegin] = Color.FromArgb(0xff, 0xff, 0xed);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradVertEnd] = Color.FromArgb(0xb5, 0xc4, 0x8f);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradVertMiddle] = Color.FromArgb(0xce, 0xdc, 0xa7);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBIconDisabledDark] = Color.FromArgb(0x83, 0x90, 0x71);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBIconDisabledLight] = Color.FromArgb(0xf3, 0xf4, 0xf0);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBLabelBkgnd] = Color.FromArgb(0xda, 0xe3, 0xbb);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBMainMenuBkgd] = Color.FromArgb(0xec, 0xe9, 0xd8);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBMenuBdrOuter] = Color.FromArgb(0x75, 0x8d, 0x5e);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBMenuBkgd] = Color.FromArgb(0xf4, 0xf4, 0xee);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBMenuCtlText] = Color.FromArgb(0x00, 0x00, 0x00);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBMenuCtlTextDisabled] = Color.FromArgb(0x8d, 0x8d, 0x8d);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBMenuIconBkgdDropped] = Color.FromArgb(0xad, 0xb5, 0x9d);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBMenuSplitArrow] = Color.FromArgb(0x00, 0x00, 0x00);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBShadow] = Color.FromArgb(0x60, 0x80, 0x58);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBSplitterLine] = Color.FromArgb(0x60, 0x80, 0x58);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBSplitterLineLight] = Color.FromArgb(0xf4, 0xf7, 0xde);

				// Setup the alpha colors for the olive scheme
				Color menuColor, highlightColor;
				
				// Window and HighLight are fetched again here, so the derived slots reflect the
				// system colors at construction time.
				GDIColor color = _renderer.GetSystemColor (SystemColorIndex.Window);
				
				menuColor = color.ToColor();
				
				highlightColor = _renderer.GetSystemColor (SystemColorIndex.HighLight).ToColor();

				_rgbTable[(int)KnownColorIndex.ButtonPressedHighlight] = GetAlphaBlendedColor (
					null,
                    menuColor,
                    GetAlphaBlendedColor(null, highlightColor, menuColor, 160),
                    50
                    );
				
				_rgbTable[(int)KnownColorIndex.ButtonSelectedHighlight] = GetAlphaBlendedColor (
					null,
                    menuColor,
                    GetAlphaBlendedColor(null, highlightColor, menuColor, 80),
                    20
                    );
				
				_rgbTable[(int)KnownColorIndex.ButtonCheckedHighlight] = _rgbTable[(int)KnownColorIndex.ButtonSelectedHighlight];
			}
			
			/// <summary>
			/// Same layout as InitXPBlueColors with its own fixed values for slots 4 to 56; slots 1
			/// to 3 are again blended from the system Window and HighLight colors.
			/// </summary>
			internal void InitXPSilverColors()
			{
				_rgbTable[(int)KnownColorIndex.msocbvcrCBBkgd] = Color.FromArgb(0xdb, 0xda, 0xe4);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBdrMouseDown] = Color.FromArgb(0x4b, 0x4b, 0x6f);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBdrMouseOver] = Color.FromArgb(0x4b, 0x4b, 0x6f);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBdrSelected] = Color.FromArgb(0x4b, 0x4b, 0x6f);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBdrSelectedMouseOver] = Color.FromArgb(0x4b, 0x4b, 0x6f);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBkgdLight] = Color.FromArgb(0xff, 0xff, 0xff);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBkgdMouseDown] = Color.FromArgb(0xfe, 0x80, 0x3e);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBkgdMouseOver] = Color.FromArgb(0xff, 0xee, 0xc2);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBkgdSelected] = Color.FromArgb(0xff, 0xc0, 0x6f);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBkgdSelectedMouseOver] = Color.FromArgb(0xfe, 0x80, 0x3e);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlText] = Color.FromArgb(0x00, 0x00, 0x00);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlTextDisabled] = Color.FromArgb(0x8d, 0x8d, 0x8d);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlTextLight] = Color.FromArgb(0x80, 0x80, 0x80);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlTextMouseDown] = Color.FromArgb(0x00, 0x00, 0x00);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlTextMouseOver] = Color.FromArgb(0x00, 0x00, 0x00);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBDragHandle] = Color.FromArgb(0x54, 0x54, 0x75);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBDragHandleShadow] = Color.FromArgb(0xff, 0xff, 0xff);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMainMenuHorzBegin] = Color.FromArgb(0xd7, 0xd7, 0xe5);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMainMenuHorzEnd] = Color.FromArgb(0xf3, 0xf3, 0xf7);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMenuIconBkgdDroppedBegin] = Color.FromArgb(0xd7, 0xd7, 0xe2);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMenuIconBkgdDroppedEnd] = Color.FromArgb(0x76, 0x74, 0x97);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMenuIconBkgdDroppedMiddle] = Color.FromArgb(0xb8, 0xb9, 0xca);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMenuTitleBkgdBegin] = Color.FromArgb(0xe8, 0xe9, 0xf2);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMenuTitleBkgdEnd] = Color.FromArgb(0xac, 0xaa, 0xc2);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMouseDownBegin] = Color.FromArgb(0xfe, 0x80, 0x3e);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMouseDownEnd] = Color.FromArgb(0xff, 0xdf, 0x9a);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMouseDownMiddle] = Color.FromArgb(0xff, 0xb1, 0x6d);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMouseOverBegin] = Color.FromArgb(0xff, 0xff, 0xde);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMouseOverEnd] = Color.FromArgb(0xff, 0xcb, 0x88);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMouseOverMiddle] = Color.FromArgb(0xff, 0xe1, 0xac);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradOptionsBegin] = Color.FromArgb(0xba, 0xb9, 0xce);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradOptionsEnd] = Color.FromArgb(0x76, 0x74, 0x92);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradOptionsMiddle] = Color.FromArgb(0x9c, 0x9b, 0xb4);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradOptionsSelectedMiddle] = Color.FromArgb(0xff, 0xb8, 0x74);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradSelectedBegin] = Color.FromArgb(0xff, 0xdf, 0x9a);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradSelectedEnd] = Color.FromArgb(0xff, 0xa6, 0x4c);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradSelectedMiddle] = Color.FromArgb(0xff, 0xc3, 0x74);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradVertBegin] = Color.FromArgb(0xf9, 0xf9, 0xff);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradVertEnd] = Color.FromArgb(0x93, 0x91, 0xb0);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradVertMiddle] = Color.FromArgb(0xe1, 0xe2, 0xec);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBIconDisabledDark] = Color.FromArgb(0x7a, 0x79, 0x99);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBIconDisabledLight] = Color.FromArgb(0xf7, 0xf5, 0xf9);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBLabelBkgnd] = Color.FromArgb(0xd4, 0xd4, 0xe2);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBMainMenuBkgd] = Color.FromArgb(0xc6, 0xc8, 0xd7);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBMenuBdrOuter] = Color.FromArgb(0x7c, 0x7c, 0x94);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBMenuBkgd] = Color.FromArgb(0xfd, 0xfa, 0xff);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBMenuCtlText] = Color.FromArgb(0x00, 0x00, 0x00);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBMenuCtlTextDisabled] = Color.FromArgb(0x8d, 0x8d, 0x8d);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBMenuIconBkgdDropped] = Color.FromArgb(0xb9, 0xbb, 0xc8);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBMenuSplitArrow] = Color.FromArgb(0x00, 0x00, 0x00);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBShadow] = Color.FromArgb(0x7c, 0x7c, 0x94);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBSplitterLine] = Color.FromArgb(0x6e, 0x6d, 0x8f);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBSplitterLineLight] = Color.FromArgb(0xff, 0xff, 0xff);

				// Setup the alpha colors for the silver scheme
				Color menuColor, highlightColor;
				
				GDIColor color  = _renderer.GetSystemColor (SystemColorIndex.Window);
				
				menuColor = color.ToColor();

				highlightColor = _renderer.GetSystemColor (SystemColorIndex.HighLight).ToColor();
				
				_rgbTable[(int)KnownColorIndex.ButtonPressedHighlight] = GetAlphaBlendedColor (
					null,
                    menuColor,
                    GetAlphaBlendedColor(null, highlightColor, menuColor, 160),
                    50
                    );
				
				_rgbTable[(int)KnownColorIndex.ButtonSelectedHighlight] = GetAlphaBlendedColor (
					null,
                    menuColor,
                    GetAlphaBlendedColor(null, highlightColor, menuColor, 80),
                    20
                    );
				
				// As in the other schemes, the checked highlight shares the selected highlight's
				// value.
				_rgbTable[(int)KnownColorIndex.ButtonCheckedHighlight] = _rgbTable[(int)KnownColorIndex.ButtonSelectedHighlight];
			}
			
			/// <summary>
			/// Sets the same slots 4 to 56 in a different order. Several gradients use one color
			/// for all three stops: the selected, mouse-over and mouse-down gradients each paint
			/// flat. Slots 1 to 3 are then blended as in the other schemes.
			/// </summary>
			private void InitXPRoyaleColors()
			{
				_rgbTable[(int)KnownColorIndex.msocbvcrCBBkgd] = Color.FromArgb(0xee, 0xed, 0xf0);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBDragHandle] = Color.FromArgb(0xbd, 0xbc, 0xbf);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBSplitterLine] = Color.FromArgb(0xc1, 0xc1, 0xc4);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlText] = Color.FromArgb(0x00, 0x00, 0x00);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlTextDisabled] = Color.FromArgb(0xb0, 0xaf, 0xb3);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBkgdMouseOver] = Color.FromArgb(0xc2, 0xcf, 0xe5);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBdrMouseOver] = Color.FromArgb(0x33, 0x5e, 0xa8);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlTextMouseOver] = Color.FromArgb(0x00, 0x00, 0x00);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBkgdMouseDown] = Color.FromArgb(0x99, 0xaf, 0xd4);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBdrMouseDown] = Color.FromArgb(0x33, 0x5e, 0xa8);
				// In this scheme the text on a pressed control is white, unlike the black used for
				// normal and mouse-over text.
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlTextMouseDown] = Color.FromArgb(0xff, 0xff, 0xff);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBkgdSelected] = Color.FromArgb(0xe2, 0xe5, 0xee);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBdrSelected] = Color.FromArgb(0x33, 0x5e, 0xa8);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBkgdSelectedMouseOver] = Color.FromArgb(0x33, 0x5e, 0xa8);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBdrSelectedMouseOver] = Color.FromArgb(0x33, 0x5e, 0xa8);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBkgdLight] = Color.FromArgb(0xff, 0xff, 0xff);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlTextLight] = Color.FromArgb(0xa7, 0xa6, 0xaa);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBMainMenuBkgd] = Color.FromArgb(0xeb, 0xe9, 0xed);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBMenuBkgd] = Color.FromArgb(0xfc, 0xfc, 0xfc);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBMenuCtlText] = Color.FromArgb(0x00, 0x00, 0x00);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBMenuCtlTextDisabled] = Color.FromArgb(0xc1, 0xc1, 0xc4);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBMenuBdrOuter] = Color.FromArgb(0x86, 0x85, 0x88);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBMenuIconBkgdDropped] = Color.FromArgb(0xe4, 0xe2, 0xe6);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBMenuSplitArrow] = Color.FromArgb(0xa7, 0xa6, 0xaa);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBSplitterLineLight] = Color.FromArgb(0xff, 0xff, 0xff);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBShadow] = Color.FromArgb(0xee, 0xed, 0xf0);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBLabelBkgnd] = Color.FromArgb(0xeb, 0xe9, 0xed);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBIconDisabledLight] = Color.FromArgb(0xeb, 0xe9, 0xed);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBIconDisabledDark] = Color.FromArgb(0xa7, 0xa6, 0xaa);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMainMenuHorzBegin] = Color.FromArgb(0xeb, 0xe9, 0xed);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMainMenuHorzEnd] = Color.FromArgb(0xfb, 0xfa, 0xfb);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradVertBegin] = Color.FromArgb(0xfc, 0xfc, 0xfc);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradVertMiddle] = Color.FromArgb(0xf5, 0xf4, 0xf6);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradVertEnd] = Color.FromArgb(0xeb, 0xe9, 0xed);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradOptionsBegin] = Color.FromArgb(0xf2, 0xf2, 0xf2);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradOptionsMiddle] = Color.FromArgb(0xe0, 0xe0, 0xe1);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradOptionsEnd] = Color.FromArgb(0xa7, 0xa6, 0xaa);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMenuTitleBkgdBegin] = Color.FromArgb(0xfc, 0xfc, 0xfc);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMenuTitleBkgdEnd] = Color.FromArgb(0xf5, 0xf4, 0xf6);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMenuIconBkgdDroppedBegin] = Color.FromArgb(0xf7, 0xf6, 0xf8);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMenuIconBkgdDroppedMiddle] = Color.FromArgb(0xf1, 0xf0, 0xf2);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMenuIconBkgdDroppedEnd] = Color.FromArgb(0xe4, 0xe2, 0xe6);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradOptionsSelectedMiddle] = Color.FromArgb(0xe2, 0xe5, 0xee);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradSelectedBegin] = Color.FromArgb(0xe2, 0xe5, 0xee);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradSelectedMiddle] = Color.FromArgb(0xe2, 0xe5, 0xee);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradSelectedEnd] = Color.FromArgb(0xe2, 0xe5, 0xee);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMouseOverBegin] = Color.FromArgb(0xc2, 0xcf, 0xe5);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMouseOverMiddle] = Color.FromArgb(0xc2, 0xcf, 0xe5);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMouseOverEnd] = Color.FromArgb(0xc2, 0xcf, 0xe5);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMouseDownBegin] = Color.FromArgb(0x99, 0xaf, 0xd4);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMouseDownMiddle] = Color.FromArgb(0x99, 0xaf, 0xd4);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBGradMouseDownEnd] = Color.FromArgb(0x99, 0xaf, 0xd4);
				_rgbTable[(int)KnownColorIndex.msocbvcrCBDragHandleShadow] = Color.FromArgb(0xff, 0xff, 0xff);
				Color menuColor, highlightColor;
				
				GDIColor color = _renderer.GetSystemColor (SystemColorIndex.Window);
				
				menuColor = color.ToColor();

				highlightColor = _renderer.GetSystemColor (SystemColorIndex.HighLight).ToColor();

				_rgbTable[(int)KnownColorIndex.ButtonPressedHighlight] = GetAlphaBlendedColor (
					null,
                    menuColor,
                    GetAlphaBlendedColor(null, highlightColor, menuColor, 160),
                    50
                    );
				
				_rgbTable[(int)KnownColorIndex.ButtonSelectedHighlight] = GetAlphaBlendedColor (
					null,
                    menuColor,
                    GetAlphaBlendedColor(null, highlightColor, menuColor, 80),
                    20
                    );
				
				_rgbTable[(int)KnownColorIndex.ButtonCheckedHighlight] = _rgbTable[(int)KnownColorIndex.ButtonSelectedHighlight];
			}
			
			/// <summary>
			/// Starts from the full system-derived table, then overrides five slots in an order
			/// that matters. Slot 11 copies slot 3 as InitSystemColorTable left it, and slot 12
			/// then copies slot 11, so the mouse-over and selected control backgrounds equal the
			/// selected highlight. Slots 2 and 1 are then recomputed with the same blends
			/// InitSystemColorTable used, and slot 3 copies slot 1.
			/// </summary>
			private void InitAeroColors()
			{
				// Get the basic system colors
				this.InitSystemColorTable ();
				
				// 1. Mouse over background follows the selected highlight
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBkgdMouseOver] = _rgbTable [ (int) KnownColorIndex.ButtonSelectedHighlight];
				
				// 2. Checked background follows the mouse over background
				_rgbTable[(int)KnownColorIndex.msocbvcrCBCtlBkgdSelected] = _rgbTable [ (int) KnownColorIndex.msocbvcrCBCtlBkgdMouseOver ];
				
				// menuColor is the system Window color here as well, the same base
				// InitSystemColorTable blended against.
				GDIColor color = _renderer.GetSystemColor (SystemColorIndex.Window);
				
				Color menuColor = color.ToColor();
				
				Color highlightColor = _renderer.GetSystemColor (SystemColorIndex.HighLight).ToColor();
				
				// 3. Button Pressed Highlight
				_rgbTable[(int)KnownColorIndex.ButtonPressedHighlight] = GetAlphaBlendedColor (
					null,
                    menuColor,
                    GetAlphaBlendedColor(null, highlightColor, menuColor, 160),
                    50
                    );
				
				// 4. Button Checked Highlight
				_rgbTable[(int)KnownColorIndex.ButtonCheckedHighlight] = GetAlphaBlendedColor (
					null,
                    menuColor,
                    GetAlphaBlendedColor(null, highlightColor, menuColor, 80),
                    20
                    );
				
				// 5. Button Selected Highlight
				_rgbTable[(int)KnownColorIndex.ButtonSelectedHighlight] = _rgbTable[(int)KnownColorIndex.ButtonCheckedHighlight];
			}
			
			#endregion
			
			#region Helpers
			
			// Method to alpha blend the 2 colors
			private static Color GetAlphaBlendedColorHighRes (Color src, Color dest, int alpha)
			{
				// An alpha below 100 is a percentage of src; 100 or more is read per mille, so 100
				// means 10 percent and 165 means 16.5 percent. Adding half the scale before the
				// integer division rounds to the nearest value.
				int scale = 100;
				int destWeight = alpha;
				
				if (destWeight < scale)
				{
					scale = 100;
					destWeight = (scale - destWeight);
				}
				else
				{
					scale = 1000;
					destWeight = (scale - destWeight);
				}

				// With alpha 165, src red 255 and dest red 100: (165*255 + 835*100 + 500) / 1000 =
				// 126. Alpha from 0 to 1000 keeps each channel between 0 and 255, and the result
				// is opaque since FromArgb gets no alpha.
				int red = ((alpha * src.R) + (destWeight * dest.R) + (scale >> 1)) / scale;
				int green = ((alpha * src.G) + (destWeight * dest.G) + (scale >> 1)) / scale;
				int blue = ((alpha * src.B) + (destWeight * dest.B) + (scale >> 1)) / scale;
				return Color.FromArgb(red, green, blue);
			}
			
			private static Color GetAlphaBlendedColor (Graphics g, Color src, Color dest, int alpha)
			{
				// Weights src by alpha/255 and dest by the rest, truncating each channel; with
				// alpha 160, src red 0 and dest red 255 the result is (95*255)/255 = 95.
				int red = ((src.R * alpha) + ((255 - alpha) * dest.R)) / 255;

				int green = ((src.G * alpha) + ((255 - alpha) * dest.G)) / 255;

				int blue = ((src.B * alpha) + ((255 - alpha) * dest.B)) / 255;
				
				// The alpha channel is blended the same way, so two opaque inputs give an opaque
				// result.
				int alphaRes = ((src.A * alpha) + ((255 - alpha) * dest.A)) / 255;

				Color result;
				
				// With a Graphics the blend is snapped to the device's nearest color; every caller
				// in this class passes null, which keeps the exact blend.
				if (g == null)
				{
					result = Color.FromArgb (alphaRes, red, green, blue);
				}
				else
				{
					result = g.GetNearestColor (Color.FromArgb (alphaRes, red, green, blue));
				}
				
				return result;
			}
			#endregion
			
			#region Overriden properties
			
			public override Color ButtonCheckedGradientBegin
			{
				get
				{
					// ButtonCheckedGradientBegin, End and Middle read the selected gradient slots
					// 38, 39 and 40.
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradSelectedBegin];
				}
			}
			
			public override Color ButtonCheckedGradientEnd
			{
				get
				{
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradSelectedEnd];
				}
			}
			
			public override Color ButtonCheckedGradientMiddle
			{
				get
				{
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradSelectedMiddle];
				}
			}
			
			public override Color ButtonCheckedHighlight
			{
				get
				{
					return _rgbTable [ (int) KnownColorIndex.ButtonCheckedHighlight];
				}
			}
			
			public override Color ButtonCheckedHighlightBorder
			{
				get
				{
					// Read from the renderer on every access instead of from the table, so it
					// tracks the current system highlight for every style.
					GDIColor color = _renderer.GetSystemColor (SystemColorIndex.HighLight);
					return color.ToColor();
				}
			}
			
			public override Color ButtonPressedBorder
			{
				get
				{
					// Pressed and selected button borders both read the mouse-over border in slot
					// 6.
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBCtlBdrMouseOver];
				}
			}
			
			public override Color ButtonPressedGradientBegin
			{
				get
				{
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradMouseDownBegin];
				}
			}
			
			public override Color ButtonPressedGradientEnd
			{
				get
				{
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradMouseDownEnd];
				}
			}
			
			public override Color ButtonPressedGradientMiddle
			{
				get
				{
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradMouseDownMiddle];
				}
			}
			
			public override Color ButtonPressedHighlight
			{
				get
				{
					// ButtonPressedHighlight and ButtonSelectedHighlight return slots 2 and 3, the
					// only slots every scheme derives from system colors.
					return _rgbTable [ (int) KnownColorIndex.ButtonPressedHighlight];
				}
			}
			
			public override Color ButtonPressedHighlightBorder
			{
				get
				{
					// Like the checked border, read live from the renderer's HighLight color
					// rather than from the table.
					GDIColor color = _renderer.GetSystemColor (SystemColorIndex.HighLight);
					return color.ToColor();
				}
			}
			
			public override Color ButtonSelectedBorder
			{
				get
				{
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBCtlBdrMouseOver];
				}
			}
			
			public override Color ButtonSelectedGradientBegin
			{
				get
				{
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradMouseOverBegin];
				}
			}
			
			public override Color ButtonSelectedGradientEnd
			{
				get
				{
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradMouseOverEnd];
				}
			}
			
			public override Color ButtonSelectedGradientMiddle
			{
				get
				{
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradMouseOverMiddle];
				}
			}
			
			public override Color ButtonSelectedHighlight
			{
				get
				{
					return _rgbTable [ (int) KnownColorIndex.ButtonSelectedHighlight];
				}
			}
			
			public override Color ButtonSelectedHighlightBorder
			{
				get
				{
					// Chains to ButtonPressedBorder, and TextBoxBorder below chains to this
					// property, so all three return slot 6.
					return this.ButtonPressedBorder;
				}
			}
			
			public override Color CheckBackground
			{
				get
				{
					// CheckBackground reads slot 12, which InitAeroColors sets equal to the
					// mouse-over background.
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBCtlBkgdSelected];
				}
			}
			
			public override Color CheckPressedBackground
			{
				get
				{
					// Pressed and selected check backgrounds share slot 13.
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBCtlBkgdSelectedMouseOver];
				}
			}
			
			public override Color CheckSelectedBackground
			{
				get
				{
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBCtlBkgdSelectedMouseOver];
				}
			}
			
			public override Color GripDark
			{
				get
				{
					// GripDark and GripLight come from the drag handle and drag handle shadow
					// slots 19 and 20.
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBDragHandle];
				}
			}
			
			public override Color GripLight
			{
				get
				{
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBDragHandleShadow];
				}
			}
			
			public override Color ImageMarginGradientBegin
			{
				get
				{
					// The image margin gradient reads the same vertical slots 41 and 43 as the
					// tool strip gradient.
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradVertBegin];
				}
			}
			
			public override Color ImageMarginGradientMiddle
			{
				get
				{
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradVertMiddle];
				}
			}
			
			public override Color ImageMarginGradientEnd
			{
				get
				{
					// The System style ignores slot 42 and returns the renderer's BtnFace color on
					// each read; every other style, including those built by InitSystemColorTable,
					// uses the table.
					if (_style == ProfessionalToolStripStyle.System)
					{
						GDIColor color = _renderer.GetSystemColor (SystemColorIndex.BtnFace);
						
						return color.ToColor();
					}
					else
					{
						return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradVertEnd];
					}
				}
			}
			
			public override Color ImageMarginRevealedGradientBegin
			{
				get
				{
					// The revealed image margin gradient reads the icon-dropped slots 23, 25 and
					// 24.
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradMenuIconBkgdDroppedBegin];
				}
			}
			
			public override Color ImageMarginRevealedGradientMiddle
			{
				get
				{
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradMenuIconBkgdDroppedMiddle];
				}
			}
			
			public override Color ImageMarginRevealedGradientEnd
			{
				get
				{
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradMenuIconBkgdDroppedEnd];
				}
			}
			
			public override Color MenuBorder
			{
				get
				{
					// The drop-down outer border reads slot 48.
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBMenuBdrOuter];
				}
			}
			
			public override Color MenuItemBorder
			{
				get
				{
					// Menu item borders read slot 7, the selected control border.
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBCtlBdrSelected];
				}
			}
			
			public override Color MenuItemPressedGradientBegin
			{
				get
				{
					// The pressed menu item gradient starts and ends on the menu title slots 26
					// and 27.
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradMenuTitleBkgdBegin];
				}
			}
			
			public override Color MenuItemPressedGradientEnd
			{
				get
				{
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradMenuTitleBkgdEnd];
				}
			}
			
			public override Color MenuItemPressedGradientMiddle
			{
				get
				{
					// The middle of the pressed menu item gradient reads the icon-dropped middle
					// slot 25, not a menu title slot.
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradMenuIconBkgdDroppedMiddle];
				}
			}
			
			public override Color MenuItemSelected
			{
				get
				{
					// A selected menu item uses the mouse-over control background in slot 11.
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBCtlBkgdMouseOver];
				}
			}
			
			public override Color MenuItemSelectedGradientBegin
			{
				get
				{
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradMouseOverBegin];
				}
			}
			
			public override Color MenuItemSelectedGradientEnd
			{
				get
				{
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradMouseOverEnd];
				}
			}
			
			public override Color MenuStripGradientBegin
			{
				get
				{
					// The menu strip, rafting container, status strip, content panel and panel
					// gradients all read slots 21 and 22.
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradMainMenuHorzBegin];
				}
			}
			
			public override Color MenuStripGradientEnd
			{
				get
				{
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradMainMenuHorzEnd];
				}
			}
			
			public override Color OverflowButtonGradientBegin
			{
				get
				{
					// The overflow button gradient reads the option slots 34, 35 and 36.
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradOptionsBegin];
				}
			}
			
			public override Color OverflowButtonGradientEnd
			{
				get
				{
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradOptionsEnd];
				}
			}
			
			public override Color OverflowButtonGradientMiddle
			{
				get
				{
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradOptionsMiddle];
				}
			}
			
			public override Color RaftingContainerGradientBegin
			{
				get
				{
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradMainMenuHorzBegin];
				}
			}
			
			public override Color RaftingContainerGradientEnd
			{
				get
				{
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradMainMenuHorzEnd];
				}
			}
			
			public override Color SeparatorDark
			{
				get
				{
					// Separators read the splitter line slots 55 and 56.
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBSplitterLine];
				}
			}
			
			public override Color SeparatorLight
			{
				get
				{
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBSplitterLineLight];
				}
			}
			
			public override Color StatusStripGradientBegin
			{
				get
				{
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradMainMenuHorzBegin];
				}
			}
			
			public override Color StatusStripGradientEnd
			{
				get
				{
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradMainMenuHorzEnd];
				}
			}
			
			internal Color TextBoxBorder
			{
				get
				{
					// Internal rather than an override, so the base renderer never reads it; it
					// returns slot 6 through ButtonSelectedHighlightBorder.
					return this.ButtonSelectedHighlightBorder;
				}
			}
			
			public override Color ToolStripBorder
			{
				get
				{
					// The tool strip border is slot 54, which InitSystemColorTable copies from
					// slot 4.
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBShadow];
				}
			}
			
			public override Color ToolStripContentPanelGradientBegin
			{
				get
				{
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradMainMenuHorzBegin];
				}
			}
			
			public override Color ToolStripContentPanelGradientEnd
			{
				get
				{
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradMainMenuHorzEnd];
				}
			}
			
			public override Color ToolStripDropDownBackground
			{
				get
				{
					// The drop-down background is slot 49.
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBMenuBkgd];
				}
			}
			
			public override Color ToolStripGradientBegin
			{
				get
				{
					// The tool strip gradient runs through the vertical slots 41, 43 and 42.
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradVertBegin];
				}
			}
			
			public override Color ToolStripGradientEnd
			{
				get
				{
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradVertEnd];
				}
			}
			
			public override Color ToolStripGradientMiddle
			{
				get
				{
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradVertMiddle];
				}
			}
			
			public override Color ToolStripPanelGradientBegin
			{
				get
				{
					// The tool strip panel gradient shares slots 21 and 22 with the menu strip.
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradMainMenuHorzBegin];
				}
			}
			
			public override Color ToolStripPanelGradientEnd
			{
				get
				{
					return _rgbTable [ (int) KnownColorIndex.msocbvcrCBGradMainMenuHorzEnd];
				}
			}
			#endregion
		}
		#endregion
	}
}
