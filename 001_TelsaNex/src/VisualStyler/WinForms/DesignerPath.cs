/*
 * Finds install and skin folders from string values under a fixed HKLM registry key. Each property
 * reads its value once and caches the result, including an empty string, for the life of the
 * process. Failures (a missing key, a non-string value, a folder that cannot be created) end in
 * String.Empty rather than an exception.
 */
using TelsaNex.VisualStyles;
using System;
using System.IO;
using Microsoft.Win32;

namespace TelsaNex.VisualStyler.WinForms
{
  internal sealed class DesignerPath
  {

    #region registry keys

    private const string VISUALSTYLER_REGISTRY_KEY = @"Software\TelsaNex\VisualStyler.Net";

    #endregion

    #region static

    static string _skinDir;
    static string _installDir;

    static string GetRegistryString(string name)
    {
      string value = String.Empty;

      try
      {
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(VISUALSTYLER_REGISTRY_KEY, false))
        {
          if (key != null)
          {
            // A value that is not a string throws on the cast and is caught below, giving an empty
            // result.
            value = (string)key.GetValue(name, String.Empty);
          }
        }
      }
      catch
      {
      }

      return value;
    }

    public static string InstallDirectory
    {
      get
      {
        if (_installDir == null)
        {
          _installDir = GetRegistryString("InstallDir");
          // A recorded folder that no longer exists is reported as empty.
          if (_installDir != String.Empty && !Directory.Exists(_installDir))
          {
            _installDir = String.Empty;
          }
        }
        return _installDir;
      }
    }

    public static string DefaultSkinFolder
    {
      get
      {
        if (_skinDir == null)
        {
          // Set to empty first so a failed lookup is cached and the registry is not read again.
          _skinDir = String.Empty;
          string designerDir = GetRegistryString("DesignDir");
          if (designerDir != String.Empty)
          {
            if (!Directory.Exists(designerDir))
            {
              // try to create the folder
              try
              {
                Directory.CreateDirectory(designerDir);
              }
              catch
              {
                designerDir = String.Empty;
              }
            }
            if (designerDir != String.Empty)
            {
              // For example, a DesignDir of C:\Design gives C:\Design\Skins; the Skins subfolder
              // itself is not created here.
              _skinDir = designerDir + @"\Skins";
            }
          }
        }
        return _skinDir;
      }
    }
    #endregion
  }
}
