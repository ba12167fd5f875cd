/*
 * Loads resources embedded in the executing assembly under root + ".Resources." + name; Initialize
 * must run first, and a missing resource throws.
 */
using System;
using System.IO;

namespace TelsaNex.UI {
	internal sealed class ResourceManager {
		private static string _resourceRoot;

		private static object _synchObject = new object();

		internal static void Initialize(string root) {
			_resourceRoot = root + ".Resources.";
		}

		internal static Stream Load(string name) {
			Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(_resourceRoot + name);

			if(stream == null)
				throw new Exception(string.Format("Unable to load {0} resource not found, resource not found", name));

			return stream;
		}
	}

}
