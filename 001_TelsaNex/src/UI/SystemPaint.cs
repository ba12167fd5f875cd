/*
 * Static helpers with no shared state between calls. The GDISurface overload of
 * DrawBackgroundImage opens a Graphics and forwards to the Graphics overload, which uses
 * CalculateImageRectangle for every layout except Tile. DrawTextImageRelation turns the text
 * alignment into a DrawText format through GetFormatAlignment, splits the bounds into a text
 * rectangle handed back by reference and an image region, then draws the image through DrawImage.
 * DrawEdge draws one ring of edges per DrawEdges call, shrinking the shared ref bounds between
 * rings, and puts back the pen that was selected in the device context.
 */
using System;

using System.Windows.Forms;
using TelsaNex.UI.Interop;
using System.Drawing;
using TelsaNex.Drawing;

namespace TelsaNex.UI
{
	internal sealed class SystemPaint
	{
		/// <summary>
		/// Masks over the ContentAlignment values, one per row of three: top is 1, 2, 4 (15),
		/// middle is 16, 32, 64 (240), bottom is 256, 512, 1024 (3840); GetFormatAlignment uses the
		/// middle and bottom masks to find the row.
		/// </summary>
		const int ContentTop = 15;
		const int ContentMiddle = 240;
		const int ContentBottom = 3840;

		const int DEFAULT_IMAGE_MARGIN = 3;
		const int DEFAULT_IMAGE_PADDING = 4;

		public SystemPaint()
		{
		}

        public static void DrawBackgroundImage(GDISurface surface, Control control, RectangleX bounds, RectangleX clipRect, PointX scrollOffset)
        {
            // Any exception from creating the Graphics or drawing is discarded and the call
            // returns normally; RightToLeft.No is always passed, so the mirroring branch of the
            // overload never runs from here.
            try
            {
                using (Graphics graphics = surface.CreateGraphics(false))
                {
                    DrawBackgroundImage(
                        graphics,
                        control.BackgroundImage,
                        control.BackgroundImageLayout,
                        (Rectangle)bounds,
                        (Rectangle)clipRect,
                        (Point)scrollOffset,
                        RightToLeft.No);
                }
            }
            catch
            {
            }
        }

        internal static void DrawBackgroundImage(
            Graphics graphics,
            Image backgroundImage,
            ImageLayout imageLayout,
            Rectangle bounds,
            Rectangle clipRect,
            Point scrollOffset,
            RightToLeft rightToLeft)
        {
            // Only the clipRect area is filled or drawn in every layout, so a partial repaint
            // touches just the invalidated part.
            if (imageLayout == ImageLayout.Tile)
            {
                // Tiling is the only layout option that doesn't require the image to be
                // scaled.

                using (TextureBrush textureBrush = new TextureBrush(backgroundImage, System.Drawing.Drawing2D.WrapMode.Tile))
                {
                    // make sure the image gets positioned at the appropriate scroll position
                    if (scrollOffset != System.Drawing.Point.Empty)
                    {
                        // Translating the brush transform by the scroll offset moves the tiling
                        // origin with the content, so tiles stay fixed to the scrolled area
                        // instead of to the window.
                        System.Drawing.Drawing2D.Matrix matrix = textureBrush.Transform;
                        matrix.Translate(scrollOffset.X, scrollOffset.Y);
                        textureBrush.Transform = matrix;
                    }
                    graphics.FillRectangle(textureBrush, clipRect);
                }
            }
            else
            {
                Rectangle imageRect = CalculateImageRectangle(bounds, backgroundImage, imageLayout);

                // If we're RTL, we need to mirror the image rect so that we get a right-aligned
                // image.
                if ((rightToLeft == RightToLeft.Yes)
                    && (imageLayout == ImageLayout.None))
                {
                    // The shift uses the clip width, not the bounds width: with a clip 200 wide
                    // and an image 50 wide, X moves right by 150 so the image ends at the clip's
                    // right edge.
                    imageRect.X += clipRect.Width - imageRect.Width;
                }

                if ((imageLayout == ImageLayout.Stretch)
                    || (imageLayout == ImageLayout.Zoom))
                {
                    // Stretch and Zoom scale the whole image into the rectangle computed for them,
                    // without trimming to clipRect.
                    graphics.DrawImage(backgroundImage, imageRect);
                }
                else
                {
                    // Layout.None
                    if (imageLayout == ImageLayout.None)
                    {
                        // For None, imageRect already has the image's own size, so the source
                        // rectangle covers the whole image from its origin and the image is drawn
                        // unscaled.
                        Rectangle sourceRect = new Rectangle(Point.Empty, imageRect.Size);

                        graphics.DrawImage(backgroundImage,
                                        imageRect,
                                        sourceRect.X,
                                        sourceRect.Y,
                                        sourceRect.Width,
                                        sourceRect.Height,
                                        GraphicsUnit.Pixel);
                    }
                    else
                    {
                        // Center and any other layout draw only the part of the image that falls
                        // inside clipRect; the source offset is how far the clipped area starts
                        // from the image's corner.
                        Rectangle backgroundClip = imageRect;
                        backgroundClip.Intersect(clipRect);

                        // Example: imageRect (50,40,100,80) and clip (0,0,120,60) give
                        // backgroundClip (50,40,70,20), read from source (0,0,70,20); destination
                        // and source sizes match, so no scaling occurs.
                        graphics.DrawImage(backgroundImage,
                                        backgroundClip,
                                        backgroundClip.X - imageRect.X,
                                        backgroundClip.Y - imageRect.Y,
                                        backgroundClip.Width,
                                        backgroundClip.Height,
                                        GraphicsUnit.Pixel);
                    }
                }
            }
        }

        public static void DrawImage(GDISurface surface, Image image, RectangleX bounds, ContentAlignment imageAlign, bool enabled)
        {
            // A rectangle of the image's natural size is aligned inside bounds; the image is never
            // scaled to fit, so a large image can extend past bounds.
            RectangleX imageRect = new RectangleX(image.Size);
            imageRect.Align(bounds, imageAlign);

            using (Graphics dibGraphics = surface.CreateGraphics(true))
            {
                if (enabled)
                {
                    dibGraphics.DrawImage(
                        image,
                        (Rectangle)imageRect,
                        0,
                        0,
                        image.Width,
                        image.Height,
                        GraphicsUnit.Pixel);
                }
                else
                {
                    // The disabled look is drawn at the aligned top-left corner only; the
                    // rectangle's size is not passed.
                    ControlPaint.DrawImageDisabled(dibGraphics, image, imageRect.X, imageRect.Y, Color.Transparent);
                }
            }
        }
        public static void DrawImage(GDISurface surface, Image image, RectangleX bounds, ContentAlignment imageAlign, Padding padding, bool enabled)
        {
            // Padding.All is the common side value when all four sides match and -1 when they
            // differ, so a positive value deflates evenly, a negative one deflates per side, and
            // zero leaves bounds as given.
            int paddingAll = padding.All;
            if (paddingAll != 0)
            {
                if (paddingAll > 0)
                {
                    bounds.Deflate(paddingAll);
                }
                else
                {
                    bounds.Deflate(padding.Left, padding.Top, padding.Right, padding.Bottom);
                }
            }
            RectangleX imageRect = new RectangleX(image.Size);
            imageRect.Align(bounds, imageAlign);

            using (Graphics dibGraphics = surface.CreateGraphics(true))
            {
                if (enabled)
                {
                    dibGraphics.DrawImage(
                        image,
                        (Rectangle)imageRect,
                        0,
                        0,
                        image.Width,
                        image.Height,
                        GraphicsUnit.Pixel);
                }
                else
                {
                    ControlPaint.DrawImageDisabled(dibGraphics, image, imageRect.X, imageRect.Y, Color.Transparent);
                }
            }
        }

        /// <summary>
        /// Places an image relative to text inside bounds: sets textRect to the area left for the
        /// text, works out the image region, clamps that region inside bounds deflated by 4, draws
        /// the image, and returns the text format as adjusted by the chosen relation. With empty
        /// text the switch is skipped, the image is aligned in the whole clamped bounds and
        /// textRect is left unchanged.
        /// </summary>
        public static uint DrawTextImageRelation(
            GDISurface surface,
            Image image, 
            Rectangle bounds, 
            ContentAlignment imageAlign, 
            string text, 
            GDIFont font, 
            ContentAlignment textAlign, 
            ref RectangleX textRect, 
            TextImageRelation relation, 
            bool enabled)
        {
            uint format = GetFormatAlignment(textAlign);
            RectangleX imageBounds = (RectangleX)bounds;
            // Holds the measured text rectangle in the cases that call MeasureText; it stays empty
            // in the cases that place text without measuring.
            RectangleX measured = RectangleX.Empty;

            if (text != "")
            {
                switch (relation)
                {
                    case TextImageRelation.TextBeforeImage:
                        // The text area stops one image width short of the right edge; example:
                        // bounds 0..100 and a 16-wide image give a text area ending at 84, and
                        // text measured to end at 40 puts the image region at 43..100.
                        textRect = new RectangleX(bounds.Left, bounds.Top, (bounds.Right - image.Width), bounds.Bottom);
                        measured = surface.MeasureText(text, textRect, font, format);
                        imageBounds = new RectangleX(measured.Right + 3, bounds.Top, bounds.Right, bounds.Bottom);
                        break;

                    case TextImageRelation.ImageBeforeText:
                        // A left-aligned image takes a fixed slot at the left, so nothing is
                        // measured: the text starts 3 pixels past the image and the two lowest
                        // format bits are cleared.
                        if (IsLeftAlignment(imageAlign))
                        {
                            format &= ~(NativeMethods.DT_CENTER | NativeMethods.DT_RIGHT);
                            textRect = new RectangleX((bounds.Left + image.Width) + 3, bounds.Top, bounds.Right, bounds.Bottom);
                            imageBounds = new RectangleX(bounds.Left, bounds.Top, bounds.Left + image.Width, bounds.Bottom);
                        }
                        else if (IsRightAlignment(imageAlign) && IsRightAlignment(textAlign))
                        {
                            // When image and text are both right-aligned, bit value 2 is set and
                            // bit value 1 cleared before measuring, and the image region ends 6
                            // pixels left of the measured text; example: text measured from 70
                            // with a 16-wide image gives 48..64.
                            format |= NativeMethods.DT_RIGHT;
                            format &= ~NativeMethods.DT_CENTER;
                            textRect = new RectangleX(bounds.Left + image.Width, bounds.Top, bounds.Right, bounds.Bottom);
                            measured = surface.MeasureText(text, textRect, font, format);
                            imageBounds = new RectangleX((measured.Left - image.Width) - 6, bounds.Top, measured.Left - 6, bounds.Bottom);
                        }
                        else
                        {
                            // In the remaining alignments bit value 1 is set before measuring, and
                            // the image region sits 3 pixels left of the measured text's left
                            // edge.
                            format |= NativeMethods.DT_CENTER;
                            textRect = new RectangleX(bounds.Left + image.Width, bounds.Top, bounds.Right, bounds.Bottom);
                            measured = surface.MeasureText(text, textRect, font, format);
                            imageBounds = new RectangleX((measured.Left - image.Width) - 3, bounds.Top, measured.Left - 3, bounds.Bottom);
                        }
                        break;

                    case TextImageRelation.TextAboveImage:
                        textRect = new RectangleX(bounds.Left, bounds.Top, bounds.Right, bounds.Bottom - image.Height);
                        measured = surface.MeasureText(text, textRect, font, format);
                        // The image region starts 2 pixels below the measured text: text ending at
                        // 20 puts the image top at 22.
                        imageBounds = new RectangleX(bounds.Left, (measured.Bottom + 3) - 1, bounds.Right, bounds.Bottom);
                        break;

                    case TextImageRelation.ImageAboveText:
                        if (IsTopAlignment(imageAlign))
                        {
                            // A top-aligned image takes a fixed band of its own height at the top;
                            // the text goes below it and bit values 4 and 16 are cleared from the
                            // format.
                            format &= 0xffffffeb;
                            textRect = new RectangleX(bounds.Left, bounds.Top + image.Height, bounds.Right, bounds.Bottom);
                            imageBounds = new RectangleX(bounds.Left, bounds.Top, bounds.Right, bounds.Top + image.Height);
                        }
                        else if (IsBottomAlignment(imageAlign) && IsBottomAlignment(textAlign))
                        {
                            // With both image and text bottom-aligned, bit value 8 is set and bit
                            // value 4 cleared, and the image band ends 6 pixels above the measured
                            // text.
                            format |= NativeMethods.DT_BOTTOM;
                            format &= ~NativeMethods.DT_VCENTER;
                            textRect = new RectangleX(bounds.Left, bounds.Top + image.Height, bounds.Right, bounds.Bottom);
                            measured = surface.MeasureText(text, textRect, font, format);
                            imageBounds = new RectangleX(bounds.Left, (measured.Top - image.Height) - 6, bounds.Right, measured.Top - 6);
                        }
                        else
                        {
                            // Otherwise bit values 4 and 16 are set before measuring, and the
                            // image band ends 3 pixels above the measured text's top.
                            format |= 4;
                            format |= 0x10;
                            textRect = new RectangleX(bounds.Left, bounds.Top + image.Height, bounds.Right, bounds.Bottom);
                            measured = surface.MeasureText(text, textRect, font, format);
                            imageBounds = new RectangleX(bounds.Left, (measured.Top - image.Height) - 3, bounds.Right, measured.Top - 3);
                        }
                        break;

                    default:
                        break;
                }
            }
            // The image region is clamped into bounds deflated by 4, so a region computed from
            // wide or tall text, for example a left edge of -10, is pulled back to the deflated
            // edge.
            RectangleX rect = (RectangleX)bounds;
            rect.Deflate(4);
            if (imageBounds.Left < rect.Left)
            {
                imageBounds.Left = rect.Left;
            }
            if (imageBounds.Top < rect.Top)
            {
                imageBounds.Top = rect.Top;
            }
            if (imageBounds.Right > rect.Right)
            {
                imageBounds.Right = rect.Right;
            }
            if (imageBounds.Bottom > rect.Bottom)
            {
                imageBounds.Bottom = rect.Bottom;
            }
            DrawImage(surface, image, imageBounds, imageAlign, enabled);
            return format;
        }

        /// <summary>
        /// Draws a border as one or two rings of edges with pens indexed by the Border values, then
        /// shrinks bounds, which is passed by reference, to the area inside the border, optionally
        /// filling it with backBrush. The pen selected on entry is saved first and selected back
        /// after drawing, since DrawEdges leaves its last pen in the context.
        /// </summary>
        public static void DrawEdge(IntPtr hDC, GDIBrush backBrush, GDIPen[] pens, ref RectangleX bounds, Int32 edges, Int32 flags)
        {
            IntPtr previousPen = NativeMethods.GetCurrentObject(hDC, Win32Object.OBJ_PEN);
            NativeMethods.RECT lprcBounds;
            // Flag value 16384 selects the Flat border set, drawn only when bit 1 or 2 of edges is
            // set, as a single ring with no shrink between rings.
            if ((flags & 16384) != 0)
            {
                if ((edges & 3) != 0)
                {
                    DrawEdges(hDC, bounds, pens, SystemBorders.Flat, flags);
                }
            }
            else if ((flags & 32768) != 0)
            {
                // Flag value 32768 draws MonoOuter when bit 1 or 2 is set, moves in by one, then
                // draws MonoInner when bit 4 or 8 is set.
                if ((edges & 3) != 0)
                {
                    DrawEdges(hDC, bounds, pens, SystemBorders.MonoOuter, flags);
                    bounds.Inflate(-1, -1);
                }
                if ((edges & 12) != 0)
                {
                    DrawEdges(hDC, bounds, pens, SystemBorders.MonoInner, flags);
                }
            }
            else
            {
                // Only these exact edge values draw anything: 1, 2, 4 and 8 draw a single ring,
                // and 5, 9, 6, 10 draw an outer ring then an inner ring one pixel further in; any
                // other value, such as 3 or 15, draws nothing.
                switch (edges)
                {
                    case 1:
                        DrawEdges(hDC, bounds, pens, SystemBorders.RaisedOuter, flags);
                        break;

                    case 2:
                        DrawEdges(hDC, bounds, pens, SystemBorders.SunkenOuter, flags);
                        break;

                    case 4:
                        DrawEdges(hDC, bounds, pens, SystemBorders.RaisedInner, flags);
                        break;

                    case 8:
                        DrawEdges(hDC, bounds, pens, SystemBorders.SunkenInner, flags);
                        break;

                    case 5:
                        DrawEdges(hDC, bounds, pens, SystemBorders.RaisedOuter, flags);
                        bounds.Inflate(-1, -1);
                        DrawEdges(hDC, bounds, pens, SystemBorders.RaisedInner, flags);
                        break;

                    case 9:
                        DrawEdges(hDC, bounds, pens, SystemBorders.RaisedOuter, flags);
                        bounds.Inflate(-1, -1);
                        DrawEdges(hDC, bounds, pens, SystemBorders.SunkenInner, flags);
                        break;

                    case 6:
                        DrawEdges(hDC, bounds, pens, SystemBorders.SunkenOuter, flags);
                        bounds.Inflate(-1, -1);
                        DrawEdges(hDC, bounds, pens, SystemBorders.RaisedInner, flags);
                        break;

                    case 10:
                        DrawEdges(hDC, bounds, pens, SystemBorders.SunkenOuter, flags);
                        bounds.Inflate(-1, -1);
                        DrawEdges(hDC, bounds, pens, SystemBorders.SunkenInner, flags);
                        break;
                }
            }
            NativeMethods.SelectObject(hDC, previousPen);
            // This last move in leaves bounds just inside the border: for a 20x20 rectangle with
            // edges 5, the outer ring uses the full rectangle, the inner ring is one pixel in, and
            // the caller gets the area two pixels in.
            bounds.Inflate(-1, -1);
            // Flag value 2048 fills the shrunk bounds with backBrush, so the fill never covers the
            // edges just drawn.
            if ((flags & 2048) != 0)
            {
                lprcBounds = new NativeMethods.RECT(bounds.Left, bounds.Top, bounds.Right, bounds.Bottom);
                NativeMethods.FillRect(hDC, ref lprcBounds, backBrush.Handle);
            }
        }

        /// <summary>
        /// Returns where a background image goes in bounds for a layout; with no image, or for
        /// Tile, bounds comes back unchanged.
        /// </summary>
        internal static Rectangle CalculateImageRectangle(Rectangle bounds, Image backgroundImage, ImageLayout imageLayout)
        {

            Rectangle adjustedImageBounds = bounds;
            if (backgroundImage != null)
            {
                switch (imageLayout)
                {
                    case ImageLayout.None:
                        adjustedImageBounds.Size = backgroundImage.Size;
                        return adjustedImageBounds;

                    case ImageLayout.Tile:
                        return adjustedImageBounds;

                    // The centering offsets are computed from the bounds size alone and assigned
                    // to X and Y; example: bounds 200x100 and an image 50x40 give X 75 and Y 30. A
                    // side where the image is not smaller keeps the bounds position.
                    case ImageLayout.Center:
                        adjustedImageBounds.Size = backgroundImage.Size;
                        Size clientSize = bounds.Size;
                        if (clientSize.Width > adjustedImageBounds.Width)
                        {
                            adjustedImageBounds.X = (clientSize.Width - adjustedImageBounds.Width) / 2;
                        }
                        if (clientSize.Height > adjustedImageBounds.Height)
                        {
                            adjustedImageBounds.Y = (clientSize.Height - adjustedImageBounds.Height) / 2;
                        }
                        return adjustedImageBounds;

                    case ImageLayout.Stretch:
                        adjustedImageBounds.Size = bounds.Size;
                        return adjustedImageBounds;

                    // Zoom keeps the image's aspect ratio using the smaller scale factor, then
                    // centers it; example: bounds 200x100 and image 100x100 give ratios 2 and 1,
                    // so the height sets the scale, width becomes 100, and the rectangle is offset
                    // 50 to the right.
                    case ImageLayout.Zoom:
                        Size imageSize = backgroundImage.Size;
                        float ratioX = (float)bounds.Width / (float)imageSize.Width;
                        float ratioY = (float)bounds.Height / (float)imageSize.Height;
                        if (ratioX >= ratioY)
                        {
                            // Height determines the image scaling.
                            adjustedImageBounds.Height = bounds.Height;
                            // Adding 0.5 before the int cast rounds the scaled size to the nearest
                            // pixel instead of truncating it.
                            adjustedImageBounds.Width = (int)(imageSize.Width * ratioY + .5);
                        }
                        else
                        {
                            adjustedImageBounds.Width = bounds.Width;
                            adjustedImageBounds.Height = (int)(imageSize.Height * ratioX + .5);
                        }
                        int dx = (bounds.Width - adjustedImageBounds.Width) / 2;
                        int dy = (bounds.Height - adjustedImageBounds.Height) / 2;

                        adjustedImageBounds.Offset(dx, dy);
                        return adjustedImageBounds;
                }
            }
            return adjustedImageBounds;
        }
        /// <summary>
        /// Draws up to four sides, chosen by flag bits 1 left, 2 top, 4 right and 8 bottom, each
        /// with the pen that pens holds at that side's Border index, so pens needs an entry for
        /// every index the Border values use.
        /// </summary>
        internal static void DrawEdges(IntPtr hDC, RectangleX bounds, GDIPen[] pens, Border edges, Int32 flags)
        {
            // Width and height drop by one so the right and bottom lines fall on the last pixel
            // inside the rectangle rather than just outside it.
            bounds.Width -= 1;
            bounds.Height -= 1;
            if ((flags & 1) != 0)
            {
                NativeMethods.MoveToEx(hDC, bounds.Left, bounds.Bottom, IntPtr.Zero);
                NativeMethods.SelectObject(hDC, pens[(int)edges.Left].Handle);
                NativeMethods.LineTo(hDC, bounds.Left, bounds.Top);
            }
            if ((flags & 2) != 0)
            {
                NativeMethods.MoveToEx(hDC, bounds.Left, bounds.Top, IntPtr.Zero);
                NativeMethods.SelectObject(hDC, pens[(int)edges.Top].Handle);
                NativeMethods.LineTo(hDC, bounds.Right, bounds.Top);
            }
            if ((flags & 4) != 0)
            {
                NativeMethods.MoveToEx(hDC, bounds.Right, bounds.Top, IntPtr.Zero);
                NativeMethods.SelectObject(hDC, pens[(int)edges.Right].Handle);
                NativeMethods.LineTo(hDC, bounds.Right, bounds.Bottom);
            }
            if ((flags & 8) != 0)
            {
                NativeMethods.MoveToEx(hDC, bounds.Right, bounds.Bottom, IntPtr.Zero);
                NativeMethods.SelectObject(hDC, pens[(int)edges.Bottom].Handle);
                // LineTo does not paint its end point, so the bottom line ends at Left - 1 to
                // include the bottom-left corner pixel that the other sides leave out.
                NativeMethods.LineTo(hDC, bounds.Left - 1, bounds.Bottom);
            }
        }

        /// <summary>
        /// Draws text with a transparent background, restoring the previous background mode
        /// afterwards, and positions multi-line text vertically itself using the measured height.
        /// </summary>
        public static void DrawText(IntPtr dc, string text, RectangleX bounds, GDIFont font, GDIColor textColor, uint format)
        {
            NativeMethods.SetTextColor(dc, textColor.Value);
            int bkMode = NativeMethods.SetBkMode(dc, BkMode.TRANSPARENT);
            NativeMethods.RECT lpRect = NativeHelper.FromRectangle(bounds);
            if ((format & NativeConstants.DT_SINGLELINE) == 0)
            {
                NativeMethods.RECT lprc = NativeHelper.FromRectangle(bounds);
                // Measuring uses a separate RECT copy so the rectangle passed to the final draw is
                // not changed by the calculation; the return value is the height of the wrapped
                // text.
                int height = NativeMethods.DrawTextW(dc, text, -1, ref lprc, format | NativeConstants.DT_CALCRECT);
                if ((format & NativeConstants.DT_VCENTER) != 0)
                {
                    lpRect.left = bounds.Left;
                    lpRect.right = bounds.Right;
                    // Example: bounds top 10 and height 100 with text 40 high give a top of 10 +
                    // 30 = 40; text taller than bounds starts at the top.
                    lpRect.top = (bounds.Height > height) ? (bounds.Top + ((bounds.Height - height) / 2)) : bounds.Top;
                    lpRect.bottom = bounds.Bottom;
                }
                else if ((format & NativeConstants.DT_BOTTOM) != 0)
                {
                    lpRect.left = bounds.Left;
                    lpRect.right = bounds.Right;
                    // Text 40 high in bounds ending at 110 starts at 70, the bottom edge minus its
                    // height.
                    lpRect.top = (bounds.Height > height) ? (bounds.Bottom - height) : bounds.Top;
                    lpRect.bottom = bounds.Bottom;
                }
                else
                {
                    lpRect.left = bounds.Left;
                    lpRect.right = bounds.Right;
                    lpRect.top = bounds.Top;
                    // With neither flag the text stays at the top and the rectangle is cut to the
                    // text height when the text is shorter than the bounds.
                    lpRect.bottom = (bounds.Height > height) ? (bounds.Top + height) : bounds.Bottom;
                }
            }
            NativeMethods.DrawTextW(dc, text, -1, ref lpRect, format);
            NativeMethods.SetBkMode(dc, bkMode);
        }
        /// <summary>
        /// Maps a ContentAlignment to DrawText format bits by first shifting a middle or bottom
        /// value down into the top row; example: BottomRight (1024) matches the bottom mask, shifts
        /// by 8 to 4, which is TopRight, giving DT_RIGHT plus DT_BOTTOM. A value matching none of
        /// the cases gets no horizontal bits.
        /// </summary>
        public static uint GetFormatAlignment(ContentAlignment contentAlign)
        {
            uint format = 0;
            int alignment = (int)contentAlign;
            // The bottom row is tested first, so the shifts never overlap; MiddleCenter (32)
            // shifts by 4 to 2, TopCenter, giving DT_CENTER plus DT_VCENTER.
            if ((alignment & ContentBottom) > 0)
            {
                alignment >>= 8;
                format |= NativeConstants.DT_BOTTOM;
            }
            else if ((alignment & ContentMiddle) > 0)
            {
                alignment >>= 4;
                format |= NativeConstants.DT_VCENTER;
            }
            switch (alignment)
            {
                case ((int) ContentAlignment.TopLeft):
                    format |= 0;
                    break;

                case ((int) ContentAlignment.TopRight):
                    format |= NativeConstants.DT_RIGHT;
                    break;

                case ((int) ContentAlignment.TopCenter):
                    format |= NativeConstants.DT_CENTER;
                    break;
            }
            return format;
        }

        /// <summary>
        /// Each of these tests one row or column of the alignment grid by exact match, so a value
        /// outside the nine named ones returns false.
        /// </summary>
        internal static bool IsLeftAlignment(ContentAlignment alignment)
        {
            return ((alignment == ContentAlignment.TopLeft) || (alignment == ContentAlignment.MiddleLeft) || (alignment == ContentAlignment.BottomLeft));
        }

        internal static bool IsTopAlignment(ContentAlignment alignment)
        {
            return ((alignment == ContentAlignment.TopLeft) || (alignment == ContentAlignment.TopCenter) || (alignment == ContentAlignment.TopRight));
        }

        internal static bool IsRightAlignment(ContentAlignment alignment)
        {
            return ((alignment == ContentAlignment.TopRight) || (alignment == ContentAlignment.MiddleRight) || (alignment == ContentAlignment.BottomRight));
        }

        internal static bool IsBottomAlignment(ContentAlignment alignment)
        {
            return ((alignment == ContentAlignment.BottomLeft) || (alignment == ContentAlignment.BottomCenter) || (alignment == ContentAlignment.BottomRight));
        }

        /// <summary>
        /// Moves an alignment off the edge named by flags toward the middle of the grid; example:
        /// BottomRight with AnyBottom becomes MiddleRight, and with AnyRight becomes BottomCenter.
        /// Alignments not on that edge, and the All flag, come back unchanged.
        /// </summary>
        internal static ContentAlignment GetAdjustedAlignment(ContentAlignment alignment, AlignmentFlags flags)
        {
            ContentAlignment modified = alignment;
            switch (flags)
            {
                case AlignmentFlags.AnyBottom:
                    if (alignment == ContentAlignment.BottomLeft)
                        modified = ContentAlignment.MiddleLeft;
                    else if (alignment == ContentAlignment.BottomCenter)
                        modified = ContentAlignment.MiddleCenter;
                    else if (alignment == ContentAlignment.BottomRight)
                        modified = ContentAlignment.MiddleRight;
                    break;
                case AlignmentFlags.AnyLeft:
                    if (alignment == ContentAlignment.TopLeft)
                        modified = ContentAlignment.TopCenter;
                    else if (alignment == ContentAlignment.MiddleLeft)
                        modified = ContentAlignment.MiddleCenter;
                    else if (alignment == ContentAlignment.BottomLeft)
                        modified = ContentAlignment.BottomCenter;
                    break;
                case AlignmentFlags.AnyRight:
                    if (alignment == ContentAlignment.TopRight)
                        modified = ContentAlignment.TopCenter;
                    else if (alignment == ContentAlignment.MiddleRight)
                        modified = ContentAlignment.MiddleCenter;
                    else if (alignment == ContentAlignment.BottomRight)
                        modified = ContentAlignment.BottomCenter;
                    break;
                case AlignmentFlags.AnyTop:
                    if (alignment == ContentAlignment.TopLeft)
                        modified = ContentAlignment.MiddleLeft;
                    else if (alignment == ContentAlignment.TopCenter)
                        modified = ContentAlignment.MiddleCenter;
                    else if (alignment == ContentAlignment.TopRight)
                        modified = ContentAlignment.MiddleRight;
                    break;
            }
            return modified;
        }

        #region Nested Types

        /// <summary>
        /// Single choices rather than combinable bits: GetAdjustedAlignment matches each value
        /// exactly, and All matches no case.
        /// </summary>
        internal enum AlignmentFlags
        {
            All = 0,
            AnyLeft = 1,
            AnyTop = 2,
            AnyRight = 3,
            AnyBottom = 4,
        }

        #endregion
    }
}
