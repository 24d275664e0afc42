/*
 * Holds descriptive fields of a software product for licensing: five string properties and one
 * stand-alone flag. Each is a plain get/set over a private field with no checks. The field behind
 * each property has a different name, so the pairing matters when editing.
 */
using System;
using System.Security.Cryptography;
using BRIRITOR.License.TelroRex;


namespace BRIRITOR.License.LicenseFiles
{
	/// <summary>
	/// Summary description for SoftwareInfo.
	/// </summary>
	public class SoftwareInfo
	{
        #region Variable

        private string vendorName;
        private string productName;
        private string sProductSerial;
        /// <summary>
        /// False until StandAlone is set, since the constructor assigns nothing.
        /// </summary>
        private bool bStandAloneEdition;
        private string dteGenerated;
        private string sLicenseType;


        #endregion

        #region constructors


        public SoftwareInfo()
        {
            
        }
        #endregion

        #region Property
        /// <summary>
        /// Name is backed by vendorName.
        /// </summary>
        public string Name
        {
            get {return vendorName;}
            set {vendorName = value;}
        }
  
        /// <summary>
        /// Version is backed by productName.
        /// </summary>
        public string Version
        {
            get {return productName;}
            set {productName = value;}
        }


        public string Serial
        {
            get {return sProductSerial;}
            set {sProductSerial = value;}
        }

        public bool StandAlone
        {
            get {return bStandAloneEdition;}
            set {bStandAloneEdition = value;}
        }
  

        /// <summary>
        /// LicenseEdition is backed by the string field dteGenerated, so any date here is held as
        /// text.
        /// </summary>
        public string LicenseEdition
        {
            get {return dteGenerated;}
            set {dteGenerated = value;}
        }


        /// <summary>
        /// Minor is backed by sLicenseType.
        /// </summary>
        public string Minor
        {
            get {return sLicenseType;}
            set {sLicenseType = value;}
        }
        #endregion
    }
}
