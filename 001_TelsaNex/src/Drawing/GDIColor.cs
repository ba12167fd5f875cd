/*
 * Wraps a color as a single int in Win32 layout: red in the low byte, green in bits 8 to 15 and
 * blue in bits 16 to 23, plus the KnownColor index it came from. Framework colors enter through
 * the Color constructor, which maps empty and transparent colors to sentinel values. They leave
 * through ToColor, which restores named colors from the index. ToArgb, ToArgbColor and
 * ToWin32Color swap the red and blue bytes between this layout and ARGB. Equality and hashing use
 * only the packed value.
 */
using System;
using System.Drawing;
using TelsaNex.Drawing.Interop;

namespace TelsaNex.Drawing
{
	internal struct GDIColor
	{
		public GDIColor(int rgb)
		{
			_index = 0;
			_value = rgb;
		}

		public GDIColor(int red, int green, int blue)
		{
			_index = 0;
			// Red 0xFF with green and blue 0 packs to 0x0000FF.
			_value = (blue << BLUE_SHIFT) | (green << GREEN_SHIFT) | red;
		}

		public GDIColor(Color color)
		{
			// Zero when the color is not a known color.
			_index = (int)color.ToKnownColor();

			if (color.IsEmpty)
			{
				_value = COLOR_EMPTY;
			}
			else if (_index == COLOR_INDEX_TRANSPARENT)
			{
				_value = COLOR_TRANSPARENT;
			}
			else
			{
				_value = ColorTranslator.ToWin32(color);
			}
		}

#region Default colors
		/// <summary>
		/// Empty uses the sentinel COLOR_EMPTY, so any color built from that value also reports
		/// IsEmpty.
		/// </summary>
		public static GDIColor Empty = new GDIColor(COLOR_EMPTY);
		public static GDIColor Black = new GDIColor(0);
		public static GDIColor White = new GDIColor(0xFFFFFF);
		public static GDIColor Red = new GDIColor(0x000000FF);
		public static GDIColor Transparent = new GDIColor(COLOR_TRANSPARENT);
		public static GDIColor AlphaTransparent = new GDIColor(COLOR_ALPHATRANSPARENT);
#endregion

		/// <summary>
		/// Colors with the same packed value are equal even when only one carries a known-color
		/// index.
		/// </summary>
		public override bool Equals(Object obj)
		{
			if(obj is GDIColor)
			{
				GDIColor c = (GDIColor)obj;
				return _value == c._value;
			}
			
			return false;
		}

		public override int GetHashCode()
		{
			return _value;
		}

		public static bool operator==(GDIColor c1, GDIColor c2
			)
		{
			return c1._value == c2._value;
		}
	
		public static bool operator!=(GDIColor c1, GDIColor c2)
		{
			return c1._value != c2._value;
		}
	
		public Color ToColor()
		{
			if (_value == COLOR_EMPTY)
			{
				return Color.Empty;
			}
			// The index wins over the packed value, so named and system colors come back by name.
			if (_index > 0)
			{
				return Color.FromKnownColor((KnownColor)_index);
			}
			
			int red = _value & 0xFF;
			int green = ((_value >> GREEN_SHIFT) & 0xFF);
			return Color.FromArgb(red, green, B);
		}

		public int ToArgb()
		{
			int alpha = 255;
			int red = _value & 0xFF;
			int green = (_value >> GREEN_SHIFT) & 0xFF;
			int blue = (_value >> BLUE_SHIFT) & 0xFF;
			// Red and blue swap places and alpha is forced to 255: 0x0000FF becomes 0xFFFF0000.
			return (red << BLUE_SHIFT) | (green << GREEN_SHIFT) | blue | (alpha << 24);
		}

		public static int ToArgbColor(int color)
		{
			int alpha = 255;
			int red = color & 0xFF;
			int green = (color >> GREEN_SHIFT) & 0xFF;
			int blue = (color >> BLUE_SHIFT) & 0xFF;
			return (red << BLUE_SHIFT) | (green << GREEN_SHIFT) | blue | (alpha << 24);
		}

		/// <summary>
		/// Reverse of ToArgbColor: it reads ARGB, drops alpha and swaps red and blue back, so
		/// 0xFFFF0000 gives 0x0000FF.
		/// </summary>
		public static int ToWin32Color(int color)
		{
			int red = (color >> BLUE_SHIFT) & 0xFF;
			int green = (color >> GREEN_SHIFT) & 0xFF;
			int blue = color & 0xFF;
			return (blue << BLUE_SHIFT) | (green << GREEN_SHIFT) | red;
		}

		public static GDIColor FromSystemColor(SystemColorIndex index)
		{
			// GetSysColor returns Win32 layout, so the int constructor takes it as is and the
			// index stays 0.
			return new GDIColor(TelsaNex.Drawing.Interop.NativeMethods.GetSysColor((int)index));
		}

		#region Color properties
		public bool IsEmpty
		{
			get
			{
				return (_value == COLOR_EMPTY);
			}
		}

		public bool IsTransparent
		{
			get
			{
				// True only for the transparent sentinel value when the index is not Fuchsia.
				return ((_index != (int)KnownColor.Fuchsia) 
					&& (_value == COLOR_TRANSPARENT));
			}
		}

		public int Value
		{
			get
			{
				return _value;
			}
		}

		public int Minimum
		{
			get
			{
				return Math.Min(R, Math.Min(G,B));
			}
		}

		public int Maximum
		{
			get
			{
				return Math.Max(R, Math.Max(G, B));
			}
		}

		public byte B
		{
			get
			{
				return (byte)((_value >> BLUE_SHIFT) & 0xFF);
			}
		}

		public byte G
		{
			get
			{
				return (byte)((_value >> GREEN_SHIFT) & 0xFF);
			}
		}

		public byte R
		{
			get
			{
				return (byte)((_value >> RED_SHIFT) & 0xFF);
			}
		}

		public bool IsSystemColor
		{
			get
			{
				return (_index != 0) && ((_index < (int)KnownColor.Transparent) || (_index > 167));
			}
		}

		public KnownColor ColorIndex
		{
			get
			{
				return (KnownColor)_index;
			}
		}
		#endregion

#region Constants

		/// <summary>
		/// Its top byte is non-zero, which the three-channel constructor cannot produce from
		/// byte-range channels.
		/// </summary>
		internal const int COLOR_EMPTY = 0x7F010203;
		internal const int COLOR_TRANSPARENT = 0x00FF00FF;
		internal const int COLOR_INDEX_TRANSPARENT = 27;
		internal const int COLOR_ALPHATRANSPARENT = -65281;

		internal const uint RGB_MASK = 0x00FFFFFF;
		internal const uint RED_MASK = 0x000000FF;
		internal const int RED_SHIFT = 0;
		internal const uint GREEN_MASK = 0x0000FF00;
		internal const int GREEN_SHIFT = 8;
		internal const uint BLUE_MASK = 0x00FF0000;
		internal const int BLUE_SHIFT = 16;
#endregion

		/// <summary>
		/// Packed Win32 color or one of the sentinel values; the only field used by equality and
		/// hashing.
		/// </summary>
		private int _value;
		/// <summary>
		/// KnownColor index set by the Color constructor, otherwise 0.
		/// </summary>
		private int _index;
	}
}
