using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Xunit;

namespace Tests.AppLicensing
{
	public class LicenseProviderTests
	{
		static readonly Assembly app = typeof(TelsaNexLicenseProvider).Assembly;

		static object RuntimeLicense(string key) =>
			Activator.CreateInstance(app.GetType("App.Licensing.RuntimeLicense"), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { key }, null);

		static object Call(object license, string method, params object[] args) =>
			license.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(license, args);

		// The library built, without the maker's key: the integrity checks turn on this empty token.
		[Fact]
		public void LibraryBuildsUnsigned() =>
			Assert.Empty(app.GetName().GetPublicKeyToken());

		// Design time and run time, with no key and with a wrong key, the provider's integrity check refuses.
		[Fact]
		public void ProviderRefusesOnUnsignedBuild()
		{
			foreach (var (designTime, key) in new[] { (true, "Software\\Tests\\NoSuchProduct"), (false, null), (false, "wrong key") })
			{
				var e = Assert.Throws<TypeInitializationException>(() => TelsaNexLicenseProvider.GetLicense(designTime, typeof(Button), null, false, key));
				Assert.IsType<DivideByZeroException>(e.InnerException);
			}
			Assert.Throws<TypeInitializationException>(() => TelsaNexLicenseProvider.IsLicenseValid(null));
		}

		// Each class's own token check refuses the unsigned build as well.
		[Theory]
		[InlineData("KeyVerifier")]
		[InlineData("LicenseVerifier")]
		[InlineData("LicenseVerifier+TokenCheck")]
		[InlineData("Licensing2.LicenseCheckAttribute")]
		[InlineData("Integrity.KeyTokenCheckAttribute")]
		[InlineData("TelsaNexLicenseProvider+EmptyLicense")]
		public void IntegrityChecksRefuse(string type) =>
			Assert.Throws<TypeInitializationException>(() => RuntimeHelpers.RunClassConstructor(app.GetType(type, true).TypeHandle));

		// The example asks for a licence as a caller would and reports the refusal.
		[Fact]
		public void ExampleReportsRefusal()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			var info = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "AppExample.exe") + "\" wrongkey")
			{ UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = dir };
			using (Process process = Process.Start(info))
			{
				Assert.Equal("refused: TelsaNexLicenseProvider (DivideByZeroException)", process.StandardOutput.ReadToEnd().Trim());
				process.WaitForExit();
				Assert.Equal(1, process.ExitCode);
			}
		}

		// Key rules behind the checks: an empty, a malformed or a wrong key gives a licence for no type, neither evaluation nor expired.
		[Theory]
		[InlineData("")]
		[InlineData("not a key")]
		[InlineData("AAAAAAAAAAAAAAAAAAAAAA==")]
		public void BadKeyLicensesNothing(string key)
		{
			object license = RuntimeLicense(key);
			Assert.Equal(key, ((System.ComponentModel.License)license).LicenseKey);
			Assert.False((bool)Call(license, "MatchesLicensedType", (Type)null));
			Assert.False((bool)Call(license, "MatchesLicensedType", typeof(Button)));
			Assert.False((bool)Call(license, "IsEvaluation"));
			Assert.False((bool)Call(license, "IsExpired"));
		}
	}
}
