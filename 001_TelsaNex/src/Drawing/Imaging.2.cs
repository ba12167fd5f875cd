/*
 * Recolors pixels, either across a whole bitmap or on a single GDIColor. The bitmap overloads copy
 * the source pixels into a pinned managed array with GetBitmapBits, change them in place, and
 * write the whole buffer into the destination with SetBitmapBits. Brightness and lightness use an
 * 8.8 fixed-point factor. For example, level 50 gives (250 << 8) / 200 = 320, so a channel of 200
 * becomes (200 * 320) >> 8 = 250, clamped to 255.
 */
using System;
using System.Runtime.InteropServices;

using TelsaNex.Drawing.Interop;

namespace TelsaNex.Drawing
{
	/// <summary>Image manipulation utilities.</summary>
	internal sealed class Imaging
	{
		private const int GRAYSCALE_SATURATION_LEVEL = 128;
		public Imaging()
		{
		}
		[System.CLSCompliant(false)]
		public static void AdjustBrightness(GDIBitmap srcBitmap, GDIBitmap dstBitmap, GDIColor transparentColor, int level)
		{
			// The buffer is sized from the source only and assumes 4 bytes per pixel, so the
			// destination must be at least as large.
			int numPixels = srcBitmap.Width * srcBitmap.Height;
			RGBColor[] srcBits = new RGBColor[numPixels];
			// Pinning lets the native calls read and write straight into srcBits, and the handle
			// is released at the end.
			GCHandle bitsHandle = GCHandle.Alloc(srcBits, GCHandleType.Pinned);
			IntPtr bits = bitsHandle.AddrOfPinnedObject();
			int numBytes = numPixels * 4; // 32bit
			// Translucent sources drop the color key, so every pixel is adjusted.
			if (srcBitmap.Translucent) transparentColor = GDIColor.Empty;
			int brightness = (200 + level) << 8; brightness /= 200;
			// If no bytes are read, the destination is left untouched.
			if (NativeMethods.GetBitmapBits(srcBitmap.Handle, numBytes, bits) > 0)
			{
				RGBColor transpColor = new RGBColor(transparentColor.R, transparentColor.G, transparentColor.B);
				for (int i = 0; i < numPixels; i++)
				{
					RGBColor srcColor = srcBits[i];
					// Pixels that match the key keep their value but are still written back to the
					// destination.
					if (transparentColor.IsEmpty || srcColor != transpColor)
					{
						if (level != 0)
						{
							srcColor.R = (byte)Math.Min((srcColor.R * brightness) >> 8, 255);
							srcColor.G = (byte)Math.Min((srcColor.G * brightness) >> 8, 255);
							srcColor.B = (byte)Math.Min((srcColor.B * brightness) >> 8, 255);
							srcBits[i] = srcColor;
						}
					}
				}
				NativeMethods.SetBitmapBits(dstBitmap.Handle, numBytes, bits);
			}
			bitsHandle.Free();
		}
		[System.CLSCompliant(false)]
		public static void AdjustLevels(GDIBitmap srcBitmap, GDIBitmap dstBitmap, GDIColor transparentColor, int hue, int saturation, int light, bool grayScale, bool shiftHue)
		{
			int numPixels = srcBitmap.Width * srcBitmap.Height;
			RGBColor[] srcBits = new RGBColor[numPixels];
			GCHandle bitsHandle = GCHandle.Alloc(srcBits, GCHandleType.Pinned);
			IntPtr bits = bitsHandle.AddrOfPinnedObject();
			int numBytes = numPixels * 4; // 32bit
			if (srcBitmap.Translucent) transparentColor = GDIColor.Empty;
			// With saturation 50, (150 << 8) / 100 gives 384, which scales S by 1.5. With -100 the
			// factor is 0, which removes all saturation.
			int deltaSat = (100 + saturation) << 8; deltaSat /= 100;
			int deltaLum = (200 + light) << 8; deltaLum /= 200;
			HSLColor srcHSL;
			if (NativeMethods.GetBitmapBits(srcBitmap.Handle, numBytes, bits) > 0)
			{
				RGBColor transpColor = new RGBColor(transparentColor.R, transparentColor.G, transparentColor.B);
				for (int i = 0; i < numPixels; i++)
				{
					RGBColor srcColor = srcBits[i];
					if (transparentColor.IsEmpty || srcColor != transpColor)
					{
						srcHSL = srcColor.ToHSL();
						// Grayscale mode fixes the hue at 180 + hue. shiftHue adds the hue offset
						// to the current hue. Otherwise the hue argument replaces the pixel's hue
						// outright.
						if (grayScale)
						{
							srcHSL.H = 180 + hue;
							// For gray pixels, setting S to 255 - L gives darker pixels more
							// saturation than lighter ones.
							if (srcHSL.IsGrayScale)
							{
								// This let's us create non-gray looking grayscale.
								srcHSL.S = 255 - srcHSL.L;
							}
						}
						else if (shiftHue)
						{
							srcHSL.H += hue;
						}
						else
						{
							srcHSL.H = hue;
						}
						if (saturation != 0)
						{
							srcHSL.S = (srcHSL.S * deltaSat) >> 8;
						}
						// Lightness is applied to the RGB channels after conversion, not to the
						// HSL L value.
						srcColor = srcHSL.ToRGB();
						if (light != 0)
						{
							srcColor.R = (byte)Math.Min((srcColor.R * deltaLum) >> 8, 255);
							srcColor.G = (byte)Math.Min((srcColor.G * deltaLum) >> 8, 255);
							srcColor.B = (byte)Math.Min((srcColor.B * deltaLum) >> 8, 255);
						}
						srcBits[i] = srcColor;
					}
				}
				NativeMethods.SetBitmapBits(dstBitmap.Handle, numBytes, bits);
			}
			bitsHandle.Free();
		}
		[System.CLSCompliant(false)]
		public static GDIColor AdjustBrightness(GDIColor srcColor, int level)
		{
			GDIColor newColor = srcColor;
			// An empty color, or a level of 0, returns the input unchanged.
			if (!srcColor.IsEmpty && level != 0)
			{
				int brightness = (200 + level) << 8; brightness /= 200;
				int r = (int)Math.Min((srcColor.R * brightness) >> 8, 255);
				int g = (int)Math.Min((srcColor.G * brightness) >> 8, 255);
				int b = (int)Math.Min((srcColor.B * brightness) >> 8, 255);
				newColor = new GDIColor(r, g, b);
			}
			return newColor;
		}
		[System.CLSCompliant(false)]
		public static GDIColor AdjustLevels(GDIColor srcColor, int hue, int saturation, int light, bool grayScale, bool shiftHue)
		{
			GDIColor newColor = srcColor;
			if (!srcColor.IsEmpty)
			{
				int deltaSat = (100 + saturation) << 8; deltaSat /= 100;
				int deltaLum = (200 + light) << 8; deltaLum /= 200;
				HSLColor srcHSL = new HSLColor(255, srcColor.R, srcColor.G, srcColor.B);
				if (grayScale)
				{
					srcHSL.H = 180 + hue;
					if (srcHSL.IsGrayScale)
					{
						// This let's us create non-gray looking grayscale.
						srcHSL.S = 255 - srcHSL.L;
					}
				}
				else if (shiftHue)
				{
					srcHSL.H += hue;
				}
				else
				{
					srcHSL.H = hue;
				}
				if (saturation != 0)
				{
					srcHSL.S = (srcHSL.S * deltaSat) >> 8;
				}
				// Only the low 24 bits of the HSL value are kept, and they become the new color.
				newColor = new GDIColor((int)srcHSL.Value & 0xFFFFFF);
				if (light != 0)
				{
					// The byte cast is lossless because Math.Min has already capped the value at
					// 255.
					int r = (byte)Math.Min((newColor.R * deltaLum) >> 8, 255);
					int g = (byte)Math.Min((newColor.G * deltaLum) >> 8, 255);
					int b = (byte)Math.Min((newColor.B * deltaLum) >> 8, 255);
					newColor = new GDIColor(r, g, b);
				}
			}
			return newColor;
		}
	}
}
