/*
 * Holds five string values as plain get/set properties with no checks: a processor id, a volume
 * number, AccLicense, a request file version and that file's generation date. Each value starts as
 * null and takes any string assigned to it. The date is kept as text rather than a DateTime, so no
 * parsing or format rule applies here.
 */
namespace BRIRITOR.License.LicenseFiles
{
    public class LicenceInfo
    {
        private string mProcessorId;
        private string mHDVolumeNo;
        private string mAccLicense;
        private string mRequestFileVersion;
        private string mRequestFileDateGenerated;

        public string ProcessorId
        {
            get { return mProcessorId; }
            set { mProcessorId = value; }
        }

        public string HDVolumeNo
        {
            get { return mHDVolumeNo; }
            set { mHDVolumeNo = value; }
        }

        public string AccLicense
        {
            get { return mAccLicense; }
            set { mAccLicense = value; }
        }

        public string RequestFileVersion
        {
            get { return mRequestFileVersion; }
            set { mRequestFileVersion = value; }
        }

        public string RequestFileDateGenerated
        {
            get { return mRequestFileDateGenerated; }
            set { mRequestFileDateGenerated = value; }
        }
    }
}
