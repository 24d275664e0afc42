using System;
using System.Collections.Generic;

namespace BRIRITOR.License.LicenseFiles
{
    /// <summary>
    /// Contains the hardware information.
    /// </summary>
    public class MachineHardwareInfo
    {
        #region properties
        /// <summary>
        /// This stays null until it is assigned; no key is generated here.
        /// </summary>
        private string _RandomKey;
        /// <summary>
        /// Random key for encrption.
        /// </summary>
        public string RandomKey
        {
            get { return _RandomKey; }
            set { _RandomKey = value; }
        }

        /// <summary>
        /// Every list property starts as null, and nothing in this class creates a list, so readers
        /// must handle null as well as empty.
        /// </summary>
        private List<string> _ProcessorId;

        /// <summary>
        /// Processor ID.
        /// </summary>
        public List<string> ProcessorId
        {
            get { return _ProcessorId; }
            // The setter keeps the caller's list reference rather than a copy, so later changes to
            // that list show up here.
            set { _ProcessorId = value; }
        }

        private List<string> _ProcessorName;
        /// <summary>
        /// Processor name.
        /// </summary>
        public List<string> ProcessorName
        {
            get { return _ProcessorName; }
            set { _ProcessorName = value; }
        }

        private List<string> _HarddiskVolumeNo;
        /// <summary>
        /// Hard disk volumn number.
        /// </summary>
        public List<string> HarddiskVolumeNo
        {
            get { return _HarddiskVolumeNo; }
            set { _HarddiskVolumeNo = value; }
        }

        private string _WindowsID;
        /// <summary>
        /// Windows ID.
        /// </summary>
        public string WindowsID
        {
            get { return _WindowsID; }
            set { _WindowsID = value; }
        }

        private string _MotherBoardSerialNo;
        /// <summary>
        /// Motherboard serial number.
        /// </summary>
        public string MotherBoardSerialNo
        {
            get { return _MotherBoardSerialNo; }
            set { _MotherBoardSerialNo = value; }
        }

        private string _OSName;
        /// <summary>
        /// Os name.
        /// </summary>
        public string OSName
        {
            get { return _OSName; }
            set { _OSName = value; }
        }

        private string _OSVersion;
        /// <summary>
        /// Os version.
        /// </summary>
        public string OSVersion
        {
            get { return _OSVersion; }
            set { _OSVersion = value; }
        }

        private long _MemorySize;
        /// <summary>
        /// memory size.
        /// </summary>
        public long MemorySize
        {
            // The unit is not fixed by this class, and any value is accepted, including zero or
            // negative.
            get { return _MemorySize; }
            set { _MemorySize = value; }
        }

        private List<string> _NicMAC;
        /// <summary>
        /// Nic MAC.
        /// </summary>
        public List<string> NicMAC
        {
            get { return _NicMAC; }
            set { _NicMAC = value; }
        }

        private int _NumberOfUser;
        /// <summary>
        /// Number of users allowed to access.
        /// </summary>
        public int NumberOfUser
        {
            // This defaults to 0 when never assigned, and the setter does no range check.
            get { return _NumberOfUser; }
            set { _NumberOfUser = value; }
        }

        /// <summary>
        /// Cash management add on product.
        /// </summary>
        private int _CashManagementAddOn;
        /// <summary>
        /// This is an int rather than a bool, so any integer is stored as given; it defaults to 0
        /// when never assigned.
        /// </summary>
        public int CashManagementAddOn
        {
            get { return _CashManagementAddOn; }
            set { _CashManagementAddOn = value; }
        }
        #endregion

    }
}
