/*
 * Recolors whole bitmaps and single colors for skinning. The bitmap methods copy the source's
 * pixels into a pinned managed array with GetBitmapBits. They then change every pixel that differs
 * from the transparent key, and write the array to the destination with SetBitmapBits; the
 * destination receives exactly as many bytes as were read from the source. Brightness scales each
 * channel by a fixed-point factor, while AdjustLevels moves pixels through HSLColor for hue and
 * saturation, then scales RGB for lightness. The GDIColor overloads apply the same arithmetic to
 * one color and return a new value.
 */
using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using TelsaNex.Drawing.Interop;

namespace TelsaNex.Drawing 
{
	internal sealed class Imaging 
	{
		private const int GRAYSCALE_SATURATION_LEVEL = 128;

		public Imaging()
		{
		}

		public static void AdjustBrightness(
			GDIBitmap srcBitmap, 
			GDIBitmap dstBitmap, 
			GDIColor transparentColor, 
			int level)
		{
			int pixelCount = srcBitmap.Width * srcBitmap.Height;
			// The byte count assumes four bytes per pixel, one array element each.
			int bitsCount = pixelCount * 4;
			RGBColor[] bits = new RGBColor[pixelCount];

			// Pinned so the native call can fill the array through a fixed address; the handle is
			// released at the end of the method.
			GCHandle bitsHandle = GCHandle.Alloc(bits, GCHandleType.Pinned);
			IntPtr bitsPointer = bitsHandle.AddrOfPinnedObject();

			// Translucent bitmaps drop the key color, so every pixel is adjusted.
			if (srcBitmap.Translucent)
			{
				transparentColor = GDIColor.Empty;
			}

			// Fixed-point factor with 8 fractional bits: level 50 gives (250<<8)/200 = 320, so a
			// channel of 200 becomes 200*320>>8 = 250; level -100 gives 128, halving every
			// channel.
			int coeff = ((200 + level) << 8) / 200;

			// If no bits are read, the destination is left untouched.
			if (NativeMethods.GetBitmapBits(srcBitmap.Handle, bitsCount, bitsPointer) > 0)
			{
				RGBColor transparentPixel = new RGBColor(transparentColor.R, transparentColor.G, transparentColor.B);

				for (int i = 0; i < pixelCount; i++)
				{
					RGBColor pixel = bits[i];

					// With level 0 no pixel changes, yet the unchanged bits are still written to
					// the destination.
					if ((transparentColor.IsEmpty || (pixel != transparentPixel)) && (level != 0))
					{
						pixel.R = (byte)Math.Min((pixel.R * coeff) >> 8, 255);
						pixel.G = (byte)Math.Min((pixel.G * coeff) >> 8, 255);
						pixel.B = (byte)Math.Min((pixel.B * coeff) >> 8, 255);
						bits[i] = pixel;
					}
				}
				NativeMethods.SetBitmapBits(dstBitmap.Handle, bitsCount, bitsPointer);
			}
			bitsHandle.Free();
		}

		public static void AdjustLevels(
			GDIBitmap srcBitmap, 
			GDIBitmap dstBitmap, 
			GDIColor transparentColor, 
			int hue, 
			int saturation, 
			int light, 
			bool grayScale, 
			bool shiftHue)
		{
			int pixelCount = srcBitmap.Width * srcBitmap.Height;
			int bitsCount = pixelCount * 4;
			RGBColor[] bits = new RGBColor[pixelCount];

			GCHandle bitsHandle = GCHandle.Alloc(bits, GCHandleType.Pinned);
			IntPtr bitsPointer = bitsHandle.AddrOfPinnedObject();

			if (srcBitmap.Translucent)
			{
				transparentColor = GDIColor.Empty;
			}

			// Saturation 50 gives (150<<8)/100 = 384, turning S of 100 into 150; lightness uses
			// the same scale as brightness.
			int saturationCoeff = ((100 + saturation) << 8) / 100;
			int lightCoeff = ((200 + light) << 8) / 200;

			if (NativeMethods.GetBitmapBits(srcBitmap.Handle, bitsCount, bitsPointer) > 0)
			{
				RGBColor transparentPixel = new RGBColor(transparentColor.R, transparentColor.G, transparentColor.B);

				for (int i = 0; i < pixelCount; i++)
				{
					RGBColor pixel = bits[i];

					if (transparentColor.IsEmpty || (pixel != transparentPixel))
					{
						HSLColor hslpixel = pixel.ToHSL();

						if (grayScale)
						{
							// Gray-scale mode gives every pixel the hue 180 + hue; gray pixels
							// also get saturation 255 - L, so darker grays take on more color.
							hslpixel.H = 180 + hue;

							if (hslpixel.IsGrayScale)
							{
								hslpixel.S = 255 - hslpixel.L;
							}
						}
						else
						{
							if (shiftHue)
							{
								hslpixel.H += hue;
							}
							else
							{
								hslpixel.H = hue;
							}
						}

						if (saturation != 0)
						{
							hslpixel.S = (hslpixel.S * saturationCoeff) >> 8;
						}
						pixel = hslpixel.ToRGB();

						// Lightness is applied in RGB after the HSL round trip, clamped to 255 per
						// channel.
						if (light != 0)
						{
							pixel.R = (byte)Math.Min((pixel.R * lightCoeff) >> 8, 255);
							pixel.G = (byte)Math.Min((pixel.G * lightCoeff) >> 8, 255);
							pixel.B = (byte)Math.Min((pixel.B * lightCoeff) >> 8, 255);
						}
						bits[i] = pixel;
					}
				}
				NativeMethods.SetBitmapBits(dstBitmap.Handle, bitsCount, bitsPointer);
			}
			bitsHandle.Free();
		}

		public static GDIColor AdjustBrightness(GDIColor srcColor, int level)
		{
			GDIColor dstColor = srcColor;

			// Empty colors and level 0 return the input unchanged.
			if (!srcColor.IsEmpty && (level != 0))
			{
				int coeff = ((200 + level) << 8) / 200;
				
				int r = Math.Min((srcColor.R * coeff) >> 8, 255);
				int g = Math.Min((srcColor.G * coeff) >> 8, 255);
				int b = Math.Min((srcColor.B * coeff) >> 8, 255);
				
				dstColor = new GDIColor(r, g, b);
			}

			return dstColor;
		}

		public static GDIColor AdjustLevels(GDIColor srcColor, int hue, int saturation, int light, bool grayScale, bool shiftHue)
		{
			GDIColor dstColor = srcColor;

			if (!srcColor.IsEmpty)
			{
				int saturationCoeff = ((100 + saturation) << 8) / 100;
				int lightCoeff = ((200 + light) << 8) / 200;

				// Built with full alpha from the color's three channels.
				HSLColor hslpixel = new HSLColor(HSLColor.ALPHA_OPAQUE, srcColor.R, srcColor.G, srcColor.B);

				if (grayScale)
				{
					hslpixel.H = 180 + hue;

					if (hslpixel.IsGrayScale)
					{
						hslpixel.S = 255 - hslpixel.L;
					}
				}
				else
				{
					if (shiftHue)
					{
						hslpixel.H += hue;
					}
					else
					{
						hslpixel.H = hue;
					}
				}

				if (saturation != 0)
				{
					hslpixel.S = (hslpixel.S * saturationCoeff) >> 8;
				}
				// Masking keeps the low 24 bits of the HSL value and drops its top byte.
				dstColor = new GDIColor((int)hslpixel.Value & (int)GDIColor.RGB_MASK);

				if (light != 0)
				{
					int r = (byte)Math.Min((dstColor.R * lightCoeff) >> 8, 255);
					int g = (byte)Math.Min((dstColor.G * lightCoeff) >> 8, 255);
					int b = (byte)Math.Min((dstColor.B * lightCoeff) >> 8, 255);

					dstColor = new GDIColor(r, g, b);
				}
			}

			return dstColor;
		}
	}
}
