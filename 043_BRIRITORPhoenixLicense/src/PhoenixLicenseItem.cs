using System;
using System.Xml;
using System.Xml.Serialization;

using BRIRITOR.Common.License.Base;

namespace BRIRITOR.Phoenix.License
{
	/// <summary>
	/// Summary description for PhoenixLicenseItem.
	/// </summary>
	[Serializable()]
	public class PhoenixLicenseItem : LicenseItemBase
    {
        /// <summary>
        /// License ID, generated from the serial number
        /// </summary>
        public override String LicenseID
        {
            get
            {
                // The product code is passed but not used. The ID is just the serial number, and a
                // null or empty serial gives null.
                return GenerateLicenseId(ProductCode, SNO);
            }
        }

        private static String GenerateLicenseId(String productCode, String sno)
        {
            if (String.IsNullOrEmpty(sno))
            {
                return null;
            }
            return sno;
        }

        /// <summary>
        /// Serial number
        /// </summary>
		public String SNO {get; set;}

        /// <summary>
        /// Number of concurrent users
        /// </summary>
		public int NumberOfUser {get; set;}

        /// <summary>
        /// Activation code
        /// </summary>
		public String ActivationCode {get; set;}

        /// <summary>
        /// Expiry date of sage cover
        /// </summary>
		public DateTime SageCoverEndDate {get; set;}

        /// <summary>
        /// Product code
        /// </summary>
		public String ProductCode {get; set;}

        /// <summary>
        /// Remark for this license
        /// </summary>
		public String Remark {get; set;}

        /// <summary>
        /// License code
        /// </summary>
		public String LicenseCode {get; set;}

        /// <summary>
        /// Expiry date of the license. DateTime.MinValue means this license has no expiry date
        /// </summary>
		public DateTime LicenseExpiryDate {get; set;}

        /// <summary>
        /// Extra properties
        /// </summary>
        public String ExtraProperties { get; set; }

        /// <summary>
        /// General properties
        /// </summary>
        public String GeneralProperties { get; set; }


        /// <summary>
        /// Return the XMLDocument that represents this license.
        /// </summary>
        /// <returns></returns>
        public override System.Xml.XmlDocument GetXML()
        {
            // The document is one LicenseContent element with every value as an attribute.
            // Initialise reads the same names back, so renaming one breaks loading of saved
            // licences.
            XmlDocument licenseDoc = new XmlDocument();
            XmlElement root = licenseDoc.CreateElement("LicenseContent");
            licenseDoc.AppendChild(root);

            this.addAttribute("ProductCode", this.ProductCode, ref root, licenseDoc);
            this.addAttribute("SNO", SNO, ref root, licenseDoc);
            this.addAttribute("NumberOfUser", Convert.ToString(this.NumberOfUser), ref root, licenseDoc);
            this.addAttribute("ActivationCode", ActivationCode, ref root, licenseDoc);
            this.addAttribute("Remark", Remark, ref root, licenseDoc);
            this.addAttribute("LicenseCode", LicenseCode, ref root, licenseDoc);

            // set the attribute to string with format year-month-day
            // in build2008, Convert.ToString(DateTimeVal) will give a date string with culute specific date string
            System.Text.StringBuilder dateStrOutBuilder = new System.Text.StringBuilder();
            // Dates are written without zero padding, e.g. 5 March 2012 as "2012-3-5" and
            // DateTime.MinValue as "1-1-1". Initialise splits on '-', so both read back unchanged.
            dateStrOutBuilder.Append(SageCoverEndDate.Year);
            dateStrOutBuilder.Append("-");
            dateStrOutBuilder.Append(SageCoverEndDate.Month);
            dateStrOutBuilder.Append("-");
            dateStrOutBuilder.Append(SageCoverEndDate.Day);
            this.addAttribute("SageCoverEndDate", dateStrOutBuilder.ToString(), ref root, licenseDoc);
            dateStrOutBuilder.Length = 0;
            dateStrOutBuilder.Append(LicenseExpiryDate.Year);
            dateStrOutBuilder.Append("-");
            dateStrOutBuilder.Append(LicenseExpiryDate.Month);
            dateStrOutBuilder.Append("-");
            dateStrOutBuilder.Append(LicenseExpiryDate.Day);
            this.addAttribute("LicenseExpiryDate", dateStrOutBuilder.ToString(), ref root, licenseDoc);
            this.addAttribute("ExtraProperties", this.ExtraProperties, ref root, licenseDoc);
            this.addAttribute("GeneralProperties", this.GeneralProperties, ref root, licenseDoc);
            return licenseDoc;
        }

        private void addAttribute(String name, String value, ref XmlElement elementToAdd, XmlDocument xmldoc)
        {
            XmlAttribute attrib = xmldoc.CreateAttribute(name);
            attrib.Value = value;
            elementToAdd.Attributes.Append(attrib);
        }

        /// <summary>
        /// Check whether it is initialised
        /// </summary>
        /// <returns></returns>
        public override bool isInitialise()
        {
            // A licence with zero users counts as not initialised.
            if ((this.SNO != null)
                    && (this.NumberOfUser != 0)
                    && (this.ActivationCode != null)
                    && (this.SageCoverEndDate != null))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Initialise the global variable
        /// </summary>
        /// <param name="XML"></param>
        public override void Initialise(String XML)
        {
            XmlDocument licenseDoc = new XmlDocument();
            // Every one of the ten attributes must be present. A missing one makes the Value
            // access throw a NullReferenceException.
            licenseDoc.LoadXml(XML);
            String pCode = licenseDoc.DocumentElement.Attributes["ProductCode"].Value;
            String sno = licenseDoc.DocumentElement.Attributes["SNO"].Value;
            String noOfUser = licenseDoc.DocumentElement.Attributes["NumberOfUser"].Value;
            String actCode = licenseDoc.DocumentElement.Attributes["ActivationCode"].Value;
            String scDate = licenseDoc.DocumentElement.Attributes["SageCoverEndDate"].Value;
            String remark = licenseDoc.DocumentElement.Attributes["Remark"].Value;
            String licCode = licenseDoc.DocumentElement.Attributes["LicenseCode"].Value;
            String lcDate = licenseDoc.DocumentElement.Attributes["LicenseExpiryDate"].Value;
            String extraProp = licenseDoc.DocumentElement.Attributes["ExtraProperties"].Value;
            String genProp = licenseDoc.DocumentElement.Attributes["GeneralProperties"].Value;
            String[] dateComponent = scDate.Split('-');
            // The split parts are taken as year, month, day in that order.
            this.SageCoverEndDate = new DateTime((short)Convert.ToInt16(dateComponent[0]), (short)Convert.ToInt16(dateComponent[1]), (short)Convert.ToInt16(dateComponent[2]));
            String[] dateComponent2 = lcDate.Split('-');
            this.LicenseExpiryDate = new DateTime((short)Convert.ToInt16(dateComponent2[0]), (short)Convert.ToInt16(dateComponent2[1]), (short)Convert.ToInt16(dateComponent2[2]));
            this.SNO = sno;
            // The user count is parsed as Int16, so values above 32767 throw OverflowException.
            this.NumberOfUser = (short)Convert.ToInt16(noOfUser);
            this.ActivationCode = actCode;
            this.ProductCode = pCode;
            this.Remark = remark;
            this.LicenseCode = licCode;
            this.ExtraProperties = extraProp;
            this.GeneralProperties = genProp;
        }

        /// <summary>
        /// Check whether this is a demo license
        /// </summary>
        /// <returns></returns>
        public override bool IsDemoLicense()
        {
            // Only this exact, case-sensitive activation code marks a demo licence.
            return (this.ActivationCode == "aaa");
        }

        /// <summary>
        /// Check whether this license belongs to the same phoenix family
        /// </summary>
        /// <param name="License"></param>
        /// <returns></returns>
        public override bool IsSameFamily(LicenseItemBase License)
        {
            PhoenixLicenseItem phxlicense = License as PhoenixLicenseItem;
            // A null argument, a non-Phoenix item or a missing product code on either side gives
            // false before the product codes are compared. This licence's code is passed first.
            return ((phxlicense != null) && (phxlicense.ProductCode != null) && (this.ProductCode != null)
                && ProductSku.IsSameFamily(this.ProductCode, phxlicense.ProductCode));
        }

        /// <summary>
        /// Check whether this license belongs to the same phoenix family of superset
        /// </summary>
        /// <param name="License"></param>
        /// <returns></returns>
        public override bool IsSupersetFamily(LicenseItemBase License)
        {
            PhoenixLicenseItem phxlicense = License as PhoenixLicenseItem;
            // Same guards as IsSameFamily, with this licence's product code passed first.
            return ((phxlicense != null) && (phxlicense.ProductCode != null) && (this.ProductCode != null)
                && ProductSku.IsSupersetFamily(this.ProductCode, phxlicense.ProductCode));
        }
    }

}
