using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Xunit;

namespace Tests.RegAPI
{
	// A COM-visible class of this test assembly, so that registering Tests.dll records something.
	[ComVisible(true), ProgId("Tests.RegistrationSample"), Guid("6A0F0B53-2E57-4C4E-9E64-5B8A52B0C001")]
	public class RegistrationSample { }

	public class ApiRegistrarTests
	{
		static string Run(params string[] args)
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			var info = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "RegAPI.exe") + "\" " + string.Join(" ", args))
			{ UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = dir };
			using (Process process = Process.Start(info))
			{
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output;
			}
		}

		// Each key is closed after the read, so that the next read sees what another process wrote.
		static string Recorded(string key, string name)
		{
			using (RegistryKey opened = Registry.ClassesRoot.OpenSubKey(key))
				return (string)opened?.GetValue(name);
		}

		static string RecordedClass() =>
			Recorded(@"CLSID\{6A0F0B53-2E57-4C4E-9E64-5B8A52B0C001}\InprocServer32", "Class");

		[Fact]
		public void NoArgumentsIsAnError() =>
			Assert.Contains("ERROR : No files specified in command line", Run());

		[Fact]
		public void MissingFileIsReportedAndSkipped()
		{
			string output = Run("no-such-file.dll", "Tests.dll", "/u");
			Assert.Contains("Processing file : no-such-file.dll\nERROR : File not found", output);
			Assert.Contains("Unregistration of API done.", output);
		}

		[Fact]
		public void RegistersThenUnregistersAnAssembly()
		{
			Assert.Contains("Registration of API done.", Run("Tests.dll"));
			Assert.Equal(typeof(RegistrationSample).FullName, RecordedClass());
			Assert.Equal("{6A0F0B53-2E57-4C4E-9E64-5B8A52B0C001}", Recorded(@"Tests.RegistrationSample\CLSID", ""));

			Assert.Contains("Unregistration of API done.", Run("/u", "Tests.dll"));
			Assert.Null(RecordedClass());
		}

		[Fact]
		public void FileThatIsNoAssemblyFails()
		{
			string path = Path.Combine(Path.GetTempPath(), "not-an-assembly.dll");
			File.WriteAllText(path, "plain text");
			string output = Run(path);
			Assert.Contains("Registration of API failed!", output);
			Assert.DoesNotContain("done", output);
		}
	}
}
