/*
 * Decodes Base64 text and reads the bytes as UTF-16 little-endian; invalid Base64 throws
 * FormatException.
 */
using System;
using System.Text;

internal static partial class StringHelper
{
    internal static string DecodeBase64Text(string text)
    {
        byte[] bytes = Convert.FromBase64String(text);
         string result = Encoding.Unicode.GetString(bytes, 0, bytes.Length);
         return result;
    }
}
