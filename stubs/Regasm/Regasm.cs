// Stand-in for the .NET assembly registration tool (Regasm.exe), which Mono does not ship.
// It loads the assembly named on its command line, finds its COM-visible public classes and
// records them in the registry (HKEY_CLASSES_ROOT\<ProgId> and CLSID\{guid}\InprocServer32),
// or removes them again with /u. A class's CLSID is its GuidAttribute, else a GUID computed from
// its full name and its assembly's, the same on every run. A file that is no assembly ends the run
// with exit code 100.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

static class Regasm
{
	static int Main(string[] args)
	{
		// Switches start with a slash, and so does an absolute path: a path names an existing file.
		string file = args.FirstOrDefault(a => !a.StartsWith("/") || File.Exists(a));
		bool unregister = args.Any(a => a.Equals("/u", StringComparison.OrdinalIgnoreCase));
		if (file == null)
		{
			Console.Error.WriteLine("RegAsm : error RA0000 : No input file has been specified");
			return 100;
		}
		Assembly assembly;
		try
		{
			assembly = Assembly.LoadFrom(Path.GetFullPath(file));
		}
		catch (Exception ex) when (ex is BadImageFormatException || ex is FileLoadException || ex is FileNotFoundException)
		{
			Console.Error.WriteLine("RegAsm : error RA0000 : Failed to load '" + file + "' because it is not a valid .NET assembly");
			return 100;
		}
		Type[] types = ComVisibleClasses(assembly);
		foreach (Type type in types)
		{
			string clsid = "CLSID\\" + ClassId(type).ToString("B").ToUpperInvariant();
			string progId = Marshal.GenerateProgIdForType(type);
			if (unregister)
			{
				Registry.ClassesRoot.DeleteSubKeyTree(progId, false);
				Registry.ClassesRoot.DeleteSubKeyTree(clsid, false);
				continue;
			}
			using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(progId))
			{
				key.SetValue("", type.FullName);
				key.CreateSubKey("CLSID").SetValue("", clsid.Substring(6));
			}
			using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(clsid + "\\InprocServer32"))
			{
				key.SetValue("", "mscoree.dll");
				key.SetValue("Class", type.FullName);
				key.SetValue("Assembly", assembly.FullName);
				key.SetValue("CodeBase", new Uri(assembly.Location).AbsoluteUri);
			}
			Registry.ClassesRoot.CreateSubKey(clsid + "\\ProgId").SetValue("", progId);
		}
		Console.WriteLine(types.Length == 0 ? "RegAsm : warning RA0000 : No types were registered"
			: unregister ? "Types un-registered successfully" : "Types registered successfully");
		return 0;
	}

	// Mono's Marshal.GenerateGuidForType gives the empty GUID to a class without a GuidAttribute, so the
	// name-based GUID (RFC 4122 version 5 layout) is made here from the SHA-1 of the two names.
	static Guid ClassId(Type type)
	{
		var attribute = (GuidAttribute)Attribute.GetCustomAttribute(type, typeof(GuidAttribute), false);
		if (attribute != null)
			return new Guid(attribute.Value);
		byte[] bytes = new byte[16];
		using (SHA1 sha1 = SHA1.Create())
			Array.Copy(sha1.ComputeHash(Encoding.UTF8.GetBytes(type.FullName + ", " + type.Assembly.FullName)), bytes, 16);
		bytes[7] = (byte)((bytes[7] & 0x0F) | 0x50);
		bytes[8] = (byte)((bytes[8] & 0x3F) | 0x80);
		return new Guid(bytes);
	}

	// Public, creatable classes that COM can see: the ones a registration records.
	static Type[] ComVisibleClasses(Assembly assembly)
	{
		Type[] types;
		try { types = assembly.GetTypes(); }
		catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
		return types.Where(t => t.IsPublic && t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters
			&& t.GetConstructor(Type.EmptyTypes) != null && IsComVisible(t)).ToArray();
	}

	// A type's own ComVisible attribute wins over its assembly's; without either, COM sees it.
	static bool IsComVisible(Type type)
	{
		var attribute = (ComVisibleAttribute)Attribute.GetCustomAttribute(type, typeof(ComVisibleAttribute), false)
			?? (ComVisibleAttribute)Attribute.GetCustomAttribute(type.Assembly, typeof(ComVisibleAttribute));
		return attribute == null || attribute.Value;
	}
}
