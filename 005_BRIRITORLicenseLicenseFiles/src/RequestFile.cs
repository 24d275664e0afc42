/*
 * Holds the data of a license request as a plain container: version and machine name strings, a
 * generation time, a hash string, and the software, customer and machine hardware descriptions.
 * Every property reads and writes one private field directly, with no validation, so values, null
 * included, are kept exactly as callers set them. Nothing here computes or checks the hash; it
 * only carries the string it is given.
 */
using System;

namespace BRIRITOR.License.LicenseFiles
{
    /// <summary>
    /// Summary description for RequestFile.
    /// </summary>
    public class RequestFile
    {
        #region Variable
        private string sVersion;
        private string sMachineName;
        /// <summary>
        /// Stays DateTime.MinValue until DateGenerated is set, because the constructor assigns
        /// nothing.
        /// </summary>
        private DateTime dteGenerated;
        private string sHashValue;
        private SoftwareInfo depSoftInfo;
        private CustomerInfo depCobjCust;
        private MachineHardwareInfo depMachInfo;
        #endregion Variable

        #region constructors
        /// <summary>
        /// Leaves every field at its default: the strings and the three info references are null
        /// until their properties are set.
        /// </summary>
        public RequestFile()
        {
        }
        #endregion

        #region Property
        public string Version
        {
            get
            {
                return sVersion;
            }
            set
            {
                sVersion = value;
            }
        }

        public string MachineName
        {
            get
            {
                return sMachineName;
            }
            set
            {
                sMachineName = value;
            }
        }

        public DateTime DateGenerated
        {
            get
            {
                return dteGenerated;
            }
            set
            {
                dteGenerated = value;
            }
        }

        /// <summary>
        /// Stored and returned as given; no code here derives it from, or checks it against, the
        /// other fields.
        /// </summary>
        public string HashValue
        {
            get
            {
                return sHashValue;
            }
            set
            {
                sHashValue = value;
            }
        }

        public SoftwareInfo SoftwareInfo
        {
            get
            {
                return depSoftInfo;
            }
            set
            {
                depSoftInfo = value;
            }
        }

        public CustomerInfo CustomerInfo
        {
            get
            {
                return depCobjCust;
            }
            set
            {
                depCobjCust = value;
            }
        }

        /// <summary>
        /// Reads and writes the MachineHardwareInfo kept in depMachInfo.
        /// </summary>
        public MachineHardwareInfo LicenseInfo
        {
            get
            {
                return depMachInfo;
            }
            set
            {
                depMachInfo = value;
            }
        }

        #endregion

    }
}
