/*
 * One class serves two panels, chosen by the constructor flag, which sets the visible buttons and
 * the reported PanelType.
 */
using System.Windows;

namespace ToolboxCommon.LicenseViews
{
    /// <summary>
    /// Interaction logic for TrialOverPanel.xaml. The first panel still offers signing in; the final
    /// one offers only buying, a key or quitting.
    /// </summary>
    public partial class TrialOverPanel : LicensePanel
    {
        /// <summary>
        /// This is fixed at construction, and PanelType, and through it the buy action, depends on
        /// it.
        /// </summary>
        private readonly bool _isFinal;

        public TrialOverPanel(bool isFinal)
        {
            InitializeComponent();
            _isFinal = isFinal;
            // Exactly one of the sign-in and quit buttons is visible: sign-in on the first panel,
            // quit on the final one.
            _signInButton.Visibility = isFinal ? Visibility.Collapsed : Visibility.Visible;
            _quitButton.Visibility = isFinal ? Visibility.Visible : Visibility.Collapsed;
        }

        public override LicensePanels PanelType
        {
            get { return _isFinal ? LicensePanels.TrialOverFinal : LicensePanels.TrialOver; }
        }

        private void buyButton_Click(object sender, RoutedEventArgs e)
        {
            // PanelType passes TrialOver or TrialOverFinal, so the buy action can tell which
            // variant it came from.
            LicenseViewManager.licenseBuyAction(PanelType);
        }

        private void haveKeyButton_Click(object sender, RoutedEventArgs e)
        {
            LicenseViewManager.licenseSwitchPanel(LicensePanels.ActivatePanel);
        }

        private void signInButton_Click(object sender, RoutedEventArgs e)
        {
            LicenseViewManager.licenseSwitchPanel(LicensePanels.SignInPanel);
        }

        private void quitButton_Click(object sender, RoutedEventArgs e)
        {
            LicenseViewManager.quitToolbox();
        }
    }
}
