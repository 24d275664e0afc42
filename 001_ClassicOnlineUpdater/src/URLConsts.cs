/*
 * Builds three endpoint addresses by appending script names to an API folder under one base
 * address.
 */
namespace ClassicOnlineUpdater
{
    static class URLConsts
    {
        static string BaseUrl { get { return "https://update.example/"; } }
        static string BaseApi { get { return BaseUrl + "onlineapi13/"; } }
        /// <summary>
        /// These three values are computed once, when the class is first used; the base address and
        /// API folder stay private and are only used to build them.
        /// </summary>
        internal static string GetUpdateCatalog { get; } = BaseApi + "get_update_catalog.php";
        internal static string GetUpdatePackage { get; } = BaseApi + "get_update.php";
        internal static string CheckUpdateEligible { get; } = BaseApi + "check_update_eligible_v2.php";
    }
}
