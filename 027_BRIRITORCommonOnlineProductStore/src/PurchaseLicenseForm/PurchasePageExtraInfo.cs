/*
 * Wizard page that lists the extra information held in PurchaseInfo.ExtraInfo and goes on to
 * package selection when accepted. Each activation clears the panel and rebuilds it, table groups
 * first and then footer lines, so coming back to the page does not duplicate entries.
 */
using System.Windows.Forms;

using BRIRITOR.Common.OnlineProductStore.Common;

namespace BRIRITOR.Common.OnlineProductStore.PurchaseLicenseForm
{
	internal partial class PurchasePageExtraInfo : PurchasePageBase
	{
		public PurchasePageExtraInfo(IPurchaseFormControl purchaseFormControl)
			: base(purchaseFormControl)
		{
			InitializeComponent();

			Title = "Information";
			PageType = PurchasePageType.NormalPage;
			EnableAcceptButton = true;
		}

		public override void OnActivate(bool backFromNextPage)
		{
			base.OnActivate(backFromNextPage);

			// Suspending layout lets all added controls be laid out in one pass at ResumeLayout.
			uxItemLayoutPanel.SuspendLayout();
			uxItemLayoutPanel.Controls.Clear();
			
			foreach (TableGroup tableGroup in PurchaseInfo.ExtraInfo.TableGroupList)
			{
				uxItemLayoutPanel.Controls.AddRange(tableGroup.CreateControlEntries());
			}

			foreach (FooterLine footerLine in PurchaseInfo.ExtraInfo.FooterLineList)
			{
				uxItemLayoutPanel.Controls.Add(footerLine.CreateControlEntry());
			}

			uxItemLayoutPanel.ResumeLayout();
		}

		public override PurchasePage OnAccept()
		{
			return PurchasePage.PackageSelect;
		}
	}
}
