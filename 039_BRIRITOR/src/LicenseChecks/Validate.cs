using System;
using System.Reflection;
using System.Collections.Generic;
using System.IO;

internal partial class TextHelpers
{
    internal static void ApplyFlag(bool n)
    {
    }

    /// <summary>
    /// Maps each character to 255 minus its low byte, so 'A' (65) becomes char 190; the byte cast
    /// drops the high byte of characters above 255, so applying it twice restores only text whose
    /// characters are all 255 or below.
    /// </summary>
    internal static string InvertChars(string n)
    {
        string text = "";
        for (int index = 0; index < n.Length; ++index)
            text += ((char)(255 - (byte)n[index])).ToString();
        return text;
    }

    /// <summary>
    /// Reads the Base64-decoded bytes as UTF-16 little-endian, two bytes per character; malformed
    /// Base64 makes Convert.FromBase64String throw FormatException.
    /// </summary>
    internal static string DecodeBase64(string n)
    {
        byte[] bytes = Convert.FromBase64String(n);
        return System.Text.Encoding.Unicode.GetString(bytes, 0, bytes.Length);
    }

    internal static int GetZero()
    {
        return 0;
    }

    internal static object GetNull()
    {
        return null;
    }

    internal static void Reset()
    {
    }
}

namespace LicenseChecks
{
    internal class LicenseFileChecker
    {
        /// <summary>
        /// Decodes six file names into a list and tests each for existence under the parent
        /// directory taken from the executing assembly.
        /// </summary>
        private static void m(string[] n)
        {
            string fullName = Directory.GetParent(Assembly.GetExecutingAssembly().FullName).FullName;
            List<string> stringList = new List<string>();
            stringList.Add(TextHelpers.DecodeBase64("VQBCAFMALgBMAGkAYwBlAG4AcwBlAC4ATABpAGMAZQBuAHMAZQBNAGEAbgBhAGcAZQByAEEAQwBDAC4ARABhAHQAYQAuAGQAYQB0AA=="));
            stringList.Add(TextHelpers.DecodeBase64("VQBCAFMALgBMAGkAYwBlAG4AcwBlAC4ATABpAGMAZQBuAHMAZQBNAGEAbgBhAGcAZQByAEEAQwBDAC4ASQBuAGYAbwAuAGQAYQB0AA=="));
            stringList.Add(TextHelpers.DecodeBase64("VQBCAFMALgBMAGkAYwBlAG4AcwBlAC4ATABpAGMAZQBuAHMAZQBNAGEAbgBhAGcAZQByAEIASQBMAC4ARABhAHQAYQAuAGQAYQB0AA=="));
            stringList.Add(TextHelpers.DecodeBase64("VQBCAFMALgBMAGkAYwBlAG4AcwBlAC4ATABpAGMAZQBuAHMAZQBNAGEAbgBhAGcAZQByAEIASQBMAC4ASQBuAGYAbwAuAGQAYQB0AA=="));
            stringList.Add(TextHelpers.DecodeBase64("VQBCAFMALgBMAGkAYwBlAG4AcwBlAC4ATABpAGMAZQBuAHMAZQBNAGEAbgBhAGcAZQByAFAAQQBZAC4ARABhAHQAYQAuAGQAYQB0AA=="));
            stringList.Add(TextHelpers.DecodeBase64("VQBCAFMALgBMAGkAYwBlAG4AcwBlAC4ATABpAGMAZQBuAHMAZQBNAGEAbgBhAGcAZQByAFAAQQBZAC4ASQBuAGYAbwAuAGQAYQB0AA=="));
            // Any exception raised while testing the files is caught and discarded, so a failing
            // path does not propagate out of the loop.
            try
            {
                foreach (string str in stringList)
                {
                    // The path is built by plain concatenation of the directory, a decoded string
                    // and the file name.
                    File.Exists(fullName + TextHelpers.DecodeBase64("XAA=") + str);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
