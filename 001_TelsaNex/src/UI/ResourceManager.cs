/*
 * Loads streams embedded in the executing assembly under a name prefix that Initialize sets, so
 * Initialize must run before Load.
 */
using System;
using System.IO;

namespace TelsaNex.UI
{
  internal sealed class ResourceManager
  {
    /// <summary>
    /// Initializes a new instance of the ResourceManager class
    /// </summary>
    public ResourceManager()
    {
    }

    internal static void Initialize (string root)
    {
      // For example, a root of "TelsaNex.UI" and a name of "x.png" give the resource name
      // "TelsaNex.UI.Resources.x.png".
      _resourceRoot = root + ".Resources.";
    }

    internal static Stream Load (string name)
    {
      System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
      Stream stream = assembly.GetManifestResourceStream(_resourceRoot + name);
      // A missing resource raises an exception instead of returning null. The caller owns the
      // returned stream.
      if (stream == null)
        throw new Exception(string.Format("Unable to load {0} resource not found, resource not found", name));

      return stream;
    }

    private static string _resourceRoot;

    private static object _synchObject = new Object();
  }
}
