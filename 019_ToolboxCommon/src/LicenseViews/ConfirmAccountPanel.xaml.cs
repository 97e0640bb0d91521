/*
 * Code-behind for a license panel that asks the user to confirm an account. It picks a light or
 * dark look from LicenseViewManager.UseForTools, shows the application title, and lets callers set
 * the subtitle and an error line. Its button handlers pass navigation to LicenseViewManager, and
 * Continue moves to the sign-in panel.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolboxCommon.LicenseViews
{
    /// <summary>
    /// Interaction logic for ConfirmAccountPanel.xaml
    /// </summary>
    public partial class ConfirmAccountPanel : LicensePanel
    {
        public ConfirmAccountPanel()
        {
            InitializeComponent();
            // In tools mode the error text is plain red. Otherwise the brush is looked up as a
            // resource, and FindResource throws if DarkThemeErrorBrush cannot be found.
            _errorText.Foreground = LicenseViewManager.UseForTools
                ? System.Windows.Media.Brushes.Red : (System.Windows.Media.SolidColorBrush)FindResource("DarkThemeErrorBrush");
            SetUIKitProperties();

            titleText.Content = Utils.getApplicationTitle();
        }

        private void SetUIKitProperties()
        {
            Theme.Kinds theme = LicenseViewManager.UseForTools ? Theme.Kinds.Light : Theme.Kinds.Dark;

            ThemeUIKitHelper themeUIKitHelper = new ThemeUIKitHelper(theme);
            themeUIKitHelper.SetButtonProperties(_continueButton, Colour.Blue);
        }

        public void setTitle(string titleText)
        {
            signInSubtitle.Text = titleText;
        }

        public void setErrorText(string text)
        {
            // A null or empty message hides the error line. Hidden, unlike Collapsed, keeps the
            // line's layout space, so the panel does not shift when an error appears.
            if (string.IsNullOrEmpty(text))
            {
                _errorText.Visibility = System.Windows.Visibility.Hidden;
                return;
            }

            _errorText.Visibility = System.Windows.Visibility.Visible;
            _errorText.Text = text;
        }

        private void optionButton_Click(object sender, RoutedEventArgs e)
        {
            // The popup menu is offered only outside tools mode, so the button does nothing in
            // tools mode.
            if(!LicenseViewManager.UseForTools)
            {
                LicenseViewManager.showPopupMenu();
            }
        }

        private void backButton_Click(object sender, RoutedEventArgs e)
        {
            LicenseViewManager.licenseSwitchBack();
        }

        private void continueButton_Click(object sender, RoutedEventArgs e)
        {
            LicenseViewManager.licenseSwitchPanel(LicensePanels.SignInPanel, true);
        }

        public override LicensePanels PanelType
        {
            get
            {
                return LicensePanels.ConfirmAccountPanel;
            }
        }
    }
}
