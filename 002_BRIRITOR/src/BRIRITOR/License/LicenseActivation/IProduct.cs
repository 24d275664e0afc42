/*
 * Product catalogue queries keyed by product code, serial number or license type; the activation
 * host methods receive an instance of it by ref.
 */
using System.Collections.Generic;

namespace BRIRITOR.License.LicenseActivation
{
	public interface IProduct
	{

		bool SerialNoIsExist(string serialNo);

		bool IsAccounting(string productCode);

		bool IsValidProduct(string productCode, string serialNo);

		string GetProductTitle(string productCode);

		string GetProductTitleBySerial(string productSerial);

		Dictionary<string, string> GetLicenseType(string code);

		/// <summary>
		/// Maps a license type string to one of the two LicenseUserType values.
		/// </summary>
		LicenseUserType GetLicenseUserType(string licenseType);

		string GetSerialNo(string licenseType);

		List<string> GetMultiUserSerialNo(string productCode);

		List<string> GetSingleUserSerialNo(string productCode);

		string GetProductVersion();
		
		string GetMultiUserSerial(string singleUserSerialNo);

        string GetPayRollLicenseType(string serialNo);

        string GetPosLicenseType(string serialNo);

	}
}
