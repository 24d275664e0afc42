/*
 * Turns a Base64 literal back into text by reading its bytes as UTF-16 characters.
 */
using System;

internal class LicenseStringHelper
{
    // Base64 -> Unicode (UTF-16) decode
    internal static string DecodeBase64Unicode(string m)
    {
        byte[] n = Convert.FromBase64String(m);
        string o = System.Text.Encoding.Unicode.GetString(n, 0, n.Length);
        return o;
    }
}
