/*
 * Declares licensing operations exposed to COM as a dispatch-only interface, so clients bind late
 * through the dispatch ids. Most members take the same four arguments: application folder,
 * version, product code and whether the caller is a Windows application. The release-date variants
 * add year, month and day as separate integers. Each member carries a distinct dispatch id from 1
 * to 26.
 */
using System;
using System.Runtime.InteropServices;

namespace BRIRITOR.License.LicenseActivation
{
	/// <summary>
	/// The interface id and the dispatch ids are what COM clients bind to, so changing either
	/// breaks callers built against them.
	/// </summary>
	[Guid("86EF8E2F-5733-49c7-919C-D8731717CA6C")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface ILicenseAct
	{
		[DispId(1)]
		void RequestLicense(string appPath, string version, string productCode, bool isWindowApp);
		
		[DispId(2)]
		void ActivateLicense(string appPath, string version, string productCode, bool isWindowApp);
		
		[DispId(3)]
		bool VerifyLicenseFile(string appPath, string version, string productCode, bool isWindowApp);
		
		[DispId(4)]
		bool IsValidPayRollLimitedLicense(string appPath, string version, string productCode, bool isWindowApp);
		
		[DispId(5)]
		bool IsValidPayRollUnlimitedLicense(string appPath, string version, string productCode, bool isWindowApp);

        [DispId(6)]
        bool IsValidPosFullLicense(string appPath, string version, string productCode, bool isWindowApp);

        [DispId(7)]
        bool IsValidPosWorkstationLicense(string appPath, string version, string productCode, bool isWindowApp);

        [DispId(8)]
        int GetNumberOfUser(string appPath, string version, string productCode, bool isWindowApp);

        [DispId(9)]
        string GetSNO(string appPath, string version, string productCode, bool isWindowApp);

        [DispId(10)]
        string GetCountryCode(string appPath, string version, string productCode, bool isWindowApp);

        [DispId(11)]
        string GetHarddiskVolID(string appPath, string version, string productCode, bool isWindowApp);
		
		[DispId(12)]
		bool IsValidCashManagementLicense(string appPath, string version, string productCode, bool isWindowApp);
		
		[DispId(13)]
		bool IsNetworkLicense(string appPath, string version, string productCode, bool isWindowApp);

        /// <summary>
        /// Apart from ToString, the only member that takes none of the four identifying arguments;
        /// it receives a single key string.
        /// </summary>
        [DispId(14)]
        void SetKey(string key);

        /// <summary>
        /// Redeclaring ToString gives it dispatch id 15, so late-bound clients can call it like the
        /// other members.
        /// </summary>
        [DispId(15)]
        string ToString();

        [DispId(16)]
        string GetCustomerName(string appPath, string version, string productCode, bool isWindowApp);

        [DispId(17)]
        string GetCustomerEmail(string appPath, string version, string productCode, bool isWindowApp);

        [DispId(18)]
        string GetCustomerTel(string appPath, string version, string productCode, bool isWindowApp);

        /// <summary>
        /// The release date arrives as three separate ints rather than a DateTime; callers pass
        /// year, month and day in that order.
        /// </summary>
        [DispId(19)]
        bool VerifyLicenseFileWithReleaseDate(string appPath, string version, string productCode
            , bool isWindowApp, int releaseDate_year, int releaseDate_month, int releaseDate_day);

        [DispId(20)]
        void ActivateLicenseWithReleaseDate(string appPath, string version, string productCode, bool isWindowApp
            , int releaseDate_year, int releaseDate_month, int releaseDate_day);

        [DispId(21)]
        bool GetIsValidSageCoverPeriod(string appPath, string version, string productCode
            , bool isWindowApp, int releaseDate_year, int releaseDate_month, int releaseDate_day);

        /// <summary>
        /// Takes the date triple plus a final network-license flag; no other member has this extra
        /// parameter.
        /// </summary>
        [DispId(22)]
        bool OnlineDeactivateLicense(string appPath, string version, string productCode, bool isWindowApp
            , int releaseDate_year, int releaseDate_month, int releaseDate_day, bool isNetworkLicense);

        [DispId(23)]
        bool OnlineActivateLicense(string appPath, string version, string productCode, bool isWindowApp
            , int releaseDate_year, int releaseDate_month, int releaseDate_day);

        [DispId(24)]
        string GetSageCoverEndDate(string appPath, string version, string productCode, bool isWindowApp);

        /// <summary>
        /// Takes two extra display strings, a product name and a version name, after the four
        /// identifying arguments.
        /// </summary>
        [DispId(25)]
        void ShowSageCoverRenewForm(string appPath, string version, string productCode, bool isWindowApp, string productName, string versionName);

        [DispId(26)]
        string GetGUID(string appPath, string version, string productCode, bool isWindowApp);
	}
}
