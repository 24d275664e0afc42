/*
 * Bundles two key strings, a key size, an info-section flag and a RequestFile reference into one
 * object with settable properties. Each property only stores and returns its field. Nothing here
 * checks values or links them, so KeySize starts at 0, EncryptInfoSection at false, and the keys
 * and RequestFile at null until set.
 */
namespace BRIRITOR.License.LicenseFiles
{
    public class EncryptionSecurityInfo
    {
        // Properties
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

        public int KeySize
        {
            get
            {
                return this.keySize;
            }
            set
            {
                // No range check is made: zero or negative sizes are kept, and nothing ties this
                // number to the length of either key string.
                this.keySize = value;
            }
        }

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


        // Fields
        private string encryptionKey;
        private string decryptionKey;
        private int keySize;
        private bool encryptInfoSection;
        private RequestFile requestFile;
    }
}
