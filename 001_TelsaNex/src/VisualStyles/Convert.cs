using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using TelsaNex.Drawing;


namespace TelsaNex.VisualStyles 
{
	/// <summary>
	/// SkinConvert includes the method for converting all types into String
	/// </summary>
    sealed class Convert
	{
        public Convert()
		{
		}


		//*************************************************************************
		#region Conversion Methods for Int type

		/// <summary>
		/// Converts a string to an 32-bit signed integer.
		/// </summary>
		/// <param name="value">A string containing the integer to convert.</param>
		/// <returns>The 32-bit signed integer equivalent of value.</returns>
		public static int ToInt(System.String value)
		{
			return System.Int32.Parse(value);
		}

		/// <summary>
		/// Converts the specified 32-bit signed integer to its equivalent String representation.
		/// </summary>
		/// <param name="value">An 32-bit signed integer.</param>
		/// <returns>The String representation of value.</returns>
		public static System.String ToString(int value)
		{
			return System.Convert.ToString(value);
		}

		#endregion



		//*************************************************************************
		#region Conversion Methods for Bool type

		/// <summary>
		/// Converts a string to a Boolean value.
		/// </summary>
		/// <param name="value">A string containing the value to convert.</param>
		/// <returns>The Boolean equivalent of value.</returns>
		public static bool ToBool(System.String value)
		{
			return System.Boolean.Parse(value);
		}

		/// <summary>
		/// Converts the specified Boolean value to its equivalent String representation.
		/// </summary>
		/// <param name="value">A Boolean value.</param>
		/// <returns>The String representation of value.</returns>
		public static System.String ToString(bool value)
		{
			return System.Convert.ToString(value);
		}
		#endregion


		//*************************************************************************
		#region Conversion Methods for String type

		/// <summary>
		/// Converts a String to its equivalent String representation.
		/// </summary>
		/// <param name="value">A String value.</param>
		/// <returns>The String representation of value.</returns>
		public static System.String ToText(String value)
		{
			return value;
		}

		#endregion


		//*************************************************************************
		#region Conversion Methods for Size type

		/// <summary>
		/// Converts a string to a Size structure. The string is the result of the SkinConvert
		/// Size.ToString method where Width and Height has been comma-delimited.
		/// </summary>
		/// <returns>Size equal ...</returns>
        public static System.Drawing.Size ToSize(System.String value)
		{
			string[] parse;
			if(value.IndexOf(',') >= 0)
				parse = value.Split(new char[] {','});
			else
				parse = value.Split(new char[] {' '});

			return new System.Drawing.Size(
				System.Int32.Parse(parse[0]), 
				System.Int32.Parse(parse[1]));

		}

		/// <summary>
		/// Converts the specified Size structure to its equivalent String representation.
		/// </summary>
		/// <returns>The String representation of value.</returns>
        public static System.String ToString(Size value)
		{
			return System.Convert.ToString(value.Width)+","+System.Convert.ToString(value.Height);
		}


		#endregion


		//*************************************************************************
		#region Conversion Methods for Filename type


		public static System.String ToString(String fileName)
		{
			return fileName;
		}

		#endregion

		
		//*************************************************************************
		#region Conversion Methods for PointX type

		/// <summary>
		/// Converts a string into a PointX structure. The string is composed of 
		/// X and Y coordinates separated by comma or space delimiters.
		/// </summary>
		/// <param name="value">A String...</param>
		/// <returns>PointX instance...</returns>
        public static PointX ToPoint(System.String value)
		{
			string[] parse;
			if(value.IndexOf(',') >= 0)
				parse = value.Split(new char[] {','});
			else
				parse = value.Split(new char[] {' '});

            return new PointX(
				System.Int32.Parse(parse[0]), 
				System.Int32.Parse(parse[1]));
		}

		/// <summary>
		/// Converts a Point structure into its String equivalent. The 
		/// representation is two decimal numbers separated by a comma.
		/// The point coordinates are written as the 
		/// horizontal position and the vertical position.
		/// </summary>
		/// <param name="value">Point value</param>
		/// <returns>String value.</returns>
        public static System.String ToString(PointX value)
		{
			return System.Convert.ToString(value.X)+","+System.Convert.ToString(value.Y);
		}

		#endregion

		
		//*************************************************************************
		#region Conversion Methods for GDIColor, Color types



		/// <summary>
		/// Converts a string to a GDIColor structure. The string must be three integer values separated by commas
		/// or spaces.
		/// </summary>
		/// <param name="value">String value...</param>
		/// <returns>GDIColor instance...</returns>
        public static GDIColor ToGDIColor(System.String value)
		{
			string[] parse;
			if(value.IndexOf(',') >= 0)
				parse = value.Split(new char[] {','});
			else
				parse = value.Split(new char[] {' '});

            return new GDIColor(
				System.Int32.Parse(parse[0]), 
				System.Int32.Parse(parse[1]),
				System.Int32.Parse(parse[2]));
		}

        public static System.Drawing.Color ToColor(System.String value)
		{
			string[] parse;
			if(value.IndexOf(',') >= 0)
				parse = value.Split(new char[] {','});
			else
				parse = value.Split(new char[] {' '});

			return System.Drawing.Color.FromArgb(
				System.Int32.Parse(parse[0]), 
				System.Int32.Parse(parse[1]),
				System.Int32.Parse(parse[2]));
		}

		/// <summary>
		/// Converts a GDIColor structure into its String equivalent. The 
		/// GDIColor is composed of three integer values separated by spaces.
		/// </summary>
		/// <param name="value">GdiColor value</param>
		/// <returns>String value.</returns>
        public static System.String ToString(GDIColor value)
		{
			return System.Convert.ToString(value.R)+" "+
				System.Convert.ToString(value.G)+" "+
				System.Convert.ToString(value.B);
		}


        public static System.String ToString(System.Drawing.Color value)
		{
			return System.Convert.ToString(value.R)+" "+
				System.Convert.ToString(value.G)+" "+
				System.Convert.ToString(value.B);
		}

		#endregion

		
		//*************************************************************************
		#region Conversion Methods for Margins types


		/// <summary>
		/// Converts a string into a Margins structure.
		/// </summary>
		/// <param name="value">A String...</param>
		/// <returns>Margins instance...</returns>
        public static Margins ToMargins(System.String value)
		{
			string[] parse;
			if(value.IndexOf(',') >= 0)
				parse = value.Split(new char[] {','});
			else
				parse = value.Split(new char[] {' '});


			return new Margins(
				System.Int32.Parse(parse[0]), 
				System.Int32.Parse(parse[2]),
				System.Int32.Parse(parse[1]),
				System.Int32.Parse(parse[3]));
		}

		/// <summary>
		/// Converts a Margins structure into its String equivalent.
		/// </summary>
		/// <param name="value">Margins value</param>
		/// <returns>String value.</returns>
        public static System.String ToString(Margins value)
		{
			return 	System.Convert.ToString(value.Left)+" "+
				    System.Convert.ToString(value.Right)+" "+
				    System.Convert.ToString(value.Top)+" "+
				    System.Convert.ToString(value.Bottom);
		}
		#endregion


		//*************************************************************************
		#region Conversion Methods for Image types

		/// <summary>
		/// Converts a Base64String value into byte array.
		/// </summary>
		public static byte[] FromBase64String(string base64String)
		{
			return System.Convert.FromBase64String(base64String);
		}

		/// <summary>
		/// Converts a content of byte array into Base64 string. 
		/// </summary>
        public static System.String ToBase64String(byte[] buffer)
		{
			return System.Convert.ToBase64String(buffer);
		}


		/// <summary>
		/// Converts a content of Bitmap object into Base64 string. 
		/// </summary>
        public static System.String ToBase64String(Bitmap image)
		{
			string base64String;
			using(MemoryStream stream = new MemoryStream())
			{
				image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
				base64String = ToBase64String(stream.ToArray());
			}
			return base64String;
		}


		/// <summary>
		/// Converts a Base64String value into GDIBitmap object.
		/// </summary>
		public static GDIBitmap ToGDIBitmap(string base64String)
		{
			return new GDIBitmap(FromBase64String(base64String));
		}


		/// <summary>
		/// Converts a Base64String value into Image object.
		/// </summary>
		public static Image ToImage(string base64String)
		{
			MemoryStream stream = new MemoryStream(FromBase64String(base64String));
			return System.Drawing.Image.FromStream(stream, false, false);
		}


		/// <summary>
		/// Converts a GDIBitmap object into byte array. 
		/// </summary>
        public static byte[] ToArray(GDIBitmap bitmap)
		{
			using(Bitmap image = bitmap.ToBitmap())
			{
				using(MemoryStream stream = new MemoryStream())
				{
					image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
					return stream.ToArray();
				}
			}
		}


		/// <summary>
		/// Converts a Bitmap object into byte array. 
		/// </summary>
		public static byte[] ToArray(System.Drawing.Bitmap bitmap)
		{
			using(MemoryStream stream = new MemoryStream())
			{
				bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
				return stream.ToArray();
			}
		}
		#endregion


		//*************************************************************************
		#region Conversion Methods for GDIFont and Font types


		/// <summary>
		/// Converts a String into its equivalent fontname type representation.
		/// </summary>
		/// <param name="value">A String value.</param>
        public static System.String ToFontName(System.String value)
		{
			return value;
		}

		/// <summary>
		/// Converts a string value into an instance of GDIFont class. The string is composed by a member of the font
		/// family, a size in points, and a font style. All information must be
		/// comma-delimited.
		/// </summary>
        public static GDIFont ToGDIFont(System.String description)
		{
            GDIFont		font=null;
			string[]		parts=description.Split(new char[] {','});
			System.Drawing.FontStyle style;
			string			tmp;
			try
			{
				style = System.Drawing.FontStyle.Regular;
				if(parts.Length>2)
				{
					tmp = parts[2].Trim();
					if(tmp!="")
					{
						if(String.Compare(tmp, "Bold", StringComparison.OrdinalIgnoreCase)==0)
							style=System.Drawing.FontStyle.Bold;
						else
							if(String.Compare(tmp, "Italic", StringComparison.OrdinalIgnoreCase)==0)
							style=System.Drawing.FontStyle.Italic;
						else
							if(String.Compare(tmp, "Bold Italic", StringComparison.OrdinalIgnoreCase)==0)
							style= System.Drawing.FontStyle.Bold|System.Drawing.FontStyle.Italic;
					}
				}
				font = new GDIFont(parts[0], float.Parse(parts[1]), style);
			}
			catch
			{
				font = new GDIFont(Control.DefaultFont);
			}
			return font;
		}

		/// <summary>
		/// Converts a string value into an instance of .NET Framework Font class. The string is composed by a member of the font
		/// family, a size in points, and a font style. All information must be
		/// comma-delimited.
		/// </summary>
        public static Font ToFont(System.String description)
		{
            Font		font=null;
			string[]		parts=description.Split(new char[] {','});
			System.Drawing.FontStyle style;
			string			tmp;
			try
			{
				style = System.Drawing.FontStyle.Regular;
				if(parts.Length>2)
				{
					tmp = parts[2].Trim();
					if(tmp!="")
					{
						if(String.Compare(tmp, "Bold", StringComparison.OrdinalIgnoreCase)==0)
							style=System.Drawing.FontStyle.Bold;
						else
							if(String.Compare(tmp, "Italic", StringComparison.OrdinalIgnoreCase)==0)
							style=System.Drawing.FontStyle.Italic;
						else
							if(String.Compare(tmp, "Bold Italic", StringComparison.OrdinalIgnoreCase)==0)
							style= System.Drawing.FontStyle.Bold|System.Drawing.FontStyle.Italic;
					}
				}
				font = new Font(parts[0], float.Parse(parts[1]), style);
			}
			catch
			{
				font = (Font)SystemFonts.DefaultFont.Clone();
			}
			return font;
		}

		/// <summary>
		/// Converts a Font object into its String equivalent. The string includes up to three elements separated by comma.
		/// The first element is the fontname value, the second element is a size in points as integer value and the third element
		/// is font style representation as string.
		/// </summary>
        public static System.String ToString(Font value)
		{
			if(value.Style== System.Drawing.FontStyle.Regular)
				return value.Name+","+System.Convert.ToInt32(value.SizeInPoints);
			else
				return value.Name+","+System.Convert.ToInt32(value.SizeInPoints)+","+(value.Style & (System.Drawing.FontStyle.Bold|System.Drawing.FontStyle.Italic)).ToString().Replace(",", "");
		}
		#endregion


		//*************************************************************************
		#region Conversion Methods for enumeration types


		public static BkgrdType ToBkgrdType(System.String value)
		{
			return (BkgrdType)System.Enum.Parse(typeof(BkgrdType), value, true);
		}

		public static System.String ToString(BkgrdType value)
		{
			return value.ToString();
		}

		public static BorderType ToBorderType(System.String value)
		{
			return (BorderType)System.Enum.Parse(typeof(BorderType), value, true);
		}

        public static System.String ToString(BorderType value)
		{
			return value.ToString();
		}

		public static FillType ToFillType(System.String value)
		{
			return (FillType)System.Enum.Parse(typeof(FillType), value, true);
		}

		public static System.String ToString(FillType value)
		{
			return value.ToString();
		}

		public static SizingType ToSizingType(System.String value)
		{
			return (SizingType)System.Enum.Parse(typeof(SizingType), value, true);
		}

        public static System.String ToString(SizingType value)
		{
			return value.ToString();
		}

		public static HorzAlign ToHorzAlign(System.String value)
		{
			return (HorzAlign)System.Enum.Parse(typeof(HorzAlign), value, true);
		}

		public static System.String ToString(HorzAlign value)
		{
			return value.ToString();
		}

		public static ContentAlign ToContentAlign(System.String value)
		{
			return (ContentAlign)System.Enum.Parse(typeof(ContentAlign), value, true);
		}

        public static System.String ToString(ContentAlign value)
		{
			return value.ToString();
		}

		public static VertAlign ToVertAlign(System.String value)
		{
			return (VertAlign)System.Enum.Parse(typeof(VertAlign), value, true);
		}


		public static System.String ToString(VertAlign value)
		{
			return value.ToString();
		}


		public static OffsetType ToOffsetType(System.String value)
		{
			return (OffsetType)System.Enum.Parse(typeof(OffsetType), value, true);
		}


		public static System.String ToString(OffsetType value)
		{
			return value.ToString();
		}


		public static IconEffect ToIconEffect(System.String value)
		{
			return (IconEffect)System.Enum.Parse(typeof(IconEffect), value, true);
		}


		public static System.String ToString(IconEffect value)
		{
			return value.ToString();
		}


		public static TextShadowType ToTextShadowType(System.String value)
		{
			return (TextShadowType)System.Enum.Parse(typeof(TextShadowType), value, true);
		}


		public static System.String ToString(TextShadowType value)
		{
			return value.ToString();
		}

		public static ImageLayout ToImageLayout(System.String value)
		{
			return (ImageLayout)System.Enum.Parse(typeof(ImageLayout), value, true);
		}


		public static System.String ToString(ImageLayout value)
		{
			return value.ToString();
		}

		public static GlyphType ToGlyphType(System.String value)
		{
			return (GlyphType)System.Enum.Parse(typeof(GlyphType), value, true);
		}


		public static System.String ToString(GlyphType value)
		{
			return value.ToString();
		}

		public static ImageSelectType ToImageSelectType(System.String value)
		{
			return (ImageSelectType)System.Enum.Parse(typeof(ImageSelectType), value, true);
		}

		public static System.String ToString(ImageSelectType value)
		{
			return value.ToString();
		}

		public static GlyphFontSizingType ToGlyphFontSizingType(System.String value)
		{
			return (GlyphFontSizingType)System.Enum.Parse(typeof(GlyphFontSizingType), value, true);
		}


		public static System.String ToString(GlyphFontSizingType value)
		{
			return value.ToString();
		}

		public static TrueSizeScalingType ToTrueSizeScalingType(System.String value)
		{
			return (TrueSizeScalingType)System.Enum.Parse(typeof(TrueSizeScalingType), value, true);
		}


		public static System.String ToString(TrueSizeScalingType value)
		{
			return value.ToString();
		}

		#endregion
	}
}
