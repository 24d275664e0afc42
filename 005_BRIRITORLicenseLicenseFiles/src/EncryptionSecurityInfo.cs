/*
 * Carries the settings GenerateXML reads to decide whether and how to encrypt the info section of
 * a request; the properties are plain fields with no validation.
 */
using System.Management;
using Microsoft.Win32;
using System.Security.Cryptography.X509Certificates;

namespace BRIRITOR.License.LicenseFiles
{
    public class EncryptionSecurityInfo
    {
        public EncryptionSecurityInfo()
        {
        }
        static EncryptionSecurityInfo()
        {
        }
        RequestFile requestFile;
        public RequestFile RequestFile
        {
            get
            {
                return this.requestFile;
            }
            set
            {
                this.requestFile = value;
            }
        }
        /// <summary>
        /// When true, GenerateXML splits the info section's inner XML into 100-character pieces and
        /// encrypts each one; when false, the section stays readable.
        /// </summary>
        bool encryptInfoSection;
        public bool EncryptInfoSection
        {
            get
            {
                return this.encryptInfoSection;
            }
            set
            {
                this.encryptInfoSection = value;
            }
        }
        /// <summary>
        /// Passed unchanged, together with EncryptionKey, to EncryptionTool.EncryptString for every
        /// piece; it is zero if never set.
        /// </summary>
        int keySize;
        public int KeySize
        {
	        get
	        {
		         return this.keySize;
	        }
	        set
	        {
                this.keySize = value;
	        }
        }
        string decryptionKey;
        public string DecryptionKey
        {
            get
            {
                return this.decryptionKey;
            }
            set
            {
                this.decryptionKey = value;
            }
        }
        /// <summary>
        /// Read only when EncryptInfoSection is true.
        /// </summary>
        string encryptionKey;
        public string EncryptionKey
        {
            get
            {
                return this.encryptionKey;
            }
            set
            {
                this.encryptionKey = value;
            }
        }
    }

}
