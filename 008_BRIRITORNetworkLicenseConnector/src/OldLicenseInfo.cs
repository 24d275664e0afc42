/*
 * Finds the serial number recorded in a legacy license XML file for one product family. The
 * constructor picks a folder and a ranked list of accepted serials by family. It then scans that
 * folder for LIC-*.xml files and keeps the parsed document whose serial ranks earliest in the
 * list. The SNO value from that document becomes Sno, which stays empty when no file qualifies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using BRIRITOR.Phoenix.License;

namespace BRIRITOR.Network.LicenseConnector
{
    internal class OldLicenseInfo
    {
        private string _licensePath;
        /// <summary>
        /// Maps each accepted serial to its rank, where a lower number is preferred; ranks follow
        /// the order of AddLicenseSerial calls.
        /// </summary>
        Dictionary<string, int> _licenseSerialMap = new Dictionary<string, int>();

        /// <summary>
        /// Stays empty unless a matching license file is found and read.
        /// </summary>
        private string _sno = "";
        public string Sno
        {
            get { return _sno; }
        }

        public OldLicenseInfo(ProductSku.Family productFamily)
        {
            // A family not listed here leaves _licensePath null, so no folder is searched and Sno
            // stays empty.
            switch (productFamily)
            {
                case ProductSku.Family.ACC:
                    _licensePath = @"C:\UBSACC90";
                    AddLicenseSerial("ACC-SOTTI");
                    AddLicenseSerial("ACC-SOTTW");
                    AddLicenseSerial("ACC-LEKOI");
                    AddLicenseSerial("ACC-LEKOJ");
                    AddLicenseSerial("ACC-0YBYI");
                    AddLicenseSerial("ACC-0YBYS");
                    break;
                case ProductSku.Family.CRA:
                    _licensePath = @"C:\UBSACC90";
                    AddLicenseSerial("935-ACC-KQJ2S");
                    AddLicenseSerial("ACC-KQJ2S");
                    break;
                case ProductSku.Family.INV:
                    _licensePath = @"C:\UBSSTK90";
                    AddLicenseSerial("BIL-F014I");
                    AddLicenseSerial("BIL-F014C");
                    AddLicenseSerial("BIL-MX9OI");
                    AddLicenseSerial("BIL-MX9ON");
                    break;
                case ProductSku.Family.IVA:
                    _licensePath = @"C:\UBSSTK90";
                    AddLicenseSerial("935-BIL-XLPHF");
                    AddLicenseSerial("BIL-XLPHF");
                    break;
                case ProductSku.Family.PAY:
                    _licensePath = @"C:\UBSPAY90";
                    AddLicenseSerial("PAY-VIPVC");
                    AddLicenseSerial("PAY-E9RGO");
                    AddLicenseSerial("PAY-KJROM");
                    AddLicenseSerial("PAY-8SCLD");
                    break;
                case ProductSku.Family.PAR:
                    _licensePath = @"C:\UBSPAY90";
                    AddLicenseSerial("935-PAY-N6EIN");
                    AddLicenseSerial("PAY-N6EIN");
                    break;
                case ProductSku.Family.POS:
                    _licensePath = @"C:\BRIRITOR Software\UBSPOS2003";
                    AddLicenseSerial("POS-T96I9");
                    AddLicenseSerial("POS-VGC55");
                    break;
            }

            if (_licensePath != null && Directory.Exists(_licensePath))
            {
                // Rank of the best file so far; starting at int.MaxValue lets the first listed
                // serial found win.
                int minLicenseOrder = int.MaxValue;

                XmlDocument doc = null;

                foreach (string filePath in Directory.GetFiles(_licensePath, "LIC-*.xml"))
                {
                    // Drops the four-character "LIC-" prefix and upper-cases the rest, so
                    // "LIC-ACC-SOTTW.xml" yields "ACC-SOTTW", rank 1 for ACC.
                    string licenseSerial = Path.GetFileNameWithoutExtension(filePath).Substring(4).ToUpper();

                    // Only parses files that rank better than the current best, e.g. with rank 1
                    // already chosen a rank 3 file is skipped and a rank 0 file replaces it.
                    if (_licenseSerialMap.ContainsKey(licenseSerial) && _licenseSerialMap[licenseSerial] < minLicenseOrder)
                    {
                        // Any failure here, such as malformed XML or a missing Software node or
                        // Serial attribute, skips that file silently.
                        try
                        {
                            XmlDocument d = new XmlDocument();
                            d.XmlResolver = null;
                            d.Load(filePath);

                            XmlNode node0 = d.SelectSingleNode("LicenseFile/Software");

                            // The serial inside the file must match its name as well.
                            if (node0.Attributes["Serial"].Value.ToUpper().Equals(licenseSerial))
                            {
                                doc = d;
                                minLicenseOrder = _licenseSerialMap[licenseSerial];
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                if (doc != null)
                {
                    // Outside the try, so a missing SNO node or value attribute throws out of the
                    // constructor.
                    XmlNode node = doc.SelectSingleNode("LicenseFile/SNO");
                    _sno = node.Attributes["value"].Value;
                }
            }
        }

        private void AddLicenseSerial(string licenseSerial)
        {
            // Using Count before adding gives ranks 0, 1, 2 in call order; a repeated serial would
            // make Add throw.
            _licenseSerialMap.Add(licenseSerial, _licenseSerialMap.Count);
        }
    }
}
