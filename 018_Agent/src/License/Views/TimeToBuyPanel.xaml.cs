/*
 * Shows that the license period is over, with the expiration date, and offers buying or entering a
 * product key. It binds to itself, skips the referral date check and also accepts referral invite
 * banners.
 */
using System.Windows;
using System.Windows.Controls;

using ToolboxCommon;
using ToolboxCommon.License;

using Agent.License;
using Agent.Properties;
using Agent.Views;

namespace Agent.License.Views
{
	/// <summary>
	/// Interaction logic for TimeToBuyPanel.xaml
	/// </summary>
	public partial class TimeToBuyPanel : LicensePanelWithBuy
	{
		public TimeToBuyPanel()
		{
			InitializeComponent();

			DataContext = this;
		}

		private void buyButtonClick(object sender, RoutedEventArgs e)
		{
			ViewsManager.buyAction(LicensePanels.TimeToBuy);
		}

		private void haveKeyButtonClick(object sender, RoutedEventArgs e)
		{
			ViewsManager.switchPanel(LicensePanels.ProductKeyPanel);
		}

		private void controlLoaded(object sender, RoutedEventArgs e)
		{
			// Filled on Loaded, so the date is read from the current license each time the control
			// loads.
			_mainText.Text = string.Format(Strings.license_timeToBuyDesc, LicenseManager.License.GetExpirationDate());
		}

		public void showBackButton(bool show = true)
		{
			_title.IsBackButtonVisible = show;
		}
		public override LicensePanels PanelType => LicensePanels.TimeToBuy;

		protected override bool isIfReferralDateNeedsToBeChecked => false;

		internal override bool isBannerSupported(Banner.BannerTypes type)
		{
			// Referral invites are accepted here; every other type uses the base rule.
			if (type == Banner.BannerTypes.ReferralInvite)
			{
				return true;
			}
			return base.isBannerSupported(type);
		}
	}
}
