using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Management; 


namespace BRIRITOR.Network.MessageFactory
{
    public abstract class NetworkMessageFactory
    {
        public abstract string PackageMessage(string content);

        public abstract string UnPackageMessage(string message);

        protected string GetWin32_LogicalDiskInfo()
        {                  
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDisk Where DriveType = 3");              
            try
            {
            foreach (ManagementObject mo in searcher.Get())
            {              
                foreach (PropertyData data in mo.Properties)             
                {                                                                        
                    if (data.Name == "DeviceID")                
                    {                    
                        if (data.Value != null && data.Value.ToString().Trim().Length > 0)                        
                        {
                            return data.Value.ToString();
                        }                                 
                    }                               
                }                         
            }                                 
            }
            catch (NotImplementedException)
            {
                // No WMI under Mono: as when no fixed disk is found.
            }
            return null;        
        }

        protected string EncryptString(string inputText, string password)
        { 
            RijndaelManaged rijndaelCipher = new RijndaelManaged();
            byte[] plainText = System.Text.Encoding.Unicode.GetBytes(inputText);

            byte[] saltBytes = System.Text.Encoding.ASCII.GetBytes(password.Length.ToString());
            PasswordDeriveBytes secretKey = new PasswordDeriveBytes(password, saltBytes);

            ICryptoTransform encryptor = rijndaelCipher.CreateEncryptor(secretKey.GetBytes(32), secretKey.GetBytes(16));
            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
            cryptoStream.Write(plainText, 0, plainText.Length);
            cryptoStream.FlushFinalBlock();
            byte[] cipherBytes = memoryStream.ToArray();
            memoryStream.Close();
            cryptoStream.Close();

            string cipherText = Convert.ToBase64String(cipherBytes);
            return cipherText;
         } 

        protected string DecryptString(string inputText, string password)
        {
            RijndaelManaged rijndaelCipher = new RijndaelManaged();

            // First we need to turn the input string into a byte array.
            byte[] encryptedData = Convert.FromBase64String(inputText);

            byte[] saltBytes = System.Text.Encoding.ASCII.GetBytes(password.Length.ToString());
            PasswordDeriveBytes secretKey = new PasswordDeriveBytes(password, saltBytes);

            // Create a decryptor from the existing key bytes.
            ICryptoTransform decryptor = rijndaelCipher.CreateDecryptor(secretKey.GetBytes(32), secretKey.GetBytes(16));

            // Create the streams used for decryption. 
            MemoryStream memoryStream = new MemoryStream(encryptedData);
            // Create a CryptoStream. (always use Read mode for decryption).

            CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
            // Since at this point we don't know what the size of decrypted data
            // will be, allocate the buffer long enough to hold ciphertext;
            // plaintext is never longer than ciphertext.
            byte[] plainText = new byte[encryptedData.Length];

            // Start decrypting; a Read may return less than there is, so read until the end.
            int decryptedCount = 0, readCount;
            while ((readCount = cryptoStream.Read(plainText, decryptedCount, plainText.Length - decryptedCount)) > 0)
                decryptedCount += readCount;

            memoryStream.Close();
            cryptoStream.Close();

            // Convert decrypted data into a string.
            string result = System.Text.Encoding.Unicode.GetString(plainText, 0, decryptedCount);
            return result;
         }

        protected string GenerateHash(string inputText)
        {
            //转化为字节流格式
            byte[] bytesToHash, hash;
            MD5 md5 = new MD5CryptoServiceProvider();
            bytesToHash = System.Text.Encoding.Default.GetBytes(inputText);
            hash = md5.ComputeHash(bytesToHash);
            return BitConverter.ToString(hash);
        }

        protected bool VerifyHash(string inputText, string hashcode)
        {
            if (GenerateHash(inputText) == hashcode)
                return true;
            else
                return false;

        }
    }
}
