/*
 * The two seat kinds returned by IProduct.GetLicenseUserType.
 */
namespace BRIRITOR.License.LicenseActivation
{
	public enum LicenseUserType
	{
		SingleUser,
		MultiUser
	}
}
