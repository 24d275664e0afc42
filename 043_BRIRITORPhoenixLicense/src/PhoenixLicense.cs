using System;
using System.Net;
using System.Collections.Specialized;
using System.Text;
using System.Net.NetworkInformation;

using BRIRITOR.Common.License.Base;

namespace BRIRITOR.Phoenix.License
{
	/// <summary>
	/// Summary description for PhoenixLicense.
	/// </summary>
	[Serializable()]
	public class PhoenixLicense : LicenseBase
	{
        /// <summary>
        /// Version of this License Central interface. The value must match with the corresponding server script's version.
        /// </summary>
        public UInt32 VersionNumber
        {
            get
            {
                return 6;
            }
        }

        /// <summary>
        /// Serial Number
        /// </summary>
		public String SNO {get; set;}

        /// <summary>
        /// Number of concurrent users
        /// </summary>
		public int NumberOfUsers {get; set;}

        /// <summary>
        /// Activation code
        /// </summary>
		public String ActivationCode {get; set;}

        /// <summary>
        /// End date of sage cover protection plan
        /// </summary>
		public DateTime SageCoverEndDate {get; set;}

        /// <summary>
        /// Hardware key
        /// </summary>
		public String HWKey {get; set;}

        /// <summary>
        /// Generated License Code
        /// </summary>
		public String LicenseCode {get; set;}

        /// <summary>
        /// Product code
        /// </summary>
		public String ProductCode {get; set;}

        /// <summary>
        /// Remark for this license item
        /// </summary>
		public String Remark {get; set;}

        /// <summary>
        /// ID of customer
        /// </summary>
		public int CustomerId {get; set;}

        /// <summary>
        /// Expiry date of the license
        /// </summary>
		public DateTime LicenseExpiryDate {get; set;}

        /// <summary>
        /// Extra properties of this license
        /// </summary>
        public String ExtraProperties { get; set; }

        /// <summary>
        /// General properties
        /// </summary>
        public String GeneralProperties { get; set; }

        /// <summary>
        /// Generate the license code for the Phoenix product with the specified Serial Number, Hardware key, SageCoverExpiry date, License Expiry date,
        /// number of user subscribed, product code, extra properties.
        /// </summary>
        /// <param name="sno">Serial number</param>
        /// <param name="hwkey">Hardware key</param>
        /// <param name="scdate">Expiry date of Sage Cover</param>
        /// <param name="noofuser">Number of concurrent user</param>
        /// <param name="productCode">Product code</param>
        /// <param name="lcdate">Expiry date of License</param>
        /// <param name="extraProperties">Extra properties</param>
        /// <returns></returns>
        public static String GenerateLicenseCode(String sno, String hwkey, String scdate, String noofuser, String productCode, String lcdate, String extraProperties)
        {
            // Every failure inside, including a null or empty serial, leaves as a plain Exception
            // carrying only the original message.
            try
            {
                // Case is normalised here so a code verifies the same whether the serial or
                // hardware key was typed in upper or lower case.
                sno = sno.ToUpper();
                hwkey = hwkey.ToLower();

                // A null extra-properties value hashes the same as an empty one.
                if (extraProperties == null)
                {
                    extraProperties = "";
                }

                /// Backcomp, phoenix's sno will end with normal number, admin sno will end with alphabet
                int tempint;
                String hash;
                // Serials ending in a digit leave the licence expiry date out of the hash, so for
                // them a change of that date alone keeps the same code. Other serials include it
                // between the serial and the extra properties.
                if (Int32.TryParse(sno.Substring(sno.Length - 1), out tempint))
                {
                    hash = PhoenixLicense.GetHash(scdate + hwkey + productCode + noofuser + sno + extraProperties);
                }
                else
                {
                    hash = PhoenixLicense.GetHash(scdate + hwkey + productCode + noofuser + sno + lcdate + extraProperties);
                }
                // The hash is 32 lowercase hex characters. Two of every three are kept, from
                // positions 0-1, 3-4, ... 27-28, giving 20 characters.
                StringBuilder licoutput = new StringBuilder();
                // 20 characters are to be used
                for (int i = 0; i < 10; i++)
                {
                    licoutput.Append(hash.Substring(i * 3, 2));
                }
                // Inserting at 15, then 10, then 5 works back from the end so earlier positions do
                // not shift, e.g. "ABCDE12345FGHIJ67890" becomes "ABCDE-12345-FGHIJ-67890".
                return (licoutput.ToString().Insert(15, "-").Insert(10, "-").Insert(5, "-")).ToUpper();
            }
            catch (System.Exception exc)
            {
                throw (new System.Exception(exc.Message));
            }
        }
        
        /// <summary>
        /// Calculate the hash code
        /// </summary>
        /// <param name="str">Input source for generating hash code</param>
        /// <returns></returns>
        private static String GetHash(String str)
        {
            // Chained MD5: each character is hashed together with the previous round's hex digest,
            // and only the last digest is returned. An empty input returns an empty string.
            System.Security.Cryptography.MD5 md5Hasher = System.Security.Cryptography.MD5.Create();
            StringBuilder sbHash = new StringBuilder();
            String prevHash = "";
            
            for (int i = 0; i < str.Length; i++)
            {
                // The character comes before the previous digest. Swapping the order changes every
                // generated code.
                byte[] singleByte = md5Hasher.ComputeHash(System.Text.Encoding.UTF8.GetBytes(str[i].ToString() + prevHash));

                // Step 1 : create a hash in hexadecimal
                sbHash.Length = 0;
                for (int j = 0; j < singleByte.Length; j++)
                {
                    sbHash.Append(singleByte[j].ToString("x2"));
                }
                prevHash = sbHash.ToString();
            }
            return prevHash;
        }

        /// <summary>
        /// Builds a fully qualified host name for the request parameters.
        /// </summary>
        private static String GetMachineName()
        {
            try
            {
                IPGlobalProperties thisMachine = IPGlobalProperties.GetIPGlobalProperties();
                String domainName = thisMachine.DomainName;
                String hostName = Dns.GetHostName();
                // With no domain, EndsWith on an empty string is true, so the bare host name is
                // kept without a trailing dot.
                if (!hostName.EndsWith(domainName, StringComparison.InvariantCultureIgnoreCase))
                {
                    hostName = hostName + "." + domainName;
                }
                return hostName;
            }
            catch
            {
                // Any lookup failure yields a fixed placeholder so the request parameters can
                // still be built.
                return "[NoName]";
            }
        }

        /// <summary>
        /// Return the LicenseItemBase object for the current license
        /// </summary>
        /// <returns></returns>
        public override LicenseItemBase GetLicenseItemBase()
        {
            PhoenixLicenseItem license = new PhoenixLicenseItem()
            {
                ActivationCode = this.ActivationCode,
                NumberOfUser = this.NumberOfUsers,
                SageCoverEndDate = this.SageCoverEndDate,
                SNO = this.SNO,
                ProductCode = this.ProductCode,
                Remark = this.Remark,
                LicenseCode = this.LicenseCode,
                LicenseExpiryDate = this.LicenseExpiryDate,
                ExtraProperties = this.ExtraProperties,
                GeneralProperties = this.GeneralProperties
            };
            return license;
        }

        /// <summary>
        /// Check the integrity of the License
        /// </summary>
        /// <returns></returns>
        public override bool VerifyLicenseCode()
        {
            // Dates are rebuilt as zero-padded yyyy-mm-dd, e.g. 5 March 2012 gives "2012-03-05".
            // They must match the text the code was generated from.
            String scDateStr = String.Format("{0:d04}-{1:d02}-{2:d02}", SageCoverEndDate.Year, SageCoverEndDate.Month, SageCoverEndDate.Day);
            String lcDateStr = "";
            // A licence expiry in 2009 or earlier, including DateTime.MinValue for no expiry,
            // hashes as an empty date string.
            if (LicenseExpiryDate.Year > 2009)
            {
                lcDateStr = String.Format("{0:d04}-{1:d02}-{2:d02}", LicenseExpiryDate.Year, LicenseExpiryDate.Month, LicenseExpiryDate.Day);
            }
            String codeCompute = GenerateLicenseCode(this.SNO, this.HWKey, scDateStr, this.NumberOfUsers.ToString(), ProductCode, lcDateStr, ExtraProperties);

            // Comparison is ordinal and case sensitive, so the stored code must be the uppercase,
            // dash-separated form. A null stored code throws.
            return (this.LicenseCode.Equals(codeCompute));
        }

        /// <summary>
        /// Check the integrity of the License
        /// </summary>
        /// <returns></returns>
        public override bool VerifyLicenseCode(String extraHwKey, params String[] moreHwKeys)
        {
            // The licence's own hardware key is tried first, then extraHwKey, then each of
            // moreHwKeys in order. The first match wins.
            if (VerifyLicenseCode()) return true;
                    

            String scDateStr = String.Format("{0:d04}-{1:d02}-{2:d02}", SageCoverEndDate.Year, SageCoverEndDate.Month, SageCoverEndDate.Day);
            String lcDateStr = "";
            if (LicenseExpiryDate.Year > 2009)
            {
                lcDateStr = String.Format("{0:d04}-{1:d02}-{2:d02}", LicenseExpiryDate.Year, LicenseExpiryDate.Month, LicenseExpiryDate.Day);
            }
            // A null key here makes GenerateLicenseCode throw rather than return false.
            String codeCompute = GenerateLicenseCode(this.SNO, extraHwKey, scDateStr, this.NumberOfUsers.ToString(), ProductCode, lcDateStr, ExtraProperties);
            if (this.LicenseCode.Equals(codeCompute)) return true;

            foreach (String hw in moreHwKeys)
            {
                codeCompute = GenerateLicenseCode(this.SNO, hw, scDateStr, this.NumberOfUsers.ToString(), ProductCode, lcDateStr, ExtraProperties);
                if (this.LicenseCode.Equals(codeCompute)) return true;
            }
            return false;
        }

        /// <summary>
        /// Init this license by result string returned from License Central
        /// </summary>
        /// <param name="ResultString"></param>
        /// <returns></returns>
        public override int InitByResultFromLS(string ResultString)
        {
            // This check is outside the try, so empty input throws instead of returning an error
            // code.
            if (String.IsNullOrEmpty(ResultString))
            {
                throw new Exception("Receiving empty license info from License Central");
            }

            try
            {
                Jayrock.Json.JsonObject obj = (Jayrock.Json.JsonObject)Jayrock.Json.Conversion.JsonConvert.Import(ResultString);
                Jayrock.Json.JsonNumber result = (Jayrock.Json.JsonNumber)obj["result"];
                int resInt = result.ToInt32();

                // A negative result leaves every field but Remark untouched and returns the
                // server's code as is.
                if (resInt < 0)
                {
                    // error enccountered
                    Remark = (String)obj["error"];
                    return resInt;
                }

                if (obj["license_info"] != null)
                {
                    // Turning the value back into text and parsing it again lets license_info
                    // arrive either as a nested object or as a string holding JSON.
                    Jayrock.Json.JsonObject license = (Jayrock.Json.JsonObject)Jayrock.Json.Conversion.JsonConvert.Import(obj["license_info"].ToString());
                    // Without license_code no field is updated, and the customer id returned below
                    // is whatever was held before.
                    if (license["license_code"] != null)
                    {
                        // concurrent_user and cust_id must arrive as JSON strings. A number there
                        // fails the cast and is reported as corrupted data.
                        string temp = (string)license["concurrent_user"];
                        NumberOfUsers = Convert.ToInt32(temp);
                        LicenseCode = (string)license["license_code"];
                        SNO = (string)license["sno"];
                        ProductCode = (string)license["product_code"];
                        ActivationCode = (string)license["activation_code"];
                        CustomerId = Convert.ToInt32(((string)license["cust_id"]));

                        // convert yyyy-mm-dd to DateTime
                        string date = (string)license["sc_expiry_date"];
                        // The date must be exactly yyyy-mm-dd, read by fixed positions 0, 5 and 8.
                        // A missing or empty value keeps the previous date.
                        if (!String.IsNullOrEmpty(date))
                        {
                            SageCoverEndDate = new DateTime((short)Convert.ToInt16(date.Substring(0, 4)), (short)Convert.ToInt16(date.Substring(5, 2)), (short)Convert.ToInt16(date.Substring(8, 2)));
                        }
                        date = (string)license["lc_expiry_date"];
                        if (!String.IsNullOrEmpty(date))
                        {
                            // The all-zero date marks no expiry and maps to DateTime.MinValue,
                            // which VerifyLicenseCode then hashes as an empty date.
                            if (date.Equals("0000-00-00"))
                            {
                                LicenseExpiryDate = DateTime.MinValue;
                            }
                            else
                            {
                                LicenseExpiryDate = new DateTime((short)Convert.ToInt16(date.Substring(0, 4)), (short)Convert.ToInt16(date.Substring(5, 2)), (short)Convert.ToInt16(date.Substring(8, 2)));
                            }
                        }
                        // Absent property values are stored as empty strings rather than null.
                        if (license["extra_properties"] != null)
                        {
                            ExtraProperties = license["extra_properties"].ToString();
                        }
                        else
                        {
                            ExtraProperties = "";
                        }
                        if (license["general_properties"] != null)
                        {
                            GeneralProperties = license["general_properties"].ToString();
                        }
                        else
                        {
                            GeneralProperties = "";
                        }

                    }
                    else
                    {
                        Remark = "Error retrieving license from license central";
                    }
                }
                // On success the customer id is returned. It is 0 if the server sent no licence
                // info and none was set before.
                return CustomerId;
            }
            catch (System.Exception exc)
            {
                // Any parse or conversion failure, such as a bad date or a wrong cast, becomes
                // this remark plus a fixed error code. Fields set before the failure stay set.
                this.Remark = "License info received from License Central has been corrupted." + Environment.NewLine + "Error detail:" + Environment.NewLine + exc.Message;
                return ((int)API.ErrorCode.ERROR_XML_CORRUPTED);
            }
        }

		/// <summary>
        /// URL for request online activation upgrade
		/// </summary>
		/// <returns></returns>
		public override String GetOnlineActivateUpgradeURL()
		{
			return UrlConsts.ActivateUpgrade;
		}

        /// <summary>
        /// URL for request online activation
        /// </summary>
        /// <returns></returns>
        public override String GetOnlineActivationURL()
        {
            return UrlConsts.OnlineActivation;
        }

        /// <summary>
        /// URL for request online deactivation
        /// </summary>
        /// <returns></returns>
        public override String GetOnlineDeactivationURL()
        {
            return UrlConsts.OnlineDeactivation;
        }

        /// <summary>
        /// URL for request online license
        /// </summary>
        /// <returns></returns>
        public override String GetOnlineLicenseURL()
        {
            return UrlConsts.OnlineLicense;
        }

        /// <summary>
        /// URL for request online update of app version
        /// </summary>
        /// <returns></returns>
        public override String GetOnlineUpdateAppVersionURL()
        {
            return UrlConsts.UpdateAppVersion;
        }

        /// <summary>
        /// GET action for Activation upgrade
        /// </summary>
        /// <returns></returns>
        public override NameValueCollection GetActivateUpgradeParam()
        {
            // Each parameter list starts with api_version taken from VersionNumber. The machine
            // name falls back to a placeholder when it cannot be found.
            NameValueCollection requestParam = new NameValueCollection();

            // `api_version` : refer to API version
            requestParam.Add("api_version", VersionNumber.ToString());
            // `SNO` : software serial number
            requestParam.Add("SNO", this.SNO);
            // `hardware_key` : hardware key of user PC
            requestParam.Add("hardware_key", this.HWKey);
            // product_code : product code to be asigned during product activation
            requestParam.Add("product_code", this.ProductCode);
            // machine_name : machine name of this computer
            requestParam.Add("machine_name", GetMachineName());
            return requestParam;
        }

        /// <summary>
        /// GET action for online activation
        /// </summary>
        /// <returns></returns>
        public override NameValueCollection GetActivationParam()
        {
            // The consultant id is sent as an empty value so the key is always present, as in the
            // overload that takes one.
            NameValueCollection actParam = new NameValueCollection();

            // `api_version` : refer to API version
            actParam.Add("api_version", VersionNumber.ToString());
            // `SNO` : software serial number
            actParam.Add("SNO", this.SNO);
            // `activation_code` : activation code active products
            actParam.Add("activation_code", this.ActivationCode);
            // `hardware_key` : hardware key of user PC
            actParam.Add("hardware_key", this.HWKey);
            // `technical_consultant_id` : ID for technical consultant
            actParam.Add("technical_consultant_id", "");
            // `machine_name` : machine name of this computer
            actParam.Add("machine_name", GetMachineName());
            return actParam;
        }

        /// <summary>
        /// GET action for online activation and technical consultant
        /// </summary>
        /// <param name="technicalConsultantId"></param>
        /// <returns></returns>
        public override NameValueCollection GetActivationParam(String technicalConsultantId)
        {
            NameValueCollection actParam = new NameValueCollection();
            //`api_version` : refer to API version
            actParam.Add("api_version", VersionNumber.ToString());
            //`SNO` : software serial number
            actParam.Add("SNO", this.SNO);
            //`activation_code` : activation code active products
            actParam.Add("activation_code", this.ActivationCode);
            //`hardware_key` : hardware key of user PC
            actParam.Add("hardware_key", this.HWKey);
            //`technical_consultant_id` : ID for technical consultant
            actParam.Add("technical_consultant_id", technicalConsultantId);
            //`machine_name` : machine name of this computer
            actParam.Add("machine_name", GetMachineName());
            return actParam;
        }

        /// <summary>
        /// GET action for online deactivation
        /// </summary>
        /// <returns></returns>
        public override NameValueCollection GetDeactivationParam()
        {
            NameValueCollection dactParam = new NameValueCollection();

            //`api_version` : refer to API version
            dactParam.Add("api_version", VersionNumber.ToString());
            // `SNO` : software serial number
            dactParam.Add("SNO", this.SNO);
            // `hardware_key` : hardware key of user PC
            dactParam.Add("hardware_key", this.HWKey);
            // `machine_name` : machine name of this computer
            dactParam.Add("machine_name", GetMachineName());
            return dactParam;
        }

		///<summary>
		///GET action for online license
		///</summary>
		///<param name="callFrom"> calling system
		///0 : software application
		///1 : technical consultant
		///2 : system admin </param>
		///<returns></returns>
		public override NameValueCollection GetLicenseParam(String callFrom)
		{
			NameValueCollection licParam = new NameValueCollection();

			// `api_version` : refer to API version
			licParam.Add("api_version", VersionNumber.ToString());
			//`SNO` : software serial number
			licParam.Add("SNO", this.SNO);
			// `hardware_key` : hardware key of user PC
			licParam.Add("hardware_key", this.HWKey);
            // `machine_name` : machine name of this computer
            licParam.Add("machine_name", GetMachineName());
			// `call_from` : the program to call
			licParam.Add("call_from", callFrom);

			return licParam;
		}

		/// <summary>
		///GET action for online update app version
		/// </summary>
		/// <param name="version"> user's program version </param>
		/// <returns></returns>
		public override NameValueCollection GetUpdateAppVersionParam(String version)
		{
			// This is the only request here that sends the licence code instead of the hardware
			// key.
			NameValueCollection updver = new NameValueCollection();

			//`api_version` : refer to API version
			updver.Add("api_version", VersionNumber.ToString());
			//`SNO` : software serial number
            updver.Add("SNO", this.SNO);
			// `license_code` : License code
            updver.Add("license_code", this.LicenseCode);
			// `version` : program version
			updver.Add("version", version);

			return updver;
		}

    }

}
