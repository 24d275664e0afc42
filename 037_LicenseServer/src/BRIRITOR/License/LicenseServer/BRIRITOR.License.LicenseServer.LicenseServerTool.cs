/*
 * Wraps version-specific license-file and product handlers behind one entry point, and passes one
 * shared encryption settings object, filled in by the constructor, to every handler call. Each
 * public method first picks a handler for the product version string through GetLicenseFile. It
 * then passes the request to that handler as a file path, a parsed request object or XML. Both
 * license-generating paths check the request's serial number against the product from
 * GetProductInstance before anything is generated. The path-based overload then hands off to
 * SaveLicenseFile, which writes the result to disk.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;

using BRIRITOR.License.LicenseFiles;
using BRIRITOR.License.LicenseActivation;

namespace BRIRITOR.License.LicenseServer
{
    public class LicenseServerTool
    {
        #region constructor & member
        /// <summary>
        /// Created once per instance, so the keys, key size and flag set in the constructor apply
        /// to every handler call this object makes.
        /// </summary>
        EncryptionSecurityInfo _encryptionSecurityInfo = new EncryptionSecurityInfo();

        /// <summary>
        /// Fills the shared settings with RSA keys in XML form and a 1024-bit key size, and
        /// switches on the info-section flag.
        /// </summary>
        public LicenseServerTool()
        {
            string decryptionKey = "<RSAKeyValue>YOUR_RSA_PRIVATE_KEY_PLACEHOLDER</RSAKeyValue>";
            string encryptionKey = "<RSAKeyValue>YOUR_RSA_PUBLIC_KEY_PLACEHOLDER</RSAKeyValue>";
            int keysize = 1024;

         
            _encryptionSecurityInfo.DecryptionKey = decryptionKey;
            _encryptionSecurityInfo.EncryptionKey = encryptionKey;
            _encryptionSecurityInfo.KeySize = keysize;

            _encryptionSecurityInfo.EncryptInfoSection = true;
        }
        #endregion
        /// <summary>
        /// Compares the version with a single decoded constant. Any other value, including null,
        /// returns null. It is static and keeps no state.
        /// </summary>
        static ILicenseFile GetLicenseFile(string Version)
        {
            if (Version == StringDecoder.DecodeBase64Unicode("OQAuADMA"))
            {
                
                return new LicenseFileV3Ext();

            }

            return null;

        }
        /// <summary>
        /// Uses the same version check as GetLicenseFile, so a version string resolves either to
        /// both a product and a handler or to neither.
        /// </summary>
        private IProduct GetProductInstance(string productVersion)
        {
            IProduct product = null;

            if (productVersion == StringDecoder.DecodeBase64Unicode("OQAuADMA"))
            {
                product = new ProductInfoV9_3();            
            }

      
            return product;
        }

        /// <summary>
        /// Passes the XML, the version and the shared settings to the version's handler and returns
        /// whatever builder the handler produces.
        /// </summary>
        public StringBuilder UpgradeMultiUserRequestFile(StringBuilder xml, string productVersion)
        {
            IProduct product = this.GetProductInstance(productVersion);
            ILicenseFile licensefile = GetLicenseFile(productVersion);
         
            return licensefile.UpgradeMultiUserRequestFile(xml, productVersion, _encryptionSecurityInfo);
        }

        /// <summary>
        /// Takes the serial from the parsed request's SoftwareInfo and returns the generated
        /// license XML as a string without writing any file. An unknown serial raises
        /// InvalidRequestFileException.
        /// </summary>
        public string GenerateLicenseFile(RequestFile requestFile, string productVersion, string serialKey, string sno, string countryCode)
        {
            IProduct product = this.GetProductInstance(productVersion);
            ILicenseFile licensefile = GetLicenseFile(productVersion);
            string serialNo = requestFile.SoftwareInfo.Serial;

            if (product.SerialNoIsExist(serialNo)) 
            {

                return licensefile.GenerateXML(requestFile, productVersion, _encryptionSecurityInfo, sno, countryCode);
            }
            else
                throw new InvalidRequestFileException();
        }
        /// <summary>
        /// Checks that the request file exists, reads the serial from an attribute of the request
        /// XML and validates it with the product before saving the license.
        /// </summary>
        public void GenerateLicenseFile(string requestFilePath, string licenseFilePath, string productVersion, string serialKey, string sno, string countryCode, int noOfUser, bool upgradeMultiUserLicense)
        {
            if (!File.Exists(requestFilePath))
                throw new Exception(StringDecoder.DecodeBase64Unicode("SQBuAHYAYQBsAGkAZAAgAHIAZQBxAHUAZQBzAHQAIABmAGkAbABlACAAcABhAHQAaAA="));
            IProduct product = this.GetProductInstance(productVersion);

            XmlDocument xmld = new XmlDocument();
            xmld.Load(requestFilePath);
            XmlNode xmlNode = xmld.SelectSingleNode("").SelectSingleNode(StringDecoder.DecodeBase64Unicode("UwBvAGYAdAB3AGEAcgBlAA=="));
            string serialNo = xmlNode.Attributes[""].Value;

            if (product.SerialNoIsExist(serialNo))
            {
                
         
                this.SaveLicenseFile( requestFilePath, licenseFilePath, productVersion, serialKey, sno, countryCode,  noOfUser, upgradeMultiUserLicense);
            }
            else
                throw new InvalidRequestFileException();
        }
        private void SaveLicenseFile(string requestFilePath, string licenseFilePath, string productVersion, string serialKey, string sno, string countryCode, int noOfUser, bool upgradeMultiUserLicense)
        {
            ILicenseFile licensefile = GetLicenseFile(productVersion);
        
            XmlDocument xmlD = new XmlDocument();

            // Loading the generated text into an XmlDocument makes malformed output throw here,
            // before the existing license file is touched.
            xmlD.LoadXml( licensefile.GenerateXML(requestFilePath, productVersion, _encryptionSecurityInfo, serialKey, sno, countryCode, noOfUser, upgradeMultiUserLicense));

            // Any earlier file at the output path is removed, so the saved file holds only the new
            // license.
            if (File.Exists(licenseFilePath))
                File.Delete(licenseFilePath);

            xmlD.Save(licenseFilePath);
        }

        public bool RequestedCashManagementLicense(string requestFilePath, string productVersion)
        {
            ILicenseFile licensefile = GetLicenseFile(productVersion);
            // Returns true only when the handler's license type for the request matches a decoded
            // constant. Any other type gives false.
            return licensefile.GetRequestFileAccLicenseType(requestFilePath, _encryptionSecurityInfo) == StringDecoder.DecodeBase64Unicode("QwA=");
        }
        public LicenceInfo GetLicenceInfo(string requestFilePath, string productVersion)
        {
            ILicenseFile licensefile = GetLicenseFile(productVersion);
            // Reads the license details from the request file, using the shared settings for
            // decryption.
            return licensefile.GetLicenceInfo(requestFilePath, _encryptionSecurityInfo);

        }
        public CustomerInfo GetCustomerInfo(string requestFilePath, string productVersion)
        {
            ILicenseFile licensefile = GetLicenseFile(productVersion);
            return licensefile.GetCustomerInfo(requestFilePath, _encryptionSecurityInfo);
        }



    }
}
