using System.Windows.Forms;

namespace BRIRITOR.Network.LicenseConnector
{
    /// <summary>
    /// Raised by a page to enable or disable the Next and Back buttons.
    /// </summary>
    public delegate void PageStatusUpdate(bool enableNext, bool enablePrevious);

    /// <summary>
    /// A page shown by WizardPageManager. OnNextPage and OnPrevPage return the id of the page to
    /// show next; returning the page's own id keeps it showing.
    /// </summary>
    public interface IWizardPage
    {
        int PageId { get; }
        string PageName { get; }
        Control PageControl { get; }
        bool IsEndPage { get; }
        event PageStatusUpdate PageStatusUpdateEvent;
        void OnActivated();
        int OnNextPage();
        int OnPrevPage();
    }
}
