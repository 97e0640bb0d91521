/*
 * Shows the version, the legal and privacy links, the signed-in account and the license state, and
 * renews the license in the background each time the panel is built. The constructor fills the
 * static texts, starts animated dots in the renewal line and runs the renewal on a worker thread.
 * When the renewal ends, the result comes back through the dispatcher, the dots stop and the final
 * license text replaces them. The panel drops itself from the view stack once another panel is
 * current.
 */
using System.Windows;
using Agent.License;
using Agent.License.Views;
using Agent.Properties;
using ToolboxCommon;
using ToolboxCommon.License;

namespace Agent.Views
{
    /// <summary>
    /// Логика взаимодействия для AboutPanel.xaml
    /// </summary>
    public partial class AboutPanel : ViewPanel
    {
        public override LicensePanels PanelType => LicensePanels.AboutPanel;

        private LoadingDots _loadingDots;

        public AboutPanel()
		{
			DataContext = this;

			InitializeComponent();

			_loadingDots = new LoadingDots();
			// Each tick rewrites the renewal line as the base text plus the current dots string.
			_loadingDots.OnTimerTicked += this.timerTick;

			updateTexts();

			// Renewal runs off the UI thread so the panel appears at once; only
			// updateLicenseInfoFinalize touches controls afterwards.
			System.Threading.Tasks.Task.Run(() => updateLicenseInfoAsync());
			_loadingDots.start();
        }

        private void timerTick(string dots)
        {
            _renewalInfo.Text = Strings.updateLicText + dots;
        }

        /// <summary>
        /// Picks the renewal-line text by the first rule that applies. IsLicenseForPDVirtualMachine
        /// comes first, then a trial with an expiration date (shown as a short date), then a valid
        /// license (business or toolbox title, plus the subscription duration when not business),
        /// else the not-active text. A trial without a date falls through to the validity check.
        /// </summary>
        private string extractLicenseText()
        {
            string info = Strings.licenseActiveInfo;

            string notActive = Strings.licensingNotActive;

            if (LicenseManager.License.IsLicenseForPDVirtualMachine())
            {
                return Strings.licenseActive;
            }

            if (LicenseManager.License.IsTrial())
            {
                var trialTime = LicenseManager.License.GetExpirationDate();

                if (trialTime.HasValue)
                {
                    return string.Format(Strings.licensingTrialInfo, trialTime.Value.ToShortDateString());
                }
            }

            if (LicenseManager.License.IsValid())
            {
                string productTitle = Strings.license_titleToolbox;
                if (LicenseManager.License.isBusiness())
                    productTitle = Strings.license_titleBusiness;

                string activeCopy = string.Format(Strings.licenseActiveCopyOf, productTitle);

				if (LicenseManager.License.isBusiness())
					return activeCopy;
				else
	                return activeCopy + "\r\n" + SubscriptionListItem.getSubscriptionDurationString(LicenseManager.License.getSubscriptionInfo());
            }
            else
            {
                return string.Format(notActive);
            }
        }

		/// <summary>
		/// State is read before Renew so sendNotificationIfNewBonusFound can compare the bonus
		/// count, expiration and uuid with their values after renewal.
		/// </summary>
		private void updateLicenseInfoAsync()
        {
            int bonusCount = LicenseManager.License.GetBonusCount();
            var expirationBeforeRenew = LicenseManager.License.GetExpirationDate();
            var uuidBeforeRenew = LicenseManager.License.GetUuid();

            var renewError = LicenseManager.License.Renew();

            LicenseManager.License.sendNotificationIfNewBonusFound(bonusCount, expirationBeforeRenew, uuidBeforeRenew);

            Utils.execInDispatcher(() => updateLicenseInfoFinalize(renewError));
        }

        private void updateLicenseInfoFinalize(Result res)
        {
            // Only a deactivated license raises the renewal error handler; other failures just end
            // with the license text.
            if (res.Code == ErrorCodes.PBX_ERR_WEB_PORTAL_LIC_WAS_DEACTIVATED)
            {
                ToolboxApplication.LicenseHandler.showLicenseRenewError(res);
            }

            _loadingDots.stop();
            _renewalInfo.Text = extractLicenseText();
        }

        internal void updateTexts()
        {
            versionLabel.Text = string.Format(Strings.version, Utils.toProperString(Utils.getAssemblyVersion(false)));

            _legalLink.Content = Links.LegalUrl;

            titleBusiness.Visibility = Visibility.Hidden;

            // For this license kind the method returns early, so the e-mail, the renewal text and
            // the privacy link are not set.
            if (LicenseManager.License.IsLicenseForPDVirtualMachine())
            {
                _pdLicInfo.Visibility = Visibility.Visible;
                accountPanel.Visibility = Visibility.Hidden;

                _actionButton.Visibility = Visibility.Hidden;

                return;
            }

			_userNameBox.Text = LicenseManager.Account.GetEmail();

            _renewalInfo.Text = Strings.updateLicText; // this text will be replaced with loading dots

            _privacyLink.Content = Links.PrivacyPolicyUrl;

            _actionButton.Visibility = Visibility.Visible;

            if (LicenseManager.Account.IsSignedIn())
            {
                accountPanel.Visibility = Visibility.Visible;
                _actionButton.Content = Strings.license_accountAndLicense;
            } else
            {
                accountPanel.Visibility = Visibility.Hidden;
                _actionButton.Content = Strings.license_SignIn;
            }

            // Business overrides the caption set above even when nobody is signed in, which
            // matches actionButtonClick sending business users to the subscriptions list.
            if (LicenseManager.License.isBusiness())
            {
                titleBusiness.Visibility = Visibility.Visible;
                titleBusiness.Text = Strings.aboutForBusinessTitle;

                _actionButton.Content = Strings.license_accountAndLicense;
            }
        }

		private void privacyLinkClick(object sender, RoutedEventArgs e)
        {
            Utils.openLink(Links.PrivacyPolicyUrl);
        }

		private void actionButtonClick(object sender, RoutedEventArgs e)
        {
            if (LicenseManager.Account.IsSignedIn() || LicenseManager.License.isBusiness())
            {
                ViewsManager.switchPanel(LicensePanels.SubscriptionsList, false);
            }
            else
            {
                ViewsManager.switchPanel(LicensePanels.SignInPanel, false);
            }
        }

		/// <summary>
		/// Both the outgoing and incoming panels get this call; once this panel is not current it
		/// removes itself, so going back never lands on it.
		/// </summary>
		internal override void panelSwitched()
		{
			base.panelSwitched();

			if (ViewsManager.CurrentPanel != this)
				ViewsManager.remove(this);
		}

		private void legalLinkClick(object sender, RoutedEventArgs e)
		{
			Utils.openLink(Links.LegalUrl);
		}
	}
}
