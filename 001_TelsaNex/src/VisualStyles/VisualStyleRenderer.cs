/*
 * Static helpers that paint visual-style parts onto a GDISurface and resolve a part's font,
 * colors, bitmaps and layout rectangles. Each method reads a VisualStylePart, and where a part
 * property is empty it falls back to the part's Element, then to a fixed default or a system color
 * from SystemColorCache. Image parts keep several state frames in one bitmap strip, laid out
 * horizontally or vertically. The state index picks the frame, and a state at or past ImageCount
 * falls back to frame 0. Glyph drawing, glyph layout and the layout-based GetBitmap share one rule
 * for choosing among ImageFile1 to ImageFile5 by content size, so they agree on the image for a
 * given rectangle. No state is kept between calls.
 */
using System;

using System.Drawing;

using TelsaNex.Drawing;

namespace TelsaNex.VisualStyles
{
    /// <summary>
    /// Every public member is static and reads only its arguments, so calls may come in any order.
    /// The parameterless constructor does nothing.
    /// </summary>
    sealed internal class VisualStyleRenderer
    {
        #region Nested Types

        internal enum PartState
        {
            Normal,
            Pressed,
            Selected,
            ReadOnly,
            Disabled,
            InActive
        }
        #endregion

        #region Constante

        private const int GROUPBOX_TEXT_MARGIN = 9;
        /// <summary>
        /// Thickness in pixels of each of the four strips that EraseBorder fills around an
        /// image-based part.
        /// </summary>
        private const int DEFAULT_BORDER_SIZE = 2;
        private const int DEFAULT_PROGRESS_CHUNKSIZE = 6;
        private const int HSCROLLBAR_GRIPPER_XMARGIN = 8;
        private const int HSCROLLBAR_GRIPPER_YMARGIN = 4;
        private const int VSCROLLBAR_GRIPPER_XMARGIN = 4;
        private const int VSCROLLBAR_GRIPPER_YMARGIN = 8;
        #endregion Constante

        #region Constructors

        public VisualStyleRenderer()
        {
        }
        #endregion

        // background
        public static void DrawBackground(GDISurface surface, VisualStylePart part, RectangleX bounds, int state)
        {
            // The image path runs only when the part is image-based and has at least one frame.
            // ImageCount != 0 also keeps the frame-size divisions below from dividing by zero. A
            // BorderFill part takes the else branch, and any other background type paints nothing.
            if (part.BgType == BkgrdType.ImageFile && part.ImageCount != 0)
            {
                // A state past the last frame falls back to the first frame. For example, with
                // ImageCount 4, state 4 or 9 becomes 0, while state 3 selects the last frame.
                if (state >= part.ImageCount)
                    state = 0;

                GDIBitmap img = part.ImageFile;

                // ImageFile is preferred and ImageFile1 is the fallback. If both are null, bounds
                // is filled plain white so the area is still painted, and the method returns.
                if (img == null) img = part.ImageFile1;

                if (img == null)
                {
                    surface.FillRectangle(bounds, GDIColor.White);
                    return;
                }

                RectangleX srcRect;
                if (part.ImageLayout == ImageLayout.Horizontal)
                {
                    // In a horizontal strip each frame is width / ImageCount wide. For a 100x24
                    // strip with 5 frames, each frame is 20 px and state 2 reads x 40..60 at full
                    // height. Integer division drops any remainder, so in a 102 px strip the last
                    // 2 columns are never read.
                    int fullWidthPerImage = img.Width / part.ImageCount;
                    srcRect = new RectangleX(new PointX(fullWidthPerImage * state, 0), fullWidthPerImage, img.Height);
                }
                else
                {
                    // In a vertical strip each frame is height / ImageCount tall. For a 16x64
                    // strip with 4 frames, each frame is 16 px tall and state 3 reads y 48..64 at
                    // full width.
                    int fullHeightPerImage = img.Height / part.ImageCount;
                    srcRect = new RectangleX(new PointX(0, fullHeightPerImage * state), img.Width, fullHeightPerImage);
                }

                SizingType sizingType = part.SizingType;

                // A Fixed frame larger than the target in either dimension is switched to Stretch
                // when the part has sizing margins, so it is scaled to fit bounds using those
                // margins. Without margins it stays on the Fixed path and is centered in bounds.
                if (sizingType == SizingType.Fixed)
                {
                    if (srcRect.Width > bounds.Width || srcRect.Height > bounds.Height)
                    {
                        if (part.SizingMargins.IsEmpty() == false)
                        {
                            sizingType = SizingType.Stretch;
                        }
                    }
                }

                // Each case uses the same three-way choice. A translucent bitmap goes through the
                // alpha overload at 255. An opaque bitmap goes through the color-key overload only
                // when TransparentColor is set, and otherwise through the plain overload.
                switch (sizingType)
                {
                    case SizingType.Stretch:
                        if (img.Translucent)
                            surface.StretchImage(img, bounds, srcRect, part.SizingMargins, 255, part.BorderOnly);
                        else
                        {
                            if (part.TransparentColor.IsEmpty == true)
                                surface.StretchImage(img, bounds, srcRect, part.SizingMargins, part.BorderOnly);
                            else
                                surface.StretchImage(img, bounds, srcRect, part.SizingMargins, part.TransparentColor, part.BorderOnly);
                        }
                        break;

                    // Tile passes the same source frame, sizing margins and BorderOnly flag as
                    // Stretch, but through the surface's TileImage.
                    case SizingType.Tile:
                        if (img.Translucent)
                            surface.TileImage(img, bounds, srcRect, part.SizingMargins, 255, part.BorderOnly);
                        else
                        {
                            if (part.TransparentColor.IsEmpty == true)
                                surface.TileImage(img, bounds, srcRect, part.SizingMargins, part.BorderOnly);
                            else
                                surface.TileImage(img, bounds, srcRect, part.SizingMargins, part.TransparentColor, part.BorderOnly);
                        }
                        break;

                    // Fixed ignores the sizing margins and centers the frame in bounds with
                    // MiddleCenter.
                    case SizingType.Fixed:
                        if (img.Translucent)
                            surface.DrawImage(img, bounds, srcRect, System.Drawing.ContentAlignment.MiddleCenter, 255);
                        else
                        {
                            if (part.TransparentColor.IsEmpty == true)
                                surface.DrawImage(img, bounds, srcRect, System.Drawing.ContentAlignment.MiddleCenter);
                            else
                                surface.DrawImage(img, bounds, srcRect, System.Drawing.ContentAlignment.MiddleCenter, part.TransparentColor);
                        }
                        break;
                }

            }
            else if (part.BgType == BkgrdType.BorderFill)
            {
                // The fill color resolves from the part, then the part's Element, then white. Only
                // a state value of exactly 1 swaps in InactiveBackColor, and only when that color
                // is set.
                GDIColor backColor = part.FillColor;

                if (state == 1)
                    if (part.InactiveBackColor.IsEmpty == false)
                        backColor = part.InactiveBackColor;

                if (backColor.IsEmpty)
                {
                    backColor = part.Element.FillColor;

                    if (backColor.IsEmpty)
                        backColor = GDIColor.White;
                }

                // The fill is skipped only when the part is marked Transparent and its
                // TransparentColor equals the resolved fill color. A transparent part whose key
                // color differs from the fill is still filled.
                if (!part.Transparent || part.TransparentColor != backColor)
                    surface.FillRectangle(bounds, backColor);

                GDIColor borderColor = part.BorderColor;

                // The border color resolves from the part, then the Element, then the system
                // WindowFrame color.
                if (borderColor.IsEmpty)
                {
                    borderColor = part.Element.BorderColor;

                    if (borderColor.IsEmpty)
                        borderColor = SystemColorCache.WindowFrame;
                }

                // A part BorderSize of 0 means the Element's size is used. A resolved size of 1
                // uses the single-pixel DrawRectangle overload and a size above 1 passes the
                // thickness. A size still 0 after that, or below 0, draws no border, leaving only
                // the fill.
                int borderSize = part.BorderSize;

                if (borderSize == 0)
                    borderSize = part.Element.BorderSize;

                if (borderSize == 1)
                {
                    surface.DrawRectangle(bounds, borderColor);
                }
                else if (borderSize > 1)
                {
                    surface.DrawRectangle(bounds, borderSize, borderColor);
                }
            }
        }
        // background
        public static void DrawBackground(GDISurface surface, VisualStylePart part, RectangleX bounds, ContentAlignment alignment, int state)
        {
            // Same frame selection and BorderFill handling as the other overload, but the frame is
            // placed with the caller's alignment instead of always centered. Here a Fixed frame
            // that is too large is not switched to Stretch.
            if (part.BgType == BkgrdType.ImageFile && part.ImageCount != 0)
            {
                if (state >= part.ImageCount)
                    state = 0;

                GDIBitmap img = part.ImageFile;

                if (img == null) img = part.ImageFile1;

                if (img == null)
                {
                    surface.FillRectangle(bounds, GDIColor.White);
                    return;
                }

                RectangleX srcRect;
                if (part.ImageLayout == ImageLayout.Horizontal)
                {
                    int fullWidthPerImage = img.Width / part.ImageCount;
                    srcRect = new RectangleX(new PointX(fullWidthPerImage * state, 0), fullWidthPerImage, img.Height);
                }
                else
                {
                    int fullHeightPerImage = img.Height / part.ImageCount;
                    srcRect = new RectangleX(new PointX(0, fullHeightPerImage * state), img.Width, fullHeightPerImage);
                }

                // The switch has a case only for Fixed, so for Stretch or Tile parts the image
                // branch paints nothing.
                switch (part.SizingType)
                {
                    case SizingType.Fixed:
                        if (img.Translucent)
                            surface.DrawImage(img, bounds, srcRect, alignment, 255);
                        else
                        {
                            if (part.TransparentColor.IsEmpty == true)
                                surface.DrawImage(img, bounds, srcRect, alignment);
                            else
                                surface.DrawImage(img, bounds, srcRect, alignment, part.TransparentColor);
                        }
                        break;
                }
            }
            else if (part.BgType == BkgrdType.BorderFill)
            {
                GDIColor backColor = part.FillColor;

                if (state == 1)
                    if (part.InactiveBackColor.IsEmpty == false)
                        backColor = part.InactiveBackColor;

                if (backColor.IsEmpty)
                {
                    backColor = part.Element.FillColor;

                    if (backColor.IsEmpty)
                        backColor = GDIColor.White;
                }

                // Unlike the other overload, the fill here does not check the part's Transparent
                // flag and always paints bounds.
                surface.FillRectangle(bounds, backColor);

                GDIColor borderColor = part.BorderColor;

                if (borderColor.IsEmpty)
                {
                    borderColor = part.Element.BorderColor;

                    if (borderColor.IsEmpty)
                        borderColor = SystemColorCache.WindowFrame;
                }

                int borderSize = part.BorderSize;

                if (borderSize == 0)
                    borderSize = part.Element.BorderSize;

                if (borderSize == 1)
                {
                    surface.DrawRectangle(bounds, borderColor);
                }
                else if (borderSize > 1)
                {
                    surface.DrawRectangle(bounds, borderSize, borderColor);
                }
            }
        }
        /// <summary>
        /// Fills bounds with the caller's backColor rather than the part's fill color, then draws
        /// the border. Border color and size resolve as in DrawBackground: part, then Element, then
        /// WindowFrame, and size 0 means the Element's size. Any part that is not BorderFill only
        /// gets a white fill. The state argument is not read.
        /// </summary>
        public static void DrawBorder(GDISurface surface, VisualStylePart part, RectangleX bounds, GDIColor backColor, int state)
        {
            if (part.BgType == BkgrdType.BorderFill)
            {
                surface.FillRectangle(bounds, backColor);

                GDIColor borderColor = part.BorderColor;

                if (borderColor.IsEmpty)
                {
                    borderColor = part.Element.BorderColor;

                    if (borderColor.IsEmpty)
                        borderColor = SystemColorCache.WindowFrame;
                }

                int borderSize = part.BorderSize;

                if (borderSize == 0)
                    borderSize = part.Element.BorderSize;

                if (borderSize == 1)
                {
                    surface.DrawRectangle(bounds, borderColor);
                }
                else if (borderSize > 1)
                {
                    surface.DrawRectangle(bounds, borderSize, borderColor);
                }
            }
            else
            {
                surface.FillRectangle(bounds, GDIColor.White);
            }
        }

        // glyph
        public static void DrawGlyph(GDISurface surface, VisualStylePart part, RectangleX bounds, int state)
        {
            // The glyph is placed inside bounds shrunk by the part's ContentMargins. The same
            // content rectangle feeds both the size choice below and the final placement.
            RectangleX content = bounds;
            content.Deflate(part.ContentMargins);

            // w is the target glyph size: the longer content side, unless the sides differ by more
            // than 6 px, in which case it is the shorter side. For example, 16x20 differs by 4 and
            // gives w = 20, while 16x30 differs by 14 and gives w = 16.
            int w = Math.Max(content.Width, content.Height);

            if (Math.Abs(content.Width - content.Height) > 6)
                w = Math.Min(content.Width, content.Height);

            // An explicit GlyphImageFile always wins. Without it, only ImageSelectType.Size parts
            // that have ImageFile1 choose an image. Any other part leaves image null, and nothing
            // is drawn.
            GDIBitmap image = part.GlyphImageFile;

            // The walk compares w with each image's frame size, max(width, height) / ImageCount,
            // and stops at the last image present. With ImageCount 1 and frame sizes 13, 16, 20,
            // 26 and 32: w 10 gives 13, w 14 gives 16, w 18 gives 16, w 22 gives 20, w 30 gives 26
            // and w 40 gives 32. From the third image on, the walk steps back one image when the
            // image it reached is at least w.
            if (image == null && part.ImageSelectType == ImageSelectType.Size && part.ImageFile1 != null)
            {
                image = part.ImageFile1;

                if (w > Math.Max(image.Width, image.Height) / part.ImageCount && part.ImageFile2 != null)
                {
                    image = part.ImageFile2;

                    if (w > Math.Max(image.Width, image.Height) / part.ImageCount && part.ImageFile3 != null)
                    {
                        image = part.ImageFile3;

                        if (w > Math.Max(image.Width, image.Height) / part.ImageCount)
                        {
                            if (part.ImageFile4 != null)
                            {
                                image = part.ImageFile4;

                                if (w > Math.Max(image.Width, image.Height) / part.ImageCount)
                                {
                                    if (part.ImageFile5 != null)
                                    {
                                        image = part.ImageFile5;

                                        if (w <= Math.Max(image.Width, image.Height) / part.ImageCount)
                                            image = part.ImageFile4;
                                    }
                                }
                                else
                                    image = part.ImageFile3;
                            }
                        }
                        else
                            image = part.ImageFile2;
                    }
                }
            }

            // The state is clamped after the image is chosen, with the same rule as the
            // background: any state at or past ImageCount draws frame 0.
            if (state >= part.ImageCount)
                state = 0;

            if (image != null)
            {
                RectangleX srcRect;
                if (part.ImageLayout == ImageLayout.Horizontal)
                {
                    int fullWidthPerImage = image.Width / part.ImageCount;
                    srcRect = new RectangleX(new PointX(fullWidthPerImage * state, 0), fullWidthPerImage, image.Height);
                }
                else
                {
                    int fullHeightPerImage = image.Height / part.ImageCount;
                    srcRect = new RectangleX(new PointX(0, fullHeightPerImage * state), image.Width, fullHeightPerImage);
                }

                // With SourceShrink, a frame that exceeds the content by more than 2 px in width
                // or height is stretched into a rectangle sized from the content's shorter side
                // and centered in the content. For a 16x16 content, a 20x20 frame is shrunk
                // because 20 > 18, while a 17x17 frame takes the normal draw below.
                if (part.SourceShrink)
                {
                    if (srcRect.Width > content.Width + 2 || srcRect.Height > content.Height + 2)
                    {
                        RectangleX rect = new RectangleX(Math.Min(content.Width, content.Height));

                        rect.Align(content, ContentAlignment.MiddleCenter);

                        if (image.Translucent)
                            surface.StretchImage(image, rect, srcRect, 255);
                        else
                        {
                            if (part.GlyphTransparentColor.IsEmpty == true)
                                surface.StretchImage(image, rect, srcRect);
                            else
                                surface.StretchImage(image, rect, srcRect, part.GlyphTransparentColor);
                        }
                        // Returning here keeps the normal centered draw below from painting the
                        // glyph a second time.
                        return;
                    }
                }

                // The normal draw centers the frame in the content. Glyphs use
                // GlyphTransparentColor as their color key, not the background's TransparentColor.
                if (image.Translucent)
                    surface.DrawImage(image, content, srcRect, ContentAlignment.MiddleCenter, 255);
                else
                {
                    if (part.GlyphTransparentColor.IsEmpty == true)
                        surface.DrawImage(image, content, srcRect, ContentAlignment.MiddleCenter);
                    else
                        surface.DrawImage(image, content, srcRect, ContentAlignment.MiddleCenter, part.GlyphTransparentColor);
                }
            }
        }
        // region
        public static void DrawRegion(GDISurface surface, VisualStylePart part, RectangleX bounds, int state)
        {
            // Frame selection and fallbacks match DrawBackground. The differences: a translucent
            // frame is first preceded by filling bounds with GDIBrush.Transparent; opaque frames
            // never use a color key; and a Fixed frame that is too large is not switched to
            // Stretch.
            if (part.BgType == BkgrdType.ImageFile && part.ImageCount != 0)
            {
                if (state >= part.ImageCount)
                    state = 0;

                GDIBitmap img = part.ImageFile;

                if (img == null) img = part.ImageFile1;

                if (img == null)
                {
                    surface.FillRectangle(bounds, GDIColor.White);
                    return;
                }

                RectangleX srcRect;
                if (part.ImageLayout == ImageLayout.Horizontal)
                {
                    int fullWidthPerImage = img.Width / part.ImageCount;
                    srcRect = new RectangleX(new PointX(fullWidthPerImage * state, 0), fullWidthPerImage, img.Height);
                }
                else
                {
                    int fullHeightPerImage = img.Height / part.ImageCount;
                    srcRect = new RectangleX(new PointX(0, fullHeightPerImage * state), img.Width, fullHeightPerImage);
                }

                if (part.SizingType == SizingType.Stretch)
                {
                    if (img.Translucent)
                    {
                        surface.FillRectangle(bounds, GDIBrush.Transparent);
                        surface.StretchImage(img, bounds, srcRect, part.SizingMargins, 255, part.BorderOnly);
                    }
                    else
                        surface.StretchImage(img, bounds, srcRect, part.SizingMargins, part.BorderOnly);
                }
                else if (part.SizingType == SizingType.Tile)
                {
                    if (img.Translucent)
                    {
                        surface.FillRectangle(bounds, GDIBrush.Transparent);
                        surface.TileImage(img, bounds, srcRect, part.SizingMargins, 255, part.BorderOnly);
                    }
                    else
                        surface.TileImage(img, bounds, srcRect, part.SizingMargins, part.BorderOnly);
                }
                else if (part.SizingType == SizingType.Fixed)
                {
                    if (img.Translucent)
                    {
                        surface.FillRectangle(bounds, GDIBrush.Transparent);
                        surface.DrawImage(img, bounds, srcRect, System.Drawing.ContentAlignment.MiddleCenter, 255);
                    }
                    else
                        surface.DrawImage(img, bounds, srcRect, System.Drawing.ContentAlignment.MiddleCenter);
                }
            }
            else
            {
                // Every part that does not take the image path comes here. A BorderFill part is
                // painted by DrawBackground, while an image part with ImageCount 0 passes through
                // DrawBackground without painting anything.
                DrawBackground(surface, part, bounds, state);
            }
        }
        // text
        public static void DrawText(GDISurface surface, VisualStylePart part, RectangleX bounds, GDIFont font, string text, uint format, bool shadowVisible, GDIColor textColor, GDIColor defaultTextColor)
        {
            // The font resolves from the argument, then the part, then the part's Element, then
            // GDIFont.DefaultControlFont, so a non-null font argument always wins.
            if (font == null)
            {
                font = part.Font;

                if (font == null)
                {
                    font = part.Element.Font;

                    if (font == null)
                        font = GDIFont.DefaultControlFont;
                }
            }

            // The text color resolves from the argument, then the part, then the Element, then the
            // caller's defaultTextColor, and finally the system ButtonText color.
            if (textColor.IsEmpty)
            {
                textColor = part.TextColor;

                if (textColor.IsEmpty)
                {
                    textColor = part.Element.TextColor;

                    if (textColor.IsEmpty)
                    {
                        textColor = defaultTextColor;

                        if (textColor.IsEmpty)
                            textColor = SystemColorCache.ButtonText;
                    }
                }
            }

            RectangleX textRect = bounds;

            // Text is laid out inside bounds shrunk by ContentMargins, which match the margins
            // glyphs use.
            textRect.Deflate(part.ContentMargins);

            // The shadow is drawn first so the main text paints over it. The part's shadow
            // settings win over the Element's, and Undefined and None both mean no shadow at that
            // level. Left and Top are shifted by the offset for the shadow, then shifted back, so
            // the main text uses the unshifted rectangle.
            if (shadowVisible)
            {
                if (part.TextShadowType != TextShadowType.Undefined && part.TextShadowType != TextShadowType.None)
                {
                    PointX shadowOffset = part.TextShadowOffset;

                    textRect.Left += shadowOffset.X;
                    textRect.Top += shadowOffset.Y;

                    surface.DrawText(text, textRect, font, part.TextShadowColor, format);

                    textRect.Left -= shadowOffset.X;
                    textRect.Top -= shadowOffset.Y;
                }
                else if (part.Element.TextShadowType != TextShadowType.Undefined && part.Element.TextShadowType != TextShadowType.None)
                {
                    PointX shadowOffset = part.Element.TextShadowOffset;

                    textRect.Left += shadowOffset.X;
                    textRect.Top += shadowOffset.Y;

                    surface.DrawText(text, textRect, font, part.Element.TextShadowColor, format);

                    textRect.Left -= shadowOffset.X;
                    textRect.Top -= shadowOffset.Y;
                }
            }

            surface.DrawText(text, textRect, font, textColor, format);
        }
        // text
        public static void DrawText(GDISurface surface, VisualStylePart part, RectangleX bounds, GDIFont font, string text, uint format, bool shadowVisible, GDIColor textColor)
        {
            // Same margin and shadow logic as the other overload, but with no fallback. The
            // caller's font and textColor are used exactly as passed.
            RectangleX textRect = bounds;

            textRect.Deflate(part.ContentMargins);

            if (shadowVisible)
            {
                if (part.TextShadowType != TextShadowType.Undefined && part.TextShadowType != TextShadowType.None)
                {
                    PointX shadowOffset = part.TextShadowOffset;

                    textRect.Left += shadowOffset.X;
                    textRect.Top += shadowOffset.Y;

                    surface.DrawText(text, textRect, font, part.TextShadowColor, format);

                    textRect.Left -= shadowOffset.X;
                    textRect.Top -= shadowOffset.Y;
                }
                else if (part.Element.TextShadowType != TextShadowType.Undefined && part.Element.TextShadowType != TextShadowType.None)
                {
                    PointX shadowOffset = part.Element.TextShadowOffset;

                    textRect.Left += shadowOffset.X;
                    textRect.Top += shadowOffset.Y;

                    surface.DrawText(text, textRect, font, part.Element.TextShadowColor, format);

                    textRect.Left -= shadowOffset.X;
                    textRect.Top -= shadowOffset.Y;
                }
            }

            surface.DrawText(text, textRect, font, textColor, format);
        }
        // edge
        public static void EraseBorder(GDISurface surface, GDIBrush bkgrdBrush, VisualStylePart part, RectangleX bounds)
        {
            // Only image-based parts are erased. For any other background type the method paints
            // nothing.
            if (part.BgType == BkgrdType.ImageFile)
            {
                // draw non-client border
                Margins borderSize = new Margins(DEFAULT_BORDER_SIZE);

                // The four fills form a frame DEFAULT_BORDER_SIZE thick, using left, top, right
                // and bottom coordinates. The top and bottom strips span the full width, and the
                // side strips fit between them so no pixel is filled twice. For bounds 0,0,100,50
                // the strips are 0,0,100,2; 0,2,2,48; 98,2,100,48; and 0,48,100,50.
                surface.FillRectangle(new RectangleX(bounds.Left, bounds.Top, bounds.Right, bounds.Top + borderSize.Top), bkgrdBrush);
                surface.FillRectangle(new RectangleX(bounds.Left, bounds.Top + borderSize.Top, bounds.Left + borderSize.Left, bounds.Bottom - borderSize.Bottom), bkgrdBrush);
                surface.FillRectangle(new RectangleX(bounds.Right - borderSize.Right, bounds.Top + borderSize.Top, bounds.Right, bounds.Bottom - borderSize.Bottom), bkgrdBrush);
                surface.FillRectangle(new RectangleX(bounds.Left, bounds.Bottom - borderSize.Bottom, bounds.Right, bounds.Bottom), bkgrdBrush);
            }
        }
        // part
        public static GDIFont GetFont(VisualStylePart part)
        {
            // Resolves the font from the part, then the Element, then the default control font.
            // This is the same chain DrawText uses when no font is passed.
            GDIFont font = part.Font;

            if (font == null)
            {
                font = part.Element.Font;

                if (font == null)
                    font = GDIFont.DefaultControlFont;
            }

            return font;
        }
        /// <summary>
        /// Resolves the disabled text color from the part, then the Element, then the caller's
        /// default, and finally the system GrayText color.
        /// </summary>
        public static GDIColor GetDisabledTextColor(VisualStylePart part, GDIColor defaultColor)
        {
            GDIColor disabledTextColor = part.DisabledTextColor;

            if (disabledTextColor.IsEmpty)
            {
                disabledTextColor = part.Element.DisabledTextColor;

                if (disabledTextColor.IsEmpty)
                {
                    disabledTextColor = defaultColor;

                    if (disabledTextColor.IsEmpty)
                        disabledTextColor = SystemColorCache.GrayText;
                }
            }
            return disabledTextColor;
        }
        /// <summary>
        /// Resolves the text color from the part, then the Element, then the caller's default, and
        /// finally the system ButtonText color. This matches DrawText's fallback.
        /// </summary>
        public static GDIColor GetButtonTextColor(VisualStylePart part, GDIColor defaultColor)
        {
            GDIColor textColor = part.TextColor;

            if (textColor.IsEmpty)
            {
                textColor = part.Element.TextColor;

                if (textColor.IsEmpty)
                {
                    textColor = defaultColor;

                    if (textColor.IsEmpty)
                        textColor = SystemColorCache.ButtonText;
                }
            }
            return textColor;
        }
        /// <summary>
        /// Same chain as GetButtonTextColor, except the last fallback is the system WindowText
        /// color.
        /// </summary>
        public static GDIColor GetWindowTextColor(VisualStylePart part, GDIColor defaultColor)
        {
            GDIColor textColor = part.TextColor;

            if (textColor.IsEmpty)
            {
                textColor = part.Element.TextColor;

                if (textColor.IsEmpty)
                {
                    textColor = defaultColor;

                    if (textColor.IsEmpty)
                        textColor = SystemColorCache.WindowText;
                }
            }
            return textColor;
        }
        /// <summary>
        /// Resolves the fill color from the part, then the Element, then the caller's default, and
        /// finally the system ButtonFace color. DrawBackground falls back to white here instead.
        /// </summary>
        public static GDIColor GetFillColor(VisualStylePart part, GDIColor defaultColor)
        {
            GDIColor fillColor = part.FillColor;

            if (fillColor.IsEmpty)
            {
                fillColor = part.Element.FillColor;

                if (fillColor.IsEmpty)
                {
                    fillColor = defaultColor;

                    if (fillColor.IsEmpty)
                        fillColor = SystemColorCache.ButtonFace;
                }
            }
            return fillColor;
        }
        // focus
        public static void DrawButtonFocus(GDISurface surface, VisualStylePart part, RectangleX bounds, string text, GDIFont font, uint format)
        {
            // Unlike DrawText and GetFont, this font fallback skips the Element and goes straight
            // from the part to the default control font.
            if (font == null)
            {
                font = part.Font;

                if (font == null)
                    font = GDIFont.DefaultControlFont;
            }

            // With text, the surface is given both the full bounds and the content rectangle so it
            // can size the focus rectangle around the laid-out text.
            if (text.Length > 0)
            {
                RectangleX rect = bounds;

                rect.Deflate(part.ContentMargins);

                surface.DrawFocusRectangle(text, bounds, rect, font, format, 0);
            }
            else
            {
                // Without text, the focus rectangle is inset by the largest content margin minus
                // 1, with a floor of 1. For margins left 3, right 5, top 2 and bottom 4 the inset
                // is max(5, 4) - 1 = 4. All-zero margins give -1, which becomes 1.
                int margins = Math.Max(part.ContentMargins.Left > part.ContentMargins.Right ? part.ContentMargins.Left : part.ContentMargins.Right,
                    part.ContentMargins.Top > part.ContentMargins.Bottom ? part.ContentMargins.Top : part.ContentMargins.Bottom) - 1;

                if (margins <= 0) margins = 1;

                bounds.Deflate(margins);

                surface.DrawFocusRectangle(bounds);
            }
        }

        // focus
        public static void DrawFocus(GDISurface surface, VisualStylePart part, RectangleX bounds, string text, GDIFont font, uint format, int margins)
        {
            // Same font fallback as DrawButtonFocus, skipping the Element.
            if (font == null)
            {
                font = part.Font;

                if (font == null)
                    font = GDIFont.DefaultControlFont;
            }

            // With text, the caller's bounds serve as both the outer and the content rectangle,
            // without ContentMargins, and the caller's margins are passed through.
            if (text.Length > 0)
            {
                surface.DrawFocusRectangle(text, bounds, bounds, font, format, margins);
            }
            else
            {
                // Without text, the caller's margins argument is replaced by the inset computed
                // from ContentMargins, with the same floor of 1 as DrawButtonFocus.
                margins = Math.Max(part.ContentMargins.Left > part.ContentMargins.Right ? part.ContentMargins.Left : part.ContentMargins.Right,
                    part.ContentMargins.Top > part.ContentMargins.Bottom ? part.ContentMargins.Top : part.ContentMargins.Bottom) - 1;

                if (margins <= 0) margins = 1;

                bounds.Deflate(margins);

                surface.DrawFocusRectangle(bounds);
            }
        }

        // bitmap
        public static GDIBitmap GetBitmap(VisualStylePart part)
        {
            // Returns null for parts that are not image-based or have no frames. Otherwise it
            // returns the first non-null of ImageFile and then ImageFile1 through ImageFile5.
            if (part.BgType != BkgrdType.ImageFile || part.ImageCount == 0)
                return null;

            if (part.ImageFile != null)
                return part.ImageFile;

            if (part.ImageFile1 != null)
                return part.ImageFile1;

            if (part.ImageFile2 != null)
                return part.ImageFile2;

            if (part.ImageFile3 != null)
                return part.ImageFile3;

            if (part.ImageFile4 != null)
                return part.ImageFile4;

            if (part.ImageFile5 != null)
                return part.ImageFile5;

            return null;
        }
        /// <summary>
        /// For Stretch and Tile parts, returns the same bitmap as the single-argument overload. For
        /// Fixed parts, it picks the bitmap by the layout's content size, the same way DrawGlyph
        /// does, so callers can learn which image a glyph would use.
        /// </summary>
        public static GDIBitmap GetBitmap(VisualStylePart part, RectangleX layout)
        {
            if (part.BgType != BkgrdType.ImageFile || part.ImageCount == 0)
                return null;

            // Any sizing type other than Fixed scales the frame to fit, so the first available
            // bitmap is returned regardless of layout.
            if (part.SizingType != SizingType.Fixed)
            {
                if (part.ImageFile != null)
                    return part.ImageFile;

                if (part.ImageFile1 != null)
                    return part.ImageFile1;

                if (part.ImageFile2 != null)
                    return part.ImageFile2;

                if (part.ImageFile3 != null)
                    return part.ImageFile3;

                if (part.ImageFile4 != null)
                    return part.ImageFile4;

                if (part.ImageFile5 != null)
                    return part.ImageFile5;

                return null;
            }

            // The size rule matches DrawGlyph: the content is the layout shrunk by ContentMargins,
            // and w is the longer side unless the sides differ by more than 6 px. The Fixed path
            // never returns ImageFile itself.
            RectangleX content = layout;

            content.Deflate(part.ContentMargins);

            int w = Math.Max(content.Width, content.Height);

            if (Math.Abs(content.Width - content.Height) > 6)
                w = Math.Min(content.Width, content.Height);

            GDIBitmap image = part.GlyphImageFile;

            if (image == null)
            {
                // The same walk as DrawGlyph. For example, with ImageCount 1 and frame sizes 13,
                // 16 and 20 in ImageFile1 to ImageFile3, w 18 returns the 16 image.
                if (part.ImageSelectType == ImageSelectType.Size)
                {
                    if (part.ImageFile1 != null)
                    {
                        image = part.ImageFile1;

                        if (w > Math.Max(image.Width, image.Height) / part.ImageCount && part.ImageFile2 != null)
                        {
                            image = part.ImageFile2;

                            if (w > Math.Max(image.Width, image.Height) / part.ImageCount && part.ImageFile3 != null)
                            {
                                image = part.ImageFile3;

                                if (w > Math.Max(image.Width, image.Height) / part.ImageCount)
                                {
                                    if (part.ImageFile4 != null)
                                    {
                                        image = part.ImageFile4;

                                        if (w > Math.Max(image.Width, image.Height) / part.ImageCount)
                                        {
                                            if (part.ImageFile5 != null)
                                            {
                                                image = part.ImageFile5;

                                                if (w <= Math.Max(image.Width, image.Height) / part.ImageCount)
                                                    image = part.ImageFile4;
                                            }
                                        }
                                        else
                                            image = part.ImageFile3;
                                    }
                                }
                                else
                                    image = part.ImageFile2;
                            }
                        }
                    }
                }
                else
                {
                    // When the part does not select images by size, ImageFile1 is returned as is,
                    // which may be null.
                    image = part.ImageFile1;
                }
            }
            return image;
        }

        // image rectangle
        public static RectangleX GetBackgroundRectangle(VisualStylePart part)
        {
            // Returns the size of one frame of ImageFile, or of ImageFile1 if that is null. This
            // is the same source size DrawBackground cuts from the strip. For a 100x24 horizontal
            // strip with 5 frames the result is 20x24. If neither bitmap exists, or the part has
            // no image frames, the result is RectangleX.Empty.
            if ((part.BgType == BkgrdType.ImageFile && part.ImageCount != 0))
            {
                GDIBitmap img = part.ImageFile;

                if (img == null) img = part.ImageFile1;

                if (img == null)
                    return RectangleX.Empty;

                if (part.ImageLayout == ImageLayout.Horizontal)
                {
                    int fullWidthPerImage = img.Width / part.ImageCount;
                    return new RectangleX(fullWidthPerImage, img.Height);
                }

                int fullHeightPerImage = img.Height / part.ImageCount;
                return new RectangleX(img.Width, fullHeightPerImage);
            }

            return RectangleX.Empty;
        }
        // layout get
        public static RectangleX GetGlyphLayoutRectangle(VisualStylePart part, RectangleX bounds)
        {
            // Computes where DrawGlyph would draw the glyph, with the same content rectangle, size
            // rule and image walk. The state is not needed because every frame has the same size.
            RectangleX content = bounds;
            content.Deflate(part.ContentMargins);

            int w = Math.Max(content.Width, content.Height);

            if (Math.Abs(content.Width - content.Height) > 6)
                w = Math.Min(content.Width, content.Height);

            GDIBitmap image = part.GlyphImageFile;

            if (image == null && part.ImageSelectType == ImageSelectType.Size && part.ImageFile1 != null)
            {
                image = part.ImageFile1;

                if (w > Math.Max(image.Width, image.Height) / part.ImageCount && part.ImageFile2 != null)
                {
                    image = part.ImageFile2;

                    if (w > Math.Max(image.Width, image.Height) / part.ImageCount && part.ImageFile3 != null)
                    {
                        image = part.ImageFile3;

                        if (w > Math.Max(image.Width, image.Height) / part.ImageCount)
                        {
                            if (part.ImageFile4 != null)
                            {
                                image = part.ImageFile4;

                                if (w > Math.Max(image.Width, image.Height) / part.ImageCount)
                                {
                                    if (part.ImageFile5 != null)
                                    {
                                        image = part.ImageFile5;

                                        if (w <= Math.Max(image.Width, image.Height) / part.ImageCount)
                                            image = part.ImageFile4;
                                    }
                                }
                                else
                                    image = part.ImageFile3;
                            }
                        }
                        else
                            image = part.ImageFile2;
                    }
                }
            }

            if (image != null)
            {
                RectangleX srcRect;
                if (part.ImageLayout == ImageLayout.Horizontal)
                {
                    int fullWidthPerImage = image.Width / part.ImageCount;
                    srcRect = new RectangleX(fullWidthPerImage, image.Height);
                }
                else
                {
                    int fullHeightPerImage = image.Height / part.ImageCount;
                    srcRect = new RectangleX(image.Width, fullHeightPerImage);
                }

                // Same SourceShrink test as DrawGlyph. A frame more than 2 px larger than the
                // content gives a rectangle sized from the content's shorter side, centered in the
                // content.
                if (part.SourceShrink)
                {
                    if (srcRect.Width > content.Width + 2 || srcRect.Height > content.Height + 2)
                    {
                        RectangleX rect = new RectangleX(Math.Min(content.Width, content.Height));

                        rect.Align(content, ContentAlignment.MiddleCenter);

                        return rect;
                    }
                }

                // Otherwise the result is the frame's own size centered in the content. For
                // example, a 12x12 frame in a 20x16 content lands at an offset of 4, 2 from the
                // content's origin.
                RectangleX rect2 = new RectangleX(srcRect.Width, srcRect.Height);

                rect2.Align(content, ContentAlignment.MiddleCenter);

                return rect2;
            }

            // When no image is chosen, the whole content rectangle is returned, so callers still
            // get the area inside ContentMargins.
            return content;
        }
        // image rectangle
        public static RectangleX GetImageRectangle(VisualStylePart part)
        {
            // Like GetBackgroundRectangle, but the search continues through ImageFile2 to
            // ImageFile5 before giving up, so a part whose strip is only in a later file still
            // reports a frame size.
            if ((part.BgType == BkgrdType.ImageFile && part.ImageCount != 0))
            {
                GDIBitmap img = part.ImageFile;

                if (img == null)
                {
                    img = part.ImageFile1;

                    if (img == null)
                    {
                        img = part.ImageFile2;

                        if (img == null)
                        {
                            img = part.ImageFile3;

                            if (img == null)
                            {
                                img = part.ImageFile4;

                                if (img == null)
                                {
                                    img = part.ImageFile5;
                                }
                            }
                        }
                    }
                }

                if (img != null)
                {
                    if (part.ImageLayout == ImageLayout.Horizontal)
                    {
                        int fullWidthPerImage = img.Width / part.ImageCount;
                        return new RectangleX(fullWidthPerImage, img.Height);
                    }

                    int fullHeightPerImage = img.Height / part.ImageCount;
                    return new RectangleX(img.Width, fullHeightPerImage);
                }
            }

            return RectangleX.Empty;
        }
        // image rectangle
        public static RectangleX GetGlyphRectangle(VisualStylePart part)
        {
            // Only ImageGlyph parts report a size. An explicit GlyphImageFile wins. Otherwise the
            // search runs from ImageFile5 down to ImageFile1, so the highest-numbered image
            // present sets the size.
            if (part.GlyphType == GlyphType.ImageGlyph)
            {
                GDIBitmap image = part.GlyphImageFile;

                if (image == null)
                {
                    image = part.ImageFile5;

                    if (image == null)
                    {
                        image = part.ImageFile4;

                        if (image == null)
                        {
                            image = part.ImageFile3;

                            if (image == null)
                            {
                                image = part.ImageFile2;

                                if (image == null)
                                {
                                    image = part.ImageFile1;
                                }
                            }
                        }
                    }
                }

                if (image != null)
                {
                    if (part.ImageLayout == ImageLayout.Horizontal)
                    {
                        int fullWidthPerImage = image.Width / part.ImageCount;
                        return new RectangleX(fullWidthPerImage, image.Height);
                    }

                    int fullHeightPerImage = image.Height / part.ImageCount;
                    return new RectangleX(image.Width, fullHeightPerImage);
                }
            }

            return RectangleX.Empty;
        }

        // part
        public static bool IsGlyphPart(VisualStylePart part)
        {
            // A part counts as a glyph part when its GlyphType is ImageGlyph or when it has a
            // GlyphImageFile, even if the type says otherwise.
            if (part.GlyphType == GlyphType.ImageGlyph || part.GlyphImageFile != null)
                return true;

            return false;
        }
    }

}
