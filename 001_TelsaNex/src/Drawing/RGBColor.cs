/*
 * Holds a colour as four bytes and packs it to and from a 32-bit value with red in the lowest
 * byte, then green, blue and alpha. Equality, hashing and the colour tests look only at red, green
 * and blue, so alpha matters only to IsTranslucent and Value.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;

namespace TelsaNex.Drawing
{
	/// <summary>
	/// Encapsulates a Microsoft Windows RGBQUAD structure.
	/// </summary>
	/// <remarks>
	/// The standard Windows BGR color (defined as a 32-bit value) specifies the loadorder of its 
	/// color components as being Blue, Green and Red. This structure offers a helper class used to
	/// store a color as a simple 32-bit value using the traditional notation that Microsoft uses
	/// for defining RGB colors.
	/// </remarks>
	[StructLayout(LayoutKind.Sequential, Size=4)]
	internal struct RGBColor
	{
		/// <summary>
		/// Specifies an alternate transparent color.
		/// </summary>
		internal const uint ALPHATRANSPARENT_COLOR	= 0xFFFF00FF;
		/// <summary>
		/// Specifies the Microsoft Windows transparent color.
		/// </summary>
		internal const uint TRANSPARENT_COLOR		= 0x00FF00FF;
		/// <summary>
		/// Specifies a color mask value used to extract only the R, G and B components of the color.
		/// </summary>
		internal const uint RGB_MASK				= 0x00FFFFFF;
		/// <summary>
		/// Specifies a mask value used to extract the alpha layer of the color.
		/// </summary>
		internal const int ALPHA_MASK				= unchecked((int)0xFF000000);
		/// <summary>
		/// Specifies a right-shift bit count used to adjust the alpha color.
		/// </summary>
		internal const int ALPHA_SHIFT				= 24;
		/// <summary>
		/// Specifies a mask value used to extract the red color.
		/// </summary>
		internal const uint RED_MASK				= 0x000000FF;
		/// <summary>
		/// Specifies a right-shift bit count used to adjust the red color.
		/// </summary>
		internal const int RED_SHIFT				= 0;
		/// <summary>
		/// Specifies a mask value used to extract the green color.
		/// </summary>
		internal const uint GREEN_MASK				= 0x0000FF00;
		/// <summary>
		/// Specifies a right-shift bit count used to adjust the green color.
		/// </summary>
		internal const int GREEN_SHIFT				= 8;
		/// <summary>
		/// Specifies a mask value used to extract the blue color.
		/// </summary>
		internal const uint BLUE_MASK				= 0x00FF0000;
		/// <summary>
		/// Specifies a right-shift bit count used to adjust the blue color.
		/// </summary>
		internal const int BLUE_SHIFT				= 16;

		#region Instance variable(s)
		/// <summary>
		/// Fields are declared blue, green, red, alpha, which with sequential layout and Size=4 is
		/// the struct's byte order in memory.
		/// </summary>
		private byte _B;
		private byte _G;
		private byte _R;
		private byte _A;
		#endregion

		#region Constructor/Destructor(s)
		/// <summary>
		/// Each byte is the value shifted down and masked to its low 8 bits with RED_MASK. Example:
		/// 0x80336699 gives A 0x80, B 0x33, G 0x66 and R 0x99, and Value rebuilds 0x80336699.
		/// </summary>
		public RGBColor(uint value)
		{
			_A						= (byte)(value >> ALPHA_SHIFT & RED_MASK);
			_R						= (byte)(value & RED_MASK);
			_G						= (byte)(value >> GREEN_SHIFT & RED_MASK);
			_B						= (byte)(value >> BLUE_SHIFT & RED_MASK);
		}
		public RGBColor(byte red, byte green, byte blue)
		{
			// A colour built from three bytes is fully opaque, so IsTranslucent is false for it.
			_A						= 0xFF;
			_R						= red;
			_G						= green;
			_B						= blue;
		}
		public RGBColor(byte alpha, byte red, byte green, byte blue)
		{
			_A						= alpha;
			_R						= red;
			_G						= green;
			_B						= blue;
		}
		#endregion

		#region Method overrides and Operator overloading
		/// <summary>
		/// Alpha is ignored, so two colours that differ only in alpha are equal; GetHashCode masks
		/// Value with RGB_MASK to stay consistent with this.
		/// </summary>
		public override bool Equals(object obj)
		{
			if(obj is RGBColor)
			{
				RGBColor value			= (RGBColor)obj;
				return (_R == value._R && _G == value._G && _B == value._B);
			}
			return false;
		}
		public override int GetHashCode()
		{
			return (int)(this.Value & RGB_MASK);
		}
		public static bool operator==(RGBColor c1, RGBColor c2)
		{
			return (c1._R == c2._R && c1._G == c2._G && c1._B == c2._B);
		}
		public static bool operator!=(RGBColor c1, RGBColor c2)
		{
			return (c1._R != c2._R || c1._G != c2._G || c1._B != c2._B);
		}
		#endregion

		public HSLColor ToHSL()
		{
			return new HSLColor(this);
		}

		public bool IsTransparent
		{
			// Matches the red, green and blue of TRANSPARENT_COLOR whatever the alpha, so new
			// RGBColor(0xFFFF00FF) and new RGBColor(0x00FF00FF) are both transparent.
			get { return _R == 0xFF && _G == 0x00 && _B == 0xFF; }
		}
		public bool IsTranslucent
		{
			// Any alpha other than 0xFF counts, including 0 from a packed value whose top byte is
			// zero.
			get { return _A != 0xFF; }
		}
		public bool IsGrayScale
		{
			get { return _R == _G && _R == _B; }
		}
		public bool IsBlack
		{
			get { return _R == 0 && _G == 0 && _B == 0; }
		}
		public bool IsWhite
		{
			get { return _R == 0xFF && _G == 0xFF && _B == 0xFF; }
		}
		public uint Value
		{
			get { return ((uint)_A) << ALPHA_SHIFT | ((uint)_B) << BLUE_SHIFT | ((uint)_G) << GREEN_SHIFT | ((uint)_R); }
			set
			{
				_A						= (byte)(value >> ALPHA_SHIFT & RED_MASK);
				_R						= (byte)(value & RED_MASK);
				_G						= (byte)(value >> GREEN_SHIFT & RED_MASK);
				_B						= (byte)(value >> BLUE_SHIFT & RED_MASK);
			}
		}
		public int Minimum
		{
			get { return Math.Min(_R, Math.Min(_G, _B)); }
		}
		public int Maximum
		{
			get { return Math.Max(_R, Math.Max(_G, _B)); }
		}
		public byte B
		{
			set { _B = value; }
			get { return _B; }
		}
		public byte G
		{
			set { _G = value; }
			get { return _G; }
		}
		public byte R
		{
			set { _R = value; }
			get { return _R; }
		}
		public byte A
		{
			set { _A = value; }
			get { return _A; }
		}
	}
}
