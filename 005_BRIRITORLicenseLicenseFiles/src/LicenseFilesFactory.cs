/*
 * Chooses a versioned handler for request files and license files and forwards each call to it. A
 * private switch maps a RequestFileType or LicenseFileType value to a new handler object. Each
 * public static method builds one handler, passes the file path and the EncryptionSecurityInfo
 * through, and returns the handler's answer unchanged. Request files are produced by the handler
 * as XML text, which is then parsed and saved to disk; license queries go straight to the
 * ILicenseFile handler. No state is held between calls, so the methods can be called in any order.
 */
using System;
using System.Xml;
using System.IO;

namespace BRIRITOR.License.LicenseFiles
{
    public class LicenseFilesFactory
    {
        public LicenseFilesFactory()
        {
        }

        /// <summary>
        /// Only LicenseFileV3 maps to a handler, and any other value returns null. The public
        /// methods below call through the result without checking it, so for any other type they
        /// throw NullReferenceException.
        /// </summary>
        private static ILicenseFile GetLicenseFileClass(LicenseFileType type)
        {
            switch (type)
            {
                case LicenseFileType.LicenseFileV3:
                    return new LicenseFileV3();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only RequestFileV3 maps to a handler. For any other value the null result makes
        /// CreateRequestFileFromXML throw NullReferenceException at the GenerateXML call.
        /// </summary>
        private static IRequestFile GetRequestFileClass(RequestFileType type)
        {
            switch (type)
            {
                case RequestFileType.RequestFileV3:
                    return new RequestFileV3();
                default:
                    return null;
            }
        }


        /// <summary>
        /// Returns the handler that produced the file, so the caller can keep using it. The ref
        /// parameter is never reassigned here.
        /// </summary>
        public static IRequestFile CreateRequestFileFromXML(string requestFilePath,
              RequestFileType requestFileType,
              ref EncryptionSecurityInfo encryptionSecurityInfo)
        {
            //Generate XML file
            IRequestFile pRequestFileClass = GetRequestFileClass(requestFileType);
            XmlDocument xmlDoc = new XmlDocument();
            // C# cannot pass a property by ref, so RequestFile is first copied into a local. If
            // GenerateXML assigns a new object to that argument, the object lands only in this
            // local and is not stored back on encryptionSecurityInfo.
            RequestFile requestFile = encryptionSecurityInfo.RequestFile;
            // LoadXml parses the generated text before anything touches the disk. Text that is not
            // well-formed XML throws XmlException and leaves any existing file at the path in
            // place.
            xmlDoc.LoadXml(pRequestFileClass.GenerateXML(encryptionSecurityInfo, ref requestFile));
            //save XML file
            if (File.Exists(requestFilePath))
                File.Delete(requestFilePath);
            // The old file is deleted just before this step, so if Save throws, the earlier file
            // is already gone.
            xmlDoc.Save(requestFilePath);
            return pRequestFileClass;
        }

        /// <summary>
        /// Delegates the check to the handler for licenseFileType, passing serialNo and releaseDate
        /// through unchanged. encryptionSecurityInfo is taken by ref but handed on by value, and it
        /// is never reassigned here.
        /// </summary>
        public static bool ValidateLicenseFile(string licenseFilePath, string serialNo, LicenseFileType licenseFileType,
                ref EncryptionSecurityInfo encryptionSecurityInfo, DateTime releaseDate)
        {

            bool IsValid;
            ILicenseFile pLicenseFileClass = GetLicenseFileClass(licenseFileType);
            IsValid = pLicenseFileClass.ValidateLicenseFile(licenseFilePath, serialNo, encryptionSecurityInfo, releaseDate);

            return IsValid;
        }

        /// <summary>
        /// Each getter below follows the same pattern: it builds a fresh handler per call, makes
        /// one forwarded call, and returns the result as is. Nothing is cached, so repeated queries
        /// repeat whatever work the handler does.
        /// </summary>
        public static string GetPayRollLimitedLicenseType(string licenseFilePath, LicenseFileType licenseFileType, ref EncryptionSecurityInfo encryptionSecurityInfo)
        {
            string licenseType;
            ILicenseFile pLicenseFileClass = GetLicenseFileClass(licenseFileType);
            licenseType = pLicenseFileClass.GetPayRollLimitedLicenseType(licenseFilePath, encryptionSecurityInfo);
            return licenseType;
        }

        public static string GetLicenseType(string licenseFilePath, LicenseFileType licenseFileType, ref EncryptionSecurityInfo encryptionSecurityInfo)
        {
            string licenseType;
            ILicenseFile pLicenseFileClass = GetLicenseFileClass(licenseFileType);
            licenseType = pLicenseFileClass.GetLicenseType(licenseFilePath, encryptionSecurityInfo);
            return licenseType;
        }

        public static string GetPosLicenseType(string licenseFilePath, LicenseFileType licenseFileType, ref EncryptionSecurityInfo encryptionSecurityInfo)
        {
            string licenseType;
            ILicenseFile pLicenseFileClass = GetLicenseFileClass(licenseFileType);
            licenseType = pLicenseFileClass.GetPosLicenseType(licenseFilePath, encryptionSecurityInfo);
            return licenseType;
        }

        public static string GetAccLicenseType(string licenseFilePath, LicenseFileType licenseFileType, ref EncryptionSecurityInfo encryptionSecurityInfo)
        {
            string licenseType;
            ILicenseFile pLicenseFileClass = GetLicenseFileClass(licenseFileType);
            licenseType = pLicenseFileClass.GetAccLicenseType(licenseFilePath, encryptionSecurityInfo);
            return licenseType;
        }

        /// <summary>
        /// Returns the handler's int unchanged; this layer applies no range check or default to it.
        /// </summary>
        public static int GetNumberOfUser(string licenseFilePath, LicenseFileType licenseFileType, ref EncryptionSecurityInfo encryptionSecurityInfo)
        {
            int numberOfUser;
            ILicenseFile pLicenseFileClass = GetLicenseFileClass(licenseFileType);
            numberOfUser = pLicenseFileClass.GetNumberOfUser(licenseFilePath, encryptionSecurityInfo);
            return numberOfUser;
        }

        public static string GetSNO(string licenseFilePath, LicenseFileType licenseFileType, ref EncryptionSecurityInfo encryptionSecurityInfo)
        {
            string snNo;
            ILicenseFile pLicenseFileClass = GetLicenseFileClass(licenseFileType);
            snNo = pLicenseFileClass.GetSNO(licenseFilePath, encryptionSecurityInfo);
            return snNo;
        }

        /// <summary>
        /// Returns the handler's MachineHardwareInfo object as given, including null.
        /// </summary>
        public static MachineHardwareInfo GetLicenseHardwareInfo(string licenseFilePath, LicenseFileType licenseFileType, ref EncryptionSecurityInfo encryptionSecurityInfo)
        {
            MachineHardwareInfo machineHardwareInfo;
            ILicenseFile pLicenseFileClass = GetLicenseFileClass(licenseFileType);
            machineHardwareInfo = pLicenseFileClass.GetLicenseHardwareInfo(licenseFilePath, encryptionSecurityInfo);
            return machineHardwareInfo;
        }


        public static string GetCountryCode(string licenseFilePath, LicenseFileType licenseFileType, ref EncryptionSecurityInfo encryptionSecurityInfo)
        {
            string countryCode;
            ILicenseFile pLicenseFileClass = GetLicenseFileClass(licenseFileType);
            countryCode = pLicenseFileClass.GetCountryCode(licenseFilePath, encryptionSecurityInfo);
            return countryCode;
        }

        public static string GetHarddiskVolID(string licenseFilePath, LicenseFileType licenseFileType, ref EncryptionSecurityInfo encryptionSecurityInfo)
        {
            string harddiskVolID;
            ILicenseFile pLicenseFileClass = GetLicenseFileClass(licenseFileType);
            harddiskVolID = pLicenseFileClass.GetHarddiskVolID(licenseFilePath, encryptionSecurityInfo);
            return harddiskVolID;
        }

        public static string GetCustomerName(string licenseFilePath, LicenseFileType licenseFileType, ref EncryptionSecurityInfo encryptionSecurityInfo)
        {
            string customerName;
            ILicenseFile pLicenseFileClass = GetLicenseFileClass(licenseFileType);
            customerName = pLicenseFileClass.GetCustomerName(licenseFilePath, encryptionSecurityInfo);
            return customerName;
        }

        public static string GetCustomerEmail(string licenseFilePath, LicenseFileType licenseFileType, ref EncryptionSecurityInfo encryptionSecurityInfo)
        {
            string customerEmail;
            ILicenseFile pLicenseFileClass = GetLicenseFileClass(licenseFileType);
            customerEmail = pLicenseFileClass.GetCustomerEmail(licenseFilePath, encryptionSecurityInfo);
            return customerEmail;
        }

        public static string GetCustomerTel(string licenseFilePath, LicenseFileType licenseFileType, ref EncryptionSecurityInfo encryptionSecurityInfo)
        {
            string customerTel;
            ILicenseFile pLicenseFileClass = GetLicenseFileClass(licenseFileType);
            customerTel = pLicenseFileClass.GetCustomerTel(licenseFilePath, encryptionSecurityInfo);
            return customerTel;
        }

        /// <summary>
        /// Unlike the other getters, this one returns the call's result directly without a local
        /// variable; the behaviour is the same.
        /// </summary>
        public static CustomerInfo GetCustomerInfo(string licenseFilePath, LicenseFileType licenseFileType, ref EncryptionSecurityInfo encryptionSecurityInfo)
        {
            ILicenseFile pLicenseFileClass = GetLicenseFileClass(licenseFileType);
            return pLicenseFileClass.GetCustomerInfo(licenseFilePath, encryptionSecurityInfo);
        }
    }
}
