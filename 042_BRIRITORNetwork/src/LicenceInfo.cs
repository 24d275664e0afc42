/*
 * Loads licence details for a fixed set of product codes from a LicenseAct object, keeps them as
 * ProductList entries, and answers per-product questions such as whether a product is licensed,
 * its user limit, its country and its cover end date. The constructor first verifies each
 * product's licence file and reads its fields into productList, then runs demo checks that build a
 * key per product and pass it, by reflection, to a method in a per-product assembly; the outcomes
 * go into demoApplList. GeneratePart2Message joins one product's stored fields with the handshake
 * key set through SethandShakeKey into one separator-delimited string. Failures are caught, their
 * message is kept in systemErrorMessage, and some are also written to the application log.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BRIRITOR.License.LicenseActivation;
using BRIRITOR.License.TelroRex;
using BRIRITOR.LogSystem;
using BRIRITOR.License.LicenseFiles;
using System.Net;
using System.Net.NetworkInformation;
using System.Management;

namespace BRIRITOR.Network
{
    /// <summary>
    /// License software information
    /// </summary>
    public class LicenceInfo
    {
        /// <summary>
        /// Created in GetLicenseInfoFromActivationDLL and reused by the per-field getters and by
        /// GetHandShakeKey, so that method must run before either; the constructor makes that call.
        /// </summary>
        private LicenseAct actObj;
        /// <summary>
        /// Passed as the versionID to licence verification, as the codename argument to every
        /// LicenseAct getter, and appended as its own field in GeneratePart2Message.
        /// </summary>
        private string CODE_NAME = StringDecoder.DecodeBase64Unicode("OQA=");// Company codename
        
        /// <summary>
        /// The product codes loaded at construction; their order sets the order of productList and
        /// demoApplList entries. The lookup methods compare against these exact strings, so callers
        /// must pass the same values.
        /// </summary>
        private string[] productCode = {
							StringDecoder.DecodeBase64Unicode("VwBIAEEAQwBDAA=="),  //WHACC, 
							StringDecoder.DecodeBase64Unicode("QwBLAEIASQBMAA=="),  //CKBIL, 
							StringDecoder.DecodeBase64Unicode("QwAyAFAAQQBZAA==")  //C2PAY 
						  };

        /// <summary>
        /// Numbers the three products from 1 to 3; none of the methods in this class read it.
        /// </summary>
        public enum productCodeName { WHACC = 1, CKBIL = 2, C2PAY = 3 };
        /// <summary>
        /// These three parts are filled from releaseDate by prepareReleaseDate and passed as
        /// separate integers to VerifyLicenseFileWithReleaseDate.
        /// </summary>
        private int releaseDate_Day = 0;
        private int releaseDate_Month = 0;
        private int releaseDate_Year = 0;
        /// <summary>
        /// Keeps only the most recent caught exception message; each later failure overwrites it.
        /// </summary>
        private string systemErrorMessage = "";
        /// <summary>
        /// Set through SethandShakeKey and used by GeneratePart2Message, which stays empty until
        /// that setter is called.
        /// </summary>
        private string keyCode = "";
        /// <summary>
        /// Field initializers run before the constructor body, so licence verification during
        /// construction uses this initial value; changing ReleaseDate afterwards affects only later
        /// date comparisons in GeneratePart2Message.
        /// </summary>
        private DateTime releaseDate = new DateTime(1970, 1, 1);


        /// <summary>
        /// Demo one appl list
        /// </summary>
        /// 
        public class DemoList
        {
            public string productCode = "";
            public Boolean isDemoValid = false;
            public string HSkey = "";
            public DemoList(string productCode, Boolean isDemoValid, string HSkey)
            {
                this.productCode = productCode;
                this.isDemoValid = isDemoValid;
                this.HSkey = HSkey;

            }

        }

        /// <summary>
        /// Product Class
        /// </summary>
        public class ProductList
        {
            public string productCode;
            public CustomerInfo customerInfo;
            public int maxUserLicense = 0;
            public string countryCode = "";
            public string productSNO = "";
            public string HarddiskVolumeNo = "";
            public Boolean isNetwork = false;
            public Boolean isPayFull = false;
            public Boolean isWithCashMgmt = false;
            public string customerName = "";
            public string customerEmail = "";
            public string customerTel = "";
            public Boolean isValidSageCoverPeriod = false;
            public string ScExpiredDate = "";
            public string productGUID = "";
            public int scExpired_Day = 0;
            public int scExpired_Month = 0;
            public int scExpired_Year = 0;
            /// <summary>
            /// Copies the arguments and splits a non-empty expiry string of 8 or more characters by
            /// position: characters 0–1 are the day, 2–3 the month and 4–7 the year. For example
            /// "12345678" gives day 12, month 34, year 5678; no range check happens here, and a
            /// non-numeric part makes Convert.ToInt32 throw a FormatException.
            /// </summary>
            public ProductList(string productCode,
                               string harddiskVolumeNo,
                               string countryCode,
                               int maxUserLicense,
                               Boolean isNetwork,
                               Boolean isPayFull,
                               Boolean isWithCashMgmt,
                               string productSNO,
                               string customerName,
                               string customerEmail,
                               string customerTel,
                               string ScExpiredDate,
                               string ProductGUID,
                               CustomerInfo custInfo)
            {
                this.productCode = productCode;
                this.HarddiskVolumeNo = harddiskVolumeNo;
                this.countryCode = countryCode;
                this.maxUserLicense = maxUserLicense;
                this.isNetwork = isNetwork;
                this.isPayFull = isPayFull;
                this.isWithCashMgmt = isWithCashMgmt;
                this.productSNO = productSNO;
                this.customerName = customerName;
                this.customerEmail = customerEmail;
                this.customerTel = customerTel;
                this.ScExpiredDate = ScExpiredDate;
                this.productGUID = ProductGUID;
                this.customerInfo = custInfo;
                // A null, empty or shorter-than-8 expiry string leaves the three parts at 0, and a
                // later new DateTime built from those zeros throws ArgumentOutOfRangeException.
                if (!(String.IsNullOrEmpty(this.ScExpiredDate)))
                {

                    if (this.ScExpiredDate.Length > 7)
                    {
                        string day = this.ScExpiredDate.Substring(0, 2);
                        string month = this.ScExpiredDate.Substring(2, 2);
                        string year = this.ScExpiredDate.Substring(4, 4);
                        this.scExpired_Day = Convert.ToInt32(day);
                        this.scExpired_Month = Convert.ToInt32(month);
                        this.scExpired_Year = Convert.ToInt32(year);


                    }
                }

            }
        }

        /// <summary>
        /// Filled by initDemoLicense and read by isDemoValid; it holds one entry for each product
        /// whose random number was non-empty.
        /// </summary>
        private List<DemoList> demoApplList = new List<DemoList>();
        /// <summary>
        /// Filled by getLicenseInfo and read by every lookup method, each of which returns on the
        /// first entry with a matching code.
        /// </summary>
        private List<ProductList> productList = new List<ProductList>();
  


        /// <summary>
        /// Constructor
        /// </summary>

        public LicenceInfo()
        {
            // Must run before initDemoLicense because it creates actObj; the demo step itself does
            // not use productList.
            this.GetLicenseInfoFromActivationDLL(CODE_NAME);

            initDemoLicense(); // initial demo
        }


        


        
        private void SetDateTime(DateTime ReleaseDate) {
            releaseDate = ReleaseDate;
        }

        /// <summary>
        /// Strictly later only: an expiry date equal to the release date returns false.
        /// </summary>
        private bool IsProductSageCoverValidCompareDate(DateTime releaseDate, DateTime expiredDate) {
            if (expiredDate > releaseDate) {
                return true;
            } else {
                return false;
            }
        }



        
        /// <summary>
        /// Each call replaces actObj and appends to productList again without clearing it, so a
        /// second call can add duplicate entries; the lookups then still answer from the first one.
        /// </summary>
        public void GetLicenseInfoFromActivationDLL(string versionID)
        {

        
            actObj = new LicenseAct();

      
            foreach(string code in productCode)
          
                this.getLicenseInfo(code, versionID);
            


        }

        public DateTime ReleaseDate
        {
            get { return this.releaseDate; }
            set { this.releaseDate = value; }
        }
        /// <summary>
        /// Copies day, month and year out of releaseDate into the integer fields just before
        /// verification reads them.
        /// </summary>
        private void prepareReleaseDate()
        {
             releaseDate_Day = this.releaseDate.Day;
             releaseDate_Month = this.releaseDate.Month;
             releaseDate_Year = this.releaseDate.Year;
        }
        /// <summary>
        ///  get product license information
        /// </summary>
        /// <param name="productCode"></param>
        /// <param name="versionID"></param>
        private void getLicenseInfo(string productCode, string versionID)
        {
        
            string tmpInformationPath = RemoveBinReleaseBeforeTmpInformation();
            // Always false here, so every LicenseAct call in this method receives the same false
            // flag.
            bool isLoadCredential = false;

            prepareReleaseDate();

            try
            {
                // Locking productList keeps the verify-and-add sequence from interleaving with
                // another thread that locks on the same list; the lookup methods read the list
                // without taking this lock.
                lock (productList)
                {
                    if (actObj.VerifyLicenseFileWithReleaseDate(tmpInformationPath,
                                                         versionID, 
                                                         productCode, 
                                                         isLoadCredential,releaseDate_Year,releaseDate_Month,releaseDate_Day))
                    {

                        string harddiskVolumeNo = actObj.GetHarddiskVolID(tmpInformationPath,
                                                                        CODE_NAME,
                                                                        productCode,
                                                                        isLoadCredential);


                        string countrCode = actObj.GetCountryCode(tmpInformationPath,
                                                                  CODE_NAME,
                                                                  productCode,
                                                                  isLoadCredential);

                        int maxUserLic = actObj.GetNumberOfUser(tmpInformationPath,
                                                                  CODE_NAME,
                                                                  productCode,
                                                                  isLoadCredential);

                        bool isNetworkLic = actObj.IsNetworkLicense(tmpInformationPath,
                                                                CODE_NAME,
                                                                productCode,
                                                                isLoadCredential);

                        bool isPayFull = actObj.IsValidPayRollUnlimitedLicense(tmpInformationPath,
                                                                CODE_NAME,
                                                                productCode,
                                                                isLoadCredential);
                        bool isWithCashMgmt = actObj.IsValidCashManagementLicense(tmpInformationPath,
                                                                 CODE_NAME,
                                                                 productCode,
                                                                 isLoadCredential);

                        string productSNO = actObj.GetSNO(tmpInformationPath,
                                                  CODE_NAME,
                                                  productCode,
                                                  isLoadCredential);
                        
                        string customerName = actObj.GetCustomerName(tmpInformationPath,
                                                                      CODE_NAME,
                                                                      productCode,
                                                                      isLoadCredential);

                        string customerEmail = actObj.GetCustomerEmail(tmpInformationPath,
                                                                  CODE_NAME,
                                                                  productCode,
                                                                  isLoadCredential);
                        string customerTel = actObj.GetCustomerTel(tmpInformationPath,
                                                                  CODE_NAME,
                                                                  productCode,
                                                                  isLoadCredential);

                        string scExpiredDate = actObj.GetSageCoverEndDate(tmpInformationPath,
                                                                 CODE_NAME,
                                                                 productCode,
                                                                 isLoadCredential);

                        string productGUID = actObj.GetGUID(tmpInformationPath,
                                                          CODE_NAME,
                                                          productCode,
                                                          isLoadCredential);

                        CustomerInfo cInfo = actObj.GetCustomerInfo(tmpInformationPath,
                                                                      CODE_NAME,
                                                                      productCode,
                                                                      isLoadCredential);

                        // Removes every occurrence of two encoded characters from the customer
                        // name before it is stored; only the CustomerInfo object is changed, not
                        // the separate customerName string.
                        cInfo.Name = cInfo.Name.Replace(StringDecoder.DecodeBase64Unicode("LAA="),"");
                        cInfo.Name = cInfo.Name.Replace(StringDecoder.DecodeBase64Unicode("OwA="),"");

                        productList.Add(new ProductList(
                                                        productCode,
                                                        harddiskVolumeNo,
                                                        countrCode,
                                                        maxUserLic,
                                                        isNetworkLic,
                                                        isPayFull,
                                                        isWithCashMgmt,
                                                        productSNO,
                                                        customerName,
                                                        customerEmail,
                                                        customerTel,
                                                        scExpiredDate,
                                                        productGUID,
                                                        cInfo
                            ));
                    }
                }
            }
            catch (Exception e)
            {
                // The product is then left out of productList, so isProductLicensed returns false
                // for it.
                systemErrorMessage = e.Message.ToString();
                recordApplicationEvent(ApplicationEvent.EventType.ERROR, productCode + StringDecoder.DecodeBase64Unicode("OgA=") + e.Message, ApplicationEvent.sourceType.LICENSE);
            }
        }
        
        /// <summary>
        /// generate client login info/license info
        /// </summary>
        /// <param name="productCode"> Product Code </param>
        /// <returns></returns>
        public string GeneratePart2Message(string productCode)
        {
          
            for (int i = 0; i < productList.Count; i++)
            {
                if (productList[i].productCode == productCode)
                {
                    StringBuilder messageStr = new StringBuilder();
                    messageStr.Append(productList[i].HarddiskVolumeNo);//0
                    messageStr.Append(StringDecoder.DecodeBase64Unicode("fAA="));//1
                    messageStr.Append(productList[i].countryCode);//2
                    messageStr.Append(StringDecoder.DecodeBase64Unicode("fAA="));//3
                    messageStr.Append(productList[i].productSNO);//4
                    messageStr.Append(StringDecoder.DecodeBase64Unicode("fAA="));//5
                    if (productList[i].isNetwork == true)
                        messageStr.Append("1");
                    else
                        messageStr.Append("0");
                    messageStr.Append(StringDecoder.DecodeBase64Unicode("fAA="));//7
                    if (productList[i].isPayFull == true)
                        messageStr.Append("1");
                    else
                        messageStr.Append("0");
                    messageStr.Append(StringDecoder.DecodeBase64Unicode("fAA="));//9
                    if (productList[i].isWithCashMgmt == true)
                        messageStr.Append("1");
                    else
                        messageStr.Append("0");
                    messageStr.Append(StringDecoder.DecodeBase64Unicode("fAA="));//11
                    // Calls GetHandShakeKey, which also changes actObj's key; if that call fails,
                    // this field is empty.
                    messageStr.Append(GetHandShakeKey(keyCode));
                    messageStr.Append(StringDecoder.DecodeBase64Unicode("fAA="));//13
                    messageStr.Append(CODE_NAME);
                    messageStr.Append(StringDecoder.DecodeBase64Unicode("fAA="));//15
                    messageStr.Append(productList[i].customerName);//16
                    messageStr.Append(StringDecoder.DecodeBase64Unicode("fAA="));//17
                    messageStr.Append(productList[i].customerEmail);//18
                    messageStr.Append(StringDecoder.DecodeBase64Unicode("fAA="));//19
                    messageStr.Append(productList[i].customerTel);//20
                    messageStr.Append(StringDecoder.DecodeBase64Unicode("fAA="));//21
                    // Converting a DateTime with Convert.ToDateTime returns the same value, so
                    // this is the current releaseDate field.
                    DateTime releaseDate = Convert.ToDateTime(this.releaseDate);
                    // Throws ArgumentOutOfRangeException when the stored expiry parts are still 0
                    // or out of range, and the exception is not caught here.
                    DateTime expiredDate = new DateTime(productList[i].scExpired_Year,
                                                        productList[i].scExpired_Month,
                                                        productList[i].scExpired_Day);
                    if (this.IsProductSageCoverValidCompareDate(releaseDate, expiredDate))
                        messageStr.Append("1");
                    else
                        messageStr.Append("0");
                    messageStr.Append(StringDecoder.DecodeBase64Unicode("fAA="));//23
                    // A null or empty GUID is replaced by an encoded placeholder, so position 24
                    // is never empty.
                    if (string.IsNullOrEmpty(productList[i].productGUID))
                        messageStr.Append(StringDecoder.DecodeBase64Unicode("WAA="));
                    else
                        messageStr.Append(productList[i].productGUID.ToString());//24
                    messageStr.Append(StringDecoder.DecodeBase64Unicode("fAA="));//25
                    // The final field is the expiry date formatted with an encoded format string;
                    // no separator follows it.
                    messageStr.Append(expiredDate.ToString(StringDecoder.DecodeBase64Unicode("ZABkAE0ATQB5AHkAeQB5AA=="))); //26

                    return messageStr.ToString();
                }
            }
            return "";
        }

        /// <summary>
        /// Stores the key that GeneratePart2Message later passes to GetHandShakeKey; it does not
        /// call actObj itself.
        /// </summary>
        public void SethandShakeKey(string keyCode)
        {
            this.keyCode = keyCode;
        }



        /// <summary>
        /// Sets the key on actObj and returns actObj.ToString() as the re-encrypted value. Because
        /// it changes actObj's state, calling it between other actObj uses affects them. Any
        /// exception is caught and gives an empty string.
        /// </summary>
        public string GetHandShakeKey(string keyCode)
        {
            String reEncrptyedkeyCode = "";
            try
            {
                actObj.SetKey(keyCode);
                reEncrptyedkeyCode = actObj.ToString();
                return reEncrptyedkeyCode;

            }
            catch (Exception e)
            {
                systemErrorMessage = e.Message.ToString();
            }
            return "";
        }
        /// <summary>
        /// proudct license validation
        /// </summary>
        /// <param name="productCode"> Product Code </param>
        /// <returns></returns>
        public bool isProductLicensed(string productCode)
        {

            for (int i = 0; i < productList.Count; i++)
            {
                if (productList[i].productCode == productCode)
                {

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the stored CustomerInfo of the first match, or a new empty CustomerInfo when the
        /// product was not loaded, so callers never receive null from the not-found path.
        /// </summary>
        public CustomerInfo GetCustomerInfo(string productCode)
        {
            
            for (int i = 0; i < productList.Count; i++)
            {
                if (productList[i].productCode == productCode)
                {
                    return productList[i].customerInfo;
                }
            }
            return new CustomerInfo();
        }



        /// <summary>
        /// Returns string.Empty when no product matches.
        /// </summary>
        public string GetProductGUID(string productCode)
        {

            for (int i = 0; i < productList.Count; i++)
            {
                if (productList[i].productCode == productCode)
                {
                    return productList[i].productGUID.ToString();
                }
            }
            return string.Empty;
        }


        /// <summary>
        /// Returns the start of 1970 when nothing matches. The loop does not stop at a match, so
        /// with duplicate entries the last one wins, and any matching entry whose expiry parts are
        /// still 0 throws ArgumentOutOfRangeException.
        /// </summary>
        public DateTime GetSageCoverExpiredDate(string productCode)                  
        {
            DateTime ExpiredDate = new DateTime(1970, 1, 1);
            for (int i = 0; i < productList.Count; i++)
            {
                if (productList[i].productCode == productCode)
                {
                    ExpiredDate = new DateTime(  productList[i].scExpired_Year,
                                                 productList[i].scExpired_Month,
                                                 productList[i].scExpired_Day);                    
                }
            }
            return ExpiredDate;
        }

        /// <summary>
        /// Parses the release date string with the current culture through Convert.ToDateTime, then
        /// returns true when a matching entry's cover end date is strictly later. With duplicate
        /// entries any one that passes is enough, and a string that cannot be parsed throws a
        /// FormatException.
        /// </summary>
        public Boolean isProductSageCoverValid(string productCode, string releaseDate)
        {

            for (int i = 0; i < productList.Count; i++)
            {

                if (productList[i].productCode == productCode)
                {
                    DateTime rPeriod = Convert.ToDateTime(releaseDate);
                    DateTime scEndPeriod = new DateTime(productList[i].scExpired_Year,
                                                            productList[i].scExpired_Month,
                                                            productList[i].scExpired_Day);
                    if (this.IsProductSageCoverValidCompareDate(rPeriod, scEndPeriod))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns 0 for a product that was not loaded, which callers cannot tell apart from a
        /// licence with a limit of 0.
        /// </summary>
        public int GetProductMaxLicense(String productCode)
        {
           
            for (int i = 0; i < productList.Count; i++)
            {
                if (productList[i].productCode == productCode)
                {

                    return productList[i].maxUserLicense;
                }
            }
            return 0;
        }
        /// <summary>
        /// Returns an empty string when the product was not loaded.
        /// </summary>
        public string GetCountryCode(String productCode)
        {
           
            for (int i = 0; i < productList.Count; i++)
            {
                if (productList[i].productCode == productCode)
                {

                    return productList[i].countryCode;
                }
            }
            return "";
        }

        public int GetMachineType(string sourceIP, string targetIP)
        {
            bool isIP = false;
            List<string> ipArray = new List<string>();
            // Any exception from DNS or WMI is swallowed, so the check then runs against whatever
            // addresses were collected before the failure, possibly none, and returns 0.
            try
            {
                IPAddress[] uahIps = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
                foreach (IPAddress ip in uahIps)
                {
                    ipArray.Add(ip.ToString());
                    isIP = true;
                }

                if (!(isIP))
                {
                    
                    string wmiQuery = StringDecoder.DecodeBase64Unicode("UwBFAEwARQBDAFQAIAAqACAARgBSAE8ATQAgAFcAaQBuADMAMgBfAE4AZQB0AHcAbwByAGsAQQBkAGEAcAB0AGUAcgBDAG8AbgBmAGkAZwB1AHIAYQB0AGkAbwBuACAAVwBIAEUAUgBFACAASQBQAEUAbgBhAGIAbABlAGQAIAA9ACAAJwBUAFIAVQBFACcA");
                    ManagementObjectSearcher searchProcedure;
                    searchProcedure = new ManagementObjectSearcher(wmiQuery);


                    ManagementObjectCollection myItems = searchProcedure.Get();
                    foreach (ManagementObject item in myItems)
                    {
                        String[] arrIpAddress = (String[])item[StringDecoder.DecodeBase64Unicode("SQBQAEEAZABkAHIAZQBzAHMA")];
                        foreach (String ipAndMask in arrIpAddress)
                        {
                            ipArray.Add(ipAndMask.ToString());
                        }
                    }
                }
            }
            catch
            { }


            foreach (string clientIP in ipArray)
            {
                if (clientIP.Equals(targetIP))
                    return 1;
            }
            return 0;
        }

        /// <summary>
        /// Takes the directory of the executing assembly's CodeBase and drops everything up to and
        /// including the first occurrence of an encoded separator. If the separator is missing or
        /// sits at index 0, the directory is returned unchanged. Licence files and product modules
        /// are both located from this result.
        /// </summary>
        private string RemoveBinReleaseBeforeTmpInformation()
        {
            string currentPath = 
                    System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);


            int pathIndexPosition = currentPath.IndexOf(StringDecoder.DecodeBase64Unicode("XAA="));

            string tmpInformationPath = currentPath;
            if (pathIndexPosition > 0)
            {
                tmpInformationPath = currentPath.Substring(pathIndexPosition + 1);
            }
            return tmpInformationPath;
        }


        /// <summary>
        /// Maps one of the three known product codes, trimmed, to an encoded module file name and
        /// reports whether that file exists beside the resolved path. An unknown code leaves the
        /// name empty, so the path ends in the separator and File.Exists returns false.
        /// </summary>
        private bool isModuleExist(string productCode)
        {
            string moduleName = "";
            string trimmedCode = productCode.Trim();
            if (trimmedCode == StringDecoder.DecodeBase64Unicode("VwBIAEEAQwBDAA==")) //WHACC
                moduleName = StringDecoder.DecodeBase64Unicode("VQBCAFMALgBMAGkAYwBlAG4AcwBlAC4ATABpAGMAZQBuAHMAZQBNAGEAbgBhAGcAZQByAEEAQwBDADIALgBkAGwAbAA=");
            else if (trimmedCode == StringDecoder.DecodeBase64Unicode("QwBLAEIASQBMAA==")) //CKBIL
                moduleName = StringDecoder.DecodeBase64Unicode("VQBCAFMALgBMAGkAYwBlAG4AcwBlAC4ATABpAGMAZQBuAHMAZQBNAGEAbgBhAGcAZQByAEIASQBMADIALgBkAGwAbAA=");
            else if (trimmedCode == StringDecoder.DecodeBase64Unicode("QwAyAFAAQQBZAA==")) //C2PAY
                moduleName = StringDecoder.DecodeBase64Unicode("VQBCAFMALgBMAGkAYwBlAG4AcwBlAC4ATABpAGMAZQBuAHMAZQBNAGEAbgBhAGcAZQByAFAAQQBZADIALgBkAGwAbAA=");
            string currentPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
            string tmpInformationPath = RemoveBinReleaseBeforeTmpInformation();
            string filePath = tmpInformationPath + StringDecoder.DecodeBase64Unicode("XAA=") + moduleName;

            if (System.IO.File.Exists(filePath))
                return true;

            return false;
        }

        /// <summary>
        /// Loads the per-product assembly from the resolved path, creates an instance of a named
        /// type, gets a named method from it and invokes it with the product code, the handshake
        /// key and an empty string; the result is converted to a boolean. Each of the three
        /// branches follows the same steps with its own encoded names. An unknown code, or any
        /// failure while loading, finding or invoking, gives false.
        /// </summary>
        private Boolean getModuleReflection(string productCode, string handShakeKey)
        {
            Boolean isProductValid = false;
            string currentPath = 
                    System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);

            string tmpInformationPath = RemoveBinReleaseBeforeTmpInformation();
            String desPath = "";
            try
            {
                string trimmedCode = productCode.Trim();
                if (trimmedCode == StringDecoder.DecodeBase64Unicode("VwBIAEEAQwBDAA==")) //WHACC
                {
                        desPath = tmpInformationPath + StringDecoder.DecodeBase64Unicode("XABVAEIAUwAuAEwAaQBjAGUAbgBzAGUALgBMAGkAYwBlAG4AcwBlAE0AYQBuAGEAZwBlAHIAQQBDAEMAMgAuAGQAbABsAA==");

                        System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadFrom(desPath);

                        object licenceACC2LockWHACC = assembly.CreateInstance(StringDecoder.DecodeBase64Unicode("VQBCAFMALgBMAGkAYwBlAG4AcwBlAC4ATABpAGMAZQBuAHMAZQBNAGEAbgBhAGcAZQByAEEAQwBDADIALgBMAG8AYwBrAA=="));
                        Type typeLockWHACC = assembly.GetType(StringDecoder.DecodeBase64Unicode("VQBCAFMALgBMAGkAYwBlAG4AcwBlAC4ATABpAGMAZQBuAHMAZQBNAGEAbgBhAGcAZQByAEEAQwBDADIALgBMAG8AYwBrAA=="));
                        System.Reflection.MethodInfo methodInfoWHACC = typeLockWHACC.GetMethod(StringDecoder.DecodeBase64Unicode("SQBzAFMAeQBuAA=="));
                        System.Reflection.MethodInfo mInfoWHACC = methodInfoWHACC;
                        object objWHACC = licenceACC2LockWHACC;
                        object[] parametersWHACC = new object[] { productCode, handShakeKey, "" };

                        // Convert.ToBoolean turns a null return into false and throws on a return
                        // value it cannot convert; the catch below then gives false.
                        isProductValid = Convert.ToBoolean(mInfoWHACC.Invoke(objWHACC, parametersWHACC));
                }
                else if (trimmedCode == StringDecoder.DecodeBase64Unicode("QwBLAEIASQBMAA==")) //CKBIL
                {
                        desPath = tmpInformationPath + StringDecoder.DecodeBase64Unicode("XABVAEIAUwAuAEwAaQBjAGUAbgBzAGUALgBMAGkAYwBlAG4AcwBlAE0AYQBuAGEAZwBlAHIAQgBJAEwAMgAuAGQAbABsAA==");

                        System.Reflection.Assembly assemblyBIL = System.Reflection.Assembly.LoadFrom(desPath);

                        object licenceACC2LockBIL = assemblyBIL.CreateInstance(StringDecoder.DecodeBase64Unicode("VQBCAFMALgBMAGkAYwBlAG4AcwBlAC4ATABpAGMAZQBuAHMAZQBNAGEAbgBhAGcAZQByAEIASQBMADIALgBMAG8AYwBrAA=="));
                        Type typeLockBIL = assemblyBIL.GetType(StringDecoder.DecodeBase64Unicode("VQBCAFMALgBMAGkAYwBlAG4AcwBlAC4ATABpAGMAZQBuAHMAZQBNAGEAbgBhAGcAZQByAEIASQBMADIALgBMAG8AYwBrAA=="));
                        System.Reflection.MethodInfo methodInfoBIL = typeLockBIL.GetMethod(StringDecoder.DecodeBase64Unicode("SQBzAFMAeQBuAA=="));
                        System.Reflection.MethodInfo mInfoBIL = methodInfoBIL;
                        object objBIL = licenceACC2LockBIL;
                        object[] parametersBIL = new object[] { productCode, handShakeKey, "" };

                        isProductValid = Convert.ToBoolean(mInfoBIL.Invoke(objBIL, parametersBIL));
                }
                else if (trimmedCode == StringDecoder.DecodeBase64Unicode("QwAyAFAAQQBZAA==")) //C2PAY
                {
                        desPath = tmpInformationPath + StringDecoder.DecodeBase64Unicode("XABVAEIAUwAuAEwAaQBjAGUAbgBzAGUALgBMAGkAYwBlAG4AcwBlAE0AYQBuAGEAZwBlAHIAUABBAFkAMgAuAGQAbABsAA==");

                        System.Reflection.Assembly assemblyPAY = System.Reflection.Assembly.LoadFrom(desPath);

                        object licenceACC2LockPAY = assemblyPAY.CreateInstance(StringDecoder.DecodeBase64Unicode("VQBCAFMALgBMAGkAYwBlAG4AcwBlAC4ATABpAGMAZQBuAHMAZQBNAGEAbgBhAGcAZQByAFAAQQBZADIALgBMAG8AYwBrAA=="));
                        Type typeLockPAY = assemblyPAY.GetType(StringDecoder.DecodeBase64Unicode("VQBCAFMALgBMAGkAYwBlAG4AcwBlAC4ATABpAGMAZQBuAHMAZQBNAGEAbgBhAGcAZQByAFAAQQBZADIALgBMAG8AYwBrAA=="));
                        System.Reflection.MethodInfo methodInfoPAY = typeLockPAY.GetMethod(StringDecoder.DecodeBase64Unicode("SQBzAFMAeQBuAA=="));
                        System.Reflection.MethodInfo mInfoPAY = methodInfoPAY;
                        object objPAY = licenceACC2LockPAY;
                        object[] parametersPAY = new object[] { productCode, handShakeKey, "" };

                        isProductValid = Convert.ToBoolean(mInfoPAY.Invoke(objPAY, parametersPAY));
                }
            }
            catch (Exception e)
            {
                systemErrorMessage = e.Message.ToString();
                isProductValid = false;
            }
            return isProductValid;
        }

        /// <summary>
        /// Calls the module only when its file exists, so a missing module gives false without
        /// trying to load it; exceptions that reach this level also give false.
        /// </summary>
        private Boolean initModule(String productCode, String handShakeKey)
        {
            bool isProductValid = false;
            try
            {
                if (isModuleExist(productCode))
                {
                    isProductValid = getModuleReflection(productCode, handShakeKey);
                }
            }
            catch
            {
                return false;
            }
            return isProductValid;
        }

        /// <summary>
        ///  initial demo license
        ///  Created On 14 May 2007
        /// </summary>
        private void initDemoLicense()
        {
            try
            {
                foreach (string PCode in productCode)
                {
                    string productName = this.GetClassNameByAppCode(PCode);
                    string randNumber = RandomNumber.GetProductRandomNumber(productName);
                    if (!String.IsNullOrEmpty(randNumber))
                    {
                        string encryptedRandNumber = productName + StringDecoder.DecodeBase64Unicode("OwA=") + randNumber.ToString();
                        bool isProductValid = false;
                        isProductValid = this.initModule(PCode, encryptedRandNumber);
                        demoApplList.Add(new DemoList(PCode, isProductValid, encryptedRandNumber));
                    }
                }

            }
            catch (Exception es)
            {
                
                systemErrorMessage = es.Message.ToString();
                recordApplicationEvent(ApplicationEvent.EventType.ERROR, es.Message, ApplicationEvent.sourceType.LICENSE);
            }
        }

        /// <summary>
        /// check demo valid . true = valid, false = invalid 
        /// </summary>
        /// <param name="productCode"> productCode </param>
        /// <returns>Status</returns>
        public bool isDemoValid(string productCode)
        {
            for (int i = 0; i < demoApplList.Count; i++)
            {
                if (demoApplList[i].productCode == productCode)
                {
                    return demoApplList[i].isDemoValid;
                }
            }
            return false;
        }






        /// <summary>
        /// Record Application Event
        /// </summary>
        /// <param name="eventType"> Event Type </param>
        /// <param name="eventMessage"> Event Message </param>
        /// <param name="_sourceType"> Source Type </param>
        private void recordApplicationEvent(ApplicationEvent.EventType eventType, String eventMessage, ApplicationEvent.sourceType _sourceType)
        {
            try
            {
                String sourceType = _sourceType.ToString();
                ApplicationLog appLog = new ApplicationLog(eventType, eventMessage, sourceType);
            }
            catch (Exception e)
            {
                systemErrorMessage = e.Message.ToString();
            }
        }


        
        /// <summary>
        /// Get Assemply class name
        /// </summary>
        /// <param name="productCode"></param>
        /// <returns></returns>
        private string GetClassNameByAppCode(string productCode)
        {
            string trimmedCode = productCode.Trim();
            if (trimmedCode == StringDecoder.DecodeBase64Unicode("VwBIAEEAQwBDAA==")) //WHACC
                return StringDecoder.DecodeBase64Unicode("NQBtAHIASQB0AEkAagBFADgASgBGAE8AWAA5ADkAYQBNAEgAZQA5AG0AVABPAHcANwA4AHgARQBZAHYAbgBZAEgAbABPAGcASQA5AFEAVQA=");
            if (trimmedCode == StringDecoder.DecodeBase64Unicode("QwBLAEIASQBMAA==")) //CKBIL
                return StringDecoder.DecodeBase64Unicode("NwA1AGkAVABwAGYAOQBvAEQANQBDAHEAdABpADcAQwBCAG4AYgAyAFEAeAAxAG4AcgBPAEkAUQA5AHAAeQBZAGUANgBwAGQAYQB0AGUAcQA=");
            if (trimmedCode == StringDecoder.DecodeBase64Unicode("QwAyAFAAQQBZAA==")) //C2PAY
                return StringDecoder.DecodeBase64Unicode("");
            if (trimmedCode == StringDecoder.DecodeBase64Unicode("OQBHAFAATwBTAA==")) //GPOS
                return StringDecoder.DecodeBase64Unicode("cQAwAGoAVAB5AEgANABZAGQAOQBXAGwASABhADIASQBqAFYAVABiAE8AdgBkAHIANQBXAGkAdgBQADUASAA0ADMAMgBMAFIAMwBmAE0ARAA=");
            return "";
        }
    }
}
