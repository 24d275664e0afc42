namespace BRIRITOR.Common.License.Base
{
    /// <summary>
    /// Error numbers the licence classes report; the same numbers as MobileLicenseException's.
    /// </summary>
    public static class API
    {
        public enum ErrorCode
        {
            ERROR_LICENSE_EXPIRED = MobileLicenseException.ERRNO_LICENSE_EXPIRED,
            ERROR_LICENSE_EFFECTIVE_DATE = MobileLicenseException.ERRNO_INVALID_CHECKOUT_DATE,
            ERROR_MOBILE_LICENSE_SYSTEM_TIME_BACK_DATE_ALTERED = MobileLicenseException.ERRNO_SYSTEM_TIME_ALTERED,
            ERROR_LICENSE_HASH_VERIFICATION_FAILED = MobileLicenseException.ERRNO_HASH_CHECK_FAILED,
            ERROR_MOBILE_LICENSE_CACHED_CONTENT_CORRUPTED = MobileLicenseException.ERRNO_CACHE_CORRUPTED,
            ERROR_XML_CORRUPTED = MobileLicenseException.ERRNO_LC_REPLY_CORRUPTED,
        }
    }
}
