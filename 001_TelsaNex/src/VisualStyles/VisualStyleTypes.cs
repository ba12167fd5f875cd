/*
 * Numbers the parts and states of each control class, the settings a skin schema gives for
 * backgrounds, borders, fills, sizing, alignment, glyphs and images, and declares
 * IVisualStyleSchema, through which a schema's version, information, sections and images are read.
 * Enums with an Undefined member give it -1, so 0 is their first real choice; the others start at
 * 0 and count up in declaration order. Several members are aliases that share another member's
 * value rather than new values, so a switch cannot list both as separate case labels.
 */
using System;
using System.Security.Permissions;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Drawing;
using System.Drawing.Design;

namespace TelsaNex.VisualStyles
{
        /// <summary>
        /// Undefined is -1, so the default 0 is ImageFile; Valid is an alias equal to ImageFile
        /// (0), not a separate value, so comparing with Valid is comparing with ImageFile.
        /// </summary>
        internal enum BkgrdType
        {
                Undefined = -1,
                ImageFile,
                BorderFill,
                None,
                Valid = ImageFile,
        }

        /// <summary>
        /// Rect 0, RoundRect 1, Ellipse 2; -1 marks a border type that was not given.
        /// </summary>
        internal enum BorderType
        {
                Undefined = -1,
                Rect,
                RoundRect,
                Ellipse,
        }

        /// <summary>
        /// Parts counted from 0 in declaration order: PushButton 0 through UserButton 4.
        /// </summary>
        internal enum ButtonPart
        {
                PushButton = 0,
                RadioButton,
                CheckBox,
                GroupBox,
                UserButton,
        }

        /// <summary>
        /// Defaulted is 4, one past the usual Normal, Hot, Pressed and Disabled run.
        /// </summary>
        internal enum ButtonStates
        {
                Normal = 0,
                Hot,
                Pressed,
                Disabled,
                Defaulted,
        }

        /// <summary>
        /// DisabledNormal is an alias for Disabled (4), and the disabled states repeat the first
        /// four in the same order, so each is its enabled counterpart plus 4: Hot 1 gives
        /// DisabledHot 5, and InActive 3 gives DisabledInActive 7.
        /// </summary>
        internal enum CaptionButtonStates
        {
                Normal = 0,
                Hot,
                Pressed,
                InActive,
                Disabled,
                DisabledNormal = Disabled,
                DisabledHot,
                DisabledPressed,
                DisabledInActive
        }

        internal enum CaptionStates
        {
                Normal = 0,
                InActive,
        }

        /// <summary>
        /// Three groups of four in the order Normal, Hot, Pressed, Disabled; a value is 4 times the
        /// check group (UnChecked 0, Checked 1, Mixed 2) plus the interaction state, e.g. MixedHot
        /// = 4*2+1 = 9.
        /// </summary>
        internal enum CheckBoxStates
        {
                UnCheckedNormal = 0,
                UnCheckedHot,
                UnCheckedPressed,
                UnCheckedDisabled,
                CheckedNormal,
                CheckedHot,
                CheckedPressed,
                CheckedDisabled,
                MixedNormal,
                MixedHot,
                MixedPressed,
                MixedDisabled,
        }

        /// <summary>
        /// Part numbers run DropDownButton 0 to DropDownButtonLeft 6; the states that go with them
        /// are numbered separately in ComboBoxStates.
        /// </summary>
        internal enum ComboBoxParts
        {
                DropDownButton = 0,
                ComboBoxHot,
                ComboBoxDisabled,
                Border,
                ReadOnlyButton,
                DropDownButtonRight,
                DropDownButtonLeft,
        }

        internal enum ComboBoxStates
        {
                Normal = 0,
                Hot,
                Pressed,
                Disabled
        }

        /// <summary>
        /// Same numbering as HorzAlign: -1 unset, then Left 0, Center 1, Right 2.
        /// </summary>
        internal enum ContentAlign
        {
                Undefined = -1,
                Left,
                Center,
                Right,
        }

        internal enum DateTimeButtonStates
        {
                Normal = 0,
                Hot,
                Pressed,
                Disabled
        }

        /// <summary>
        /// Only one part, so 0 is its only named value.
        /// </summary>
        internal enum DateTimeParts
        {
                DropDownButton = 0,
        }

        internal enum DateTimeStates
        {
                Normal = 0,
                Disabled,
        }

        internal enum DefaultStates
        {
                Normal = 0,
        }

        /// <summary>
        /// Fill 0 through DarkShadow 4 index five edge colors; Maximum is 5, one past the last
        /// index, and Max is an alias for it, so an array sized by it holds exactly five entries.
        /// </summary>
        internal enum EdgeColorIndex
        {
                Fill = 0,
                Light,
                HightLight,
                Shadow,
                DarkShadow,
                Maximum,
                Max = Maximum
        }

        /// <summary>
        /// -1 unset, then Solid 0, VertGradient 1, HorzGradient 2, RadialGradient 3, TileImage 4.
        /// </summary>
        internal enum FillType
        {
                Undefined = -1,
                Solid,
                VertGradient,
                HorzGradient,
                RadialGradient,
                TileImage,
        }

        /// <summary>
        /// No explicit values: NormalSize 0, LargeFonts 1, ExtraLargeFonts 2.
        /// </summary>
        internal enum FontSize
        {
                NormalSize,
                LargeFonts,
                ExtraLargeFonts
        }

        /// <summary>
        /// Counted from Caption 0 to SizeBox 25; small, MDI and frame variants each get their own
        /// number.
        /// </summary>
        internal enum FormPart
        {
                Caption = 0,
                SmallCaption,
                MinCaption,
                SmallMinCaption,
                MaxCaption,
                SmallMaxCaption,
                FrameLeft,
                FrameRight,
                FrameBottom,
                SmallFrameLeft,
                SmallFrameRight,
                SmallFrameBottom,
                SysButton,
                MDISysButton,
                MinButton,
                MDIMinButton,
                MaxButton,
                CloseButton,
                SmallCloseButton,
                MDICloseButton,
                RestoreButton,
                MDIRestoreButton,
                HelpButton,
                MDIhelpButton,
                Dialog,
                SizeBox,
                /// <summary>
                /// Aliases, not new parts: MinRestoreFrame equals MDIRestoreButton (21) and
                /// MaxRestoreFrame equals RestoreButton (20).
                /// </summary>
                MinRestoreFrame = MDIRestoreButton, MaxRestoreFrame = RestoreButton,
        }

        /// <summary>
        /// Active is an alias for Normal (0), so only two distinct values exist: 0 and InActive 1.
        /// </summary>
        internal enum FormStates
        {
                Normal = 0,
                InActive,
                Active = Normal,
        }

        /// <summary>
        /// Same numbering as ImageSelectType and TrueSizeScalingType: Undefined -1, None 0, Size 1,
        /// DPI 2.
        /// </summary>
        internal enum GlyphFontSizingType
        {
                Undefined = -1,
                None,
                Size,
                DPI,
        }

        /// <summary>
        /// -1 unset, None 0, ImageGlyph 1, FontGlyph 2.
        /// </summary>
        internal enum GlyphType
        {
                Undefined = -1,
                None,
                ImageGlyph,
                FontGlyph,
        }
        
        internal enum GroupBoxStates
        {
                Normal = 0,
                Disabled
        }

        internal enum HeaderItemStates
        {
                Normal = 0,
                Hot,
                Pressed,
        }

        /// <summary>
        /// HeaderItem 0, its left and right variants 1 and 2, and the sort arrow 3, whose states
        /// are Up 0 and Down 1 in HeaderSortArrowStates.
        /// </summary>
        internal enum HeaderParts
        {
                HeaderItem = 0,
                HeaderItemLeft,
                HeaderItemRight,
                HeaderSortArrow,
        }

        internal enum HeaderSortArrowStates
        {
                Up = 0,
                Down,
        }

        internal enum HorzAlign
        {
                Undefined = -1,
                Left,
                Center,
                Right,
        }

        /// <summary>
        /// Every member is a getter only: the version string, descriptive information, the theme
        /// sections and the base64 image collection.
        /// </summary>
        internal interface IVisualStyleSchema
        {
                string Version { get; }
                VisualStyleInfo Information { get; }
                ThemeSectionCollection Sections { get; }
                ThemeBase64ImageCollection Images { get; }
        }

        /// <summary>
        /// -1 unset, then None 0 through Alpha 4.
        /// </summary>
        internal enum IconEffect
        {
                Undefined = -1,
                None,
                Glow,
                Shadow,
                Pulse,
                Alpha,
        }

        internal enum ImageLayout
        {
                Undefined = -1,
                Vertical,
                Horizontal,
        }
        
        /// <summary>
        /// Has no Undefined member, so None is 0 and is also the default value.
        /// </summary>
        internal enum ImageRenameMode
        {
                None,
                RenumberImages,
                RenameImages,
        }

        internal enum ImageSelectType
        {
                Undefined = -1,
                None,
                Size,
                DPI,
        }

        internal enum ListViewStates
        {
                Normal = 0,
                Disabled
        }

        internal enum MdiButtonStates
        {
                Normal = 0,
                Hot,
                Pressed,
                Disabled
        }

        internal enum MenuBarStates
        {
                Normal = 0,
                Inactive
        }

        /// <summary>
        /// MenuItem 0 through Separator 5; MenuStates counts Normal 0, Selected 1, Demoted 2,
        /// Disabled 3.
        /// </summary>
        internal enum MenuParts
        {
                MenuItem = 0,
                MenuDropDown,
                MenuBarItem,
                MenuBarDropDown,
                Chevron,
                Separator,
        }

        internal enum MenuStates
        {
                Normal = 0,
                Selected,
                Demoted,
                Disabled,
        }

        /// <summary>
        /// -1 unset, then TopLeft 0 through BelowLastButton 13 in declaration order; MiddleRight is
        /// 7 and LeftOfcaption 8.
        /// </summary>
        internal enum OffsetType
        {
                Undefined = -1,
                TopLeft,
                TopRight,
                TopMiddle,
                BottomLeft,
                BottomRight,
                BottomMiddle,
                MiddleLeft,
                MiddleRight,
                LeftOfcaption,
                RightOfCaption,
                LeftOfLastButton,
                RightOfLastButton,
                AboveLastButton,
                BelowLastButton,
        }

        /// <summary>
        /// Each part is followed by its vertical variant, so the vertical value is the horizontal
        /// one plus 1: Bar 0 and BarVert 1, Chunk 2 and ChunkVert 3.
        /// </summary>
        internal enum ProgressBarPart
        {
                Bar = 0,
                BarVert,
                Chunk,
                ChunkVert,
        }

        internal enum ProgressBarStates
        {
                Normal = 0
        }

        /// <summary>
        /// Numbered like the first two groups of CheckBoxStates, with no mixed group: CheckedHot =
        /// 4*1+1 = 5.
        /// </summary>
        internal enum RadioButtonStates
        {
                UnCheckedNormal = 0,
                UnCheckedHot,
                UnCheckedPressed,
                UnCheckedDisabled,
                CheckedNormal,
                CheckedHot,
                CheckedPressed,
                CheckedDisabled,
        }

        internal enum RichTextBoxStates
        {
                Normal = 0,
                Disabled
        }

        /// <summary>
        /// Four directions of four states each; a value is 4 times the direction (Up 0, Down 1,
        /// Left 2, Right 3) plus the state in ScrollBarStates order (Normal 0, Hot 1, Pressed 2,
        /// Disabled 3), e.g. LeftPressed = 4*2+2 = 10.
        /// </summary>
        internal enum ScrollBarArrowStates
        {
                UpNormal = 0,
                UpHot,
                UpPressed,
                UpDisabled,
                DownNormal,
                DownHot,
                DownPressed,
                DownDisabled,
                LeftNormal,
                LeftHot,
                LeftPressed,
                LeftDisabled,
                RightNormal,
                RightHot,
                RightPressed,
                RightDisabled,
        }

        /// <summary>
        /// UpLeftArrow 0, DownRightArrow 1, Thumb 2, Gripper 3, then the two track halves 4 and 5.
        /// </summary>
        internal enum ScrollBarPart
        {
                UpLeftArrow = 0,
                DownRightArrow,
                Thumb,
                Gripper,
                UpLeftTrack,
                DownRightTrack,
        }

        internal enum ScrollBarStates
        {
                Normal = 0,
                Hot,
                Pressed,
                Disabled
        }

        internal enum SizeBoxStyle
        {
                RightAlign = 0,
                LeftAlign,
        }

        /// <summary>
        /// Fixed is an alias for TrueSize (0), so -1, 0, 1 and 2 are the only distinct values.
        /// </summary>
        internal enum SizingType
        {
                Undefined = -1,
                TrueSize,
                Stretch,
                Tile,
                Fixed = TrueSize
        }

        internal enum StaticStates
        {
                Normal = 0,
                Disabled
        }

        /// <summary>
        /// Right is an alias for RightAlign (0); LeftAlign is 1.
        /// </summary>
        internal enum StatusBarGripperStyle
        {
                RightAlign = 0,
                LeftAlign,
                Right = RightAlign,
        }

        internal enum StatusBarParts
        {
                Pane = 0,
                GripperPane,
                Gripper,
        }

        internal enum StatusBarStates
        {
                Normal = 0,
                Inactive,
                Disabled,
        }

        internal enum TabBodyStates
        {
                Normal = 0,
        }

        /// <summary>
        /// Focusued is 4, after Disabled 3.
        /// </summary>
        internal enum TabItemStates
        {
                Normal = 0,
                Hot,
                Selected,
                Disabled,
                Focusued,
        }

        internal enum TabPaneStates
        {
                Normal = 0,
        }

        /// <summary>
        /// Edge variants come in runs of four in the order plain, LeftEdge, RightEdge, BothEdge:
        /// TabItem 0 to 3 and TopTabItem 4 to 7, so a Top value is the plain one plus 4. Pane 8 and
        /// Body 9 come next, then the bottom run 10 to 12, which has no BothEdge, and BottomPane 13
        /// and BottomBody 14.
        /// </summary>
        internal enum TabPart
        {
                TabItem = 0,
                TabItemLeftEdge,
                TabItemRightEdge,
                TabItemBothEdge,
                TopTabItem,
                TopTabItemLeftEdge,
                TopTabItemRightEdge,
                TopTabItemBothEdge,
                Pane,
                Body,
                BottomTabItem,
                BottomTabItemLeftEdge,
                BottomTabItemRightEdge,
                BottomPane,
                BottomBody,
        }

        internal enum TextBoxStates
        {
                Normal = 0,
                Disabled
        }

        /// <summary>
        /// -1 unset, None 0, Single 1, Continuous 2.
        /// </summary>
        internal enum TextShadowType
        {
                Undefined = -1,
                None,
                Single,
                Continuous
        }

        /// <summary>
        /// No explicit values: BUTTON 0 through WINDOW 18, nineteen members; Enum.ToString gives
        /// the upper-case name as written.
        /// </summary>
        internal enum ThemeClass
        {
                BUTTON,
                COMBOBOX,
                LISTBOX,
                HEADER,
                LISTVIEW,
                MENU,
                MENUBAND,
                PAGE,
                PROGRESS,
                REBAR,
                SCROLLBAR,
                SPIN,
                STATUS,
                TAB,
                EDIT,
                TOOLBAR,
                TRACKBAR,
                TREEVIEW,
                WINDOW,
        }

        /// <summary>
        /// Checked 4 and HotChecked 5 extend the Normal, Hot, Pressed, Disabled run.
        /// </summary>
        internal enum ToolBarButtonStates
        {
                Normal = 0,
                Hot,
                Pressed,
                Disabled,
                Checked,
                HotChecked
        }

        /// <summary>
        /// Separator and Gripper are each followed by their vertical variant: 4 and 5, 6 and 7.
        /// </summary>
        internal enum ToolBarParts
        {
                Button = 0,
                DropDownButton,
                SplitButton,
                SplitButtonDropDown,
                Separator,
                SeparatorVert,
                Gripper,
                GripperVert,
        }

        internal enum ToolBarStates
        {
                Normal = 0,
                Inactive,
                Disabled
        }

        /// <summary>
        /// Track 0 and TrackVert 1, thumb variants 2 to 7, Tics 8 and TicsVert 9.
        /// </summary>
        internal enum TrackBarParts
        {
                Track = 0,
                TrackVert,
                Thumb,
                ThumbBottom,
                ThumbTop,
                ThumbVert,
                ThumbLeft,
                ThumbRight,
                Tics,
                TicsVert
        }

        internal enum TrackBarStates
        {
                Normal = 0,
        }

        /// <summary>
        /// Focused 3 comes before Disabled 4, unlike ScrollBarStates, where Disabled is 3.
        /// </summary>
        internal enum TrackBarThumbStates
        {
                Normal = 0,
                Hot,
                Pressed,
                Focused,
                Disabled,
        }

        /// <summary>
        /// SelectedNotFocus is 4, after Disabled 3.
        /// </summary>
        internal enum TreeItemStates
        {
                Normal = 0,
                Hot,
                Selected,
                Disabled,
                SelectedNotFocus,
        }

        internal enum TreeViewGlyphStates
        {
                Closed = 0,
                Opened,
        }

        internal enum TreeViewParts
        {
                TreeItem = 0,
                Glyph,
                Branch,
        }

        internal enum TreeViewStates
        {
                Normal = 0,
                Disabled
        }

        internal enum TrueSizeScalingType
        {
                Undefined = -1,
                None,
                Size,
                DPI,
        }

        internal enum UpDownButtonStates
        {
                Normal = 0,
                Hot,
                Pressed,
                Disabled
        }

        /// <summary>
        /// Up 0, Down 1, then their horizontal variants UpHorz 2 and DownHorz 3.
        /// </summary>
        internal enum UpDownParts
        {
                Up = 0,
                Down,
                UpHorz,
                DownHorz,
        }

        internal enum UpDownStates
        {
                Normal = 0
        }

        /// <summary>
        /// -1 unset, then Top 0, Center 1, Bottom 2.
        /// </summary>
        internal enum VertAlign
        {
                Undefined = -1,
                Top,
                Center,
                Bottom,
        }
}
