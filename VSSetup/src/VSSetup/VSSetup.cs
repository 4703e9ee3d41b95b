/*
 * Command-line helper that registers or unregisters a Visual Studio plug-in for the 8.0 (/2005) or
 * 9.0 (/2008) registry trees, then has devenv.exe rebuild its configuration. Main reads one switch
 * into the static flags and refuses to act while any devenv.exe process is loaded. For the x64
 * switches it then copies the plug-in keys from Software\Microsoft into Software\Wow6432Node
 * (install) or deletes them there (uninstall). Every run that passes those checks ends in
 * DevenvSetup, which reads the install folder, sets a machine-level environment variable and runs
 * devenv.exe /setup.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace VSSetup {
  class Program {
    /// <summary>
    /// Static flags set by Main's switch parsing and read later by Main and DevenvSetup; at most
    /// one of isVS2005 and isVS2008 becomes true because parsing stops at the first recognised
    /// switch.
    /// </summary>
    static bool isVS2005 = false;
    static bool isVS2008 = false;
    static bool isx64 = false;
    static bool uninstall = false;

    static void Main(string[] args) {
      try {
        // Switches are matched case-insensitively and parsing stops at the first one recognised,
        // so for args "/foo /U2008 /2005" only /U2008 applies (isVS2008 and uninstall true) and
        // the rest are ignored.
        foreach (string arg in args) {
          if (arg.ToLower() == "/2005") {
            isVS2005 = true;
            Console.WriteLine("Setting up RenraDorPro plug-in for Visual Studio 2005");
            break;
          } else if (arg.ToLower() == "/2008") {
            isVS2008 = true;
            Console.WriteLine("Setting up RenraDorPro plug-in for Visual Studio 2008");
            break;
          } else if (arg.ToLower() == "/2005x64") {
            isVS2005 = true;
            isx64 = true;
            Console.WriteLine("Setting up RenraDorPro plug-in for Visual Studio 2005");
            break;
          } else if (arg.ToLower() == "/2008x64") {
            isVS2008 = true;
            isx64 = true;
            Console.WriteLine("Setting up RenraDorPro plug-in for Visual Studio 2008");
            break;
          } else if (arg.ToLower() == "/u2005") {
            isVS2005 = true;
            uninstall = true;
            Console.WriteLine("Uninstalling RenraDorPro plug-in for Visual Studio 2005");
            break;
          } else if (arg.ToLower() == "/u2008") {
            isVS2008 = true;
            uninstall = true;
            Console.WriteLine("Uninstalling RenraDorPro plug-in for Visual Studio 2008");
            break;
          } else if (arg.ToLower() == "/u2005x64") {
            isVS2005 = true;
            isx64 = true;
            uninstall = true;
            Console.WriteLine("Uninstalling RenraDorPro plug-in for Visual Studio 2005");
            break;
          } else if (arg.ToLower() == "/u2008x64") {
            isVS2008 = true;
            isx64 = true;
            uninstall = true;
            Console.WriteLine("Uninstalling RenraDorPro plug-in for Visual Studio 2008");
            break;
          }
        }

        // With no recognised switch, no registry or process work happens; the usage text is
        // printed and Main returns.
        if (!isVS2005 && !isVS2008) {
          if (isx64) {
            Console.WriteLine("Run \"VSSetup.exe /2005x64\" to set up the plug-in with Visual Studio 2005.");
            Console.WriteLine("Run \"VSSetup.exe /2008x64\" to set up the plug-in with Visual Studio 2008.");
          } else {
            Console.WriteLine("Run \"VSSetup.exe /2005\" to set up the plug-in with Visual Studio 2005.");
            Console.WriteLine("Run \"VSSetup.exe /2008\" to set up the plug-in with Visual Studio 2008.");
          }
          return; 
        }

        // This check comes before any registry change, so when a devenv.exe process is found the
        // program only prints the command to rerun later, waits for Enter and exits without
        // touching keys or running /setup.
        if (DevenvIsRunning()) {
          if (uninstall) {
            if (isx64) {
              Console.WriteLine("The installation cannot uninstall the plug-in because Visual Studio is running.");
              Console.WriteLine("After installation completes, please exit all instances of Visual Studio");
              Console.WriteLine("and run \"VSSetup.exe /u2005x64\" or \"VSSetup.exe /u2008x64\" to complete uninstalling the plug-in.");
              Console.WriteLine("Please press the \"Enter\" key to continue.");
              Console.ReadLine();
            } else {
              Console.WriteLine("The installation cannot uninstall the plug-in because Visual Studio is running.");
              Console.WriteLine("After installation completes, please exit all instances of Visual Studio");
              Console.WriteLine("and run \"VSSetup.exe /u2005\" or \"VSSetup.exe /u2008\" to complete uninstalling up the plug-in.");
              Console.WriteLine("Please press the \"Enter\" key to continue.");
              Console.ReadLine();
            }
          } else {
            if (isx64) {
              Console.WriteLine("The installation cannot set up the plug-in because Visual Studio is running.");
              Console.WriteLine("After installation completes, please exit all instances of Visual Studio");
              Console.WriteLine("and run \"VSSetup.exe /2005x64\" or \"VSSetup.exe /2008x64\" to complete setting up the plug-in.");
              Console.WriteLine("Please press the \"Enter\" key to continue.");
              Console.ReadLine();
            } else {
              Console.WriteLine("The installation cannot set up the plug-in because Visual Studio is running.");
              Console.WriteLine("After installation completes, please exit all instances of Visual Studio");
              Console.WriteLine("and run \"VSSetup.exe /2005\" or \"VSSetup.exe /2008\" to complete setting up the plug-in.");
              Console.WriteLine("Please press the \"Enter\" key to continue.");
              Console.ReadLine();
            }
          }
          return;
        }

        // Keys are copied or deleted only for the x64 switches; /2005, /2008, /u2005 and /u2008 go
        // straight to DevenvSetup. The two install checks cannot both be true, since only one
        // version flag is ever set.
        if (uninstall) {
          if (isVS2005 && isx64) {
            remove2005Keys();
          } else if (isVS2008 && isx64) {
            remove2008Keys();
          }
        } else {
          if (isVS2005 && isx64) {
            copy2005Keys();
          }
          if (isVS2008 && isx64) {
            copy2008Keys();
          }
        } 
      
        // Runs for install and uninstall alike, after the key changes, so devenv /setup sees the
        // updated tree.
        DevenvSetup();
      } catch (Exception ex) {
        // Catches everything thrown by parsing, registry and process calls, prints the type,
        // message and stack trace, then blocks on Enter before Main returns.
        Console.WriteLine("Error unregistering Visual Studio plug-in.  Please report this to support@vendor.example.");
        Console.WriteLine("Exception type: " + ex.GetType().FullName);
        Console.WriteLine("Exception message: " + ex.Message);
        Console.WriteLine("Exception stack trace: " + ex.StackTrace);
        Console.WriteLine("Enter <CR> to exit:");
        Console.ReadLine();
      }
    }

    /// <summary>
    /// Mirrors each 8.0 key, with its values and subkeys, from Software\Microsoft to
    /// Software\Wow6432Node through copySubKey; the whole Menus key is copied, not just one value.
    /// </summary>
    private static void copy2005Keys() {
      copySubKey(@"Software\Microsoft\VisualStudio\8.0\AutomationProperties\RenraDorPro");
      copySubKey(@"Software\Microsoft\VisualStudio\8.0\CLSID\{dc25c0b0-7de6-4ac2-9ebc-433e59bac4d6}");
      copySubKey(@"Software\Microsoft\VisualStudio\8.0\Editors\{0f5809c9-31ad-4c48-ab9a-8d743e07e0d6}");
      copySubKey(@"Software\Microsoft\VisualStudio\8.0\InstalledProducts\RenraDorPro");
      copySubKey(@"Software\Microsoft\VisualStudio\8.0\Menus");
      copySubKey(@"Software\Microsoft\VisualStudio\8.0\NewProjectTemplates\TemplateDirs\{2df6d609-9511-4e7d-8eb9-f45fb95d560a}");
      copySubKey(@"Software\Microsoft\VisualStudio\8.0\Packages\{2df6d609-9511-4e7d-8eb9-f45fb95d560a}");
      copySubKey(@"Software\Microsoft\VisualStudio\8.0\Projects\{ec0bade3-2ea6-4a12-b119-75ec6615fa29}");
      copySubKey(@"Software\Microsoft\VisualStudio\8.0\ToolsOptionsPages\RenraDorPro");
    }

    /// <summary>
    /// Undoes copy2005Keys under Wow6432Node. DeleteSubKeyTree throws ArgumentException when the
    /// key is absent, so each delete is wrapped to let a partial or repeated uninstall carry on;
    /// other exceptions, such as access failures, reach Main's catch.
    /// </summary>
    private static void remove2005Keys() {
      try {
        Registry.LocalMachine.DeleteSubKeyTree(@"Software\Wow6432Node\Microsoft\VisualStudio\8.0\AutomationProperties\RenraDorPro");
      } catch (ArgumentException) {
      }

      try {
        Registry.LocalMachine.DeleteSubKeyTree(@"Software\Wow6432Node\Microsoft\VisualStudio\8.0\CLSID\{dc25c0b0-7de6-4ac2-9ebc-433e59bac4d6}");
      } catch (ArgumentException) {
      }

      try {
        Registry.LocalMachine.DeleteSubKeyTree(@"Software\Wow6432Node\Microsoft\VisualStudio\8.0\Editors\{0f5809c9-31ad-4c48-ab9a-8d743e07e0d6}");
      } catch (ArgumentException) {
      }

      try {
        Registry.LocalMachine.DeleteSubKeyTree(@"Software\Wow6432Node\Microsoft\VisualStudio\8.0\InstalledProducts\RenraDorPro");
      } catch (ArgumentException) {
      }

      // Only the value named by the package GUID is removed from Menus, leaving its other values
      // in place; a missing Menus key is skipped by the null check, and a missing value or denied
      // access is ignored.
      RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Microsoft\VisualStudio\8.0\Menus", true);
      if (key != null) {
        try {
          key.DeleteValue("{2df6d609-9511-4e7d-8eb9-f45fb95d560a}");
        } catch (ArgumentException) {
        } catch (System.UnauthorizedAccessException) {
        }
        key.Close();
      }

      try {
        Registry.LocalMachine.DeleteSubKeyTree(@"Software\Wow6432Node\Microsoft\VisualStudio\8.0\NewProjectTemplates\TemplateDirs\{2df6d609-9511-4e7d-8eb9-f45fb95d560a}");
      } catch (ArgumentException) {
      }

      try {
        Registry.LocalMachine.DeleteSubKeyTree(@"Software\Wow6432Node\Microsoft\VisualStudio\8.0\Packages\{2df6d609-9511-4e7d-8eb9-f45fb95d560a}");
      } catch (ArgumentException) {
      }

      try {
        Registry.LocalMachine.DeleteSubKeyTree(@"Software\Wow6432Node\Microsoft\VisualStudio\8.0\Projects\{ec0bade3-2ea6-4a12-b119-75ec6615fa29}");
      } catch (ArgumentException) {
      }

      try {
        Registry.LocalMachine.DeleteSubKeyTree(@"Software\Wow6432Node\Microsoft\VisualStudio\8.0\ToolsOptionsPages\RenraDorPro");
      } catch (ArgumentException) {
      }
    }


    /// <summary>
    /// Same copies as copy2005Keys, for the 9.0 tree.
    /// </summary>
    private static void copy2008Keys() {
      copySubKey(@"Software\Microsoft\VisualStudio\9.0\AutomationProperties\RenraDorPro");
      copySubKey(@"Software\Microsoft\VisualStudio\9.0\CLSID\{dc25c0b0-7de6-4ac2-9ebc-433e59bac4d6}");
      copySubKey(@"Software\Microsoft\VisualStudio\9.0\Editors\{0f5809c9-31ad-4c48-ab9a-8d743e07e0d6}");
      copySubKey(@"Software\Microsoft\VisualStudio\9.0\InstalledProducts\RenraDorPro");
      copySubKey(@"Software\Microsoft\VisualStudio\9.0\Menus");
      copySubKey(@"Software\Microsoft\VisualStudio\9.0\NewProjectTemplates\TemplateDirs\{2df6d609-9511-4e7d-8eb9-f45fb95d560a}");
      copySubKey(@"Software\Microsoft\VisualStudio\9.0\Packages\{2df6d609-9511-4e7d-8eb9-f45fb95d560a}");
      copySubKey(@"Software\Microsoft\VisualStudio\9.0\Projects\{ec0bade3-2ea6-4a12-b119-75ec6615fa29}");
      copySubKey(@"Software\Microsoft\VisualStudio\9.0\ToolsOptionsPages\RenraDorPro");
    }

    /// <summary>
    /// Same sequence as remove2005Keys for the 9.0 tree, again removing only the package value from
    /// Menus.
    /// </summary>
    private static void remove2008Keys() {
      try {
        Registry.LocalMachine.DeleteSubKeyTree(@"Software\Wow6432Node\Microsoft\VisualStudio\9.0\AutomationProperties\RenraDorPro");
      } catch (ArgumentException) {
      }

      try {
        Registry.LocalMachine.DeleteSubKeyTree(@"Software\Wow6432Node\Microsoft\VisualStudio\9.0\CLSID\{dc25c0b0-7de6-4ac2-9ebc-433e59bac4d6}");
      } catch (ArgumentException) {
      }

      try {
        Registry.LocalMachine.DeleteSubKeyTree(@"Software\Wow6432Node\Microsoft\VisualStudio\9.0\Editors\{0f5809c9-31ad-4c48-ab9a-8d743e07e0d6}");
      } catch (ArgumentException) {
      }

      try {
        Registry.LocalMachine.DeleteSubKeyTree(@"Software\Wow6432Node\Microsoft\VisualStudio\9.0\InstalledProducts\RenraDorPro");
      } catch (ArgumentException) {
      }

      RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Microsoft\VisualStudio\9.0\Menus", true);
      if (key != null) {
        try {
          key.DeleteValue("{2df6d609-9511-4e7d-8eb9-f45fb95d560a}");
        } catch (ArgumentException) {
        } catch (System.UnauthorizedAccessException) {
        }
        key.Close();
      }

      try {
        Registry.LocalMachine.DeleteSubKeyTree(@"Software\Wow6432Node\Microsoft\VisualStudio\9.0\NewProjectTemplates\TemplateDirs\{2df6d609-9511-4e7d-8eb9-f45fb95d560a}");
      } catch (ArgumentException) {
      }

      try {
        Registry.LocalMachine.DeleteSubKeyTree(@"Software\Wow6432Node\Microsoft\VisualStudio\9.0\Packages\{2df6d609-9511-4e7d-8eb9-f45fb95d560a}");
      } catch (ArgumentException) {
      }

      try {
        Registry.LocalMachine.DeleteSubKeyTree(@"Software\Wow6432Node\Microsoft\VisualStudio\9.0\Projects\{ec0bade3-2ea6-4a12-b119-75ec6615fa29}");
      } catch (ArgumentException) {
      }

      try {
        Registry.LocalMachine.DeleteSubKeyTree(@"Software\Wow6432Node\Microsoft\VisualStudio\9.0\ToolsOptionsPages\RenraDorPro");
      } catch (ArgumentException) {
      }
    }

    /// <summary>
    /// Recursively copies HKLM\subKeyName to the path with Software\Microsoft replaced by
    /// Software\Wow6432Node\Microsoft, e.g. Software\Microsoft\VisualStudio\9.0\Menus becomes
    /// Software\Wow6432Node\Microsoft\VisualStudio\9.0\Menus. Values are written first, overwriting
    /// same-named ones, then each child is copied by a call on the source path plus \child.
    /// CreateSubKey opens the target if it already exists. If the source is absent, OpenSubKey
    /// returns null and GetValueNames throws into Main's catch.
    /// </summary>
    private static void copySubKey(string subKeyName) {
      string newSubKeyName = subKeyName.Replace(@"Software\Microsoft", @"Software\Wow6432Node\Microsoft");
      RegistryKey fromKey = Registry.LocalMachine.OpenSubKey(subKeyName);
      RegistryKey toKey = Registry.LocalMachine.CreateSubKey(newSubKeyName);
      foreach (string valueName in fromKey.GetValueNames()) {
        // GetValue returns the data as an object and SetValue picks the registry kind from its
        // .NET type, so the copy's kind follows that mapping rather than the source's stored kind.
        object o = fromKey.GetValue(valueName);
        toKey.SetValue(valueName, o);
      }
      foreach (string subName in fromKey.GetSubKeyNames()) {
        copySubKey(subKeyName + "\\" + subName);
      }
      fromKey.Close();
      toKey.Close();
    }

    /// <summary>
    /// Returns true as soon as any process has a loaded module whose file name, lower-cased and
    /// without its folder, is devenv.exe; a devenv process's main module matches this way. Reading
    /// modules throws Win32Exception when access is denied or a 64-bit process is inspected from a
    /// 32-bit one, and InvalidOperationException when the process has exited. Both are skipped, so
    /// such a process counts as not running.
    /// </summary>
    private static bool DevenvIsRunning() {
      foreach (Process process in Process.GetProcesses()) {
        if (process != null) {
          try {
            foreach (ProcessModule module in process.Modules) {
              if (module != null) {
                string filename = module.FileName;
                if (filename != null) {
                  if (string.Compare(Path.GetFileName(filename).ToLower(), @"devenv.exe") == 0) {
                    return true;
                  }
                }
              }
            }
          } catch (System.ComponentModel.Win32Exception) {
            // Quietly skip the error 
          } catch (System.InvalidOperationException) {
            // and skip what might not be a valid process object.
          }
        }
      }
      return false;
    }

    /// <summary>
    /// InstallationFolder is read from the x64 product key, falling back to the Wow6432Node path;
    /// if neither exists, beltatraKey stays null and GetValue throws into Main's catch.
    /// </summary>
    private static void DevenvSetup() {
      RegistryKey beltatraKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\RenraDor\RenraDorPro v4.1 x64");
      if (beltatraKey == null) {
        beltatraKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\RenraDor\RenraDorPro v4.1 x64");
      }
      string installationFolder = (string)beltatraKey.GetValue("InstallationFolder");
      beltatraKey.Close();
      // Sets JNBPLUGIN_PATH machine-wide to the folder plus \2.0-targeted\, e.g. D:\Tools gives
      // D:\Tools\2.0-targeted\; a folder that already ends in a backslash gives a doubled one.
      Environment.SetEnvironmentVariable("JNBPLUGIN_PATH", installationFolder + @"\2.0-targeted\", EnvironmentVariableTarget.Machine);

      RegistryKey key = null;
      RegistryKey wowKey = null;
      if (isVS2005) {
        key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\8.0");
        wowKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\VisualStudio\8.0");
      } else if (isVS2008) {
        key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\9.0");
        wowKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\VisualStudio\9.0");
      }
      // InstallDir from the main tree wins, and the Wow6432Node tree is used only when it is
      // absent. The value is joined directly to devenv.exe, so it needs its trailing backslash
      // (…\IDE\ + devenv.exe). If neither tree has it, null + "devenv.exe" gives plain devenv.exe,
      // which File.Exists resolves against the current directory.
      if (key != null || wowKey != null) {
        string installPath = null;
        if (key != null) {
          installPath = (string)key.GetValue("InstallDir");
        }
        if (installPath == null && wowKey != null) {
          installPath = (string)wowKey.GetValue("InstallDir");
        }
        installPath = installPath + "devenv.exe";
        if (File.Exists(installPath)) {
          // Runs devenv.exe /setup and blocks until it exits; if the file is missing, nothing runs
          // and nothing is printed.
          Process procDevenvSetup = Process.Start(installPath, "/setup");
          procDevenvSetup.WaitForExit();
        }
      }
      if (key != null) {
        key.Close();
      }
      if (wowKey != null) {
        wowKey.Close();
      }
    }
  }
}
