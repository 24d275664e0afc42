/*
 * Reads and writes named string settings in HKEY_LOCAL_MACHINE. Each public enum picks a fixed
 * subkey path, and its numeric values index into the _regKey table, which supplies the value name
 * and a default; an enum value must equal the table position of its entry. GetValue returns the
 * stored value, or writes the default back and returns it when the key or value is missing.
 * SetValue opens or creates the subkey path, through CreateRegistryPath where needed, and writes
 * the string.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Win32;

namespace BRIRITOR.Common.LicenseUtils
{
  public static class RegistryUtil
  {
    /// <summary>
    /// Ends with a backslash so that appending "Connection" or "Server" forms a child subkey path.
    /// </summary>
    private static string _registryPath = @"Software\Sage Software\Products\SageBRIRITORPlus\";

    // THIS TABLE MUST BE IN SYNC WITH THE {PARAMETER_COMMON} TABLE.
    private class RegistryNameValue
    {
      public string Name;
      public string DefaultValue = "";
    }
    /// <summary>
    /// An entry's position is the enum value that selects it. For example,
    /// PARAMETER_COMMON.SERVICE_PORT is 10 (SERVER_HOST 9 plus one) and selects "serviceport".
    /// Entries without DefaultValue default to "", and the folder-based defaults are computed once
    /// when the type initializes.
    /// </summary>
    private static RegistryNameValue[] _regKey = new RegistryNameValue[]
    {
      new RegistryNameValue() { Name = "CurrentVersion" },
      new RegistryNameValue() { Name = "InstallationPath" },
      new RegistryNameValue() { Name = "PatchesPath" },
      new RegistryNameValue() { Name = "server" },
      new RegistryNameValue() { Name = "database" },
      new RegistryNameValue() { Name = "ClientPatchesPath" },
      new RegistryNameValue() { Name = "DBInitVersion" },
      new RegistryNameValue() { Name = "DBPatchesPath" },
      new RegistryNameValue() { Name = "ServerPatchesPath" },
      new RegistryNameValue() { Name = "serverhost", DefaultValue = "127.0.0.1" },
      new RegistryNameValue() { Name = "serviceport", DefaultValue = "8900" },
      new RegistryNameValue() { Name = "channelport", DefaultValue = "8901" },
      new RegistryNameValue() { Name = "ClientProducts", },
      new RegistryNameValue() { Name = "Branches", DefaultValue = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Sage\") },
      new RegistryNameValue() { Name = "ServerIns", },
      new RegistryNameValue() { Name = "DataPath" },
      new RegistryNameValue() { Name = "InstallationPath" },
      new RegistryNameValue() { Name = "MobileKeyBRIRITORPlus" },
      new RegistryNameValue() { Name = "port" },
      new RegistryNameValue() { Name = "LicenseContainerPath", DefaultValue = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Sage") + Path.DirectorySeparatorChar },
      new RegistryNameValue() { Name = "MobileKeyPath", DefaultValue = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Sage") },
    };

    public enum PARAMETER_SUBS
    {
      /// <summary>
      /// Members after an explicit number count on from it, so INSTALLATION_PATH is 1 and
      /// PATCHES_PATH is 2.
      /// </summary>
      CURRENT_VERSION = 0,
      INSTALLATION_PATH,
      PATCHES_PATH,
      SERVER_INSTALLED = 14,
    }

    public enum PARAMETER_SUBS_CONN
    {
      DB_SERVER = 3,
      /// <summary>
      /// MASTER_DB is 4 and selects "database", while DB_PORT is 18 and selects "port".
      /// </summary>
      MASTER_DB,
      DB_PORT = 18
    }

    public enum PARAMETER_SUBS_SERVER
    {
      /// <summary>
      /// Runs 5 through 8, matching the four server-path entries in the table.
      /// </summary>
      CLIENT_PATCHES_PATH = 5,
      DB_INIT_VERSION,
      DB_PATCHES_PATH,
      SERVER_PATCHES_PATH,
    }

    public enum PARAMETER_COMMON
    {
      SERVER_HOST = 9,
      SERVICE_PORT,
      CHANNEL_PORT,
      CLIENT_PRODUCTS,
      BRANCHES,
      /// <summary>
      /// Jumps to 19 and 20, past the positions used by the other groups.
      /// </summary>
      BRIRITOR_LICENSE_CONTAINER_PATH = 19,
      MOBILE_KEY_PATH,
    }

    public enum PARAMETER_ONLINE_UPDATER
    {
      /// <summary>
      /// INSTALLATION_PATH here is 16, which selects the second "InstallationPath" entry and reads
      /// it under a different subkey than PARAMETER_SUBS.INSTALLATION_PATH.
      /// </summary>
      DATA_PATH = 15,
      INSTALLATION_PATH,
    }

    public enum PARAMETER_SUBS_MOBILE_LICENSE
    {
      KEY_UBSPLUS = 17,
    }

    public static string GetParameterValue(PARAMETER_SUBS key)
    {
      // The enum value indexes the table before any registry access, so a value outside it throws
      // IndexOutOfRangeException that GetValue's catch does not cover.
      return GetValue(_registryPath, _regKey[(int)key]);
    }

    public static string GetParameterValue(PARAMETER_SUBS_CONN key)
    {
      return GetValue(_registryPath + @"Connection", _regKey[(int)key]);
    }

    public static string GetParameterValue(PARAMETER_COMMON key)
    {
      return GetValue(@"Software\Sage Software\Common", _regKey[(int)key]);
    }

    public static string GetParameterValue(PARAMETER_SUBS_SERVER key)
    {
      return GetValue(_registryPath + @"Server", _regKey[(int)key]);
    }

    public static string GetParameterValue(PARAMETER_ONLINE_UPDATER key)
    {
      return GetValue(@"Software\Sage Software\Products\OnlineUpdater", _regKey[(int)key]);
    }

    public static string GetParameterValue(PARAMETER_SUBS_MOBILE_LICENSE key)
    {
      return GetValue(@"Software\Sage Software\Products\MobileLicense", _regKey[(int)key]);
    }

    public static void SetParameterValue(PARAMETER_SUBS key, string value)
    {
      SetValue(_registryPath, _regKey[(int)key], value);
    }

    public static void SetParameterValue(PARAMETER_SUBS_CONN key, string value)
    {
      SetValue(_registryPath + @"Connection", _regKey[(int)key], value);
    }

    public static void SetParameterValue(PARAMETER_SUBS_SERVER key, string value)
    {
      SetValue(_registryPath + @"Server", _regKey[(int)key], value);
    }

    public static void SetParameterValue(PARAMETER_COMMON key, string value)
    {
      SetValue(@"Software\Sage Software\Common", _regKey[(int)key], value);
    }

    public static void SetParameterValue(PARAMETER_SUBS_MOBILE_LICENSE key, string value)
    {
      SetValue(@"Software\Sage Software\Products\MobileLicense", _regKey[(int)key], value);
    }

    /// <summary>
    /// Recursive. For "Software\A\B" it first builds "Software\A", which first builds "Software"
    /// through LocalMachine.CreateSubKey; each level then opens or creates its next segment.
    /// Intermediate keys are disposed by the using block, and the caller owns the returned key.
    /// </summary>
    private static RegistryKey CreateRegistryPath(string registryPath)
    {
      // A trailing backslash is trimmed so the last segment is not empty; _registryPath itself
      // ends with one.
      if (registryPath[registryPath.Length - 1] == '\\')
      {
        registryPath = registryPath.TrimEnd('\\');
      }

      if (registryPath.Length > 1)
      {
        int sepIndex = registryPath.LastIndexOf('\\', registryPath.Length - 1);
        if (sepIndex >= 0)
        {
          string ancestorRegPath = registryPath.Remove(sepIndex);
          if (ancestorRegPath.Length > 0)
          {
            // The succeeding registry path element is not under local machine, so open its ancestor registry path, and create its sub key.
            using (RegistryKey ancestorRegKey = CreateRegistryPath(ancestorRegPath))
            {
              return ancestorRegKey.CreateSubKey(registryPath.Substring(sepIndex + 1));
            }
          }
        }
      }

      // Create local machine sub key.
      return Registry.LocalMachine.CreateSubKey(registryPath);
    }

    private static void SetValue(string registryPath, RegistryNameValue key, string value)
    {
      // Opened writable, and when missing the whole path is created.
      RegistryKey regKey = Registry.LocalMachine.OpenSubKey(registryPath, true);
      if (regKey == null)
      {
        regKey = CreateRegistryPath(registryPath);
      }
      if (regKey != null)
      {
        using (regKey)
        {
          // Stored as a string value. Exceptions are not caught in this method, so a failed open
          // or write reaches the caller of SetParameterValue.
          regKey.SetValue(key.Name, value);
          regKey.Flush();
        }
      }
    }

    private static string GetValue(string registryPath, RegistryNameValue key)
    {
      try
      {
        // Opened read-only so reading an existing value needs no write access.
        RegistryKey regKey = Registry.LocalMachine.OpenSubKey(registryPath, false);
        if (regKey != null)
        {
          using (regKey)
          {
            // Values stored under another registry type are returned as their ToString text.
            object value = regKey.GetValue(key.Name, null);
            if (value != null)
            {
              return value.ToString();
            }
          }
        }

        // A missing key or value gets the default written back so later reads find it, and then
        // the default is returned.
        SetValue(registryPath, key, key.DefaultValue);

        return key.DefaultValue;
      }
      catch (Exception)
      {
        // Any failure, including a failed write-back, yields the default, so registry errors are
        // never surfaced to readers.
        return key.DefaultValue;
      }
    }
  }
}
