using System;

namespace TelsaNex.Drawing
{
	/// <summary>
	/// Specifies the HSL color representation.
	/// </summary>
	internal struct HSLColor
	{
		internal const byte	ALPHA_OPAQUE	= 0xFF;

		internal const uint	RGB_MASK		= 0x00FFFFFF;

		internal const int	ALPHA_MASK		= unchecked((int)0xFF000000);
		internal const int	ALPHA_SHIFT		= 24;

		internal const uint	RED_MASK		= 0x000000FF;
		internal const int	RED_SHIFT		= 0;
		internal const uint	GREEN_MASK		= 0x0000FF00;
		internal const int	GREEN_SHIFT		= 8;
		internal const uint	BLUE_MASK		= 0x00FF0000;
		internal const int	BLUE_SHIFT		= 16;

		private byte _alpha;
		private int _hue;
		private int _saturation;
		private int _light;

		/// <summary>
		/// Initializes a new instance of the <see cref="HSLColor">HSLColor</see> structure.
		/// </summary>
		/// <param name="alpha">A <see cref="Byte">Byte</see> that specifies the alpha value.</param>
		/// <param name="r">A <see cref="Byte">Byte</see> that specifies the red color component.</param>
		/// <param name="g">A <see cref="Byte">Byte</see> that specifies the green color component.</param>
		/// <param name="b">A <see cref="Byte">Byte</see> that specifies the blue color component.</param>
		public HSLColor(byte alpha, byte r, byte g, byte b)
		{
			_hue = 0;
			_saturation = 0;
			_light = 0;
			_alpha = alpha;
			ConvertToHSL(r, g, b, out _hue, out _saturation, out _light);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="HSLColor">HSLColor</see> structure.
		/// </summary>
		/// <param name="color">A <see cref="RGBColor">RGBColor</see> containing the RGB representation of the HSL color.</param>
		public HSLColor(RGBColor color)
		{
			_hue = 0;
			_saturation = 0;
			_light = 0;
			_alpha = color.A;
			ConvertToHSL(color.R, color.G, color.B, out _hue, out _saturation, out _light);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="HSLColor">HSLColor</see> structure.
		/// </summary>
		/// <param name="hue">A <see cref="Int32">Int32</see> that specifies the hue value.</param>
		/// <param name="saturation">A <see cref="Int32">Int32</see> that specifies the saturation value.</param>
		/// <param name="light">A <see cref="Int32">Int32</see> that specifies the light value.</param>
		public HSLColor(int hue, int saturation, int light)
			: this(ALPHA_OPAQUE, hue, saturation, light)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="HSLColor">HSLColor</see> structure.
		/// </summary>
		/// <param name="alpha">A <see cref="Byte">Byte</see> that specifies the alpha value.</param>
		/// <param name="hue">A <see cref="Int32">Int32</see> that specifies the hue value.</param>
		/// <param name="saturation">A <see cref="Int32">Int32</see> that specifies the saturation value.</param>
		/// <param name="light">A <see cref="Int32">Int32</see> that specifies the light value.</param>
		public HSLColor(byte alpha, int hue, int saturation, int light)
		{
			_alpha = alpha;
			_hue = hue;
			_saturation = saturation;
			_light = light;
		}

		///
		public override bool Equals(object obj)
		{
			if (obj is HSLColor)
			{
				HSLColor c = (HSLColor) obj;
				return (_hue == c._hue) && (_saturation == c._saturation) && (_light == c._light);
			}
			return false;
		}

		///
		public override int GetHashCode()
		{
			return (_hue << 18 | _saturation << 8 | _light);
		}

		///
		public static bool operator == (HSLColor c1, HSLColor c2)
		{
			return (c1._hue == c2._hue) && (c1._saturation == c2._saturation) && (c1._light == c2._light);
		}

		///
		public static bool operator != (HSLColor c1, HSLColor c2)
		{
			return (c1._hue != c2._hue) || (c1._saturation != c2._saturation) || (c1._light != c2._light);
		}

		/// <summary>
		/// Converts an image from HSL color, in 'h' [0, 360] and 's', 'l' [0, 255] to RGB
		/// color in [0, 255].
		/// </summary>
		/// <param name="h">A <see cref="Int32">Int32</see> that specifies hue value within a range of 0[0..360].</param>
		/// <param name="s">A <see cref="Int32">Int32</see> that specifies saturation value within a range of 0[0..255].</param>
		/// <param name="v">A <see cref="Int32">Int32</see> that specifies lightness value within a range of 0[0..255].</param>
		/// <param name="r">A <see cref="Int32">Int32</see> that retrieves the red color component value within a range of 0[0..255].</param>
		/// <param name="g">A <see cref="Int32">Int32</see> that retrieves the green color component value within a range of 0[0..255].</param>
		/// <param name="b">A <see cref="Int32">Int32</see> that retrieves the blue color component value within a range of 0[0..255].</param>
		private void ConvertToRGB(int h, int s, int v, out int r, out int g, out int b)
		{
			if (s == 0)
			{
				r = g = b = v;
				return;
			}
			// The color wheel consists of 6 sectors. Calculate to which sector the 'h' belongs.
			int sector = (h << 8) / 60;
			// Calculate distance to the sector boundary, which determines the fractional component
			int delta = sector & 0xff;
			int sector2 = sector >> 8;

			int p = v * (255 - s) / 255;
			int q = v * (255 - (s * delta >> 8)) / 255;
			int t = v * (255 - (s * (256 - delta) >> 8)) / 255;

			switch (sector2)
			{
				case 0:				// Red - Green
					r = v;
					g = t;
					b = p;
					break;
				case 1:				// Green - Red
					r = q;
					g = v;
					b = p;
					break;
				case 2:				// Green - Blue
					r = p;
					g = v;
					b = t;
					break;
				case 3:				// Blue - Green
					r = p;
					g = q;
					b = v;
					break;
				case 4:				// Blue - Red
					r = t;
					g = p;
					b = v;
					break;
				case 5:				// Red - Blue
					r = v;
					g = p;
					b = q;
					break;
				default:
					r = g = b = 0;
					break;
			}
		}

		private void ConvertToHSL(int r, int g, int b, out int h, out int s, out int v)
		{
			int M = Math.Max(r, Math.Max(g, b));
			int m = Math.Min(r, Math.Min(g, b));
			// Zero change defaults to undfined hue of zero(red)
			int dif = M - m;
			// Calculate value as the maximum representation
			v = M;
			// Calculate saturation as the chroma relative to the value
			if (M != 0)
				s = 255 * dif / M;
			else
				s = 0;
			// Calculate hue using the fact that the primaries and secondaries are
			// aligned around the 'chromatic wheel'
			int hue;
			if (s == 0)
			{
				hue = 0;
			}
			else
			{
				if (r == M)
					hue = (g - b << 8) / dif;
				else if (g == M)
					hue = 512 + ((b - r << 8) / dif);
				else if (b == M)
					hue = 1024 + ((r - g << 8) / dif);
				else
					hue = 0;

				hue = hue * 60 >> 8;
				if (hue < 0)
					hue += 360;
			}
			h = hue;
		}

		public static int GetHue(int r, int g, int b)
		{
			int M = Math.Max(r, Math.Max(g, b));
			int m = Math.Min(r, Math.Min(g, b));
			// Zero change defaults to undfined hue of zero(red)
			int dif = M - m;
			// Calculate saturation as the chroma relative to the value
			int s = 0;
			if (M != 0)
				s = 255 * dif / M;
			// Calculate hue using the fact that the primaries and secondaries are
			// aligned around the 'chromatic wheel'
			int hue;
			if (s == 0)
			{
				hue = 0;
			}
			else
			{
				if (r == M)
					hue = (g - b << 8) / dif;
				else if (g == M)
					hue = 512 + ((b - r << 8) / dif);
				else if (b == M)
					hue = 1024 + ((r - g << 8) / dif);
				else
					hue = 0;
				hue = hue * 60 >> 8;
				if (hue < 0)
					hue += 360;
			}
			return hue;
		}

		public static int GetSaturation(int r, int g, int b)
		{
			int M = Math.Max(r, Math.Max(g, b));
			int m = Math.Min(r, Math.Min(g, b));
			if (M != 0)
				return 255 * (M - m) / M;
			else
				return (0);
		}

		public static int GetLight(int r, int g, int b)
		{
			return (Math.Max(r, Math.Max(g, b)));
		}

		/// <summary>
		/// Convert to RGB color representation.
		/// </summary>
		/// <returns>A <see cref="RGBColor">RGBColor</see> structure that containing the RGB color representation of the HSL color.</returns>
		public RGBColor ToRGB()
		{
			int r, g, b;
			ConvertToRGB(_hue, _saturation, _light, out r, out g, out b);
			return (new RGBColor(_alpha, (byte) r, (byte) g, (byte) b));
		}

		/// <summary>
		/// Convert to 32-bpp RGB color representation.
		/// </summary>
		/// <returns>A <see cref="Int32">Int32</see> that specifies the RGB color representation of the HSL color.</returns>
		public int ToARGB()
		{
			int r, g, b;
			ConvertToRGB(_hue, _saturation, _light, out r, out g, out b);
			return (_alpha << ALPHA_SHIFT | b << BLUE_SHIFT | g << GREEN_SHIFT | r);
		}

		/// <summary>
		/// Gets the 32-bit RGB color value.
		/// </summary>
		public uint Value
		{
			get
			{
				int r, g, b;
				ConvertToRGB(_hue, _saturation, _light, out r, out g, out b);
				return (uint)(_alpha << ALPHA_SHIFT | b << BLUE_SHIFT | g << GREEN_SHIFT | r);
			}
		}

		/// <summary>
		/// Gets a <see cref="Boolean">Boolean</see> indicating whether this <see cref="HSLColor">HSLColor</see> is grayscale.
		/// </summary>
		public bool IsGrayScale
		{
			get
			{
				return (_saturation < 5);
			}
		}

		/// <summary>
		/// Gets or sets the alpha component value.
		/// </summary>
		public byte A
		{
			get
			{
				return _alpha;
			}
			set
			{
				_alpha = value;
			}
		}

		/// <summary>
		/// Gets or sets the hue component value.
		/// </summary>
		public int H
		{
			get
			{
				return _hue;
			}
			set
			{
				_hue = value;
				if (_hue > 359)
				{
					_hue -= 360;
				}
				if (_hue < 0)
				{
					_hue = 360 + _hue;
				}
			}
		}

		/// <summary>
		/// Gets or sets the saturation component value.
		/// </summary>
		public int S
		{
			get
			{
				return _saturation;
			}
			set
			{
				_saturation = value;
				if (_saturation > 255)
				{
					_saturation = 255;
				}
				if (_saturation < 0)
				{
					_saturation = 0;
				}
			}
		}

		/// <summary>
		/// Gets or sets the lightness component value.
		/// </summary>
		public int L
		{
			get
			{
				return _light;
			}
			set
			{
				_light = value;
				if (_light > 255)
				{
					_light = 255;
				}
				if (_light < 0)
				{
					_light = 0;
				}
			}
		}
	}
}
