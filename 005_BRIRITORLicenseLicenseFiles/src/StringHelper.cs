/*
 * Two string helpers: InvertChars flips each character against 255, and DecodeBase64Unicode reads
 * Base64 bytes as UTF-16 little-endian text.
 */
using System;
using System.Text;
using System.Management;
using Microsoft.Win32;
using System.Security.Cryptography.X509Certificates;

internal partial class StringHelper
{
    internal static string InvertChars(string text)
    {
        string str = "";
        for (int i = 0; i < text.Length; i++)
        {
            // The byte cast keeps only the low 8 bits: 'A' (65) becomes 190.
            str = str + ((char)(((byte)255) - ((byte)text[i])));
        }
        return str;
    }
    internal static string DecodeBase64Unicode(string base64String)
    {
        byte[] rawBytes = Convert.FromBase64String(base64String);
        return System.Text.Encoding.Unicode.GetString(rawBytes, 0, rawBytes.Length);
    }
}
