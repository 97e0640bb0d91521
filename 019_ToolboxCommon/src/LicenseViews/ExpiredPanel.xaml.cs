/*
 * Shows the expired-license screen with the main period's end date, a renew button, a later button
 * and a link to use another license. controlLoaded refills these texts every time the control
 * loads. showHeartBeatError reuses the same layout to show only an error, hiding the date, buttons
 * and title. The renew button calls LicenseViewManager.launchRenewUrl and passes any non-null
 * Result to showError, which runs its message through StringSubsitution.ReplaceParams before
 * display.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ToolboxCommon.License;

namespace ToolboxCommon.LicenseViews
{
    /// <summary>
    /// Interaction logic for ExpiredPanel.xaml
    /// </summary>
    public partial class ExpiredPanel : LicensePanel
    {
        public ExpiredPanel()
        {
            InitializeComponent();
			SetUIKitProperties();

			titleText.Content = Utils.getApplicationTitle();

            // Set again in controlLoaded, which also fills the end date and the button captions.
            _title.Text = ToolboxCommon.Properties.Strings.license_expired;
           
        }

		private void SetUIKitProperties()
		{
            ThemeUIKitHelper helper = new ThemeUIKitHelper(LicenseViewManager.UseForTools ? Theme.Kinds.Light : Theme.Kinds.Dark);
			helper.SetButtonProperties(_renewOrProductButton, Colour.Blue);
		}

        private void controlLoaded(object sender, RoutedEventArgs e)
        {
            if (LicenseViewManager.UseForTools)
            {
                mainWindowImage.Source = LicenseViewManager.mainWindowImage;
                titleText.Visibility = Visibility.Hidden;

                // Only reached in tools mode, so the red brush is the one applied here.
                _errorText.Foreground = LicenseViewManager.UseForTools ? Brushes.Red : (SolidColorBrush)FindResource("DarkThemeErrorBrush");
            }

            _title.Text = ToolboxCommon.Properties.Strings.license_expired;

            // Recomputed on every load, so a changed end date shows the next time the panel
            // appears.
            endDateText.Text = String.Format(ToolboxCommon.Properties.Strings.license_endDateText, LicenseManager.License.GetMainPeriodEndDate());
            _renewOrProductButton.Content = ToolboxCommon.Properties.Strings.license_renew;

            _useAnotherLic.Visibility = Visibility.Visible;

            _laterOrQuitButton.Content = ToolboxCommon.Properties.Strings.license_later;
        }

        private void optionButton_Click(object sender, RoutedEventArgs e)
        {
            LicenseViewManager.showPopupMenu();
        }

        private void renewOrProductLinkButtonClick(object sender, RoutedEventArgs e)
        {
            // The throbber and error are reset before the call, and the throbber is hidden right
            // after it because launchRenewUrl is called synchronously on this thread.
            _throbber.Visibility = Visibility.Visible;
            _errorText.Visibility = Visibility.Hidden;

            // launchRenewUrl returns null on success; a non-null result is an error to show.
            Result? result = LicenseViewManager.launchRenewUrl();
            {
                if (result != null)
                {
                    this.showError(result);
                }
            }

            _throbber.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// A null result does nothing, so callers can pass launchRenewUrl's result straight
        /// through; otherwise the error text becomes visible with its message parameters
        /// substituted.
        /// </summary>
        public void showError(Result? result)
        {
            if (result == null)
                return;

            _errorText.Visibility = Visibility.Visible;

            _errorText.Text = StringSubsitution.ReplaceParams(result.Value.Message);
        }


        private void anotherLicenseClick(object sender, RoutedEventArgs e)
        {
            LicenseViewManager.licenseSwitchPanel(LicensePanels.ActivatePanel);
        }

        private void backButton_Click(object sender, RoutedEventArgs e)
        {
            LicenseViewManager.licenseSwitchBack();
        }

        private void laterOrQuitClick(object sender, RoutedEventArgs e)
        {
            // Later leaves the expired screen for the normal panel without renewing.
            LicenseViewManager.licenseSwitchPanel(LicensePanels.NormalPanel);
        }

        public void showHeartBeatError(Result? result)
        {
            showError(result);

            endDateText.Visibility = Visibility.Collapsed;
            // Collapsed removes the date from layout, while Hidden keeps the buttons and title
            // occupying their space.
            _renewOrProductButton.Visibility = _laterOrQuitButton.Visibility = _title.Visibility = Visibility.Hidden;
        }

        public override LicensePanels PanelType { 
            get 
            { 
                return LicensePanels.ExpiredPanel; 
            } 
        }
    }
}
