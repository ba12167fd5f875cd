/*
 * Loads a skin from a file path, a stream or another schema, and keeps three pieces of state:
 * header information, property sections keyed by upper-cased name, and base64 images keyed by
 * name. Reading goes through Create, which parses the root Skin attributes, collects each child
 * element into sections or images, then adds sections that some controls expect and merges text
 * settings from item sections into their parent sections. The GetTheme methods then turn a
 * section's string values into typed globals, metrics or part objects, resolving image properties
 * against the image collection. RenameImages rewrites image names across sections and images
 * together. Save writes the whole state back as indented XML.
 */
using System;
using System.IO;
using System.Xml;

namespace TelsaNex.VisualStyles
{
	/// <summary>
	/// Represents a VSTG XML file.
	/// </summary>
	internal class VisualStyleFile : IVisualStyleSchema, IDisposable
	{
		#region Constructors
		/// <summary>
		/// Used when the root element has no Version attribute, and written by both Save overloads
		/// that take no version, so a file read with another version is saved as this one.
		/// </summary>
		internal const string DEFAULT_FILE_VERSION = "6.0.0";
		internal const int    CURRENT_REVISION_NO  = 1;

		/// <summary>
		/// Keyed by section name; part sections are stored upper-cased, and GLOBALS and SYSMETRICS
		/// are held here beside the parts.
		/// </summary>
		private ThemeSectionCollection  _sections;
		/// <summary>
		/// Maps image names to base64 image text; part properties such as IMAGEFILE hold these
		/// names as their values.
		/// </summary>
		private ThemeBase64ImageCollection _images;
		private VisualStyleInfo         _styleInfo;
		/// <summary>
		/// Records the last naming scheme applied; Save writes it back as the RenameMode attribute,
		/// and None writes no attribute at all.
		/// </summary>
		private ImageRenameMode         _renameMode;
		/// <summary>
		/// Null after the schema constructor until Save assigns it.
		/// </summary>
		private string                  _version;
		private string                  _fileName;
		/// <summary>
		/// Comes from the Revision attribute and is written back unchanged by Save; it stays 0 when
		/// the attribute is absent or the instance was built from a schema.
		/// </summary>
		private int                     _revision;
		private bool                    _disposed;

		/// <summary>
		/// Prevents a default instance of the VisualStyleFile class from being created.
		/// </summary>
		private VisualStyleFile()
		{

		}

		/// <summary>
		/// Creates a new instance of the VisualStyleFile.
		/// </summary>
		public VisualStyleFile(IVisualStyleSchema schema)
		{
			_renameMode = ImageRenameMode.None;

			// Works on clones of the schema's information and collections rather than holding the
			// schema's own objects.
			_styleInfo = (VisualStyleInfo)schema.Information.Clone();
			_sections  = (ThemeSectionCollection)schema.Sections.Clone();
			_images    = (ThemeBase64ImageCollection)schema.Images.Clone();

			// Builds a default name from the display name and colour scheme, for example "Aqua
			// (Blue).vssf".
			_fileName  = string.Format("{0} ({1}).vssf", _styleInfo.DisplayName, _styleInfo.ColorScheme);
		}

		/// <summary>
		/// Creates a new instance of the VisualStyleFile.
		/// </summary>
		public VisualStyleFile(string fileName)
		{
			// Fails early with a clear exception instead of letting the FileStream constructor
			// raise its own.
			if (!File.Exists(fileName))
			{
				throw new FileNotFoundException(fileName);
			}

			_renameMode = ImageRenameMode.None;
			_fileName   = fileName;
			_sections   = new ThemeSectionCollection();
			_images      = new ThemeBase64ImageCollection();

			// FileShare.ReadWrite lets the file be read while another process still has it open
			// for writing.
			using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (XmlTextReader reader = new XmlTextReader(file))
			{
				Create(reader);
			}
		}

		/// <summary>
		/// Creates a new instance of the VisualStyleFile.
		/// </summary>
		public VisualStyleFile(System.IO.Stream stream)
		{
			// An empty name makes Create stamp LastUpdated with today's date, since there is no
			// file to take a write time from.
			_fileName  = "";
			_renameMode = ImageRenameMode.None;
			_sections   = new ThemeSectionCollection();
			_images     = new ThemeBase64ImageCollection();

			// Create closes the reader in its finally block, and XmlTextReader.Close also closes
			// the stream it was built on, so the caller's stream cannot be used afterward.
			using (XmlTextReader reader = new XmlTextReader(stream))
			{
				Create(reader);
			}
		}

		/// <summary>
		/// Finalizes an instance of the VisualStyleFile class.
		/// </summary>
		~VisualStyleFile()
		{
			// Passing false skips all clean-up, because Dispose(bool) only acts when disposing is
			// true.
			Dispose(false);
		}
		#endregion

		#region IVisualStyleSchema Members
		/// <summary>
		/// Gets the TelsaNex XML style file version.
		/// </summary>
		public string Version
		{
			get { return _version; }
		}

		/// <summary>
		/// Gets the information about the skin file.
		/// </summary>
		public VisualStyleInfo Information
		{
			get { return _styleInfo; }
		}

		/// <summary>
		/// Gets all the sections defined in a VSTG XML style.
		/// </summary>
		public ThemeSectionCollection Sections
		{
			get { return _sections; }
		}

		/// <summary>
		/// Gets the images defined within a TelsaNex Skin File.
		/// </summary>
		public ThemeBase64ImageCollection Images
		{
			get { return _images; }
		}
		#endregion

		#region IDisposable pattern
		/// <summary>
		/// Releases all resources used by this VisualStyleFile.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases all resources used by this VisualStyleFile.
		/// </summary>
		/// <param name="disposing"></param>
		protected void Dispose(bool disposing)
		{
			// The _disposed flag makes repeated calls harmless; afterwards Information, Sections
			// and Images all return null.
			if (disposing && !_disposed)
			{
				if (_images != null) _images.Clear();
				if (_sections != null) _sections.Clear();

				_images = null;
				_sections = null;
				_styleInfo = null;
				_disposed = true;
			}
		}
		#endregion

		#region Static Methods
		/// <summary>
		/// Gets information about a VSTG XML skin file.
		/// </summary>
		/// <param name="fileName">
		/// The path to a VSTG XML skin file.
		/// </param>
		/// <returns>
		/// A <see cref="VisualStyleInfo"/> object containing information about the skin file.
		/// </returns>
		public static VisualStyleInfo GetInformation(string fileName)
		{
			// Read before the file is opened; it becomes LastUpdated on the returned information.
			DateTime lastUpdated = File.GetLastWriteTime(fileName);

			using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (XmlTextReader reader = new XmlTextReader(fileStream))
			{
				try
				{
					// Disables external resolution and ignores DTDs, so reading a skin never
					// fetches outside content.
					reader.XmlResolver = null;
					reader.DtdProcessing = DtdProcessing.Ignore;
					reader.WhitespaceHandling = WhitespaceHandling.None;
					reader.MoveToContent();

					// Only the root element's attributes are read, so information can be listed
					// without parsing sections or decoding images.
					if (!reader.IsStartElement("Skin"))
					{
						throw new Exception("Invalid XML skin file");
					}

					VisualStyleInfo info = new VisualStyleInfo(fileName);

					string name = reader.GetAttribute("Name");
					if (name != null) 
					{
						info.DisplayName = name;
					}

					string ver = reader.GetAttribute("Version");
					if (ver != null) 
					{
						info.Version = ver;
					}

					string rev = reader.GetAttribute("Revision");
					if (rev != null) 
					{
						// int.Parse throws on a non-numeric Revision, and the exception escapes
						// this method.
						info.Revision = int.Parse(rev);
					}

					string skinVer = reader.GetAttribute("SkinVersion");
					if (skinVer != null) 
					{
						info.SkinVersion = skinVer;
					}

					string colorScheme = reader.GetAttribute("ColorScheme");
					if (colorScheme != null) 
					{
						info.ColorScheme = colorScheme;
					}

					string fontSize = reader.GetAttribute("FontSize");
					if (fontSize != null) 
					{
						// Enum.Parse is case-sensitive and throws on a name that is not a FontSize
						// member; unlike Create, a missing attribute leaves Size untouched.
						info.Size = (FontSize)Enum.Parse(typeof(FontSize), fontSize);
					}

					string author = reader.GetAttribute("Author");
					if (author != null) 
					{
						info.Author = author;
					}

					string url = reader.GetAttribute("URL");
					if (url != null)
					{
						info.URL = url;
					}

					string description = reader.GetAttribute("Description");
					if (description != null)
					{
						info.Description = description;
					}

					info.LastUpdated = lastUpdated;

					return info;
				}
				finally
				{
					reader.Close();
				}
			}
		}
		#endregion

		#region Private Methods
		private void Create(XmlTextReader reader)
		{
			try 
			{
				// The same reader settings as GetInformation; WhitespaceHandling.None keeps
				// whitespace nodes out of the element loop below.
				reader.XmlResolver = null;
				reader.DtdProcessing = DtdProcessing.Ignore;
				reader.WhitespaceHandling = WhitespaceHandling.None;
				reader.MoveToContent();

				if (!reader.IsStartElement("Skin"))
				{
					throw new Exception("Invalid XML skin file");
				}

				_styleInfo = new VisualStyleInfo(_fileName);

				string name = reader.GetAttribute("Name");
				if (name != null) 
				{
					_styleInfo.DisplayName = name;
				}

				// When the attribute is present it sets both _version and the information's
				// Version; when absent only _version gets the default, and Information.Version is
				// left as it was.
				_version = reader.GetAttribute("Version");
				if (_version != null) 
				{
					_styleInfo.Version = _version;
				}
				else
				{
					_version = DEFAULT_FILE_VERSION;
				}

				string rev = reader.GetAttribute("Revision");
				if (rev != null) 
				{
					_revision = int.Parse(rev);
					_styleInfo.Revision = _revision;
				}

				string skinVer = reader.GetAttribute("SkinVersion");
				if (skinVer != null) 
				{
					_styleInfo.SkinVersion = skinVer;
				}

				string colorScheme = reader.GetAttribute("ColorScheme");
				if (colorScheme != null) 
				{
					_styleInfo.ColorScheme = colorScheme;
				}

				string fontSize = reader.GetAttribute("FontSize");
				// A missing FontSize falls back to NormalSize; an unknown value still makes
				// Enum.Parse throw.
				if (fontSize == null) { fontSize = FontSize.NormalSize.ToString();}
				_styleInfo.Size = (FontSize)Enum.Parse(typeof(FontSize), fontSize);

				string author = reader.GetAttribute("Author");
				if (author!= null) 
				{
					_styleInfo.Author = author;
				}

				string url = reader.GetAttribute("URL");
				if (url != null)
				{
					_styleInfo.URL = url;
				}

				string description = reader.GetAttribute("Description");
				if (description != null)
				{
					_styleInfo.Description = description;
				}

				// The stream constructor sets _fileName to empty, so its streams take today's date
				// instead.
				if (_fileName != "")
				{
					_styleInfo.LastUpdated = File.GetLastWriteTime(_fileName);
				}
				else
				{
					_styleInfo.LastUpdated = DateTime.Today;
				}

				// Only the exact strings "Rename" and "Renumber" are recognised; any other value
				// leaves _renameMode at the None set by the constructor.
				string renameMode = reader.GetAttribute("RenameMode");
				if (renameMode == null)
				{
					_renameMode = ImageRenameMode.None;
				}
				else if (renameMode == "Rename")
				{
					_renameMode = ImageRenameMode.RenameImages;
				}
				else if (renameMode == "Renumber")
				{
					_renameMode = ImageRenameMode.RenumberImages;
				}

				// Moves past the Skin start tag so the loop begins at its first child.
				reader.ReadStartElement();

				// Each element is handled where the reader stands, then Read advances one node;
				// the loop ends only when Read reports the end of the document.
				while (true)
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						// Element names are matched case-insensitively; elements with any other
						// name, and all non-element nodes, are skipped.
						switch (reader.Name.ToUpperInvariant())
						{
							case "GLOBALS":
								_sections.Add("GLOBALS", ReadXmlSection(reader));
								break;
							case "SYSMETRICS":
								_sections.Add("SYSMETRICS", ReadXmlSection(reader));
								break;
							case "PART":
								// The part's name is taken from its first attribute and
								// upper-cased, so "Button.PushButton" and "BUTTON.PUSHBUTTON"
								// reach the same key; ReadXmlPart skips that attribute for the
								// same reason.
								string partName = reader.GetAttribute(0).ToUpperInvariant();
								_sections.Add(partName, ReadXmlPart(reader));
								break;
							case "IMAGE":
								// The image's name is its first attribute; when a name repeats,
								// the first image is kept and later ones are not read.
								string imageName = reader.GetAttribute(0);
								if (!_images.Contains(imageName))
								{
									_images.Add(imageName, ReadXmlImage(reader));
								}
								break;
						}
					}

					// After an IMAGE element, ReadXmlImage has already consumed the Data element,
					// so this Read moves past the Image end tag.
					if (!reader.Read())
					{
						break;
					}
				}

				//Add missing sections etc...

				if (!_sections.Contains("SCROLLBAR"))
				{
					// The following checks add empty sections that are missing, so later lookups
					// by these names find a section.
					_sections.Add("SCROLLBAR", new ThemePropertyCollection());
				}

				if (!_sections.Contains("LABEL"))
				{
					_sections.Add("LABEL", new ThemePropertyCollection());
				}

				if (!_sections.Contains("HEADER.HEADERSORTARROW"))
				{
					_sections.Add("HEADER.HEADERSORTARROW", new ThemePropertyCollection());
				}

				//Copy LISTBOX section setup to DATETIMEPICKER
				if (!_sections.Contains("DATETIMEPICKER"))
				{
					// When no DATETIMEPICKER section exists, it and its drop-down button are built
					// from clones of the LISTBOX and COMBOBOX.DROPDOWNBUTTON sections, or left empty
					// when those sections are missing.
					_sections.Add("DATETIMEPICKER", _sections.Contains("LISTBOX") ? (ThemePropertyCollection)_sections["LISTBOX"].Clone() : new ThemePropertyCollection());
					_sections.Add("DATETIMEPICKER.DROPDOWNBUTTON", _sections.Contains("COMBOBOX.DROPDOWNBUTTON") ? (ThemePropertyCollection)_sections["COMBOBOX.DROPDOWNBUTTON"].Clone() : new ThemePropertyCollection());
				}

				if (!_sections.Contains("HEADER"))
				{
					_sections.Add("HEADER", new ThemePropertyCollection());
				}

				if (!_sections.Contains("TAB"))
				{
					_sections.Add("TAB", new ThemePropertyCollection());
				}

				if (!_sections.Contains("TOOLBAR.GRIPPER"))
				{
					_sections.Add("TOOLBAR.GRIPPER", new ThemePropertyCollection());
				}

				if (!_sections.Contains("TOOLBAR.GRIPPERVERT"))
				{
					_sections.Add("TOOLBAR.GRIPPERVERT", new ThemePropertyCollection());
				}

				// The text and margin properties that are moved from item sections up to their
				// parent sections.
				string[] attributes = new string[] { "FONT","TEXTCOLOR","TEXTSHADOWCOLOR","TEXTSHADOWOFFSET","TEXTSHADOWTYPE","CONTENTMARGINS" };

				//Merge header and tab section with respective item sections
				try
				{
					// Both parent sections are guaranteed by the additions above; any exception
					// raised during the merge is caught and discarded, leaving whatever merge had
					// already happened.
					if (_sections.Contains("HEADER.HEADERITEM")) MergeProperties(_sections["HEADER.HEADERITEM"], _sections["HEADER"], attributes);
					if (_sections.Contains("TAB.TOPTABITEM")) MergeProperties(_sections["TAB.TOPTABITEM"], _sections["TAB"], attributes);
				}
				catch{}
			}
			finally
			{
				reader.Close();
			}
		}

		/// <summary>
		/// Saves the VSTG XML file.
		/// </summary>
		public void Save()
		{
			// Writes back to the name the instance was loaded or last saved with; an instance read
			// from a stream has an empty name here.
			this.Save(_fileName, DEFAULT_FILE_VERSION);
		}

		/// <summary>
		/// Saves the VSTG XML file.
		/// </summary>
		public void Save(string fileName)
		{
			this.Save(fileName, DEFAULT_FILE_VERSION);
		}

		/// <summary>
		/// Saves the VSTG XML file.
		/// </summary>
		public void Save(string fileName, string version)
		{
			// The target name and version become the instance's own, so a later Save() writes to
			// this same file.
			this._fileName = fileName;
			this._version  = version;
			this._styleInfo.FileName = fileName;

			// FileMode.Create truncates an existing file, so a failure partway through leaves it
			// incomplete.
			FileStream file = new FileStream(fileName, FileMode.Create,  FileAccess.Write, FileShare.ReadWrite);
			XmlTextWriter writer = new XmlTextWriter(file, System.Text.Encoding.UTF8);
			writer.Formatting = Formatting.Indented;
			writer.Indentation = 2;

			try 
			{
				writer.WriteStartDocument ();
				writer.WriteComment("TelsaNex Skin File - (C) 2007-2009 Example Corp, All rights Reserved");
				// The root element carries the header information as attributes in a fixed order,
				// the same set that GetInformation and Create read.
				writer.WriteStartElement("Skin");

				writer.WriteAttributeString("Name", _styleInfo.DisplayName);
				writer.WriteAttributeString("Version", version);
				writer.WriteAttributeString("Revision", _revision.ToString());
				writer.WriteAttributeString("SkinVersion", _styleInfo.SkinVersion);
				writer.WriteAttributeString("ColorScheme", _styleInfo.ColorScheme);
				writer.WriteAttributeString("FontSize", _styleInfo.Size.ToString());
				writer.WriteAttributeString("Description", _styleInfo.Description);
				writer.WriteAttributeString("Author", _styleInfo.Author);
				writer.WriteAttributeString("URL", _styleInfo.URL);

				if (_renameMode == ImageRenameMode.RenameImages)
				{
					writer.WriteAttributeString("RenameMode", "Rename");
				}
				else if (_renameMode == ImageRenameMode.RenumberImages)
				{
					writer.WriteAttributeString("RenameMode", "Renumber");
				}

				// Section names are copied first so each name can be paired with the section at
				// the same index.
				string[] names = new string[_sections.Count];
				_sections.Names.CopyTo(names, 0);

				for (int i = 0; i < names.Length; i++)
				{
					// GLOBALS and SYSMETRICS are written as elements of their own name; every
					// other section becomes a Part element.
					if (string.Compare(names[i], "GLOBALS", true) == 0)
					{
						WriteXmlSection(writer, names[i], _sections[i]);
					}
					else if (string.Compare(names[i], "SYSMETRICS", true) == 0)
					{
						WriteXmlSection(writer, names[i], _sections[i]);
					}
					else
					{
						WriteXmlPart(writer, names[i], _sections[i]);
					}
				}

				// Images are written after all sections, one Image element per entry, in
				// collection order.
				names = new string[_images.Count];
				_images.Names.CopyTo(names, 0);

				for (int i = 0; i < names.Length; i++)
				{
					WriteXmlImage(writer, names[i], _images[i]);
				}

				writer.WriteEndElement();
				writer.WriteEndDocument();
			} 
			finally 
			{
                if (writer != null)
                {
                    writer.Flush();
                    writer.Close();
                }

                if (file != null)
                {
                    file.Close();
                    file.Dispose();
                }
			}
		}
		#endregion

		#region Get Theme Parts
		/// <summary>
		/// Returns a visual element containing theme part information
		/// </summary>
		public VisualStyleElement GetThemeElement(string name, params string[] partNames)
		{
			VisualStylePart part = this.GetThemePart(name);

			// Each additional part is resolved the same way as the main part, and each keeps its
			// index in the returned element.
			VisualStylePart[] additionalParts = new VisualStylePart[partNames.Length];

			for (int i = 0; i < partNames.Length; i++)
			{
				additionalParts[i] = this.GetThemePart(partNames[i]);
			}

			return new VisualStyleElement(part, additionalParts);
		}

		/// <summary>
		/// Returns a visual element containing theme part information
		/// </summary>
		public VisualStylePart[] GetThemeParts(params string[] partNames)
		{
			VisualStylePart[] parts = new VisualStylePart[partNames.Length];

			for (int i = 0; i < partNames.Length; i++)
			{
				// Empty names leave a null entry at the same index, so callers can rely on the
				// positions of the parts.
				if (partNames[i] != "")
				{
					parts[i] = this.GetThemePart(partNames[i]);
				}
			}

			return parts;
		}

		/// <summary>
		/// Returns a visual element containing theme part information
		/// </summary>
		public VisualStyleElement GetThemeElement(string name)
		{
			VisualStylePart part = this.GetThemePart(name);

			return new VisualStyleElement(part);
		}

		/// <summary>
		/// Gets the VisualStyleGlobals instance for this theme file
		/// </summary>
		public VisualStyleGlobals GetThemeGlobals()
		{
			// Missing sections come back from the indexer as null here, which is why the result is
			// checked.
			ThemePropertyCollection propertyCollection = _sections["GLOBALS"];

			// Unlike GetThemeMetrics, a skin without a GLOBALS section yields null rather than a
			// default object.
			if (propertyCollection == null)
			{
				return null;
			}

			VisualStyleGlobals globals = new VisualStyleGlobals();

			string name = "";
			string value = "";

			try
			{
				for (int i = 0; i < propertyCollection.Count; i++)
				{
					name  = propertyCollection.GetName(i).ToUpperInvariant();
					value = propertyCollection[i];

					// Property names are upper-cased before matching, so the name's case in the
					// file does not matter; unknown names are ignored.
					switch(name)
					{
						case "EDGELIGHTCOLOR":
							globals.EdgeLightColor = Convert.ToGDIColor(value);
							break;
						case "EDGEHIGHLIGHTCOLOR":
							globals.EdgeHighLightColor = Convert.ToGDIColor(value);
							break;
						case "EDGESHADOWCOLOR":
							globals.EdgeShadowColor = Convert.ToGDIColor(value);
							break;
						case "EDGEDKSHADOWCOLOR":
							globals.EdgeDkShadowColor = Convert.ToGDIColor(value);
							break;
						case "EDGEFILLCOLOR":
							globals.EdgeFillColor = Convert.ToGDIColor(value);
							break;
					}
				}
			}
			catch (Exception ex)
			{
				// The FormatException names the property that failed to convert, for example
				// "Invalid theme property (EDGEFILLCOLOR)".
				throw new System.FormatException(string.Format("Invalid theme property ({0})", name), ex.InnerException);
			}

			return globals;
		}

		/// <summary>
		/// Gets the VisualStyleMetrics instance for this theme
		/// </summary>
		public VisualStyleMetrics GetThemeMetrics()
		{
			VisualStyleMetrics metrics = new VisualStyleMetrics();

			// With no SYSMETRICS section the metrics object is returned with its defaults.
			ThemePropertyCollection propertyCollection = _sections["SYSMETRICS"];

			if (propertyCollection != null)
			{
				string name = "";
				string value = "";

				try
				{
					// Each known name is converted with the Convert helper for its kind (font,
					// integer, boolean, text or colour); names not listed are skipped.
					for (int i = 0; i < propertyCollection.Count; i++)
					{
						name  = propertyCollection.GetName(i).ToUpperInvariant();
						value = propertyCollection[i];

						switch(name)
						{
							case "CAPTIONFONT":
								metrics.CaptionFont = Convert.ToGDIFont(value);
								break;
							case "SMALLCAPTIONFONT":
								metrics.SmallCaptionFont = Convert.ToGDIFont(value);
								break;
							case "MENUFONT":
								metrics.MenuFont = Convert.ToGDIFont(value);
								break;
							case "STATUSFONT":
								metrics.StatusFont = Convert.ToGDIFont(value);
								break;
							case "MSGBOXFONT":
								metrics.MsgBoxFont = Convert.ToGDIFont(value);
								break;
							case "ICONTITLEFONT":
								metrics.IconTitleFont = Convert.ToGDIFont(value);
								break;
							case "CAPTIONBARWIDTH":
								metrics.CaptionWidth = Convert.ToInt(value);
								break;
							case "CAPTIONBARHEIGHT":
								metrics.CaptionHeight = Convert.ToInt(value);
								break;
							case "CAPTIONHEIGHTADJUST":
								metrics.CaptionHeightAdjust = Convert.ToInt(value);
								break;
							case "FIXEDFRAMEWIDTH":
								metrics.FixedFrameWidth = Convert.ToInt(value);
								break;
							case "SIZINGFRAMEWIDTH":
								metrics.SizingFrameWidth = Convert.ToInt(value);
								break;
							case "SMCAPTIONBARWIDTH":
								metrics.SMCaptionWidth = Convert.ToInt(value);
								break;
							case "SMCAPTIONBARHEIGHT":
								metrics.SMCaptionHeight = Convert.ToInt(value);
								break;
							case "SMCAPTIONHEIGHTADJUST":
								metrics.SMCaptionHeightAdjust = Convert.ToInt(value);
								break;
							case "SCROLLBARWIDTH":
								metrics.ScrollBarWidth = Convert.ToInt(value);
								break;
							case "SCROLLBARHEIGHT":
								metrics.ScrollBarHeight = Convert.ToInt(value);
								break;
							case "MENUBARWIDTH":
								metrics.MenuBarWidth = Convert.ToInt(value);
								break;
							case "MENUBARHEIGHT":
								metrics.MenuBarHeight = Convert.ToInt(value);
								break;
							case "FLATMENUS":
								metrics.FlatMenus = Convert.ToBool(value);
								break;
							case "MINCOLORDEPTH":
								metrics.MinColorDepth = Convert.ToInt(value);
								break;
							case "CSSNAME":
								metrics.CssName = Convert.ToText(value);
								break;
							case "XMLNAME":
								metrics.XmlName = Convert.ToText(value);
								break;
							case "SCROLLBAR":
								metrics.ScrollBar = Convert.ToGDIColor(value);
								break;
							case "BACKGROUND":
								metrics.Background =  Convert.ToGDIColor(value);
								break;
							case "ACTIVECAPTION":
								metrics.ActiveCaption =  Convert.ToGDIColor(value);
								break;
							case "INACTIVECAPTION":
								metrics.InActiveCaption =  Convert.ToGDIColor(value);
								break;
							case "MENU":
								metrics.Menu = Convert.ToGDIColor(value);
								break;
							case "WINDOW":
								metrics.Window = Convert.ToGDIColor(value);
								break;
							case "WINDOWFRAME":
								metrics.WindowFrame = Convert.ToGDIColor(value);
								break;
							case "MENUTEXT":
								metrics.MenuText = Convert.ToGDIColor(value);
								break;
							case "WINDOWTEXT":
								metrics.WindowText = Convert.ToGDIColor(value);
								break;
							case "CAPTIONTEXT":
								metrics.CaptionText = Convert.ToGDIColor(value);
								break;
							case "ACTIVEBORDER":
								metrics.ActiveBorder = Convert.ToGDIColor(value);
								break;
							case "INACTIVEBORDER":
								metrics.InActiveBorder = Convert.ToGDIColor(value);
								break;
							case "APPWORKSPACE":
								metrics.AppWorkspace = Convert.ToGDIColor(value);
								break;
							case "HIGHLIGHT":
								metrics.HighLight = Convert.ToGDIColor(value);
								break;
							case "HIGHLIGHTTEXT":
								metrics.HighLightText = Convert.ToGDIColor(value);
								break;
							case "BTNFACE":
								metrics.ButtonFace = Convert.ToGDIColor(value);
								break;
							case "BTNSHADOW":
								metrics.BtnShadow = Convert.ToGDIColor(value);
								break;
							case "GRAYTEXT":
								metrics.GrayText = Convert.ToGDIColor(value);
								break;
							case "BTNTEXT":
								metrics.BtnText = Convert.ToGDIColor(value);
								break;
							case "INACTIVECAPTIONTEXT":
								metrics.InActiveCaptionText = Convert.ToGDIColor(value);
								break;
							case "BTNHIGHLIGHT":
								metrics.ButtonHighLight = Convert.ToGDIColor(value);
								break;
							case "DKSHADOW3D":
								metrics.DarkShadow3D = Convert.ToGDIColor(value);
								break;
							case "LIGHT3D":
								metrics.Light3D = Convert.ToGDIColor(value);
								break;
							case "INFOTEXT":
								metrics.InfoText = Convert.ToGDIColor(value);
								break;
							case "INFOBK":
								metrics.InfoBk = Convert.ToGDIColor(value);
								break;
							case "BUTTONALTERNATEFACE":
								metrics.ButtonAlternateFace = Convert.ToGDIColor(value);
								break;
							case "HOTTRACKING":
								metrics.HotTracking = Convert.ToGDIColor(value);
								break;
							case "GRADIENTACTIVECAPTION":
								metrics.GradientActiveCaption = Convert.ToGDIColor(value);
								break;
							case "GRADIENTINACTIVECAPTION":
								metrics.GradientInActiveCaption = Convert.ToGDIColor(value);
								break;
							case "MENUHILIGHT":
								metrics.MenuHiLight = Convert.ToGDIColor(value);
								break;
							case "MENUBAR":
								metrics.MenuBar = Convert.ToGDIColor(value);
								break;
							case "FIXEDSINGLE":
								metrics.FixedSingle = Convert.ToGDIColor(value);
								break;
						}
					}
				}
				catch (Exception ex)
				{
					// Wraps a conversion failure in a FormatException naming the metric.
					throw new System.FormatException(string.Format("Invalid theme property ({0})", name), ex.InnerException);
				}
			}

			return metrics;
		}

		/// <summary>
		/// Gets the VisualStylePart object associated with this theme part
		/// </summary>
		public VisualStylePart GetThemePart(string name)
		{
			// A part is returned even when its section is missing, so callers never get null here.
			VisualStylePart part = new VisualStylePart(name);
			
			ThemePropertyCollection propertyCollection = _sections[name];

			// IsValid is set only when the section exists and holds at least one property; an
			// empty section added by Create leaves it false.
			if (propertyCollection != null && propertyCollection.Count > 0)
			{
				part.IsValid = true;

				string propName = "";
				string value = "";

				try
				{
					for (int i = 0; i < propertyCollection.Count; i++)
					{
						propName = propertyCollection.GetName(i).ToUpperInvariant();
						value = propertyCollection[i];

						// Property names are matched case-insensitively and unknown names are
						// skipped, so the result depends only on which recognised properties are
						// present.
						switch(propName)
						{
							case "TRANSPARENT":
								part.Transparent = Convert.ToBool(value);
								break;
							case "AUTOSIZE":
								part.AutoSize = Convert.ToBool(value);
								break;
							case "BORDERONLY":
								part.BorderOnly = Convert.ToBool(value);
								break;
							case "COMPOSITED":
								part.Composited = Convert.ToBool(value);
								break;
							case "BGFILL":
								part.BkgrdFill = Convert.ToBool(value);
								break;
							case "GLYPHTRANSPARENT":
								part.GlyphTransparent = Convert.ToBool(value);
								break;
							case "GLYPHONLY":
								part.GlyphOnly = Convert.ToBool(value);
								break;
							case "ALWAYSSHOWSIZINGBAR":
								part.AlwaysShowSizingBar = Convert.ToBool(value);
								break;
							case "MIRRORIMAGE":
								part.MirrorImage = Convert.ToBool(value);
								break;
							case "UNIFORMSIZING":
								part.UniformSizing = Convert.ToBool(value);
								break;
							case "INTEGRALSIZING":
								part.IntegralSizing = Convert.ToBool(value);
								break;
							case "SOURCEGROW":
								part.SourceGrow = Convert.ToBool(value);
								break;
							case "SOURCESHRINK":
								part.SourceShrink = Convert.ToBool(value);
								break;				
							case "IMAGECOUNT":
								part.ImageCount = Convert.ToInt(value);
								break;
							case "ALPHALEVEL":
								part.AlphaLevel = Convert.ToInt(value);
								break;
							case "BORDERSIZE":
								part.BorderSize = Convert.ToInt(value);
								break;
							case "ROUNDCORNERWIDTH":
								part.RoundCornerWidth = Convert.ToInt(value);
								break;
							case "ROUNDCORNERHEIGHT":
								part.RoundCornerHeight = Convert.ToInt(value);
								break;
							case "GRADIENTRATIO1":
								part.GradientRatio1 = Convert.ToInt(value);
								break;
							case "GRADIENTRATIO2":
								part.GradientRatio2 = Convert.ToInt(value);
								break;
							case "GRADIENTRATIO3":
								part.GradientRatio3 = Convert.ToInt(value);
								break;
							case "GRADIENTRATIO4":
								part.GradientRatio4 = Convert.ToInt(value);
								break;
							case "GRADIENTRATIO5":
								part.GradientRatio5 = Convert.ToInt(value);
								break;
							case "PROGRESSCHUNKSIZE":
								part.ProgressChunkSize = Convert.ToInt(value);
								break;
							case "PROGRESSSPACESIZE":
								part.ProgressSpaceSize = Convert.ToInt(value);
								break;
							case "SATURATION":
								part.Saturation = Convert.ToInt(value);
								break;
							case "TEXTBORDERSIZE":
								part.TextBorderSize = Convert.ToInt(value);
								break;
							case "ALPHATHRESHOLD":
								part.AlphaThreshold = Convert.ToInt(value);
								break;
							case "WIDTH":
								part.Width = Convert.ToInt(value);
								break;
							case "HEIGHT":
								part.Height = Convert.ToInt(value);
								break;
							case "GLYPHINDEX":
								part.GlyphIndex = Convert.ToInt(value);
								break;
							case "TRUESIZESTRETCHMARK":
								part.TrueSizeStretchMark = Convert.ToInt(value);
								break;
							case "MINDPI1":
								part.MinDPI1 = Convert.ToInt(value);
								break;
							case "MINDPI2":
								part.MinDPI2 = Convert.ToInt(value);
								break;
							case "MINDPI3":
								part.MinDPI3 = Convert.ToInt(value);
								break;
							case "MINDPI4":
								part.MinDPI4 = Convert.ToInt(value);
								break;
							case "MINDPI5":
								part.MinDPI5 = Convert.ToInt(value);
								break;
							case "FONT":
								part.Font = Convert.ToGDIFont(value);
								break;
							case "GLYPHFONT":
								part.GlyphFont = Convert.ToGDIFont(value);
								break;
							case "IMAGEFILE":
								// An image property is applied only when the named image exists;
								// otherwise both the name and the bitmap stay unset, and no error
								// is raised.
								if (_images.Contains(value))
								{
									part.ImageName = value;
									part.ImageFile = Convert.ToGDIBitmap(_images[value]);
								}
								break;
							case "IMAGEFILE1":
								if (_images.Contains(value))
								{
									part.ImageName1 = value;
									part.ImageFile1 = Convert.ToGDIBitmap(_images[value]);
								}
								break;
							case "IMAGEFILE2":
								if (_images.Contains(value))
								{
									part.ImageName2 = value;
									part.ImageFile2 = Convert.ToGDIBitmap(_images[value]);
								}
								break;
							case "IMAGEFILE3":
								if (_images.Contains(value))
								{
									part.ImageName3 = value;
									part.ImageFile3 = Convert.ToGDIBitmap(_images[value]);
								}
								break;
							case "IMAGEFILE4":
								if (_images.Contains(value))
								{
									part.ImageName4 = value;
									part.ImageFile4 = Convert.ToGDIBitmap(_images[value]);
								}
								break;
							case "IMAGEFILE5":
								if (_images.Contains(value))
								{
									part.ImageName5 = value;
									part.ImageFile5 = Convert.ToGDIBitmap(_images[value]);
								}
								break;
							case "STOCKIMAGEFILE":
								if (_images.Contains(value))
								{
									part.StockImageName = value;
									part.StockImageFile = Convert.ToGDIBitmap(_images[value]);
								}
								break;
							case "GLYPHIMAGEFILE":
								if (_images.Contains(value))
								{
									part.GlyphImageName = value;
									part.GlyphImageFile = Convert.ToGDIBitmap(_images[value]);
								}
								break;
							case "TEXT":
								part.Text = Convert.ToText(value);
								break;
							case "OFFSET":
								part.Offset = Convert.ToPoint(value);
								break;
							case "BUTTONOFFSET":
								part.ButtonOffset = Convert.ToPoint(value);
								break;
							case "TEXTSHADOWOFFSET":
								part.TextShadowOffset = Convert.ToPoint(value);
								break;
							case "MINSIZE":
								part.MinSize = Convert.ToSize(value);
								break;
							case "MINSIZE1":
								part.MinSize1 = Convert.ToSize(value);
								break;
							case "MINSIZE2":
								part.MinSize2 = Convert.ToSize(value);
								break;
							case "MINSIZE3":
								part.MinSize3 = Convert.ToSize(value);
								break;
							case "MINSIZE4":
								part.MinSize4 = Convert.ToSize(value);
								break;
							case "MINSIZE5":
								part.MinSize5 = Convert.ToSize(value);
								break;
							case "NORMALSIZE":
								part.NormalSize = Convert.ToSize(value);
								break;
							case "SIZINGMARGINS":
								part.SizingMargins = Convert.ToMargins(value);
								break;
							case "CONTENTMARGINS":
								part.ContentMargins = Convert.ToMargins(value);
								break;
							case "CAPTIONMARGINS":
								part.CaptionMargins = Convert.ToMargins(value);
								break;
							case "COLOR":
								part.Color = Convert.ToGDIColor(value);
								break;
							case "BORDERCOLOR":
								part.BorderColor = Convert.ToGDIColor(value);
								break;
							case "FILLCOLOR":
								part.FillColor = Convert.ToGDIColor(value);
								break;
							case "TEXTCOLOR":
								part.TextColor = Convert.ToGDIColor(value);
								break;
							case "BACKCOLOR":
								part.BackColor = Convert.ToGDIColor(value);
								break;
							case "DISABLEDTEXTCOLOR":
								part.DisabledTextColor = Convert.ToGDIColor(value);
								break;
							case "DISABLEDBACKCOLOR":
								part.DisabledBackColor = Convert.ToGDIColor(value);
								break;
							case "EDGELIGHTCOLOR":
								part.EdgeLightColor = Convert.ToGDIColor(value);
								break;
							case "EDGEHIGHLIGHTCOLOR":
								part.EdgeHighLightColor = Convert.ToGDIColor(value);
								break;
							case "EDGESHADOWCOLOR":
								part.EdgeShadowColor = Convert.ToGDIColor(value);
								break;
							case "EDGEDKSHADOWCOLOR":
								part.EdgeDkShadowColor = Convert.ToGDIColor(value);
								break;
							case "EDGEFILLCOLOR":
								part.EdgeFillColor = Convert.ToGDIColor(value);
								break;
							case "TRANSPARENTCOLOR":
								part.TransparentColor = Convert.ToGDIColor(value);
								break;
							case "GRADIENTCOLOR1":
								part.GradientColor1 = Convert.ToGDIColor(value);
								break;
							case "GRADIENTCOLOR2":
								part.GradientColor2 = Convert.ToGDIColor(value);
								break;
							case "GRADIENTCOLOR3":
								part.GradientColor3 = Convert.ToGDIColor(value);
								break;
							case "GRADIENTCOLOR4":
								part.GradientColor4 = Convert.ToGDIColor(value);
								break;
							case "GRADIENTCOLOR5":
								part.GradientColor5 = Convert.ToGDIColor(value);
								break;
							case "SHADOWCOLOR":
								part.ShadowColor = Convert.ToGDIColor(value);
								break;
							case "GLOWCOLOR":
								part.GlowColor = Convert.ToGDIColor(value);
								break;
							case "TEXTBORDERCOLOR":
								part.TextBorderColor = Convert.ToGDIColor(value);
								break;
							case "TEXTSHADOWCOLOR":
								part.TextShadowColor = Convert.ToGDIColor(value);
								break;
							case "GLYPHTEXTCOLOR":
								part.GlyphTextColor = Convert.ToGDIColor(value);
								break;
							case "GLYPHTRANSPARENTCOLOR":
								part.GlyphTransparentColor = Convert.ToGDIColor(value);
								break;
							case "FILLCOLORHINT":
								part.FillColorHint = Convert.ToGDIColor(value);
								break;
							case "BORDERCOLORHINT":
								part.BorderColorHint = Convert.ToGDIColor(value);
								break;
							case "ACCENTCOLORHINT":
								part.AccentColorHint = Convert.ToGDIColor(value);
								break;
							case "BGTYPE":
								part.BgType = Convert.ToBkgrdType(value);
								break;
							case "BORDERTYPE":
								part.BorderType = Convert.ToBorderType(value);
								break;
							case "FILLTYPE":
								part.FillType = Convert.ToFillType(value);
								break;
							case "SIZINGTYPE":
								part.SizingType = Convert.ToSizingType(value);
								break;
							case "HALIGN":
								part.HAlign = Convert.ToHorzAlign(value);
								break;
							case "CONTENTALIGNMENT":
								part.ContentAlign = Convert.ToContentAlign(value);
								break;
							case "VALIGN":
								part.VAlign = Convert.ToVertAlign(value);
								break;
							case "OFFSETTYPE":
								part.OffsetType = Convert.ToOffsetType(value);
								break;
							case "ICONEFFECT":
								part.IconEffect = Convert.ToIconEffect(value);
								break;
							case "TEXTSHADOWTYPE":
								part.TextShadowType = Convert.ToTextShadowType(value);
								break;
							case "IMAGELAYOUT":
								part.ImageLayout = Convert.ToImageLayout(value);
								break;
							case "GLYPHTYPE":
								part.GlyphType = Convert.ToGlyphType(value);
								break;
							case "IMAGESELECTTYPE":
								part.ImageSelectType = Convert.ToImageSelectType(value);
								break;
							case "GLYPHFONTSIZINGTYPE":
								part.GlyphFontSizingType = Convert.ToGlyphFontSizingType(value);
								break;
							case "TRUESIZESCALINGTYPE":
								part.TrueSizeScalingType = Convert.ToTrueSizeScalingType(value);
								break;
						}
					}
				}
				catch (Exception ex)
				{
					throw new System.FormatException(string.Format("Invalid theme property ({0})", propName), ex.InnerException);
				}
			}

			// Always called, for valid and invalid parts alike, after every property has been
			// applied.
			part.Initialize();

			return part;
		}
		#endregion

		#region Renaming (See notes further below)
		/// <summary>
		/// Renames image to a certain format.
		/// </summary>
		public void RenameImages(ImageRenameMode renameMode)
		{
			// Maps each original image name to the new name it was given, ignoring case, so an
			// image shared by several properties is renamed once and every reference points to the
			// same new name.
			System.Collections.Hashtable names = new System.Collections.Hashtable(System.Collections.CaseInsensitiveHashCodeProvider.DefaultInvariant, System.StringComparer.OrdinalIgnoreCase);
			// Stored so Save writes the chosen mode as the RenameMode attribute.
			this._renameMode = renameMode;

			for (int i = 0; i < _sections.Count; i++)
			{
				// Lower-cased because it forms the new file name in Rename mode.
				string sectionName = _sections.GetName(i).ToLowerInvariant();

				ThemePropertyCollection propertyCollection = _sections[i];

				// Walks the properties backwards so that removing one does not shift the indexes
				// still to be visited.
				for (int n = propertyCollection.Count - 1; n >= 0; n--)
				{
					string propName = propertyCollection.GetName(n);
					string propValue = propertyCollection[n];

					switch (propName.ToUpperInvariant())
					{
						case "IMAGEFILE":
						case "IMAGEFILE1":
						case "IMAGEFILE2":
						case "IMAGEFILE3":
						case "IMAGEFILE4":
						case "IMAGEFILE5":
						case "STOCKIMAGEFILE":
						case "GLYPHIMAGEFILE":

							//Do not rename the images if we rename the style. Simply link the file to the
							//new style name. This will prevent purge redundant images from getting saved in the
							//style file when the style has been renamed.

							string newFileName = names[propValue] as string;

							// An image already renamed earlier just has this reference pointed at
							// its new name.
							if (newFileName != null)
							{
								propertyCollection[n] = newFileName;
								break;
							}

							if (renameMode == ImageRenameMode.RenumberImages)
							{
								// Numbers follow the count of distinct images renamed so far: the
								// first becomes "image1.png" and the second "image2.png", while
								// repeat references reuse their earlier name.
								newFileName = string.Format("image{0}.png", names.Count + 1);
							}
							else if (renameMode == ImageRenameMode.RenameImages)
							{
								// The suffix depends on which property refers to the image.
								string suffix = "";

								switch (propName.ToUpperInvariant())
								{
									case "IMAGEFILE":        suffix  = ""; break;
									case "IMAGEFILE1":       suffix  = "1"; break;
									case "IMAGEFILE2":       suffix  = "2"; break;
									case "IMAGEFILE3":       suffix  = "3"; break;
									case "IMAGEFILE4":       suffix  = "4"; break;
									case "IMAGEFILE5":       suffix  = "5"; break;
									case "STOCKIMAGEFILE":   suffix  = ".stock"; break;
									case "GLYPHIMAGEFILE":   suffix  = ".glyph"; break;
								}

								// For example, IMAGEFILE2 in section "button.pushbutton" becomes
								// "button.pushbutton2.png", and STOCKIMAGEFILE becomes
								// "button.pushbutton.stock.png".
								newFileName = string.Format("{0}{1}.png", sectionName, suffix);
							}
							else
							{
								// In None mode the name is lower-cased and a trailing "_bmp",
								// "_gif" or "_png" becomes ".png", so "Button_BMP" turns into
								// "button.png".
								newFileName = propValue.ToLowerInvariant();

								if (newFileName.EndsWith("_bmp", StringComparison.OrdinalIgnoreCase))
								{
									newFileName = newFileName.Replace("_bmp",".png");
								}
								else if (newFileName.EndsWith("_gif", StringComparison.OrdinalIgnoreCase))
								{
									newFileName = newFileName.Replace("_gif",".png");
								}
								else if (newFileName.EndsWith("_png", StringComparison.OrdinalIgnoreCase))
								{
									newFileName = newFileName.Replace("_png",".png");
								}
							}

							// A reference to an image the collection does not hold is removed from
							// the section rather than renamed.
							if (!_images.Contains(propValue) && !names.Contains(propValue))
							{
								propertyCollection.Remove(propName);
							}
							else
							{
								// The image entry and the map are updated together, so the map
								// always records the new name given to each original.
								_images.Rename(propValue, newFileName);

								names[propValue] = newFileName;
								propertyCollection[n] = newFileName;
							}
							break;
					}
				}
			}
		}

		/// <summary>
		/// Removes unused images from the image collection
		/// </summary>
		private void PurgeImages()
		{
			#region NOTES
			//Match each image name in the file with the image name(key) 
			//in the image collection. 
			//If the image names doesnt exist in the image collection then it 
			//was never added in the first place or it has been already deleted.
			//Even so, this is a check to remove extra unused images.

			//There could be cases where the image collection contains an image 
			//while the style file doesnt use it, simply because the image has been
			//deleted from the VSTG XML file within the GUI.
			#endregion

			System.Collections.Hashtable table = new System.Collections.Hashtable(System.Collections.CaseInsensitiveHashCodeProvider.DefaultInvariant, System.StringComparer.OrdinalIgnoreCase);

			for (int i = 0; i < _images.Count; i++)
			{
				table[_images.GetName(i)] = null;
			}

			for (int i = 0; i < _sections.Count; i++)
			{
				ThemePropertyCollection propertyCollection = _sections[i];

				for (int n = 0; n < propertyCollection.Count; n++)
				{
					//Remove all image file names used within the file
					//from the hashtable

					if (table.Contains(propertyCollection[n]))
					{
						table.Remove(propertyCollection[n]);
					}
				}
			}

			//We are now left with a hashtable with image names that doesnt match
			//our SectionCollection, therefore not used within the style file.
			//We can prune them since they are redundant

			if (table.Count > 0)
			{
				string[] keys = new string[table.Count];
				table.Keys.CopyTo(keys, 0);

				for (int i = 0; i < keys.Length; i++)
				{
					_images.Remove(keys[i]);
				}
			}
		}
		#endregion

		#region Xml Methods
		private ThemePropertyCollection ReadXmlSection(XmlTextReader reader)
		{
			// Every attribute of the element becomes a property, in document order.
			ThemePropertyCollection properties = new ThemePropertyCollection();
	
			int attCount = reader.AttributeCount;

			for (int i = 0; i < attCount; i++)
			{
				reader.MoveToAttribute(i);
				properties.Add(reader.Name, reader.Value);
			}

			return properties;
		}

		private ThemePropertyCollection ReadXmlPart(XmlTextReader reader)
		{
			ThemePropertyCollection properties = new ThemePropertyCollection();
			
			int attCount = reader.AttributeCount;

			//Skip first attribute, part name:
			for (int i = 1; i < attCount; i++)
			{
				// Starts at index 1 because attribute 0 is the part name, already read by Create
				// and written first by WriteXmlPart.
				reader.MoveToAttribute(i);
				properties.Add(reader.Name, reader.Value);
			}

			return properties;
		}

		/// <summary>
		/// Expects the reader on an Image start tag whose name the caller has already taken; it
		/// returns the text of the Data child that must come next.
		/// </summary>
		private string ReadXmlImage(XmlTextReader reader)
		{
			//Skip first attribute, image name:
			reader.ReadStartElement();

			// ReadElementString throws if the next element is not Data or has child elements, and
			// that exception ends the load.
			string base64Image = reader.ReadElementString("Data");

			return base64Image;
		}

		private void WriteXmlSection(XmlTextWriter writer, string name, ThemePropertyCollection properties)
		{
			// The section's name becomes the element name, and each property is written as an
			// attribute, matching what ReadXmlSection reads.
			writer.WriteStartElement(name);

			for (int i=0; i < properties.Count; i++)
			{
				writer.WriteAttributeString(properties.GetName(i), properties[i]);
			}

			writer.WriteEndElement();
		}

		private void WriteXmlPart(XmlTextWriter writer, string name, ThemePropertyCollection properties)
		{
			writer.WriteStartElement("Part");
			// Written first and lower-cased, so ReadXmlPart's skip of attribute 0 holds on the
			// next load; Create upper-cases it again.
			writer.WriteAttributeString("Name", name.ToLowerInvariant());

			for (int i=0; i < properties.Count; i++)
			{
				writer.WriteAttributeString(properties.GetName(i), properties[i]);
			}

			writer.WriteEndElement();
		}

		private void WriteXmlImage(XmlTextWriter writer, string name, string base64Image)
		{
			writer.WriteStartElement("Image");
			writer.WriteAttributeString("Name", name);

			// The base64 text goes in a Data child, the shape ReadXmlImage expects.
			writer.WriteElementString("Data", base64Image);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Moves each listed property from the source to the destination, overwriting any value the
		/// destination already has and removing it from the source; for example, TEXTCOLOR in
		/// HEADER.HEADERITEM ends up only in HEADER.
		/// </summary>
		private void MergeProperties(ThemePropertyCollection propSrc, ThemePropertyCollection propDst, string[] attributes)
		{
			string att = null;

			for(int i = 0; i < attributes.Length; i++)
			{
				att = attributes[i];

				if (propSrc.Contains(att))
				{
					propDst[att] = propSrc[att];
					propSrc.Remove(att);
				}
			}
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Gets the image rename mode for this skin file
		/// </summary>
		internal ImageRenameMode RenameMode
		{
			// Either the mode read from the RenameMode attribute or the last one passed to
			// RenameImages.
			get { return _renameMode; }
		}

		/// <summary>
		/// Gets the revision
		/// </summary>
		internal int Revision
		{
			get { return _revision; }
		}

		/// <summary>
		/// Gets the filename of the Visual Style Sheet
		/// </summary>
		public string FileName
		{
			// Empty for an instance read from a stream; a generated name for one built from a
			// schema; otherwise the last path loaded or saved.
			get
			{
				return _fileName;
			}
		}
		#endregion
	}
}
