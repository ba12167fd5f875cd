/*
 * An off-screen drawing surface: a memory device context with a 32-bit top-down DIB section
 * selected into it, on which the renderers draw before BitBlt copies the result to a window's
 * device context. Setting Size only grows the DIB (VirtualSize is its real size, Buffer its
 * pixels). Attach makes the drawing calls go to another device context until Detach restores it.
 * Skin images are drawn through nine cells cut by the part's sizing margins, stretched or tiled,
 * copied as they are, through a transparent key colour or alpha blended.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using TelsaNex.Drawing.Interop;
using Win32 = TelsaNex.UI.Interop.NativeMethods;
using NativeHelper = TelsaNex.UI.Interop.NativeHelper;

namespace TelsaNex.Drawing
{
	internal sealed class GDISurface : IDisposable
	{
		const uint DT_CENTER = 0x1, DT_RIGHT = 0x2, DT_VCENTER = 0x4, DT_BOTTOM = 0x8, DT_CALCRECT = 0x400;
		const int TRANSPARENT = 1;
		const int DI_NORMAL = 3;
		/// <summary>
		/// Alpha value meaning "no blending": the image is copied as it is.
		/// </summary>
		const int NO_ALPHA = -1;

		private IntPtr _hdc;
		private IntPtr _imageDC;
		private IntPtr _bitmap;
		private IntPtr _buffer;
		private Size _size;
		private Size _virtualSize;
		private RectangleX _clip;
		private PointX _origin;
		private IntPtr _attachedDC;
		private int _savedDC;
		private Bitmap[] _images = new Bitmap[2];

		public GDISurface(Size size)
		{
			_hdc = NativeMethods.CreateCompatibleDC(IntPtr.Zero);
			_imageDC = NativeMethods.CreateCompatibleDC(IntPtr.Zero);
			Size = size;
			_clip = new RectangleX(_size);
		}

		public void Dispose()
		{
			DisposeImages();
			if (_hdc != IntPtr.Zero)
			{
				NativeMethods.DeleteDC(_hdc);
				NativeMethods.DeleteDC(_imageDC);
				NativeMethods.DeleteObject(_bitmap);
				_hdc = _imageDC = _bitmap = _buffer = IntPtr.Zero;
			}
		}

		#region Buffer

		private void CreateBuffer(Size size)
		{
			NativeMethods.BITMAPINFO info = new NativeMethods.BITMAPINFO();
			info.bmiHeader.biSize = (uint)Marshal.SizeOf(typeof(NativeMethods.BITMAPINFOHEADER));
			info.bmiHeader.biWidth = size.Width;
			info.bmiHeader.biHeight = -size.Height;
			info.bmiHeader.biPlanes = 1;
			info.bmiHeader.biBitCount = 32;
			info.bmiHeader.biCompression = NativeMethods.BI_RGB;

			IntPtr bitmap = NativeMethods.CreateDIBSection(_hdc, ref info, NativeMethods.DIB_RGB_COLORS, out _buffer, IntPtr.Zero, 0);
			Win32.SelectObject(_hdc, bitmap);
			if (_bitmap != IntPtr.Zero)
				NativeMethods.DeleteObject(_bitmap);

			_bitmap = bitmap;
			_virtualSize = size;
			DisposeImages();
		}

		private void DisposeImages()
		{
			for (int i = 0; i < _images.Length; i++)
			{
				if (_images[i] != null)
					_images[i].Dispose();
				_images[i] = null;
			}
		}

		/// <summary>
		/// A Graphics on the surface's pixels, with the surface's translation and clip box. With
		/// alpha the pixels are taken as premultiplied ARGB, so drawn images keep their alpha;
		/// without it the alpha byte is ignored. While attached, the Graphics is on that DC.
		/// </summary>
		public Graphics CreateGraphics(bool alpha)
		{
			if (_attachedDC != IntPtr.Zero)
				return Graphics.FromHdc(_attachedDC);

			int i = alpha ? 1 : 0;
			if (_images[i] == null)
				_images[i] = new Bitmap(_virtualSize.Width, _virtualSize.Height, _virtualSize.Width * 4,
					alpha ? PixelFormat.Format32bppPArgb : PixelFormat.Format32bppRgb, _buffer);

			Graphics graphics = Graphics.FromImage(_images[i]);
			graphics.TranslateTransform(_origin.X, _origin.Y);
			Win32.RECT box;
			if (Win32.GetClipBox(_hdc, out box) != 0)
				graphics.SetClip((Rectangle)NativeHelper.ToRectangle(box));
			return graphics;
		}

		#endregion

		#region Device context

		public void Attach(IntPtr hdc)
		{
			_attachedDC = hdc;
			_savedDC = NativeMethods.SaveDC(hdc);
		}

		public void Detach(IntPtr hdc)
		{
			NativeMethods.RestoreDC(hdc, _savedDC);
			_attachedDC = IntPtr.Zero;
		}

		public void BitBlt(IntPtr hdc)
		{
			BitBlt(hdc, new RectangleX(_size));
		}

		public void BitBlt(IntPtr hdc, RectangleX bounds)
		{
			NativeMethods.BitBlt(hdc, bounds.Left, bounds.Top, bounds.Width, bounds.Height, _hdc, bounds.Left, bounds.Top, NativeMethods.SRCCOPY);
		}

		/// <summary>
		/// Copies only the frame of the given widths around the edge of the surface.
		/// </summary>
		public void BitBlt(IntPtr hdc, Margins margins)
		{
			foreach (RectangleX side in GetFrame(new RectangleX(_size), margins))
				BitBlt(hdc, side);
		}

		public void TranslateTransform(int dx, int dy)
		{
			NativeMethods.OffsetViewportOrgEx(Handle, dx, dy, IntPtr.Zero);
			if (_attachedDC == IntPtr.Zero)
				_origin.Offset(dx, dy);
		}

		#endregion

		#region Clipping

		public void SelectClip(RectangleX clip)
		{
			IntPtr region = Win32.CreateRectRgn(clip.Left, clip.Top, clip.Right, clip.Bottom);
			Win32.SelectClipRgn(Handle, region);
			Win32.DeleteObject(region);
			_clip = clip;
		}

		public void SelectClip(IntPtr region)
		{
			Win32.SelectClipRgn(Handle, region);
			Win32.RECT box;
			Win32.GetClipBox(Handle, out box);
			_clip = NativeHelper.ToRectangle(box);
		}

		public void ResetClip()
		{
			Win32.SelectClipRgn(Handle, IntPtr.Zero);
			_clip = new RectangleX(_size);
		}

		/// <summary>
		/// Narrows the clip without changing Clip, so SelectClip(Clip) undoes it.
		/// </summary>
		public void IntersectClip(RectangleX bounds)
		{
			NativeMethods.IntersectClipRect(Handle, bounds.Left, bounds.Top, bounds.Right, bounds.Bottom);
		}

		public void ExcludeClip(RectangleX bounds)
		{
			Win32.ExcludeClipRect(Handle, bounds.Left, bounds.Top, bounds.Right, bounds.Bottom);
		}

		#endregion

		#region Shapes

		public void FillRectangle(RectangleX bounds, GDIBrush brush)
		{
			Win32.RECT rect = NativeHelper.FromRectangle(bounds);
			Win32.FillRect(Handle, ref rect, brush.Handle);
		}

		public void FillRectangle(RectangleX bounds, GDIColor color)
		{
			using (GDIBrush brush = new GDIBrush(color))
				FillRectangle(bounds, brush);
		}

		public void FillRectangle(RectangleX bounds, Color color)
		{
			FillRectangle(bounds, new GDIColor(color));
		}

		/// <summary>
		/// Fills the frame of the given widths inside bounds and leaves the middle alone.
		/// </summary>
		public void FillRectangle(RectangleX bounds, Margins margins, GDIColor color)
		{
			using (GDIBrush brush = new GDIBrush(color))
				foreach (RectangleX side in GetFrame(bounds, margins))
					FillRectangle(side, brush);
		}

		public void DrawRectangle(RectangleX bounds, GDIColor color)
		{
			DrawRectangle(bounds, 1, color);
		}

		public void DrawRectangle(RectangleX bounds, int width, GDIColor color)
		{
			FillRectangle(bounds, new Margins(width), color);
		}

		/// <summary>
		/// Draws one ring of one pixel per Border, from the outside in; each side takes the colour
		/// at its BorderShade index in colors.
		/// </summary>
		public void DrawBorder(RectangleX bounds, Border[] borders, GDIColor[] colors)
		{
			foreach (Border border in borders)
			{
				FillRectangle(new RectangleX(bounds.Left, bounds.Top, bounds.Right - 1, bounds.Top + 1), colors[(int)border.Top]);
				FillRectangle(new RectangleX(bounds.Left, bounds.Top + 1, bounds.Left + 1, bounds.Bottom - 1), colors[(int)border.Left]);
				FillRectangle(new RectangleX(bounds.Right - 1, bounds.Top, bounds.Right, bounds.Bottom), colors[(int)border.Right]);
				FillRectangle(new RectangleX(bounds.Left, bounds.Bottom - 1, bounds.Right - 1, bounds.Bottom), colors[(int)border.Bottom]);
				bounds.Deflate(1);
			}
		}

		public void DrawFocusRectangle(RectangleX bounds)
		{
			Win32.RECT rect = NativeHelper.FromRectangle(bounds);
			Win32.DrawFocusRect(Handle, ref rect);
		}

		/// <summary>
		/// Draws the focus rectangle around the text as it is laid out in textBounds, grown by
		/// margins and kept inside bounds.
		/// </summary>
		public void DrawFocusRectangle(string text, RectangleX bounds, RectangleX textBounds, GDIFont font, uint format, int margins)
		{
			RectangleX focus = MeasureText(text, textBounds, font, format);
			focus.Inflate(margins);
			DrawFocusRectangle(RectangleX.Intersect(focus, bounds));
		}

		public void DrawIcon(IntPtr icon, int x, int y, int width, int height)
		{
			Win32.DrawIconEx(Handle, x, y, icon, width, height, 0, IntPtr.Zero, DI_NORMAL);
		}

		private static RectangleX[] GetFrame(RectangleX bounds, Margins margins)
		{
			return new RectangleX[]
			{
				new RectangleX(bounds.Left, bounds.Top, bounds.Right, bounds.Top + margins.Top),
				new RectangleX(bounds.Left, bounds.Bottom - margins.Bottom, bounds.Right, bounds.Bottom),
				new RectangleX(bounds.Left, bounds.Top + margins.Top, bounds.Left + margins.Left, bounds.Bottom - margins.Bottom),
				new RectangleX(bounds.Right - margins.Right, bounds.Top + margins.Top, bounds.Right, bounds.Bottom - margins.Bottom)
			};
		}

		#endregion

		#region Text

		public void DrawText(string text, RectangleX bounds, GDIFont font, GDIColor color, uint format)
		{
			IntPtr oldFont = Win32.SelectObject(Handle, font.Handle);
			Win32.SetTextColor(Handle, color.Value);
			Win32.SetBkMode(Handle, TRANSPARENT);
			Win32.RECT rect = NativeHelper.FromRectangle(bounds);
			Win32.DrawTextW(Handle, text, text.Length, ref rect, format);
			Win32.SelectObject(Handle, oldFont);
		}

		/// <summary>
		/// The rectangle the text occupies when drawn in bounds with format: its measured size,
		/// placed by the format's horizontal and vertical alignment.
		/// </summary>
		public RectangleX MeasureText(string text, RectangleX bounds, GDIFont font, uint format)
		{
			IntPtr oldFont = Win32.SelectObject(Handle, font.Handle);
			Win32.RECT rect = NativeHelper.FromRectangle(bounds);
			Win32.DrawTextW(Handle, text, text.Length, ref rect, format | DT_CALCRECT);
			Win32.SelectObject(Handle, oldFont);

			RectangleX result = new RectangleX(bounds.Left, bounds.Top, new Size(rect.Width, rect.Height));
			if ((format & DT_CENTER) != 0)
				result.Offset((bounds.Width - result.Width) / 2, 0);
			else if ((format & DT_RIGHT) != 0)
				result.Offset(bounds.Width - result.Width, 0);
			if ((format & DT_VCENTER) != 0)
				result.Offset(0, (bounds.Height - result.Height) / 2);
			else if ((format & DT_BOTTOM) != 0)
				result.Offset(0, bounds.Height - result.Height);
			return result;
		}

		public Size MeasureText(string text, GDIFont font, uint format)
		{
			return MeasureText(text, new RectangleX(_size), font, format).Size;
		}

		#endregion

		#region Images

		public void DrawImage(GDIBitmap image, RectangleX bounds, RectangleX srcRect, ContentAlignment alignment)
		{
			DrawImage(image, bounds, srcRect, alignment, NO_ALPHA, GDIColor.Empty);
		}

		public void DrawImage(GDIBitmap image, RectangleX bounds, RectangleX srcRect, ContentAlignment alignment, int alpha)
		{
			DrawImage(image, bounds, srcRect, alignment, alpha, GDIColor.Empty);
		}

		public void DrawImage(GDIBitmap image, RectangleX bounds, RectangleX srcRect, ContentAlignment alignment, GDIColor transparentColor)
		{
			DrawImage(image, bounds, srcRect, alignment, NO_ALPHA, transparentColor);
		}

		private void DrawImage(GDIBitmap image, RectangleX bounds, RectangleX srcRect, ContentAlignment alignment, int alpha, GDIColor transparentColor)
		{
			RectangleX target = new RectangleX(srcRect.Size);
			target.Align(bounds, alignment);
			DrawImage(image, target, srcRect, Margins.Empty, alpha, transparentColor, false, false);
		}

		public void StretchImage(GDIBitmap image, RectangleX bounds, RectangleX srcRect)
		{
			DrawImage(image, bounds, srcRect, Margins.Empty, NO_ALPHA, GDIColor.Empty, false, false);
		}

		public void StretchImage(GDIBitmap image, RectangleX bounds, RectangleX srcRect, int alpha)
		{
			DrawImage(image, bounds, srcRect, Margins.Empty, alpha, GDIColor.Empty, false, false);
		}

		public void StretchImage(GDIBitmap image, RectangleX bounds, RectangleX srcRect, GDIColor transparentColor)
		{
			DrawImage(image, bounds, srcRect, Margins.Empty, NO_ALPHA, transparentColor, false, false);
		}

		public void StretchImage(GDIBitmap image, RectangleX bounds, RectangleX srcRect, Margins margins, bool borderOnly)
		{
			DrawImage(image, bounds, srcRect, margins, NO_ALPHA, GDIColor.Empty, borderOnly, false);
		}

		public void StretchImage(GDIBitmap image, RectangleX bounds, RectangleX srcRect, Margins margins, int alpha, bool borderOnly)
		{
			DrawImage(image, bounds, srcRect, margins, alpha, GDIColor.Empty, borderOnly, false);
		}

		public void StretchImage(GDIBitmap image, RectangleX bounds, RectangleX srcRect, Margins margins, GDIColor transparentColor, bool borderOnly)
		{
			DrawImage(image, bounds, srcRect, margins, NO_ALPHA, transparentColor, borderOnly, false);
		}

		public void TileImage(GDIBitmap image, RectangleX bounds, RectangleX srcRect, Margins margins, bool borderOnly)
		{
			DrawImage(image, bounds, srcRect, margins, NO_ALPHA, GDIColor.Empty, borderOnly, true);
		}

		public void TileImage(GDIBitmap image, RectangleX bounds, RectangleX srcRect, Margins margins, int alpha, bool borderOnly)
		{
			DrawImage(image, bounds, srcRect, margins, alpha, GDIColor.Empty, borderOnly, true);
		}

		public void TileImage(GDIBitmap image, RectangleX bounds, RectangleX srcRect, Margins margins, GDIColor transparentColor, bool borderOnly)
		{
			DrawImage(image, bounds, srcRect, margins, NO_ALPHA, transparentColor, borderOnly, true);
		}

		/// <summary>
		/// Cuts bounds and srcRect into nine cells by margins and draws each source cell into its
		/// target cell; the corners keep their size, the sides and the middle are stretched or
		/// tiled. borderOnly leaves the middle cell out.
		/// </summary>
		private void DrawImage(GDIBitmap image, RectangleX bounds, RectangleX srcRect, Margins margins, int alpha, GDIColor transparentColor, bool borderOnly, bool tile)
		{
			int[] dx = { bounds.Left, bounds.Left + margins.Left, bounds.Right - margins.Right, bounds.Right };
			int[] dy = { bounds.Top, bounds.Top + margins.Top, bounds.Bottom - margins.Bottom, bounds.Bottom };
			int[] sx = { srcRect.Left, srcRect.Left + margins.Left, srcRect.Right - margins.Right, srcRect.Right };
			int[] sy = { srcRect.Top, srcRect.Top + margins.Top, srcRect.Bottom - margins.Bottom, srcRect.Bottom };

			IntPtr oldBitmap = Win32.SelectObject(_imageDC, image.Handle);
			for (int row = 0; row < 3; row++)
			{
				for (int col = 0; col < 3; col++)
				{
					if (borderOnly && row == 1 && col == 1)
						continue;

					RectangleX target = new RectangleX(dx[col], dy[row], dx[col + 1], dy[row + 1]);
					RectangleX source = new RectangleX(sx[col], sy[row], sx[col + 1], sy[row + 1]);
					if (tile && (row == 1 || col == 1))
						Tile(target, source, alpha, transparentColor);
					else
						Blend(target, source, alpha, transparentColor);
				}
			}
			Win32.SelectObject(_imageDC, oldBitmap);
		}

		private void Tile(RectangleX target, RectangleX source, int alpha, GDIColor transparentColor)
		{
			if (!source.IsValid)
				return;

			for (int y = target.Top; y < target.Bottom; y += source.Height)
			{
				for (int x = target.Left; x < target.Right; x += source.Width)
				{
					int width = Math.Min(source.Width, target.Right - x);
					int height = Math.Min(source.Height, target.Bottom - y);
					Blend(new RectangleX(x, y, x + width, y + height), new RectangleX(source.Left, source.Top, source.Left + width, source.Top + height), alpha, transparentColor);
				}
			}
		}

		private void Blend(RectangleX target, RectangleX source, int alpha, GDIColor transparentColor)
		{
			if (!target.IsValid || !source.IsValid)
				return;

			if (alpha != NO_ALPHA)
				NativeMethods.AlphaBlend(Handle, target.Left, target.Top, target.Width, target.Height, _imageDC, source.Left, source.Top, source.Width, source.Height,
					NativeMethods.AC_SRC_OVER | (alpha << 16) | (NativeMethods.AC_SRC_ALPHA << 24));
			else if (!transparentColor.IsEmpty)
				Win32.TransparentBlt(Handle, target.Left, target.Top, target.Width, target.Height, _imageDC, source.Left, source.Top, source.Width, source.Height, transparentColor.Value);
			else
				NativeMethods.StretchBlt(Handle, target.Left, target.Top, target.Width, target.Height, _imageDC, source.Left, source.Top, source.Width, source.Height, NativeMethods.SRCCOPY);
		}

		#endregion

		#region Properties

		/// <summary>
		/// The device context drawn on: the attached one, or the surface's own.
		/// </summary>
		public IntPtr Handle
		{
			get { return _attachedDC != IntPtr.Zero ? _attachedDC : _hdc; }
		}

		/// <summary>
		/// The size in use. A larger size than the DIB has makes a new DIB of that size (its old
		/// pixels are dropped); a smaller one keeps the DIB.
		/// </summary>
		public Size Size
		{
			get { return _size; }
			set
			{
				_size = value;
				if (value.Width > _virtualSize.Width || value.Height > _virtualSize.Height)
					CreateBuffer(new Size(Math.Max(value.Width, _virtualSize.Width), Math.Max(value.Height, _virtualSize.Height)));
			}
		}

		public Size VirtualSize
		{
			get { return _virtualSize; }
		}

		/// <summary>
		/// The DIB's pixels: VirtualSize.Width 32-bit pixels per row, top row first.
		/// </summary>
		public IntPtr Buffer
		{
			get { return _buffer; }
		}

		/// <summary>
		/// The clip last selected, or the whole surface after ResetClip.
		/// </summary>
		public RectangleX Clip
		{
			get { return _clip; }
		}

		#endregion
	}
}
