using Host;
using Validation;

namespace a
{
    internal interface IPanelVisibility
    {
        void SetPanelVisibility(ref b.LicenseActInfo licenseInfo);
    }
}
