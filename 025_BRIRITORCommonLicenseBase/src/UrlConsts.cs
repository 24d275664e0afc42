/*
 * Builds the license service's endpoint URLs by appending fixed script names to one base URL. The
 * base comes from the LicenseBaseURL app setting, with a built-in default when the setting is
 * missing or empty, or when reading it throws. Every URL is computed once during static type
 * initialisation, so later config changes have no effect within the running process.
 */
using System.Configuration;
namespace BRIRITOR.Common.License.Base
{
    public static class UrlConsts
    {
        /// <summary>
        /// Cached base URL, where null means it has not been resolved yet.
        /// </summary>
        private static string _baseUrl = null;
        private static string BaseUrl
        {
            get
            {
                // Resolved at most once, because the fallback replaces null or empty and the
                // cached value can never be null again.
                if (_baseUrl == null)
                {
                    try
                    {
                        // Any exception from reading configuration is swallowed, so the default
                        // below takes over.
                        _baseUrl = ConfigurationManager.AppSettings["LicenseBaseURL"];
                    }
                    catch { }
                    // Current default
                    if (string.IsNullOrEmpty(_baseUrl)) _baseUrl = "https://license.vendor.example/licenseapi/";
                }

                return _baseUrl;
            }
        }

        /// <summary>
        /// Property initialisers run in declaration order, so BaseUrl is resolved on this first
        /// use. The base must end with a slash, because script names are appended with no
        /// separator.
        /// </summary>
        public static string InsertCustomer { get; } = BaseUrl + "online_insert_customer.php";
        public static string GetCustomer { get; } = BaseUrl + "online_get_customer.php";
        public static string GetCustomerById { get; } = BaseUrl + "online_get_customerbyid.php";

        public static string GetLCDateTime { get; } = BaseUrl + "get_server_date_time.php";
        public static string ActivateUpgrade { get; } = BaseUrl + "online_activation_upgrade.php";
        public static string OnlineActivation { get; } = BaseUrl + "online_activation.php";
        public static string OnlineDeactivation { get; } = BaseUrl + "online_deactivation.php";
        public static string OnlineLicense { get; } = BaseUrl + "online_get_license.php";
        public static string UpdateAppVersion { get; } = BaseUrl + "online_set_version.php";
        public static string ProductStatisticSubmit { get; } = BaseUrl + "product_statistic_submit.php";

        public static string RequestSecureMobileLicense { get; } = BaseUrl + "secure_mobile_license.php";
        public static string ConfirmSecureMobileLicense { get; } = BaseUrl + "confirm_secure_mobile_license.php";
        public static string RequestReleaseMobileLicense { get; } = BaseUrl + "release_mobile_license.php";
        public static string ConfirmReleaseMobileLicense { get; } = BaseUrl + "confirm_release_mobile_license.php";

        public static string GetMobileLicenseMaxDuration { get; } = BaseUrl + "get_mobile_license_max_duration.php";

        public static string RequestCheckOutMobileLicense { get; } = BaseUrl + "checkout_mobile_license.php";
        public static string ConfirmCheckOutMobileLicense { get; } = BaseUrl + "confirm_checkout_mobile_license.php";
        public static string RequestCheckInMobileLicense { get; } = BaseUrl + "checkin_mobile_license.php";
        public static string ConfirmCheckInMobileLicense { get; } = BaseUrl + "confirm_checkin_mobile_license.php";
    }
}
