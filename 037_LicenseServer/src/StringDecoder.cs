using System;
using System.Text;

class StringDecoder
{
    internal static string DecodeBase64Unicode(string encoded)
    {
        byte[] bytes = Convert.FromBase64String(encoded);
        return Encoding.Unicode.GetString(bytes, 0, bytes.Length);
    }
}
