/*
 * Declares the operations a license service offers: client session tracking, tool tasks such as
 * demo licenses and integrity checks, and online activation, upgrade and deactivation. It also
 * covers local customer and license storage and PC and mobile license queries. Online calls come
 * in two forms: one takes a license object and returns an int, the other takes serial and key
 * strings and returns a LicenseServiceMessage. Mobile licenses are checked out for a duration and
 * checked in by key, using the MobileLicenseMessage shape.
 */
using System;
using System.Collections.Generic;
using BRIRITOR.Common.License.Base;
using BRIRITOR.Phoenix.License;

namespace BRIRITOR.Phoenix.Services
{
    
    /// <summary>
    /// The values are set explicitly, with Invalid at -1 below the live states, so code that stores
    /// or compares these as integers depends on these exact numbers.
    /// </summary>
    public enum ClientSessionStatus
    {
        Invalid = -1,
        IsAlive = 0,
        LicenseUpdated = 1,
        LicenseRemoved = 2
    }
	
	/// <summary>
	/// Extends IDisposable, so whoever holds an implementation is expected to dispose it when done.
	/// </summary>
	public interface ILicenseService : IDisposable
	{
		#region Property

		uint VersionNumber { get; }

		#endregion
		
		#region Method_Client
		
		bool ReleaseLicense(string clientId);

        bool IsAlive(string clientId);

        ClientSessionEntity GetSession(string clientId);

        List<ClientSessionEntity> GetSessionList();
		
		#endregion

		#region Method_Tool

		bool CreateDemoLicense(int noOfUsers, string productCode);

		bool CheckLicenseIntegrity(string sno);
		
		#endregion

		#region Method_Online

		int ActivateUpgradeOnline(LicenseBase licenseToActivate);

		int ActivateLicenseOnline(LicenseBase licenseToActivate);

		/// <summary>
		/// Adds a technical consultant id to the activation; the string-based activation below has
		/// the same pair of overloads.
		/// </summary>
		int ActivateLicenseOnline(LicenseBase licenseToActivate, string technicalConsultantId);

		LicenseServiceMessage ActivateUpgradeOnline(string sno);

		LicenseServiceMessage ActivateUpgradeOnline(string sno, string productCode);

		LicenseServiceMessage ActivateLicenseOnline(string sno, string activationCode, string hwKey);

		LicenseServiceMessage ActivateLicenseOnline(string sno, string activationCode, string hwKey, string technicalConsultantId);

		LicenseServiceMessage DeactivateLicenseOnline(string sno, string hwKey);

		LicenseServiceMessage GetLicenseOnline(LicenseBase licenseToReturn);
		
		#endregion

		#region Method_Offline
        
        SageCustomerProfile GetCustomerInfo(string emailAddress);

		SageCustomerProfile GetCustomerInfoById(string customerId);
        
        bool InsertCustomerInfo(SageCustomerProfile customer);

        bool AddLicense(LicenseBase licenseToReturn);

        string GetHWKey();

        bool UpdateLicense(LicenseBase licenseToUpdate);

        bool IsConnectionPresent();
        LicenseServiceMessage GetLicense(string productCode, string sno, string clientId, string userId);
        string GetDBConnectionString(string productCode);        
        string GetDBConnectionStringPhoenix();
        bool UpdateLicenseLoginDate(string productCode, string sno);        
        /// <summary>
        /// This overload takes a flag for also checking the expiry date; the two-argument form
        /// leaves that choice to the implementation.
        /// </summary>
        bool UpdateLicenseLoginDate(string productCode, string sno, bool alsoVerifyExpiryDate);        
        void UpdateLicenseAppVersion(string productCode, string sno, string version);
        void RemoveInactiveSession();        
        LicenseServiceMessage GetLicenseItem(string productCode, string sno);

        LicenseServiceMessage CheckLicenseOnline(string productCode, string sno);
        void TriggerOnlineUpdateLicense(string productCode, string sno);

        #endregion

        #region Method_PC_Mobile

        List<PhoenixLicenseItem> GetLicenseList();

        List<string> GetProductCodeList(ProductSku.Family productFamily, bool includeSupersetFamily);

        List<string> GetProductCodeList(ProductSku.Family productFamily);
        
        List<string> GetSnoListByProductCode(string productCode);
        
        int GetMobileLicenseMaxDuration(string productCode, string sno);

        List<PhoenixMobileLicenseGroup> GetMobileLicenseGroupList();

        MobileLicenseMessage CheckoutMobileLicense(string productCode, string sno, int validDuration, string reason);

        /// <summary>
        /// Check-in takes a mobile key, the kind of value a check-out message carries in MoKey, and
        /// names the product code and serial again.
        /// </summary>
        MobileLicenseMessage CheckinMobileLicense(string moKey, string productCode, string sno);

        #endregion
    }
}
