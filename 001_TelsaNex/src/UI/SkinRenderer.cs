/*
 * Paints standard controls from the loaded skin. Each explicit interface member picks a
 * VisualStylePart by control and part index, resolves a font and a colour with fallbacks to the
 * skin's metrics, and hands the drawing to VisualStyleRenderer or to GDISurface primitives. The
 * native entry points (DrawEdge, DrawFrameControl and the two DrawThemeBackground methods) turn
 * raw device contexts and one-based theme part and state numbers into the control enums. They then
 * route them through those same members on one shared surface, which is attached for the call and
 * detached before returning. Option flags come in through write-only setters and go out through
 * IRendererContext and the form and tool strip interfaces.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;
using TelsaNex.Drawing;

namespace TelsaNex.UI
{
  //--------------------------------------------------------------

	internal sealed class SkinRenderer : IDisposable,
		IButtonRenderer,
		ICheckBoxRenderer,
		IRadioButtonRenderer,
		IGroupBoxRenderer,
		ILabelRenderer,
		ILinkLabelRenderer,
		IStaticRenderer,
		IListBoxRenderer,
    IListViewRenderer,
    ITreeViewRenderer,
		ITextBoxRenderer,
		IComboBoxRenderer,
		IPictureBoxRenderer,
		IPanelRenderer,
		IRichTextBoxRenderer,
		IHScrollBarRenderer,
		IVScrollBarRenderer,
		IFormRenderer,
		ITabControlRenderer,
		ITabPageRenderer,
		IProgressBarRenderer,
		IUpDownRenderer,
		IStatusBarRenderer,
		IToolBarRenderer,
    IRebarRenderer,
    ITrackBarRenderer,
		IHeaderRenderer,
		IDateTimePickerRenderer,
		IMonthCalendarRenderer,
		IMenuRenderer,
    IUserControlRenderer,
		IToolStripRenderer,
		IDataGridRenderer,
		IPropertyGridRenderer,
		IMDIClientRenderer,
		IScrollableControlRenderer,
		ISplitterRenderer,
    ISystemRenderer,
    IUXThemeRenderer,
		IRendererContext
	{
    //******************************************************************

    private const int CHECKBOX_FOCUS_MARGIN = 2;
    /// <summary>
    /// Passed to VisualStyleRenderer.DrawFocus as the margin around radio button text, the same
    /// value check boxes use for theirs.
    /// </summary>
    private const int RADIOBUTTON_FOCUS_MARGIN = 2;
    /// <summary>
    /// Horizontal inset of a group box caption from both the left and the right edge. With bounds
    /// 0..200, the caption is laid out in 9..191 before it is measured.
    /// </summary>
    private const int GROUPBOX_TEXT_MARGIN = 9;
    /// <summary>
    /// Serves two purposes: the border width reported for parts whose background type is Valid, and
    /// the amount a group box frame's bottom edge is pulled in. It is also the padding above and
    /// below the caption strip that DrawGroupBox fills.
    /// </summary>
    private const int DEFAULT_BORDER_SIZE = 2;
    /// <summary>
    /// Lower bound for the chunk width reported by IProgressBarRenderer.ChunkSize. A skin chunk
    /// size below it is replaced by it before the spacing is added.
    /// </summary>
    private const int DEFAULT_PROGRESS_CHUNKSIZE = 6;
    /// <summary>
    /// The horizontal scroll bar thumb decoration is drawn only when its image is narrower than the
    /// thumb minus this margin and shorter than the thumb minus the Y margin below. Thumbs too
    /// small to hold it stay plain.
    /// </summary>
    private const int HSCROLLBAR_GRIPPER_XMARGIN  = 8;
    private const int HSCROLLBAR_GRIPPER_YMARGIN  = 4;
    /// <summary>
    /// The vertical pair mirrors the horizontal one: it needs less room across the thumb and more
    /// along it, matching the thumb's long axis.
    /// </summary>
    private const int VSCROLLBAR_GRIPPER_XMARGIN	= 4;
    private const int VSCROLLBAR_GRIPPER_YMARGIN  = 8;
    private const int MAX_HEADER_STATES = 5;
    private const int MAX_BUTTON_STATES = 5;
    private const int MAX_CHECKBOX_STATES = 5;
    private const int MAX_RADIOBUTTON_STATES = 5;
    private const int MAX_COMBOBOX_STATES = 5;
    /// <summary>
    /// Upper bound, in pixels, on each side of a rectangle IUXThemeRenderer.DrawThemeBackground
    /// will paint. Larger or empty requests are refused before any surface is touched.
    /// </summary>
    private const int MAX_RECT_SIZE = 3072;

    //******************************************************************

    private ToolStripRenderer _toolStripRenderer;
    /// <summary>
    /// Every member reads its parts, metrics and fonts through this reference. FlipTabSkin also
    /// writes into its parts, so those changes are seen by every later call.
    /// </summary>
    private VisualStyleSkin _skin;
    /// <summary>
    /// Scratch surface shared by all native entry points. Each of them attaches it to the caller's
    /// device context and detaches it before returning, so one such call must finish before another
    /// uses the surface.
    /// </summary>
    private GDISurface _surface;
    /// <summary>
    /// Second scratch surface, handed out only through GetDoubleBuffer. No drawing member here uses
    /// it.
    /// </summary>
    private GDISurface _doubleBuffer;
    private bool _disposed;
    /// <summary>
    /// Read only by IToolStripRenderer.FlatMenus. IMenuRenderer.FlatMenus reports the skin metrics'
    /// own flag instead, so the two can disagree.
    /// </summary>
    private bool _flatMenus;
    /// <summary>
    /// When set, a font the caller left null becomes the default control font and the skin part's
    /// font is skipped. A font the caller supplied is used either way.
    /// </summary>
    private bool _useSystemFonts;
    private bool _enableTextShadow;
    /// <summary>
    /// Stored and reported through IRendererContext.EraseControlBackground only. No drawing member
    /// in this class reads it.
    /// </summary>
    private bool _eraseControlBkgrd;
    /// <summary>
    /// Selects how check box and radio button buttons are painted: as full skin buttons mapped from
    /// their state when true, or as plain 3D borders when false.
    /// </summary>
    private bool _enableToggleButtons;
    private bool _enableVisualStyles;
    private bool _enableFlatStyles;
    private bool _overrideControlColors;
    private bool _overrideControlFonts;
    private bool _eraseClippedControls;
    private bool _showMDIMenu;
    private bool _showFocusCues;
    private bool _enableAeroOpt;
    private bool _enableAeroTrans;
    /// <summary>
    /// Set once the bottom tab parts have been generated from the top ones. It keeps FlipTabSkin
    /// from cloning and flipping the images again on every bottom-aligned draw.
    /// </summary>
    private bool _tabFlipped;

    //******************************************************************

    public SkinRenderer(VisualStyleSkin skin)
    {
      // The skin is held by reference; nothing is loaded or validated here. A null skin only fails
      // later, on the first member that reads it.
      _skin = skin;

      // Default options: skin fonts over system fonts, text shadows on, toggle-style buttons,
      // colour overriding on, focus cues shown, and the Aero and MDI menu flags on. Callers change
      // them through the write-only properties at the end of the class.
      _flatMenus = false;
      _useSystemFonts = false;
      _enableTextShadow = true;
      _eraseControlBkgrd = false;
      _overrideControlColors = true;
      _overrideControlFonts = false;
      _enableToggleButtons = true;
      _enableFlatStyles = false;
      _showMDIMenu = true;
      _showFocusCues = true;
      _enableVisualStyles = true;
      _eraseClippedControls = true;
      _enableAeroOpt = true;
      _enableAeroTrans = true;

      // Both surfaces start at 32 by 32. GetSurface(Size) and GetDoubleBuffer(Size) resize them on
      // demand, while the parameterless getters keep whatever size was last set.
      _surface = new GDISurface(new System.Drawing.Size(32, 32));
      _doubleBuffer = new GDISurface(new System.Drawing.Size(32, 32));
    }

    //******************************************************************

    ~SkinRenderer()
    {
      // Dispose(false) does nothing, because its body requires disposing to be true. The surfaces
      // are therefore released only through an explicit Dispose call.
      Dispose(false);
    }

    //******************************************************************
    #region IDisposable Members
    //******************************************************************

    public void Dispose()
    {
      Dispose(true);
      // The explicit dispose has already freed the surfaces, so the finalizer would have nothing
      // left to do.
      GC.SuppressFinalize(this);
    }

    //******************************************************************

    internal void Dispose(bool disposing)
    {
      // The _disposed check makes a second Dispose call a no-op instead of disposing the surfaces
      // twice.
      if (disposing && !_disposed)
      {
        if (_surface != null)
          _surface.Dispose();
        if (_doubleBuffer != null)
          _doubleBuffer.Dispose();

        // Once _skin is null, every drawing member or property that reads the skin throws
        // NullReferenceException. IRendererContext.IsDisposed lets callers check first.
        _skin = null;
        _surface = null;
        _doubleBuffer = null;
        _toolStripRenderer = null;

        _disposed = true;
      }
    }

    //******************************************************************
    #endregion
    //******************************************************************
    #region IButtonRenderer Members
    //******************************************************************

    void IButtonRenderer.DrawButton(GDISurface surface, RectangleX bounds, ButtonStates state)
    {
      // The ButtonStates value is passed straight through as the part's state index, so the order
      // of the enum decides which skin state each value paints.
      VisualStyleRenderer.DrawBackground(surface, _skin.Button.Element, bounds, (int)state);
    }

    //******************************************************************

    void IButtonRenderer.DrawText(GDISurface surface, string text, RectangleX bounds, GDIFont font, uint format, GDIColor color, ButtonStates state)
    {
      VisualStylePart part = _skin.Button.Element;

      // Only ButtonStates.Disabled counts as disabled. GetButtonTextColor then prefers the part's
      // disabled text colour and falls back to the skin's gray text.
      GDIColor textColor = GetButtonTextColor(
        part, color, state == ButtonStates.Disabled
      );

      // Font resolution: a caller-supplied font always wins. With system fonts on, a null font
      // becomes the default control font; otherwise the button part's font is tried first, then
      // the default control font. The same chain repeats in the other DrawText and DrawImage
      // members.
      if (_useSystemFonts)
      {
        if (font == null)
          font = GDIFont.DefaultControlFont;
      }
      else
      {
        if (font == null)
        {
          font = part.Font;
          if (font == null)
            font = GDIFont.DefaultControlFont;
        }
      }

      // The shadow flag is passed on, so text shadows follow the renderer-wide option. The colour
      // is the one resolved above, not the caller's raw colour.
      VisualStyleRenderer.DrawText(surface, part, bounds, font, text, format,
        _enableTextShadow, textColor);
    }

    //******************************************************************

    uint IButtonRenderer.DrawImage(GDISurface surface, Image image, Rectangle bounds,
      ContentAlignment imageAlign, string text, GDIFont font, ContentAlignment textAlign,
      ref RectangleX textRect, TextImageRelation textImageRelation, bool enabled)
    {
      // The font is resolved exactly as DrawText does it, so text placed by SystemPaint here is
      // measured with the same font DrawText later paints with.
      VisualStylePart part = _skin.Button.Element;

      if (_useSystemFonts)
      {
        if (font == null)
          font = GDIFont.DefaultControlFont;
      }
      else
      {
        if (font == null)
        {
          font = part.Font;
          if (font == null)
            font = GDIFont.DefaultControlFont;
        }
      }

      // SystemPaint lays out image and text according to textImageRelation and writes the text
      // area back through textRect. The uint result is returned to the caller unchanged.
      return SystemPaint.DrawTextImageRelation(surface, image, bounds,
        imageAlign, text, font, textAlign,
        ref textRect, textImageRelation, enabled);
    }

    //******************************************************************

    void IButtonRenderer.DrawFocusRectangle(GDISurface surface, string text, RectangleX bounds,
      GDIFont font, uint format)
    {
      // Unlike DrawText, only the system-font path fills in a missing font here. With skin fonts
      // the caller's value is passed on as given.
      if (_useSystemFonts)
      {
        if (font == null)
          font = GDIFont.DefaultControlFont;
      }

      // With focus cues turned off, the method paints nothing, even for a focused control.
      if (_showFocusCues)
        VisualStyleRenderer.DrawButtonFocus(surface, _skin.Button.Element, bounds,
          text, font, format);
    }

    //******************************************************************

    bool IButtonRenderer.IsTransparent
    {
      // Reports the skin button part's flag so callers can decide whether the parent background
      // must show through before the button is drawn.
      get { return _skin.Button.Element.Transparent; }
    }

    //******************************************************************
    #endregion
    //******************************************************************
    #region ICheckBoxRenderer Members
    //******************************************************************

    void ICheckBoxRenderer.DrawCheckBox(GDISurface surface, RectangleX bounds,
      ContentAlignment alignment, CheckBoxStates state)
    {
      // The check mark image is positioned inside bounds by alignment, and the CheckBoxStates
      // value selects its state image.
      VisualStyleRenderer.DrawBackground(surface, _skin.CheckBox.Element,
        bounds, alignment, (int)state);
    }

    //******************************************************************

    void ICheckBoxRenderer.DrawFocusRectangle(GDISurface surface, string text, RectangleX bounds,
      GDIFont font, uint format)
    {
      if (_useSystemFonts)
      {
        if (font == null)
          font = GDIFont.DefaultControlFont;
      }

      if (_showFocusCues)
        VisualStyleRenderer.DrawFocus(surface, _skin.CheckBox.Element, bounds,
          text, font, format, CHECKBOX_FOCUS_MARGIN);
    }

    //******************************************************************

    void ICheckBoxRenderer.DrawButton(GDISurface surface, RectangleX bounds, CheckBoxStates state)
    {
      // Without toggle buttons, only a raised or sunken 3D edge is drawn. Every checked state,
      // plus pressed unchecked and pressed mixed, is sunken; all others, including MixedNormal and
      // MixedHot, are raised.
      if (_enableToggleButtons == false)
      {
        switch (state)
        {
          case CheckBoxStates.CheckedNormal:
          case CheckBoxStates.CheckedHot:
          case CheckBoxStates.CheckedPressed:
          case CheckBoxStates.CheckedDisabled:
          case CheckBoxStates.MixedPressed:
          case CheckBoxStates.UnCheckedPressed:
            surface.DrawBorder(bounds, SystemBorders.PressedButton,
              _skin.Metrics.Edge3DColors);
            break;
          default:
            surface.DrawBorder(bounds, SystemBorders.NormalButton,
              _skin.Metrics.Edge3DColors);
            break;
        }
      }
      else
      {
        // With toggle buttons, the check box state folds onto the four button states. Unchecked
        // normal and unchecked pressed both draw as Normal, every checked or mixed non-disabled
        // state draws as Pressed, and the remaining disabled states draw as Disabled.
        switch (state)
        {
          case CheckBoxStates.UnCheckedNormal:
          case CheckBoxStates.UnCheckedPressed:
            ((IButtonRenderer)this).DrawButton(surface, bounds, ButtonStates.Normal);
            break;
          case CheckBoxStates.UnCheckedHot:
            ((IButtonRenderer)this).DrawButton(surface, bounds, ButtonStates.Hot);
            break;
          case CheckBoxStates.CheckedNormal:
          case CheckBoxStates.CheckedHot:
          case CheckBoxStates.CheckedPressed:
          case CheckBoxStates.MixedNormal:
          case CheckBoxStates.MixedHot:
          case CheckBoxStates.MixedPressed:
            ((IButtonRenderer)this).DrawButton(surface, bounds, ButtonStates.Pressed);
            break;
          default:
            ((IButtonRenderer)this).DrawButton(surface, bounds, ButtonStates.Disabled);
            break;
        }
      }
    }

    //******************************************************************

    void ICheckBoxRenderer.DrawText(GDISurface surface, string text, RectangleX bounds,
      GDIFont font, uint format, GDIColor color, CheckBoxStates state)
    {
      VisualStylePart part = _skin.CheckBox.Element;

      // Any of the three disabled check states (unchecked, checked or mixed) selects the disabled
      // text colour.
      GDIColor textColor = GetButtonTextColor(
        part, color, 
        (state == CheckBoxStates.UnCheckedDisabled ||
         state == CheckBoxStates.CheckedDisabled ||
         state == CheckBoxStates.MixedDisabled)
        );

      if (_useSystemFonts)
      {
        if (font == null)
          font = GDIFont.DefaultControlFont;
      }
      else
      {
        if (font == null)
        {
          font = part.Font;
          if (font == null)
            font = GDIFont.DefaultControlFont;
        }
      }

      VisualStyleRenderer.DrawText(surface, part, bounds, font, text, format,
        _enableTextShadow, textColor);
    }

    //******************************************************************

    uint ICheckBoxRenderer.DrawImage(GDISurface surface, Image image, Rectangle bounds,
      ContentAlignment imageAlign, string text, GDIFont font, ContentAlignment textAlign,
      ref RectangleX textRect, TextImageRelation textImageRelation, bool enabled)
    {
      VisualStylePart part = _skin.CheckBox.Element;

      if (_useSystemFonts)
      {
        if (font == null)
          font = GDIFont.DefaultControlFont;
      }
      else
      {
        if (font == null)
        {
          font = part.Font;
          if (font == null)
            font = GDIFont.DefaultControlFont;
        }
      }

      return SystemPaint.DrawTextImageRelation(surface, image, bounds,
        imageAlign, text, font, textAlign,
        ref textRect, textImageRelation, enabled);
    }

    //******************************************************************

    Size ICheckBoxRenderer.ButtonSize
    {
      get
      {
        // The button area is at least the menu check size on each side. For example, a 13 by 13
        // check image with a menu check size of 15 yields 15 by 15, while a 20 by 12 image yields
        // 20 by 15.
        RectangleX rect = VisualStyleRenderer.GetImageRectangle(_skin.CheckBox.Element);
        int width = Math.Max(_skin.Metrics.MenuCheckSize, rect.Width);
        int height = Math.Max(_skin.Metrics.MenuCheckSize, rect.Height);
        return new Size(width, height);
      }
    }

    //******************************************************************
    #endregion
    //******************************************************************
    #region IRadioButtonRenderer Members
    //******************************************************************

    void IRadioButtonRenderer.DrawRadioButton(GDISurface surface, RectangleX bounds,
      ContentAlignment alignment, RadioButtonStates state)
    {
      // Mirrors the check box path: the radio part's image is aligned inside bounds, and the state
      // value picks the image.
      VisualStyleRenderer.DrawBackground(surface, _skin.RadioButton.Element,
        bounds, alignment, (int)state);
    }

    //******************************************************************

    void IRadioButtonRenderer.DrawFocusRectangle(GDISurface surface, string text,
      RectangleX bounds, GDIFont font, uint format)
    {
      if (_useSystemFonts)
      {
        if (font == null)
          font = GDIFont.DefaultControlFont;
      }

      if (_showFocusCues)
        VisualStyleRenderer.DrawFocus(surface, _skin.RadioButton.Element,
          bounds, text, font, format, RADIOBUTTON_FOCUS_MARGIN);
    }

    //******************************************************************

    void IRadioButtonRenderer.DrawButton(GDISurface surface, RectangleX bounds, RadioButtonStates state)
    {
      // Sunken for checked states and pressed unchecked, raised for everything else. Unchecked
      // disabled is listed only to make that explicit.
      if (_enableToggleButtons == false)
      {
        switch (state)
        {
          case RadioButtonStates.CheckedNormal:
          case RadioButtonStates.CheckedHot:
          case RadioButtonStates.CheckedPressed:
          case RadioButtonStates.CheckedDisabled:
          case RadioButtonStates.UnCheckedPressed:
            surface.DrawBorder(bounds, SystemBorders.PressedButton,
              _skin.Metrics.Edge3DColors);
            break;
          case RadioButtonStates.UnCheckedDisabled:
          default:
            surface.DrawBorder(bounds, SystemBorders.NormalButton,
              _skin.Metrics.Edge3DColors);
            break;
        }
      }
      else
      {
        // Checked normal, hot and pressed draw as a pressed button. Unchecked pressed draws as
        // Normal rather than Pressed. Both disabled states reach the default branch and draw as
        // Disabled.
        switch (state)
        {
          case RadioButtonStates.UnCheckedNormal:
          case RadioButtonStates.UnCheckedPressed:
            ((IButtonRenderer)this).DrawButton(surface, bounds, ButtonStates.Normal);
            break;
          case RadioButtonStates.UnCheckedHot:
            ((IButtonRenderer)this).DrawButton(surface, bounds, ButtonStates.Hot);
            break;
          case RadioButtonStates.CheckedNormal:
          case RadioButtonStates.CheckedHot:
          case RadioButtonStates.CheckedPressed:
            ((IButtonRenderer)this).DrawButton(surface, bounds, ButtonStates.Pressed);
            break;
          default:
            ((IButtonRenderer)this).DrawButton(surface, bounds, ButtonStates.Disabled);
            break;
        }
      }
    }

    //******************************************************************

    void IRadioButtonRenderer.DrawText(GDISurface surface, string text, RectangleX bounds,
      GDIFont font, uint format, GDIColor color, RadioButtonStates state)
    {
      VisualStylePart part = _skin.RadioButton.Element;

      // The check box members pass the disabled test inline; here it is spelled out, but
      // GetButtonTextColor receives the same kind of flag.
      GDIColor textColor;
      if (state == RadioButtonStates.CheckedDisabled ||
          state == RadioButtonStates.UnCheckedDisabled)
      {
        textColor = GetButtonTextColor(part, color, true);
      }
      else
      {
        textColor = GetButtonTextColor(part, color, false);
      }

      if (_useSystemFonts)
      {
        if (font == null)
          font = GDIFont.DefaultControlFont;
      }
      else
      {
        if (font == null)
        {
          font = part.Font;
          if (font == null)
            font = GDIFont.DefaultControlFont;
        }
      }

      VisualStyleRenderer.DrawText(surface, part, bounds, font, text, format,
        _enableTextShadow, textColor);
    }

    //******************************************************************

    uint IRadioButtonRenderer.DrawImage(GDISurface surface, Image image, Rectangle bounds,
      ContentAlignment imageAlign, string text, GDIFont font, ContentAlignment textAlign,
      ref RectangleX textRect, TextImageRelation textImageRelation, bool enabled)
    {
      VisualStylePart part = _skin.RadioButton.Element;

      if (_useSystemFonts)
      {
        if (font == null)
          font = GDIFont.DefaultControlFont;
      }
      else
      {
        if (font == null)
        {
          font = part.Font;
          if (font == null)
            font = GDIFont.DefaultControlFont;
        }
      }

      return SystemPaint.DrawTextImageRelation(surface, image, bounds, imageAlign,
        text, font, textAlign, ref textRect, textImageRelation, enabled);
    }

    //******************************************************************

    GDIBrush IRadioButtonRenderer.BkgrdBrush
    {
      // Radio buttons share the skin's general background brush rather than a brush of their own
      // part.
      get { return _skin.Metrics.BkgrdBrush; }
    }

    //******************************************************************

    Size IRadioButtonRenderer.ButtonSize
    {
      get
      {
        RectangleX rect = VisualStyleRenderer.GetImageRectangle(_skin.RadioButton.Element);
        int width = Math.Max(_skin.Metrics.MenuCheckSize, rect.Width);
        int height = Math.Max(_skin.Metrics.MenuCheckSize, rect.Height);
        return new Size(width, height);
      }
    }

    //******************************************************************
    #endregion
    //******************************************************************
    #region IGroupBoxRenderer Members
    //******************************************************************

    void IGroupBoxRenderer.DrawGroupBox(GDISurface surface, string text, RectangleX bounds,
      GDIFont font, uint format, GDIColor color, GroupBoxStates state, GDIBrush bkgrdBrush)
    {
      // The group box part supplies the frame image, the caption font fallback and the caption
      // colours.
      VisualStylePart part = _skin.GroupBox.Element;

      if (_useSystemFonts)
      {
        if (font == null)
          font = GDIFont.DefaultControlFont;
      }
      else
      {
        if (font == null)
        {
          font = part.Font;
          if (font == null)
            font = GDIFont.DefaultControlFont;
        }
      }

			// The font is selected into the surface's device context so GetTextMetricsW describes
			// the caption font. Its height then sets where the frame's top edge runs.
			NativeMethods.TEXTMETRIC tm = new NativeMethods.TEXTMETRIC();
			NativeMethods.SelectObject(surface.Handle, font.Handle);
			NativeMethods.GetTextMetricsW(surface.Handle, ref tm);

			RectangleX borderRect = bounds;
      // The frame starts half a text line down, so its top edge runs through the middle of the
      // caption. With tmHeight 16 and bounds.Top 0, the frame's top is at 8.
      borderRect.Top += (tm.tmHeight / 2);
      // The bottom edge is pulled in by DEFAULT_BORDER_SIZE, so the frame image ends 2 pixels
      // above bounds.Bottom.
      borderRect.Bottom -= DEFAULT_BORDER_SIZE;

      // A null caption skips measuring, clipping and text drawing and paints only the frame. An
      // empty but non-null string still takes the captioned path.
      if (text != null)
			{
				RectangleX textRect = new RectangleX(
					bounds.Left + GROUPBOX_TEXT_MARGIN, 
					bounds.Top, bounds.Right - GROUPBOX_TEXT_MARGIN, bounds.Bottom
          );

				// MeasureText returns the rectangle the caption actually occupies. That rectangle
				// is both cut out of the frame and used for the height of the background strip.
				RectangleX measuredTextRect = surface.MeasureText(text, textRect, font, format);

        // When a background brush is given, a strip as wide as the box and as tall as the caption
        // plus 4 pixels is filled first. This clears whatever lay under the caption area before
        // the frame and text are painted.
        if (bkgrdBrush != null)
        {
          surface.FillRectangle(
            new RectangleX(bounds.Width, measuredTextRect.Height + DEFAULT_BORDER_SIZE * 2), 
            bkgrdBrush
            );
        }

				// The region is the whole box minus the measured caption, so the frame line is not
				// drawn behind the caption text.
				IntPtr hClipRgn = CreateClipRegion(bounds, measuredTextRect);

        surface.SelectClip(hClipRgn);
        VisualStyleRenderer.DrawBackground(surface, part, borderRect, (int)state);
				// The clip is reset before the region is deleted, so the surface never keeps a
				// deleted region selected. It also lets the caption below draw unclipped.
				surface.ResetClip();
				
        NativeMethods.DeleteObject(hClipRgn);

				GDIColor textColor;

        if (state == GroupBoxStates.Disabled)
        {
          textColor = GetButtonTextColor(part, color, true);
        }
        else
        {   
        textColor = GetButtonTextColor(part, color, false);
        }

        // The text is drawn into the unmeasured inset rectangle rather than the measured one. The
        // format flags therefore decide where inside the 9-pixel insets the caption lands.
        VisualStyleRenderer.DrawText(surface, part, textRect, font, text,
          format, _enableTextShadow, textColor);
      }
      else
      {
        VisualStyleRenderer.DrawBackground(surface, part, borderRect, (int)state);
      }
    }

    //******************************************************************

    void IGroupBoxRenderer.DrawBackground(GDISurface surface, RectangleX bounds, GroupBoxStates state)
    {
      VisualStyleRenderer.DrawBackground(surface, _skin.GroupBox.Element, bounds, (int)state);
    }

    //******************************************************************

    bool IGroupBoxRenderer.IsTransparent
    {
      get { return _skin.GroupBox.Element.Transparent; }
    }

    //******************************************************************
    #endregion
    //******************************************************************
    #region ILabelRenderer Members
    //******************************************************************

    void ILabelRenderer.DrawBorder(GDISurface surface, RectangleX bounds, BorderStyle style, 
			LabelStates state)
    {
      // BorderStyle.None, and any other value, draws nothing. FixedSingle uses the skin's
      // single-line colour and Fixed3D the sunken client edge with the skin's 3D colours.
      if (style == BorderStyle.FixedSingle)
      {
        surface.DrawRectangle(bounds, _skin.Metrics.FixedSingle);
      }
      else if (style == BorderStyle.Fixed3D)
      {
        surface.DrawBorder(bounds, SystemBorders.ClientEdge,
          _skin.Metrics.Edge3DColors);
      }
    }

    //******************************************************************

    void ILabelRenderer.DrawText(GDISurface surface, string text, RectangleX bounds, GDIFont font,
      uint format, GDIColor color, LabelStates state)
    {
      VisualStylePart part = _skin.Label.Element;

			GDIColor textColor;

			// Label colour order: a disabled label takes the part's disabled colour or gray text.
			// An empty, WindowText or ControlText colour takes the part's text colour or the
			// skin's window text. Other system colours are remapped through the skin, and any
			// other colour is used as given.
			if (state == LabelStates.Disabled)
      {
        if (part.DisabledTextColor.IsEmpty)
          textColor = _skin.Metrics.GrayText;
        else
          textColor = part.DisabledTextColor;
      }
			else if (color.IsEmpty || color.ColorIndex == KnownColor.WindowText ||
				color.ColorIndex == KnownColor.ControlText)
			{
        if (part.TextColor.IsEmpty)
          textColor = _skin.Metrics.WindowText;
        else
          textColor = part.TextColor;
			}
			else if (color.IsSystemColor)
      {
				// A system colour the caller set on the control is replaced by the skin's version
				// of that same colour, so labels follow the skin even when not left at their
				// defaults.
				textColor = _skin.Metrics.GetSystemColor(color.ColorIndex);
      }
			else
      {
				textColor = color;
      }

      if (_useSystemFonts)
      {
        if (font == null)
          font = GDIFont.DefaultControlFont;
      }
      else
      {
        if (font == null)
        {
          font = part.Font;
          if (font == null)
            font = GDIFont.DefaultControlFont;
        }
			}

      VisualStyleRenderer.DrawText(surface, part, bounds, font, text,
        format, _enableTextShadow, textColor);
    }

    //******************************************************************
    #endregion
    //******************************************************************
    #region ILinkLabelRenderer Members
    //******************************************************************

    GDIColor ILinkLabelRenderer.BackColor
    {
      // Link labels take the skin's button face as their background colour.
      get { return _skin.Metrics.ButtonFace; }
    }

    //******************************************************************
    #endregion
    //******************************************************************
    #region IStaticRenderer Members
    //******************************************************************

    GDIColor IStaticRenderer.TextColor
    {
      get { return _skin.Metrics.WindowText; }
    }

    //******************************************************************

    GDIColor IStaticRenderer.BackColor
    {
      get { return _skin.Metrics.ButtonFace; }
    }

    //******************************************************************

    GDIBrush IStaticRenderer.BkgrdBrush
    {
      get { return _skin.Metrics.BkgrdBrush; }
    }

    //******************************************************************
    #endregion
    //******************************************************************
    #region IListBoxRenderer Members
    //******************************************************************

    void IListBoxRenderer.DrawBorder(GDISurface surface, RectangleX bounds, ListBoxStates state)
    {
      // List box borders are the list box part's background painted over the full bounds. The
      // inner area is expected to be covered by the control itself.
      VisualStyleRenderer.DrawBackground(surface, _skin.ListBox.Element, bounds, (int)state);
    }

    //******************************************************************

    GDIColor IListBoxRenderer.TextColor
    {
      get { return GetWindowTextColor(_skin.ListBox.Element); }
    }

    //******************************************************************

		GDIColor IListBoxRenderer.BackColor
    {
			get { return GetWindowBackColor(_skin.ListBox.Element, false); }
    }

    //******************************************************************

    GDIColor IListBoxRenderer.DisabledBackColor
    {
			get { return GetWindowBackColor(_skin.ListBox.Element, true); }
    }

    //******************************************************************

    GDIBrush IListBoxRenderer.BkgrdBrush
    {
			// The brush comes from the list box part if it defines one, otherwise from the skin's
			// window brush; see GetWindowBkgrdBrush.
			get { return GetWindowBkgrdBrush(_skin.ListBox.Element, false); }
    }

    //******************************************************************

    GDIBrush IListBoxRenderer.DisabledBkgrdBrush
    {
			get { return GetWindowBkgrdBrush(_skin.ListBox.Element, true); }
    }

    //******************************************************************

    int IListBoxRenderer.BorderSize
    {
      get
      {
        // Border width follows the background type. A BorderFill part reports its border size plus
        // one (a 1-pixel border gives 2), an image-based Valid part reports 2, and any other type
        // reports 1.
        if (_skin.ListBox.Element.BgType == BkgrdType.BorderFill)
          return _skin.ListBox.Element.BorderSize + 1;
        else if (_skin.ListBox.Element.BgType == BkgrdType.Valid)
          return DEFAULT_BORDER_SIZE;
        else
          return 1;
      }
    }

    //******************************************************************
    #endregion
    //******************************************************************
    #region IListViewRenderer Members
    //******************************************************************

    void IListViewRenderer.DrawBorder(GDISurface surface, RectangleX bounds, ListViewStates state)
    {
      VisualStyleRenderer.DrawBackground(surface, _skin.ListView.Element, bounds, (int)state);
    }

    //******************************************************************

    int IListViewRenderer.BorderSize
    {
      get
      {
        if (_skin.ListView.Element.BgType == BkgrdType.BorderFill)
          return _skin.ListView.Element.BorderSize + 1;
        else if (_skin.ListView.Element.BgType == BkgrdType.Valid)
          return DEFAULT_BORDER_SIZE;
        else
          return 1;
      }
    }

    //******************************************************************

    GDIColor IListViewRenderer.TextColor
    {
      get { return GetWindowTextColor(_skin.ListView.Element); }
    }

    //******************************************************************

		GDIColor IListViewRenderer.BackColor
    {
			get { return GetWindowBackColor(_skin.ListView.Element, false); }
    }

    //******************************************************************
    #endregion
    //******************************************************************
    #region ITreeViewRenderer Members
    //******************************************************************

    void ITreeViewRenderer.DrawBorder(GDISurface surface, RectangleX bounds, TreeViewStates state)
    {
      VisualStyleRenderer.DrawBackground(surface, _skin.TreeView.Element, bounds, (int)state);
    }

    //******************************************************************

    void ITreeViewRenderer.DrawGlyph(GDISurface surface, RectangleX bounds,
      TreeViewGlyphStates state)
    {
      // The tree view expand glyph uses the part at index 1 twice, once for the background and
      // once for the glyph image, both with the same state index.
      VisualStyleRenderer.DrawBackground(surface, _skin.TreeView.Parts[1], bounds, (int)state);
      VisualStyleRenderer.DrawGlyph(surface, _skin.TreeView.Parts[1], bounds, (int)state);
    }

    //******************************************************************

    GDIColor ITreeViewRenderer.TextColor
    {
      get { return GetWindowTextColor(_skin.TreeView.Element); }
    }

    //******************************************************************

		GDIColor ITreeViewRenderer.BackColor
    {
			get { return GetWindowBackColor(_skin.TreeView.Element, false); }
    }

    //******************************************************************

    int ITreeViewRenderer.BorderSize
    {
      get
      {
        if (_skin.TreeView.Element.BgType == BkgrdType.BorderFill)
          return _skin.TreeView.Element.BorderSize + 1;
        else if (_skin.TreeView.Element.BgType == BkgrdType.Valid)
          return DEFAULT_BORDER_SIZE;
        else
          return 1;
      }
    }

    //******************************************************************
    #endregion
    //******************************************************************
    #region IPictureBoxRenderer Members
    //******************************************************************

    void IPictureBoxRenderer.DrawBorder(GDISurface surface, RectangleX bounds, BorderStyle style,
      PictureBoxStates state)
    {
      if (style == BorderStyle.FixedSingle)
      {
        surface.DrawRectangle(bounds, _skin.Metrics.FixedSingle);
      }
      else if (style == BorderStyle.Fixed3D)
      {
        surface.DrawBorder(bounds, SystemBorders.ClientEdge,
          _skin.Metrics.Edge3DColors);
      }
    }

    //******************************************************************

    void IPictureBoxRenderer.EraseBackground(GDISurface surface, RectangleX bounds, RectangleX clip)
    {
			// Only the clip rectangle is filled; bounds is not used. Painting stays limited to the
			// area the caller is actually repainting.
			surface.FillRectangle(clip, _skin.Metrics.BkgrdBrush);
    }

    //******************************************************************

		GDIBrush IPictureBoxRenderer.BkgrdBrush
    {
      get { return _skin.Metrics.BkgrdBrush; }
    }

    //******************************************************************
    #endregion
    #region IHeaderRenderer Members
    //******************************************************************

    void IHeaderRenderer.DrawBackground(GDISurface surface, RectangleX bounds)
    {
      // The header bar background always uses state 0 of the header element, whatever the
      // control's state.
      VisualStyleRenderer.DrawBackground(surface, _skin.Header.Element, bounds, 0);
    }

    //******************************************************************

    void IHeaderRenderer.DrawHeaderItem(GDISurface surface, RectangleX bounds, HeaderParts part,
      HeaderItemStates state)
    {
      // HeaderParts is used directly as an index into the header's part list, so the enum's order
      // must match the order of the skin's header parts.
      VisualStyleRenderer.DrawBackground(surface, _skin.Header.Parts[(int)part],
        bounds, (int)state);
    }

    //******************************************************************

    void IHeaderRenderer.DrawText(GDISurface surface, string text, RectangleX bounds,
      GDIFont font, uint format, HeaderItemStates state)
    {
      if (_useSystemFonts)
      {
        if (font == null)
          font = GDIFont.DefaultControlFont;
      }

      // No explicit colour is passed. The empty colour and the skin's button text colour are both
      // handed on, and VisualStyleRenderer.DrawText chooses between them.
      VisualStyleRenderer.DrawText(surface, _skin.Header.Element, bounds, font, text, format,
        _enableTextShadow, GDIColor.Empty , _skin.Metrics.BtnText);
    }

    //******************************************************************

    void IHeaderRenderer.DrawHeaderArrow(GDISurface surface, RectangleX bounds,
      HeaderParts part, HeaderSortArrowStates state)
    {
      VisualStyleRenderer.DrawBackground(surface, _skin.Header.Parts[(int)part], bounds, (int)state);
    }

    //******************************************************************
    #endregion
    //******************************************************************
    #region ITextBoxRenderer Members
    //******************************************************************

    void ITextBoxRenderer.DrawBorder(GDISurface surface, RectangleX bounds, TextBoxStates state)
    {
      // Text boxes, rich text boxes and up-down borders all draw the same Edit element, so they
      // share one look.
      VisualStyleRenderer.DrawBackground(surface, _skin.Edit.Element, bounds, (int)state);
    }

    //******************************************************************

    GDIColor ITextBoxRenderer.TextColor
    {
      get { return GetWindowTextColor(_skin.Edit.Element); }
    }

    //******************************************************************

		GDIColor ITextBoxRenderer.BackColor
    {
			get { return GetWindowBackColor(_skin.Edit.Element, false); }
    }

    //******************************************************************

    GDIColor ITextBoxRenderer.DisabledBackColor
    {
			get { return GetWindowBackColor(_skin.Edit.Element, true); }
    }

    //******************************************************************

    GDIBrush ITextBoxRenderer.BkgrdBrush
    {
			get { return GetWindowBkgrdBrush(_skin.Edit.Element, false); }
    }

    //******************************************************************

    GDIBrush ITextBoxRenderer.DisabledBkgrdBrush
    {
			get { return GetWindowBkgrdBrush(_skin.Edit.Element, true); }
    }

    //******************************************************************

    int ITextBoxRenderer.BorderSize
    {
      get
      {
      	// Same rule as the list box: BorderFill gives border size plus one, Valid gives 2,
      	// anything else gives 1.
      	if (_skin.Edit.Element.BgType == BkgrdType.BorderFill)
          return _skin.Edit.Element.BorderSize + 1;
				else if (_skin.Edit.Element.BgType == BkgrdType.Valid)
					return DEFAULT_BORDER_SIZE;
				else
          return 1;
      }
    }

    //******************************************************************
    #endregion
    #region IComboBoxRenderer Members
    //******************************************************************

    void IComboBoxRenderer.DrawComboBox(GDISurface surface, RectangleX bounds, ComboBoxStates state)
    {
      VisualStylePart part;

      // Hot and Disabled each have their own combo box part at indexes 1 and 2. A part set to
      // BorderFill with zero border size counts as not configured and falls back to the main
      // element.
      if (state == ComboBoxStates.Hot)
      {
        part = _skin.ComboBox.Parts[1];
        if (part.BgType == BkgrdType.BorderFill && part.BorderSize == 0)
          part = _skin.ComboBox.Element;
      }
      else if (state == ComboBoxStates.Disabled)
      {
        part = _skin.ComboBox.Parts[2];
        if (part.BgType == BkgrdType.BorderFill && part.BorderSize == 0)
          part = _skin.ComboBox.Element;
      }
      else
      {
        part = _skin.ComboBox.Element;
      }

      // A part the skin marks as not valid also falls back to the main element, whichever state
      // chose it.
      if (part.IsValid == false)
        part = _skin.ComboBox.Element;

      // The state is expressed by which part was chosen, so the background is always drawn at
      // state index 0.
      VisualStyleRenderer.DrawBackground(surface, part, bounds, 0);
    }

    //******************************************************************

    void IComboBoxRenderer.DrawText(GDISurface surface, string text, RectangleX bounds,
      GDIFont font, GDIColor color, uint format, ComboBoxStates state)
    {
      VisualStylePart part = _skin.ComboBox.Element;

      if (_useSystemFonts)
      {
        if (font == null)
          font = GDIFont.DefaultControlFont;
      }
      else
      {
        if (font == null)
        {
          font = part.Font;
          if (font == null)
            font = GDIFont.DefaultControlFont;
        }
      }

      // Unlike the button members, the caller's colour goes straight to DrawText without being
      // remapped through the skin's system colours.
      VisualStyleRenderer.DrawText(surface, part, bounds, font, text, format,
        _enableTextShadow, color);
    }

    //******************************************************************

    void IComboBoxRenderer.DrawDropDownButton(GDISurface surface, RectangleX bounds,
      ComboBoxStates state)
    {
      VisualStylePart part = _skin.ComboBox.Element;
      // For BorderFill combo boxes, the drop-down button is pulled inside the frame on the top,
      // right and bottom. With BorderSize 1 and bounds from (100,0) to (117,21), it is drawn from
      // (100,1) to (116,20).
      if (part.BgType == BkgrdType.BorderFill)
      {
        bounds.Top += part.BorderSize;
        bounds.Right -= part.BorderSize;
        bounds.Bottom -= part.BorderSize;
      }

      // The drop-down button part (index 0) receives the combo state as its state index and then
      // has its arrow glyph drawn on top.
      VisualStyleRenderer.DrawBackground(surface, _skin.ComboBox.Parts[0], bounds, (int)state);
      VisualStyleRenderer.DrawGlyph(surface, _skin.ComboBox.Parts[0], bounds, (int)state);
    }

    //******************************************************************

    void IComboBoxRenderer.DrawFocusRectangle(GDISurface surface, RectangleX bounds)
    {
    }

    //******************************************************************

    int IComboBoxRenderer.ButtonWidth
    {
      get
      {
				// The width starts at the skin's scroll bar width and grows to fit the button
				// image. A vertical strip counts its full width; a horizontal strip of 4 images in
				// 68 pixels counts 17. The result is never smaller than the scroll bar width.
				int dropDownWidth = _skin.Metrics.ScrollBarWidth;
        VisualStylePart part = _skin.ComboBox.Parts[0];
        if (part.ImageFile != null)
        {
					if (part.ImageLayout == TelsaNex.VisualStyles.ImageLayout.Vertical)
						dropDownWidth = Math.Max(part.ImageFile.Width, _skin.Metrics.ScrollBarWidth);
					else if (part.ImageLayout == TelsaNex.VisualStyles.ImageLayout.Horizontal)
						dropDownWidth = Math.Max(part.ImageFile.Width / part.ImageCount,
							_skin.Metrics.ScrollBarWidth);
				}

				return dropDownWidth;
      }
    }

    //******************************************************************

    int IComboBoxRenderer.BorderSize
    {
      get
      {
        if (_skin.ComboBox.Element.BgType == BkgrdType.BorderFill)
          return _skin.ComboBox.Element.BorderSize + 1;
        else if (_skin.ComboBox.Element.BgType == BkgrdType.Valid)
          return DEFAULT_BORDER_SIZE;
        else
          return 1;
      }
    }

    //******************************************************************

    GDIColor IComboBoxRenderer.TextColor
    {
      get { return GetWindowTextColor(_skin.ComboBox.Element); }
    }

    //******************************************************************

    GDIColor IComboBoxRenderer.BackColor
    {
      get { return GetWindowBackColor(_skin.ComboBox.Element, false); }
    }

    //******************************************************************

    GDIColor IComboBoxRenderer.DisabledBackColor
    {
      get { return GetWindowBackColor(_skin.ComboBox.Element, true); }
    }

    //******************************************************************

    GDIBrush IComboBoxRenderer.BkgrdBrush
    {
      get { return GetWindowBkgrdBrush(_skin.ComboBox.Element, false); }
    }

    //******************************************************************

    GDIBrush IComboBoxRenderer.DisabledBkgrdBrush
    {
      get { return GetWindowBkgrdBrush(_skin.ComboBox.Element, true); }
    }

    //******************************************************************
    #endregion
    //******************************************************************
    #region IRichTextBoxRenderer Members
    //******************************************************************

    void IRichTextBoxRenderer.DrawBorder(GDISurface surface, RectangleX bounds, 
      RichTextBoxStates state)
    {
      // Rich text boxes reuse the Edit element for their border and colours, so they match plain
      // text boxes.
      VisualStyleRenderer.DrawBackground(surface, _skin.Edit.Element, bounds, (int)state);
    }

    //******************************************************************

    GDIColor IRichTextBoxRenderer.TextColor
    {
      get { return GetWindowTextColor(_skin.Edit.Element); }
    }

    //******************************************************************

    GDIColor IRichTextBoxRenderer.BackColor
    {
			get { return GetWindowBackColor(_skin.Edit.Element, false); }
    }

    //******************************************************************

    GDIColor IRichTextBoxRenderer.DisabledBackColor
    {
			get { return GetWindowBackColor(_skin.Edit.Element, true); }
    }

    //******************************************************************

    int IRichTextBoxRenderer.BorderSize
    {
      get
      {
        if (_skin.Edit.Element.BgType == BkgrdType.BorderFill)
          return _skin.Edit.Element.BorderSize + 1;
        else if (_skin.Edit.Element.BgType == BkgrdType.Valid)
          return DEFAULT_BORDER_SIZE;
        else
          return 1;
      }
    }

    //******************************************************************
    #endregion
    //******************************************************************
    #region IPanelRenderer Members
    //******************************************************************

    void IPanelRenderer.DrawBorder(GDISurface surface, RectangleX bounds,
      BorderStyle style, PanelStates state)
    {
      if (style == BorderStyle.FixedSingle)
      {
        surface.DrawRectangle(bounds, _skin.Metrics.FixedSingle);
      }
      else if (style == BorderStyle.Fixed3D)
      {
        surface.DrawBorder(bounds, SystemBorders.ClientEdge,
          _skin.Metrics.Edge3DColors);
      }
    }

    //******************************************************************

    void IPanelRenderer.EraseBackground(GDISurface surface, RectangleX bounds, RectangleX clip)
    {
			surface.FillRectangle(clip, _skin.Metrics.BkgrdBrush);
    }

    //******************************************************************

    GDIColor IPanelRenderer.BackColor
    {
      get { return _skin.Metrics.ButtonFace; }
    }

    //******************************************************************

    GDIBrush IPanelRenderer.BkgrdBrush
    {
      get { return _skin.Metrics.BkgrdBrush; }
    }

    //******************************************************************
    #endregion
    //******************************************************************
    #region IVScrollBarRenderer Members
    //******************************************************************

    void IVScrollBarRenderer.DrawScrollBar(GDISurface surface, RectangleX bounds, 
      ScrollBarPart part, ScrollBarStates state)
    {
      // A zero-width or zero-height request returns before any part lookup or image stretch is
      // attempted.
      if (bounds.Width == 0 || bounds.Height == 0)
        return;

      // The arrows shift their state index into their own group: up arrows keep 0 to 3 and down
      // arrows move to 4 to 7. This matches how GetScrollBarMetrics groups the vertical arrow
      // states. Tracks, thumb and gripper keep the raw state.
      int metricState = (int)state;

      if (part == ScrollBarPart.UpLeftArrow)
      {
        metricState += 0;
      }
      else if (part == ScrollBarPart.DownRightArrow)
      {
        metricState += 4;
      }

      // The ScrollBarPart value indexes the vertical scroll bar's part list directly. The same
      // index also picks the part whose glyph is drawn.
      VisualStylePart skinPart = _skin.VScrollBar.Parts[(int)part];

      VisualStyleRenderer.DrawBackground(surface, skinPart, bounds, metricState);
      VisualStyleRenderer.DrawGlyph(surface, skinPart, bounds, metricState);

      // The thumb gets an extra centred decoration from part 3, drawn with the same state index as
      // the thumb.
      if (part == ScrollBarPart.Thumb)
      {
      	VisualStylePart gripper = _skin.VScrollBar.Parts[(int)ScrollBarPart.Gripper];
        RectangleX gripperRect = VisualStyleRenderer.GetBackgroundRectangle(gripper);

        // The decoration must fit with room to spare. A vertical thumb 17 wide and 40 tall shows
        // an 8 by 8 decoration (8 < 13 and 8 < 32). At 12 tall it is skipped, because 8 < 4 fails.
        if (gripperRect.Width < bounds.Width - VSCROLLBAR_GRIPPER_XMARGIN &&
          gripperRect.Height < bounds.Height - VSCROLLBAR_GRIPPER_YMARGIN )
        {
          VisualStyleRenderer.DrawBackground(surface, gripper, bounds,
            ContentAlignment.MiddleCenter, metricState);
        }
      }
    }

    //******************************************************************

    void IVScrollBarRenderer.DrawFocusRectangle(GDISurface surface, RectangleX bounds)
    {
    }

    //******************************************************************

    int IVScrollBarRenderer.ScrollArrowHeight
    {
      get { return _skin.Metrics.ScrollBarHeight; }
    }

    //******************************************************************
    #endregion
    //******************************************************************
    #region IHScrollBarRenderer Members
    //******************************************************************

    void IHScrollBarRenderer.DrawScrollBar(GDISurface surface, RectangleX bounds, 
      ScrollBarPart part, ScrollBarStates state)
    {
      // Horizontal arrows use the next two groups: left arrows at 8 to 11 and right arrows at 12
      // to 15, after the vertical groups at 0 to 7.
      if (bounds.Width == 0 || bounds.Height == 0)
        return;

      int metricState = (int)state;

      if (part == ScrollBarPart.UpLeftArrow)
      {
        metricState += 8;
      }
      else if (part == ScrollBarPart.DownRightArrow)
      {
        metricState += 12;
      }

      VisualStylePart skinPart = _skin.HScrollBar.Parts[(int)part];

      VisualStyleRenderer.DrawBackground(surface, skinPart,
        bounds, metricState);
      VisualStyleRenderer.DrawGlyph(surface, skinPart, bounds, metricState);

      if (part == ScrollBarPart.Thumb)
      {
      	VisualStylePart gripper = _skin.HScrollBar.Parts[(int)ScrollBarPart.Gripper];
        RectangleX gripperRect = VisualStyleRenderer.GetBackgroundRectangle(gripper);

        if (gripperRect.Width < bounds.Width - HSCROLLBAR_GRIPPER_XMARGIN &&
          gripperRect.Height < bounds.Height - HSCROLLBAR_GRIPPER_YMARGIN )
        {
          VisualStyleRenderer.DrawBackground(surface, gripper, bounds,
            ContentAlignment.MiddleCenter, metricState);
        }
      }
    }

    //******************************************************************

    void IHScrollBarRenderer.DrawFocusRectangle(GDISurface surface, RectangleX bounds)
    {
    }

    //******************************************************************

    int IHScrollBarRenderer.ScrollArrowWidth
    {
      get { return _skin.Metrics.ScrollBarWidth; }
    }

    //******************************************************************
    #endregion
    //******************************************************************
    #region ITabControlRenderer Members
    //******************************************************************

    void ITabControlRenderer.DrawTab(GDISurface surface, RectangleX bounds, TabPart part,
      TabItemStates state, TabAlignment alignment)
    {
      // Bottom tabs use the flipped parts and reverse the state index. With five states numbered 0
      // to 4, state 0 becomes 4, 1 becomes 3, and 2 stays 2.
      if (alignment == TabAlignment.Bottom)
      {
        part = FlipTabSkin(part);
        state = (TabItemStates)(4 - (int)state);
      }

      // TabPart indexes the tab part list directly, so top and bottom tab parts must occupy the
      // slots that FlipTabSkin writes into.
      VisualStyleRenderer.DrawBackground(surface, _skin.Tab.Parts[(int)part], bounds, (int)state);
    }

    //******************************************************************

    void ITabControlRenderer.DrawText(GDISurface surface, string text, RectangleX bounds,
      GDIFont font, uint format)
    {
      if (_useSystemFonts)
      {
        if (font == null)
          font = GDIFont.DefaultControlFont;
      }

      // Tab captions always use the tab element and the skin's button text colour as the fallback,
      // not a colour passed by the caller.
      VisualStyleRenderer.DrawText(surface, _skin.Tab.Element, bounds, font, text,
        format, _enableTextShadow, GDIColor.Empty, _skin.Metrics.BtnText);
    }

    //******************************************************************

    void ITabControlRenderer.DrawFocusRectangle(GDISurface surface, string text, RectangleX bounds,
      GDIFont font, uint format)
    {
      if (_useSystemFonts)
      {
        if (font == null)
          font = GDIFont.DefaultControlFont;
      }

      // Tab focus cues take their look from tab part 4 rather than from the tab element.
      if (_showFocusCues)
        VisualStyleRenderer.DrawButtonFocus(surface, _skin.Tab.Parts[4],
          bounds, text, font, format);
    }

    //******************************************************************

    void ITabControlRenderer.DrawPane(GDISurface surface, RectangleX bounds,
      TabPaneStates state, TabAlignment alignment)
    {
      // Only Bottom alignment switches to the flipped pane. Left, right and top all draw the top
      // pane part.
      TabPart part = TabPart.Pane;

      if (alignment == TabAlignment.Bottom)
        part = FlipTabSkin(part);

      VisualStyleRenderer.DrawBackground(surface,
        _skin.Tab.Parts[(int)part], bounds, (int)state);
    }

		void ITabControlRenderer.EraseBackground(GDISurface surface, RectangleX bounds, RectangleX clip)
    {
			surface.FillRectangle(clip, _skin.Metrics.BkgrdBrush);
    }

    //******************************************************************

    bool ITabControlRenderer.IsTransparent
    {
			// Tab controls always report themselves as opaque, whatever the skin's tab parts say.
			get { return false; }
    }

    //******************************************************************

    private TabPart FlipTabSkin(TabPart topTabPart)
    {
      // On first use, the five top tab parts are rendered at a fixed 32-pixel square, flipped, and
      // written into the matching bottom parts. Later calls skip this and only map the part.
      if (_tabFlipped == false)
      {
        RectangleX bounds = new RectangleX(32, 32);

        FlipTabPart(TabPart.TopTabItem, TabPart.BottomTabItem, (Rectangle)bounds);
        FlipTabPart(TabPart.TopTabItemLeftEdge, TabPart.BottomTabItemLeftEdge, (Rectangle)bounds);
        FlipTabPart(TabPart.TopTabItemRightEdge, TabPart.BottomTabItemRightEdge, (Rectangle)bounds);
        FlipTabPart(TabPart.Pane, TabPart.BottomPane, (Rectangle)bounds);
        FlipTabPart(TabPart.Body, TabPart.BottomBody, (Rectangle)bounds);

        _tabFlipped = true;
      }

      // Only the five parts with flipped copies are remapped. Any other part, such as
      // TopTabItemBothEdge, is returned unchanged and so draws unflipped even for bottom tabs.
      TabPart bottomTabPart = topTabPart;

      if (topTabPart == TabPart.TopTabItem)
        bottomTabPart = TabPart.BottomTabItem;
      else if (topTabPart == TabPart.TopTabItemLeftEdge)
        bottomTabPart = TabPart.BottomTabItemLeftEdge;
      else if (topTabPart == TabPart.TopTabItemRightEdge)
        bottomTabPart = TabPart.BottomTabItemRightEdge;
      else if (topTabPart == TabPart.Pane)
        bottomTabPart = TabPart.BottomPane;
      else if (topTabPart == TabPart.Body)
        bottomTabPart = TabPart.BottomBody;

      return bottomTabPart;
    }

    //******************************************************************

    private void FlipTabPart(TabPart srcTab, TabPart dstTab, Rectangle bounds)
    {
      // Builds a bottom tab part from a top one by copying an upside-down image and mirroring the
      // settings that depend on orientation.
      VisualStylePart src = _skin.Tab.Parts[(int)srcTab];
      GDIBitmap srcImage = VisualStyleRenderer.GetBitmap(src, (RectangleX)bounds);

      // When the source part has no bitmap at that size, the destination part is left exactly as
      // the skin loaded it.
      if (srcImage != null)
      {
        VisualStylePart dst = _skin.Tab.Parts[(int)dstTab];
        // The bitmap is cloned before flipping, so the top part's own image is untouched and both
        // orientations remain available.
        dst.ImageFile = (GDIBitmap)srcImage.Clone();
        // Rotate180FlipX turns the image upside down without mirroring it left to right, so tabs
        // that point up now point down.
        dst.ImageFile.Flip(System.Drawing.RotateFlipType.Rotate180FlipX);
        dst.Font = src.Font;
        dst.FillColor = src.FillColor;
        dst.BorderColor = src.BorderColor;
        dst.BgType = src.BgType;
        dst.ImageCount = src.ImageCount;
        dst.ImageLayout = src.ImageLayout;
        // The source margins are passed as left, bottom, right, top. With the image upside down,
        // the top and bottom sizing margins trade places so stretching still keeps the corners
        // intact.
        dst.SizingMargins = new Margins(src.SizingMargins.Left,
          src.SizingMargins.Bottom, src.SizingMargins.Right, src.SizingMargins.Top);
        dst.SizingType = src.SizingType;
        dst.ContentMargins = src.ContentMargins;
        dst.Transparent = src.Transparent;
        dst.TransparentColor = src.TransparentColor;
      }
    }

    //******************************************************************
    #endregion
    #region ITabPageRenderer Members
    //******************************************************************

    void ITabPageRenderer.DrawBorder(GDISurface surface, RectangleX bounds, BorderStyle style)
    {
      if (style == BorderStyle.FixedSingle)
      {
        // Tab pages draw their single border in the window frame colour, unlike labels and panels,
        // which use the FixedSingle metric.
        surface.DrawRectangle(bounds, _skin.Metrics.WindowFrame);
      }
      else if (style == BorderStyle.Fixed3D)
      {
        surface.DrawBorder(bounds, SystemBorders.ClientEdge,
          _skin.Metrics.Edge3DColors);
      }
    }

    //******************************************************************

    void ITabPageRenderer.DrawBody(GDISurface surface, RectangleX bounds, RectangleX clip,
      TabBodyStates state, TabAlignment alignment)
    {
      TabPart part = TabPart.Body;

      if (alignment == TabAlignment.Bottom)
        part = FlipTabSkin(part);

      // The page body always uses state index 0. The state and clip parameters do not affect what
      // is drawn.
      VisualStyleRenderer.DrawBackground(surface, _skin.Tab.Parts[(int)part],
      	bounds, 0);
    }

    //******************************************************************

    GDIColor ITabPageRenderer.BackColor
    {
      get { return _skin.Metrics.ButtonFace; }
    }

    //******************************************************************

    GDIBrush ITabPageRenderer.BkgrdBrush
    {
      get { return _skin.Metrics.BkgrdBrush; }
    }

    //******************************************************************
    #endregion
    #region IUpDownRenderer Members
    //******************************************************************

    void IUpDownRenderer.DrawBorder(GDISurface surface, RectangleX bounds, UpDownStates state)
    {
      // Up-down controls borrow the Edit element for their border and always paint it at state 0.
      VisualStyleRenderer.DrawBackground(surface, _skin.Edit.Element, bounds, 0);
    }

    //******************************************************************

    void IUpDownRenderer.DrawButton(GDISurface surface, RectangleX bounds,
    	UpDownParts part, UpDownButtonStates state)
    {
      // UpDownParts indexes the spin part list, and each button gets its background and then its
      // arrow glyph with the same state.
      VisualStylePart skinPart = _skin.Spin.Parts[(int)part];
      VisualStyleRenderer.DrawBackground(surface, skinPart, bounds, (int)state);
      VisualStyleRenderer.DrawGlyph(surface, skinPart, bounds, (int)state);
    }

    //******************************************************************

    GDIColor IUpDownRenderer.TextColor
    {
      get { return GetWindowTextColor(_skin.Spin.Element); }
    }

    //******************************************************************

    GDIColor IUpDownRenderer.BackColor
    {
			get { return GetWindowBackColor(_skin.Spin.Element, false); }
    }

    //******************************************************************

    GDIColor IUpDownRenderer.DisabledBackColor
    {
			get { return GetWindowBackColor(_skin.Spin.Element, true); }
    }

    //******************************************************************

    GDIBrush IUpDownRenderer.BkgrdBrush
    {
			get { return GetWindowBkgrdBrush(_skin.Spin.Element, false); }
    }

    //******************************************************************

    GDIBrush IUpDownRenderer.DisabledBkgrdBrush
    {
			get { return GetWindowBkgrdBrush(_skin.Spin.Element, true); }
    }

    //******************************************************************

    int IUpDownRenderer.BorderSize
    {
      get
      {
      	// Unlike the other controls, the raw border size is returned, with no plus one and no
      	// fallback by background type.
      	return _skin.Spin.Element.BorderSize;
      }
    }

    //******************************************************************
    #endregion
    //******************************************************************
    #region IProgressBarRenderer Members
    //******************************************************************

		void IProgressBarRenderer.DrawProgressBar(GDISurface surface, RectangleX bounds,
      ProgressBarPart part, ProgressBarStates state)
    {
      VisualStyleRenderer.DrawBackground(surface, _skin.ProgressBar.Parts[(int)part],
        bounds, (int) state);
    }

    //******************************************************************

    void IProgressBarRenderer.DrawProgressChunk(GDISurface surface, RectangleX bounds,
      ProgressBarPart part, ProgressBarStates state)
    {
      VisualStylePart chunkPart = _skin.ProgressBar.Parts[(int)part];
      VisualStylePart bar = _skin.ProgressBar.Element;

      // A bar with no spacing between chunks is painted as one continuous fill of the whole
      // bounds. This also bypasses the division in the chunk loops below.
      if (bar.ProgressSpaceSize == 0)
      {
        VisualStyleRenderer.DrawBackground(surface, chunkPart, bounds, (int)state);
        return;
      }

      if (part == ProgressBarPart.Chunk)
      {
        // One extra chunk covers any remainder. With width 100, chunk 6 and space 2: 100 / 8 = 12,
        // plus 1 gives 13, so the last chunk starts at x + 96 and reaches past the right edge of
        // bounds.
        int noChunks = bounds.Width / (bar.ProgressChunkSize + bar.ProgressSpaceSize) + 1;
        RectangleX chunkBounds = new RectangleX(bounds.Location, bar.ProgressChunkSize, bounds.Height);

        for (int i = 0; i < noChunks; i++)
        {
          VisualStyleRenderer.DrawBackground(surface, chunkPart, chunkBounds, (int)state);
          // Each chunk moves right by its own width plus the skin's spacing, so chunks and gaps
          // alternate from the left edge.
          chunkBounds.X += chunkBounds.Width + bar.ProgressSpaceSize;
        }
      }
      else
      {
        // Any part other than Chunk is laid out vertically, stacking chunks down from the top,
        // with the same plus-one count rule.
        int noChunks = bounds.Height / (bar.ProgressChunkSize + bar.ProgressSpaceSize) + 1;
        RectangleX chunkBounds = new RectangleX(bounds.Location, bounds.Width, bar.ProgressChunkSize);

        for (int i = 0; i < noChunks; i++)
        {
          VisualStyleRenderer.DrawBackground(surface, chunkPart, chunkBounds, (int)state);
          chunkBounds.Y += chunkBounds.Height + bar.ProgressSpaceSize;
        }
      }
    }

    //******************************************************************

    int IProgressBarRenderer.ChunkSize
    {
      get
      {
        // For example, a chunk size of 4 with spacing 2 reports 6 + 2 = 8, and a chunk size of 10
        // with spacing 2 reports 12.
        int size = _skin.ProgressBar.Element.ProgressChunkSize < DEFAULT_PROGRESS_CHUNKSIZE ?
          DEFAULT_PROGRESS_CHUNKSIZE : _skin.ProgressBar.Element.ProgressChunkSize;
        return size + _skin.ProgressBar.Element.ProgressSpaceSize;
      }
    }

    //******************************************************************

    int IProgressBarRenderer.BorderSize
    {
      get
      {
        // Progress bars read part 0, not the element, and a BorderFill part reports its border
        // size without the plus one the other controls add.
        VisualStylePart bar = _skin.ProgressBar.Parts[(int)ProgressBarPart.Bar];

        if (bar.BgType == BkgrdType.BorderFill)
          return bar.BorderSize;
        else if (bar.BgType == BkgrdType.Valid)
          return DEFAULT_BORDER_SIZE;
        else
          return 1;
      }
    }

    //******************************************************************
    #endregion
    //******************************************************************
    #region IStatusBarRenderer Members
    //******************************************************************

    void IStatusBarRenderer.DrawBackground(GDISurface surface, RectangleX bounds,
      StatusBarStates state)
    {
      VisualStyleRenderer.DrawBackground(surface, _skin.StatusBar.Element, bounds, (int)state);
    }

    //******************************************************************

		void IStatusBarRenderer.DrawStatusBar(GDISurface surface, RectangleX bounds,
      StatusBarParts part, StatusBarStates state)
    {
      VisualStyleRenderer.DrawBackground(surface, _skin.StatusBar.Parts[(int)part], bounds, (int)state);
    }

    //******************************************************************

    void IStatusBarRenderer.DrawGripper(GDISurface surface, RectangleX bounds,
      StatusBarGripperStyle style)
    {
      // The gripper is pinned to the bottom-right corner for right-aligned status bars and to the
      // bottom-left otherwise. The style value is also used as the state index.
      if (style == StatusBarGripperStyle.Right)
      {
        VisualStyleRenderer.DrawBackground(surface, _skin.StatusBar.Parts[(int)StatusBarParts.Gripper],
          bounds, ContentAlignment.BottomRight, (int)style);
      }
      else
      {
        VisualStyleRenderer.DrawBackground(surface, _skin.StatusBar.Parts[(int)StatusBarParts.Gripper],
          bounds, ContentAlignment.BottomLeft, (int)style);
      }
    }

    //******************************************************************

    void IStatusBarRenderer.DrawText(GDISurface surface, string text, RectangleX bounds,
      GDIFont font, uint format)
    {
      if (_useSystemFonts)
      {
        if (font == null)
          font = GDIFont.DefaultControlFont;
      }

      VisualStyleRenderer.DrawText(surface, _skin.StatusBar.Element, bounds, font, text,
        format, _enableTextShadow, GDIColor.Empty, _skin.Metrics.BtnText);
    }

    //******************************************************************

    RectangleX IStatusBarRenderer.GetTextLayout(GDISurface surface, string text,
      RectangleX bounds, GDIFont font, uint format)
    {
      if (_useSystemFonts)
      {
        if (font == null)
          font = GDIFont.DefaultControlFont;
      }

      // The font actually measured is the status bar element's, as returned by
      // VisualStyleRenderer.GetFont. It replaces whatever font the lines above resolved.
      font = VisualStyleRenderer.GetFont(_skin.StatusBar.Element);
      return surface.MeasureText(text, bounds, font, format);
    }

    //******************************************************************
    #endregion
    //******************************************************************
    #region IToolBarRenderer Members
    //******************************************************************

    void IToolBarRenderer.DrawBorder(GDISurface surface, RectangleX bounds, SystemBorderStyle style)
    {
      // SystemBorders.GetBorder turns the requested style into a border description, which is then
      // drawn with the skin's 3D edge colours.
      surface.DrawBorder(bounds, SystemBorders.GetBorder(style),
        _skin.Metrics.Edge3DColors);
    }

    //******************************************************************
    
    void IToolBarRenderer.DrawBackground(GDISurface surface, RectangleX bounds, 
      ToolBarStates state)
    {
      VisualStyleRenderer.DrawBackground(surface, _skin.ToolBar.Element, bounds, (int)state);
    }

    //******************************************************************

		void IToolBarRenderer.DrawToolbar(GDISurface surface, RectangleX bounds,
      ToolBarParts part, ToolBarStates state)
    {
      VisualStyleRenderer.DrawBackground(surface, _skin.ToolBar.Parts[(int)part],
        bounds, (int)state);
    }

    //******************************************************************

    void IToolBarRenderer.DrawButton(GDISurface surface, RectangleX bounds, ToolBarParts part,
      ToolBarButtonStates state)
    {
      VisualStyleRenderer.DrawBackground(surface, _skin.ToolBar.Parts[(int)part],
        bounds, (int)state);

      // A split button's drop-down half paints its own background and then takes its arrow glyph
      // from the SplitButton part.
      if (part == ToolBarParts.SplitButtonDropDown)
      {
        VisualStyleRenderer.DrawGlyph(surface, _skin.ToolBar.Parts[(int)ToolBarParts.SplitButton],
          bounds, (int)state);
      }
    }

    //******************************************************************

    void IToolBarRenderer.DrawText(GDISurface surface, string text, RectangleX bounds,
      ToolBarParts part, GDIFont font, uint format, ToolBarButtonStates state)
    {
      if (_useSystemFonts)
      {
        if (font == null)
          font = GDIFont.DefaultControlFont;
      }

      // The toolbar text colour comes from the given part, with the skin's button text colour as
      // the fallback passed alongside an empty colour.
      VisualStyleRenderer.DrawText(surface, _skin.ToolBar.Parts[(int)part], bounds,
        font, text, format, _enableTextShadow, GDIColor.Empty, _skin.Metrics.BtnText);
    }

    //******************************************************************

    GDIColor IToolBarRenderer.BackColor
    {
      get { return _skin.Metrics.ButtonFace; }
    }

    //******************************************************************

    GDIBrush IToolBarRenderer.BkgrdBrush
    {
      get { return _skin.Metrics.BkgrdBrush; }
    }

    //******************************************************************

    GDIBrush IToolBarRenderer.TransparentBkgrdBrush
    {
      // Transparent toolbars are filled with the menu bar brush, the same brush the rebar and the
      // native toolbar background use.
      get { return _skin.Metrics.GetSystemBrush(SystemColorIndex.MenuBar); }
    }

    //******************************************************************

    bool IToolBarRenderer.IsTransparent(ToolBarParts part)
    {
      return _skin.ToolBar.Parts[(int)part].Transparent;
    }

    //******************************************************************

    Margins IToolBarRenderer.GetContentMargins(ToolBarParts part)
    {
      return _skin.ToolBar.Parts[(int)part].ContentMargins;
    }

    //******************************************************************
    #endregion
		#region IRebarRenderer

		//*****************************************************************

		GDIColor IRebarRenderer.BackColor
		{
			get { return _skin.Metrics.MenuBar; }
		}

		//*****************************************************************

		GDIBrush IRebarRenderer.BkgrdBrush
		{
			get { return _skin.Metrics.GetSystemBrush(SystemColorIndex.MenuBar); }
		}

		//*****************************************************************
		#endregion
    //******************************************************************
    #region ITrackBarRenderer Members
    //******************************************************************

	  void ITrackBarRenderer.DrawTrackBar(GDISurface surface, RectangleX bounds, TrackBarParts part,
      TrackBarStates state)
    {
      VisualStyleRenderer.DrawBackground(surface,
        _skin.TrackBar.Parts[(int)part], bounds, (int)state);
    }

    //******************************************************************

		void ITrackBarRenderer.DrawThumb(GDISurface surface, RectangleX bounds, TrackBarParts part,
      TrackBarThumbStates state)
    {
      VisualStyleRenderer.DrawBackground(surface,
        _skin.TrackBar.Parts[(int)part], bounds, (int)state);
    }

    //******************************************************************

    GDIColor ITrackBarRenderer.BackColor
    {
      get
      {
      	// A back colour set on the skin's track bar element wins. Otherwise the track bar blends
      	// in with the button face.
      	if (_skin.TrackBar.Element.BackColor.IsEmpty == false)
      		return _skin.TrackBar.Element.BackColor;
      	
        return _skin.Metrics.ButtonFace;
      }
    }

    //******************************************************************

		GDIBrush ITrackBarRenderer.BkgrdBrush
    {
      get
      {
      	if (_skin.TrackBar.Element.BackColor.IsEmpty == false)
      		return _skin.TrackBar.Element.GetBkgrdBrush();
      	
      	return _skin.Metrics.BkgrdBrush;
      }
    }

    //******************************************************************

		bool ITrackBarRenderer.IsTransparent(TrackBarParts part)
    {
			return _skin.TrackBar.Parts[(int)part].Transparent;
    }

		//******************************************************************
		#endregion
		#region IMonthCalendarRenderer Members

    //*****************************************************************

    void IMonthCalendarRenderer.DrawNextButton(GDISurface surface,
			RectangleX bounds, UpDownButtonStates state)
		{
			// The next-month button reuses the horizontal scroll bar art, shifted by the same 12
			// that right arrows of horizontal scroll bars use.
			int metricState = (int)state;
			metricState += 12;

			VisualStylePart skinPart = _skin.HScrollBar.Parts[(int)ScrollBarPart.DownRightArrow];

			VisualStyleRenderer.DrawBackground(surface, skinPart,
				bounds, metricState);
			VisualStyleRenderer.DrawGlyph(surface, skinPart, bounds, metricState);
		}

    //*****************************************************************

    void IMonthCalendarRenderer.DrawPrevButton(GDISurface surface,
			RectangleX bounds, UpDownButtonStates state)
		{
			// The previous-month button reuses horizontal scroll bar part 0 with the offset of 8
			// that left arrows use.
			int metricState = (int)state;
			metricState += 8;

			VisualStylePart skinPart = _skin.HScrollBar.Parts[(int)ScrollBarPart.UpLeftArrow];

			VisualStyleRenderer.DrawBackground(surface, skinPart,
				bounds, metricState);
			VisualStyleRenderer.DrawGlyph(surface, skinPart, bounds, metricState);
    }

    //*****************************************************************

    GDIBrush IMonthCalendarRenderer.BkgrdBrush
    {
      // The calendar background uses the skin's active caption brush.
      get { return _skin.Metrics.GetSystemBrush(SystemColorIndex.ActiveCaption); }
    }

		//*****************************************************************
		#endregion
		#region IScrollableControlRenderer Members

    //*****************************************************************

    void IScrollableControlRenderer.DrawBorder(GDISurface surface, 
			RectangleX bounds, SystemBorderStyle style)
    {
      surface.DrawBorder(bounds, SystemBorders.GetBorder(style),
        _skin.Metrics.Edge3DColors);
    }

    //*****************************************************************

		void IScrollableControlRenderer.DrawVerticalScrollBar(GDISurface surface,
      RectangleX bounds, ScrollBarPart part, ScrollBarStates state)
    {
      // This path draws scroll bars for scrollable controls with the same offsets and thumb
      // decoration rules as IVScrollBarRenderer, so both look identical.
      if (bounds.Width == 0 || bounds.Height == 0)
        return;

      int metricState = (int)state;

      if (part == ScrollBarPart.UpLeftArrow)
      {
        metricState += 0;
      }
      else if (part == ScrollBarPart.DownRightArrow)
      {
        metricState += 4;
      }

      VisualStylePart skinPart = _skin.VScrollBar.Parts[(int)part];

      VisualStyleRenderer.DrawBackground(surface, skinPart, bounds, metricState);
      VisualStyleRenderer.DrawGlyph(surface, skinPart, bounds, metricState);

      if (part == ScrollBarPart.Thumb)
      {
      	VisualStylePart gripper = _skin.VScrollBar.Parts[(int)ScrollBarPart.Gripper];
        RectangleX gripperRect = VisualStyleRenderer.GetBackgroundRectangle(gripper);

        if (gripperRect.Width < bounds.Width - VSCROLLBAR_GRIPPER_XMARGIN && 
          gripperRect.Height < bounds.Height - VSCROLLBAR_GRIPPER_YMARGIN )
        {
          VisualStyleRenderer.DrawBackground(surface, gripper, bounds, 
            ContentAlignment.MiddleCenter, metricState);
        }
      }
    }

    //*****************************************************************

		void IScrollableControlRenderer.DrawHorizontalScrollBar(GDISurface surface,
      RectangleX bounds, ScrollBarPart part, ScrollBarStates state)
    {
      // The horizontal counterpart matches IHScrollBarRenderer: arrow offsets of 8 and 12 and the
      // decoration fit test with the horizontal margins.
      if (bounds.Width == 0 || bounds.Height == 0)
        return;

      int metricState = (int)state;

      if (part == ScrollBarPart.UpLeftArrow)
      {
        metricState += 8;
      }
      else if (part == ScrollBarPart.DownRightArrow)
      {
        metricState += 12;
      }

      VisualStylePart skinPart = _skin.HScrollBar.Parts[(int)part];

      VisualStyleRenderer.DrawBackground(surface, skinPart, bounds, metricState);
      VisualStyleRenderer.DrawGlyph(surface, skinPart, bounds, metricState);

      if (part == ScrollBarPart.Thumb)
      {
        VisualStylePart gripper = _skin.HScrollBar.Parts[(int)ScrollBarPart.Gripper];
        RectangleX gripperRect = VisualStyleRenderer.GetBackgroundRectangle(gripper);

        if (gripperRect.Width < bounds.Width - HSCROLLBAR_GRIPPER_XMARGIN &&
          gripperRect.Height < bounds.Height - HSCROLLBAR_GRIPPER_YMARGIN )
        {
          VisualStyleRenderer.DrawBackground(surface, gripper, bounds, 
            ContentAlignment.MiddleCenter, metricState);
        }
      }
    }

    //*****************************************************************

		void IScrollableControlRenderer.DrawSizeBox(GDISurface surface, RectangleX bounds,
			SizeBoxStyle style)
    {
			// The corner is filled with the background brush first, so transparent pixels of
			// window part 25 show the skin's background rather than stale content.
			surface.FillRectangle(bounds, _skin.Metrics.BkgrdBrush);
      VisualStyleRenderer.DrawBackground(surface, _skin.Window.Parts[(int)FormPart.SizeBox], bounds,
        (int)style);
    }

    //*****************************************************************

    void IScrollableControlRenderer.DrawSizeBox(GDISurface surface, RectangleX bounds)
    {
			// This overload only fills the corner with the background brush; no skin image is
			// drawn.
			surface.FillRectangle(bounds, _skin.Metrics.BkgrdBrush);
    }

    //*****************************************************************

    int IScrollableControlRenderer.VerticalScrollBarWidth
    {
      get { return _skin.Metrics.ScrollBarWidth; }
    }

    //*****************************************************************

	  int IScrollableControlRenderer.HorizontalScrollBarHeight
    {
      get { return _skin.Metrics.ScrollBarHeight; }
    }

    //*****************************************************************
    #endregion
		#region IUserControlRenderer

		//*****************************************************************

		void IUserControlRenderer.EraseBackground(GDISurface surface, RectangleX bounds,
			RectangleX clip)
		{
			surface.FillRectangle(clip, _skin.Metrics.BkgrdBrush);
		}

		//*****************************************************************

		GDIColor IUserControlRenderer.BackColor
		{
			get { return _skin.Metrics.ButtonFace; }
		}

		//*****************************************************************

		GDIBrush IUserControlRenderer.BkgrdBrush
		{
			get { return _skin.Metrics.BkgrdBrush; }
		}
		#endregion
    #region IMenuRenderer Members
    //******************************************************************

		void IMenuRenderer.DrawMenuBar(GDISurface surface, RectangleX bounds,
			MenuBarStates state)
    {
			// The menu bar is a flat fill with the menu bar brush; no skin image or state is
			// involved.
			surface.FillRectangle(bounds, _skin.Metrics.GetSystemBrush(SystemColorIndex.MenuBar));
    }

    //******************************************************************

		void IMenuRenderer.DrawMenuItem(GDISurface surface, MenuParts part, RectangleX bounds,
			MenuStates state)
    {
			GDIBrush brush;

			// Only Selected items are highlighted; every other state fills with the menu bar
			// brush.
			if (state == MenuStates.Selected)
				brush =_skin.Metrics.GetSystemBrush(SystemColorIndex.HighLight);
			else
				brush =_skin.Metrics.GetSystemBrush(SystemColorIndex.MenuBar);

			surface.FillRectangle(bounds, brush);
		}

    //******************************************************************

		void IMenuRenderer.DrawMenuText(GDISurface surface, MenuParts part, RectangleX bounds,
      string text, uint format, MenuStates state)
    {
			GDIColor color;

			// Normal items use menu text, selected items use highlight text, and every other state
			// falls to gray text.
			if (state == MenuStates.Normal)
				color = _skin.Metrics.MenuText;
			else if (state == MenuStates.Selected )
				color = _skin.Metrics.HighLightText;
			else
				color = _skin.Metrics.GrayText;

			// Menu text always uses the default menu font, so neither the skin nor the system-font
			// option changes it.
			surface.DrawText(text, bounds, GDIFont.DefaultMenuFont, color, format);
    }

    //******************************************************************

    GDIFont IMenuRenderer.MenuFont
    {
      get { return GDIFont.DefaultMenuFont; }
    }

    //******************************************************************

		bool IMenuRenderer.FlatMenus
    {
      // Reports the skin metrics' flat menu flag, not the _flatMenus field used by the tool strip
      // interface.
      get { return _skin.Metrics.FlatMenus; }
    }
    //******************************************************************
    #endregion
    //******************************************************************
    #region IDateTimePickerRenderer Members
    //******************************************************************

		void IDateTimePickerRenderer.DrawBorder(GDISurface surface, RectangleX bounds,
			DateTimeStates state)
    {
      VisualStyleRenderer.DrawBackground(surface, _skin.DateTimePicker.Element, bounds,
        (int)state);
    }

    //******************************************************************

		void IDateTimePickerRenderer.DrawDropDownButton(GDISurface surface, RectangleX bounds,
			DateTimeButtonStates state)
    {
      VisualStylePart part = _skin.DateTimePicker.Element;
			// The drop-down button is pulled inside the frame only for BorderFill parts on Vista
			// or later. On earlier systems it covers the full bounds.
			if (part.BgType == BkgrdType.BorderFill && Platform.IsWinVistaPlus)
      {
        bounds.Top += part.BorderSize;
        bounds.Right -= part.BorderSize;
        bounds.Bottom -= part.BorderSize;
      }

      VisualStyleRenderer.DrawBackground(surface,
        _skin.DateTimePicker.Parts[0], bounds, (int)state);
      VisualStyleRenderer.DrawGlyph(surface,
        _skin.DateTimePicker.Parts[0], bounds, (int)state);
    }

    //******************************************************************

    void IDateTimePickerRenderer.DrawText(GDISurface surface, string text, RectangleX bounds,
      GDIFont font, uint format, DateTimeStates state)
    {
    	GDIColor color;
      if (state == DateTimeStates.Disabled)
      	color = _skin.Metrics.GrayText;
      else
      	color = _skin.Metrics.WindowText;

      // Date-time text is drawn with the combo box element's settings. Disabled pickers use gray
      // text and enabled ones use window text.
      VisualStyleRenderer.DrawText(surface, _skin.ComboBox.Element, bounds,
        font, text, format, _enableTextShadow, color, _skin.Metrics.BtnText);
    }

    //******************************************************************

    GDIBrush IDateTimePickerRenderer.DisabledBkgrdBrush
    {
      get { return _skin.Metrics.BkgrdBrush; }
    }

    //******************************************************************

    GDIColor IDateTimePickerRenderer.CalendarForeColor
    {
      get { return _skin.Metrics.BtnText; }
    }

    //******************************************************************

    GDIColor IDateTimePickerRenderer.CalendarMonthBackground
    {
      get { return _skin.Metrics.Window; }
    }

    //******************************************************************

    GDIColor IDateTimePickerRenderer.CalendarTitleBackColor
    {
      get { return _skin.Metrics.ActiveCaption; }
    }

    //******************************************************************

    GDIColor IDateTimePickerRenderer.CalendarTitleForeColor
    {
      get { return _skin.Metrics.CaptionText; }
    }

    //******************************************************************

    GDIColor IDateTimePickerRenderer.CalendarTrailingForeColor
    {
      get { return _skin.Metrics.GrayText; }
    }

    //******************************************************************

    int IDateTimePickerRenderer.BorderSize
    {
      get
      {
        // The picker's border width is taken from the list box element, using the same BorderFill
        // and Valid rule as list boxes.
        if (_skin.ListBox.Element.BgType == BkgrdType.BorderFill)
          return _skin.ListBox.Element.BorderSize + 1;
        else if (_skin.ListBox.Element.BgType == BkgrdType.Valid)
          return DEFAULT_BORDER_SIZE;
        else
          return 1;
      }
    }

    //******************************************************************
    #endregion
    //******************************************************************
    #region IToolStripRenderer Members
    //******************************************************************

    void IToolStripRenderer.DrawThemeBackground(IntPtr hTheme, IntPtr hDC, 
      int iPartID, int iStateID, RectangleX bounds)
    {
      // Theme part and state IDs arrive one-based; subtracting one lines them up with the
      // zero-based enums and part indexes. A part ID of 0 becomes -1.
      int part = iPartID - 1;
      int state = iStateID - 1;

      // The theme handle tells which class is being drawn. It is compared against the handles kept
      // in UxThemeHandles, and an unmatched handle draws nothing.
      if (hTheme == UxThemeHandles.Button.Handle)
      {
        GDISurface surface = GetSurface();
        surface.Attach(hDC);

        // Button class: part 0 is a push button, part 1 a radio button and part 2 a check box. The
        // shifted state is cast directly to each control's state enum.
        if (part == 0)
        {
          ((IButtonRenderer)this).DrawButton(surface, bounds, (ButtonStates)state);
        }
        else if (part == 2)
        {
          ((ICheckBoxRenderer)this).DrawCheckBox(surface, bounds,
            ContentAlignment.MiddleCenter, (CheckBoxStates)state);
        }
        else if (part == 1)
        {
          ((IRadioButtonRenderer)this).DrawRadioButton(surface, bounds,
            ContentAlignment.MiddleCenter, (RadioButtonStates)state);
        }

        surface.Detach(hDC);
      }
      else if (hTheme == UxThemeHandles.Toolbar.Handle)
      {
        GDISurface surface = GetSurface();
        surface.Attach(hDC);

        // Part -1 (part ID 0) is the toolbar's own background. Separators are drawn as toolbar
        // parts, and every other part is drawn as a button with the shifted state.
        if (part == -1)
        {
          ((IToolBarRenderer)this).DrawBackground(surface, bounds,
            ToolBarStates.Normal);
        }
        else
        {
          ToolBarParts statePart = (ToolBarParts)part;
          if (statePart == ToolBarParts.Separator ||
              statePart == ToolBarParts.SeparatorVert)
          {
            ((IToolBarRenderer)this).DrawToolbar(surface, bounds, statePart,
              ToolBarStates.Normal);
          }
          else
          {
            ((IToolBarRenderer)this).DrawButton(surface, bounds, statePart,
              (ToolBarButtonStates)state);
          }
        }

        surface.Detach(hDC);
      }
      else if (hTheme == UxThemeHandles.StatusBar.Handle)
      {
        GDISurface surface = GetSurface();
        surface.Attach(hDC);

        // For the status bar class, only the background (part ID 0) is handled here.
        if (part == -1)
        {
          ((IStatusBarRenderer)this).DrawBackground(surface, bounds,
            StatusBarStates.Normal);
        }

        surface.Detach(hDC);
      }
    }

    //******************************************************************

    void IToolStripRenderer.DrawGripper(IntPtr hDC, RectangleX bounds, Orientation orientation)
    {
      GDISurface surface = GetSurface();
      surface.Attach(hDC);

      VisualStylePart gripper = null;
      // Horizontal tool strips take the GripperVert part and vertical ones the Gripper part, so
      // the skin's part names describe the orientation of the grip lines.
      if (orientation == Orientation.Horizontal)
        gripper = _skin.ToolBar.Parts[(int)ToolBarParts.GripperVert];
      else
        gripper = _skin.ToolBar.Parts[(int)ToolBarParts.Gripper];

      VisualStyleRenderer.DrawBackground(surface, gripper, bounds, (int)ToolBarStates.Normal);

      surface.Detach(hDC);
    }

    //******************************************************************

    bool IToolStripRenderer.FlatMenus
    {
      // Reports the renderer's own flag set through the FlatMenus property, not the skin's metric.
      get { return _flatMenus; }
    }

    //******************************************************************

    GDIColor IToolStripRenderer.MenuItem
    {
      get { return _skin.Metrics.Menu; }
    }

    //******************************************************************

    GDIColor IToolStripRenderer.InactiveMenuBar
    {
      get { return _skin.Metrics.InactiveMenuBar; }
    }

    //******************************************************************

    ToolStripRenderer IToolStripRenderer.ToolStripRenderer
    {
      get { return _toolStripRenderer; }
    }

    //******************************************************************
    #endregion
		#region IDataGridRenderer
		//******************************************************************

		void IDataGridRenderer.DrawBorder(GDISurface surface, RectangleX bounds,
			BorderStyle style)
		{
			if (style == BorderStyle.FixedSingle)
			{
				surface.DrawRectangle(bounds, _skin.Metrics.FixedSingle);
			}
			else if (style == BorderStyle.Fixed3D)
			{
				surface.DrawBorder(bounds, SystemBorders.ClientEdge,
					_skin.Metrics.Edge3DColors);
			}
		}

		//******************************************************************

		void IDataGridRenderer.DrawColumnHeader(GDISurface surface, RectangleX bounds,
			HeaderItemStates state)
		{
			// Data grid column headers use header part 0 and row headers header part 1, both with
			// the header item state as the state index.
			VisualStyleRenderer.DrawBackground(surface, _skin.Header.Parts[0], bounds, (int)state);
		}

		//******************************************************************

		void IDataGridRenderer.DrawRowHeader(GDISurface surface, RectangleX bounds,
			HeaderItemStates state)
		{
			VisualStyleRenderer.DrawBackground(surface, _skin.Header.Parts[1], bounds, (int)state);
		}

		//******************************************************************

		GDIColor IDataGridRenderer.AlternatingBackColor
		{
			get { return _skin.Metrics.Window; }
		}

		//******************************************************************

		GDIColor IDataGridRenderer.BackColor
		{
			get { return _skin.Metrics.Window; }
		}

		//******************************************************************

		GDIColor IDataGridRenderer.BackgroundColor
		{
			get { return _skin.Metrics.AppWorkspace; }
		}

		//******************************************************************

		GDIColor IDataGridRenderer.CaptionBackColor
		{
			get { return _skin.Metrics.ActiveCaption; }
		}

		//******************************************************************

		GDIColor IDataGridRenderer.CaptionForeColor
		{
			get { return _skin.Metrics.CaptionText; }
		}

		//******************************************************************

		GDIColor IDataGridRenderer.ForeColor
		{
			get { return _skin.Metrics.WindowText; }
		}

		//******************************************************************

		GDIColor IDataGridRenderer.GridLineColor
		{
			get { return _skin.Metrics.ButtonFace; }
		}

		//******************************************************************

		GDIColor IDataGridRenderer.HeaderBackColor
		{
			get { return _skin.Metrics.ButtonFace; }
		}

		//******************************************************************

		GDIColor IDataGridRenderer.HeaderForeColor
		{
			get { return _skin.Metrics.BtnText; }
		}

		//******************************************************************

		GDIColor IDataGridRenderer.LinkColor
		{
			get { return _skin.Metrics.HotTracking; }
		}

		//******************************************************************

		GDIColor IDataGridRenderer.ParentRowsBackColor
		{
			get { return _skin.Metrics.ButtonFace; }
		}

		//******************************************************************

		GDIColor IDataGridRenderer.ParentRowsForeColor
		{
			get { return _skin.Metrics.WindowText; }
		}

		//******************************************************************

		GDIColor IDataGridRenderer.SelectionBackColor
		{
			get { return _skin.Metrics.ActiveCaption; }
		}

		//******************************************************************

		GDIColor IDataGridRenderer.SelectionForeColor
		{
			get { return _skin.Metrics.CaptionText; }
		}

		//******************************************************************

		GDIColor IDataGridRenderer.HighLightColor
		{
			get { return _skin.Metrics.HighLight; }
		}

		//******************************************************************

		GDIColor IDataGridRenderer.HighLightTextColor
		{
			get { return _skin.Metrics.HighLightText; }
		}

		//******************************************************************

		GDIBrush IDataGridRenderer.BkgrdBrush
		{
			get { return _skin.Metrics.BkgrdBrush; }
		}

		//******************************************************************
		#endregion
		#region IPropertyGridRenderer

		//******************************************************************

		GDIColor IPropertyGridRenderer.BackColor
		{
			get { return _skin.Metrics.ButtonFace; }
		}

		//******************************************************************

		GDIColor IPropertyGridRenderer.CategoryForeColor
		{
			get { return _skin.Metrics.BtnText; }
		}

		//******************************************************************

		GDIColor IPropertyGridRenderer.CommandsBackColor
		{
			get { return _skin.Metrics.ButtonFace; }
		}

		//******************************************************************

		GDIColor IPropertyGridRenderer.CommandsForeColor
		{
			get { return _skin.Metrics.BtnText; }
		}

		//******************************************************************

		GDIColor IPropertyGridRenderer.HelpBackColor
		{
			get { return _skin.Metrics.ButtonFace; }
		}

		//******************************************************************

		GDIColor IPropertyGridRenderer.HelpForeColor
		{
			get { return _skin.Metrics.BtnText; }
		}

		//******************************************************************

		GDIColor IPropertyGridRenderer.LineColor
		{
			get { return _skin.Metrics.ButtonFace; }
		}

		//******************************************************************

		GDIColor IPropertyGridRenderer.ViewBackColor
		{
			get { return _skin.Metrics.Window; }
		}

		//******************************************************************

		GDIColor IPropertyGridRenderer.ViewForeColor
		{
			get { return _skin.Metrics.WindowText; }
		}
		#endregion
    #region IFormRenderer Members
    //******************************************************************

    void IFormRenderer.DrawForm(GDISurface surface, RectangleX bounds, FormPart part, FormStates state)
    {
      // FormPart indexes the window part list directly. The background is drawn with the form
      // state as the state index.
      VisualStylePart formPart = _skin.Window.Parts[(int)part];
      VisualStyleRenderer.DrawBackground(surface, formPart, bounds, (int)state);
      // Only the four MDI caption buttons get a glyph on top; frames and captions draw their
      // background alone.
      switch (part)
      {
        case FormPart.MDIMinButton:
        case FormPart.MDIRestoreButton:
        case FormPart.MDICloseButton:
        case FormPart.MDIhelpButton:
          VisualStyleRenderer.DrawGlyph(surface, formPart, bounds, (int)state);
          break;
        default:
          break;
      }
    }

    //******************************************************************

    void IFormRenderer.DrawFormRegion(GDISurface surface, RectangleX bounds, FormPart part,
      FormStates state)
    {
      VisualStylePart formPart = _skin.Window.Parts[(int)part];
      VisualStyleRenderer.DrawRegion(surface, formPart, bounds, (int)state);
    }

    //******************************************************************

    void IFormRenderer.DrawCaptionButton(GDISurface surface, RectangleX bounds, FormPart part,
      CaptionButtonStates state)
    {
      VisualStylePart formPart = _skin.Window.Parts[(int)part];
      VisualStyleRenderer.DrawBackground(surface, formPart, bounds, (int)state);
      VisualStyleRenderer.DrawGlyph(surface, formPart, bounds, (int)state);
    }

    //******************************************************************

    void IFormRenderer.DrawMinimizedRestoreButton(GDISurface surface, RectangleX bounds,
      CaptionButtonStates state)
    {
      // Draws the restore button of a minimized window using the MinRestoreFrame part.
      VisualStylePart formPart = _skin.Window.Parts[(int)FormPart.MinRestoreFrame];

      if (_skin.IsCustomCaptionButtons == false)
      {
        VisualStyleRenderer.DrawBackground(surface, formPart, bounds, (int)state);
        VisualStyleRenderer.DrawGlyph(surface, formPart, bounds, (int)state);
      }
      else
      {
        // With custom caption buttons, the part's content margins are temporarily replaced by
        // those of MaxRestoreFrame, so the glyph is placed as on a maximized window. Its own
        // margins are saved first and put back after drawing.
        Margins maxRestoreMargins = _skin.Window.Parts[(int)FormPart.MaxRestoreFrame].ContentMargins;
        Margins savedMargins = _skin.Window.Parts[(int)FormPart.MinRestoreFrame].ContentMargins;

        formPart.ContentMargins = maxRestoreMargins;
        VisualStyleRenderer.DrawBackground(surface, formPart, bounds, (int)state);
        VisualStyleRenderer.DrawGlyph(surface, formPart, bounds, (int)state);

        formPart.ContentMargins = savedMargins;
      }
    }

    //******************************************************************

    void IFormRenderer.EraseBackground(GDISurface surface, RectangleX bounds, RectangleX clip)
    {
			surface.FillRectangle(clip, _skin.Metrics.BkgrdBrush);
    }

    //******************************************************************

    void IFormRenderer.DrawSystemBorder(GDISurface surface, RectangleX bounds, 
      SystemBorderStyle style)
    {
      surface.DrawBorder(bounds, SystemBorders.GetBorder(style),
        _skin.Metrics.Edge3DColors);
    }

    //******************************************************************

    void IFormRenderer.DrawSystemMenu(GDISurface surface, RectangleX bounds, GDIIcon icon, 
      FormStates state)
    {
      // The icon is drawn at 16 by 16, shifted 2 pixels down from the top of bounds. Without an
      // icon nothing is drawn.
      if (icon != null)
        NativeMethods.DrawIconEx(surface.Handle, bounds.X, bounds.Y + 2,
          icon.Handle, 16, 16, 0, IntPtr.Zero, NativeMethods.DI_NORMAL);
    }

    //******************************************************************

    void IFormRenderer.DrawCaptionText(GDISurface surface, RectangleX bounds, RectangleX layout, 
      FormPart part, string text, FormStates state)
    {
      VisualStylePart formPart = _skin.Window.Parts[(int)part];

      // Only FormPart.Caption uses the full caption font; every other part, such as the small
      // caption, uses the small caption font.
      GDIFont font = (part == FormPart.Caption) ? _skin.Metrics.CaptionFont : _skin.Metrics.SmallCaptionFont;

      GDIColor color;

      // Active captions search the part's text colour, then its element's, then the skin's caption
      // text. Inactive captions always use the inactive caption text colour.
      if (state == FormStates.Active)
      {
        color = formPart.TextColor;
        if (color.IsEmpty)
        {
          color = formPart.Element.TextColor;
          if (color.IsEmpty)
          {
          color = _skin.Metrics.CaptionText;
        }
      }
      }
      else
      {
        color = _skin.Metrics.InActiveCaptionText;
      }
      
      // Captions stay on one line, centred vertically, unclipped, with ampersands shown literally
      // and overflow cut with an ellipsis.
      UInt32 format = NativeMethods.DT_SINGLELINE | NativeMethods.DT_VCENTER | 
        NativeMethods.DT_NOCLIP | NativeMethods.DT_NOPREFIX | NativeMethods.DT_END_ELLIPSIS;

      // An undefined alignment counts as left. Anything other than Left, Center or Undefined is
      // right-aligned.
      if (formPart.ContentAlign == ContentAlign.Undefined || 
        formPart.ContentAlign == ContentAlign.Left)
      {
        format |= NativeMethods.DT_LEFT;
      }
      else if (formPart.ContentAlign == ContentAlign.Center)
      {
        format |= NativeMethods.DT_CENTER;
      }
      else
      {
        format |= NativeMethods.DT_RIGHT;
      }

      // Clearing the content margins makes the text fill the given layout rectangle exactly. The
      // part's own margins are saved first and put back after drawing.
      Margins savedMargins = formPart.ContentMargins;
      formPart.ContentMargins = Margins.Empty;

      // Shadows are drawn only for active captions, and only when the renderer-wide shadow option
      // is on.
      bool enableTextShadow = (state == FormStates.Active) ? _enableTextShadow : false;

	    VisualStyleRenderer.DrawText(surface, formPart, layout, font, text, format, enableTextShadow, color);
      formPart.ContentMargins = savedMargins;
    }

    //******************************************************************

	  RectangleX IFormRenderer.GetGlyphLayout(FormPart glyphPart, RectangleX bounds)
    {
      VisualStylePart formPart = _skin.Window.Parts[(int)glyphPart];
      // Returns where the glyph of the given caption part would sit inside bounds, so callers can
      // hit-test or place buttons without drawing.
      return VisualStyleRenderer.GetGlyphLayoutRectangle(formPart, bounds);
    }

    //******************************************************************

    bool IFormRenderer.EnableAeroOptimizations
    {
      get { return _enableAeroOpt; }
    }

    //******************************************************************

    bool IFormRenderer.EnableAeroTransitions
    {
      get { return _enableAeroTrans; }
    }

    //******************************************************************

    bool IFormRenderer.ShowMDIMenu
    {
      get { return _showMDIMenu; }
    }

    //******************************************************************

    bool IFormRenderer.EraseClippedControls
    {
      get { return _eraseClippedControls; }
    }

    //******************************************************************


	  Margins IFormRenderer.CaptionMargins
    {
      // Both caption margin properties read the Caption part, the large one from its caption
      // margins and the small one from its content margins.
      get { return _skin.Window.Parts[(int)FormPart.Caption].CaptionMargins; }
    }

    //******************************************************************

    Margins IFormRenderer.SmallCaptionMargins
    {
      get { return _skin.Window.Parts[(int)FormPart.Caption].ContentMargins; }
    }

    //******************************************************************

    int IFormRenderer.CaptionHeight
    {
      get { return _skin.Metrics.CaptionHeight; }
    }

    //******************************************************************

    int IFormRenderer.CaptionHeightAdjust
    {
      get { return _skin.Metrics.CaptionHeightAdjust; }
    }

    //******************************************************************

    Size IFormRenderer.CaptionButtonSize
    {
      get
      {
        VisualStylePart formPart = _skin.Window.Parts[(int)FormPart.CloseButton];

        // The size of one caption button comes from its image strip. A vertical strip 21 by 84
        // holding 4 images gives 21 by 21; a horizontal strip 84 by 21 gives the same.
        if (formPart.ImageFile != null)
        {
          if (formPart.ImageLayout == TelsaNex.VisualStyles.ImageLayout.Vertical)
            return new Size(formPart.ImageFile.Width, formPart.ImageFile.Height / formPart.ImageCount);
          else
            return new Size(formPart.ImageFile.Width / formPart.ImageCount, formPart.ImageFile.Height);
        }

        // Without an image, the button is a square 4 pixels smaller than the caption height; a
        // 22-pixel caption gives 18 by 18.
        return new Size(_skin.Metrics.CaptionHeight - 4,
          _skin.Metrics.CaptionHeight - 4);
      }
    }

    //******************************************************************

    bool IFormRenderer.IsCustomCaptionButtons
    {
      get { return _skin.IsCustomCaptionButtons; }
    }

    //******************************************************************

    int IFormRenderer.SizingFrameWidth
    {
      get { return _skin.Metrics.SizingFrameWidth; }
    }

    //******************************************************************

    int IFormRenderer.FixedFrameWidth
    {
      get { return _skin.Metrics.FixedFrameWidth; }
    }

    //******************************************************************

    int IFormRenderer.SmallCaptionHeight
    {
      get { return _skin.Metrics.SMCaptionHeight; }
    }

    //******************************************************************

    int IFormRenderer.SmallCaptionHeightAdjust
    {
      get { return _skin.Metrics.SMCaptionHeightAdjust; }
    }

    //******************************************************************

    Size IFormRenderer.SmallCaptionButtonSize
    {
      get
      {
        VisualStylePart formPart = _skin.Window.Parts[(int)FormPart.MDICloseButton];

        if (formPart.ImageFile != null)
        {
          if (formPart.ImageLayout == TelsaNex.VisualStyles.ImageLayout.Vertical)
            return new Size(formPart.ImageFile.Width, formPart.ImageFile.Height / formPart.ImageCount);
          else
            return new Size(formPart.ImageFile.Width / formPart.ImageCount, formPart.ImageFile.Height);
        }

        // The small caption button follows the same rule, using the MDI close button's image or
        // the small caption height minus 4.
        return new Size(_skin.Metrics.SMCaptionHeight - 4,
          _skin.Metrics.SMCaptionHeight - 4);
      }
    }

    //******************************************************************

    int IFormRenderer.MenuHeight
    {
      // The menu height comes from the system, not the skin, so it follows the system's settings.
      get { return SystemInformation.MenuHeight; }
    }

    //******************************************************************

    GDIColor IFormRenderer.TransparentRegionColor
    {
      get
      {
        // A caption part without a transparent colour reports GDIColor.Transparent, so callers
        // always receive a usable colour.
        GDIColor color = _skin.Window.Parts[(int)FormPart.Caption].TransparentColor;

        if (color.IsEmpty == false)
          return color;
        else
          return GDIColor.Transparent;
      }
    }

    //******************************************************************

    GDIColor IFormRenderer.BackColor
    {
      get
			{
				// A back colour on the window element overrides the button face. BkgrdBrush below
				// applies the same test, so colour and brush agree.
				if (_skin.Window.Element.BackColor.IsEmpty == false)
					return _skin.Window.Element.BackColor;

				return _skin.Metrics.ButtonFace;
      }
    }

    //******************************************************************

		GDIBrush IFormRenderer.BkgrdBrush
    {
      get
			{
				if (_skin.Window.Element.BackColor.IsEmpty == false)
					return _skin.Window.Element.GetBkgrdBrush();
				
				return _skin.Metrics.BkgrdBrush;
      }
    }

    //******************************************************************

    bool IFormRenderer.IsTransparent(FormPart part)
    {
      return _skin.Window.Parts[(int)part].Transparent;
    }

    //******************************************************************
    #endregion
		#region IMDIClientRenderer

		//******************************************************************

		GDIColor IMDIClientRenderer.BackColor
		{
			get { return _skin.Metrics.MDIClient; }
		}

		//******************************************************************

    GDIBrush IMDIClientRenderer.BkgrdBrush
    {
			get
			{
				// MDI client areas are filled with the skin's application workspace brush.
				return _skin.Metrics.GetSystemBrush(SystemColorIndex.AppWorkspace);
			}
		}

		//******************************************************************
		#endregion
		#region ISplitterRenderer

		//******************************************************************

		void ISplitterRenderer.DrawBorder(GDISurface surface, RectangleX bounds,
					BorderStyle style)
		{
			if (style == BorderStyle.FixedSingle)
			{
				surface.DrawRectangle(bounds, _skin.Metrics.FixedSingle);
			}
			else if (style == BorderStyle.Fixed3D)
			{
				surface.DrawBorder(bounds, SystemBorders.ClientEdge,
					_skin.Metrics.Edge3DColors);
			}
		}

		//******************************************************************
		#endregion
    #region ISystemRenderer Members
    //******************************************************************

	  bool ISystemRenderer.DrawEdge(IntPtr hDC, ref NativeMethods.RECT lpRect, int nEdges, int flags)
    {
      // The four-argument constructor takes left, top, right and bottom, mirroring the RECT
      // fields.
      RectangleX bounds = new RectangleX(lpRect.left, lpRect.top, lpRect.right, lpRect.bottom);

			// SystemPaint draws the edge with the skin's background brush and 3D pens and may
			// shrink bounds, as DrawEdge does with an adjust request.
			SystemPaint.DrawEdge(hDC, _skin.Metrics.BkgrdBrush,
        _skin.Metrics.Edge3DPens, ref bounds, nEdges, flags);

			// Only when BF_ADJUST is set is the shrunken rectangle written back into the caller's
			// RECT; otherwise it is left untouched.
			if ((flags & NativeMethods.BF_ADJUST) != 0)
      {
        lpRect.left = bounds.Left;
        lpRect.top = bounds.Top;
        lpRect.right = bounds.Right;
        lpRect.bottom = bounds.Bottom;
      }

      // Always reports success, whatever edges or flags were requested.
      return true;
    }

    //******************************************************************

    bool ISystemRenderer.DrawFrameControl(IntPtr hDC, ref NativeMethods.RECT lpRect, int nType, 
      int nState)
    {
      RectangleX bounds = new RectangleX(lpRect.left, lpRect.top, lpRect.right, lpRect.bottom);

      GDISurface surface = GetSurface();
      surface.Attach(hDC);
				
      bool retVal = true;
      // Only the low byte is kept here, which holds the type-specific value such as check, push or
      // radio. The state bits (hot, pushed, checked, inactive, transparent) are tested against the
      // full nState.
      int fstate = nState & 0x00FF;

      if (nType == NativeMethods.DFC_BUTTON)
      {
        // Without the transparent flag, the cell is cleared to the skin background before the
        // control image is drawn over it.
        if ((nState & NativeMethods.DFCS_TRANSPARENT) == 0)
        {
          surface.FillRectangle(bounds, _skin.Metrics.BkgrdBrush);
        }

        // The check box type is compared for equality, while push and radio are tested as bits.
        // The check test must come first, since its value can pass neither bit test.
        if (fstate == NativeMethods.DFCS_BUTTONCHECK)
        {
          CheckBoxStates state = CheckBoxStates.UnCheckedNormal;

          // Precedence for check boxes is hot, then pushed, then inactive, so a hot and pushed
          // request draws as hot.
          if ((nState & NativeMethods.DFCS_HOT) != 0)
          {
            state = CheckBoxStates.UnCheckedHot;
          }
          else if ((nState & NativeMethods.DFCS_PUSHED) != 0)
          {
            state = CheckBoxStates.UnCheckedPressed;
          }
          else if ((nState & NativeMethods.DFCS_INACTIVE) != 0)
          {
            state = CheckBoxStates.UnCheckedDisabled;
          }

          // The checked flag adds CheckedNormal's value to the unchecked state chosen above. This
          // relies on the checked states following the unchecked ones in the same order; a hot
          // unchecked state becomes the hot checked one.
          if ((nState & NativeMethods.DFCS_CHECKED) != 0)
          {
            state += (int)CheckBoxStates.CheckedNormal;
          }

          ((ICheckBoxRenderer)this).DrawCheckBox(surface, bounds,
            ContentAlignment.MiddleCenter, state);
        }
        else if ((fstate & NativeMethods.DFCS_BUTTONPUSH) != 0)
        {
          // Push buttons test pushed before hot, the reverse of check boxes and radio buttons, so
          // a hot pressed button draws pressed.
          ButtonStates state = ButtonStates.Normal;
          if ((nState & NativeMethods.DFCS_PUSHED) != 0)
          {
            state = ButtonStates.Pressed;
          }
          else if ((nState & NativeMethods.DFCS_HOT) != 0)
          {
            state = ButtonStates.Hot;
          }
          else if ((nState & NativeMethods.DFCS_INACTIVE) != 0)
          {
            state = ButtonStates.Disabled;
          }

          ((IButtonRenderer)this).DrawButton(surface, bounds, state);
        }
        else if ((fstate & NativeMethods.DFCS_BUTTONRADIO) != 0)
        {
          RadioButtonStates state = RadioButtonStates.UnCheckedNormal;
          if ((nState & NativeMethods.DFCS_HOT) != 0)
          {
            state = RadioButtonStates.UnCheckedHot;
          }
          else if ((nState & NativeMethods.DFCS_PUSHED) != 0)
          {
            state = RadioButtonStates.UnCheckedPressed;
          }
          else if ((nState & NativeMethods.DFCS_INACTIVE) != 0)
          {
            state = RadioButtonStates.UnCheckedDisabled;
          }

          if ((nState & NativeMethods.DFCS_CHECKED) != 0)
          {
            state += (int)RadioButtonStates.CheckedNormal;
          }

          ((IRadioButtonRenderer)this).DrawRadioButton(surface, bounds,
            ContentAlignment.MiddleCenter, state);
        }
        else
        {
          // An unrecognised button type paints nothing except the background fill above and
          // reports false.
          retVal = false;
        }
      }
      else if (nType == NativeMethods.DFC_SCROLL)
      {
        // Scroll frame controls use the same hot, pushed, inactive precedence as check boxes to
        // pick one of four scroll bar states.
        ScrollBarStates state = ScrollBarStates.Normal;
        if ((nState & NativeMethods.DFCS_HOT) != 0)
        {
          state = ScrollBarStates.Hot;
        }
        else if ((nState & NativeMethods.DFCS_PUSHED) != 0)
        {
          state = ScrollBarStates.Pressed;
        }
        else if ((nState & NativeMethods.DFCS_INACTIVE) != 0)
        {
          state =  ScrollBarStates.Disabled;
        }

        // The low byte selects the arrow or element. Up and down go through the vertical scroll
        // bar path and left and right through the horizontal one, each with its arrow offsets.
        switch (fstate)
        {
          case NativeMethods.DFCS_SCROLLCOMBOBOX:
            {
						// The combo arrow gets a window-brush fill first. The ScrollBarStates
						// value is cast straight to ComboBoxStates, so the two enums must keep
						// matching values.
						surface.FillRectangle(bounds, _skin.Metrics.WindowBrush);
						((IComboBoxRenderer)this).DrawDropDownButton(surface,
              bounds, (ComboBoxStates)state);
            break;
          }

          case NativeMethods.DFCS_SCROLLUP:
            ((IScrollableControlRenderer)this).DrawVerticalScrollBar(
              surface, bounds, ScrollBarPart.UpLeftArrow, state);
            break;
            
          case NativeMethods.DFCS_SCROLLDOWN:
            ((IScrollableControlRenderer)this).DrawVerticalScrollBar(
              surface, bounds, ScrollBarPart.DownRightArrow, state);
            break;
            
          case NativeMethods.DFCS_SCROLLLEFT:
            ((IScrollableControlRenderer)this).DrawHorizontalScrollBar(
              surface, bounds, ScrollBarPart.UpLeftArrow, state);
            break;
            
          case NativeMethods.DFCS_SCROLLRIGHT:
            ((IScrollableControlRenderer)this).DrawHorizontalScrollBar(
              surface, bounds, ScrollBarPart.DownRightArrow, state);
            break;

          // The size grip always draws right-aligned, using the window part that DrawSizeBox
          // takes.
          case NativeMethods.DFCS_SCROLLSIZEGRIP:

            ((IScrollableControlRenderer)this).DrawSizeBox(
              surface, bounds, SizeBoxStyle.RightAlign);
            break;

          default:
            break;
        }
      }
      else
      {
        // Frame control types other than buttons and scroll elements are not drawn and report
        // false.
        retVal = false;
      }

      // The surface is detached on every path before returning, so the caller's device context is
      // never left bound to the shared surface.
      surface.Detach(hDC);

      return retVal;
    }

    //******************************************************************
    #endregion
		#region IUXThemeRenderer Members

		//******************************************************************

		int IUXThemeRenderer.DrawThemeBackground(IntPtr hTheme, IntPtr hDC, int iPartID,
			int iStateID, ref NativeMethods.RECT pRect, IntPtr pClipRect)
		{
			RectangleX bounds = new RectangleX(pRect.left, pRect.top,
				pRect.right, pRect.bottom);

      // Empty, inverted or oversized rectangles return 1 without drawing. For example, a
      // 4000-pixel-wide request is refused, since it exceeds MAX_RECT_SIZE.
      if (bounds.Width <= 0 || bounds.Width > MAX_RECT_SIZE)
        return 1;
      if (bounds.Height <= 0 || bounds.Height > MAX_RECT_SIZE)
        return 1;

			int part = iPartID - 1;
			int state = iStateID - 1;

      // The method returns 0 when it drew the request and 1 when the class, part or state was not
      // handled or the rectangle was refused.
      int retVal = 0;

      if (hTheme == UxThemeHandles.Button.Handle)
			{
				GDISurface surface = GetSurface();
				surface.Attach(hDC);

				if (part == 0)
        {
          // States beyond the highest index each control takes are clamped to it: 4 for push
          // buttons, 11 for check boxes and 7 for radio buttons. A push button state ID of 7
          // becomes 6 and then 4.
          if (state > 4)
            state = 4;
					((IButtonRenderer)this).DrawButton(surface, bounds, (ButtonStates)state);
        }
				else if (part == 2)
        {
          if (state > 11)
            state = 11;
					((ICheckBoxRenderer)this).DrawCheckBox(surface, bounds,
						ContentAlignment.MiddleCenter, (CheckBoxStates)state);
        }
				else if (part == 1)
        {
          if (state > 7)
            state = 7;
					((IRadioButtonRenderer)this).DrawRadioButton(surface, bounds,
						ContentAlignment.MiddleCenter, (RadioButtonStates)state);
        }
        else
        {
          retVal = 1;
        }

				surface.Detach(hDC);
			}
			else if (hTheme == UxThemeHandles.ComboBox.Handle)
			{
				GDISurface surface = GetSurface();
				surface.Attach(hDC);

				// Combo box class: parts 3 and 4 draw the whole box, while parts 0 and 5 draw only
				// the drop-down button; the state is cast directly.
				if (part == 3)
        {
					((IComboBoxRenderer)this).DrawComboBox(surface, bounds, (ComboBoxStates)state);
        }
				else if (part == 0 || part == 5)
        {
					((IComboBoxRenderer)this).DrawDropDownButton(surface, bounds, (ComboBoxStates)state);
        }
				else if (part == 4)
        {
          ((IComboBoxRenderer)this).DrawComboBox(surface, bounds, (ComboBoxStates)state);
        }
        else
        {
          retVal = 1;
        }

				surface.Detach(hDC);
			}
			else if (hTheme == UxThemeHandles.Toolbar.Handle)
			{
				GDISurface surface = GetSurface();
				surface.Attach(hDC);
				
				// For the toolbar class, only its background is drawn, as a flat menu bar fill.
				// Every other toolbar part is refused.
				if (part == -1)
        {
					surface.FillRectangle(bounds,
						_skin.Metrics.GetSystemBrush(SystemColorIndex.MenuBar));
        }
				else
				{
					retVal = 1;
        }

				surface.Detach(hDC);
			}
			else if (hTheme == UxThemeHandles.ScrollBar.Handle)
			{
				GDISurface surface = GetSurface();
				surface.Attach(hDC);
				
				// Scroll bar part 9 (part ID 10) is the size box corner and gets a plain
				// background fill.
				if (part == 9)
        {
          ((IScrollableControlRenderer)this).DrawSizeBox(surface, bounds);
        }
        else
        {
          // For every part except the arrows, state index 4 is folded down to 1. A thumb with
          // state ID 5 becomes 4 and is drawn with state 1.
          if (part != 0 && state == 4)
            state = 1;

          ScrollBarPart skinPart;
          ScrollBarStates skinState;
          ScrollBarType barType;

          // GetScrollBarMetrics decides orientation, part and state together. An unknown
          // combination returns false and the request is refused.
          if (GetScrollBarMetrics(part, state, out barType, out skinPart, out skinState))
          {
            if (barType == ScrollBarType.Vertical)
            {
              ((IScrollableControlRenderer)this).DrawVerticalScrollBar(surface, bounds,
                skinPart, skinState);
            }
            else
            {
              ((IScrollableControlRenderer)this).DrawHorizontalScrollBar(surface, bounds,
                skinPart, skinState);
            }
          }
          else
          {
            retVal = 1;
          }
        }
				surface.Detach(hDC);
			}
			else if (hTheme == UxThemeHandles.Edit.Handle)
			{
				GDISurface surface = GetSurface();
				surface.Attach(hDC);

				if (part == 0)
        {
					((ITextBoxRenderer)this).DrawBorder(surface, bounds, 
						TextBoxStates.Normal);
        }
        else
        {
          retVal = 1;
        }

				surface.Detach(hDC);
			}
			else if (hTheme == UxThemeHandles.Header.Handle)
			{
				GDISurface surface = GetSurface();
				surface.Attach(hDC);

				// Edit, header and tree view classes handle one part each (edit border, header
				// item, tree glyph) and refuse all others.
				if (part == 0)
        {
					((IHeaderRenderer)this).DrawHeaderItem(surface, bounds, HeaderParts.HeaderItem,
						(HeaderItemStates)state);
        }
        else
        {
          retVal = 1;
        }

				surface.Detach(hDC);
			}
			else if (hTheme == UxThemeHandles.Spin.Handle)
			{
				GDISurface surface = GetSurface();
				surface.Attach(hDC);
				
				// Spin parts 0 to 3 map in order to up, down, horizontal up and horizontal down;
				// the state is cast directly.
				if (part == 0)
        {
					((IUpDownRenderer)this).DrawButton(surface, bounds, UpDownParts.Up,
						(UpDownButtonStates)state);
        }
				else if (part == 1)
        {
					((IUpDownRenderer)this).DrawButton(surface, bounds, UpDownParts.Down,
						(UpDownButtonStates)state);
        }
        else if (part == 2)
        {
          ((IUpDownRenderer)this).DrawButton(surface, bounds, UpDownParts.UpHorz,
            (UpDownButtonStates)state);
        }
        else if (part == 3)
        {
          ((IUpDownRenderer)this).DrawButton(surface, bounds, UpDownParts.DownHorz,
            (UpDownButtonStates)state);
        }
        else
        {
          retVal = 1;
        }

				surface.Detach(hDC);
			}
			else if (hTheme == UxThemeHandles.TabControl.Handle)
			{
				GDISurface surface = GetSurface();
				surface.Attach(hDC);

        // Tab class: 9 is the page body and 8 the pane. Parts 0 to 3 and 4 to 7 select the same
        // four tab shapes. Everything uses top alignment, so no flipping happens here.
        if (part == 9)
        {
          ((ITabPageRenderer)this).DrawBody(surface, bounds, bounds, 
            TabBodyStates.Normal, TabAlignment.Top);
        }
				else if (part == 8)
        {
          ((ITabControlRenderer)this).DrawPane(surface, bounds, 
            TabPaneStates.Normal, TabAlignment.Top);
        }
				else if (part == 0 || part == 4)
        {
          ((ITabControlRenderer)this).DrawTab(surface, bounds, TabPart.TopTabItem, 
            (TabItemStates)state, TabAlignment.Top);
        }
				else if (part == 1 || part == 5)
        {
          ((ITabControlRenderer)this).DrawTab(surface, bounds, TabPart.TopTabItemLeftEdge, 
            (TabItemStates)state, TabAlignment.Top);
        }
        else if (part == 2 || part == 6)
        {
          ((ITabControlRenderer)this).DrawTab(surface, bounds, TabPart.TopTabItemRightEdge, 
            (TabItemStates)state, TabAlignment.Top);
        }
        else if (part == 3 || part == 7)
        {
          ((ITabControlRenderer)this).DrawTab(surface, bounds, TabPart.TopTabItemBothEdge, 
            (TabItemStates)state, TabAlignment.Top);
        }
        else
        {
          retVal = 1;
        }
        
        surface.Detach(hDC);
			}
			else if (hTheme == UxThemeHandles.TreeView.Handle)
			{
				GDISurface surface = GetSurface();
				surface.Attach(hDC);

				if (part == 1)
        {
					((ITreeViewRenderer)this).DrawGlyph(surface, bounds, (TreeViewGlyphStates)state);
        }
        else
        {
          retVal = 1;
        }

				surface.Detach(hDC);
			}
			else if (hTheme == UxThemeHandles.StatusBar.Handle)
			{
				GDISurface surface = GetSurface();
				surface.Attach(hDC);

				// Status bar class: -1 is the background, 0 a pane, 1 the gripper pane, and 2 the
				// gripper, with the state value as the gripper style.
				if (part == -1)
        {
					((IStatusBarRenderer)this).DrawBackground(surface, bounds, StatusBarStates.Normal);
        }
				else if (part == 2)
        {
					((IStatusBarRenderer)this).DrawGripper(surface, bounds, (StatusBarGripperStyle)state);
        }
				else if (part == 0)
        {
					((IStatusBarRenderer)this).DrawStatusBar(surface, bounds, StatusBarParts.Pane,
						StatusBarStates.Normal);
        }
				else if (part == 1)
        {
					((IStatusBarRenderer)this).DrawStatusBar(surface, bounds, StatusBarParts.GripperPane,
						StatusBarStates.Normal);
        }
        else
        {
          retVal = 1;
        }
        
        surface.Detach(hDC);
      }
			else if (hTheme == UxThemeHandles.Window.Handle)
			{
				GDISurface surface = GetSurface();
				surface.Attach(hDC);

				// Window class: parts 1 and 5 both draw the small caption in its normal state, and
				// part 25 the size box; other window parts are refused.
				if (part == 1 || part == 5)
        {
					((IFormRenderer)this).DrawForm(surface, bounds,
						FormPart.SmallCaption, FormStates.Normal);
        }
				else if (part == 25)
        {
					((IScrollableControlRenderer)this).DrawSizeBox(surface, bounds,
						SizeBoxStyle.RightAlign);
        }
        else
        {
          retVal = 1;
        }
        
        surface.Detach(hDC);
      }
      else
      {
        // Theme handles not listed above are refused without touching the surface.
        retVal = 1;
      }

      return retVal;
		}

		//******************************************************************

		private bool GetScrollBarMetrics(int uxPart, int uxState, out ScrollBarType bar,
			out ScrollBarPart part, out ScrollBarStates state)
		{
			// Splits a theme scroll bar part and state into orientation, skin part and skin state.
			// Every branch assigns all three outputs, since out parameters must be set on every
			// path, even when false is returned.
			bool retVal = true;

			switch (uxPart)
			{
				case 0:

          // Arrow states come in groups of four: 0 to 3 up, 4 to 7 down, 8 to 11 left, 12 to 15
          // right, each as normal, hot, pressed and disabled.
          switch (uxState)
					{
						case 0:
							bar = ScrollBarType.Vertical;
							part = ScrollBarPart.UpLeftArrow;
							state = ScrollBarStates.Normal;
							break;

						case 1:
							bar = ScrollBarType.Vertical;
							part = ScrollBarPart.UpLeftArrow;
							state = ScrollBarStates.Hot;
							break;

						case 2:
							bar = ScrollBarType.Vertical;
							part = ScrollBarPart.UpLeftArrow;
							state = ScrollBarStates.Pressed;
							break;

						case 3:
							bar = ScrollBarType.Vertical;
							part = ScrollBarPart.UpLeftArrow;
							state = ScrollBarStates.Disabled;
              break;

            // States 16 to 19 add one more state for each arrow in the same up, down, left, right
            // order, and all of them draw as hot.
            case 16:
              bar = ScrollBarType.Vertical;
              part = ScrollBarPart.UpLeftArrow;
              state = ScrollBarStates.Hot;
              break;

						case 4:
							bar = ScrollBarType.Vertical;
							part = ScrollBarPart.DownRightArrow;
							state = ScrollBarStates.Normal;
							break;

						case 5:
							bar = ScrollBarType.Vertical;
							part = ScrollBarPart.DownRightArrow;
							state = ScrollBarStates.Hot;
							break;

						case 6:
							bar = ScrollBarType.Vertical;
							part = ScrollBarPart.DownRightArrow;
							state = ScrollBarStates.Pressed;
							break;

						case 7:
							bar = ScrollBarType.Vertical;
							part = ScrollBarPart.DownRightArrow;
							state = ScrollBarStates.Disabled;
              break;

            case 17:
              bar = ScrollBarType.Vertical;
              part = ScrollBarPart.DownRightArrow;
              state = ScrollBarStates.Hot;
              break;

						case 8:
							bar = ScrollBarType.Horizontal;
							part = ScrollBarPart.UpLeftArrow;
							state = ScrollBarStates.Normal;
							break;

						case 9:
							bar = ScrollBarType.Horizontal;
							part = ScrollBarPart.UpLeftArrow;
							state = ScrollBarStates.Hot;
							break;

						case 10:
							bar = ScrollBarType.Horizontal;
							part = ScrollBarPart.UpLeftArrow;
							state = ScrollBarStates.Pressed;
							break;

						case 11:
							bar = ScrollBarType.Horizontal;
							part = ScrollBarPart.UpLeftArrow;
							state = ScrollBarStates.Disabled;
              break;

            case 18:
              bar = ScrollBarType.Horizontal;
              part = ScrollBarPart.UpLeftArrow;
              state = ScrollBarStates.Hot;
						  break;

						case 12:
							bar = ScrollBarType.Horizontal;
							part = ScrollBarPart.DownRightArrow;
							state = ScrollBarStates.Normal;
							break;

						case 13:
							bar = ScrollBarType.Horizontal;
							part = ScrollBarPart.DownRightArrow;
							state = ScrollBarStates.Hot;
							break;

						case 14:
							bar = ScrollBarType.Horizontal;
							part = ScrollBarPart.DownRightArrow;
							state = ScrollBarStates.Pressed;
							break;

						case 15:
							bar = ScrollBarType.Horizontal;
							part = ScrollBarPart.DownRightArrow;
							state = ScrollBarStates.Disabled;
              break;

            case 19:
              bar = ScrollBarType.Horizontal;
              part = ScrollBarPart.DownRightArrow;
              state = ScrollBarStates.Hot;
              break;

						// An arrow state outside 0 to 19 fills the outputs with placeholders and
						// reports false.
						default:
							bar = ScrollBarType.Vertical;
							part = ScrollBarPart.Thumb;
							state = ScrollBarStates.Normal;
							retVal = false;
							break;
					}

					break;

        // Non-arrow parts: 2, 8, 5 and 6 are the vertical thumb, gripper, upper track and lower
        // track. Their states are cast directly without range checks.
        case 2:
          bar = ScrollBarType.Vertical;
          part = ScrollBarPart.Thumb;
          state = (ScrollBarStates)uxState;
          break;

        case 8:
          bar = ScrollBarType.Vertical;
          part = ScrollBarPart.Gripper;
          state = (ScrollBarStates)uxState;
          break;

        case 5:
          bar = ScrollBarType.Vertical;
          part = ScrollBarPart.UpLeftTrack;
          state = (ScrollBarStates)uxState;
          break;

        case 6:
          bar = ScrollBarType.Vertical;
          part = ScrollBarPart.DownRightTrack;
          state = (ScrollBarStates)uxState;
          break;

				// Parts 1, 7, 3 and 4 are the horizontal thumb, gripper, left track and right
				// track.
				case 1:
					bar = ScrollBarType.Horizontal;
					part = ScrollBarPart.Thumb;
					state = (ScrollBarStates)uxState;
					break;

				case 7:
					bar = ScrollBarType.Horizontal;
					part = ScrollBarPart.Gripper;
					state = (ScrollBarStates)uxState;
					break;

				case 3:
					bar = ScrollBarType.Horizontal;
					part = ScrollBarPart.UpLeftTrack;
					state = (ScrollBarStates)uxState;
					break;

				case 4:
					bar = ScrollBarType.Horizontal;
					part = ScrollBarPart.DownRightTrack;
					state = (ScrollBarStates)uxState;
					break;

				// Any other part reports false with placeholder outputs.
				default:
					bar = ScrollBarType.Vertical;
					part = ScrollBarPart.Thumb;
					state = ScrollBarStates.Normal;
					retVal = false;
					break;
			}

			return retVal;
		}
		#endregion
    //******************************************************************
    #region Public Methods
    //******************************************************************

    public GDISurface GetSurface(Size size)
    {
      // Resizing before resetting the clip means a clip left from an earlier draw never limits the
      // new one.
      _surface.Size = size;
      _surface.ResetClip();
      return _surface;
    }

    //******************************************************************

    public GDISurface GetDoubleBuffer(Size size)
    {
      // The double buffer follows the same resize-then-reset pattern as the scratch surface but is
      // a separate object, so both can be in use at once.
      _doubleBuffer.Size = size;
      _doubleBuffer.ResetClip();
      return _doubleBuffer;
    }

    //******************************************************************

    public GDISurface GetSurface()
    {
      // Keeps the current size and only clears the clip. This is the form the native entry points
      // use before attaching a device context.
      _surface.ResetClip();
      return _surface;
    }

    //******************************************************************

    public GDISurface GetDoubleBuffer()
    {
      _doubleBuffer.ResetClip();
      return _doubleBuffer;
    }

    //******************************************************************
    #endregion
    //******************************************************************
    #region IRendererContext Members
    //******************************************************************

    GDIColor IRendererContext.GetSystemColor(KnownColor index)
    {
      // All four colour and brush lookups pass straight to the skin metrics, so other parts of the
      // engine see the skin's system colours.
      return _skin.Metrics.GetSystemColor(index);
    }

    //******************************************************************

    GDIBrush IRendererContext.GetSystemBrush(KnownColor index)
    {
      return _skin.Metrics.GetSystemBrush(index);
    }

    //******************************************************************

    GDIColor IRendererContext.GetSystemColor(SystemColorIndex index)
    {
      return _skin.Metrics.GetSystemColor(index);
    }

    //******************************************************************

    GDIBrush IRendererContext.GetSystemBrush(SystemColorIndex index)
    {
      return _skin.Metrics.GetSystemBrush(index);
    }

    //******************************************************************

		GDIBrush IRendererContext.DefaultBkgrdBrush
    {
      get { return _skin.Metrics.BkgrdBrush; }
    }

    //******************************************************************

    GDIBrush IRendererContext.DefaultWindowBrush
    {
      get { return _skin.Metrics.WindowBrush; }
    }

    //******************************************************************

    bool IRendererContext.EnableTextShadow
    {
      get { return _enableTextShadow; }
    }

    //******************************************************************

    bool IRendererContext.EnableToggleButtons
    {
      get { return _enableToggleButtons; }
    }
    //******************************************************************

    bool IRendererContext.EnableFlatStyles
    {
      get { return _enableFlatStyles; }
    }
    //******************************************************************

    bool IRendererContext.EnableVisualStyles
    {
      get { return _enableVisualStyles; }
    }

    //******************************************************************

    bool IRendererContext.EraseControlBackground
    {
      get { return _eraseControlBkgrd; }
    }
   //******************************************************************

    bool IRendererContext.OverrideControlColors
    {
      get { return _overrideControlColors; }
    }
    //******************************************************************

    bool IRendererContext.OverrideControlFonts
    {
      get { return _overrideControlFonts; }
    }

    //******************************************************************

    bool IRendererContext.IsDisposed
    {
      // Becomes true only after an explicit Dispose; the finalizer path leaves it false.
      get { return _disposed; }
    }

    //******************************************************************
    #endregion
    //******************************************************************
    #region Private Methods
    //******************************************************************

		GDIColor GetButtonTextColor(VisualStylePart part, GDIColor color, bool disabled)
		{
			// Resolves the text colour for buttons, check boxes, radio buttons and group boxes
			// from the disabled flag, the caller's colour and the part's own colours.
			GDIColor sColor;

      // Disabled text always ignores the caller's colour and uses the part's disabled colour, or
      // the skin's gray text when the part has none.
      if (disabled)
      {
        if (part.DisabledTextColor.IsEmpty)
          sColor = _skin.Metrics.GrayText;
        else
          sColor = part.DisabledTextColor;
      }
			else if (color.IsEmpty || color.ColorIndex == KnownColor.ControlText)
			{
        // An empty or ControlText colour means the control was left at its default. The part's
        // text colour wins, then the skin's button text.
        if (part.TextColor.IsEmpty)
        {
          sColor = _skin.Metrics.BtnText;
          // If the metrics have no button text colour either, the colour of the skin's button
          // element is used, so check boxes can inherit from buttons.
          if (sColor.IsEmpty)
            sColor = _skin.Button.Element.TextColor;
        }
        else
          sColor = part.TextColor;
      }
			else if (color.IsSystemColor)
      {
				// A system colour set by the caller is swapped for the skin's version of the same
				// colour. For example, a control set to SystemColors.Highlight draws in the skin's
				// highlight colour.
				sColor = _skin.Metrics.GetSystemColor(color.ColorIndex);
      }
			else
      {
				sColor = color;
      }

			return sColor;
		}

		//******************************************************************

    GDIColor GetWindowTextColor(VisualStylePart part)
    {
      // Text colour for list, tree, edit, combo and spin controls: the part's text colour, or the
      // skin's window text when it has none.
      GDIColor color;
      
      if (part.TextColor.IsEmpty)
      {
    		color = _skin.Metrics.WindowText;
      }
      else
      {
        color = part.TextColor;
      }

      // If the chosen colour equals the skin's window background, window text is used instead, so
      // the text never matches the background it is drawn on.
      if (color == _skin.Metrics.Window)
        color = _skin.Metrics.WindowText;

      return color;
    }

		//******************************************************************

		GDIColor GetWindowBackColor(VisualStylePart part, bool disabled)
    {
    	GDIColor color;
    	
      // Disabled controls take the part's disabled back colour or the button face. Enabled ones
      // take the part's back colour or the skin's window colour.
      if (disabled)
      {
        if (part.DisabledBackColor.IsEmpty)
          color = _skin.Metrics.ButtonFace;
        else
          color = part.DisabledBackColor;
      }
      else if (part.BackColor.IsEmpty)
      {
    		color = _skin.Metrics.Window;
      }
      else
      {
        color = part.BackColor;
      }
      
      return color;
    }

		//******************************************************************

		GDIBrush GetWindowBkgrdBrush(VisualStylePart part, bool disabled)
    {
    	GDIBrush brush;

    	// Brushes fall back differently by state: disabled ones fall back to the general
    	// background brush, enabled ones to the window brush.
    	if (disabled)
    	{
    		brush = part.GetDisabledBkgrdBrush();
    		if (brush == null)
    			brush = _skin.Metrics.BkgrdBrush;
    	}
    	else
    	{
    		brush = part.GetBkgrdBrush();
    		if (brush == null)
    			brush = _skin.Metrics.WindowBrush;
    	}

    	return brush;
    }

    //******************************************************************

    GDIColor GetWindowTextColor(VisualStylePart part, GDIColor color)
    {
			GDIColor sColor;

			// Like the single-argument overload, but it honours a caller colour: only empty or
			// WindowText is treated as the default, and other system colours are remapped through
			// the skin.
			if (color.IsEmpty || color.ColorIndex == KnownColor.WindowText)
			{
        if (part.TextColor.IsEmpty)
        {
        	sColor = _skin.Metrics.WindowText;
        }
        else
        {
          sColor = part.TextColor;
        }
      		
        if (sColor == _skin.Metrics.Window)
        	sColor = _skin.Metrics.WindowText;
      }
			else if (color.IsSystemColor)
			{
				sColor = _skin.Metrics.GetSystemColor(color.ColorIndex);
			}
			else
			{
				sColor = color;
      }
      
      return sColor;
    }

		//******************************************************************

		GDIColor GetWindowBackColor(VisualStylePart part, GDIColor color, bool disabled)
    {
			GDIColor sColor;

    	// The back colour counterpart: disabled ignores the caller's colour, and empty or Window
    	// means the default. Other system colours are remapped and any other colour is kept.
    	if (disabled)
      {
        if (part.DisabledBackColor.IsEmpty)
          sColor = _skin.Metrics.ButtonFace;
        else
          sColor = part.DisabledBackColor;
	   }
      else if (color.IsEmpty || color.ColorIndex == KnownColor.Window)
      {
        if (part.BackColor.IsEmpty)
        {
        	sColor = _skin.Metrics.Window;
      	}
        else
        {
          sColor = part.BackColor;
      	}
      }
      else if (color.IsSystemColor)
      {
      	sColor = _skin.Metrics.GetSystemColor(color.ColorIndex);
			}
      else
      {
      	sColor = color;
			}
			
			return sColor;
    }

    //******************************************************************

    IntPtr CreateClipRegion(RectangleX bounds, RectangleX excluded)
    {
      // Builds a region covering bounds with excluded cut out of it. In DrawGroupBox these are the
      // box and the measured caption.
      IntPtr hClipRgn = NativeMethods.CreateRectRgn(
        bounds.Left, bounds.Top, bounds.Right, bounds.Bottom);
      IntPtr hExcludeRgn = NativeMethods.CreateRectRgn(
        excluded.Left, excluded.Top, excluded.Right, excluded.Bottom);
      // RGN_DIFF writes the difference into the first region, so the second one is no longer
      // needed and is deleted straight away.
      NativeMethods.CombineRgn(hClipRgn, hClipRgn, hExcludeRgn, NativeMethods.RGN_DIFF);
      NativeMethods.DeleteObject(hExcludeRgn);
      // The caller owns the returned region and must delete it once the surface no longer uses it
      // as a clip.
      return hClipRgn;
    }

    //******************************************************************
    #endregion
    //******************************************************************
    #region Properties
    //******************************************************************

    public VisualStyleSkin Skin
		{
			// Returns null after Dispose, since disposal clears the skin reference.
			get	{	return _skin;	}
		}

		//******************************************************************

		public ToolStripRenderer ToolStripRenderer
		{
			// The renderer stored here is what IToolStripRenderer.ToolStripRenderer hands back.
			// Setting it after construction is the only way it gets a value.
			get	{	return _toolStripRenderer;	}
			set	{	_toolStripRenderer = value;	}
		}
		
		//******************************************************************

		public bool UseSystemFonts
    {
      // The option properties below are write-only. Their values are read back only through the
      // interface members that report them, such as IRendererContext and IFormRenderer.
      set	{	_useSystemFonts = value;	}
    }

    //******************************************************************

    public bool FlatMenus
    {
      set	{	_flatMenus = value; }
    }

    //******************************************************************

    public bool EnableTextShadow
    {
      set	{	_enableTextShadow = value; }
    }

    //******************************************************************

    public bool EnableFlatStyles
    {
      set	{	_enableFlatStyles = value; }
    }

    //******************************************************************
    
    public bool EnableToggleButtons
    {
      set	{	_enableToggleButtons = value; }
    }
    
    //******************************************************************

    public bool EnableVisualStyles
    {
    	set	{	_enableVisualStyles = value; }
    }

    //******************************************************************

    public bool EraseControlBackground
    {
      set { _eraseControlBkgrd = value; }
    }

    //******************************************************************
    
    public bool EraseClippedControls
    {
    	set	{	_eraseClippedControls = value; }
    }

    //******************************************************************

    public bool ShowMDIMenu
    {
      set { _showMDIMenu = value; }
    }

    //******************************************************************

    public bool ShowFocusCues
    {
      set { _showFocusCues = value; }
    }

    //******************************************************************
    
    public bool EnableAeroTransitions
    {
      set	{	_enableAeroTrans = value; }
    }
    
    //******************************************************************

    public bool EnableAeroOptimizations
    {
      set { _enableAeroOpt = value; }
    }

    //******************************************************************

    public bool OverrideControlColors
    {
      set { _overrideControlColors = value; }
    }

    //******************************************************************

    public bool OverrideControlFonts
    {
      set { _overrideControlFonts = value; }
    }

    //******************************************************************
    #endregion
  }
}
