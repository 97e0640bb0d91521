using System.Windows;
using ToolboxCommon.License;

namespace ToolboxCommon.LicenseViews
{
    /// <summary>
    /// Interaction logic for ActivatePanel.xaml
    /// </summary>
    public partial class ActivatePanel : LicensePanel
    {
        /// <summary>
        /// Set after a sign-in made for this panel: the key is activated once the panel is back.
        /// </summary>
        public bool activateOnSwitch;
        private string _uuid;

        public ActivatePanel()
        {
            InitializeComponent();
        }

        public override LicensePanels PanelType
        {
            get { return LicensePanels.ActivatePanel; }
        }

        public override void panelSwitched()
        {
            if (activateOnSwitch)
            {
                activateOnSwitch = false;
                activate();
            }
        }

        /// <summary>
        /// Activates the subscription uuid when one is given, otherwise the key.
        /// </summary>
        public void forceActivate(string key, string uuid)
        {
            _keyEdit.Text = key;
            _uuid = uuid;
            activate();
        }

        /// <summary>
        /// Activation needs an account, so without one the sign-in panel comes first.
        /// </summary>
        private void activate()
        {
            if (!LicenseManager.Account.IsSignedIn())
            {
                LicenseViewManager.licenseSwitchPanel(LicensePanels.SignInPanel);
                return;
            }
            _errorText.Visibility = Visibility.Collapsed;
            _throbber.Visibility = Visibility.Visible;
            _activateButton.IsEnabled = false;
            if (string.IsNullOrEmpty(_uuid))
                LicenseManager.applyLicense(activationFinished, _keyEdit.Text.Trim());
            else
                LicenseManager.applyLicenseUuid(activationFinished, _uuid);
        }

        private void activationFinished(Result res)
        {
            _throbber.Visibility = Visibility.Collapsed;
            _activateButton.IsEnabled = true;
            _uuid = null;
            if (res.IsFailed())
            {
                _errorText.Text = res.Message;
                _errorText.Visibility = Visibility.Visible;
                return;
            }
            LicenseManager.licenseApplied(res);
            LicenseViewManager.updateLicensePanels();
        }

        private void activateButton_Click(object sender, RoutedEventArgs e)
        {
            activate();
        }

        private void backButton_Click(object sender, RoutedEventArgs e)
        {
            LicenseViewManager.licenseSwitchBack();
        }
    }
}
