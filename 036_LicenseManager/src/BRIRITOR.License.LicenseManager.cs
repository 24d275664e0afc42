/*
 * Decodes Base64 into UTF-16 text (Encoding.Unicode); the installer and Lock build file names and
 * format strings this way.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Configuration.Install;
using System.Runtime.Serialization.Formatters.Binary;

internal class LicenseTextHelper
{
    static internal string DecodeBase64(string n)
    {
        byte[] o = Convert.FromBase64String(n);

        string p = Encoding.Unicode.GetString(o, 0, o.Length);
        return p;
    }
}
