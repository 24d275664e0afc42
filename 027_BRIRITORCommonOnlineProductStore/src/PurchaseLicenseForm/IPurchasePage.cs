/*
 * Defines page kinds, purchase page identifiers, and the activate, accept and cancel callbacks a
 * page implements.
 */
namespace BRIRITOR.Common.OnlineProductStore.PurchaseLicenseForm
{
    public enum PurchasePageType
    {
        NormalPage,
        IntermediatePage,
        LastPageError,
        LastPageOk,
    }

    public enum PurchasePage
    {
        InfoCollection,
        TypeSelect,
        ExtraInfo,
        PackageSelect,
        PurchaseSummary,
        OnlinePayment,
        PaymentConfirmation,
        Success,
        Failed,
    }

    public interface IPurchasePage
    {
        /// <summary>
        /// The flag tells whether activation follows a return from the next page.
        /// </summary>
        void OnActivate(bool backFromNextPage);
        void OnAccept();
        bool OnCancel();
    }
}
