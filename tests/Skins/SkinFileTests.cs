/*
 * Xunit tests that load the sample skin from beside the test assembly and check how it reads into
 * a VisualStyleFile and a VisualStyleSkin, how it saves and reloads, and how broken, versionless
 * or sparse input is handled. Further tests cover colorizing, lookups that ignore case, drawing on
 * a GDISurface and colour conversion. Pixels are compared as 0xRRGGBB integers through Pixel and
 * Rgb, and whole files are compared through the flat strings Dump builds. Tests that create a
 * SkinContext call SkinManager.ShutdownContext in finally, so the next test starts with no current
 * context.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using TelsaNex.Drawing;
using TelsaNex.VisualStyler;
using TelsaNex.VisualStyles;
using Xunit;

namespace Tests.Skins
{
	public class SkinFileTests
	{
		/// <summary>
		/// Resolves against the base directory, so these tests need the sample copied there at
		/// build time.
		/// </summary>
		static string Sample => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TelsaNexSample.vssf");

		/// <summary>
		/// With null text only a fresh path is returned and no file is created, which lets Save
		/// create it; the GUID in "N" form keeps parallel tests from sharing a file.
		/// </summary>
		static string TempFile(string text = null)
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".vssf");
			if (text != null)
				File.WriteAllText(path, text);
			return path;
		}

		// A pixel as GetBitmapBits gives it, in 0xRRGGBB.
		static int Pixel(GDIBitmap bitmap, int x, int y) => bitmap.GetBitmapBits()[y * bitmap.Width + x] & 0xFFFFFF;

		/// <summary>
		/// Shifts bind tighter than |, so no parentheses are needed; for example (235, 242, 252)
		/// packs to 0xEBF2FC.
		/// </summary>
		static int Rgb(int r, int g, int b) => r << 16 | g << 8 | b;

		/// <summary>
		/// Lets GDIColor values be compared with Pixel results; any alpha in the colour is ignored.
		/// </summary>
		static int Rgb(GDIColor color) => Rgb(color.R, color.G, color.B);

		/// <summary>
		/// Lists every property as "SECTION.Property=value" in index order, then every image as
		/// "name=data", so two files match only if order, names and content all match.
		/// </summary>
		static string[] Dump(VisualStyleFile file) =>
			Enumerable.Range(0, file.Sections.Count).SelectMany(i => Enumerable.Range(0, file.Sections[i].Count)
				.Select(n => file.Sections.GetName(i) + "." + file.Sections[i].GetName(n) + "=" + file.Sections[i][n]))
			.Concat(file.Images.Names.Select(n => n + "=" + file.Images[n])).ToArray();

		// The sample skin reads into the file and the skin: parts, properties, metrics, colours, images.
		[Fact]
		public void TheSampleSkinReadsIntoFileAndSkin()
		{
			using (VisualStyleFile file = new VisualStyleFile(Sample))
			using (VisualStyleSkin skin = new VisualStyleSkin(file))
			{
				Assert.Equal("TelsaNex Sample", file.Information.DisplayName);
				Assert.Equal("6.0.0", skin.Version);

				VisualStylePart button = skin.Button.Element;
				Assert.Equal(BkgrdType.ImageFile, button.BgType);
				Assert.Equal(5, button.ImageCount);
				Assert.Equal(new Margins(3), button.SizingMargins);
				Assert.Equal(new Size(8, 40), button.ImageFile.Size);
				// Reading a pixel proves that the image data was decoded, not just its size.
				Assert.Equal(Rgb(235, 242, 252), Pixel(button.ImageFile, 3, 11));

				Assert.True(skin.RadioButton.Element.Transparent);
				Assert.Equal(BkgrdType.BorderFill, skin.Edit.Element.BgType);
				Assert.Equal(new GDIColor(90, 105, 130), skin.Edit.Element.BorderColor);
				Assert.NotNull(skin.Window.Parts[(int)FormPart.CloseButton].GlyphImageFile);
				Assert.Equal(new GDIColor(225, 230, 238), skin.Metrics.ButtonFace);
				Assert.Equal(18, skin.Metrics.CaptionHeightAdjust);
				Assert.Equal(new GDIColor(90, 105, 130), skin.Globals.EdgeDkShadowColor);
			}
		}

		// A saved skin reads back the same.
		[Fact]
		public void ASavedSkinReadsBackTheSame()
		{
			// No text is passed, so the path does not exist until Save writes it.
			string path = TempFile();
			try
			{
				using (VisualStyleFile file = new VisualStyleFile(Sample))
				{
					file.Save(path);
					using (VisualStyleFile saved = new VisualStyleFile(path))
					{
						// Dump covers sections and image data; Information is checked separately
						// through ToString and Author.
						Assert.Equal(Dump(file), Dump(saved));
						Assert.Equal(file.Information.ToString(), saved.Information.ToString());
						Assert.Equal(file.Information.Author, saved.Information.Author);
						// Decoding the saved image again shows that the image bytes survived the
						// round trip.
						using (VisualStyleSkin skin = new VisualStyleSkin(saved))
							Assert.Equal(Rgb(235, 242, 252), Pixel(skin.Button.Element.ImageFile, 3, 11));
					}
				}
			}
			finally
			{
				File.Delete(path);
			}
		}

		// A broken or empty file is refused, and the skin already loaded stays whole.
		[Fact]
		public void ABrokenOrEmptyFileIsRefusedAndTheLoadedSkinStays()
		{
			// "<Theme />" is well-formed XML but is refused with a plain Exception, which
			// Assert.Throws<Exception> matches only as that exact type; the empty text already
			// fails in the XML parser.
			Assert.Equal("Invalid XML skin file", Assert.Throws<Exception>(() => new VisualStyleFile(TempFile("<Theme />"))).Message);
			Assert.Throws<XmlException>(() => new VisualStyleFile(TempFile("")));

			SkinContext context = SkinManager.CreateContext(SkinMode.Automatic);
			try
			{
				using (Stream stream = File.OpenRead(Sample))
					context.LoadSkin(stream);
				VisualStyleSkin loaded = context.Skin;
				string broken = File.ReadAllText(Sample);
				// Cutting the text in half leaves elements unclosed, so the parser throws before
				// any skin is built.
				broken = broken.Substring(0, broken.Length / 2);

				using (Stream stream = File.OpenRead(TempFile(broken)))
					Assert.Throws<XmlException>(() => context.LoadSkin(stream));
				// Same-instance check: a failed LoadSkin leaves the previously loaded skin object
				// in place.
				Assert.Same(loaded, context.Skin);
				Assert.NotNull(context.Skin.Button.Element.ImageFile);
			}
			finally
			{
				SkinManager.ShutdownContext();
			}
		}

		// Colorizing changes the colours and the images' pixels as the colorizer computes; the
		// transparent key stays.
		[Fact]
		public void ColorizingChangesColoursAndPixels()
		{
			using (VisualStyleFile file = new VisualStyleFile(Sample))
			using (VisualStyleSkin skin = new VisualStyleSkin(file))
			using (VisualStyleColorizer colorizer = new VisualStyleColorizer(skin))
			{
				VisualStylePart button = skin.Button.Element, radio = skin.RadioButton.Element;
				int[] before = button.ImageFile.GetBitmapBits();
				GDIColor text = button.TextColor;
				string glyph = file.Images["down.png"];
				// The names are given in mixed case, which the ColorizedElements lookup has to
				// accept or the assignment would fail on a missing entry.
				foreach (string name in new[] { "BUTTON.PUSHBUTTON", "button.radiobutton", "combobox.dropdownbutton" })
					colorizer.ColorizedElements[name].Colorized = true;

				// A hue shift of 120 with saturation and brightness left at 0; ColoursConvert
				// shows that this turns pure red into pure green.
				colorizer.AdjustLevels(120, 0, 0);

				// The expected colour comes from Imaging.AdjustLevels with the same arguments, so
				// the test follows the colorizer's formula rather than fixed numbers.
				Assert.Equal(Imaging.AdjustLevels(text, 120, 0, 0, false, true), button.TextColor);
				int[] after = button.ImageFile.GetBitmapBits();
				for (int i = 0; i < before.Length; i++)
				{
					GDIColor source = new GDIColor(before[i] >> 16 & 0xFF, before[i] >> 8 & 0xFF, before[i] & 0xFF);
					Assert.Equal(Rgb(Imaging.AdjustLevels(source, 120, 0, 0, false, true)), after[i] & 0xFFFFFF);
				}
				// Guards against an all-grey image, which a hue shift leaves unchanged (128 128
				// 128 stays put).
				Assert.NotEqual(before.Select(p => p & 0xFFFFFF), after.Select(p => p & 0xFFFFFF));
				// The magenta corner is the transparent key, which colorizing must leave as it is.
				Assert.Equal(Rgb(255, 0, 255), Pixel(radio.ImageFile, 0, 0));
				Assert.NotEqual(Rgb(90, 105, 130), Pixel(radio.ImageFile, 6, 1));
				// Edit is not among the colorized names, so its border colour keeps its original
				// value.
				Assert.Equal(new GDIColor(90, 105, 130), skin.Edit.Element.BorderColor);

				// Saving writes a part's recoloured glyph image into the folder and the file.
				string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName + Path.DirectorySeparatorChar;
				Assert.True(colorizer.ApplyChanges(file, folder));
				Assert.NotEqual(glyph, file.Images["down.png"]);
				// The file keeps images as base64 text, so decoding it gives exactly the bytes
				// written into the folder.
				Assert.Equal(System.Convert.FromBase64String(file.Images["down.png"]), File.ReadAllBytes(folder + "down.png"));

				// Resetting restores both the original pixels and the original text colour
				// captured before colorizing.
				colorizer.ResetColorization(false);
				Assert.Equal(before, button.ImageFile.GetBitmapBits());
				Assert.Equal(text, button.TextColor);
			}
		}

		// Look-ups ignore case: sections, properties, images, and the skin's part table.
		[Fact]
		public void LookUpsIgnoreCase()
		{
			using (VisualStyleFile file = new VisualStyleFile(Sample))
			using (VisualStyleSkin skin = new VisualStyleSkin(file))
			{
				ThemePropertyCollection edit = file.Sections["Edit"];
				Assert.Same(edit, file.Sections["EDIT"]);
				Assert.Equal("90 105 130", edit["bordercolor"]);
				// Assigning under a different case replaces the existing entry, so Count does not
				// grow.
				int count = edit.Count;
				edit["BORDERCOLOR"] = "1 2 3";
				Assert.Equal(count, edit.Count);
				Assert.Equal("1 2 3", edit["BorderColor"]);
				Assert.True(file.Images.Contains("BUTTON.PNG"));

				string data = file.Images["button.png"];
				// Rename changes only the stored name's case, and the data stays reachable under
				// any case.
				file.Images.Rename("button.png", "Button.PNG");
				// Exactly one name starting with "b" remains, so the rename did not keep the old
				// name beside the new one.
				Assert.Equal(new[] { "Button.PNG" }, file.Images.Names.Where(n => n.StartsWith("b", StringComparison.OrdinalIgnoreCase)));
				Assert.Equal(data, file.Images["button.png"]);

				// The Elements table ignores case and returns the same part object as the Edit
				// property.
				Assert.Same(skin.Edit.Element, skin.Elements["edit"]);
			}
		}

		// A file without a version is taken as the current one; a skin of another version is not loaded.
		[Fact]
		public void TheVersionIsChecked()
		{
			string text = File.ReadAllText(Sample);
			// This depends on the sample holding exactly this attribute text; otherwise Replace
			// changes nothing.
			using (VisualStyleFile file = new VisualStyleFile(TempFile(text.Replace(" Version=\"6.0.0\"", ""))))
				Assert.Equal(VisualStyleFile.DEFAULT_FILE_VERSION, file.Version);

			SkinContext context = SkinManager.CreateContext(SkinMode.Automatic);
			try
			{
				using (Stream stream = File.OpenRead(TempFile(text.Replace(" Version=\"6.0.0\"", " Version=\"5.0.0\""))))
					context.LoadSkin(stream);
				// A wrong version does not throw; LoadSkin returns and leaves Skin null.
				Assert.Null(context.Skin);
			}
			finally
			{
				SkinManager.ShutdownContext();
			}
		}

		// A missing section: a part reads as an invalid part, the globals as null, the metrics as
		// defaults, and the sections the controls expect are added empty.
		[Fact]
		public void AMissingSectionReadsAsDefaults()
		{
			using (VisualStyleFile file = new VisualStyleFile(TempFile("<Skin Name=\"x\"><Part Name=\"listbox\" FillColor=\"1 2 3\" /><Part Name=\"combobox.dropdownbutton\" /></Skin>")))
			{
				// A missing section yields a part whose IsValid is false, not null.
				VisualStylePart part = file.GetThemePart("BUTTON.PUSHBUTTON");
				Assert.False(part.IsValid);
				Assert.Equal(BkgrdType.Undefined, part.BgType);
				Assert.Null(file.GetThemeGlobals());
				// The metrics fall back to the defaults of a freshly constructed
				// VisualStyleMetrics.
				Assert.Equal(new VisualStyleMetrics().CaptionHeight, file.GetThemeMetrics().CaptionHeight);
				// TOOLBAR.GRIPPER is absent from the input, yet indexing it gives an empty
				// collection rather than failing.
				Assert.Equal(0, file.Sections["TOOLBAR.GRIPPER"].Count);
				// The LISTBOX FillColor appears under DATETIMEPICKER, and "FILLCOLOR" finds the
				// attribute written as "FillColor".
				Assert.Equal("1 2 3", file.Sections["DATETIMEPICKER"]["FILLCOLOR"]);
				Assert.True(file.GetThemePart("DATETIMEPICKER").IsValid);
			}
			// Without LISTBOX and COMBOBOX.DROPDOWNBUTTON the date picker's sections are added empty.
			using (VisualStyleFile bare = new VisualStyleFile(TempFile("<Skin Name=\"x\" />")))
				Assert.Equal(0, bare.Sections["DATETIMEPICKER.DROPDOWNBUTTON"].Count);
		}

		// A skin image drawn on a surface: corners keep their size, the sides and middle stretch,
		// borderOnly leaves the middle alone, and the transparent key is not copied.
		[Fact]
		public void ASurfaceDrawsSkinImagesOnItsPixels()
		{
			using (VisualStyleFile file = new VisualStyleFile(Sample))
			using (VisualStyleSkin skin = new VisualStyleSkin(file))
			using (GDISurface surface = new GDISurface(new Size(40, 20)))
			{
				// Reads the surface buffer as 32-bit pixels in rows of VirtualSize.Width; with a
				// width of 40, (10, 19) sits at byte offset (19 * 40 + 10) * 4 = 3080.
				Func<int, int, int> pixel = (x, y) => System.Runtime.InteropServices.Marshal.ReadInt32(surface.Buffer, (y * surface.VirtualSize.Width + x) * 4) & 0xFFFFFF;
				VisualStylePart button = skin.Button.Element, radio = skin.RadioButton.Element;
				RectangleX normal = new RectangleX(8, 8);

				surface.StretchImage(button.ImageFile, new RectangleX(0, 0, 20, 20), normal, button.SizingMargins, false);
				// The right half is drawn with borderOnly true, so only its corners and sides are
				// painted.
				surface.StretchImage(button.ImageFile, new RectangleX(20, 0, 40, 20), normal, button.SizingMargins, true);
				// These points sample the corner (0,0), just inside (1,1), the stretched middle
				// (10,10), the bottom edge (10,19) and the right edge (19,10) of the left half.
				Assert.Equal(new[] { Rgb(90, 105, 130), Rgb(225, 230, 238), Rgb(225, 230, 238), Rgb(90, 105, 130), Rgb(90, 105, 130) },
					new[] { pixel(0, 0), pixel(1, 1), pixel(10, 10), pixel(10, 19), pixel(19, 10) });
				// (30, 10) in the right half's middle stays 0, the value the surface held before,
				// because the middle was skipped.
				Assert.Equal(new[] { Rgb(225, 230, 238), 0 }, new[] { pixel(21, 1), pixel(30, 10) });

				surface.ResetClip();
				surface.DrawImage(radio.ImageFile, new RectangleX(0, 0, 13, 13), new RectangleX(13, 13), ContentAlignment.TopLeft, radio.TransparentColor);
				// The radio image's corner is the magenta key (see the colorizing test), so
				// surface (0,0) still shows the button border drawn underneath it.
				Assert.Equal(new[] { Rgb(90, 105, 130), Rgb(255, 255, 255) }, new[] { pixel(0, 0), pixel(6, 6) });
			}
		}

		// Colour conversions: text to colour, HSL round trip, hue shift, saturation and brightness.
		[Fact]
		public void ColoursConvert()
		{
			// Commas between the parts are accepted, and ToString output parses back to the same
			// colour.
			Assert.Equal(new GDIColor(1, 2, 3), TelsaNex.VisualStyles.Convert.ToGDIColor("1, 2, 3"));
			Assert.Equal(new GDIColor(1, 2, 3), TelsaNex.VisualStyles.Convert.ToGDIColor(TelsaNex.VisualStyles.Convert.ToString(new GDIColor(1, 2, 3))));
			// The text order "1 2 3 4" maps to the constructor as (1, 3, 2, 4).
			Assert.Equal(new Margins(1, 3, 2, 4), TelsaNex.VisualStyles.Convert.ToMargins("1 2 3 4"));

			HSLColor hsl = new RGBColor(255, 0, 0).ToHSL();
			Assert.Equal(new[] { 0, 255, 255 }, new[] { hsl.H, hsl.S, hsl.L });
			Assert.Equal(new GDIColor(0, 255, 0), Imaging.AdjustLevels(new GDIColor(255, 0, 0), 120, 0, 0, false, true));
			// With hue 240 and the fourth flag false, red becomes pure blue.
			Assert.Equal(new GDIColor(0, 0, 255), Imaging.AdjustLevels(new GDIColor(255, 0, 0), 240, 0, 0, false, false));
			// Grey has no hue, so a hue shift leaves it unchanged.
			Assert.Equal(new GDIColor(128, 128, 128), Imaging.AdjustLevels(new GDIColor(128, 128, 128), 120, 0, 0, false, true));
			Assert.Equal(new GDIColor(255, 128, 128), Imaging.AdjustLevels(new GDIColor(255, 0, 0), 0, -50, 0, false, true));
			// A brightness of 100 scales each channel by 1.5 here: 100→150, 50→75, 20→30.
			Assert.Equal(new GDIColor(150, 75, 30), Imaging.AdjustBrightness(new GDIColor(100, 50, 20), 100));
			// GDIColor.Empty passes through unchanged.
			Assert.Equal(GDIColor.Empty, Imaging.AdjustLevels(GDIColor.Empty, 120, 0, 0, false, true));
		}
	}
}
