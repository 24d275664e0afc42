/*
 * Static helpers: a bank-name lookup from resources, and string encryption that strips NUL
 * characters, encodes the text as ASCII, forces the key to 32 bytes, and encrypts with Rijndael
 * under a fixed IV and zero padding, returning Base64. StripNullCharacters is called only by
 * EncryptPadModeZero, before encoding. Calls share no state.
 */
using System;
using System.Linq;
using System.Text;
using System.Resources;

namespace BRIRITOR.AddOn.EllaTor.TalmeTo
{
    public class Common
    {
        /// <summary>
        /// GetBankName
        /// </summary>
        /// <param name="BankCode">BankCode</param>
        /// <returns>BankName</returns>
        public static string GetBankName(string BankCode)
        {
            // The bank code is used as a resource key in Bankcode's ResourceManager; GetString
            // returns null when no entry has that name, so an unknown code yields null rather than
            // an exception.
            return Bankcode.ResourceManager.GetString(BankCode);
        }

        private static string StripNullCharacters( string TextWithNulls ) 
        { 
             // Null and empty input are returned unchanged; otherwise every character equal to
             // zero is dropped, so "A\0B" becomes "AB".
             if( TextWithNulls != null && TextWithNulls.Length > 0 ) 
             { 
                   System.Text.StringBuilder sb = new System.Text.StringBuilder( TextWithNulls.Length ); 
                    foreach( var currentChar in TextWithNulls ) 
                    { 
                       if( currentChar != 0 ) 
                            { 
                                sb.Append( currentChar ); 
                            } 
                    } 
             TextWithNulls = sb.ToString() ; 

             } 

             return TextWithNulls; 
        } 

        /// <summary>
        /// EncryptPadModeZero
        /// </summary>
        /// <param name="TextToBeEncrypted"></param>
        /// <param name="EncryptionKey"></param>
        /// <returns></returns>
        public static string EncryptPadModeZero( string TextToBeEncrypted, string EncryptionKey )
        {
            byte[] RawText = null;
            byte[] Key = null;
            byte[] OutputBuffer = null;
            int nKeyLength = 0;

            System.IO.MemoryStream memStream = new System.IO.MemoryStream();

            byte[] utf8RawText;

            // With NULs removed first, any trailing zero bytes seen after decryption can only be
            // padding from PaddingMode.Zeros. A null text passes through here and then throws at
            // ToCharArray.
            TextToBeEncrypted = StripNullCharacters(TextToBeEncrypted);

            // ASCII turns each character outside its range into '?', so such text is not encrypted
            // as written.
            utf8RawText = Encoding.ASCII.GetBytes(TextToBeEncrypted.ToCharArray());

            RawText = utf8RawText;

            nKeyLength = EncryptionKey.Length;

            // The key is forced to exactly 32 characters, giving a 256-bit key: "secret" becomes
            // "secret" followed by 26 'X's, and a 40-character key keeps only its first 32. A null
            // key throws here.
            if (nKeyLength >= 32)
            {
                //key is too long - chop of exceeding chars
                EncryptionKey = EncryptionKey.Substring(0, 32);
            }
            else
            {
                nKeyLength = EncryptionKey.Length;
                EncryptionKey = EncryptionKey.PadRight(32, 'X');
            }

            Key = System.Text.Encoding.ASCII.GetBytes(EncryptionKey.ToCharArray());

            byte[] bIV =
                                                    {
                                                        0x79, 0xF1,
                                                        0x0A, 0x01,
                                                        0x84, 0x4A,
                                                        0x0B, 0x27,
                                                        0xFF, 0x5B,
                                                        0x2D, 0x4E,
                                                        0x0E, 0xD3,
                                                        0x16, 0x3E
                                                    };

            System.Security.Cryptography.CryptoStream cryptStream;
            System.Security.Cryptography.RijndaelManaged rijndael = new System.Security.Cryptography.RijndaelManaged();

            // Zero padding fills the last 16-byte block with zeros, so 20 text bytes give 32
            // cipher bytes and a 44-character Base64 result.
            rijndael.Padding = System.Security.Cryptography.PaddingMode.Zeros;


            cryptStream = new System.Security.Cryptography.CryptoStream(memStream,
        rijndael.CreateEncryptor(Key, bIV),
        System.Security.Cryptography.CryptoStreamMode.Write);


            cryptStream.Write(RawText, 0, RawText.Length);

            cryptStream.FlushFinalBlock();

            OutputBuffer = memStream.ToArray();

            memStream.Close();

            cryptStream.Close();

            string EncodedString = Convert.ToBase64String(OutputBuffer);

            return EncodedString;

        }
    }
}
