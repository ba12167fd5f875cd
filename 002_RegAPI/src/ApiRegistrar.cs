using System ;
using System.Collections.Specialized ;
using System.Diagnostics ;
using System.IO ;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RegAPI
{
	class ApiRegistrar
	{
		static StringCollection files = new StringCollection();
		static bool install;

		static string QuoteString(string str)
		{
			return "\"" + str + "\"" ;
		}

		static int RunProcess(string exePath, string arguments)
		{
			ProcessStartInfo processStartInfo = new ProcessStartInfo(exePath, arguments) ;
			processStartInfo.CreateNoWindow = true ;
			processStartInfo.UseShellExecute = false ;
			processStartInfo.RedirectStandardOutput = true ;
			// Standard output is redirected but never read, so a very chatty Regasm could fill the
			// pipe and block WaitForExit.
			Process process = Process.Start(processStartInfo) ;
			process.WaitForExit() ;
			Application.DoEvents();
			Cursor.Current = Cursors.WaitCursor ;
			return process.ExitCode ;
		}
 
		static void RegasmAssembly(string assembly)
		{
			try
			{
				// First of all find the .NET Framework runtime directory , which is where the Regasm.exe tool will be found
				string runtimeDir = RuntimeEnvironment.GetRuntimeDirectory() ;
				// Regasm.exe is what we will be using to register the wrapper assembly
				string exePath = Path.Combine(runtimeDir, "Regasm.exe") ;
				// Use the arguments file+"/codebase /tlb", and unregister with the /u argument
				string arguments = QuoteString(assembly) + " /codebase /tlb" ;
				if (!install)
					arguments += " /u" ;
				// Now call Regasm.exe with the arguments provided
				if (RunProcess(exePath, arguments) != 0)
					Console.WriteLine("Registration of API failed!") ;
				else if (install)
					Console.WriteLine("Registration of API done.") ;
				else
					Console.WriteLine("Unregistration of API done.") ;
			}
			catch(Exception ex)
			{
				Console.WriteLine("Registration of API failed!" + ex.ToString()) ;
			}
		}

		static void ProcessArguments(string[] args)
		{
			// Switches apply globally: the last -i or -u on the line wins for every file, whatever
			// its position.
			install = true ;
			foreach(string arg in args)
			{
				// Empty arguments are skipped so they never become a file named "".
				if ((arg != null) && (arg != string.Empty))
				{
					// Switch matching ignores case, so -U also unregisters; any other text,
					// including unknown switches, is treated as a file path.
					string lower = arg.ToLower() ;
					switch(lower)
					{
						case "-i":
							install = true ;
							break ;
						case "-u":
							install = false ;
							break ;
						default:
							files.Add(arg) ;
							break ;
					}
				}
			}
		}

		/// <summary>
		/// Windows Forms calls such as DoEvents and Cursor expect a single-threaded apartment.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			try
			{
				// Handle the command-line inputs
				ProcessArguments(args) ;
				// Check that we have some input, or how can we registred something?!
				if (files.Count == 0)
				{
					Console.WriteLine("ERROR : No files specified in command line");
					return ;
				}
				// Loop through, for each .exe/.dll in Command line RegasmAssembly will be called
				foreach(string file in files)
				{
					Console.WriteLine("\nProcessing file : " + file) ;
					// Missing files are reported and skipped; the remaining files are still
					// processed.
					if (!File.Exists(file))
					{
						Console.WriteLine("ERROR : File not found");
					}
					else
					{
						RegasmAssembly(file) ;
					}
				}
			}
			catch(Exception ex)
			{
				Console.WriteLine("Exception occurred while running!\n" + ex.ToString());
			}
		}

	}
}
