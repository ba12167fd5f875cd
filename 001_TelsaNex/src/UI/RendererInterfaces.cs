/*
 * The drawing contracts the extenders hold their renderer by: one interface per kind of control,
 * each reaching the shared surfaces, system colours and option flags through IRendererContext.
 * SkinRenderer implements them all explicitly. IButtonRenderer lives in IButtonRenderer.cs.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;
using TelsaNex.Drawing;

namespace TelsaNex.UI
{
	/// <summary>
	/// The common base of every renderer interface here, reached directly or through
	/// IScrollableControlRenderer, so a holder of any of them can read colours and flags without a
	/// second cast. PrintPreviewExtender, for example, tests OverrideControlColors and then calls
	/// GetSystemColor(KnownColor) to replace a system BackColor.
	/// </summary>
	internal interface IRendererContext
	{
		/// <summary>
		/// The overloads come in pairs split by index type. KnownColor suits a colour taken from a
		/// control's Color, as in PrintPreviewExtender, which passes _backColor.ToKnownColor() and
		/// converts the result back with ToColor(). SystemColorIndex covers the library's own
		/// indexes.
		/// </summary>
		GDIColor GetSystemColor(KnownColor index);
		GDIBrush GetSystemBrush(KnownColor index);
		GDIColor GetSystemColor(SystemColorIndex index);
		GDIBrush GetSystemBrush(SystemColorIndex index);
		GDIBrush DefaultBkgrdBrush { get; }
		GDIBrush DefaultWindowBrush { get; }
		/// <summary>
		/// These are option flags that the extenders read. PrintPreviewExtender checks
		/// OverrideControlColors before it writes a palette colour. Its restore path writes the
		/// saved colour back whenever that colour is a system colour, without reading this flag.
		/// </summary>
		bool EnableTextShadow { get; }
		bool EnableToggleButtons { get; }
		bool EnableFlatStyles { get; }
		bool EnableVisualStyles { get; }
		bool EraseControlBackground { get; }
		bool OverrideControlColors { get; }
		bool OverrideControlFonts { get; }
		bool IsDisposed { get; }
		/// <summary>
		/// Each method takes only the size the caller needs. The interface says nothing about who
		/// owns or disposes the returned surface, so that rule comes from the implementing class.
		/// </summary>
		GDISurface GetSurface(Size size);
		GDISurface GetDoubleBuffer(Size size);
	}

	/// <summary>
	/// ICheckBoxRenderer and IRadioButtonRenderer have matching members but take separate state
	/// enums, so a state value cannot pass from one to the other without a cast. Only the
	/// radio-button interface adds BkgrdBrush.
	/// </summary>
	internal interface ICheckBoxRenderer : IRendererContext
	{
		void DrawCheckBox(GDISurface surface, RectangleX bounds, ContentAlignment alignment, CheckBoxStates state);
		void DrawFocusRectangle(GDISurface surface, string text, RectangleX bounds, GDIFont font, uint format);
		void DrawButton(GDISurface surface, RectangleX bounds, CheckBoxStates state);
		void DrawText(GDISurface surface, string text, RectangleX bounds, GDIFont font, uint format, GDIColor color, CheckBoxStates state);
		/// <summary>
		/// textRect is passed by ref, so the implementation can write a changed text rectangle back
		/// into the caller's variable. The caller then reads it after DrawImage returns.
		/// </summary>
		uint DrawImage(GDISurface surface, Image image, Rectangle bounds, ContentAlignment imageAlign, string text, GDIFont font, ContentAlignment textAlign, ref RectangleX textRect, TextImageRelation textImageRelation, bool enabled);
		Size ButtonSize { get; }
	}

	internal interface IRadioButtonRenderer : IRendererContext
	{
		void DrawRadioButton(GDISurface surface, RectangleX bounds, ContentAlignment alignment, RadioButtonStates state);
		void DrawFocusRectangle(GDISurface surface, string text, RectangleX bounds, GDIFont font, uint format);
		void DrawButton(GDISurface surface, RectangleX bounds, RadioButtonStates state);
		void DrawText(GDISurface surface, string text, RectangleX bounds, GDIFont font, uint format, GDIColor color, RadioButtonStates state);
		uint DrawImage(GDISurface surface, Image image, Rectangle bounds, ContentAlignment imageAlign, string text, GDIFont font, ContentAlignment textAlign, ref RectangleX textRect, TextImageRelation textImageRelation, bool enabled);
		GDIBrush BkgrdBrush { get; }
		Size ButtonSize { get; }
	}

	/// <summary>
	/// IsTransparent is a plain property here and in ITabControlRenderer. IToolBarRenderer,
	/// ITrackBarRenderer and IFormRenderer instead ask it per part, through a method that takes the
	/// part.
	/// </summary>
	internal interface IGroupBoxRenderer : IRendererContext
	{
		/// <summary>
		/// The background brush comes from the caller as an argument, and the interface has no
		/// brush of its own to fall back on.
		/// </summary>
		void DrawGroupBox(GDISurface surface, string text, RectangleX bounds, GDIFont font, uint format, GDIColor color, GroupBoxStates state, GDIBrush bkgrdBrush);
		void DrawBackground(GDISurface surface, RectangleX bounds, GroupBoxStates state);
		bool IsTransparent { get; }
	}

	internal interface ILabelRenderer : IRendererContext
	{
		void DrawBorder(GDISurface surface, RectangleX bounds, BorderStyle style, LabelStates state);
		void DrawText(GDISurface surface, string text, RectangleX bounds, GDIFont font, uint format, GDIColor color, LabelStates state);
	}

	/// <summary>
	/// Holds only a colour and has no draw method. IStaticRenderer and IRebarRenderer likewise
	/// expose only colours and brushes.
	/// </summary>
	internal interface ILinkLabelRenderer : IRendererContext
	{
		GDIColor BackColor { get; }
	}

	internal interface IStaticRenderer : IRendererContext
	{
		GDIColor TextColor { get; }
		GDIColor BackColor { get; }
		GDIBrush BkgrdBrush { get; }
	}

	/// <summary>
	/// The list box, text box, combo box and up-down interfaces share one set of members:
	/// TextColor, BackColor, DisabledBackColor, BkgrdBrush, DisabledBkgrdBrush and BorderSize. Each
	/// has its own state enum for its border or body drawing. The rich text box lacks the two
	/// brushes.
	/// </summary>
	internal interface IListBoxRenderer : IRendererContext
	{
		void DrawBorder(GDISurface surface, RectangleX bounds, ListBoxStates state);
		GDIColor TextColor { get; }
		GDIColor BackColor { get; }
		GDIColor DisabledBackColor { get; }
		GDIBrush BkgrdBrush { get; }
		GDIBrush DisabledBkgrdBrush { get; }
		int BorderSize { get; }
	}

	/// <summary>
	/// The list view and tree view interfaces expose only text and back colours plus a border size,
	/// with no disabled variants.
	/// </summary>
	internal interface IListViewRenderer : IRendererContext
	{
		void DrawBorder(GDISurface surface, RectangleX bounds, ListViewStates state);
		int BorderSize { get; }
		GDIColor TextColor { get; }
		GDIColor BackColor { get; }
	}

	internal interface ITreeViewRenderer : IRendererContext
	{
		void DrawBorder(GDISurface surface, RectangleX bounds, TreeViewStates state);
		/// <summary>
		/// This is the tree view's only extra drawing call beyond the border, and it carries its
		/// own glyph state enum.
		/// </summary>
		void DrawGlyph(GDISurface surface, RectangleX bounds, TreeViewGlyphStates state);
		GDIColor TextColor { get; }
		GDIColor BackColor { get; }
		int BorderSize { get; }
	}

	/// <summary>
	/// EraseBackground takes both the control's bounds and a separate clip rectangle. The same
	/// signature appears on the panel, tab control, user control and form interfaces.
	/// </summary>
	internal interface IPictureBoxRenderer : IRendererContext
	{
		void DrawBorder(GDISurface surface, RectangleX bounds, BorderStyle style, PictureBoxStates state);
		void EraseBackground(GDISurface surface, RectangleX bounds, RectangleX clip);
		GDIBrush BkgrdBrush { get; }
	}

	internal interface IHeaderRenderer : IRendererContext
	{
		void DrawBackground(GDISurface surface, RectangleX bounds);
		void DrawHeaderItem(GDISurface surface, RectangleX bounds, HeaderParts part, HeaderItemStates state);
		/// <summary>
		/// Unlike the label and button DrawText methods, this one takes no colour, so the text
		/// colour must come from the renderer and the header item state.
		/// </summary>
		void DrawText(GDISurface surface, string text, RectangleX bounds, GDIFont font, uint format, HeaderItemStates state);
		void DrawHeaderArrow(GDISurface surface, RectangleX bounds, HeaderParts part, HeaderSortArrowStates state);
	}

	internal interface ITextBoxRenderer : IRendererContext
	{
		void DrawBorder(GDISurface surface, RectangleX bounds, TextBoxStates state);
		GDIColor TextColor { get; }
		GDIColor BackColor { get; }
		GDIColor DisabledBackColor { get; }
		GDIBrush BkgrdBrush { get; }
		GDIBrush DisabledBkgrdBrush { get; }
		int BorderSize { get; }
	}

	internal interface IComboBoxRenderer : IRendererContext
	{
		void DrawComboBox(GDISurface surface, RectangleX bounds, ComboBoxStates state);
		void DrawText(GDISurface surface, string text, RectangleX bounds, GDIFont font, GDIColor color, uint format, ComboBoxStates state);
		void DrawDropDownButton(GDISurface surface, RectangleX bounds, ComboBoxStates state);
		void DrawFocusRectangle(GDISurface surface, RectangleX bounds);
		int ButtonWidth { get; }
		int BorderSize { get; }
		GDIColor TextColor { get; }
		GDIColor BackColor { get; }
		GDIColor DisabledBackColor { get; }
		GDIBrush BkgrdBrush { get; }
		GDIBrush DisabledBkgrdBrush { get; }
	}

	internal interface IRichTextBoxRenderer : IRendererContext
	{
		void DrawBorder(GDISurface surface, RectangleX bounds, RichTextBoxStates state);
		GDIColor TextColor { get; }
		GDIColor BackColor { get; }
		GDIColor DisabledBackColor { get; }
		int BorderSize { get; }
	}

	internal interface IPanelRenderer : IRendererContext
	{
		void DrawBorder(GDISurface surface, RectangleX bounds, BorderStyle style, PanelStates state);
		void EraseBackground(GDISurface surface, RectangleX bounds, RectangleX clip);
		GDIColor BackColor { get; }
		GDIBrush BkgrdBrush { get; }
	}

	/// <summary>
	/// The vertical and horizontal interfaces share DrawScrollBar's signature and differ only in
	/// the arrow size they expose. An explicit implementation can still give each of them its own
	/// body.
	/// </summary>
	internal interface IVScrollBarRenderer : IRendererContext
	{
		void DrawScrollBar(GDISurface surface, RectangleX bounds, ScrollBarPart part, ScrollBarStates state);
		void DrawFocusRectangle(GDISurface surface, RectangleX bounds);
		int ScrollArrowHeight { get; }
	}

	internal interface IHScrollBarRenderer : IRendererContext
	{
		void DrawScrollBar(GDISurface surface, RectangleX bounds, ScrollBarPart part, ScrollBarStates state);
		void DrawFocusRectangle(GDISurface surface, RectangleX bounds);
		int ScrollArrowWidth { get; }
	}

	/// <summary>
	/// The tab strip and the page body are split between two interfaces. ITabControlRenderer draws
	/// tabs and the pane, and ITabPageRenderer draws a page's border and body within a clip.
	/// </summary>
	internal interface ITabControlRenderer : IRendererContext
	{
		void DrawTab(GDISurface surface, RectangleX bounds, TabPart part, TabItemStates state, TabAlignment alignment);
		void DrawText(GDISurface surface, string text, RectangleX bounds, GDIFont font, uint format);
		void DrawFocusRectangle(GDISurface surface, string text, RectangleX bounds, GDIFont font, uint format);
		void DrawPane(GDISurface surface, RectangleX bounds, TabPaneStates state, TabAlignment alignment);
		void EraseBackground(GDISurface surface, RectangleX bounds, RectangleX clip);
		bool IsTransparent { get; }
	}

	internal interface ITabPageRenderer : IRendererContext
	{
		void DrawBorder(GDISurface surface, RectangleX bounds, BorderStyle style);
		void DrawBody(GDISurface surface, RectangleX bounds, RectangleX clip, TabBodyStates state, TabAlignment alignment);
		GDIColor BackColor { get; }
		GDIBrush BkgrdBrush { get; }
	}

	internal interface IUpDownRenderer : IRendererContext
	{
		void DrawBorder(GDISurface surface, RectangleX bounds, UpDownStates state);
		void DrawButton(GDISurface surface, RectangleX bounds, UpDownParts part, UpDownButtonStates state);
		GDIColor TextColor { get; }
		GDIColor BackColor { get; }
		GDIColor DisabledBackColor { get; }
		GDIBrush BkgrdBrush { get; }
		GDIBrush DisabledBkgrdBrush { get; }
		int BorderSize { get; }
	}

	internal interface IProgressBarRenderer : IRendererContext
	{
		void DrawProgressBar(GDISurface surface, RectangleX bounds, ProgressBarPart part, ProgressBarStates state);
		/// <summary>
		/// The chunk is drawn separately from the bar. ChunkSize gives the caller the step it needs
		/// to lay chunks out across the bar.
		/// </summary>
		void DrawProgressChunk(GDISurface surface, RectangleX bounds, ProgressBarPart part, ProgressBarStates state);
		int ChunkSize { get; }
		int BorderSize { get; }
	}

	internal interface IStatusBarRenderer : IRendererContext
	{
		void DrawBackground(GDISurface surface, RectangleX bounds, StatusBarStates state);
		void DrawStatusBar(GDISurface surface, RectangleX bounds, StatusBarParts part, StatusBarStates state);
		void DrawGripper(GDISurface surface, RectangleX bounds, StatusBarGripperStyle style);
		void DrawText(GDISurface surface, string text, RectangleX bounds, GDIFont font, uint format);
		/// <summary>
		/// This method measures rather than draws, and returns the rectangle the text would take
		/// for the given bounds, font and format.
		/// </summary>
		RectangleX GetTextLayout(GDISurface surface, string text, RectangleX bounds, GDIFont font, uint format);
	}

	internal interface IToolBarRenderer : IRendererContext
	{
		void DrawBorder(GDISurface surface, RectangleX bounds, SystemBorderStyle style);
		void DrawBackground(GDISurface surface, RectangleX bounds, ToolBarStates state);
		void DrawToolbar(GDISurface surface, RectangleX bounds, ToolBarParts part, ToolBarStates state);
		void DrawButton(GDISurface surface, RectangleX bounds, ToolBarParts part, ToolBarButtonStates state);
		void DrawText(GDISurface surface, string text, RectangleX bounds, ToolBarParts part, GDIFont font, uint format, ToolBarButtonStates state);
		GDIColor BackColor { get; }
		GDIBrush BkgrdBrush { get; }
		GDIBrush TransparentBkgrdBrush { get; }
		/// <summary>
		/// Transparency and content margins are asked per toolbar part, so a caller can pass each
		/// part in turn.
		/// </summary>
		bool IsTransparent(ToolBarParts part);
		Margins GetContentMargins(ToolBarParts part);
	}

	internal interface IRebarRenderer : IRendererContext
	{
		GDIColor BackColor { get; }
		GDIBrush BkgrdBrush { get; }
	}

	internal interface ITrackBarRenderer : IRendererContext
	{
		void DrawTrackBar(GDISurface surface, RectangleX bounds, TrackBarParts part, TrackBarStates state);
		void DrawThumb(GDISurface surface, RectangleX bounds, TrackBarParts part, TrackBarThumbStates state);
		GDIColor BackColor { get; }
		GDIBrush BkgrdBrush { get; }
		bool IsTransparent(TrackBarParts part);
	}

	internal interface IMonthCalendarRenderer : IRendererContext
	{
		void DrawNextButton(GDISurface surface, RectangleX bounds, UpDownButtonStates state);
		void DrawPrevButton(GDISurface surface, RectangleX bounds, UpDownButtonStates state);
		GDIBrush BkgrdBrush { get; }
	}

	/// <summary>
	/// PrintPreviewExtender casts whatever object is assigned to its Renderer to this interface
	/// before passing it to the base. An object lacking the interface therefore throws
	/// InvalidCastException in that setter. The extender calls DrawBorder with ClientEdge only when
	/// WS_EX_CLIENTEDGE is set, and before the base paints the rest of the frame.
	/// </summary>
	internal interface IScrollableControlRenderer : IRendererContext
	{
		void DrawBorder(GDISurface surface, RectangleX bounds, SystemBorderStyle style);
		void DrawVerticalScrollBar(GDISurface surface, RectangleX bounds, ScrollBarPart part, ScrollBarStates state);
		void DrawHorizontalScrollBar(GDISurface surface, RectangleX bounds, ScrollBarPart part, ScrollBarStates state);
		/// <summary>
		/// There are two overloads, one with a SizeBoxStyle and one without, for the corner box
		/// shown when both bars are visible.
		/// </summary>
		void DrawSizeBox(GDISurface surface, RectangleX bounds, SizeBoxStyle style);
		void DrawSizeBox(GDISurface surface, RectangleX bounds);
		int VerticalScrollBarWidth { get; }
		int HorizontalScrollBarHeight { get; }
	}

	/// <summary>
	/// Because this extends IScrollableControlRenderer, such an object also passes the cast in the
	/// scrollable extenders. The same holds for IMDIClientRenderer and IFormRenderer.
	/// </summary>
	internal interface IUserControlRenderer : IScrollableControlRenderer
	{
		void EraseBackground(GDISurface surface, RectangleX bounds, RectangleX clip);
		GDIColor BackColor { get; }
		GDIBrush BkgrdBrush { get; }
	}

	/// <summary>
	/// FlatMenus is declared here and again in IToolStripRenderer. A class that implements both
	/// explicitly has two separate members, which may differ.
	/// </summary>
	internal interface IMenuRenderer : IRendererContext
	{
		void DrawMenuBar(GDISurface surface, RectangleX bounds, MenuBarStates state);
		void DrawMenuItem(GDISurface surface, MenuParts part, RectangleX bounds, MenuStates state);
		void DrawMenuText(GDISurface surface, MenuParts part, RectangleX bounds, string text, uint format, MenuStates state);
		GDIFont MenuFont { get; }
		bool FlatMenus { get; }
	}

	internal interface IDateTimePickerRenderer : IRendererContext
	{
		void DrawBorder(GDISurface surface, RectangleX bounds, DateTimeStates state);
		void DrawDropDownButton(GDISurface surface, RectangleX bounds, DateTimeButtonStates state);
		void DrawText(GDISurface surface, string text, RectangleX bounds, GDIFont font, uint format, DateTimeStates state);
		GDIBrush DisabledBkgrdBrush { get; }
		GDIColor CalendarForeColor { get; }
		GDIColor CalendarMonthBackground { get; }
		GDIColor CalendarTitleBackColor { get; }
		GDIColor CalendarTitleForeColor { get; }
		GDIColor CalendarTrailingForeColor { get; }
		int BorderSize { get; }
	}

	/// <summary>
	/// Unlike most interfaces here, this one works on raw theme and device context handles instead
	/// of a GDISurface. It also hands out a Windows Forms ToolStripRenderer, so tool strips can be
	/// drawn by that framework class.
	/// </summary>
	internal interface IToolStripRenderer : IRendererContext
	{
		void DrawThemeBackground(IntPtr hTheme, IntPtr hDC, int iPartID, int iStateID, RectangleX bounds);
		void DrawGripper(IntPtr hDC, RectangleX bounds, Orientation orientation);
		bool FlatMenus { get; }
		GDIColor MenuItem { get; }
		GDIColor InactiveMenuBar { get; }
		ToolStripRenderer ToolStripRenderer { get; }
	}

	/// <summary>
	/// This interface is almost all colours. BkgrdBrush is its only brush, and its three draw
	/// methods cover just the border and the column and row headers.
	/// </summary>
	internal interface IDataGridRenderer : IRendererContext
	{
		void DrawBorder(GDISurface surface, RectangleX bounds, BorderStyle style);
		void DrawColumnHeader(GDISurface surface, RectangleX bounds, HeaderItemStates state);
		void DrawRowHeader(GDISurface surface, RectangleX bounds, HeaderItemStates state);
		GDIColor AlternatingBackColor { get; }
		GDIColor BackColor { get; }
		GDIColor BackgroundColor { get; }
		GDIColor CaptionBackColor { get; }
		GDIColor CaptionForeColor { get; }
		GDIColor ForeColor { get; }
		GDIColor GridLineColor { get; }
		GDIColor HeaderBackColor { get; }
		GDIColor HeaderForeColor { get; }
		GDIColor LinkColor { get; }
		GDIColor ParentRowsBackColor { get; }
		GDIColor ParentRowsForeColor { get; }
		GDIColor SelectionBackColor { get; }
		GDIColor SelectionForeColor { get; }
		GDIColor HighLightColor { get; }
		GDIColor HighLightTextColor { get; }
		GDIBrush BkgrdBrush { get; }
	}

	/// <summary>
	/// It holds colours only, with no drawing members, and each name matches a colour property of
	/// the Windows Forms PropertyGrid.
	/// </summary>
	internal interface IPropertyGridRenderer : IRendererContext
	{
		GDIColor BackColor { get; }
		GDIColor CategoryForeColor { get; }
		GDIColor CommandsBackColor { get; }
		GDIColor CommandsForeColor { get; }
		GDIColor HelpBackColor { get; }
		GDIColor HelpForeColor { get; }
		GDIColor LineColor { get; }
		GDIColor ViewBackColor { get; }
		GDIColor ViewForeColor { get; }
	}

	/// <summary>
	/// This interface inherits both IScrollableControlRenderer and IMenuRenderer. Both of them
	/// extend IRendererContext, so the form renderer gets a single set of context members. It
	/// therefore carries scroll-bar, menu and frame drawing together.
	/// </summary>
	internal interface IFormRenderer : IScrollableControlRenderer, IMenuRenderer
	{
		void DrawForm(GDISurface surface, RectangleX bounds, FormPart part, FormStates state);
		void DrawFormRegion(GDISurface surface, RectangleX bounds, FormPart part, FormStates state);
		void DrawCaptionButton(GDISurface surface, RectangleX bounds, FormPart part, CaptionButtonStates state);
		void DrawMinimizedRestoreButton(GDISurface surface, RectangleX bounds, CaptionButtonStates state);
		void EraseBackground(GDISurface surface, RectangleX bounds, RectangleX clip);
		void DrawSystemBorder(GDISurface surface, RectangleX bounds, SystemBorderStyle style);
		void DrawSystemMenu(GDISurface surface, RectangleX bounds, GDIIcon icon, FormStates state);
		void DrawCaptionText(GDISurface surface, RectangleX bounds, RectangleX layout, FormPart part, string text, FormStates state);
		/// <summary>
		/// This returns the rectangle for a glyph part inside the given bounds, so callers can lay
		/// out caption elements without drawing them.
		/// </summary>
		RectangleX GetGlyphLayout(FormPart glyphPart, RectangleX bounds);
		bool EnableAeroOptimizations { get; }
		bool EnableAeroTransitions { get; }
		bool ShowMDIMenu { get; }
		bool EraseClippedControls { get; }
		Margins CaptionMargins { get; }
		Margins SmallCaptionMargins { get; }
		/// <summary>
		/// The caption metrics come in two parallel sets, one for the normal caption and one for
		/// the small caption. Each set has a height, a height adjustment and a button size.
		/// </summary>
		int CaptionHeight { get; }
		int CaptionHeightAdjust { get; }
		Size CaptionButtonSize { get; }
		bool IsCustomCaptionButtons { get; }
		int SizingFrameWidth { get; }
		int FixedFrameWidth { get; }
		int SmallCaptionHeight { get; }
		int SmallCaptionHeightAdjust { get; }
		Size SmallCaptionButtonSize { get; }
		int MenuHeight { get; }
		/// <summary>
		/// This is a colour the form renderer reports for transparent parts of its frame. It sits
		/// beside the per-part IsTransparent method below.
		/// </summary>
		GDIColor TransparentRegionColor { get; }
		GDIColor BackColor { get; }
		GDIBrush BkgrdBrush { get; }
		bool IsTransparent(FormPart part);
	}

	/// <summary>
	/// The interface adds only a colour and a brush to the scrollable contract, so MDI client area
	/// scroll bars and borders draw through the inherited members.
	/// </summary>
	internal interface IMDIClientRenderer : IScrollableControlRenderer
	{
		GDIColor BackColor { get; }
		GDIBrush BkgrdBrush { get; }
	}

	/// <summary>
	/// This draws only a border, picked by the Windows Forms BorderStyle passed in.
	/// </summary>
	internal interface ISplitterRenderer : IRendererContext
	{
		void DrawBorder(GDISurface surface, RectangleX bounds, BorderStyle style);
	}

	internal interface ISystemRenderer : IRendererContext
	{
		/// <summary>
		/// The signatures follow the Win32 DrawEdge and DrawFrameControl functions, taking a device
		/// context handle and a RECT passed by ref. They return bool as those functions do.
		/// </summary>
		bool DrawEdge(IntPtr hDC, ref NativeMethods.RECT lpRect, int nEdges, int flags);
		bool DrawFrameControl(IntPtr hDC, ref NativeMethods.RECT lpRect, int nType, int nState);
	}

	internal interface IUXThemeRenderer : IRendererContext
	{
		/// <summary>
		/// This mirrors the uxtheme DrawThemeBackground signature, with an int result in the place
		/// of its HRESULT. The clip rectangle is a pointer, so IntPtr.Zero stands for no clip.
		/// </summary>
		int DrawThemeBackground(IntPtr hTheme, IntPtr hDC, int iPartID, int iStateID, ref NativeMethods.RECT pRect, IntPtr pClipRect);
	}
}
