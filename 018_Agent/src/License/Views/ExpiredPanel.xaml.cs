/*
 * Shows the license-expired panel. When the control loads it shows the main period end date and a
 * renew button. A renew click opens the renew URL and, on failure, passes the result to showError.
 * showError chooses between the expired layout and a deactivated-license layout. The other buttons
 * navigate through ViewsManager, and the panel accepts the ReferralInvite banner as well as
 * whatever the base class allows.
 */
using System.Windows;
using System.Windows.Controls;
using System.Threading;

using ToolboxCommon;
using Agent.Views;
using Agent.Properties;
using ToolboxCommon.License;

namespace Agent.License.Views
{
	public partial class ExpiredPanel : ViewPanel
	{
		public ExpiredPanel()
		{
			InitializeComponent();
			_title.Text = Strings.license_expired;
		}

		private void controlLoaded(object sender, RoutedEventArgs e)
		{
			// The end date is read again every time the control loads and is formatted into the
			// license_endDateText template.
			_endDateText.Text = string.Format(Strings.license_endDateText, LicenseManager.License.GetMainPeriodEndDate());
			_renewOrProductButton.Content = ToolboxCommon.Properties.Strings.license_renew;
		}

		void renewOrProductLinkButtonClick(object sender, RoutedEventArgs e)
		{
			// The throbber is shown and any earlier error is hidden before the renew call; the
			// throbber is hidden again after the call returns, whatever the result.
			_throbber.Visibility = Visibility.Visible;
			_errorText.Visibility = Visibility.Hidden;

			Result result = LicenseManager.launchRenewUrl();		
			_throbber.Visibility = Visibility.Hidden;
			if (result.IsFailed())
			{
				showError(result, false);
			}
		}

		public void showError(Result result, bool isRenewError = false)
		{
			_errorText.Visibility = Visibility.Visible;
			_errorText.Text = result.Message.ReplaceParams();

			// The title, font size, icon and buttons are first set to the expired layout; the
			// deactivated branch below then overrides them.
			_title.Text = Strings.license_expired;
			_title.FontSize = 28;
			mainWindowImage.Source = new System.Windows.Media.Imaging.BitmapImage(
				new System.Uri("pack://application:,,,/ToolboxCommon;component/Resources/hourglass.ico"));
		   
			_renewOrProductButton.Visibility = _laterButton.Visibility = Visibility.Visible;

			// The deactivated-license code forces the deactivated layout even when the caller
			// passes false, as the renew click does.
			isRenewError |= result.Code == ErrorCodes.PBX_ERR_WEB_PORTAL_LIC_WAS_DEACTIVATED;
			if (isRenewError)
			{
				_endDateText.Visibility = Visibility.Collapsed;

				mainWindowImage.Source = new System.Windows.Media.Imaging.BitmapImage(
					new System.Uri("pack://application:,,,/ToolboxCommon;component/Resources/defaultLogo.ico"));

				_title.Text = ToolboxCommon.Properties.LicenseStrings.PBX_ERR_WEB_PORTAL_LIC_WAS_DEACTIVATED_S;
				_title.FontSize = 24;
				// Hidden, not Collapsed, so the buttons keep their layout space.
				_renewOrProductButton.Visibility = _laterButton.Visibility = Visibility.Hidden;
			}
		}
				 
		void anotherLicenseClick(object sender, RoutedEventArgs e)
		{
			ViewsManager.switchPanel(LicensePanels.EnterLicensePanel, false);
		}

		void backButtonClick()
		{
			// Renew runs on a new background thread only while the license is still valid;
			// switchBack runs at once without waiting for it.
			if (LicenseManager.License.IsValid())
			{
				new Thread((ThreadStart)(() =>
				{
					LicenseManager.License.Renew();
				})).Start();
			}

			ViewsManager.switchBack(false);
		}

		private void laterClick(object sender, RoutedEventArgs e)
		{
			ViewsManager.switchPanel(LicensePanels.MyObvitorPanel, false);
		}


		#region Overrides...

		override public ToolboxCommon.LicensePanels PanelType { get { return LicensePanels.ExpiredPanel; } }

		protected override bool isIfReferralDateNeedsToBeChecked { get => false; }

		internal override bool isBannerSupported(Banner.BannerTypes type)
        {
			// ReferralInvite is accepted here, and every other type is left to the base class.
			if (type == Banner.BannerTypes.ReferralInvite)
            {
				return true;
            }

			return base.isBannerSupported(type);
        }

		#endregion
	}
}
