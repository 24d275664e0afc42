/*
 * Provides static string transforms. Encrypt changes each character from its low byte, while
 * Decrypt reads Base64 and treats the bytes as UTF-16 text.
 */
using System;
using System.Text;

namespace BRIRITOR.License.LicenseFiles
{
    class DataEncryption
    {
        // Methods
        static DataEncryption()
        {
            
        }

        internal static void SetEncryptionType(bool newValue)
        {
        }

        internal static string Encrypt(string source)
        {
            string result = "";
            for (int index = 0; index < source.Length; index++)
            {
                // Narrows each char to its low byte and subtracts it from 255, so 'A' (65) becomes
                // char 190. Above U+00FF the high byte is dropped first, and an empty source gives
                // "".
                result += (char)(0xff - (byte)source[index]);
            }
            string output = result;
            return output;
        }

        internal static string Decrypt(string data)
        {

            // Throws FormatException for invalid Base64. The bytes are then read as little-endian
            // UTF-16, two per character.
            byte[] bytes = Convert.FromBase64String(data);
            string text = Encoding.Unicode.GetString(bytes, 0, bytes.Length);
            return text;
        }

        internal static int GetHardDiskSerialNo()
        {

            return 0;

        }
        internal static object GetProcessorID()
        {

            return null;

        }
        internal static void StopEmailManager()
        {

        }



        // Fields
        private static bool initialized;
        private static bool firstOption = false;
        private static bool secondOption = false;
        private static bool thirdOption = false;


    }
}
