/*
 * Declares one method that receives a b.LicenseActInfo by reference.
 */
using Host;
using Validation;

namespace a
{
    internal interface ILicenseInfoPanel
    {
        void SetPanelVisibility(ref b.LicenseActInfo licenseInfo);
    }
}
