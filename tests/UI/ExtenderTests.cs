using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TelsaNex.Drawing;
using TelsaNex.UI;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyler;
using TelsaNex.VisualStyles;
using Xunit;
using Gdi = TelsaNex.Drawing.Interop.NativeMethods;

namespace Tests.UI
{
	public class ExtenderTests
	{
		class MyButton : Button { }

		// The sample skin that ships with the library lands beside the test assembly.
		static string SampleSkin => Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.vssf").First();

		static IExtenderControl Extender(SkinContext context, Control control)
		{
			var provider = (WindowHookProvider)typeof(SkinContext).GetField("_hookProvider", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(context);
			return provider.Windows[control.Handle] as IExtenderControl;
		}

		// Behind the licence check: each control of the form gets its extender with the skin's renderer as
		// its window target, a paint message reaches the renderer and lands in the target DC through GDISurface,
		// and removing the skin detaches them while the controls keep working.
		[Fact]
		public void ControlsGetTheirExtendersPaintThroughTheRendererAndWorkAfterRemoval()
		{
			using (Form form = new Form())
			{
				var tabs = new TabControl();
				tabs.TabPages.Add("one");
				var list = new ListBox();
				list.Items.AddRange(new object[] { "a", "b" });
				var combo = new ComboBox();
				combo.Items.AddRange(new object[] { "a", "b" });
				var button = new Button { Text = "OK" };
				var check = new CheckBox();
				var progress = new ProgressBar();
				Control[] controls = { button, check, new RadioButton(), new Label(), new TextBox(), list, combo, new ListView(),
					new TreeView(), tabs, new ToolStrip(), new StatusBar(), new HScrollBar(), new VScrollBar(), new Panel(), progress };
				form.Controls.AddRange(controls);
				form.Show();

				SkinContext context = SkinManager.CreateContext(SkinMode.Automatic);
				try
				{
					using (Stream stream = File.OpenRead(SampleSkin))
						context.LoadSkin(stream);
					context.Refresh(SkinContext.RefreshAction.All);

					foreach (Control control in controls.Prepend(form))
					{
						var extender = Extender(context, control);
						Assert.True(extender != null && extender.IsExtended, control.GetType().Name);
						Assert.Same(context.Renderer, extender.Renderer);
						Assert.Same(extender, control.WindowTarget);
					}

					// The stand-in learns the button's size from SetWindowPos; the DC holds a magenta bitmap.
					NativeMethods.SetWindowPos(button.Handle, IntPtr.Zero, 0, 0, 40, 20, 0);
					IntPtr dc = Gdi.CreateCompatibleDC(IntPtr.Zero), hbitmap;
					using (Bitmap blank = new Bitmap(40, 20))
					{
						using (Graphics g = Graphics.FromImage(blank))
							g.Clear(Color.Magenta);
						hbitmap = blank.GetHbitmap();
					}
					NativeMethods.SelectObject(dc, hbitmap);
					Message paint = Message.Create(button.Handle, NativeMethods.WM_PRINTCLIENT, dc, IntPtr.Zero);
					button.WindowTarget.OnMessage(ref paint);
					using (Bitmap painted = Image.FromHbitmap(hbitmap))
					{
						var pixels = Enumerable.Range(0, 40 * 20).Select(i => painted.GetPixel(i % 40, i / 40).ToArgb()).Distinct().ToArray();
						Assert.DoesNotContain(Color.Magenta.ToArgb(), pixels);
						Assert.True(pixels.Length > 1);
					}
					Gdi.DeleteDC(dc);
					NativeMethods.DeleteObject(hbitmap);

					// A size request with wParam zero carries a single rectangle, answered with zero.
					IntPtr rect = Marshal.AllocHGlobal(16);
					Message calc = Message.Create(progress.Handle, NativeMethods.WM_NCCALCSIZE, IntPtr.Zero, rect);
					progress.WindowTarget.OnMessage(ref calc);
					Marshal.FreeHGlobal(rect);
					Assert.Equal(IntPtr.Zero, calc.Result);

					// Drawing the caption leaves the caption part's margins as the skin gives them.
					var formRenderer = (IFormRenderer)context.Renderer;
					Margins margins = formRenderer.SmallCaptionMargins;
					GDISurface surface = ((IRendererContext)context.Renderer).GetSurface(new Size(200, 20));
					formRenderer.DrawCaptionText(surface, new RectangleX(0, 0, 200, 20), new RectangleX(0, 0, 200, 20), FormPart.Caption, "Form", FormStates.Active);
					Assert.NotEqual(Margins.Empty, margins);
					Assert.Equal(margins, formRenderer.SmallCaptionMargins);

					context.RemoveApplicationSkin(false);
					foreach (Control control in controls.Prepend(form))
						Assert.False(Extender(context, control) != null || control.WindowTarget is WinFormsExtenderControl, control.GetType().Name);

					button.Text = "Done";
					check.Checked = true;
					list.SelectedIndex = 1;
					combo.SelectedIndex = 1;
					Assert.Equal("Done", button.Text);
					Assert.True(check.Checked);
					Assert.Equal("b", list.SelectedItem);
					Assert.Equal("b", combo.Text);
				}
				finally
				{
					SkinManager.ShutdownContext();
				}
			}
		}

		// Which controls the factories skip: a derived control takes its base's extender, a vendor prefix or an
		// excluded name wins over it while a registered vendor name is skinned, forms and picture boxes get no control extender, a C1 form keeps scroll bars
		// unskinned, and native windows are matched by class and button style.
		[Fact]
		public void TheFactoriesSkipExcludedAndUnhandledControls()
		{
			Assert.Equal(ExtenderType.Button, WinFormsExtenderFactory.GetExtenderType(typeof(MyButton)));
			Assert.Equal(ExtenderType.None, WinFormsExtenderFactory.GetExtenderType(typeof(Xceed.Grid.GridControl)));
			Assert.IsType<GenericTextBoxExtender>(WinFormsExtenderFactory.CreateControlExtender(new C1.Win.C1Input.C1TextBox()));
			Assert.Null(WinFormsExtenderFactory.CreateControlExtender(new PictureBox()));
			using (Form form = new Form())
				Assert.Null(WinFormsExtenderFactory.CreateControlExtender(form));

			WinFormsExtenderFactory.RegisterExcludedTypeName(typeof(MyButton).FullName);
			Assert.Equal(ExtenderType.None, WinFormsExtenderFactory.GetExtenderType(typeof(MyButton)));
			Assert.Equal(ExtenderType.Button, WinFormsExtenderFactory.GetExtenderType(typeof(Button)));

			using (Form c1 = new C1.Win.C1Form())
				Assert.Null(WinFormsExtenderFactory.CreateFormExtender(c1, WindowStyles.Empty));
			Assert.Null(WinFormsExtenderFactory.CreateControlExtender(new VScrollBar()));
			Assert.False(WinFormsExtenderFactory.IsExcludedTypeName("C1Other"));
			Assert.IsType<VScrollBarExtender>(WinFormsExtenderFactory.CreateControlExtender(new VScrollBar()));

			WindowStyles Style(int style) => new WindowStyles((IntPtr)style, IntPtr.Zero);
			Assert.IsType<Button32Extender>(Win32ExtenderFactory.CreateControlExtender((IntPtr)1, "Button", Style(0)));
			Assert.IsType<CheckBox32Extender>(Win32ExtenderFactory.CreateControlExtender((IntPtr)1, "Button", Style(3)));
			Assert.IsType<RadioButton32Extender>(Win32ExtenderFactory.CreateControlExtender((IntPtr)1, "Button", Style(9)));
			Assert.IsType<GroupBox32Extender>(Win32ExtenderFactory.CreateControlExtender((IntPtr)1, "Button", Style(7)));
			Assert.Null(Win32ExtenderFactory.CreateControlExtender((IntPtr)1, "ScrollBar", Style(0)));
			Assert.Null(Win32ExtenderFactory.CreateControlExtender((IntPtr)1, "NoSuchClass", Style(0)));
		}

		// Layouts and hit-testing: a scroll bar's arrows sit at its ends with the thumb between, dragging the thumb
		// is kept in the track and its far end gives the last position; a combo box's button takes its right side.
		[Fact]
		public void LayoutsPlaceThePartsThatHitTestingFinds()
		{
			var bar = new HScrollBarLayout { ArrowSize = 17 };
			bar.PerformLayout(new RectangleX(0, 0, 200, 17));
			bar.SetScrollInfo(0, 100, 50, 10);
			Assert.Equal(new RectangleX(0, 0, 17, 17), bar.UpLeftArrow);
			Assert.Equal(new RectangleX(183, 0, 200, 17), bar.DownRightArrow);
			Assert.Equal(ScrollBarHitCode.UpLeftArrow, bar.HitTest(new PointX(5, 5)));
			Assert.Equal(ScrollBarHitCode.DownRightArrow, bar.HitTest(new PointX(195, 5)));
			Assert.Equal(ScrollBarHitCode.Thumb, bar.HitTest(new PointX(bar.Thumb.Left + 1, 5)));
			Assert.Equal(ScrollBarHitCode.UpLeftTrack, bar.HitTest(new PointX(bar.Thumb.Left - 1, 5)));
			Assert.Equal(ScrollBarHitCode.DownRightTrack, bar.HitTest(new PointX(bar.Thumb.Right + 1, 5)));
			Assert.Equal(ScrollBarHitCode.NoWhere, bar.HitTest(new PointX(5, 30)));
			bar.ScrollThumb(new PointX(1000, 0));
			Assert.True(bar.IsMaximumPos);
			Assert.Equal(91, bar.ThumbPosition);
			bar.ScrollThumb(new PointX(-5, 0));
			Assert.True(bar.IsMinimumPos);
			Assert.Equal(0, bar.ThumbPosition);

			// A range in the hundred millions: the thumb keeps its proportional width and place.
			var wide = new HScrollBarControlLayout { ArrowSize = 17 };
			wide.PerformLayout(new RectangleX(0, 0, 200, 17));
			wide.SetScrollInfo(0, 100000000, 50000000, 20000000);
			Assert.Equal(new RectangleX(100, 0, 133, 17), wide.Thumb);

			var combo = new ComboBoxLayout { BorderSize = 2, ButtonWidth = 17 };
			combo.PerformLayout(new RectangleX(0, 0, 120, 21));
			Assert.Equal(new RectangleX(103, 0, 120, 21), combo.Button);
			Assert.Equal(new RectangleX(2, 2, 101, 19), combo.ClientRectangle);
			Assert.Equal(ComboBoxHitCode.Button, combo.HitTest(new PointX(110, 10)));
			Assert.Equal(ComboBoxHitCode.ComboBox, combo.HitTest(new PointX(50, 10)));
		}
	}
}

namespace Xceed.Grid { class GridControl : System.Windows.Forms.Panel { } }
namespace C1.Win { class C1Form : System.Windows.Forms.Form { } }
namespace C1.Win.C1Input { class C1TextBox : System.Windows.Forms.TextBox { } }
