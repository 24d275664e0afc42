/*
 * Keeps a machine's licenses and mobile license groups in one binary-serialized file. The file's
 * folder comes from a registry setting. Almost every public operation first calls ReadFromFile,
 * which loads the stored container and checks it against this instance's hardware keys. It then
 * recomputes the LSC hash over the identifiers and items and saves again when the stored hash
 * differs. Methods that change anything write the whole container back with WriteToFile. Callers
 * therefore need an instance built with matching keys, and CreateContainer should have made the
 * file before the other methods are used.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using BRIRITOR.Common.License.Base;
using BRIRITOR.Common.LicenseUtils;
using BRIRITOR.Common.License;

namespace BRIRITOR.Common.License
{
    /// <summary>
    /// Serialization uses ISerializable, so only the names written in GetObjectData reach the file;
    /// _hwKeyB is not among them.
    /// </summary>
    [Serializable]
    public class LicenseContainer : ISerializable
    {
        private string _sageInstallationID = null;
        private string _hwKey = null;
        /// <summary>
        /// Alternate hardware key, used only as a second value for ReadFromFile to accept.
        /// </summary>
        private string _hwKeyB = null;
        private string _lhwKey = null;
        /// <summary>
        /// Hash from GenLSC over the identifiers and every item's XML, stored with the container.
        /// </summary>
        private string _lsc = null;
        private List<LicenseItemBase> _licenseList = null;

        private List<MobileLicenseGroup> _mobileLicenseGroupList = null;

        private const string _fileName = "NEST.phx";
        /// <summary>
        /// The registry value and the file name are joined with no separator, so the stored path
        /// must already end with one.
        /// </summary>
        public static string GetContainerFilePath()
        {
            String sLicenseItems = RegistryUtil.GetParameterValue(RegistryUtil.PARAMETER_COMMON.BRIRITOR_LICENSE_CONTAINER_PATH);
            return sLicenseItems + _fileName;
        }



        public LicenseContainer()
        {
        }

        /// <summary>
        /// The hardware keys given here are what ReadFromFile matches the stored file against.
        /// </summary>
        public LicenseContainer(string sageInstallationID, string hwKey, string hwKeyB, string lhwKey)
        {
            _sageInstallationID = sageInstallationID;
            _hwKey = hwKey;
            _hwKeyB = hwKeyB;
            _lhwKey = lhwKey;
        }

        /// <summary>
        /// Item order matters: the same licenses in a different list order produce a different
        /// input string and so a different hash. _hwKeyB is not part of the input.
        /// </summary>
        private string GenLSC()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(_sageInstallationID);
            sb.Append(_hwKey);
            sb.Append(_lhwKey);
            // Null lists add nothing to the input, so an unloaded container hashes only its three
            // identifiers.
            if (_licenseList != null)
            {
                foreach (LicenseItemBase licenseItem in _licenseList)
                {
                    sb.Append(licenseItem.GetXML().InnerXml);
                }
            }
            if (_mobileLicenseGroupList != null)
            {
                foreach (MobileLicenseGroup mobileLicenseGroup in _mobileLicenseGroupList)
                {
                    sb.Append(mobileLicenseGroup.GetXML().InnerXml);
                }
            }
            return Utility.getHash(sb.ToString());
        }

        /// <summary>
        /// Replaces the installation ID and both lists with the stored ones but keeps this
        /// instance's keys. A file whose HWKey matches neither _hwKey nor _hwKeyB raises
        /// FailToOpenContainerException. A missing file raises FileNotFoundException. Any other
        /// failure is written to the console and swallowed, leaving the fields as they were.
        /// </summary>
        private void ReadFromFile()
        {
            Stream stream = null;
            try
            {
                stream = System.IO.File.Open(GetContainerFilePath(), System.IO.FileMode.Open);
                BinaryFormatter formatter = new BinaryFormatter();
                LicenseContainer container = (LicenseContainer)formatter.Deserialize(stream);
                stream.Close();
                stream = null;
                // The stored key is accepted if it equals either key given to this instance.
                if (_hwKey != container._hwKey && _hwKeyB != container._hwKey)
                {
                    throw new FailToOpenContainerException();
                }
                _sageInstallationID = container._sageInstallationID;
                _licenseList = container._licenseList;
                _mobileLicenseGroupList = container._mobileLicenseGroupList;

                // update LSC with new licenses
                _lsc = GenLSC();
                // Example: a file just made by CreateContainer holds a null LSC, so the first read
                // finds a mismatch and rewrites the file with the computed hash.
                if (_lsc != container._lsc)
                {
                    WriteToFile();
                }
            }
            catch (FileNotFoundException fnfEx)
            {
                // Rethrown so callers can tell that no container exists yet.
                throw fnfEx;
            }
            catch (FailToOpenContainerException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// FileMode.Create truncates any existing file, so each write replaces the whole stored
        /// container with the current state of this instance.
        /// </summary>
        private void WriteToFile()
        {
            Stream stream = null;
            try
            {
                // ensure the directory exist
                string directoryPath = Path.GetDirectoryName(GetContainerFilePath());
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }
                stream = System.IO.File.Open(GetContainerFilePath(), System.IO.FileMode.Create, FileAccess.Write);
                BinaryFormatter formatter = new BinaryFormatter();
                // Serializing this calls GetObjectData, which controls what is saved.
                formatter.Serialize(stream, this);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Reloads from disk first, so the XML reflects the file, not unsaved state. The LSC
        /// element sits beside Info under Container, not inside it.
        /// </summary>
        public XmlDocument GetXML()
        {
            ReadFromFile();
            XmlDocument doc = new XmlDocument();
            XmlNode declaration = doc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
            doc.AppendChild(declaration);
            XmlElement containerElement = doc.CreateElement("Container");
            doc.AppendChild(containerElement);
            XmlElement infoElement = doc.CreateElement("Info");
            containerElement.AppendChild(infoElement);
            XmlElement sageInstallationIDElement = doc.CreateElement("SII");

            sageInstallationIDElement.InnerXml = _sageInstallationID;

            infoElement.AppendChild(sageInstallationIDElement);

            XmlElement HWKeyElement = doc.CreateElement("HWKey");

            HWKeyElement.InnerText = _hwKey;

            infoElement.AppendChild(HWKeyElement);

            XmlElement LHWKeyElement = doc.CreateElement("LHWKey");

            LHWKeyElement.InnerText = _lhwKey;

            infoElement.AppendChild(LHWKeyElement);

            XmlElement licenseItemsElement = doc.CreateElement("LicenseItems");
            infoElement.AppendChild(licenseItemsElement);
            // Both lists must be non-null here, which a successful ReadFromFile provides.
            foreach (LicenseItemBase licenseItem in _licenseList)
            {
                XmlElement licenseItemElement = doc.CreateElement("LicenseItem");
                licenseItemElement.InnerXml = licenseItem.GetXML().InnerXml;
                licenseItemsElement.AppendChild(licenseItemElement);
            }

            XmlElement mobileLicenseGroupElement = doc.CreateElement("MobileLicenseGroups");
            infoElement.AppendChild(mobileLicenseGroupElement);
            foreach (MobileLicenseGroup mobileLicenseGroup in _mobileLicenseGroupList)
            {
                XmlElement mobileLicenseGroupChild = doc.CreateElement("MobileLicenseGroup");
                mobileLicenseGroupChild.InnerXml = mobileLicenseGroup.GetXML().InnerXml;
                mobileLicenseGroupElement.AppendChild(mobileLicenseGroupChild);
            }

            XmlElement LSCElement = doc.CreateElement("LSC");

            LSCElement.InnerText = _lsc;

            containerElement.AppendChild(LSCElement);
            return doc;
        }

        /// <summary>
        /// Returns true when the three required identifiers are set, whether or not a file already
        /// existed. An existing file is left untouched. _hwKeyB is not required.
        /// </summary>
        public bool CreateContainer()
        {
            if (_hwKey != null && _lhwKey != null && _sageInstallationID != null)
            {
                // A new container starts with empty lists and a null LSC. The next ReadFromFile
                // fills in the LSC.
                if (!System.IO.File.Exists(GetContainerFilePath()))
                {
                    _licenseList = new List<LicenseItemBase>();
                    _mobileLicenseGroupList = new List<MobileLicenseGroup>();
                    WriteToFile();
                }
                return true;  // if file already exists then return true;
            }
            return false;
        }

        /// <summary>
        /// A demo license is refused (false, nothing written) if any existing license in a superset
        /// family is not the same demo. A matching demo with the same ID, ignoring case, is
        /// replaced. A full license replaces any license with the same ID and every demo whose
        /// family it covers.
        /// </summary>
        public bool AddLicense(LicenseItemBase license)
        {
            ReadFromFile();

            if (license.IsDemoLicense() == true)
            {
                //Checks if there exits a full license for the same product
                List<LicenseItemBase> demoLicensesToRemove = new List<LicenseItemBase>();
                foreach (LicenseItemBase existingLicense in _licenseList)
                {
                    // Example: an existing full license whose family covers the new demo reaches
                    // the else branch below and blocks the demo.
                    if (existingLicense.IsSupersetFamily(license))
                    {
                        //Additional check ... Add Demo License again. Maybe because the ticket was updated
                        if (existingLicense.IsDemoLicense() == true && existingLicense.LicenseID.Equals(license.LicenseID, StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Removal is deferred to after the loop because removing from
                            // _licenseList while enumerating it would throw.
                            demoLicensesToRemove.Add(existingLicense);
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                //Removed old demo license
                foreach (LicenseItemBase demoLicenseToRemove in demoLicensesToRemove)
                {
                    _licenseList.Remove(demoLicenseToRemove);
                }
            }
            else
            {
                // Duplicate IDs are matched ignoring case, so an ID differing only in letter case
                // replaces the old entry.
                _licenseList.RemoveAll(delegate(LicenseItemBase existingLicense)
                {
                    return existingLicense.LicenseID.Equals(license.LicenseID, StringComparison.CurrentCultureIgnoreCase) || (existingLicense.IsDemoLicense() == true && license.IsSupersetFamily(existingLicense));
                });
            }
            // The new license goes at the end, which changes the GenLSC input order.
            _licenseList.Add(license);
            WriteToFile();
            return true;
        }

        /// <summary>
        /// Returns false for a null or empty ID. A missing license counts as success and writes
        /// nothing.
        /// </summary>
        public bool RemoveLicense(string licenseId)
        {
            if (string.IsNullOrEmpty(licenseId))
            {
                return false;
            }
            ReadFromFile();

            // find existing license
            LicenseItemBase existing = _licenseList.Find(delegate(LicenseItemBase lic)
                {
                    // This match is exact and case-sensitive, while GetLicenseItem ignores case.
                    return licenseId.Equals(lic.LicenseID);
                });
            if (existing == null)
            {
                // no existing license - delete is always successful 
                return true;
            }

            // remove existing license
            if (_licenseList.Remove(existing))
            {
                // The file is rewritten only when an entry was actually removed.
                WriteToFile();
                return true;
            }
            return false;	// delete fails
        }

        /// <summary>
        /// Returns the first license whose ID matches ignoring case, or null.
        /// </summary>
        public LicenseItemBase GetLicenseItem(string licenseId)
        {
            ReadFromFile();
            foreach (LicenseItemBase licenseItem in _licenseList)
            {
                if (licenseItem.LicenseID.Equals(licenseId,StringComparison.CurrentCultureIgnoreCase))
                {
                    return licenseItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the live list held by this instance, not a copy. The next ReadFromFile replaces
        /// it with freshly loaded data.
        /// </summary>
        public List<LicenseItemBase> GetLicenseItems()
        {
            ReadFromFile();
            return _licenseList;

        }

        public List<MobileLicenseGroup> GetMobileLicenseGroups()
        {
            ReadFromFile();
            return _mobileLicenseGroupList;
        }

        /// <summary>
        /// Replaces any group with the same ID (ignoring case) and drops every group with a null
        /// ID, then appends the new one and saves. It always returns true.
        /// </summary>
        public bool AddMobileLicenseGroup(MobileLicenseGroup mlg)
        {
            ReadFromFile();

            // Each time user is activating MLicense group, remove the exsiting and add new MlicenseGroup license
            _mobileLicenseGroupList.RemoveAll(delegate(MobileLicenseGroup existingMlg)
            {
                // Null IDs are tested first so Equals is never called on a null Id.
                return (existingMlg.Id == null) || (existingMlg.Id.Equals(mlg.Id, StringComparison.CurrentCultureIgnoreCase));
            });

            _mobileLicenseGroupList.Add(mlg);
            WriteToFile();
            return true;
        }

        /// <summary>
        /// Removes with the same rule as AddMobileLicenseGroup, so groups with a null ID are
        /// dropped too.
        /// </summary>
        public bool RemoveMobileLicenseGroup(MobileLicenseGroup mlg)
        {
            ReadFromFile();

            _mobileLicenseGroupList.RemoveAll(delegate(MobileLicenseGroup existingMlg)
            {
                return (existingMlg.Id == null) || (existingMlg.Id.Equals(mlg.Id, StringComparison.CurrentCultureIgnoreCase));
            });

            // The file is saved and true returned even when nothing matched.
            WriteToFile();
            return true;
        }

        #region ISerializable Members
        /// <summary>
        /// Called by BinaryFormatter during deserialization. The names must match those written in
        /// GetObjectData.
        /// </summary>
        protected LicenseContainer(SerializationInfo info, StreamingContext ctxt)
        {
            _licenseList = (List<LicenseItemBase>)info.GetValue("LicenseList", typeof(List<LicenseItemBase>));
            _hwKey = (string)info.GetValue("HWKey", typeof(string));
            _sageInstallationID = (string)info.GetValue("SageInstallationID", typeof(string));
            _lhwKey = (string)info.GetValue("LHWKey", typeof(string));
            _lsc = (string)info.GetValue("LSC", typeof(string));

            try
            {
                // SerializationInfo.GetValue throws when the name is absent.
                _mobileLicenseGroupList = (List<MobileLicenseGroup>)info.GetValue("MobileLicenseGroupList", typeof(List<MobileLicenseGroup>));
            }
            catch
            {
                // A file saved without a mobile group list therefore loads with an empty list
                // instead of failing.
                _mobileLicenseGroupList = new List<MobileLicenseGroup>();
            }

        }

        /// <summary>
        /// Adding or renaming an entry here needs a matching change in the deserialization
        /// constructor, or existing files will fail to load.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("SageInstallationID", _sageInstallationID);
            info.AddValue("HWKey", _hwKey);
            info.AddValue("LHWKey", _lhwKey);
            info.AddValue("LicenseList", _licenseList);
            info.AddValue("LSC", _lsc);
            info.AddValue("MobileLicenseGroupList", _mobileLicenseGroupList);
        }

        #endregion
    }
}
