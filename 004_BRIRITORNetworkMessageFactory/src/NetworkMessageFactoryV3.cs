/*
 * Wraps message text in an encrypted envelope and unwraps it again. PackageMessage joins the first
 * fixed disk's device ID, the local time to the minute, an MD5 hash of those two, and the content
 * with commas, then encrypts the result with the base class's password-derived cipher.
 * UnPackageMessage reverses this and returns the content only when the hash matches.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Management; 

namespace BRIRITOR.Network.MessageFactory
{
    public class InvalidNetWorkMessageException : Exception
    {
    }

    public class NetworkMessageFactoryV3 : NetworkMessageFactory
    {
        string PasswordToEncodeMsg
        {
            get
            {
                return "MESSAGE_PASSWORD_PLACEHOLDER";
            }
        }

        public override string PackageMessage(string content)
        {
            StringBuilder sb = new StringBuilder();
            // When no fixed disk is found this is null, so Append adds nothing and the hash covers
            // only the timestamp.
            string harddiskCode = GetWin32_LogicalDiskInfo();
            sb.Append(harddiskCode);
            sb.Append(",");
            DateTime now = DateTime.Now;           
            // Builds a twelve-digit yyyyMMddHHmm stamp; month 3 is padded to "03".
            StringBuilder nowBuilder = new StringBuilder();
            nowBuilder.Append(now.Year);
            if (now.Month < 10)
                nowBuilder.Append("0");
            nowBuilder.Append(now.Month);
            if (now.Day < 10)
                nowBuilder.Append("0");
            nowBuilder.Append(now.Day);
            if (now.Hour < 10)
                nowBuilder.Append("0");
            nowBuilder.Append(now.Hour);
            if (now.Minute <10)
                nowBuilder.Append("0");
            nowBuilder.Append(now.Minute);
            sb.Append(nowBuilder.ToString());
            sb.Append(",");
            sb.Append(GenerateHash(harddiskCode + nowBuilder.ToString()));
            sb.Append(",");            
            sb.Append(content);
            return EncryptString(sb.ToString(),PasswordToEncodeMsg);
        
        }

        public override string UnPackageMessage(string message)
        { 
            string host = DecryptString(message,PasswordToEncodeMsg);
            string[] strs = null;
            // A limit of four parts keeps commas inside the content in the last element.
            strs = host.Split(new char[] { ',' }, 4);
            string harddiskCode = strs[0];
            string datetime = strs[1];
            string hashCode = strs[2];
            string messageContent = strs[3];

            // Recomputes the hash from disk ID and timestamp; a mismatch throws.
            if (VerifyHash(harddiskCode + datetime, hashCode))
                return messageContent;
            else
                throw new InvalidNetWorkMessageException();

             
        }
    }
}
