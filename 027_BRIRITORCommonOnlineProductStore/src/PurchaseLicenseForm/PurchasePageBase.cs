using System.Windows.Forms;

namespace BRIRITOR.Common.OnlineProductStore.PurchaseLicenseForm
{
    /// <summary>
    /// Base of the purchase pages: a page's title, kind and buttons are those of the hosting
    /// purchase dialog, reached through IPurchaseFormControl.
    /// </summary>
    public abstract class PurchasePageBase : UserControl
    {
        private IPurchaseFormControl _purchaseFormControl;

        protected PurchasePageBase(IPurchaseFormControl purchaseFormControl)
        {
            _purchaseFormControl = purchaseFormControl;
        }

        public PurchaseInfo PurchaseInfo
        {
            get { return _purchaseFormControl.PurchaseInfo; }
        }

        public string Title
        {
            get { return _purchaseFormControl.Title; }
            set { _purchaseFormControl.Title = value; }
        }

        public PurchasePageType PageType
        {
            get { return _purchaseFormControl.PageType; }
            set { _purchaseFormControl.PageType = value; }
        }

        public string AcceptButtonLabel
        {
            get { return _purchaseFormControl.AcceptButtonLabel; }
            set { _purchaseFormControl.AcceptButtonLabel = value; }
        }

        public bool EnableAcceptButton
        {
            get { return _purchaseFormControl.EnableAcceptButton; }
            set { _purchaseFormControl.EnableAcceptButton = value; }
        }

        public bool ShowPrintButton
        {
            get { return _purchaseFormControl.ShowPrintButton; }
            set { _purchaseFormControl.ShowPrintButton = value; }
        }

        public virtual void OnActivate(bool backFromNextPage)
        {
        }

        /// <summary>
        /// Returns the page the dialog goes to next.
        /// </summary>
        public abstract PurchasePage OnAccept();

        public virtual bool OnCancel()
        {
            return true;
        }
    }
}
