/*
 * Turns Base64 text into a string by reading its bytes as UTF-16.
 */
using System;

internal class Strings
{
    internal static string DecodeBase64(string text)
    {
        byte[] data = Convert.FromBase64String(text);
        return System.Text.Encoding.Unicode.GetString(data, 0, data.Length);
    }
}
