/*
 * Abstract, serializable contract for one license entry, identified by LicenseID, loaded from an
 * XML string via Initialise, exported via GetXML, and compared with other entries by family.
 */
using System;
using System.ComponentModel.Design;
using System.Xml;

namespace BRIRITOR.Common.License.Base
{
    /// <summary>
    /// Summary description for LicenseItemBase.
    /// </summary>
    [Serializable]
    public abstract class LicenseItemBase
    {
        public abstract string LicenseID { get; }
        public abstract XmlDocument GetXML();

        public abstract bool isInitialise();
        public abstract void Initialise(string XML);

        public abstract bool IsDemoLicense();
        public abstract bool IsSameFamily(LicenseItemBase License);
        public abstract bool IsSupersetFamily(LicenseItemBase License);
    }
}
