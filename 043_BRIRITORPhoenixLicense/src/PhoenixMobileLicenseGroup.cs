/*
 * Holds the mobile license entries of one serial number and hardware key, loads them from a JSON
 * reply and checks them against a hash carried in that reply. InitFromLicenseCentralResult parses
 * the reply and fills an entry table keyed by mobile key. It then compares the reply's hash_code
 * with CalculateHashCode, which reads that same table plus the serial number and hardware key
 * given to the constructor, so the entries must be loaded before the hash is checked. GetXML
 * writes the table out using the date text layout the parser reads. The URL and parameter methods
 * supply the endpoint and form fields for the max-duration, checkout and check-in requests, each
 * tagged with VersionNumber as api_version.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using System.Security.Cryptography;
using System.Text;
using Jayrock.Json;
using Jayrock.Json.Conversion;

using BRIRITOR.Common.License.Base;

//-------------------------------------------------------------------------------------------------
// A License Group contains multiple, yet unlimited, Mobile License Entries.
//-------------------------------------------------------------------------------------------------
namespace BRIRITOR.Phoenix.License
{
  //-------------------------------------------------------------------------------------------------
  // A Mobile License holds a number of mobile licenses, which can be checked out and checked in
  // by mobile devices.
  //-------------------------------------------------------------------------------------------------
  [Serializable] public class PhoenixMobileLicenseGroup : MobileLicenseGroup
  {
    /// <summary>
    /// The constructor stores product code and serial number as "" when given null or empty, so
    /// these fields never hold null; the serial number also forms Id and seeds the hash.
    /// </summary>
    private string _productCode;
    private string _sno;
    private string _message;

    /// <summary>
    /// Stored exactly as given, possibly null; it is sent with the max-duration and checkout
    /// requests and is part of the hash seed, so the same key must be present when the hash is
    /// verified.
    /// </summary>
    private string _hwKey;

    /// <summary>
    /// Entries keyed by their mobile key; during loading a repeated key makes Add throw, which
    /// InitFromLicenseCentralResult turns into its generic error.
    /// </summary>
    private Dictionary<string, /*MoKey*/MobileEntry> _mobileEntryLut = new Dictionary<string, MobileEntry>();

    public uint VersionNumber
    {
      // Sent as api_version in every parameter set built below.
      get { return 6; }
    }
    public int MobileEntryCount { get { return _mobileEntryLut.Count; } }
    public string ProductCode{ get { return _productCode; } }
    public string Sno { get { return _sno; } }
    public string Message { get { return _message; } }
    public string HwKey { get { return _hwKey; } }
    /// <summary>
    /// Equals Sno, because GenerateId returns the serial number unchanged and the constructor has
    /// already replaced null with "".
    /// </summary>
    public override string Id { get { return GenerateId(_productCode, _sno); } }

    //-----------------------------------------------------------------------------------------------
    // Constructor
    //-----------------------------------------------------------------------------------------------
    public PhoenixMobileLicenseGroup(string productCode, string sno, string hwKey)
    {
      _productCode = (string.IsNullOrEmpty(productCode) ? "" : productCode);
      _sno = (string.IsNullOrEmpty(sno) ? "" : sno);
      _message = "";
      _hwKey = hwKey;
    }

    //-----------------------------------------------------------------------------------------------
    // Initialize from JSON string retrieved from license central
    //-----------------------------------------------------------------------------------------------
    public int InitFromLicenseCentralResult(string resultString)
    {
      // Any exception in the parsing below, such as bad JSON, a failed cast, a malformed date or a
      // repeated mobile key, lands in the catch and returns -1001 with the exception text in
      // Message.
      try
      {
        JsonObject jResult = (JsonObject)JsonConvert.Import(resultString);
        JsonNumber jNumber = (JsonNumber)jResult["result"];
        int statusCode = jNumber.ToInt32();
        // A negative status puts the reply's "error" text into Message and returns the code
        // unchanged; zero or positive codes go on to parsing and are returned at the end if the
        // hash matches.
        if(statusCode < 0)
        {
          _message = (string)jResult["error"];
          return statusCode;
        }

        if(jResult["mobile_license_group"] == null)
        {
          _message = "Failed to retrieve Mobile License Group info from the reply message of License Central.";
          return -1001; // Generic error.
        }

        JsonObject jGroup = (JsonObject)JsonConvert.Import(jResult["mobile_license_group"].ToString());
        if(string.IsNullOrEmpty((string)jGroup["sno"]))
        {
          _message = "Detected invalid SNO in the reply message from License Central.";
          return -1001; // Generic error.
        }

        // The table is emptied before parsing, so after a later failure it holds only the entries
        // added up to that point.
        _mobileEntryLut.Clear();
        // A missing or non-array license_array leaves the table empty, and the hash is then
        // compared using the serial number and hardware key alone.
        JsonArray jArray = jGroup["license_array"] as JsonArray;
        if(jArray != null)
        {
          foreach(var entry in jArray)
          {
            // Null items and items without a mobile_key are skipped and take no part in the hash.
            if(entry == null) continue;
            JsonObject jEntry = (JsonObject)JsonConvert.Import(entry.ToString());
            if(string.IsNullOrEmpty((string)jEntry["mobile_key"])) continue;

            MobileEntry newlyAddedEntry = new MobileEntry();
            newlyAddedEntry.MoKey = (string)jEntry["mobile_key"];
			      newlyAddedEntry.Remark = (string)jEntry["remark"];

            // Date text must follow the layout "YYYY-MM-DD hh:mm:ss": year at offset 0 with 4
            // characters, then month at 5, day at 8, hour at 11, minute at 14 and second at 17, 2
            // characters each; separators are not checked, and short text or non-digits throw and
            // are caught.
            string sCheckoutDate = (string)jEntry["checkout_date"];
            if(!string.IsNullOrEmpty(sCheckoutDate))
            {
              newlyAddedEntry.CheckoutDate = new DateTime(Convert.ToInt32(sCheckoutDate.Substring(0, 4)),
                                                          Convert.ToInt32(sCheckoutDate.Substring(5, 2)),
                                                          Convert.ToInt32(sCheckoutDate.Substring(8, 2)),
                                                          Convert.ToInt32(sCheckoutDate.Substring(11, 2)),
                                                          Convert.ToInt32(sCheckoutDate.Substring(14, 2)),
                                                          Convert.ToInt32(sCheckoutDate.Substring(17, 2)));
            }
            else
            {
              // A missing checkout date becomes DateTime.MinValue, which CalculateHashCode and
              // GetXML still format as year 0001 with a zero time.
              newlyAddedEntry.CheckoutDate = new DateTime();
            }

            string sValidTillDate = (string)jEntry["valid_till_date"];
            if(!string.IsNullOrEmpty(sValidTillDate))
            {
              newlyAddedEntry.ValidTillDate = new DateTime(Convert.ToInt32(sValidTillDate.Substring(0, 4)),
                                                          Convert.ToInt32(sValidTillDate.Substring(5, 2)),
                                                          Convert.ToInt32(sValidTillDate.Substring(8, 2)),
                                                          Convert.ToInt32(sValidTillDate.Substring(11, 2)),
                                                          Convert.ToInt32(sValidTillDate.Substring(14, 2)),
                                                          Convert.ToInt32(sValidTillDate.Substring(17, 2)));
            }
            else
            {
              // A missing valid-till date also becomes DateTime.MinValue, so RemoveExpiredEntries
              // removes such an entry for any reference time.
              newlyAddedEntry.ValidTillDate = new DateTime();
            }

            // Add throws on a repeated mobile key instead of overwriting the earlier entry.
            _mobileEntryLut.Add(newlyAddedEntry.MoKey, newlyAddedEntry);
          }
        }

        // Verify hash code
        if((string)jGroup["hash_code"] != CalculateHashCode())
        {
          // The parsed entries stay in the table even when verification fails; only Message and
          // the return code report it.
          _message = "Mobile License Group info hash code verification failed.";
          return -1001; // Generic error.
        }
        // Hash code verification successful, return with the status code just in case there is.
        return statusCode;
      }
      catch(Exception e)
      {
        _message = "Mobile License Group info received from License Central has been corrupted."
                 + Environment.NewLine
                 + "Error detail:" + Environment.NewLine + e.Message;
        // Every local failure in this method returns the same -1001, so callers can only tell them
        // apart by Message.
        return -1001; // Generic error.
      }
    }

    //-----------------------------------------------------------------------------------------------
    // Get a list of all entries
    //-----------------------------------------------------------------------------------------------
    public List<MobileEntry> GetAllLicenseEntries()
    {
      // A new list is returned, so callers can iterate it while the table changes, but it holds
      // the same entry objects as the table.
      lock(_mobileEntryLut)
      {
        return new List<MobileEntry>(_mobileEntryLut.Values);
      }
    }

    //-----------------------------------------------------------------------------------------------
    // Remove an entry
    //-----------------------------------------------------------------------------------------------
    public void RemoveEntry(string moKey)
    {
      lock(_mobileEntryLut)
      {
        // A key that is not present is ignored.
        if(_mobileEntryLut.ContainsKey(moKey)) _mobileEntryLut.Remove(moKey);
      }
    }

    //-----------------------------------------------------------------------------------------------
    // Remove expired entries
    //-----------------------------------------------------------------------------------------------
    public void RemoveExpiredEntries(DateTime referenceDateTime)
    {
      lock(_mobileEntryLut)
      {
        // Keys are gathered first and removed in a second pass, because removing from a Dictionary
        // while enumerating its keys throws.
        List<string> listOfExpiredMoKeys = new List<string>();
        foreach(string moKey in _mobileEntryLut.Keys)
        {
          // An entry whose valid-till time equals the reference time counts as expired.
          if(_mobileEntryLut[moKey].ValidTillDate <= referenceDateTime) listOfExpiredMoKeys.Add(moKey);
        }

        foreach(string moKey in listOfExpiredMoKeys) _mobileEntryLut.Remove(moKey);
      }
    }

    //-----------------------------------------------------------------------------------------------
    // Calculate hash code based on all the mobile keys, checkout dates, and valid till dates
    //-----------------------------------------------------------------------------------------------
    public string CalculateHashCode()
    {
      // String concatenation treats a null hardware key as "", so null and "" produce the same
      // hash.
      string baseString = _sno + _hwKey;
      MD5 md5 = MD5.Create();
      byte[] partialHashCode = md5.ComputeHash(Encoding.UTF8.GetBytes(baseString));
      // Running sum of the per-entry digests, 16 bytes like an MD5 digest, starting at zero.
      byte[] allHashCodesSoFar = new byte[partialHashCode.Length];
      for(int i = 0; i < allHashCodesSoFar.Length; i++)
      {
        allHashCodesSoFar[i] = 0;
      }

      foreach(var entry in _mobileEntryLut.Values)
      {
        // Same zero-padded layout the parser reads, e.g. month 3 becomes "03" and an hour of 7
        // becomes "07".
        string sCheckoutDate = string.Format("{0:d04}-{1:d02}-{2:d02} {3:d02}:{4:d02}:{5:d02}",
                                             entry.CheckoutDate.Year, entry.CheckoutDate.Month, entry.CheckoutDate.Day,
                                             entry.CheckoutDate.Hour, entry.CheckoutDate.Minute, entry.CheckoutDate.Second);
        string sValidTillDate = string.Format("{0:d04}-{1:d02}-{2:d02} {3:d02}:{4:d02}:{5:d02}",
                                             entry.ValidTillDate.Year, entry.ValidTillDate.Month, entry.ValidTillDate.Day,
                                             entry.ValidTillDate.Hour, entry.ValidTillDate.Minute, entry.ValidTillDate.Second);

        // Remark is not hashed, so it can change without affecting verification.
        string entryString = entry.MoKey + sCheckoutDate + sValidTillDate;
        byte[] entryHashCode = md5.ComputeHash(Encoding.UTF8.GetBytes(entryString));
        for(int i = 0; i < allHashCodesSoFar.Length; i++)
        {
          // Byte addition wraps modulo 256, e.g. 0xF0 + 0x20 gives 0x10; because it is a plain
          // sum, the order in which the dictionary yields entries does not change the result.
          allHashCodesSoFar[i] += entryHashCode[i];
        }
      }

      // Shuffle a little bit...
      byte[] finalCode = new byte[16];
      // Since 21 & 0xf is 5, both arrays are read at index (i + 5) mod 16: i = 0 reads index 5 and
      // i = 11 reads index 0.
      for(int i = 0; i < finalCode.Length; i++)
      {
        if((i & 0x1) == 0)
        {
          // ~ applies to the byte promoted to int and the cast keeps the low 8 bits; e.g. a seed
          // byte 0x10 and a sum byte 0x20 give -17 + 32 = 15, stored as 0x0f.
          finalCode[i] = (byte)(~partialHashCode[(i + 5) & 0xf] + allHashCodesSoFar[(i + 21) & 0xf]);
        }
        else
        {
          // Odd positions invert the sum byte instead; with the same values, 16 + (-33) = -17,
          // stored as 0xef.
          finalCode[i] = (byte)(partialHashCode[(i + 5) & 0xf] + ~allHashCodesSoFar[(i + 21) & 0xf]);
        }
      }

      string res = "";
      foreach(byte b in finalCode)
      {
        // Two lowercase hex digits per byte, so the result is always 32 characters long.
        res += b.ToString("x02");
      }

      return res;
    }

    //-----------------------------------------------------------------------------------------------
    // Save to XML
    //-----------------------------------------------------------------------------------------------
    public override XmlDocument GetXML()
    {
      // A fresh document is built from the current table on every call.
      XmlDocument xlDoc = new XmlDocument();

      XmlElement xmlRootElem = xlDoc.CreateElement("MobileLicenseGroupContent");
      xlDoc.AppendChild(xmlRootElem);
      xmlRootElem.SetAttribute("ProductCode", _productCode);
      xmlRootElem.SetAttribute("SNO", _sno);
      xmlRootElem.SetAttribute("HWKey", _hwKey);

      XmlElement xmlEntriesElem = xlDoc.CreateElement("MobileLicenseEntries");
      xmlRootElem.AppendChild(xmlEntriesElem);
      foreach(var entry in _mobileEntryLut.Values)
      {
        // Dates are written in the layout that InitFromLicenseCentralResult parses, with
        // DateTime.MinValue showing as year 0001.
        string sCheckoutDate = string.Format("{0:d04}-{1:d02}-{2:d02} {3:d02}:{4:d02}:{5:d02}",
                                             entry.CheckoutDate.Year, entry.CheckoutDate.Month, entry.CheckoutDate.Day,
                                             entry.CheckoutDate.Hour, entry.CheckoutDate.Minute, entry.CheckoutDate.Second);
        string sValidTillDate = string.Format("{0:d04}-{1:d02}-{2:d02} {3:d02}:{4:d02}:{5:d02}",
                                             entry.ValidTillDate.Year, entry.ValidTillDate.Month, entry.ValidTillDate.Day,
                                             entry.ValidTillDate.Hour, entry.ValidTillDate.Minute, entry.ValidTillDate.Second);

        XmlElement xmlEntryElem = xlDoc.CreateElement("MobileLicenseEntry");
        xmlEntriesElem.AppendChild(xmlEntryElem);
        xmlEntryElem.SetAttribute("MobileKey", entry.MoKey);
				// Remark is written here even though it is left out of the hash.
				xmlEntryElem.SetAttribute("Remark", entry.Remark);
        xmlEntryElem.SetAttribute("CheckoutDate", sCheckoutDate);
        xmlEntryElem.SetAttribute("ValidTillDate", sValidTillDate);
      }

      return xlDoc;
    }

    #region Issue URL Methods

    //-----------------------------------------------------------------------------------------------
    // Gets the url for checkout max duration
    //-----------------------------------------------------------------------------------------------
    public override string GetCheckoutMaxDurationURL()
    {
      // Each URL method goes with the parameter method of the matching name below.
      return UrlConsts.GetMobileLicenseMaxDuration;
    }

    //-----------------------------------------------------------------------------------------------
    // Gets the url for request checkout
    //-----------------------------------------------------------------------------------------------
    public override string RequestCheckoutURL()
    {
      return UrlConsts.RequestCheckOutMobileLicense;
    }

    //-----------------------------------------------------------------------------------------------
    // Gets the url for confirm checkout
    //-----------------------------------------------------------------------------------------------
    public override string ConfirmCheckoutURL()
    {
      return UrlConsts.ConfirmCheckOutMobileLicense;
    }

    //-----------------------------------------------------------------------------------------------
    // Gets the url for request check-in
    //-----------------------------------------------------------------------------------------------
    public override string RequestCheckinURL()
    {
      return UrlConsts.RequestCheckInMobileLicense;
    }

    //-----------------------------------------------------------------------------------------------
    // Gets the url for confirm check-in
    //-----------------------------------------------------------------------------------------------
    public override string ConfirmCheckinURL()
    {
      return UrlConsts.ConfirmCheckInMobileLicense;
    }

    #endregion

    #region Issue Param Methods

    //-----------------------------------------------------------------------------------------------
    // Gets the param for checkout max duration
    //-----------------------------------------------------------------------------------------------
    public override NameValueCollection GetCheckoutMaxDurationParam()
    {
      // Max-duration and checkout requests identify the group by serial number and hardware key,
      // while the confirm and check-in calls identify a single entry by its mobile key.
      return new NameValueCollection()
      {
        { "api_version", VersionNumber.ToString() },
        { "sno", _sno },
				{ "hardware_key", _hwKey }
      };
    }

    //-----------------------------------------------------------------------------------------------
    // Gets the param for request checkout
    //-----------------------------------------------------------------------------------------------
    public override NameValueCollection RequestCheckoutParam(int validDuration, string remark)
    {
      // The remark is passed on as given, and validDuration is sent as decimal text.
      return new NameValueCollection()
      {
        { "api_version", VersionNumber.ToString() },
        { "sno", _sno },
        { "remark", remark },
        { "hardware_key", _hwKey },
        { "valid_duration", validDuration.ToString() },
      };
    }

    //-----------------------------------------------------------------------------------------------
    // Gets the param for confirm checkout
    //-----------------------------------------------------------------------------------------------
    public override NameValueCollection ConfirmCheckoutParam(string moKey)
    {
      // The confirm-checkout, request-check-in and confirm-check-in parameter sets have the same
      // two fields; only their URLs tell the calls apart.
      return new NameValueCollection()
      {
        { "api_version", VersionNumber.ToString() },
        { "mobile_key", moKey }
      };
    }

    //-----------------------------------------------------------------------------------------------
    // Gets the param for request check-in
    //-----------------------------------------------------------------------------------------------
    public override NameValueCollection RequestCheckinParam(string moKey)
    {
      return new NameValueCollection()
      {
        { "api_version", VersionNumber.ToString() },
        { "mobile_key", moKey }
      };
    }

    //-----------------------------------------------------------------------------------------------
    // Gets the param for confirm check-in
    //-----------------------------------------------------------------------------------------------
    public override NameValueCollection ConfirmCheckinParam(string moKey)
    {
      return new NameValueCollection()
      {
        { "api_version", VersionNumber.ToString() },
        { "mobile_key", moKey }
      };
    }
    #endregion

    //-----------------------------------------------------------------------------------------------
    // Generate an ID string
    //-----------------------------------------------------------------------------------------------
    static private string GenerateId(string productCode, string sno)
    {
      // The product code does not affect the result; only the serial number does.
      if(string.IsNullOrEmpty(sno))
        return "";

      return sno;
    }

    //-----------------------------------------------------------------------------------------------
    // Mobile Entry
    //-----------------------------------------------------------------------------------------------
    [Serializable] public class MobileEntry
    {
      /// <summary>
      /// Key of this entry in the group's table, taken from the reply's mobile_key.
      /// </summary>
      public string MoKey { set; get; }
      public string Remark { set; get; }
      /// <summary>
      /// Holds DateTime.MinValue when the reply gave no checkout date.
      /// </summary>
      public DateTime CheckoutDate { set; get; }
      /// <summary>
      /// Compared with the reference time in RemoveExpiredEntries, and holds DateTime.MinValue when
      /// the reply gave no valid-till date.
      /// </summary>
      public DateTime ValidTillDate { set; get; }
    }
  }
}
