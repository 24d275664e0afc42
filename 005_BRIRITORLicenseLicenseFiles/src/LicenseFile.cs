/*
 * Groups license data as settable properties with no validation: a version, a machine name, a
 * generation time, a hash string, and SoftwareInfo, CustomerInfo and MachineHardwareInfo objects.
 * Nothing here computes HashValue or checks it against the other fields; the class only carries
 * values. Reference-type members start as null, and DateGenerated starts as DateTime.MinValue
 * until it is set.
 */
using System;

namespace BRIRITOR.License.LicenseFiles
{
    public class LicenseFile
    {
        private string mVersion;
        private string mMachineName;
        private DateTime mDateGenerated;
        private string mHashValue;
        private SoftwareInfo mSoftwareInfo;   
        private CustomerInfo mCustomerInfo;
        private MachineHardwareInfo mLicenseInfo;

        public string Version
        {
            get { return mVersion; }
            set { mVersion = value; }
        }

        public string MachineName
        {
            get { return mMachineName; }
            set { mMachineName = value; }
        }
        public DateTime DateGenerated
        {
            get { return mDateGenerated; }
            set { mDateGenerated = value; }
        }

        public string HashValue
        {
            get { return mHashValue; }
            set { mHashValue = value; }
        }

        public SoftwareInfo SoftwareInfo
        {
            get { return mSoftwareInfo; }
            set { mSoftwareInfo = value; }
        }

        public CustomerInfo CustomerInfo
        {
            get { return mCustomerInfo; }
            set { mCustomerInfo = value; }
        }

        /// <summary>
        /// The LicenseInfo property holds the MachineHardwareInfo object stored in mLicenseInfo,
        /// not a LicenceInfo.
        /// </summary>
        public MachineHardwareInfo LicenseInfo
        {
            get { return mLicenseInfo; }
            set { mLicenseInfo = value; }
        }



    }
}
