/*
 * Turns Base64 text into a string by reading its bytes as UTF-16 little-endian.
 */
using System;

internal class TextEncoding
{
    internal static string DecodeBase64(string p)
    {
        byte[] q = Convert.FromBase64String(p);
        return System.Text.Encoding.Unicode.GetString(q, 0, q.Length);
    }
}
