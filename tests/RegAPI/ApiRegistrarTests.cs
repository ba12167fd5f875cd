using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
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

		static string RecordedClass(string clsid) => Recorded(@"CLSID\" + clsid + @"\InprocServer32", "Class");

		[Fact]
		public void NoArgumentsIsAnError() =>
			Assert.Contains("ERROR : No files specified in command line", Run());

		[Fact]
		public void MissingFileIsReportedAndSkipped()
		{
			string output = Run("no-such-file.dll", "Tests.dll", "-u");
			Assert.Contains("Processing file : no-such-file.dll\nERROR : File not found", output);
			Assert.Contains("Unregistration of API done.", output);
		}

		// Each class of each assembly gets its own CLSID key (its GuidAttribute, else one computed from its
		// names), so unregistering one assembly leaves the other's keys.
		[Fact]
		public void RegistersThenUnregistersAnAssembly()
		{
			Assert.Contains("Registration of API done.", Run("Tests.dll", "App.dll"));
			string[] progIds = { "Tests.RegistrationSample", typeof(ApiRegistrarTests).FullName, "TelsaNexLicenseProvider" };
			string[] classes = { typeof(RegistrationSample).FullName, progIds[1], progIds[2] };
			string[] clsids = progIds.Select(progId => Recorded(progId + @"\CLSID", "")).ToArray();
			Assert.Equal("{6A0F0B53-2E57-4C4E-9E64-5B8A52B0C001}", clsids[0]);
			Assert.Equal(3, clsids.Distinct().Count());
			Assert.Equal(classes, clsids.Select(RecordedClass));

			Assert.Contains("Unregistration of API done.", Run("-u", "Tests.dll"));
			Assert.Null(RecordedClass(clsids[0]));
			Assert.Null(RecordedClass(clsids[1]));
			Assert.Equal(clsids[2], Recorded(progIds[2] + @"\CLSID", ""));
			Assert.Equal(classes[2], RecordedClass(clsids[2]));
			Run("-u", "App.dll");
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
