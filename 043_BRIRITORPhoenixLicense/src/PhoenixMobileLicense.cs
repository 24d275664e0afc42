/*
 * Holds one mobile license and moves it between three forms: the JSON reply from the license
 * server, a Base64-encoded JSON cache string, and the GET parameter lists sent to the server. Both
 * Init methods read the same field names and fixed-position date layout. Each then checks a
 * hash_code field against CalculateHashCode, computed over the fields just read plus a salt, and
 * rejects the license when today falls outside the checkout-to-valid-till window.
 * GenerateCacheContent stores, next to the fields, the two timestamps that form the cache salt
 * together with the hardware key. InitFromCacheContent needs the mobile key given to the
 * constructor to match the cached one, and the sync time it reads is what a later offline
 * GenerateCacheContent writes back.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Security.Cryptography;

using Jayrock.Json;
using Jayrock.Json.Conversion;

using BRIRITOR.Common.License;
using BRIRITOR.Common.License.Base;

namespace BRIRITOR.Phoenix.License
{
    /// <summary>
    /// State lives in private fields exposed through read-only properties. Only the constructors
    /// and the two Init methods change it.
    /// </summary>
    public class PhoenixMobileLicense
    {
        /// <summary>
        /// Version of this License Central interface. The value must match with the corresponding server script's version.
        /// </summary>
        public UInt32 VersionNumber
        {
            get
            {
                // Fixed at 6 and sent as api_version by every parameter builder in this class.
                return 6;
            }
        }

        /// <summary>
        /// Identifies the license to the server. It is set by both constructors, replaced from the
        /// server reply, and compared case-insensitively with the cached mobile_key.
        /// </summary>
        private String _moKey;
        private String _productCode;
        private String _sno;
        private String _extraProperties;
        private String _generalProperties;
        /// <summary>
        /// Both dates enter CalculateHashCode only down to whole seconds, and the cache writes them
        /// without milliseconds, so milliseconds never affect verification.
        /// </summary>
        private DateTime _checkoutDate;
        private DateTime _validTillDate;
        /// <summary>
        /// Reset to empty at the start of InitFromLicenseCentralResult.
        /// </summary>
        private String _message;

        /// <summary>
        /// Stays at DateTime.MinValue until InitFromCacheContent reads last_sync_time. An offline
        /// GenerateCacheContent call writes it back, so a cache written before any cache was read
        /// carries a sync time in year 1.
        /// </summary>
        private DateTime _cacheLastSyncTime = DateTime.MinValue;

        /// <summary>
        /// Mobile key
        /// </summary>
        public String MoKey { get { return this._moKey; } }
        /// <summary>
        /// Product code
        /// </summary>
        public String ProductCode { get { return this._productCode; } }
        /// <summary>
        /// Main serial No.
        /// </summary>
        public String Sno { get { return this._sno; } }
        /// <summary>
        /// Extra properties
        /// </summary>
        public String ExtraProperties { get { return this._extraProperties; } }
        /// <summary>
        /// General properties
        /// </summary>
        public String GeneralProperties { get { return this._generalProperties; } }
        /// <summary>
        /// Date of check out
        /// </summary>
        public DateTime CheckoutDate { get { return this._checkoutDate; } }
        /// <summary>
        /// Date of release
        /// </summary>
        public DateTime ValidTillDate { get { return this._validTillDate; } }
        /// <summary>
        /// Mobile license message
        /// </summary>
        public String Message { get { return this._message; } }

        /// <summary>
        /// Constructor, from memeory open version of execution.
        /// </summary>
        /// <param name="moKey"></param>
        public PhoenixMobileLicense(String moKey)
        {
            // Only the key is known here. The other strings start empty and both dates start at
            // year 1 until an Init method fills them, and GenerateCacheContent writes a year-1
            // date as an empty string.
            this._moKey = moKey;
            this._productCode = "";
            this._sno = "";
            this._extraProperties = "";
            this._generalProperties = "";
            this._checkoutDate = new DateTime();
            this._validTillDate = new DateTime();
        }

        /// <summary>
        /// Basic constructor
        /// </summary>
        /// <param name="moKey">Mobile key</param>
        /// <param name="productCode">Product code</param>
        /// <param name="sno">Main serial No.</param>
        /// <param name="extraProperties">Extra properties</param>
        /// <param name="generalProperties">General properties</param>
        /// <param name="checkoutDate">Date of check out</param>
        /// <param name="validTillDate">Date of release</param>
        public PhoenixMobileLicense(String moKey, String productCode, String sno, String extraProperties, String generalProperties, DateTime checkoutDate, DateTime validTillDate)
        {
            // Stores every value as given, without the null-to-empty replacement or date checks
            // that the Init methods apply.
            this._moKey = moKey;
            this._productCode = productCode;
            this._sno = sno;
            this._extraProperties = extraProperties;
            this._generalProperties = generalProperties;
            this._checkoutDate = checkoutDate;
            this._validTillDate = validTillDate;
        }

        /// <summary>
        /// Initialize from the JSON string returned from License Central
        /// </summary>
        /// <param name="resultString">Json string returned fropm License Central</param>
        /// <param name="hwKey">Hardware key</param>
        public void InitFromLicenseCentralResult(String resultString, String hwKey)
        {
            this._message = "";
            try
            {
                // A reply that is not a JSON object, or that lacks a numeric result, fails a cast
                // or dereference and is reported by the general catch below as a corrupted reply.
                JsonObject obj = (JsonObject)JsonConvert.Import(resultString);
                JsonNumber result = (JsonNumber)(obj["result"]);
                int resInt = result.ToInt32();
                // A negative result means the server refused. Its error text, or a fixed message
                // when the text is empty, becomes the exception message, and the result value
                // becomes the code.
                if (resInt < 0)
                {
                    // error
                    String apiError = (String)(obj["error"]);
                    if (String.IsNullOrEmpty(apiError))
                    {
                        throw (new MobileLicenseException("Failed to secure Mobile License from License Central.", resInt));
                    }
                    else
                    {
                        throw (new MobileLicenseException(apiError, resInt));
                    }
                }

                // A non-negative reply still needs a mobile_key, and without one no field is
                // copied.
                if (String.IsNullOrEmpty((String)(obj["mobile_key"])))
                {
                    throw (new MobileLicenseException("No Mobile License info contains in the reply message of License Central.", -100008));
                }

                // Fields are overwritten here, before the hash and date checks. If those checks
                // throw, the instance still holds the rejected reply's values.
                this._moKey = (string)(obj["mobile_key"]);
                this._productCode = (string)(obj["product_code"]);
                this._sno = (string)(obj["sno"]);
                this._extraProperties = (string)(obj["extra_properties"]);
                // Missing optional strings become empty, so the cache and the hash see empty text
                // rather than null.
                if (this._extraProperties == null)
                {
                    this._extraProperties = "";
                }
                this._generalProperties = (string)(obj["general_properties"]);
                if (this._generalProperties == null)
                {
                    this._generalProperties = "";
                }
                // convert yyyy-mm-dd to DateTime
                String date = (string)(obj["checkout_date"]);
                // Dates are read by fixed position as yyyy-MM-dd HH:mm:ss: year at 0, month at 5,
                // day at 8, hour at 11, minute at 14, second at 17. A shorter string throws and is
                // reported as corruption. A missing or empty date keeps the field's earlier value.
                // After the one-argument constructor that value is year 1, which fails the expiry
                // check for valid_till_date.
                if (!String.IsNullOrEmpty(date))
                {
                    this._checkoutDate = new DateTime(Convert.ToInt32(date.Substring(0, 4)), Convert.ToInt32(date.Substring(5, 2)), Convert.ToInt32(date.Substring(8, 2)), Convert.ToInt32(date.Substring(11, 2)), Convert.ToInt32(date.Substring(14, 2)), Convert.ToInt32(date.Substring(17, 2)));
                }
                date = (string)(obj["valid_till_date"]);
                if (!String.IsNullOrEmpty(date))
                {
                    this._validTillDate = new DateTime(Convert.ToInt32(date.Substring(0, 4)), Convert.ToInt32(date.Substring(5, 2)), Convert.ToInt32(date.Substring(8, 2)), Convert.ToInt32(date.Substring(11, 2)), Convert.ToInt32(date.Substring(14, 2)), Convert.ToInt32(date.Substring(17, 2)));
                }

                // The salt is only the hardware key, so a reply verifies only for the machine
                // whose key is passed in. A missing hash_code reads as null and never matches.
                if ((String)(obj["hash_code"]) != this.CalculateHashCode(hwKey))
                {
                    throw (new MobileLicenseException("Mobile License info hash code verification failed.", (int)(API.ErrorCode.ERROR_LICENSE_HASH_VERIFICATION_FAILED)));
                }

                // Both checks compare calendar dates only. The license stays usable through the
                // whole valid-till day and becomes usable from the start of the checkout day.
                DateTime now = DateTime.Now;
                if (now.Date > this._validTillDate.Date)
                {
                    throw (new MobileLicenseException("Mobile License has expired on " + this._validTillDate.ToLongDateString() + ".", (int)(API.ErrorCode.ERROR_LICENSE_EXPIRED)));
                }
                if (now.Date < this._checkoutDate.Date)
                {
                    throw (new MobileLicenseException("Mobile License is checked-out on future date " + this._checkoutDate.ToLongDateString() + ".", (int)(API.ErrorCode.ERROR_LICENSE_EFFECTIVE_DATE)));
                }
            }
            catch (MobileLicenseException)
            {
                // Exceptions raised above pass through unchanged. Only unexpected failures such as
                // casts, number parsing or substring ranges are wrapped below.
                throw;
            }
            catch (Exception exc)
            {
                throw (new MobileLicenseException("Mobile License info received from License Central has been corrupted. Error detail:" + Environment.NewLine + exc.Message, -100007));
            }
        }

        /// <summary>
        /// Initialize from the dat file's content in localApp folder
        /// </summary>
        /// <param name="cachedContent">Content of local dat file</param>
        /// <param name="hwKey">Hardware key</param>
        public void InitFromCacheContent(String cachedContent, String hwKey)
        {
            try
            {
                // Reverses the last step of GenerateCacheContent. Invalid Base64 throws
                // FormatException, which is reported as cached-content corruption.
                cachedContent = Encoding.UTF8.GetString(Convert.FromBase64String(cachedContent));
                JsonObject obj = (JsonObject)JsonConvert.Import(cachedContent);
                String last_check_time = (String)(obj["last_check_time"]);
                String last_sync_time = (String)(obj["last_sync_time"]);
                // Both timestamps are required because they salt the hash and drive the clock
                // check below.
                if (String.IsNullOrEmpty(last_check_time) || String.IsNullOrEmpty(last_sync_time))
                {
                    throw (new MobileLicenseException("Mobile License cached info is corrupted.", (int)(API.ErrorCode.ERROR_MOBILE_LICENSE_CACHED_CONTENT_CORRUPTED)));
                }

                String mobile_key = (String)(obj["mobile_key"]);
                this._productCode = (string)(obj["product_code"]);
                this._sno = (string)(obj["sno"]);
                // The cached key must equal the key this instance already holds, ignoring case, so
                // a cache written for another mobile license is rejected. Product code and serial
                // must also be present.
                if (String.IsNullOrEmpty(mobile_key) || (!mobile_key.Equals(this._moKey, StringComparison.CurrentCultureIgnoreCase)) || String.IsNullOrEmpty(this._productCode) || String.IsNullOrEmpty(this._sno))
                {
                    throw (new MobileLicenseException("Mobile License cached info is corrupted.", (int)(API.ErrorCode.ERROR_MOBILE_LICENSE_CACHED_CONTENT_CORRUPTED)));
                }
                this._extraProperties = (string)(obj["extra_properties"]);
                if (this._extraProperties == null)
                {
                    this._extraProperties = "";
                }
                this._generalProperties = (string)(obj["general_properties"]);
                if (this._generalProperties == null)
                {
                    this._generalProperties = "";
                }
                // convert yyyy-mm-dd to DateTime
                String date = (string)(obj["checkout_date"]);
                if (!String.IsNullOrEmpty(date))
                {
                    this._checkoutDate = new DateTime(Convert.ToInt32(date.Substring(0, 4)), Convert.ToInt32(date.Substring(5, 2)), Convert.ToInt32(date.Substring(8, 2)), Convert.ToInt32(date.Substring(11, 2)), Convert.ToInt32(date.Substring(14, 2)), Convert.ToInt32(date.Substring(17, 2)));
                }
                date = (string)(obj["valid_till_date"]);
                if (!String.IsNullOrEmpty(date))
                {
                    this._validTillDate = new DateTime(Convert.ToInt32(date.Substring(0, 4)), Convert.ToInt32(date.Substring(5, 2)), Convert.ToInt32(date.Substring(8, 2)), Convert.ToInt32(date.Substring(11, 2)), Convert.ToInt32(date.Substring(14, 2)), Convert.ToInt32(date.Substring(17, 2)));
                }

                // The salt is the hardware key plus both stored timestamps, built exactly as
                // GenerateCacheContent builds it. Editing either timestamp, or reading the cache
                // with another hardware key, breaks the match.
                if ((String)(obj["hash_code"]) != this.CalculateHashCode(hwKey + last_check_time + last_sync_time))
                {
                    throw (new MobileLicenseException("Mobile License cached info hash code verification failed.", (int)(API.ErrorCode.ERROR_LICENSE_HASH_VERIFICATION_FAILED)));
                }

                DateTime now = DateTime.Now;
                // last_check_time also carries milliseconds at position 20, as
                // GenerateCacheContent writes them. A stored check time later than now is treated
                // as the system clock having been set back.
                DateTime temp = new DateTime(Convert.ToInt32(last_check_time.Substring(0, 4)), Convert.ToInt32(last_check_time.Substring(5, 2)), Convert.ToInt32(last_check_time.Substring(8, 2)), Convert.ToInt32(last_check_time.Substring(11, 2)), Convert.ToInt32(last_check_time.Substring(14, 2)), Convert.ToInt32(last_check_time.Substring(17, 2)), Convert.ToInt32(last_check_time.Substring(20, 3)));
                if (temp > now)
                {
                    throw (new MobileLicenseException("System date time has been altered to earlier time.", (int)(API.ErrorCode.ERROR_MOBILE_LICENSE_SYSTEM_TIME_BACK_DATE_ALTERED)));
                }

                // Kept so that an offline GenerateCacheContent call can preserve the last online
                // sync time. It is assigned before the date checks, so it stays set even when they
                // throw.
                this._cacheLastSyncTime = new DateTime(Convert.ToInt32(last_sync_time.Substring(0, 4)), Convert.ToInt32(last_sync_time.Substring(5, 2)), Convert.ToInt32(last_sync_time.Substring(8, 2)), Convert.ToInt32(last_sync_time.Substring(11, 2)), Convert.ToInt32(last_sync_time.Substring(14, 2)), Convert.ToInt32(last_sync_time.Substring(17, 2)), Convert.ToInt32(last_sync_time.Substring(20, 3)));

                // Same calendar-day window as the server path.
                if (now.Date > this._validTillDate.Date)
                {
                    throw (new MobileLicenseException("Mobile License has expired on " + this._validTillDate.ToLongDateString() + ".", (int)(API.ErrorCode.ERROR_LICENSE_EXPIRED)));
                }
                if (now.Date < this._checkoutDate.Date)
                {
                    throw (new MobileLicenseException("Mobile License is checked-out on future date " + this._checkoutDate.ToLongDateString() + ".", (int)(API.ErrorCode.ERROR_LICENSE_EFFECTIVE_DATE)));
                }
            }
            catch (MobileLicenseException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw (new MobileLicenseException("Mobile License cached info is corrupted. Error detail:" + Environment.NewLine + exc.Message, (int)(API.ErrorCode.ERROR_MOBILE_LICENSE_CACHED_CONTENT_CORRUPTED)));
            }

        }

        /// <summary>
        /// Generate the dat file's content for saving to localApp folder
        /// </summary>
        /// <param name="onlineSynced">Whether the method is based on an online step. The last_sync_time in the .dat file will only update in an online step.</param>
        /// <param name="hwKey">Hardware key</param>
        /// <returns></returns>
        public String GenerateCacheContent(Boolean onlineSynced, String hwKey)
        {
            // One clock reading per call, formatted with milliseconds so InitFromCacheContent can
            // parse it at the same positions.
            DateTime now = DateTime.Now;
            String last_check_time = String.Format("{0:d4}-{1:d2}-{2:d2} {3:d2}:{4:d2}:{5:d2}.{6:d3}", now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, now.Millisecond);

            String last_sync_time = last_check_time;
            // For an online step, check time and sync time are equal. Offline, the sync time from
            // the last cache read is kept. Example: a cache read with sync time S, written offline
            // at time N, stores check N and sync S; written online, it stores N for both.
            if (!onlineSynced)
            {
                last_sync_time = String.Format("{0:d4}-{1:d2}-{2:d2} {3:d2}:{4:d2}:{5:d2}.{6:d3}", this._cacheLastSyncTime.Year, this._cacheLastSyncTime.Month, this._cacheLastSyncTime.Day, this._cacheLastSyncTime.Hour, this._cacheLastSyncTime.Minute, this._cacheLastSyncTime.Second, this._cacheLastSyncTime.Millisecond);
            }

            JsonObject cacheContent = new JsonObject();
            cacheContent["last_check_time"] = last_check_time;
            cacheContent["last_sync_time"] = last_sync_time;

            cacheContent["mobile_key"] = this._moKey;
            cacheContent["product_code"] = this._productCode;
            cacheContent["sno"] = this._sno;
            cacheContent["extra_properties"] = this._extraProperties;
            cacheContent["general_properties"] = this._generalProperties;
            // A year-1 date is the unset default and is written as empty, so the reading instance
            // keeps its own value. With the one-argument constructor that value is also year 1, so
            // both sides hash 0001-01-01 00:00:00 and still match.
            if (this._checkoutDate.Year > 100)
            {
                cacheContent["checkout_date"] = String.Format("{0:d4}-{1:d2}-{2:d2} {3:d2}:{4:d2}:{5:d2}", this._checkoutDate.Year, this._checkoutDate.Month, this._checkoutDate.Day, this._checkoutDate.Hour, this._checkoutDate.Minute, this._checkoutDate.Second);
            }
            else
            {
                cacheContent["checkout_date"] = "";
            }
            if (this._validTillDate.Year > 100)
            {
                cacheContent["valid_till_date"] = String.Format("{0:d4}-{1:d2}-{2:d2} {3:d2}:{4:d2}:{5:d2}", this._validTillDate.Year, this._validTillDate.Month, this._validTillDate.Day, this._validTillDate.Hour, this._validTillDate.Minute, this._validTillDate.Second);
            }
            else
            {
                cacheContent["valid_till_date"] = "";
            }

            // The hash covers the field values and the two timestamps just stored, so an edit to
            // any of them makes InitFromCacheContent reject the cache.
            cacheContent["hash_code"] = this.CalculateHashCode(hwKey + last_check_time + last_sync_time);

            // Base64 of the UTF-8 JSON text, the form InitFromCacheContent decodes.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(cacheContent.ToString()));
        }

        #region [Functions to Generate Url for Http Get Request to License Central]

        /// <summary>
        /// URL for request secure mobile license
        /// </summary>
        /// <returns></returns>
        public String RequestSecureURL()
        {
            // Each URL getter returns a constant from UrlConsts, and the matching parameter
            // builder below supplies the query values.
            return UrlConsts.RequestSecureMobileLicense;
        }

        /// <summary>
        /// URL for confirm secure mobile license
        /// </summary>
        /// <returns></returns>
        public String ConfirmSecureURL()
        {
            return UrlConsts.ConfirmSecureMobileLicense;
        }

        /// <summary>
        /// URL for request release mobile license
        /// </summary>
        /// <returns></returns>
        public String RequestReleaseURL()
        {
            return UrlConsts.RequestReleaseMobileLicense;
        }

        /// <summary>
        /// URL for confirm release mobile license
        /// </summary>
        /// <returns></returns>
        public String ConfirmReleaseURL()
        {
            return UrlConsts.ConfirmReleaseMobileLicense;
        }

        /// <summary>
        /// GET action for Request of secure for Mobile License
        /// </summary>
        /// <returns></returns>
        public NameValueCollection RequestSecureParam(String hwKey)
        {
            // The secure request sends the hardware key with the mobile key, while the confirm
            // step sends only the mobile key.
            NameValueCollection requestParameterList = new NameValueCollection();

            // `api_version` : refer to API version
            requestParameterList.Add("api_version", VersionNumber.ToString());
            // `mobile_key` : mobile key of the mobile software application
            requestParameterList.Add("mobile_key", this._moKey);
            // `hardware_key` : hardware key of user PC
            requestParameterList.Add("hardware_key", hwKey);

            return requestParameterList;
        }

        /// <summary>
        /// GET action for Confirm of secure Mobile License
        /// </summary>
        /// <returns></returns>
        public NameValueCollection ConfirmSecureParam()
        {
            NameValueCollection requestParameterList = new NameValueCollection();

            // `api_version` : refer to API version
            requestParameterList.Add("api_version", VersionNumber.ToString());
            // `mobile_key` : mobile key of the mobile software application
            requestParameterList.Add("mobile_key", this._moKey);

            return requestParameterList;
        }

        /// <summary>
        /// GET action for Request of release for Mobile License
        /// </summary>
        /// <returns></returns>
        public NameValueCollection RequestReleaseParam()
        {
            // Release has two forms: this one without a hardware key, and the overload below with
            // one.
            NameValueCollection requestParameterList = new NameValueCollection();

            // `api_version` : refer to API version
            requestParameterList.Add("api_version", VersionNumber.ToString());
            // `mobile_key` : mobile key of the mobile software application
            requestParameterList.Add("mobile_key", this._moKey);

            return requestParameterList;
        }

        /// <summary>
        /// GET action for Request of release for Mobile License
        /// </summary>
        /// <returns></returns>
        public NameValueCollection RequestReleaseParam(String hwKey)
        {
            NameValueCollection requestParameterList = new NameValueCollection();

            // `api_version` : refer to API version
            requestParameterList.Add("api_version", VersionNumber.ToString());
            // `mobile_key` : mobile key of the mobile software application
            requestParameterList.Add("mobile_key", this._moKey);
            // `hardware_key` : hardware key of user PC
            requestParameterList.Add("hardware_key", hwKey);

            return requestParameterList;
        }

        /// <summary>
        /// GET action for Confirm of release Mobile License
        /// </summary>
        /// <returns></returns>
        public NameValueCollection ConfirmReleaseParam()
        {
            NameValueCollection requestParameterList = new NameValueCollection();

            // `api_version` : refer to API version
            requestParameterList.Add("api_version", VersionNumber.ToString());
            // `mobile_key` : mobile key of the mobile software application
            requestParameterList.Add("mobile_key", this._moKey);

            return requestParameterList;
        }

        #endregion [Functions to Generate Url for Http Get Request to License Central]

        private String CalculateHashCode(String extraContent)
        {
            // Both dates are formatted to whole seconds, in the same layout the Init methods
            // parse, so a parsed date hashes the same as the value it came from.
            String checkoutdate_string = String.Format("{0:d04}-{1:d02}-{2:d02} {3:d02}:{4:d02}:{5:d02}", this._checkoutDate.Year, this._checkoutDate.Month, this._checkoutDate.Day, this._checkoutDate.Hour, this._checkoutDate.Minute, this._checkoutDate.Second);
            String validtill_string = String.Format("{0:d04}-{1:d02}-{2:d02} {3:d02}:{4:d02}:{5:d02}", this._validTillDate.Year, this._validTillDate.Month, this._validTillDate.Day, this._validTillDate.Hour, this._validTillDate.Minute, this._validTillDate.Second);

            // The two strings hold the same parts in opposite orders, with the salt at the start
            // of one and the end of the other.
            String str1 = extraContent + this._moKey + this._productCode + this._sno + this._extraProperties + checkoutdate_string;
            String str2 = validtill_string + this._extraProperties + this._sno + this._productCode + this._moKey + extraContent;

            String shortCode;

            // Each string is hashed with MD5 into 16 bytes, and the two digests are mixed byte by
            // byte into one 16-byte result.
            MD5 md5Hasher = MD5.Create();
            byte[] concater1 = md5Hasher.ComputeHash(Encoding.UTF8.GetBytes(str1));
            byte[] concater2 = md5Hasher.ComputeHash(Encoding.UTF8.GetBytes(str2));
            byte[] result = new byte[16];
            for (int i = 0; i < result.Length; i++)
            {
                // Both index masks pick the same entry, because 21 is 5 plus 16: byte i uses entry
                // (i+5) mod 16 of each digest. Even positions add the complement of the first
                // digest's byte to the second's, odd positions the reverse, modulo 256. Example:
                // bytes 10 and 3 give 245+3 = 248 (f8) at an even position, and 10+252 = 262,
                // wrapping to 6 (06), at an odd one.
                if ((i & 1) == 0)
                {
                    result[i] = (byte)((~concater1[(i + 5) & 15]) + concater2[(i + 21) & 15]);
                }
                else
                {
                    result[i] = (byte)((concater1[(i + 5) & 15]) + (~concater2[(i + 21) & 15]));
                }
            }
            shortCode = "";
            foreach (byte b in result)
            {
                // Two lowercase hex digits per byte give a 32-character string. Both Init methods
                // compare it with the stored hash_code case-sensitively.
                shortCode += b.ToString("x02");
            }
            return shortCode;

        }

    }
}
