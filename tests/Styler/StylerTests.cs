/*
 * Xunit tests of the VisualStyler component and of LicenseValidator. The licence state is a
 * process-wide set of flags read from LicenseValidator.State, and the tests check single bits by
 * masking with Requested and Validated. Extender reaches the private hook provider by reflection
 * to find the extender registered for a control's window handle. The example program is run under
 * mono as a separate process to see how it behaves without a key.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TelsaNex.Licensing;
using TelsaNex.UI;
using TelsaNex.VisualStyler;
using TelsaNex.VisualStyler.Protection;
using Xunit;

namespace Tests.Styler
{
	public class StylerTests
	{
		/// <summary>
		/// Cast to uint so that they can be ANDed with LicenseValidator.State.
		/// </summary>
		const uint Requested = (uint)LicenseValidator.LicenseState.Requested;
		const uint Validated = (uint)LicenseValidator.LicenseState.Validated;

		// The sample skin that ships with the library lands beside the test assembly.
		static string SampleSkin => Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.vssf").First();

		/// <summary>
		/// Depends on the private field name "_hookProvider"; if it is renamed, GetField returns
		/// null and this helper throws. Reading Handle creates the window if it does not exist yet,
		/// and "as" gives null for an entry that is no extender.
		/// </summary>
		static IExtenderControl Extender(SkinContext context, Control control)
		{
			var provider = (WindowHookProvider)typeof(SkinContext).GetField("_hookProvider", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(context);
			return provider.Windows[control.Handle] as IExtenderControl;
		}

		// The example, started without a key, reports the refusal and keeps its form open.
		[Fact]
		public void ExampleWithoutAKeyOpensItsFormUnskinned()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			var info = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "Example.exe") + "\"")
			{ UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = dir };
			using (Process process = Process.Start(info))
			{
				// The first output line must be exactly this refusal text.
				Assert.Equal("Not skinned: LicenseException ()", process.StandardOutput.ReadLine());
				// A false result means the process is still running after 3 seconds, so its form
				// stayed open; Kill stops it so it does not outlive the test.
				Assert.False(process.WaitForExit(3000));
				process.Kill();
			}
		}

		// Behind the licence check: in Automatic mode the component's own path skins the shown form and
		// its controls, the settings reach them and the tags pick which controls are skinned; in Manual mode
		// ApplySkin and RemoveSkin do it. Disposing the component removes the skin.
		[Theory]
		[InlineData(SkinMode.Automatic)]
		[InlineData(SkinMode.Manual)]
		public void BehindTheLicenceCheckTheComponentSkinsTheFormAndItsControls(SkinMode mode)
		{
			using (Form form = new Form())
			using (var styler = new VisualStyler { SkinMode = mode, ToolStripStyle = ToolStripRenderStyle.Professional })
			{
				Button button = new Button();
				CheckBox check = new CheckBox();
				TextBox text = new TextBox();
				ListBox list = new ListBox();
				ToolStrip strip = new ToolStrip();
				Control[] controls = { form, button, check, text, list, strip };
				// The form is the first element and cannot be added to itself, hence Skip(1).
				form.Controls.AddRange(controls.Skip(1).ToArray());
				form.Show();
				// Kept so the test can check that Dispose puts the strip's own renderer back.
				ToolStripRenderer ownRenderer = strip.Renderer;
				bool Skinned(Control control) => control.WindowTarget is IExtenderControl extender && extender.IsExtended;

				// Setting SkinFile directly throws and leaves no current context.
				Assert.Throws<LicenseException>(() => styler.SkinFile = SampleSkin);
				Assert.Null(SkinManager.CurrentContext);

				styler.ApplySkinFile();
				SkinContext context = SkinManager.CurrentContext;
				Assert.NotNull(context.Skin);
				if (mode == SkinMode.Manual)
				{
					// In Manual mode nothing is skinned until ApplySkin(form), which then covers
					// the form's child controls as well.
					Assert.DoesNotContain(controls, Skinned);
					styler.ApplySkin(form);
				}
				foreach (Control control in controls)
				{
					Assert.True(Skinned(control), control.GetType().Name);
					Assert.Same(context.Renderer, Extender(context, control).Renderer);
				}
				Assert.Same(((IToolStripRenderer)context.Renderer).ToolStripRenderer, strip.Renderer);
				// ToolStripStyle Professional is reflected in the renderer type handed to the
				// strip.
				Assert.IsAssignableFrom<ToolStripProfessionalRenderer>(strip.Renderer);

				if (mode == SkinMode.Manual)
				{
					styler.RemoveSkin(form);
					Assert.DoesNotContain(controls, Skinned);
				}
				else
				{
					styler.ShadowStyle = ShadowStyle.None;
					Assert.False(((IShadowWindow)Extender(context, form)).Shadow.Enabled);
					button.Tag = VisualStyler.DefaultExcludeSkinTag;
					check.Tag = VisualStyler.DefaultIncludeSkinTag;
					styler.TargetControls = TargetControls.Forms;
					// Settings changed while skinned take effect at once: with
					// TargetControls.Forms the form stays skinned, the exclude-tagged button is
					// dropped and the include-tagged check box stays, giving true, false, true,
					// false, false.
					Assert.Equal(new[] { true, false, true, false, false }, controls.Take(5).Select(Skinned));
				}

				// Disposing ends the current context, unskins every control and restores the
				// strip's renderer.
				styler.Dispose();
				Assert.Null(SkinManager.CurrentContext);
				Assert.DoesNotContain(controls, Skinned);
				Assert.Same(ownRenderer, strip.Renderer);
			}
		}

		[Fact]
		public void AnEmptyOrWrongKeyIsRefused()
		{
			LicenseException refused = Assert.Throws<LicenseException>(() => LicenseValidator.Validate(typeof(VisualStyler), null, false, ""));
			Assert.Equal(global::A.L.A(1885), refused.Message);

			// A non-empty wrong key does not throw; it returns a result with a null LicenseKey and
			// leaves Validated unset.
			Assert.Null(LicenseValidator.Validate(typeof(VisualStyler), null, false, "not a key").LicenseKey);
			Assert.NotEqual(Validated, LicenseValidator.State & Validated);
		}

		// Licence rules behind the check.
		[Fact]
		public void AMissingKeyThrowsBeforeAnyStateChanges()
		{
			// Null and empty keys throw before State is touched, so it must match this snapshot.
			uint before = LicenseValidator.State;
			foreach (string key in new[] { null, "" })
				Assert.Throws<LicenseException>(() => LicenseValidator.Validate(typeof(VisualStyler), null, false, key));
			Assert.Equal(before, LicenseValidator.State);
		}

		[Fact]
		public void AWrongKeyIsNeitherValidNorLive()
		{
			// A licence built from this key text is not valid for VisualStyler, counts as expired,
			// and is neither a trial nor an evaluation licence.
			using (ProductLicense license = new ProductLicense("AAAAAAAAAAA=", 1))
			{
				Assert.False(global::A.LicenseHelper.IsLicensedFor(license, typeof(VisualStyler)));
				Assert.True(global::A.LicenseHelper.IsExpiredLicense(license));
				Assert.False(global::A.LicenseHelper.IsTrialLicense(license) || global::A.LicenseHelper.IsEvaluationLicense(license));
			}
		}

		[Fact]
		public void StateFlagsAreOnlyEverAdded()
		{
			uint previous = LicenseValidator.State;
			foreach (string key in new[] { "first wrong key", "", "second wrong key" })
			{
				try { LicenseValidator.Validate(typeof(VisualStyler), null, false, key); }
				catch (LicenseException) { }
				// State & previous == previous means every bit set earlier is still set, including
				// after the empty key throws and is caught.
				Assert.Equal(previous, LicenseValidator.State & previous);
				previous = LicenseValidator.State;
			}
			Assert.Equal(Requested, previous & Requested);
			Assert.NotEqual(Validated, previous & Validated);
		}
	}
}
