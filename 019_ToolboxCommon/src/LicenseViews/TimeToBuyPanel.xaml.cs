/*
 * Shows the date the trial ended and offers buying or switching to key activation.
 */
using System.Windows;
using ToolboxCommon.License;

namespace ToolboxCommon.LicenseViews
{
    /// <summary>
    /// Interaction logic for TimeToBuyPanel.xaml: shown when the trial has run out.
    /// </summary>
    public partial class TimeToBuyPanel : LicensePanel
    {
        public TimeToBuyPanel()
        {
            InitializeComponent();
        }

        public override LicensePanels PanelType
        {
            get { return LicensePanels.TimeToBuy; }
        }

        private void controlLoaded(object sender, RoutedEventArgs e)
        {
            // The date is shown in local time in the current culture's short format; a null
            // expiration date leaves the text null, so nothing shows.
            _endDate.Text = LicenseManager.License.GetExpirationDate()?.ToLocalTime().ToShortDateString();
        }

        private void buyButton_Click(object sender, RoutedEventArgs e)
        {
            // The buy action is given TimeToBuy as the panel it was started from.
            LicenseViewManager.licenseBuyAction(LicensePanels.TimeToBuy);
        }

        private void haveKeyButton_Click(object sender, RoutedEventArgs e)
        {
            LicenseViewManager.licenseSwitchPanel(LicensePanels.ActivatePanel);
        }
    }
}
