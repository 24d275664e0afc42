/*
 * Contract for activation setup steps: SetAppPath supplies the application folder, then the two
 * methods exchange data with the license info by ref; ActivationPathControl leaves
 * SetLicenseActInfoData empty.
 */
using Host;
using a;
using Validation;

namespace Host
{
    internal interface IActivationHost
    {
        void GetLicenseActInfoData(ref b.LicenseActInfo licenseInfo, ref BRIRITOR.License.LicenseActivation.IProduct product);

        void SetLicenseActInfoData(ref b.LicenseActInfo licenseInfo, ref BRIRITOR.License.LicenseActivation.IProduct product);

        void SetAppPath(string appPath);
    }
}
