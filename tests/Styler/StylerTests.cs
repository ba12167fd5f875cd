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
		const uint Requested = (uint)LicenseValidator.LicenseState.Requested;
		const uint Validated = (uint)LicenseValidator.LicenseState.Validated;

		// The sample skin that ships with the library lands beside the test assembly.
		static string SampleSkin => Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.vssf").First();

		static IExtenderControl Extender(SkinContext context, Control control)
		{
			var provider = (WindowHookProvider)typeof(SkinContext).GetField("_hookProvider", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(context);
			return provider.Windows[control.Handle] as IExtenderControl;
		}

		// Job 1: the example, started without a key, reports the refusal and keeps its form open.
		[Fact]
		public void ExampleWithoutAKeyOpensItsFormUnskinned()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			var info = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "Example.exe") + "\"")
			{ UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = dir };
			using (Process process = Process.Start(info))
			{
				Assert.Equal("Not skinned: LicenseException ()", process.StandardOutput.ReadLine());
				Assert.False(process.WaitForExit(3000));
				process.Kill();
			}
		}

		// Job 2, behind the licence check: the context the component creates skins the form's controls from
		// the sample skin, follows the settings the component hands it, and removing the skin restores them.
		[Fact]
		public void BehindTheLicenceCheckControlsAreSkinnedFollowTheSettingsAndAreRestored()
		{
			using (Form form = new Form())
			{
				Button button = new Button();
				CheckBox check = new CheckBox();
				TextBox text = new TextBox();
				ToolStrip strip = new ToolStrip();
				form.Controls.AddRange(new Control[] { button, check, text, strip });
				form.Show();
				ToolStripRenderer ownRenderer = strip.Renderer;

				SkinContext context = SkinManager.CreateContext(SkinMode.Automatic);
				try
				{
					context.HostForm = form;
					using (Stream stream = File.OpenRead(SampleSkin))
						context.LoadSkin(stream);
					context.Refresh(SkinContext.RefreshAction.All);
					context.ApplySkin(form);

					Assert.NotNull(context.Skin);
					foreach (Control control in new Control[] { form, button, check, text, strip })
					{
						Assert.True(Extender(context, control).IsExtended);
						Assert.Same(context.Renderer, Extender(context, control).Renderer);
					}

					context.ToolStripStyle = ToolStripRenderStyle.Professional;
					context.Refresh(SkinContext.RefreshAction.ToolStrips);
					Assert.Same(((IToolStripRenderer)context.Renderer).ToolStripRenderer, strip.Renderer);
					Assert.True(((ToolStripProfessionalRenderer)strip.Renderer).RoundedEdges);

					context.ShadowStyle = ShadowStyle.None;
					context.Refresh(SkinContext.RefreshAction.Shadow);
					Assert.False(((IShadowWindow)Extender(context, form)).Shadow.Enabled);

					context.TargetControls = TargetControls.Forms;
					button.Tag = VisualStyler.DefaultExcludeSkinTag;
					check.Tag = VisualStyler.DefaultIncludeSkinTag;
					context.Refresh(SkinContext.RefreshAction.Controls);
					Assert.True(Extender(context, form).IsExtended);
					Assert.True(Extender(context, check).IsExtended);
					Assert.False(Extender(context, text).IsExtended);
					Assert.False(Extender(context, button).IsExtended);

					context.RemoveApplicationSkin(false);
					Assert.Null(Extender(context, check));
					Assert.Same(ownRenderer, strip.Renderer);
				}
				finally
				{
					SkinManager.ShutdownContext();
				}
			}
		}

		// Job 3.
		[Fact]
		public void AnEmptyOrWrongKeyIsRefused()
		{
			LicenseException refused = Assert.Throws<LicenseException>(() => LicenseValidator.Validate(typeof(VisualStyler), null, false, ""));
			Assert.Equal(global::A.L.A(1885), refused.Message);

			Assert.Null(LicenseValidator.Validate(typeof(VisualStyler), null, false, "not a key").LicenseKey);
			Assert.NotEqual(Validated, LicenseValidator.State & Validated);
		}

		// Licence rules behind the check.
		[Fact]
		public void AMissingKeyThrowsBeforeAnyStateChanges()
		{
			uint before = LicenseValidator.State;
			foreach (string key in new[] { null, "" })
				Assert.Throws<LicenseException>(() => LicenseValidator.Validate(typeof(VisualStyler), null, false, key));
			Assert.Equal(before, LicenseValidator.State);
		}

		[Fact]
		public void AWrongKeyIsNeitherValidNorLive()
		{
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
				Assert.Equal(previous, LicenseValidator.State & previous);
				previous = LicenseValidator.State;
			}
			Assert.Equal(Requested, previous & Requested);
			Assert.NotEqual(Validated, previous & Validated);
		}
	}
}
