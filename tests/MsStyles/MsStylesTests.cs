/*
 * Tests importing .msstyles themes, both through MsStyleImportForm and directly through
 * MSStylesFile. The theme files are PE images built in memory by ThemeFiles and written to a fresh
 * temporary folder. DialogDriver answers the modal dialogs: it types the chosen file into file
 * dialogs, records message boxes and hands the import form to the test's OnForm. The conversion
 * tests check which schemes, sections, properties and images survive. They cover schema 1.0 INI
 * text and schema 2.0 binary VARIANT records.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TelsaNex.VisualStyles;
using TelsaNex.WinForms;
using Xunit;
using static Tests.MsStyles.ThemeFiles;

namespace Tests.MsStyles
{
	public class MsStylesTests : IDisposable
	{
		/// <summary>
		/// A folder with a GUID name under the temp path. xUnit builds one instance per test, so no
		/// two tests share files.
		/// </summary>
		readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

		string Write(string name, byte[] data)
		{
			string path = Path.Combine(_dir, name);
			File.WriteAllBytes(path, data);
			return path;
		}

		/// <summary>
		/// Deletes recursively, which also removes any Skins subfolder a save created.
		/// </summary>
		public void Dispose() => Directory.Delete(_dir, true);

		[Fact]
		public void ImportListsTheSchemesPreviewsOneAndSavesASkinThatLoads()
		{
			string[] schemes = null;
			string preview = null;
			using (var form = new MsStyleImportForm { SkinsFolder = Path.Combine(_dir, "Skins") })
			using (var driver = new DialogDriver { FileName = Write("sample.msstyles", Schema10Theme()) })
			{
				// BeginInvoke posts the clicks onto the form's message loop. While
				// btnImportMSSTYLE's file dialog is open, the driver's timer keeps ticking and
				// answers it, so the next lines run with the theme already read.
				driver.OnForm = f => f.BeginInvoke((Action)(() =>
				{
					Click(f, "btnImportMSSTYLE");
					schemes = Field<ComboBox>(f, "cboColorScheme").Items.Cast<string>().ToArray();
					ImageBox thumbnail = Field<ImageBox>(f, "imageBoxThumbNail");
					// The text is recorded only when the thumbnail got an image, so an empty
					// preview fails the check below.
					preview = thumbnail.Image != null ? thumbnail.Text : null;
					Click(f, "btnOK");
				}));

				Assert.Equal(DialogResult.OK, form.ShowDialog());
				Assert.Empty(driver.Messages);
				// The list order differs from THEMES_INI's "NormalColor, Metallic". The Missing
				// file's Olive scheme is absent because its INI resource does not exist.
				Assert.Equal(new[] { "Metallic", "NormalColor" }, schemes);
				Assert.Equal("Sample (Metallic)", preview);
				// The saved skin keeps the INI's "236 233 216" spacing, and its image is renamed
				// to a lower-case .png name, unlike the resource name that ToFile gives.
				using (var skin = new VisualStyleFile(form.SelectedFile))
				{
					Assert.Equal("Metallic", skin.Information.ColorScheme);
					Assert.Equal("236 233 216", skin.Sections["SYSMETRICS"]["BTNFACE"]);
					Assert.Equal("button.pushbutton.png", skin.Sections["BUTTON.PUSHBUTTON"]["IMAGEFILE"]);
					Assert.True(skin.Images.Contains("button.pushbutton.png"));
				}
			}
		}

		[Fact]
		public void AFileThatIsNoThemeIsRefusedWithTheDialogsMessage()
		{
			// A valid PE with only a bitmap resource (type 2, id 1) lacks THEMES_INI. A hundred
			// zero bytes have no MZ header at all.
			string plainDll = Write("plain.msstyles", Pe(("2", "1", Dib32(0))));
			string text = Write("text.msstyles", new byte[100]);
			using (var form = new MsStyleImportForm())
			using (var driver = new DialogDriver())
			{
				driver.OnForm = f => f.BeginInvoke((Action)(() =>
				{
					// The driver reads FileName only when a file dialog appears, so setting it
					// before each click chooses that dialog's file.
					driver.FileName = plainDll;
					Click(f, "btnImportMSSTYLE");
					driver.FileName = text;
					Click(f, "btnImportMSSTYLE");
					Click(f, "btnCancel");
				}));

				form.ShowDialog();
				// The messages come in click order: the PE without theme data first, then the
				// non-PE file.
				Assert.Equal(new[] { "Invalid visual style (File is not a valid visual style)",
					"Invalid visual style (File is not a PE file)" }, driver.Messages);
				Assert.Empty(Field<ComboBox>(form, "cboColorScheme").Items);
			}
		}

		[Fact]
		public void CancelAfterChoosingASchemeLeavesSelectedFileNull()
		{
			using (var form = new MsStyleImportForm { SkinsFolder = _dir })
			using (var driver = new DialogDriver { FileName = Write("sample.msstyles", Schema10Theme()) })
			{
				driver.OnForm = f => f.BeginInvoke((Action)(() => { Click(f, "btnImportMSSTYLE"); Click(f, "btnCancel"); }));

				Assert.Equal(DialogResult.Cancel, form.ShowDialog());
				Assert.Empty(driver.Messages);
				// Cancelling after a scheme was loaded leaves the index at 0 and yields no
				// SelectedFile.
				Assert.Equal(0, Field<int>(form, "_selectedIndex"));
				Assert.Null(form.SelectedFile);
			}
		}

		// A [File.*] without its INI resource is not listed, an image property naming a missing bitmap
		// is dropped (its section stays), and a scheme whose resource is missing cannot be read.
		[Fact]
		public void MissingResourcesAreLeftOutOrReported()
		{
			string path = Write("sample.msstyles", Schema10Theme());
			VisualStyleInfo[] infos = MSStylesFile.GetThemeInfo(path);

			// Each scheme of File.Normal is crossed with each of its sizes, schemes outer and
			// sizes inner; File.Missing gives no entry.
			Assert.Equal(new[] { "NormalColor NormalSize", "NormalColor LargeFonts", "Metallic NormalSize", "Metallic LargeFonts" },
				infos.Select(i => i.ColorScheme + " " + i.Size));
			Assert.All(infos, i => Assert.Equal("NORMAL_INI", i.ININame));
			using (VisualStyleFile file = MSStylesFile.ToFile(infos[0]))
			{
				// The section survives, but its only property named a missing bitmap and was
				// dropped, so the count is 0.
				Assert.Equal(0, file.Sections["COMBOBOX.DROPDOWNBUTTON"].Count);
				// Blue\PushButton.bmp is stored under the resource name BLUE_PUSHBUTTON_BMP;
				// Blue\Missing.bmp has no resource and is not stored.
				Assert.Equal(new[] { "BLUE_PUSHBUTTON_BMP" }, file.Images.Names.Cast<string>());
			}
			var missing = new VisualStyleInfo(path) { ININame = "MISSING_INI" };
			Assert.Equal("Missing resource MISSING_INI", Assert.Throws<InvalidDataException>(() => MSStylesFile.ToFile(missing)).Message);
		}

		// Schema 1.0 text keeps the sections of Schema10 classes under upper-case names and turns an
		// ImageFile path into its BITMAP resource, kept as PNG with its alpha; schema 2.0 records are
		// named from the CMAP classes, the Schema20 parts and the property ids, and state records and
		// classes outside Schema10 are skipped.
		[Fact]
		public void SectionsAndPropertiesTakeTheSchemaNames()
		{
			VisualStyleInfo xp = MSStylesFile.GetThemeInfo(Write("xp.msstyles", Schema10Theme()))[0];
			using (VisualStyleFile file = MSStylesFile.ToFile(xp))
			{
				// Explorer::ListView and TaskBand are dropped. GLOBALS precedes SYSMETRICS
				// although the INI lists SysMetrics first.
				Assert.Equal(new[] { "GLOBALS", "SYSMETRICS", "BUTTON.PUSHBUTTON", "COMBOBOX.DROPDOWNBUTTON", "LISTBOX" },
					file.Sections.Names.Cast<string>());
				Assert.Equal("8, 8, 9, 9", file.Sections["BUTTON.PUSHBUTTON"]["SIZINGMARGINS"]);
				// The trailing "; the face" comment is stripped before the path is turned into the
				// resource name.
				Assert.Equal("BLUE_PUSHBUTTON_BMP", file.Sections["BUTTON.PUSHBUTTON"]["IMAGEFILE"]);
				using (var image = (Bitmap)TelsaNex.VisualStyles.Convert.ToImage(file.Images["BLUE_PUSHBUTTON_BMP"]))
					Assert.Equal(new[] { 0x80FF0000, 0xFF0000FF }, new[] { image.GetPixel(0, 0), image.GetPixel(1, 0) }.Select(c => (uint)c.ToArgb()));
			}

			byte[] png;
			using (var bitmap = new Bitmap(1, 1))
			using (var stream = new MemoryStream())
			{
				bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
				png = stream.ToArray();
			}
			// The arguments are property id, type, class index, part, state and data. The class
			// index counts into the CMAP list from 0 (globals), so 1 is sysmetrics, 2 SCROLLBAR, 3
			// TAB and 4 Explorer::TreeView.
			byte[] variant = new[] {
				Record(1616, 204, 1, 0, 0, 0xD8E9EC),          // SYSMETRICS BTNFACE
				Record(2401, 202, 2, 1, 0, 4),                 // SCROLLBAR.ARROWBTN IMAGECOUNT
				Record(3001, 206, 2, 1, 0, 7),                 // SCROLLBAR.ARROWBTN IMAGEFILE, IMAGE 7
				Record(3601, 205, 2, 2, 0, 1, 2, 3, 4),        // SCROLLBAR.THUMBBTNHORZ SIZINGMARGINS
				Record(3803, 204, 3, 5, 0, 0xFF),              // TAB.TOPTABITEM TEXTCOLOR
				Record(3803, 204, 3, 5, 2, 0xFF00),            // a state: skipped
				Record(3803, 204, 4, 0, 0, 0xFF00) }           // Explorer::TreeView: skipped
				.SelectMany(r => r).ToArray();
			// CMAP holds the class names as UTF-16, each ending in a zero char. The VARIANT
			// resource's name, NORMAL, becomes the colour scheme.
			string vista = Write("vista.msstyles", Pe(
				("CMAP", "CMAP", System.Text.Encoding.Unicode.GetBytes("globals\0sysmetrics\0SCROLLBAR\0TAB\0Explorer::TreeView\0")),
				("VARIANT", "NORMAL", variant), ("IMAGE", "7", png)));
			VisualStyleInfo info = MSStylesFile.GetThemeInfo(vista).Single();
			Assert.Equal("NORMAL", info.ColorScheme);
			using (VisualStyleFile file = MSStylesFile.ToFile(info))
			{
				// GLOBALS is listed although no record uses class 0.
				Assert.Equal(new[] { "GLOBALS", "SYSMETRICS", "SCROLLBAR.ARROWBTN", "SCROLLBAR.THUMBBTNHORZ", "TAB.TOPTABITEM" },
					file.Sections.Names.Cast<string>());
				// The colour value is read low byte first: 0xD8E9EC gives EC, E9, D8, that is 236,
				// 233, 216. Likewise 0xFF gives "255, 0, 0" below.
				Assert.Equal("236, 233, 216", file.Sections["SYSMETRICS"]["BTNFACE"]);
				Assert.Equal("4", file.Sections["SCROLLBAR.ARROWBTN"]["IMAGECOUNT"]);
				Assert.Equal("7", file.Sections["SCROLLBAR.ARROWBTN"]["IMAGEFILE"]);
				// IMAGEFILE holds the image id 7, and the PNG bytes are stored under that name as
				// unchanged Base64.
				Assert.Equal(System.Convert.ToBase64String(png), file.Images["7"]);
				Assert.Equal("1, 2, 3, 4", file.Sections["SCROLLBAR.THUMBBTNHORZ"]["SIZINGMARGINS"]);
				Assert.Equal("255, 0, 0", file.Sections["TAB.TOPTABITEM"]["TEXTCOLOR"]);
			}
		}
	}
}
