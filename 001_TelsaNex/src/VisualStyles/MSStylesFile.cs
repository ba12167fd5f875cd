/*
 * Reads a Windows .msstyles file with managed code only. The file is a PE file whose resource
 * section holds the theme. GetThemeInfo lists one VisualStyleInfo per colour scheme and font size;
 * ToFile reads the scheme an entry names into the sections and images a VisualStyleFile holds.
 * Schema 1.0 (Windows XP) themes are INI text: TEXTFILE/THEMES_INI names each scheme file in its
 * [File.Name] sections (ColorSchemes, Sizes), the scheme file TEXTFILE/NAME_INI holds
 * [Class.Part(State)] sections of Property = Value lines, and ImageFile values name BITMAP
 * resources (Blue\Button.bmp is BLUE_BUTTON_BMP). Schema 2.0 (Vista and later) themes hold one
 * binary VARIANT resource per scheme: records whose class is an index into the CMAP class names
 * and whose part, state and property are numbers, named through Schema20 and Schema10. Only the
 * classes of Schema10 (plus GLOBALS and SYSMETRICS) are kept; images become base64 PNG text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace TelsaNex.VisualStyles
{
	internal sealed class MSStylesFile : IVisualStyleSchema
	{
		private const string RT_TEXTFILE = "TEXTFILE";
		private const string RT_BITMAP   = "2";
		private const string RT_IMAGE    = "IMAGE";
		private const string RT_VARIANT  = "VARIANT";
		private const string RT_CMAP     = "CMAP";
		private const string THEMES_INI  = "THEMES_INI";

		/// <summary>
		/// Property types of the binary schema (TMT_ENUM ... TMT_POSITION).
		/// </summary>
		private const int TYPE_ENUM = 200, TYPE_STRING = 201, TYPE_INT = 202, TYPE_BOOL = 203, TYPE_COLOR = 204,
			TYPE_MARGINS = 205, TYPE_FILENAME = 206, TYPE_SIZE = 207, TYPE_POSITION = 208;

		private static readonly string[] _classes = {
			Schema10.SECTION_GLOBALS, Schema10.SECTION_SYSMETRICS, Schema10.THEME_CLASS_BUTTON, Schema10.THEME_CLASS_COMBOBOX,
			Schema10.THEME_CLASS_LISTBOX, Schema10.THEME_CLASS_HEADER, Schema10.THEME_CLASS_LISTVIEW, Schema10.THEME_CLASS_MENU,
			Schema10.THEME_CLASS_MENUBAND, Schema10.THEME_CLASS_PAGE, Schema10.THEME_CLASS_PROGRESS, Schema10.THEME_CLASS_SCROLLBAR,
			Schema10.THEME_CLASS_SPIN, Schema10.THEME_CLASS_STATUS, Schema10.THEME_CLASS_TAB, Schema10.THEME_CLASS_EDIT,
			Schema10.THEME_CLASS_TOOLBAR, Schema10.THEME_CLASS_REBAR, Schema10.THEME_CLASS_TRACKBAR, Schema10.THEME_CLASS_TREEVIEW,
			Schema10.THEME_CLASS_WINDOW };

		private static readonly string[] _imageProperties = {
			Schema10.PROP_IMAGEFILE, Schema10.PROP_IMAGEFILE1, Schema10.PROP_IMAGEFILE2, Schema10.PROP_IMAGEFILE3,
			Schema10.PROP_IMAGEFILE4, Schema10.PROP_IMAGEFILE5, Schema10.PROP_STOCKIMAGEFILE, Schema10.PROP_GLYPHIMAGEFILE };

		/// <summary>
		/// Part names of the binary schema by class; a record's part id is its index plus one.
		/// </summary>
		private static readonly Dictionary<string, string[]> _parts20 = new Dictionary<string, string[]> {
			{ Schema10.THEME_CLASS_SCROLLBAR, GetPartNames20("SCROLLBAR_PART_") },
			{ Schema10.THEME_CLASS_MENU, GetPartNames20("MENU_PART_") },
			{ Schema10.THEME_CLASS_LISTBOX, GetPartNames20("LISTBOX_PART_") },
			{ Schema10.THEME_CLASS_TAB, GetPartNames20("TABP_") } };

		/// <summary>
		/// Property names of the binary schema: each first id is followed by the names that take the
		/// next ids in turn, in the order Schema10 declares them.
		/// </summary>
		private static readonly Dictionary<int, string> _properties20 = GetPropertyNames20(
			1001, new[] { Schema10.METRIC_FLATMENUS },
			1201, new[] { Schema10.METRIC_SIZINGBORDERWIDTH, Schema10.METRIC_SCROLLBARWIDTH, Schema10.METRIC_SCROLLBARHEIGHT,
				Schema10.METRIC_CAPTIONBARWIDTH, Schema10.METRIC_CAPTIONBARHEIGHT, Schema10.METRIC_SMCAPTIONBARWIDTH,
				Schema10.METRIC_SMCAPTIONBARHEIGHT, Schema10.METRIC_MENUBARWIDTH, Schema10.METRIC_MENUBARHEIGHT },
			1301, new[] { Schema10.METRIC_MINCOLORDEPTH },
			1401, new[] { Schema10.METRIC_CSSNAME, Schema10.METRIC_XMLNAME },
			1601, new[] { Schema10.METRIC_SCROLLBAR, Schema10.METRIC_BACKGROUND, Schema10.METRIC_ACTIVECAPTION,
				Schema10.METRIC_INACTIVECAPTION, Schema10.METRIC_MENU, Schema10.METRIC_WINDOW, Schema10.METRIC_WINDOWFRAME,
				Schema10.METRIC_MENUTEXT, Schema10.METRIC_WINDOWTEXT, Schema10.METRIC_CAPTIONTEXT, Schema10.METRIC_ACTIVEBORDER,
				Schema10.METRIC_INACTIVEBORDER, Schema10.METRIC_APPWORKSPACE, Schema10.METRIC_HIGHLIGHT, Schema10.METRIC_HIGHLIGHTTEXT,
				Schema10.METRIC_BTNFACE, Schema10.METRIC_BTNSHADOW, Schema10.METRIC_GRAYTEXT, Schema10.METRIC_BTNTEXT,
				Schema10.METRIC_INACTIVECAPTIONTEXT, Schema10.METRIC_BTNHIGHLIGHT, Schema10.METRIC_DKSHADOW3D, Schema10.METRIC_LIGHT3D,
				Schema10.METRIC_INFOTEXT, Schema10.METRIC_INFOBK, Schema10.METRIC_BUTTONALTERNATEFACE, Schema10.METRIC_HOTTRACKING,
				Schema10.METRIC_GRADIENTACTIVECAPTION, Schema10.METRIC_GRADIENTINACTIVECAPTION, Schema10.METRIC_MENUHILIGHT,
				Schema10.METRIC_MENUBAR },
			2201, new[] { Schema10.PROP_TRANSPARENT, Schema10.PROP_AUTOSIZE, Schema10.PROP_BORDERONLY, Schema10.PROP_COMPOSITED,
				Schema10.PROP_BGFILL, Schema10.PROP_GLYPHTRANSPARENT, Schema10.PROP_GLYPHONLY, Schema10.PROP_ALWAYSSHOWSIZINGBAR,
				Schema10.PROP_MIRRORIMAGE, Schema10.PROP_UNIFORMSIZING, Schema10.PROP_INTEGRALSIZING, Schema10.PROP_SOURCEGROW,
				Schema10.PROP_SOURCESHRINK },
			2401, new[] { Schema10.PROP_IMAGECOUNT, Schema10.PROP_ALPHALEVEL, Schema10.PROP_BORDERSIZE, Schema10.PROP_ROUNDCORNERWIDTH,
				Schema10.PROP_ROUNDCORNERHEIGHT, Schema10.PROP_GRADIENTRATIO1, Schema10.PROP_GRADIENTRATIO2, Schema10.PROP_GRADIENTRATIO3,
				Schema10.PROP_GRADIENTRATIO4, Schema10.PROP_GRADIENTRATIO5, Schema10.PROP_PROGRESSCHUNKSIZE, Schema10.PROP_PROGRESSSPACESIZE,
				Schema10.PROP_SATURATION, Schema10.PROP_TEXTBORDERSIZE, Schema10.PROP_ALPHATHRESHOLD, Schema10.PROP_WIDTH,
				Schema10.PROP_HEIGHT, Schema10.PROP_GLYPHINDEX, Schema10.PROP_TRUESIZESTRETCHMARK, Schema10.PROP_MINDPI1,
				Schema10.PROP_MINDPI2, Schema10.PROP_MINDPI3, Schema10.PROP_MINDPI4, Schema10.PROP_MINDPI5 },
			3001, _imageProperties,
			3201, new[] { Schema10.PROP_TEXT },
			3401, new[] { Schema10.PROP_OFFSET, Schema10.PROP_TEXTSHADOWOFFSET, Schema10.PROP_MINSIZE, Schema10.PROP_MINSIZE1,
				Schema10.PROP_MINSIZE2, Schema10.PROP_MINSIZE3, Schema10.PROP_MINSIZE4, Schema10.PROP_MINSIZE5, Schema10.PROP_NORMALSIZE },
			3601, new[] { Schema10.PROP_SIZINGMARGINS, Schema10.PROP_CONTENTMARGINS, Schema10.PROP_CAPTIONMARGINS },
			3801, new[] { Schema10.PROP_BORDERCOLOR, Schema10.PROP_FILLCOLOR, Schema10.PROP_TEXTCOLOR, Schema10.PROP_EDGELIGHTCOLOR,
				Schema10.PROP_EDGEHIGHLIGHTCOLOR, Schema10.PROP_EDGESHADOWCOLOR, Schema10.PROP_EDGEDKSHADOWCOLOR, Schema10.PROP_EDGEFILLCOLOR,
				Schema10.PROP_TRANSPARENTCOLOR, Schema10.PROP_GRADIENTCOLOR1, Schema10.PROP_GRADIENTCOLOR2, Schema10.PROP_GRADIENTCOLOR3,
				Schema10.PROP_GRADIENTCOLOR4, Schema10.PROP_GRADIENTCOLOR5, Schema10.PROP_SHADOWCOLOR, Schema10.PROP_GLOWCOLOR,
				Schema10.PROP_TEXTBORDERCOLOR, Schema10.PROP_TEXTSHADOWCOLOR, Schema10.PROP_GLYPHTEXTCOLOR,
				Schema10.PROP_GLYPHTRANSPARENTCOLOR, Schema10.PROP_FILLCOLORHINT, Schema10.PROP_BORDERCOLORHINT,
				Schema10.PROP_ACCENTCOLORHINT },
			4001, new[] { Schema10.PROP_BGTYPE, Schema10.PROP_BORDERTYPE, Schema10.PROP_FILLTYPE, Schema10.PROP_SIZINGTYPE,
				Schema10.PROP_HALIGN, Schema10.PROP_CONTENTALIGNMENT, Schema10.PROP_VALIGN, Schema10.PROP_OFFSETTYPE,
				Schema10.PROP_ICONEFFECT, Schema10.PROP_TEXTSHADOWTYPE, Schema10.PROP_IMAGELAYOUT, Schema10.PROP_GLYPHTYPE,
				Schema10.PROP_IMAGESELECTTYPE, Schema10.PROP_GLYPHFONTSIZINGTYPE, Schema10.PROP_TRUESIZESCALINGTYPE });

		private readonly VisualStyleInfo _information;
		private readonly ThemeSectionCollection _sections = new ThemeSectionCollection();
		private readonly ThemeBase64ImageCollection _images = new ThemeBase64ImageCollection();
		private readonly Dictionary<string, Dictionary<string, byte[]>> _resources;

		/// <summary>
		/// Reads the scheme resource that information.ININame names: INI text when a TEXTFILE holds it,
		/// otherwise a binary VARIANT. GLOBALS and SYSMETRICS are always present.
		/// </summary>
		private MSStylesFile(VisualStyleInfo information)
		{
			_information = information;
			_resources = ReadResources(information.FileName);
			_sections.Add(Schema10.SECTION_GLOBALS, new ThemePropertyCollection());
			_sections.Add(Schema10.SECTION_SYSMETRICS, new ThemePropertyCollection());
			byte[] ini = Find(_resources, RT_TEXTFILE, information.ININame);
			if (ini != null)
			{
				ReadSchema10(ini);
			}
			else
			{
				ReadSchema20(Require(RT_VARIANT, information.ININame), Require(RT_CMAP, RT_CMAP));
			}
		}

		#region IVisualStyleSchema Members

		public string Version
		{
			get { return _information.Version; }
		}

		public VisualStyleInfo Information
		{
			get { return _information; }
		}

		public ThemeSectionCollection Sections
		{
			get { return _sections; }
		}

		public ThemeBase64ImageCollection Images
		{
			get { return _images; }
		}

		#endregion

		#region Static Methods

		/// <summary>
		/// Lists every colour scheme and size of the file. The display name is the file name; a
		/// [File.Name] whose INI resource is missing and a size FontSize does not name are left out.
		/// A PE file without THEMES_INI or VARIANT resources gives an empty array.
		/// </summary>
		public static VisualStyleInfo[] GetThemeInfo(string fileName)
		{
			Dictionary<string, Dictionary<string, byte[]>> resources = ReadResources(fileName);
			List<VisualStyleInfo> list = new List<VisualStyleInfo>();
			byte[] themes = Find(resources, RT_TEXTFILE, THEMES_INI);
			if (themes != null)
			{
				List<KeyValuePair<string, Dictionary<string, string>>> ini = ReadIni(themes);
				Dictionary<string, string> documentation = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				foreach (KeyValuePair<string, Dictionary<string, string>> section in ini)
				{
					if (string.Compare(section.Key, "Documentation", true) == 0)
					{
						documentation = section.Value;
					}
				}
				foreach (KeyValuePair<string, Dictionary<string, string>> section in ini)
				{
					string iniName = section.Key.StartsWith("File.", StringComparison.OrdinalIgnoreCase)
						? section.Key.Substring(5).ToUpperInvariant() + "_INI" : null;
					if (iniName == null || Find(resources, RT_TEXTFILE, iniName) == null)
					{
						continue;
					}
					foreach (string colorScheme in GetList(section.Value, "ColorSchemes"))
					{
						foreach (string size in GetList(section.Value, "Sizes"))
						{
							FontSize fontSize;
							if (Enum.TryParse(size, true, out fontSize))
							{
								list.Add(CreateInfo(fileName, iniName, colorScheme, fontSize, documentation));
							}
						}
					}
				}
			}
			else if (resources.ContainsKey(RT_VARIANT) && resources.ContainsKey(RT_CMAP))
			{
				foreach (string name in resources[RT_VARIANT].Keys)
				{
					list.Add(CreateInfo(fileName, name, name, FontSize.NormalSize, new Dictionary<string, string>()));
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Reads the scheme that the entry names into a new VisualStyleFile.
		/// </summary>
		public static VisualStyleFile ToFile(VisualStyleInfo info)
		{
			return new VisualStyleFile(new MSStylesFile(info));
		}

		private static VisualStyleInfo CreateInfo(string fileName, string iniName, string colorScheme, FontSize size,
			Dictionary<string, string> documentation)
		{
			VisualStyleInfo info = new VisualStyleInfo(fileName);
			info.ININame = iniName;
			info.DisplayName = Path.GetFileNameWithoutExtension(fileName);
			info.ColorScheme = colorScheme;
			info.Size = size;
			info.LastUpdated = File.GetLastWriteTime(fileName);
			string value;
			if (documentation.TryGetValue("Author", out value)) info.Author = value;
			if (documentation.TryGetValue("URL", out value)) info.URL = value;
			if (documentation.TryGetValue("Version", out value)) info.Version = value;
			if (documentation.TryGetValue("Description", out value)) info.Description = value;
			return info;
		}

		private static string[] GetList(Dictionary<string, string> section, string name)
		{
			string value;
			return section.TryGetValue(name, out value)
				? Array.ConvertAll(value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries), s => s.Trim()) : new string[0];
		}

		private static string[] GetPartNames20(string prefix)
		{
			SortedList<int, string> names = new SortedList<int, string>();
			foreach (FieldInfo field in typeof(Schema20).GetFields())
			{
				if (field.Name.StartsWith(prefix))
				{
					names.Add((int)field.GetRawConstantValue(), field.Name.Substring(prefix.Length));
				}
			}
			return new List<string>(names.Values).ToArray();
		}

		private static Dictionary<int, string> GetPropertyNames20(params object[] groups)
		{
			Dictionary<int, string> names = new Dictionary<int, string>();
			for (int i = 0; i < groups.Length; i += 2)
			{
				string[] group = (string[])groups[i + 1];
				for (int n = 0; n < group.Length; n++)
				{
					names.Add((int)groups[i] + n, group[n]);
				}
			}
			return names;
		}

		#endregion

		#region Theme data

		/// <summary>
		/// Sections are named CLASS.PART(STATE) in upper case; those with an application prefix
		/// (Explorer::ListView) or a class outside Schema10 are skipped. A section is added even when
		/// none of its properties is kept.
		/// </summary>
		private void ReadSchema10(byte[] ini)
		{
			foreach (KeyValuePair<string, Dictionary<string, string>> section in ReadIni(ini))
			{
				string name = section.Key.ToUpperInvariant();
				if (Array.IndexOf(_classes, name.Split('.', '(')[0]) < 0)
				{
					continue;
				}
				ThemePropertyCollection properties = GetSection(name);
				foreach (KeyValuePair<string, string> property in section.Value)
				{
					string propName = property.Key.ToUpperInvariant();
					string value = property.Value;
					if (Array.IndexOf(_imageProperties, propName) >= 0)
					{
						value = AddImage(RT_BITMAP, value.Replace('\\', '_').Replace('/', '_').Replace('.', '_').ToUpperInvariant());
					}
					if (value != null)
					{
						properties[propName] = value;
					}
				}
			}
		}

		/// <summary>
		/// Each record is a 32-byte header (property id, type, class index, part, state, short value,
		/// reserved, data size) followed by its data padded to 8 bytes. Part 0 is the class itself;
		/// other parts are named for the classes Schema20 covers; records of a state, of an unknown
		/// property or type are skipped. A file name is the id of an IMAGE resource.
		/// </summary>
		private void ReadSchema20(byte[] variant, byte[] cmap)
		{
			string[] classes = ReadText(cmap).Split('\0');
			int pos = 0;
			while (pos + 32 <= variant.Length)
			{
				int propId = BitConverter.ToInt32(variant, pos);
				int type = BitConverter.ToInt32(variant, pos + 4);
				int classId = BitConverter.ToInt32(variant, pos + 8);
				int part = BitConverter.ToInt32(variant, pos + 12);
				int state = BitConverter.ToInt32(variant, pos + 16);
				int size = BitConverter.ToInt32(variant, pos + 28);
				int data = pos + 32;
				int value = size >= 4 ? BitConverter.ToInt32(variant, data) : BitConverter.ToInt32(variant, pos + 20);
				pos = data + ((Math.Max(size, 0) + 7) & ~7);

				string section = (classId >= 0 && classId < classes.Length) ? classes[classId].ToUpperInvariant() : "";
				string[] parts;
				if (state != 0 || Array.IndexOf(_classes, section) < 0 || !_properties20.ContainsKey(propId))
				{
					continue;
				}
				if (part != 0)
				{
					if (!_parts20.TryGetValue(section, out parts) || part > parts.Length)
					{
						continue;
					}
					section += "." + parts[part - 1];
				}

				string text;
				switch (type)
				{
					case TYPE_ENUM:
					case TYPE_INT:
						text = value.ToString();
						break;
					case TYPE_BOOL:
						text = (value != 0).ToString();
						break;
					case TYPE_COLOR:
						text = string.Format("{0}, {1}, {2}", value & 0xFF, (value >> 8) & 0xFF, (value >> 16) & 0xFF);
						break;
					case TYPE_MARGINS:
						text = string.Format("{0}, {1}, {2}, {3}", value, BitConverter.ToInt32(variant, data + 4),
							BitConverter.ToInt32(variant, data + 8), BitConverter.ToInt32(variant, data + 12));
						break;
					case TYPE_SIZE:
					case TYPE_POSITION:
						text = string.Format("{0}, {1}", value, BitConverter.ToInt32(variant, data + 4));
						break;
					case TYPE_STRING:
						text = Encoding.Unicode.GetString(variant, data, size).TrimEnd('\0');
						break;
					case TYPE_FILENAME:
						text = AddImage(RT_IMAGE, value.ToString());
						break;
					default:
						text = null;
						break;
				}
				if (text != null)
				{
					GetSection(section)[_properties20[propId]] = text;
				}
			}
		}

		private ThemePropertyCollection GetSection(string name)
		{
			ThemePropertyCollection properties = _sections[name];
			if (properties == null)
			{
				properties = new ThemePropertyCollection();
				_sections.Add(name, properties);
			}
			return properties;
		}

		/// <summary>
		/// Adds the image resource under its resource name and returns that name, or null when the
		/// file has no such resource. BITMAP resources are DIBs and are turned into PNG; IMAGE
		/// resources already are PNG.
		/// </summary>
		private string AddImage(string type, string name)
		{
			byte[] data = Find(_resources, type, name);
			if (data == null)
			{
				return null;
			}
			if (!_images.Contains(name))
			{
				_images.Add(name, type == RT_BITMAP ? ToBase64Png(data) : Convert.ToBase64String(data));
			}
			return name;
		}

		/// <summary>
		/// A 32 bpp DIB keeps its alpha channel, so its pixels are copied row by row (DIB rows run
		/// bottom-up when the height is positive); other depths are decoded as a BMP file.
		/// </summary>
		private static string ToBase64Png(byte[] dib)
		{
			int headerSize = BitConverter.ToInt32(dib, 0);
			int width = BitConverter.ToInt32(dib, 4);
			int height = BitConverter.ToInt32(dib, 8);
			int bitCount = BitConverter.ToUInt16(dib, 14);
			int colors = BitConverter.ToInt32(dib, 32);
			if (colors == 0 && bitCount <= 8)
			{
				colors = 1 << bitCount;
			}
			int bits = headerSize + colors * 4 + (BitConverter.ToInt32(dib, 16) == 3 && headerSize == 40 ? 12 : 0);
			Bitmap bitmap;
			if (bitCount == 32)
			{
				int rows = Math.Abs(height);
				bitmap = new Bitmap(width, rows, PixelFormat.Format32bppArgb);
				BitmapData pixels = bitmap.LockBits(new Rectangle(0, 0, width, rows), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
				for (int y = 0; y < rows; y++)
				{
					Marshal.Copy(dib, bits + (height > 0 ? rows - 1 - y : y) * width * 4,
						new IntPtr(pixels.Scan0.ToInt64() + y * pixels.Stride), width * 4);
				}
				bitmap.UnlockBits(pixels);
			}
			else
			{
				byte[] file = new byte[14 + dib.Length];
				file[0] = (byte)'B';
				file[1] = (byte)'M';
				BitConverter.GetBytes(file.Length).CopyTo(file, 2);
				BitConverter.GetBytes(14 + bits).CopyTo(file, 10);
				dib.CopyTo(file, 14);
				bitmap = new Bitmap(new MemoryStream(file));
			}
			using (bitmap)
			{
				return Convert.ToBase64String(bitmap);
			}
		}

		#endregion

		#region Resources

		private byte[] Require(string type, string name)
		{
			byte[] data = Find(_resources, type, name);
			if (data == null)
			{
				throw new InvalidDataException(string.Format("Missing resource {0}", name));
			}
			return data;
		}

		private static byte[] Find(Dictionary<string, Dictionary<string, byte[]>> resources, string type, string name)
		{
			Dictionary<string, byte[]> names;
			byte[] data;
			return resources.TryGetValue(type, out names) && names.TryGetValue(name, out data) ? data : null;
		}

		/// <summary>
		/// Reads the resource directory of a PE file: type, then name, then the first language. Names
		/// are the directory strings, or the decimal ids, compared without case.
		/// </summary>
		private static Dictionary<string, Dictionary<string, byte[]>> ReadResources(string fileName)
		{
			byte[] pe = File.ReadAllBytes(fileName);
			int header = pe.Length >= 64 && pe[0] == 'M' && pe[1] == 'Z' ? BitConverter.ToInt32(pe, 0x3C) : -1;
			if (header < 0 || header + 24 > pe.Length || BitConverter.ToInt32(pe, header) != 0x4550)
			{
				throw new BadImageFormatException("File is not a PE file", fileName);
			}
			int sectionCount = BitConverter.ToUInt16(pe, header + 6);
			int optional = header + 24;
			int sectionTable = optional + BitConverter.ToUInt16(pe, header + 20);
			int rootRva = BitConverter.ToInt32(pe, optional + (BitConverter.ToUInt16(pe, optional) == 0x20B ? 112 : 96) + 16);

			Func<int, int> offset = rva =>
			{
				for (int i = 0; i < sectionCount; i++)
				{
					int section = sectionTable + i * 40;
					int va = BitConverter.ToInt32(pe, section + 12);
					if (rva >= va && rva < va + Math.Max(BitConverter.ToInt32(pe, section + 8), BitConverter.ToInt32(pe, section + 16)))
					{
						return rva - va + BitConverter.ToInt32(pe, section + 20);
					}
				}
				throw new BadImageFormatException("Invalid resource address", fileName);
			};

			Dictionary<string, Dictionary<string, byte[]>> resources = new Dictionary<string, Dictionary<string, byte[]>>(StringComparer.OrdinalIgnoreCase);
			if (rootRva == 0)
			{
				return resources;
			}
			int root = offset(rootRva);
			foreach (KeyValuePair<string, int> type in ReadDirectory(pe, root, root))
			{
				Dictionary<string, byte[]> names = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
				resources[type.Key] = names;
				foreach (KeyValuePair<string, int> name in ReadDirectory(pe, root, type.Value))
				{
					foreach (KeyValuePair<string, int> language in ReadDirectory(pe, root, name.Value))
					{
						byte[] data = new byte[BitConverter.ToInt32(pe, language.Value + 4)];
						Array.Copy(pe, offset(BitConverter.ToInt32(pe, language.Value)), data, 0, data.Length);
						names[name.Key] = data;
						break;
					}
				}
			}
			return resources;
		}

		/// <summary>
		/// Returns each entry's name and the file offset of what it points to (a directory, or a
		/// data entry at the last level).
		/// </summary>
		private static List<KeyValuePair<string, int>> ReadDirectory(byte[] pe, int root, int directory)
		{
			List<KeyValuePair<string, int>> entries = new List<KeyValuePair<string, int>>();
			int count = BitConverter.ToUInt16(pe, directory + 12) + BitConverter.ToUInt16(pe, directory + 14);
			for (int i = 0; i < count; i++)
			{
				int entry = directory + 16 + i * 8;
				uint id = BitConverter.ToUInt32(pe, entry);
				string name = id.ToString();
				if ((id & 0x80000000) != 0)
				{
					int text = root + (int)(id & 0x7FFFFFFF);
					name = Encoding.Unicode.GetString(pe, text + 2, BitConverter.ToUInt16(pe, text) * 2);
				}
				entries.Add(new KeyValuePair<string, int>(name, root + (int)(BitConverter.ToUInt32(pe, entry + 4) & 0x7FFFFFFF)));
			}
			return entries;
		}

		/// <summary>
		/// Theme text is UTF-16 (with or without a byte order mark) or, failing that, UTF-8.
		/// </summary>
		private static string ReadText(byte[] data)
		{
			bool unicode = data.Length > 1 && ((data[0] == 0xFF && data[1] == 0xFE) || data[1] == 0);
			return (unicode ? Encoding.Unicode : Encoding.UTF8).GetString(data).TrimStart('\uFEFF');
		}

		/// <summary>
		/// Sections in file order, each a case-insensitive map of its Name = Value lines; text after
		/// ';' is a comment.
		/// </summary>
		private static List<KeyValuePair<string, Dictionary<string, string>>> ReadIni(byte[] data)
		{
			List<KeyValuePair<string, Dictionary<string, string>>> sections = new List<KeyValuePair<string, Dictionary<string, string>>>();
			Dictionary<string, string> current = null;
			foreach (string text in ReadText(data).Split('\n'))
			{
				string line = text.Trim(' ', '\t', '\r', '\0');
				int comment = line.IndexOf(';');
				if (comment >= 0)
				{
					line = line.Substring(0, comment).Trim();
				}
				int equals = line.IndexOf('=');
				if (line.StartsWith("["))
				{
					current = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					sections.Add(new KeyValuePair<string, Dictionary<string, string>>(line.Trim('[', ']', ' '), current));
				}
				else if (current != null && equals > 0)
				{
					current[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
				}
			}
			return sections;
		}

		#endregion
	}
}
