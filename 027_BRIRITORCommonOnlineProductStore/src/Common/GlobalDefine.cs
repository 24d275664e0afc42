/*
 * Holds the fixed API version string for the product store.
 */
namespace BRIRITOR.Common.OnlineProductStore.Common
{
    public static class GlobalDefine
    {
        public static string ApiVersion { get { return "PurchaseLicenseForm-v1.0.0.0"; } }
    }
}
