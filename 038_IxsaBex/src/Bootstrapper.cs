/*
 * Loads a native library and calls it once per process with this assembly's path and load address.
 * Static constructors here and in the other classes each call the extractor and then
 * CheckNativeLibrary. That order places the library file before the first P/Invoke loads it. The
 * native entry points are tried in turn, and the user is told and the application exits only when
 * the library cannot be found.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Diagnostics;
using System.Windows.Forms;
using System.Security.Cryptography;

/// <summary>
/// Writes the native library to disk and checks this module against it
/// before the first call to the native library.
/// </summary>
internal class Bootstrapper
{

    static Bootstrapper()
    {
        NativeLibraryExtractor.ExtractNativeLibrary();
        NativeModuleGuard.CheckNativeLibrary();
    }
}

internal class NativeModuleGuard
{
    /// <summary>
    /// All three imports bind to the same file by name, so Windows looks for it along its DLL
    /// search path. That path includes the application folder and the system folder, the two places
    /// the extractor writes.
    /// </summary>
    [DllImport("BRIRITOR.License.IxsaBex_nat.dll", EntryPoint = "j", CharSet = CharSet.Unicode)]
    internal static extern Boolean CheckModuleKeyFallback([MarshalAs(UnmanagedType.BStr)] String p0, Int32 p1);

    [DllImport("BRIRITOR.License.IxsaBex_nat.dll", EntryPoint = "k", CharSet = CharSet.Unicode)]
    internal static extern Boolean CheckModuleKey([MarshalAs(UnmanagedType.BStr)] String p0, Int32 p1);

    [DllImport("BRIRITOR.License.IxsaBex_nat.dll", EntryPoint = "l", CharSet = CharSet.Unicode)]
    internal static extern void ReleaseModule([MarshalAs(UnmanagedType.BStr)] String p0);

    /// <summary>
    /// Set before any work is done, so a later call never repeats the scan, even if the first one
    /// failed.
    /// </summary>
    private static bool initialized = false;

    internal static void SetDebugMode(Boolean enabled)
    {
    }

    /// <summary>
    /// Maps each character code c to 255 - c, so 'A' (65) becomes code 190. Applying it twice gives
    /// back the input. Convert.ToByte throws OverflowException for any character above 255.
    /// </summary>
    internal static String ReverseChars(String text)
    {
        String s = "";
        for (int i = 0; i < text.ToString().Length; i++)
        {
            s += Convert.ToChar(255 - Convert.ToByte(text[i]));
        }
        return s;
    }

    /// <summary>
    /// The decoded bytes are read as UTF-16 little-endian, so "QQA=" (bytes 0x41 0x00) yields "A".
    /// Malformed Base64 throws FormatException.
    /// </summary>
    internal static String DecodeBase64Text(String text)
    {
        byte[] ba = Convert.FromBase64String(text);
        string s = System.Text.Encoding.Unicode.GetString(ba, 0, ba.Length);
        return s;
    }

    internal static Int32 GetDefaultCode()
    {
        return (0);
    }

    internal static Object GetEmptyObject()
    {
        return null;
    }

    internal static void NoOp()
    {
    }

    /// <summary>
    /// If the assembly has no file-backed module in the process, nothing is matched and no native
    /// call is made.
    /// </summary>
    internal static void CheckNativeLibrary()
    {
        if (!initialized)
        {
            initialized = true;
            // Location is compared exactly against each module's FileName, so any difference in
            // path spelling means no match.
            String s = typeof(NativeModuleGuard).Assembly.Location.ToString();
            Int32 i = 0;
            Process proc = Process.GetCurrentProcess();
            for (Int32 j = 0; j < proc.Modules.Count; j++)
            {
                try
                {
                    if (proc.Modules[j].FileName.ToString() == s.ToString())
                    {
                        // ToInt32 narrows the base address to 32 bits to match the Int32 parameter
                        // of the native calls.
                        i = proc.Modules[j].BaseAddress.ToInt32();
                        try
                        {
                            // The Boolean result is discarded. Only a DllNotFoundException changes
                            // the flow, sending it on to the fallback entry point.
                            Boolean returnValue = CheckModuleKey(s, i);
                        }
                        catch (DllNotFoundException)
                        {
                            try
                            {
                                Boolean returnValue = CheckModuleKeyFallback(s, i);
                            }
                            catch (DllNotFoundException)
                            {
                                try
                                {
                                    // Reached only when both entry points fail to load. Exit and
                                    // DoEvents end the application, and any error from the UI
                                    // calls is swallowed.
                                    MessageBox.Show("Can't find native library!  Please install the  native library to your local directory or to your system(32) directory.", "'BRIRITOR.License.IxsaBex_nat.dll' not found!");
                                    Application.Exit();
                                    Application.DoEvents();
                                }
                                catch
                                {
                                }
                            }
                        }
                        // Stops after the first matching module, so the native check runs at most
                        // once.
                        break;
                    }
                }
                catch (DllNotFoundException)
                {
                }
            }
        }
    }



}
