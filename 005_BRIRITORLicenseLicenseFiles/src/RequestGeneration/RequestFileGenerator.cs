/*
 * Builds the XML text of a license request. It gathers this machine's details into a fresh
 * RequestFile, takes the customer, software and user-count data from the caller's RequestFile, and
 * writes them as software, customer, machine and info elements, then adds a keyed hash and a new
 * GUID. When EncryptionSecurityInfo asks for it, the info element's content is replaced by
 * encrypted 100-character pieces after the hash has been taken. InitializeRequestFile must run
 * first so the machine fields and lists are filled, and GenerateXML calls it itself. Element and
 * attribute names are produced at run time by StringHelper.DecodeBase64Unicode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Management;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Xml;
using System.Security.Cryptography.X509Certificates;

namespace RequestGeneration
{
    using BRIRITOR.License.LicenseFiles;
    using BRIRITOR.License.TelroRex;

    internal class RequestFileGenerator : IRequestFile
    {
        public RequestFileGenerator()
        {
        }
        static RequestFileGenerator()
        {
        }

        /// <summary>
        /// Returns the finished document as one string. The caller's requestFile is only read and
        /// never reassigned here; its CustomerInfo is taken over as is, so it must be non-null and
        /// have the upper-cased fields set.
        /// </summary>
        public string GenerateXML(EncryptionSecurityInfo securityInfo, ref RequestFile requestFile)
        {
            XmlDocument xmlDocument = new XmlDocument();
            XmlDeclaration declaration = xmlDocument.CreateXmlDeclaration(StringHelper.DecodeBase64Unicode("MQAuADAA"), StringHelper.DecodeBase64Unicode("dQB0AGYALQA4AA=="), null);
            RequestFile structure = new RequestFile();
            // Starts from a freshly initialized structure so that the version, date, machine name
            // and hardware lists come from this machine, not from the caller.
            this.InitializeRequestFile(ref structure);
            structure.CustomerInfo = requestFile.CustomerInfo;
            structure.SoftwareInfo = requestFile.SoftwareInfo;
            // Only the user count is taken from the caller's LicenseInfo at this point; the
            // hardware values written below come from InitializeRequestFile, while
            // CashManagementAddOn is read later from the caller's object.
            structure.LicenseInfo.NumberOfUser = requestFile.LicenseInfo.NumberOfUser;
            XmlElement node, section;
            node = xmlDocument.CreateElement(StringHelper.DecodeBase64Unicode(""));
            node.SetAttribute(StringHelper.DecodeBase64Unicode(""), structure.Version);
            // DocumentElement is still null here, so InsertBefore simply appends the declaration,
            // and the root appended next follows it.
            xmlDocument.InsertBefore(declaration, xmlDocument.DocumentElement);
            xmlDocument.AppendChild(node);
            section = xmlDocument.CreateElement(StringHelper.DecodeBase64Unicode("UwBvAGYAdAB3AGEAcgBlAA=="));
            section.SetAttribute(StringHelper.DecodeBase64Unicode("TgBhAG0AZQA="), structure.SoftwareInfo.Name);
            section.SetAttribute(StringHelper.DecodeBase64Unicode(""), structure.SoftwareInfo.Version);
            section.SetAttribute(StringHelper.DecodeBase64Unicode(""), structure.SoftwareInfo.Serial);
            section.SetAttribute(StringHelper.DecodeBase64Unicode("TABpAGMAZQBuAHMAZQBFAGQAaQB0AGkAbwBuAA=="), structure.SoftwareInfo.LicenseEdition);
            section.SetAttribute(StringHelper.DecodeBase64Unicode("TQBpAG4AbwByAA=="), StringHelper.DecodeBase64Unicode("MQAuADAA"));
            // StandAlone picks one of two fixed flag values for the same attribute.
            if (structure.SoftwareInfo.StandAlone)
            {
                section.SetAttribute(StringHelper.DecodeBase64Unicode("UwB0AGEAbgBkAEEAbABvAG4AZQA="), StringHelper.DecodeBase64Unicode("WQA="));
            }
            else
            {
                section.SetAttribute(StringHelper.DecodeBase64Unicode("UwB0AGEAbgBkAEEAbABvAG4AZQA="), StringHelper.DecodeBase64Unicode("TgA="));
            }
            node.AppendChild(section);
            section = xmlDocument.CreateElement(StringHelper.DecodeBase64Unicode("QwB1AHMAdABvAG0AZQByAA=="));
            // Customer values are wrapped in CDATA by CreateCDataElement; each ToUpper call throws
            // NullReferenceException if its field was left null.
            section.AppendChild(this.CreateCDataElement(xmlDocument, StringHelper.DecodeBase64Unicode("TgBhAG0AZQA="), structure.CustomerInfo.Name.ToUpper()));
            section.AppendChild(this.CreateCDataElement(xmlDocument, StringHelper.DecodeBase64Unicode(""), structure.CustomerInfo.Branch));
            section.AppendChild(this.CreateCDataElement(xmlDocument, StringHelper.DecodeBase64Unicode("QQBkAGQAcgBlAHMAcwAxAA=="), structure.CustomerInfo.Address1.ToUpper()));
            section.AppendChild(this.CreateCDataElement(xmlDocument, StringHelper.DecodeBase64Unicode("QQBkAGQAcgBlAHMAcwAyAA=="), structure.CustomerInfo.Address2.ToUpper()));
            section.AppendChild(this.CreateCDataElement(xmlDocument, StringHelper.DecodeBase64Unicode("QQBkAGQAcgBlAHMAcwAzAA=="), structure.CustomerInfo.Address3.ToUpper()));
            section.AppendChild(this.CreateCDataElement(xmlDocument, StringHelper.DecodeBase64Unicode("QwBpAHQAeQA="), structure.CustomerInfo.City.ToUpper()));
            section.AppendChild(this.CreateCDataElement(xmlDocument, StringHelper.DecodeBase64Unicode(""), structure.CustomerInfo.Postcode));
            section.AppendChild(this.CreateCDataElement(xmlDocument, StringHelper.DecodeBase64Unicode("UwB0AGEAdABlAA=="), structure.CustomerInfo.State.ToUpper()));
            section.AppendChild(this.CreateCDataElement(xmlDocument, StringHelper.DecodeBase64Unicode("QwBvAHUAbgB0AHIAeQA="), structure.CustomerInfo.Country.ToUpper()));
            section.AppendChild(this.CreateCDataElement(xmlDocument, StringHelper.DecodeBase64Unicode(""), structure.CustomerInfo.ContactNo));
            section.AppendChild(this.CreateCDataElement(xmlDocument, StringHelper.DecodeBase64Unicode(""), structure.CustomerInfo.ContactNo2));
            section.AppendChild(this.CreateCDataElement(xmlDocument, StringHelper.DecodeBase64Unicode("QwBvAG4AdABhAGMAdABOAG8ARQB4AHQA"), structure.CustomerInfo.ContactNoExt));
            section.AppendChild(this.CreateCDataElement(xmlDocument, StringHelper.DecodeBase64Unicode("QwBvAG4AdABhAGMAdABOAG8ARQB4AHQAMgA="), structure.CustomerInfo.ContactNoExt2));
            section.AppendChild(this.CreateCDataElement(xmlDocument, StringHelper.DecodeBase64Unicode(""), structure.CustomerInfo.MobileNo));
            section.AppendChild(this.CreateCDataElement(xmlDocument, StringHelper.DecodeBase64Unicode(""), structure.CustomerInfo.MobileNo2));
            section.AppendChild(this.CreateCDataElement(xmlDocument, StringHelper.DecodeBase64Unicode("QwBvAG4AdABhAGMAdABQAGUAcgBzAG8AbgA="), structure.CustomerInfo.ContactPerson.ToUpper()));
            section.AppendChild(this.CreateCDataElement(xmlDocument, StringHelper.DecodeBase64Unicode("QwBvAG4AdABhAGMAdABQAGUAcgBzAG8AbgAyAA=="), structure.CustomerInfo.ContactPerson2.ToUpper()));
            section.AppendChild(this.CreateCDataElement(xmlDocument, StringHelper.DecodeBase64Unicode(""), structure.CustomerInfo.RegNo.ToUpper()));
            section.AppendChild(this.CreateCDataElement(xmlDocument, StringHelper.DecodeBase64Unicode(""), structure.CustomerInfo.FaxNo));
            section.AppendChild(this.CreateCDataElement(xmlDocument, StringHelper.DecodeBase64Unicode(""), structure.CustomerInfo.FaxNo2));
            section.AppendChild(this.CreateCDataElement(xmlDocument, StringHelper.DecodeBase64Unicode(""), structure.CustomerInfo.Email));
            section.AppendChild(this.CreateCDataElement(xmlDocument, StringHelper.DecodeBase64Unicode(""), structure.CustomerInfo.Email2));
            section.AppendChild(this.CreateCDataElement(xmlDocument, StringHelper.DecodeBase64Unicode("UAB1AHIAYwBoAGEAcwBlAEYAcgBvAG0A"), structure.CustomerInfo.PurchaseFromPartner.ToUpper()));
            section.AppendChild(this.CreateCDataElement(xmlDocument, StringHelper.DecodeBase64Unicode(""), structure.CustomerInfo.Website));
            section.AppendChild(this.CreateCDataElement(xmlDocument, StringHelper.DecodeBase64Unicode(""), structure.CustomerInfo.Salutation.ToUpper()));
            section.AppendChild(this.CreateCDataElement(xmlDocument, StringHelper.DecodeBase64Unicode("UwBhAGwAdQB0AGEAdABpAG8AbgAyAA=="), structure.CustomerInfo.Salutation2.ToUpper()));
            section.AppendChild(this.CreateCDataElement(xmlDocument, StringHelper.DecodeBase64Unicode("QgB1AHMAaQBuAGUAcwBzAFQAeQBwAGUA"), structure.CustomerInfo.BusinessType.ToUpper()));
            node.AppendChild(section);
            // Machine name and generation date are direct children of the root and come after the
            // customer section.
            node.AppendChild(this.CreateCDataElement(xmlDocument, StringHelper.DecodeBase64Unicode("TQBhAGMAaABpAG4AZQBOAGEAbQBlAA=="), structure.MachineName));
            // The date is rendered through string.Format with a fixed pattern, so the text depends
            // on the DateGenerated value set when InitializeRequestFile ran.
            node.AppendChild(this.CreateCDataElement(xmlDocument, StringHelper.DecodeBase64Unicode("RABhAHQAZQBHAGUAbgBlAHIAYQB0AGUAZAA="), string.Format(StringHelper.DecodeBase64Unicode("ewAwADoAZABkAC8ATQBNAC8AeQB5AHkAeQB9AA=="), structure.DateGenerated)));
            XmlElement info = xmlDocument.CreateElement(StringHelper.DecodeBase64Unicode("SQBuAGYAbwA="));
            XmlElement newChild = xmlDocument.CreateElement(StringHelper.DecodeBase64Unicode(""));
            // The random key is a GUID created once per InitializeRequestFile call.
            newChild.InnerText = structure.LicenseInfo.RandomKey;
            info.AppendChild(newChild);
            int num;
            // Processor IDs and names are paired by index, so the processors element is written
            // only when both lists have the same count; if the counts differ, the element is left
            // out entirely rather than written in part.
            if (structure.LicenseInfo.ProcessorId.Count == structure.LicenseInfo.ProcessorName.Count)
            {
                newChild = xmlDocument.CreateElement(StringHelper.DecodeBase64Unicode("UAByAG8AYwBlAHMAcwBvAHIAcwA="));
                for (num = 0; num < structure.LicenseInfo.ProcessorId.Count; num++)
                {
                    XmlElement element;
                    element = xmlDocument.CreateElement(StringHelper.DecodeBase64Unicode("UAByAG8AYwBlAHMAcwBvAHIA"));
                    element.SetAttribute(StringHelper.DecodeBase64Unicode(""), structure.LicenseInfo.ProcessorId[num]);
                    element.SetAttribute(StringHelper.DecodeBase64Unicode("bgBhAG0AZQA="), structure.LicenseInfo.ProcessorName[num]);
                    newChild.AppendChild(element);
                }
                info.AppendChild(newChild);
            }
            newChild = xmlDocument.CreateElement(StringHelper.DecodeBase64Unicode(""));
            // One child is added per hard disk volume entry; an empty list still adds an empty
            // container element.
            for (num = 0; num < structure.LicenseInfo.HarddiskVolumeNo.Count; num++)
            {
                XmlElement element2;
                element2 = xmlDocument.CreateElement(StringHelper.DecodeBase64Unicode(""));
                element2.SetAttribute(StringHelper.DecodeBase64Unicode(""), structure.LicenseInfo.HarddiskVolumeNo[num]);
                newChild.AppendChild(element2);
            }
            info.AppendChild(newChild);
            newChild = xmlDocument.CreateElement(StringHelper.DecodeBase64Unicode(""));
            newChild.InnerText = structure.LicenseInfo.WindowsID;
            info.AppendChild(newChild);
            newChild = xmlDocument.CreateElement(StringHelper.DecodeBase64Unicode(""));
            newChild.SetAttribute(StringHelper.DecodeBase64Unicode(""), structure.LicenseInfo.MotherBoardSerialNo);
            info.AppendChild(newChild);
            newChild = xmlDocument.CreateElement(StringHelper.DecodeBase64Unicode("TwBTAA=="));
            newChild.SetAttribute(StringHelper.DecodeBase64Unicode("TgBhAG0AZQA="), structure.LicenseInfo.OSName);
            newChild.SetAttribute(StringHelper.DecodeBase64Unicode(""), structure.LicenseInfo.OSVersion);
            info.AppendChild(newChild);
            newChild = xmlDocument.CreateElement(StringHelper.DecodeBase64Unicode(""));
            // MemorySize is written as its ToString text, which stays 0 if nothing set it after
            // initialization.
            newChild.SetAttribute(StringHelper.DecodeBase64Unicode("UwBpAHoAZQA="), structure.LicenseInfo.MemorySize.ToString());
            info.AppendChild(newChild);
            newChild = xmlDocument.CreateElement(StringHelper.DecodeBase64Unicode("TgBJAEMAcwA="));
            // One child is added per network adapter MAC entry, in list order.
            for (num = 0; num < structure.LicenseInfo.NicMAC.Count; num++)
            {
                XmlElement element3;
                element3 = xmlDocument.CreateElement(StringHelper.DecodeBase64Unicode("TgBJAEMA"));
                element3.SetAttribute(StringHelper.DecodeBase64Unicode("TQBBAEMA"), structure.LicenseInfo.NicMAC[num]);
                newChild.AppendChild(element3);
            }
            info.AppendChild(newChild);
            string str;
            str = "";
            // The add-on flag is read from the caller's requestFile, not the fresh structure; only
            // the value 1 sets a non-empty type, and any other value leaves the attribute empty.
            if (requestFile.LicenseInfo.CashManagementAddOn == 1)
            {
                str = StringHelper.DecodeBase64Unicode("QwA=");
            }
            newChild = xmlDocument.CreateElement(StringHelper.DecodeBase64Unicode("QQBjAGMATABpAGMAZQBuAHMAZQA="));
            newChild.SetAttribute(StringHelper.DecodeBase64Unicode("VAB5AHAAZQA="), str);
            info.AppendChild(newChild);
            node.AppendChild(info);
            HashTool tool;
            string hashValue;
            tool = new HashTool();
            // The hash is computed over the selected node's OuterXml, with the caller's serial as
            // the second argument. It is taken before the hash and GUID elements exist and before
            // any encryption, so it covers readable content and cannot include the hash element.
            hashValue = tool.GetHashValue(xmlDocument.SelectSingleNode(StringHelper.DecodeBase64Unicode("")).OuterXml, requestFile.SoftwareInfo.Serial);
            section = xmlDocument.CreateElement(StringHelper.DecodeBase64Unicode("SABhAHMAaABWAGEAbAB1AGUA"));
            section.SetAttribute(StringHelper.DecodeBase64Unicode(""), hashValue);
            node.AppendChild(section);
            section = xmlDocument.CreateElement(StringHelper.DecodeBase64Unicode(""));
            // A new GUID is added on each call, so two requests built from identical input still
            // differ.
            section.SetAttribute(StringHelper.DecodeBase64Unicode(""), Guid.NewGuid().ToString());
            node.AppendChild(section);

            // Encryption runs last, so the hash above stays computed over plaintext while the
            // transmitted info section holds ciphertext.
            if (securityInfo.EncryptInfoSection)
            {

                List<string> list;
                string innerXml;
                list = new List<string>();
                innerXml = info.InnerXml;
                // Splits the text into 100-character pieces: for 250 characters, k takes the
                // values 0, 100 and 200, giving lengths 100, 100 and 50; for empty text, no piece
                // is made.
                for (int k = 0; k < innerXml.Length; k += 100)
                {
                    if ((innerXml.Length - k) >= 100)
                    {
                        list.Add(innerXml.Substring(k, 100));
                    }
                    else
                    {
                        list.Add(innerXml.Substring(k, innerXml.Length - k));
                    }
                }
                StringBuilder builder;
                EncryptionTool tool2;
                builder = new StringBuilder();
                tool2 = new EncryptionTool();
                foreach (string str4 in list)
                {
                    // Each piece is encrypted separately with the same key size and key, and a
                    // fixed separator follows every piece, including the last.
                    builder.Append(tool2.EncryptString(str4, securityInfo.KeySize, securityInfo.EncryptionKey) + StringHelper.DecodeBase64Unicode("OwA="));
                }
                // Assigning InnerXml parses the joined text as markup and replaces all of info's
                // children; with no pieces, info ends up empty.
                info.InnerXml = builder.ToString();
            }

            // OuterXml returns the whole document, declaration included, without indentation.
            return xmlDocument.OuterXml;

        }
        public string GetProductSerial()
        {
            return "";
        }

        /// <summary>
        /// Builds an element of the given name whose only child is a CDATA section, so characters
        /// such as &lt; and &amp; in value are kept literally instead of being escaped.
        /// </summary>
        private XmlElement CreateCDataElement(XmlDocument document, string name, string value)
        {
            XmlElement element;
            XmlCDataSection cDataSection;
            element = document.CreateElement(name);
            cDataSection = document.CreateCDataSection(value);
            element.AppendChild(cDataSection);
            return element;
        }

        /// <summary>
        /// Replaces whatever the ref argument held with a new RequestFile. It gets version 3.0, the
        /// current local time, this machine's name, an empty hash, blank software and customer
        /// strings, and a hardware record with empty lists and a new random key.
        /// </summary>
        public void InitializeRequestFile(ref RequestFile requestFile)
        {

            requestFile = new RequestFile()
            {
                Version="3.0",
                DateGenerated=DateTime.Now,
                MachineName=Environment.MachineName,
                HashValue="",
            };
            requestFile.SoftwareInfo = new SoftwareInfo()
            {
                Name = "",
                Serial = "",
                StandAlone = false,
                Version = ""
            };
            // Only fourteen of the customer fields get empty strings here and the rest stay null,
            // though GenerateXML then replaces the whole object with the caller's.
            requestFile.CustomerInfo = new CustomerInfo()
            {
                Address1 = "",
                Address2 = "",
                Address3 = "",
                Branch = "",
                City = "",
                ContactNo = "",
                ContactPerson = "",
                Country = "",
                Email = "",
                FaxNo = "",
                Name = "",
                Postcode = "",
                RegNo = "",
                State = ""
            };

            // Lists start empty rather than null so that the loops in GenerateXML can read Count;
            // NumberOfUser here is later overwritten by the caller's value.
            MachineHardwareInfo hardwareInfo = new MachineHardwareInfo()
            {
                HarddiskVolumeNo = new List<string>(),
                MemorySize = 0,
                MotherBoardSerialNo = "",
                NicMAC = new List<string>(),
                NumberOfUser = 0,
                OSName = "",
                OSVersion = "",
                ProcessorId = new List<string>(),
                ProcessorName = new List<string>(),
                RandomKey = Guid.NewGuid().ToString(),
                WindowsID = ""
            };

            // All six calls receive hardwareInfo by ref, so any change each one makes is kept for
            // the next call and for the assignment to LicenseInfo below.
            Win32SysInfo info;
            info = new Win32SysInfo();
            info.ak(ref hardwareInfo);
            info.wQKoRVVOa(ref hardwareInfo);
            info.pRkUKTlg8(ref hardwareInfo);
            info.t4gy72M5H(ref hardwareInfo);
            info.xHiM8mRVy(ref hardwareInfo);
            info.al(ref hardwareInfo);
            // Assigned last, after all six calls have run.
            requestFile.LicenseInfo = hardwareInfo;

        }
    }
}
