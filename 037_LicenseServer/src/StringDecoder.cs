/*
 * Converts Base64 text into bytes and reads them as UTF-16 little-endian (Encoding.Unicode). Input
 * that is not valid Base64 throws FormatException.
 */
using System;
using System.Text;

class StringDecoder
{
    internal static string DecodeBase64Unicode(string encoded)
    {
        byte[] bytes = Convert.FromBase64String(encoded);
        return Encoding.Unicode.GetString(bytes, 0, bytes.Length);
    }
    // 002 calls the same decoder under these names
    internal static string Decode(string encoded) { return DecodeBase64Unicode(encoded); }
    internal static string j(string encoded) { return DecodeBase64Unicode(encoded); }
}
