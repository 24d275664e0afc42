/*
 * Lets purchase pages reach the current page and purchase data, and set the form's title, buttons
 * and page type.
 */
namespace BRIRITOR.Common.OnlineProductStore.PurchaseLicenseForm
{
    public interface IPurchaseFormControl
    {
        PurchasePageBase CurrentPage { get; }
        PurchaseInfo PurchaseInfo{get;}
        PurchasePageType PageType { get; set; }
        string AcceptButtonLabel { get; set; }
        bool EnableAcceptButton { get; set; }
        bool ShowPrintButton { get; set; }
        string Title { get; set; }
    }
}
