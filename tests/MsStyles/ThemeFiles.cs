using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace Tests.MsStyles
{
	// Writes the small .msstyles files the tests read: a PE32 DLL whose one section, .rsrc, holds the
	// given resources (type, name, data) in the type / name / language tree that Windows uses. Names
	// made of digits are written as ids, others as directory strings.
	static class ThemeFiles
	{
		public static byte[] Pe(params (string Type, string Name, byte[] Data)[] resources)
		{
			bool IsId(string name) => name.All(char.IsDigit);
			string[] types = resources.Select(r => r.Type).Distinct().ToArray();
			string[] names = resources.SelectMany(r => new[] { r.Type, r.Name }).Where(n => !IsId(n)).Distinct().ToArray();
			// Layout: root, type directories, then per resource a language directory with its data
			// entry (40 bytes), the name strings, the data.
			var typeDir = new Dictionary<string, int>();
			int pos = 16 + 8 * types.Length;
			foreach (string type in types) { typeDir[type] = pos; pos += 16 + 8 * resources.Count(r => r.Type == type); }
			int langDirs = pos;
			pos += 40 * resources.Length;
			var text = new Dictionary<string, int>();
			foreach (string name in names) { text[name] = pos; pos += 2 + 2 * name.Length; }
			int[] data = new int[resources.Length];
			pos = (pos + 7) & ~7;
			for (int i = 0; i < resources.Length; i++) { data[i] = pos; pos += (resources[i].Data.Length + 7) & ~7; }

			byte[] rsrc = new byte[pos];
			void Put(int at, int value) => BitConverter.GetBytes(value).CopyTo(rsrc, at);
			int Name(string name) => IsId(name) ? int.Parse(name) : unchecked((int)0x80000000) | text[name];
			void Directory(int at, IList<(string Name, int Target)> entries)
			{
				Put(at + 12, entries.Count(e => !IsId(e.Name)) | entries.Count(e => IsId(e.Name)) << 16);
				var ordered = entries.OrderBy(e => IsId(e.Name)).ToList();
				for (int i = 0; i < ordered.Count; i++) { Put(at + 16 + 8 * i, Name(ordered[i].Name)); Put(at + 20 + 8 * i, ordered[i].Target); }
			}
			Directory(0, types.Select(t => (t, unchecked((int)0x80000000) | typeDir[t])).ToList());
			foreach (string type in types)
				Directory(typeDir[type], Enumerable.Range(0, resources.Length).Where(i => resources[i].Type == type)
					.Select(i => (resources[i].Name, unchecked((int)0x80000000) | (langDirs + 40 * i))).ToList());
			for (int i = 0; i < resources.Length; i++)
			{
				Directory(langDirs + 40 * i, new[] { ("1033", langDirs + 40 * i + 24) });
				Put(langDirs + 40 * i + 24, 0x1000 + data[i]);
				Put(langDirs + 40 * i + 28, resources[i].Data.Length);
				resources[i].Data.CopyTo(rsrc, data[i]);
			}
			foreach (string name in names)
			{
				rsrc[text[name]] = (byte)name.Length;
				Encoding.Unicode.GetBytes(name).CopyTo(rsrc, text[name] + 2);
			}

			// DOS header, PE signature, file header (i386 DLL, one section), PE32 optional header with
			// 16 data directories (the resource one set), and the .rsrc section at file offset 0x200.
			byte[] pe = new byte[0x200 + ((rsrc.Length + 0x1FF) & ~0x1FF)];
			void Set(int at, int value) => BitConverter.GetBytes(value).CopyTo(pe, at);
			pe[0] = (byte)'M'; pe[1] = (byte)'Z';
			Set(0x3C, 0x40);
			Set(0x40, 0x4550);
			Set(0x44, 0x14C | 1 << 16);
			Set(0x54, 0xE0 | 0x2102 << 16);
			Set(0x58, 0x10B);
			Set(0x58 + 92, 16);
			Set(0x58 + 96 + 16, 0x1000);
			Set(0x58 + 96 + 20, rsrc.Length);
			Encoding.ASCII.GetBytes(".rsrc").CopyTo(pe, 0x138);
			Set(0x138 + 8, rsrc.Length);
			Set(0x138 + 12, 0x1000);
			Set(0x138 + 16, pe.Length - 0x200);
			Set(0x138 + 20, 0x200);
			rsrc.CopyTo(pe, 0x200);
			return pe;
		}

		// UTF-16 text with a byte order mark, as theme INI resources are stored.
		public static byte[] Text(string text) => Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes(text)).ToArray();

		// A bottom-up 32 bpp DIB, one row: the given ARGB pixels.
		public static byte[] Dib32(params int[] argb)
		{
			byte[] dib = new byte[40 + 4 * argb.Length];
			BitConverter.GetBytes(40).CopyTo(dib, 0);
			BitConverter.GetBytes(argb.Length).CopyTo(dib, 4);
			BitConverter.GetBytes(1).CopyTo(dib, 8);
			BitConverter.GetBytes((short)1).CopyTo(dib, 12);
			BitConverter.GetBytes((short)32).CopyTo(dib, 14);
			for (int i = 0; i < argb.Length; i++) BitConverter.GetBytes(argb[i]).CopyTo(dib, 40 + 4 * i);
			return dib;
		}

		// An XP (schema 1.0) theme: schemes NormalColor and Metallic in normal and large fonts, all
		// from NORMAL_INI, and a Missing file whose INI resource is absent.
		public static byte[] Schema10Theme() => Pe(
			("TEXTFILE", "THEMES_INI", Text("[Documentation]\r\nAuthor = Tests\r\n" +
				"[File.Normal]\r\nColorSchemes = NormalColor, Metallic\r\nSizes = NormalSize, LargeFonts\r\n" +
				"[File.Missing]\r\nColorSchemes = Olive\r\nSizes = NormalSize\r\n")),
			("TEXTFILE", "NORMAL_INI", Text("[SysMetrics]\r\nBtnFace = 236 233 216\r\nActiveCaption = 0 84 227\r\n" +
				"[Globals]\r\nEdgeFillColor = 236 233 216\r\n" +
				"[Button.PushButton]\r\nImageFile = Blue\\PushButton.bmp ; the face\r\nImageCount = 5\r\nSizingMargins = 8, 8, 9, 9\r\n" +
				"[ComboBox.DropDownButton]\r\nImageFile = Blue\\Missing.bmp\r\n" +
				"[ListBox]\r\nBorderColor = 127 157 185\r\n" +
				"[Explorer::ListView]\r\nTextColor = 1 2 3\r\n[TaskBand]\r\nTextColor = 1 2 3\r\n")),
			("2", "BLUE_PUSHBUTTON_BMP", Dib32(unchecked((int)0x80FF0000), unchecked((int)0xFF0000FF))));

		// One binary VARIANT record: a 32-byte header, then the data padded to 8 bytes.
		public static byte[] Record(int property, int type, int classIndex, int part, int state, params int[] data)
		{
			byte[] record = new byte[32 + ((data.Length * 4 + 7) & ~7)];
			int[] header = { property, type, classIndex, part, state, 0, 0, data.Length * 4 };
			Buffer.BlockCopy(header, 0, record, 0, 32);
			Buffer.BlockCopy(data, 0, record, 32, data.Length * 4);
			return record;
		}

		public static T Field<T>(object target, string name) =>
			(T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);

		public static void Click(Form form, string button) => Field<Button>(form, button).PerformClick();
	}

	// Answers the modal dialogs opened on the test's thread through Mono's own dialog forms: a file
	// dialog gets FileName typed into its name box and Open pressed, a message box is recorded and
	// closed (with any file dialog under it), and each other modal form is handed once to OnForm.
	// Each answer is posted, so the timer keeps ticking while it runs.
	sealed class DialogDriver : IDisposable
	{
		const BindingFlags Instance = BindingFlags.NonPublic | BindingFlags.Instance;
		readonly Timer _timer = new Timer { Interval = 50 };
		readonly HashSet<Form> _seen = new HashSet<Form>();
		public string FileName;
		public Action<Form> OnForm;
		public readonly List<string> Messages = new List<string>();

		public DialogDriver()
		{
			_timer.Tick += (sender, e) =>
			{
				Form[] forms;
				try { forms = Application.OpenForms.Cast<Form>().Where(f => !f.InvokeRequired).ToArray(); }
				catch (InvalidOperationException) { return; } // another test's thread opened or closed a form
				Form[] boxes = forms.Where(f => f.GetType().GetField("msgbox_text", Instance) != null).ToArray();
				foreach (Form box in boxes)
				{
					Messages.Add((string)box.GetType().GetField("msgbox_text", Instance).GetValue(box));
					box.Close();
				}
				foreach (Form form in forms.Except(boxes))
				{
					var all = Descendants(form).ToList();
					ComboBox name = all.OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
					Button open = all.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == "Open");
					if (name != null && open != null && boxes.Length > 0) form.Close();
					else if (name != null && open != null && _seen.Add(form))
					{
						string file = FileName;
						form.BeginInvoke((Action)(() =>
						{
							// The folder first: the dialog checks that the folder it shows exists.
							name.Text = Path.GetDirectoryName(file);
							open.PerformClick();
							name.Text = file;
							open.PerformClick();
						}));
					}
					else if (form.Modal && _seen.Add(form)) OnForm?.Invoke(form);
				}
			};
			_timer.Start();
		}

		static IEnumerable<Control> Descendants(Control control) =>
			control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));

		public void Dispose() => _timer.Dispose();
	}
}
