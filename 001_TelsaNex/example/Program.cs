/*
 * A small form with a few controls and a VisualStyler that skins it from the sample skin (the first
 * .vssf file beside the program, or the file named on the command line). Without a licence key the
 * component refuses with its LicenseException: the program prints it and shows the form unskinned.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TelsaNex.VisualStyler;

namespace Example
{
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			string skinFile = args.Length > 0 ? args[0] : Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.vssf").FirstOrDefault();
			Application.Run(new MainForm(skinFile));
		}
	}

	sealed class MainForm : Form
	{
		private readonly IContainer components = new Container();

		public MainForm(string skinFile)
		{
			Text = "VisualStyler example";
			ClientSize = new Size(320, 240);

			ToolStrip toolStrip = new ToolStrip(new ToolStripButton("New"), new ToolStripButton("Open"));
			Button button = new Button { Text = "Button", Location = new Point(12, 40) };
			CheckBox checkBox = new CheckBox { Text = "Check box", Location = new Point(12, 75), Checked = true };
			RadioButton radioButton = new RadioButton { Text = "Radio button", Location = new Point(12, 100) };
			TextBox textBox = new TextBox { Text = "Text box", Location = new Point(12, 130), Width = 140 };
			ListBox listBox = new ListBox { Location = new Point(170, 40), Size = new Size(130, 110) };
			listBox.Items.AddRange(new object[] { "One", "Two", "Three" });
			Controls.AddRange(new Control[] { toolStrip, button, checkBox, radioButton, textBox, listBox });

			VisualStyler visualStyler = new VisualStyler(components);
			visualStyler.ShadowStyle = ShadowStyle.Medium;
			visualStyler.ToolStripStyle = ToolStripRenderStyle.Professional;
			try
			{
				visualStyler.SkinFile = skinFile;
			}
			catch (LicenseException ex)
			{
				Console.WriteLine("Not skinned: {0} ({1})", ex.GetType().Name, ex.Message);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				components.Dispose();
			base.Dispose(disposing);
		}
	}
}
