/*
 * Reads request files and writes license documents as XML on top of LicenseFileV3. A request file
 * keeps its info section as ';'-separated encrypted chunks. DecryptInfoNode and VerifyRequestFile
 * turn these back into content, and VerifyRequestFile also recomputes a keyed hash over the
 * document and compares it with the stored one. Both GenerateXML overloads build a new document
 * section by section, hash the finished root, append the hash and a fresh GUID, and then may
 * encrypt the info section in 100-character chunks. UpgradeMultiUserRequestFile checks an
 * in-memory request the same way and rewrites it for multi-user use. Every element, attribute and
 * format string is produced by StringDecoder.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using BRIRITOR.License.LicenseActivation;
using BRIRITOR.License.LicenseFiles;
using BRIRITOR.License.TelroRex;
using System.Text;

namespace BRIRITOR.License.LicenseServer
{
    /// <summary>
    /// Holds no fields: every method parses or builds its own XmlDocument, so calls share no state
    /// and can be made in any order.
    /// </summary>
    public class LicenseFileV3Ext : LicenseFileV3
    {
        /// <summary>
        /// Maps a product version string to an IProduct. Exactly one decoded version string yields
        /// a ProductInfoV9_3; any other value, null included, returns null.
        /// </summary>
        private IProduct GetProduct(string productVersion)
        {
            IProduct product = null;
            if (productVersion == StringDecoder.DecodeBase64Unicode("OQAuADMA"))
            {
                product = new ProductInfoV9_3();
            }
            return product;
        }

        /// <summary>
        /// Loads the request from disk and replaces the info element's content with the decrypted
        /// XML. It does not check the hash, unlike VerifyRequestFile. The returned node still
        /// belongs to the loaded document, so its parent and siblings stay reachable.
        /// </summary>
        private XmlNode DecryptInfoNode(string requestFilePath, EncryptionSecurityInfo encryptionSecurityInfo)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, loading does not fetch any external DTD or entity the file refers
            // to.
            doc.XmlResolver = null;
            doc.Load(requestFilePath);
            XmlNode docElement = doc.SelectSingleNode(StringDecoder.DecodeBase64Unicode(""));
            DecryptionTool decrypTool = new DecryptionTool();
            XmlNode infoNode = docElement.SelectSingleNode(StringDecoder.DecodeBase64Unicode("SQBuAGYAbwA="));
            string encrypInfo = infoNode.InnerText;
            string[] encryStrList = encrypInfo.Split(new char[] { ';' }); // split to single entities
            StringBuilder stringbuilder = new StringBuilder();
            foreach (string str in encryStrList)
            {
                // Split leaves an empty piece after a trailing ';', so "A;B;" gives "A", "B" and
                // "". Only the first two reach the decryptor, and whitespace-only pieces are
                // dropped as well.
                if (str.Trim().Length > 0)
                {
                    // Chunks are joined before parsing because the writer cut the text every 100
                    // characters, so a boundary can fall inside a tag and only the full string is
                    // well-formed.
                    stringbuilder.Append(decrypTool.DecryptString(str, encryptionSecurityInfo.KeySize, encryptionSecurityInfo.DecryptionKey));
                }
            }
            // Assigning InnerXml parses the joined string. Malformed decrypted output throws here,
            // and callers turn that into their own exception type.
            infoNode.InnerXml = stringbuilder.ToString();// get the decrypt data
            return infoNode;
        }

        #region ILicenseFileV3 Members

        /// <summary>
        /// Get all the customer information in the request file
        /// </summary>
        /// <param name="requestFilePath">The request file</param>
        /// <param name="encryptionSecurityInfo">The enryption key used</param>
        /// <returns></returns>
        public override CustomerInfo GetCustomerInfo(string requestFilePath, EncryptionSecurityInfo encryptionSecurityInfo)
        {
            // Customer data is read straight from the loaded file without decryption or a hash
            // check. A missing element makes SelectSingleNode return null and the following
            // InnerText throw, so the caller gets either every field or the exception below.
            CustomerInfo info = new CustomerInfo();
            try
            {

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(requestFilePath);

                XmlNode docElement = doc.SelectSingleNode(StringDecoder.DecodeBase64Unicode(""));

                XmlNode customerNode = docElement.SelectSingleNode(StringDecoder.DecodeBase64Unicode("QwB1AHMAdABvAG0AZQByAA=="));

                // Each field is the text of one child element. For elements written by
                // CreateCDataElement, InnerText returns the CDATA content without its section
                // markers.
                info.Address1 = customerNode.SelectSingleNode(StringDecoder.DecodeBase64Unicode("QQBkAGQAcgBlAHMAcwAxAA==")).InnerText;
                info.Address2 = customerNode.SelectSingleNode(StringDecoder.DecodeBase64Unicode("QQBkAGQAcgBlAHMAcwAyAA==")).InnerText;
                info.Address3 = customerNode.SelectSingleNode(StringDecoder.DecodeBase64Unicode("QQBkAGQAcgBlAHMAcwAzAA==")).InnerText;
                info.City = customerNode.SelectSingleNode(StringDecoder.DecodeBase64Unicode("QwBpAHQAeQA=")).InnerText;
                info.ContactNo = customerNode.SelectSingleNode(StringDecoder.DecodeBase64Unicode("")).InnerText;
                info.ContactPerson = customerNode.SelectSingleNode(StringDecoder.DecodeBase64Unicode("QwBvAG4AdABhAGMAdABQAGUAcgBzAG8AbgA=")).InnerText;
                info.Country = customerNode.SelectSingleNode(StringDecoder.DecodeBase64Unicode("QwBvAHUAbgB0AHIAeQA=")).InnerText;
                info.Email = customerNode.SelectSingleNode(StringDecoder.DecodeBase64Unicode("")).InnerText;
                info.FaxNo = customerNode.SelectSingleNode(StringDecoder.DecodeBase64Unicode("")).InnerText;
                info.Name = customerNode.SelectSingleNode(StringDecoder.DecodeBase64Unicode("TgBhAG0AZQA=")).InnerText;
                info.Postcode = customerNode.SelectSingleNode(StringDecoder.DecodeBase64Unicode("")).InnerText;
                info.PurchaseFrom = customerNode.SelectSingleNode(StringDecoder.DecodeBase64Unicode("UAB1AHIAYwBoAGEAcwBlAEYAcgBvAG0A")).InnerText;
                info.RegNo = customerNode.SelectSingleNode(StringDecoder.DecodeBase64Unicode("")).InnerText;
                info.State = customerNode.SelectSingleNode(StringDecoder.DecodeBase64Unicode("UwB0AGEAdABlAA==")).InnerText;
            }
            catch (Exception)
            {
                // The caught exception's details are not passed on; only the exception type tells
                // the caller the file could not be read.
                throw new InvalidLicenseFileFormatException();
            }
            return info;
        }

        /// <summary>
        /// Get the license information in the request file
        /// </summary>
        /// <param name="requestFilePath">The request file</param>
        /// <param name="encryptionSecurityInfo">The enryption key used</param>
        /// <returns></returns>
        public override LicenceInfo GetLicenceInfo(string requestFilePath, EncryptionSecurityInfo encryptionSecurityInfo)
        {
            // Reads hardware details and the account license type from the decrypted info section.
            // Any load, decrypt, parse or lookup failure becomes
            // InvalidLicenseFileFormatException.
            LicenceInfo licenceInfo = new LicenceInfo();
            try
            {
                XmlNode licenceInfoNode = DecryptInfoNode(requestFilePath, encryptionSecurityInfo);


                // read the hardware info
                XmlNode node = licenceInfoNode.SelectSingleNode(StringDecoder.DecodeBase64Unicode("UAByAG8AYwBlAHMAcwBvAHIAcwA="));
                // Only the first child of each hardware group is read. A request listing three
                // processors yields only the first one's attribute, and an empty group leaves the
                // property at its default.
                if (node.ChildNodes.Count >= 1)
                {
                    // The attribute indexer returns null for an absent attribute, so .Value then
                    // throws and ends in the catch below.
                    licenceInfo.ProcessorId = node.ChildNodes[0].Attributes[StringDecoder.DecodeBase64Unicode("")].Value;
                }

                node = licenceInfoNode.SelectSingleNode(StringDecoder.DecodeBase64Unicode(""));
                if (node.ChildNodes.Count >= 1)
                {
                    licenceInfo.HDVolumeNo = node.ChildNodes[0].Attributes[StringDecoder.DecodeBase64Unicode("")].Value;
                }

                // Unlike the hardware groups, this element and its attribute must be present, or
                // the call fails.
                licenceInfo.AccLicense = licenceInfoNode.SelectSingleNode(StringDecoder.DecodeBase64Unicode("QQBjAGMATABpAGMAZQBuAHMAZQA=")).Attributes[StringDecoder.DecodeBase64Unicode("VAB5AHAAZQA=")].Value;
            }
            catch (Exception)
            {
                throw new InvalidLicenseFileFormatException();
            }
            return licenceInfo;
        }

        /// <summary>
        /// Get the account license type information in the request file
        /// </summary>
        /// <param name="requestFilePath">The request file</param>
        /// <param name="encryptionSecurityInfo">The enryption key used</param>
        /// <returns></returns>
        public override string GetRequestFileAccLicenseType(string requestFilePath, EncryptionSecurityInfo encryptionSecurityInfo)
        {
            // Performs the same decryption and lookup as the last step of GetLicenceInfo and skips
            // the hardware data. The whole info section is still decrypted to read one attribute.
            try
            {
                XmlNode licenceInfoNode = DecryptInfoNode(requestFilePath, encryptionSecurityInfo);
                return licenceInfoNode.SelectSingleNode(StringDecoder.DecodeBase64Unicode("QQBjAGMATABpAGMAZQBuAHMAZQA=")).Attributes[StringDecoder.DecodeBase64Unicode("VAB5AHAAZQA=")].Value;
            }
            catch (Exception)
            {
                throw new InvalidLicenseFileFormatException();
            }
        }

        /// <summary>
        /// Create a xml string based on the request file
        /// </summary>
        /// <param name="requestFile"></param>
        /// <param name="productVersion"></param>
        /// <param name="encryptionSecurityInfo"></param>
        /// <param name="sno"></param>
        /// <param name="countryCode"></param>
        /// <returns></returns>
        public override string GenerateXML(RequestFile requestFile, string productVersion, EncryptionSecurityInfo encryptionSecurityInfo, string sno, string countryCode)
        {
            // Builds a license document from an in-memory RequestFile rather than a file. The
            // order of steps matters. All content sections are appended first, and the hash is
            // then taken over the root. The hash and GUID elements come after it, so the hash
            // covers neither of them. Encryption runs last, so the hash is over the plain info
            // content. Any exception, including a null member of requestFile, becomes
            // InvalidRequestFileException.
            try
            {
                // select the product
                IProduct product = GetProduct(productVersion);

                // create the xml
                XmlDocument xmlDoc = new XmlDocument();
                XmlDeclaration dec = xmlDoc.CreateXmlDeclaration(StringDecoder.DecodeBase64Unicode("MQAuADAA"), StringDecoder.DecodeBase64Unicode("dQB0AGYALQA4AA=="), null);

                XmlElement root = xmlDoc.CreateElement(StringDecoder.DecodeBase64Unicode("TABpAGMAZQBuAHMAZQBGAGkAbABlAA=="));
                root.SetAttribute(StringDecoder.DecodeBase64Unicode(""), requestFile.Version);
                // The document is still empty here, so DocumentElement is null. InsertBefore with
                // a null reference node adds the declaration at the end, which puts it ahead of
                // the root appended on the next line.
                xmlDoc.InsertBefore(dec, xmlDoc.DocumentElement);
                xmlDoc.AppendChild(root);

                XmlElement register = xmlDoc.CreateElement(StringDecoder.DecodeBase64Unicode("UwBvAGYAdAB3AGEAcgBlAA=="));
                register.SetAttribute(StringDecoder.DecodeBase64Unicode("TgBhAG0AZQA="), requestFile.SoftwareInfo.Name);
                register.SetAttribute(StringDecoder.DecodeBase64Unicode(""), requestFile.SoftwareInfo.Version);
                register.SetAttribute(StringDecoder.DecodeBase64Unicode(""), requestFile.SoftwareInfo.Serial);
                // The standalone flag is stored as one of two single-character values. The second
                // GenerateXML overload and UpgradeMultiUserRequestFile write the same
                // non-standalone value.
                if (requestFile.SoftwareInfo.StandAlone)
                {
                    register.SetAttribute(StringDecoder.DecodeBase64Unicode("UwB0AGEAbgBkAEEAbABvAG4AZQA="), StringDecoder.DecodeBase64Unicode("WQA="));
                }
                else
                {
                    register.SetAttribute(StringDecoder.DecodeBase64Unicode("UwB0AGEAbgBkAEEAbABvAG4AZQA="), StringDecoder.DecodeBase64Unicode("TgA="));
                }
                root.AppendChild(register);

                register = xmlDoc.CreateElement(StringDecoder.DecodeBase64Unicode("UwBOAE8A"));
                register.SetAttribute(StringDecoder.DecodeBase64Unicode(""), sno);
                root.AppendChild(register);

                register = xmlDoc.CreateElement(StringDecoder.DecodeBase64Unicode("QwB1AHMAdABvAG0AZQByAA=="));
                // CDATA lets customer text containing characters such as '<' or '&' be stored
                // without entity escaping.
                register.AppendChild(CreateCDataElement(xmlDoc, StringDecoder.DecodeBase64Unicode("TgBhAG0AZQA="), requestFile.CustomerInfo.Name));
                register.AppendChild(CreateCDataElement(xmlDoc, StringDecoder.DecodeBase64Unicode("QwBvAG4AdABhAGMAdABQAGUAcgBzAG8AbgA="), requestFile.CustomerInfo.ContactPerson));
                register.AppendChild(CreateCDataElement(xmlDoc, StringDecoder.DecodeBase64Unicode(""), requestFile.CustomerInfo.ContactNo));
                register.AppendChild(CreateCDataElement(xmlDoc, StringDecoder.DecodeBase64Unicode(""), requestFile.CustomerInfo.RegNo));
                register.AppendChild(CreateCDataElement(xmlDoc, StringDecoder.DecodeBase64Unicode(""), requestFile.CustomerInfo.Email));
                root.AppendChild(register);
                root.AppendChild(CreateCDataElement(xmlDoc, StringDecoder.DecodeBase64Unicode("TQBhAGMAaABpAG4AZQBOAGEAbQBlAA=="), requestFile.MachineName));
                // string.Format with a composite format uses the current culture, so the date text
                // can differ between servers with different culture settings.
                root.AppendChild(CreateCDataElement(xmlDoc, StringDecoder.DecodeBase64Unicode("RABhAHQAZQBHAGUAbgBlAHIAYQB0AGUAZAA="), string.Format(StringDecoder.DecodeBase64Unicode("ewAwADoAZABkAC8ATQBNAC8AeQB5AHkAeQB9AA=="), requestFile.DateGenerated)));

                // The info element is filled completely and attached to the root only afterwards,
                // so it is whole by the time the root is hashed.
                XmlElement informationElement = xmlDoc.CreateElement(StringDecoder.DecodeBase64Unicode("SQBuAGYAbwA="));
                XmlElement infoElement = xmlDoc.CreateElement(StringDecoder.DecodeBase64Unicode(""));
                infoElement.InnerText = requestFile.LicenseInfo.RandomKey;
                informationElement.AppendChild(infoElement);

                // Ids and names are read with the same index, so the group is written only when
                // both lists have equal counts. Two ids with two names give two child elements;
                // two ids with one name leave the whole group out.
                if (requestFile.LicenseInfo.ProcessorId.Count == requestFile.LicenseInfo.ProcessorName.Count)
                {
                    infoElement = xmlDoc.CreateElement(StringDecoder.DecodeBase64Unicode("UAByAG8AYwBlAHMAcwBvAHIAcwA="));

                    for (int i = 0; i < requestFile.LicenseInfo.ProcessorId.Count; i++)
                    {
                        XmlElement ele = xmlDoc.CreateElement(StringDecoder.DecodeBase64Unicode("UAByAG8AYwBlAHMAcwBvAHIA"));
                        ele.SetAttribute(StringDecoder.DecodeBase64Unicode(""), requestFile.LicenseInfo.ProcessorId[i]);
                        ele.SetAttribute(StringDecoder.DecodeBase64Unicode("bgBhAG0AZQA="), requestFile.LicenseInfo.ProcessorName[i]);

                        infoElement.AppendChild(ele);
                    }

                    informationElement.AppendChild(infoElement);
                }

                infoElement = xmlDoc.CreateElement(StringDecoder.DecodeBase64Unicode(""));

                // One child per volume number. The group element is appended even when the list is
                // empty.
                for (int i = 0; i < requestFile.LicenseInfo.HarddiskVolumeNo.Count; i++)
                {
                    XmlElement ele = xmlDoc.CreateElement(StringDecoder.DecodeBase64Unicode(""));
                    ele.SetAttribute(StringDecoder.DecodeBase64Unicode(""), requestFile.LicenseInfo.HarddiskVolumeNo[i]);
                    infoElement.AppendChild(ele);
                }

                informationElement.AppendChild(infoElement);

                infoElement = xmlDoc.CreateElement(StringDecoder.DecodeBase64Unicode(""));
                infoElement.InnerText = requestFile.LicenseInfo.WindowsID;
                informationElement.AppendChild(infoElement);

                infoElement = xmlDoc.CreateElement(StringDecoder.DecodeBase64Unicode(""));
                infoElement.SetAttribute(StringDecoder.DecodeBase64Unicode(""), requestFile.LicenseInfo.MotherBoardSerialNo);
                informationElement.AppendChild(infoElement);

                infoElement = xmlDoc.CreateElement(StringDecoder.DecodeBase64Unicode("TwBTAA=="));
                infoElement.SetAttribute(StringDecoder.DecodeBase64Unicode("TgBhAG0AZQA="), requestFile.LicenseInfo.OSName);
                infoElement.SetAttribute(StringDecoder.DecodeBase64Unicode(""), requestFile.LicenseInfo.OSVersion);
                informationElement.AppendChild(infoElement);

                infoElement = xmlDoc.CreateElement(StringDecoder.DecodeBase64Unicode(""));
                infoElement.SetAttribute(StringDecoder.DecodeBase64Unicode("UwBpAHoAZQA="), requestFile.LicenseInfo.MemorySize.ToString());
                informationElement.AppendChild(infoElement);


                infoElement = xmlDoc.CreateElement(StringDecoder.DecodeBase64Unicode("TgBJAEMAcwA="));

                // One child per NIC MAC address. As with the volume group, the container is added
                // even with no entries.
                for (int i = 0; i < requestFile.LicenseInfo.NicMAC.Count; i++)
                {
                    XmlElement ele = xmlDoc.CreateElement(StringDecoder.DecodeBase64Unicode("TgBJAEMA"));
                    ele.SetAttribute(StringDecoder.DecodeBase64Unicode("TQBBAEMA"), requestFile.LicenseInfo.NicMAC[i]);
                    infoElement.AppendChild(ele);
                }

                informationElement.AppendChild(infoElement);

                infoElement = xmlDoc.CreateElement(StringDecoder.DecodeBase64Unicode(""));
                infoElement.SetAttribute(StringDecoder.DecodeBase64Unicode(""), requestFile.LicenseInfo.NumberOfUser.ToString());
                informationElement.AppendChild(infoElement);

                root.AppendChild(informationElement);

                HashTool hashTool = new HashTool();
                // The hash covers the root's OuterXml as it stands now: declaration excluded, info
                // still in plain form, and no hash or GUID element. The software serial is the
                // second argument.
                string hashValue = hashTool.GetHashValue(xmlDoc.SelectSingleNode(StringDecoder.DecodeBase64Unicode("TABpAGMAZQBuAHMAZQBGAGkAbABlAA==")).OuterXml, requestFile.SoftwareInfo.Serial);

                register = xmlDoc.CreateElement(StringDecoder.DecodeBase64Unicode("SABhAHMAaABWAGEAbAB1AGUA"));
                register.SetAttribute(StringDecoder.DecodeBase64Unicode(""), hashValue);
                root.AppendChild(register);
                register = xmlDoc.CreateElement(StringDecoder.DecodeBase64Unicode(""));
                // A new GUID on every call makes two licenses built from identical input differ in
                // their output.
                register.SetAttribute(StringDecoder.DecodeBase64Unicode(""), Guid.NewGuid().ToString());
                root.AppendChild(register);

                if (encryptionSecurityInfo.EncryptInfoSection)
                {
                    List<string> estringList = new List<string>();
                    // The serialized info content is cut into 100-character pieces, the last one
                    // shorter. A 250-character string gives pieces of 100, 100 and 50. An empty
                    // string gives no pieces, and the info element ends up empty.
                    string tstr = informationElement.InnerXml;
                    for (int i = 0; i < tstr.Length; i += 100)
                    {
                        if ((tstr.Length - i) < 100)
                        {
                            estringList.Add(tstr.Substring(i, tstr.Length - i));
                        }
                        else
                        {
                            estringList.Add(tstr.Substring(i, 100));
                        }
                    }

                    StringBuilder sb = new StringBuilder();
                    EncryptionTool encrypTool = new EncryptionTool();
                    foreach (string estr in estringList)
                    {
                        // Each piece is encrypted separately and followed by ';'. This produces
                        // the trailing empty piece that the decrypting methods skip.
                        sb.Append(encrypTool.EncryptString(estr, encryptionSecurityInfo.KeySize, encryptionSecurityInfo.EncryptionKey) + StringDecoder.DecodeBase64Unicode("OwA="));
                    }
                    // The assigned string is parsed as XML content. The ciphertext becomes plain
                    // text only as long as the cipher output contains no markup characters.
                    informationElement.InnerXml = sb.ToString();
                }

                // The returned string includes the XML declaration.
                return xmlDoc.OuterXml;
            }
            catch (Exception)
            {
                throw new InvalidRequestFileException();
            }
        }

        /// <summary>
        /// Create a xml string based on the request file
        /// </summary>
        /// <param name="requestFilePath"></param>
        /// <param name="productVersion"></param>
        /// <param name="encryptionSecurityInfo"></param>
        /// <param name="serialKey"></param>
        /// <param name="sno"></param>
        /// <param name="countryCode"></param>
        /// <param name="noOfUser"></param>
        /// <param name="upgradeMultiUserLicense"></param>
        /// <returns></returns>
        public override string GenerateXML(string requestFilePath, string productVersion, EncryptionSecurityInfo encryptionSecurityInfo,
            string serialKey, string sno, string countryCode, int noOfUser, bool upgradeMultiUserLicense)
        {
            // Builds a license from a request file on disk. The request must first pass
            // VerifyRequestFile, so a request whose hash does not match throws before anything is
            // built. The method copies the software element, customer fields and machine name from
            // the request. It then adds the current date, the country code, product-specific
            // license types and the user count, and hashes and may encrypt the result as the other
            // overload does.
            try
            {

                // select the product
                IProduct product = GetProduct(productVersion);

                // The returned node is the request's document element, with its info content
                // decrypted and its hash element removed.
                XmlNode licenceRequest = VerifyRequestFile(requestFilePath, encryptionSecurityInfo);
                // create the xml
                XmlDocument xmlDoc = new XmlDocument();
                XmlDeclaration dec = xmlDoc.CreateXmlDeclaration(StringDecoder.DecodeBase64Unicode("MQAuADAA"), StringDecoder.DecodeBase64Unicode("dQB0AGYALQA4AA=="), null);

                XmlElement root = xmlDoc.CreateElement(StringDecoder.DecodeBase64Unicode("TABpAGMAZQBuAHMAZQBGAGkAbABlAA=="));
                // Copies one attribute of the request's root onto the new root.
                root.SetAttribute(StringDecoder.DecodeBase64Unicode(""), licenceRequest.Attributes[StringDecoder.DecodeBase64Unicode("")].Value);
                xmlDoc.InsertBefore(dec, xmlDoc.DocumentElement);
                xmlDoc.AppendChild(root);

                // A deep ImportNode copies the element and its attributes into xmlDoc, so the
                // changes below alter only the copy, not the request.
                XmlNode registerElement = xmlDoc.ImportNode(licenceRequest.SelectSingleNode(StringDecoder.DecodeBase64Unicode("UwBvAGYAdAB3AGEAcgBlAA==")), true);
                // For a multi-user upgrade, an attribute of the copied element is passed to the
                // product, and another attribute is replaced by the serial it returns. The
                // standalone attribute is set to the same non-standalone value that the first
                // overload writes.
                if (upgradeMultiUserLicense)
                {
                    string serial = product.GetMultiUserSerial(registerElement.Attributes[StringDecoder.DecodeBase64Unicode("")].Value);

                    // Setting InnerText on a missing attribute throws, which ends in the catch
                    // below.
                    registerElement.Attributes[StringDecoder.DecodeBase64Unicode("UwB0AGEAbgBkAEEAbABvAG4AZQA=")].InnerText = StringDecoder.DecodeBase64Unicode("TgA=");
                    registerElement.Attributes[StringDecoder.DecodeBase64Unicode("")].InnerText = serial;
                }

                root.AppendChild(registerElement);

                XmlElement infoElement = xmlDoc.CreateElement(StringDecoder.DecodeBase64Unicode("UwBOAE8A"));
                infoElement.SetAttribute(StringDecoder.DecodeBase64Unicode(""), sno);
                root.AppendChild(infoElement);

                infoElement = xmlDoc.CreateElement(StringDecoder.DecodeBase64Unicode(""));
                infoElement.SetAttribute(StringDecoder.DecodeBase64Unicode(""), serialKey);
                root.AppendChild(infoElement);


                // The same container is passed to each of the next five calls. The first call
                // attaches it to the root. Each later call appends it again, and AppendChild moves
                // an existing child to the end, so the root keeps one customer element in an
                // unchanged position.
                infoElement = xmlDoc.CreateElement(StringDecoder.DecodeBase64Unicode("QwB1AHMAdABvAG0AZQByAA=="));
                ImportRequestNode(xmlDoc, root, licenceRequest, StringDecoder.DecodeBase64Unicode(""), infoElement);
                // Each path string is an XPath evaluated relative to the request's document
                // element. A path that selects nothing makes the import fail and ends in the
                // catch.
                ImportRequestNode(xmlDoc, root, licenceRequest, StringDecoder.DecodeBase64Unicode("QwB1AHMAdABvAG0AZQByAC8AQwBvAG4AdABhAGMAdABQAGUAcgBzAG8AbgA="), infoElement);
                ImportRequestNode(xmlDoc, root, licenceRequest, StringDecoder.DecodeBase64Unicode(""), infoElement);
                ImportRequestNode(xmlDoc, root, licenceRequest, StringDecoder.DecodeBase64Unicode(""), infoElement);
                ImportRequestNode(xmlDoc, root, licenceRequest, StringDecoder.DecodeBase64Unicode("QwB1AHMAdABvAG0AZQByAC8ARQBtAGEAaQBsAA=="), infoElement);


                // A null container makes ImportRequestNode place the copied node directly under
                // the root.
                ImportRequestNode(xmlDoc, root, licenceRequest, StringDecoder.DecodeBase64Unicode("TQBhAGMAaABpAG4AZQBOAGEAbQBlAA=="), null);

                // The license records the time it was built, not the request's own generation
                // date.
                root.AppendChild(CreateCDataElement(xmlDoc, StringDecoder.DecodeBase64Unicode("RABhAHQAZQBHAGUAbgBlAHIAYQB0AGUAZAA="), string.Format(StringDecoder.DecodeBase64Unicode("ewAwADoAZABkAC8ATQBNAC8AeQB5AHkAeQB9AA=="), DateTime.Now)));
                root.AppendChild(CreateCDataElement(xmlDoc, StringDecoder.DecodeBase64Unicode("QwBvAHUAbgB0AHIAeQBDAG8AZABlAA=="), countryCode));

                //now update the info element
                XmlNode infoNode = xmlDoc.ImportNode(licenceRequest.SelectSingleNode(StringDecoder.DecodeBase64Unicode("SQBuAGYAbwA=")), true);
                String infoStr = infoNode.InnerXml;
                infoStr = infoStr.Replace(StringDecoder.DecodeBase64Unicode("JgBsAHQAOwA="), StringDecoder.DecodeBase64Unicode("PAA="));
                infoStr = infoStr.Replace(StringDecoder.DecodeBase64Unicode("JgBnAHQAOwA="), StringDecoder.DecodeBase64Unicode("PgA="));
                infoNode.InnerXml = infoStr;

                // The version passed to the product comes from the request's software element, not
                // from the copy that may have been changed above.
                String productVer = licenceRequest.SelectSingleNode(StringDecoder.DecodeBase64Unicode("UwBvAGYAdAB3AGEAcgBlAA==")).Attributes[StringDecoder.DecodeBase64Unicode("")].Value;

                String payRollLicType = product.GetPayRollLicenseType(productVer);
                String posLicType = product.GetPosLicenseType(productVer);

                XmlElement typeEle = xmlDoc.CreateElement(StringDecoder.DecodeBase64Unicode(""));

                // The two license types come from the product and are appended inside the copied
                // info element, after its imported children.
                typeEle.SetAttribute(StringDecoder.DecodeBase64Unicode("VAB5AHAAZQA="), payRollLicType);
                infoNode.AppendChild(typeEle);

                typeEle = xmlDoc.CreateElement(StringDecoder.DecodeBase64Unicode("UABvAHMATABpAGMAZQBuAHMAZQA="));
                typeEle.SetAttribute(StringDecoder.DecodeBase64Unicode("VAB5AHAAZQA="), posLicType);
                infoNode.AppendChild(typeEle);

                root.AppendChild(infoNode);

                // This selects the same info node just appended, now reached through the new root.
                XmlNode port = root.SelectSingleNode(StringDecoder.DecodeBase64Unicode("SQBuAGYAbwA="));

                //now update the user number
                XmlElement noOfUserEle = xmlDoc.CreateElement(StringDecoder.DecodeBase64Unicode(""));
                // The user count comes from the argument, not from the request.
                noOfUserEle.SetAttribute(StringDecoder.DecodeBase64Unicode(""), noOfUser.ToString());
                port.AppendChild(noOfUserEle);

                //now update the hash value
                HashTool hashTool = new HashTool();
                // The hash key is an attribute of the request's software element, not of the
                // imported copy changed in the upgrade branch.
                XmlNode reg = licenceRequest.SelectSingleNode(StringDecoder.DecodeBase64Unicode("UwBvAGYAdAB3AGEAcgBlAA=="));
                String hashValue = hashTool.GetHashValue(xmlDoc.SelectSingleNode(StringDecoder.DecodeBase64Unicode("TABpAGMAZQBuAHMAZQBGAGkAbABlAA==")).OuterXml,
                    reg.Attributes[StringDecoder.DecodeBase64Unicode("")].Value);

                string hashElementName = StringDecoder.DecodeBase64Unicode("SABhAHMAaABWAGEAbAB1AGUA");

                infoElement = xmlDoc.CreateElement(hashElementName);
                infoElement.SetAttribute(StringDecoder.DecodeBase64Unicode(""), hashValue);
                root.AppendChild(infoElement);
                infoElement = xmlDoc.CreateElement(StringDecoder.DecodeBase64Unicode(""));
                infoElement.SetAttribute(StringDecoder.DecodeBase64Unicode(""), Guid.NewGuid().ToString());
                root.AppendChild(infoElement);

                //encrypt it
                if (encryptionSecurityInfo.EncryptInfoSection)
                {
                    List<string> estringList = new List<string>();
                    string tstr = port.InnerXml;
                    for (int i = 0; i < (tstr.Length); i += 100)
                    {
                        if ((tstr.Length - i) < 100)
                        {
                            estringList.Add(tstr.Substring(i, tstr.Length - i));
                        }
                        else
                        {
                            estringList.Add(tstr.Substring(i, 100));
                        }
                    }

                    StringBuilder sb = new StringBuilder();
                    EncryptionTool encrypTool = new EncryptionTool();
                    foreach (string estr in estringList)
                    {
                        sb.Append(encrypTool.EncryptString(estr, encryptionSecurityInfo.KeySize, encryptionSecurityInfo.EncryptionKey) + StringDecoder.DecodeBase64Unicode("OwA="));
                    }
                    port.InnerXml = sb.ToString();
                }

                return xmlDoc.OuterXml;
            }
            catch (Exception)
            {
                throw new InvalidRequestFileException();
            }
        }

        /// <summary>
        /// Deep-copies the node selected by xpathStr from the request into xmlDoc. With a
        /// container, the copy goes inside the container and the container is then appended to
        /// license. AppendChild moves a node that is already a child, so repeated calls keep one
        /// container. With a null container, the copy is appended to license directly.
        /// </summary>
        private void ImportRequestNode(XmlDocument xmlDoc, XmlNode license, XmlNode request, string xpathStr, XmlElement mainEle)
        {
            if (mainEle != null)
            {
                XmlNode importNode = xmlDoc.ImportNode(request.SelectSingleNode(xpathStr), true);
                mainEle.AppendChild(importNode);
                license.AppendChild(mainEle);
            }
            else
            {
                XmlNode importNode = xmlDoc.ImportNode(request.SelectSingleNode(xpathStr), true);
                license.AppendChild(importNode);
            }
        }

        /// <summary>
        /// Creates an element whose only child is a CDATA section holding the given text.
        /// </summary>
        private XmlElement CreateCDataElement(XmlDocument xmlDoc, string nodeName, string cdata)
        {
            XmlElement ele = xmlDoc.CreateElement(nodeName);
            XmlCDataSection cEle = xmlDoc.CreateCDataSection(cdata);
            ele.AppendChild(cEle);

            return ele;
        }

        public override StringBuilder UpgradeMultiUserRequestFile(StringBuilder xml, string productVersion, EncryptionSecurityInfo encryptionSecurityInfo)
        {
            // Parses the same XML twice. reqDoc is stripped and decrypted only to check the stored
            // hash and compute a new one. xmlDoc keeps the encrypted layout and receives the
            // changes that are returned. Any failure, including a hash mismatch or an unknown
            // product, returns the StringBuilder that was passed in, unchanged.
            try
            {
                // select the product
                IProduct product = GetProduct(productVersion);

                //do the verify action first
                XmlDocument reqDoc = new XmlDocument();
                reqDoc.XmlResolver = null;
                reqDoc.LoadXml(xml.ToString());

                XmlNode reqRootEle = reqDoc.SelectSingleNode(StringDecoder.DecodeBase64Unicode(""));
                XmlNode reqRegisterEle = reqRootEle.SelectSingleNode(StringDecoder.DecodeBase64Unicode("UwBvAGYAdAB3AGEAcgBlAA=="));

                // This attribute is later handed to GetMultiUserSerial to produce the new serial.
                string productVer = reqRegisterEle.Attributes[StringDecoder.DecodeBase64Unicode("")].Value;

                XmlNode reqHashvalueNode = reqRootEle.SelectSingleNode(StringDecoder.DecodeBase64Unicode("SABhAHMAaABWAGEAbAB1AGUA"));
                string reqHashValue = reqHashvalueNode.Attributes[StringDecoder.DecodeBase64Unicode("")].Value;
                XmlNode reqHdElement = reqRootEle.SelectSingleNode(StringDecoder.DecodeBase64Unicode(""));
                // The hash never covers itself, so its element is removed before rehashing. A
                // second, optional element is removed as well, matching VerifyRequestFile.
                reqRootEle.RemoveChild(reqHashvalueNode);

                // RemoveChild would fail on a null node, so the optional element is removed only
                // if it is present.
                if (reqHdElement != null)
                {
                    reqRootEle.RemoveChild(reqHdElement);
                }

                DecryptionTool decrypTool = new DecryptionTool();
                XmlNode reqInfoNode = reqRootEle.SelectSingleNode(StringDecoder.DecodeBase64Unicode("SQBuAGYAbwA="));
                String encrypInfo = reqInfoNode.InnerText;
                string[] encryStrList = encrypInfo.Split(new char[] { ';' }); // split to single entities
                StringBuilder stringbuilder = new StringBuilder();
                foreach (string str in encryStrList)
                {
                    if (str.Trim().Length > 0)
                    {
                        stringbuilder.Append(decrypTool.DecryptString(str, encryptionSecurityInfo.KeySize, encryptionSecurityInfo.DecryptionKey));
                    }
                }
                // InnerText keeps the decrypted markup as text. The two Replace calls below
                // rewrite its serialized form the same way VerifyRequestFile does, so both compute
                // the hash over the same characters.
                reqInfoNode.InnerText = stringbuilder.ToString();

                HashTool hashtool = new HashTool();
                string tstr = reqRootEle.OuterXml;
                tstr = tstr.Replace(StringDecoder.DecodeBase64Unicode("JgBsAHQAOwA="), StringDecoder.DecodeBase64Unicode("PAA="));
                tstr = tstr.Replace(StringDecoder.DecodeBase64Unicode("JgBnAHQAOwA="), StringDecoder.DecodeBase64Unicode("PgA="));
                // A mismatch throws, and the catch below turns that into returning the input
                // unchanged.
                if (hashtool.GetHashValue(tstr, reqRegisterEle.Attributes[StringDecoder.DecodeBase64Unicode("")].Value) != reqHashValue)
                {
                    throw new InvalidRequestFileException();
                }

                // After the check, the standalone attribute is set to the non-standalone value and
                // the hash is recomputed over the changed, decrypted content, using the same key
                // attribute as the check.
                reqRegisterEle.Attributes[StringDecoder.DecodeBase64Unicode("UwB0AGEAbgBkAEEAbABvAG4AZQA=")].InnerText = StringDecoder.DecodeBase64Unicode("TgA=");
                tstr = reqRootEle.OuterXml;
                tstr = tstr.Replace(StringDecoder.DecodeBase64Unicode("JgBsAHQAOwA="), StringDecoder.DecodeBase64Unicode("PAA="));
                tstr = tstr.Replace(StringDecoder.DecodeBase64Unicode("JgBnAHQAOwA="), StringDecoder.DecodeBase64Unicode("PgA="));
                string hashValue = hashtool.GetHashValue(tstr, reqRegisterEle.Attributes[StringDecoder.DecodeBase64Unicode("")].Value);

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                // A second parse of the untouched input keeps the encrypted info and the nodes
                // that were removed from reqDoc.
                xmlDoc.LoadXml(xml.ToString());
                XmlNode rootEle = xmlDoc.SelectSingleNode(StringDecoder.DecodeBase64Unicode(""));
                XmlNode registerEle = rootEle.SelectSingleNode(StringDecoder.DecodeBase64Unicode("UwBvAGYAdAB3AGEAcgBlAA=="));
                registerEle.Attributes[StringDecoder.DecodeBase64Unicode("UwB0AGEAbgBkAEEAbABvAG4AZQA=")].InnerText = StringDecoder.DecodeBase64Unicode("TgA=");
                registerEle.Attributes[StringDecoder.DecodeBase64Unicode("")].InnerText = product.GetMultiUserSerial(productVer);
                XmlNode hashvalueNode = rootEle.SelectSingleNode(StringDecoder.DecodeBase64Unicode("SABhAHMAaABWAGEAbAB1AGUA"));
                // Only the new hash computed from reqDoc is carried into the output copy; the info
                // section stays encrypted.
                hashvalueNode.Attributes[StringDecoder.DecodeBase64Unicode("")].InnerText = hashValue;

                string tstr2 = xmlDoc.OuterXml;
                tstr2 = tstr2.Replace(StringDecoder.DecodeBase64Unicode("JgBsAHQAOwA="), StringDecoder.DecodeBase64Unicode("PAA="));
                tstr2 = tstr2.Replace(StringDecoder.DecodeBase64Unicode("JgBnAHQAOwA="), StringDecoder.DecodeBase64Unicode("PgA="));


                // The result is a new StringBuilder, so the caller's instance is not modified even
                // on success.
                xml = new StringBuilder(tstr2);

                return xml;
            }
            catch (Exception)
            {
                //if the request is invalid, return the original one
                return xml;
            }
        }

        /// <summary>
        /// Loads the request from disk, decrypts its info section in place as text, and removes the
        /// hash element and an optional second element. It then hashes the remaining document
        /// element, keyed by an attribute of the software element, and compares the result with the
        /// stored value. It returns the modified document element for GenerateXML to copy from. A
        /// missing hash or software element, or a failed decryption, throws.
        /// </summary>
        private XmlNode VerifyRequestFile(string requestFilePath, EncryptionSecurityInfo encryptionSecurityInfo)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(requestFilePath);
            XmlNode docElement = doc.SelectSingleNode(StringDecoder.DecodeBase64Unicode(""));
            XmlNode hashValue = docElement.SelectSingleNode(StringDecoder.DecodeBase64Unicode("SABhAHMAaABWAGEAbAB1AGUA"));
            XmlNode hdNode = docElement.SelectSingleNode(StringDecoder.DecodeBase64Unicode(""));
            XmlNode reg = docElement.SelectSingleNode(StringDecoder.DecodeBase64Unicode("UwBvAGYAdAB3AGEAcgBlAA=="));
            DecryptionTool decrypTool = new DecryptionTool();
            XmlNode infoNode = docElement.SelectSingleNode(StringDecoder.DecodeBase64Unicode("SQBuAGYAbwA="));
            string encrypInfo = infoNode.InnerText;
            string[] encryStrList = encrypInfo.Split(new char[] { ';' }); // split to single entities
            StringBuilder stringbuilder = new StringBuilder();
            foreach (string str in encryStrList)
            {
                if (str.Trim().Length > 0)
                {
                    stringbuilder.Append(decrypTool.DecryptString(str, encryptionSecurityInfo.KeySize, encryptionSecurityInfo.DecryptionKey));
                }
            }
            // The content is stored with InnerText, so the decrypted markup stays as text. This is
            // why the caller reparses it through InnerXml after its own Replace calls.
            infoNode.InnerText = stringbuilder.ToString();// get the decrypt data

            docElement.RemoveChild(hashValue);
            if (hdNode != null)
            {
                // The optional element is removed only when present. RemoveChild needs a node that
                // is a child of this element.
                docElement.RemoveChild(hdNode);
            }
            HashTool hashtool = new HashTool();
            string tstr = docElement.OuterXml;
            tstr = tstr.Replace(StringDecoder.DecodeBase64Unicode("JgBsAHQAOwA="), StringDecoder.DecodeBase64Unicode("PAA="));
            tstr = tstr.Replace(StringDecoder.DecodeBase64Unicode("JgBnAHQAOwA="), StringDecoder.DecodeBase64Unicode("PgA="));
            string hashValue1 = hashtool.GetHashValue(tstr, reg.Attributes[StringDecoder.DecodeBase64Unicode("")].Value);
            // An exact string comparison: any difference in the recomputed hash throws
            // InvalidRequestFileException.
            if (hashValue1 != hashValue.Attributes[StringDecoder.DecodeBase64Unicode("")].Value.ToString())
            {
                throw new InvalidRequestFileException();
            }
            return docElement;
        }
        #endregion
    }
}
