/*
 * Asks whether to activate. After the dialog closes, the caller reads IsActivatePressed, which is
 * true only when the Activate button closed it. Buy opens the try-or-buy panel before closing.
 * Window_Closed reports the close to LicenseViewManager.forceActivationClosed.
 */
using System.Windows;
using System.Windows.Media;

namespace ToolboxCommon.LicenseViews
{
    /// <summary>
    /// Interaction logic for ForceActivationQuestionDialog.xaml
    /// </summary>
    public partial class ForceActivationQuestionDialog
    {
        private bool isActivatePressed = false;
        public bool IsActivatePressed
        {
            get { return isActivatePressed; }
        }

        public ForceActivationQuestionDialog(string subHeader, string errorText, string toolName, ImageSource appIconUri)
        {
            InitializeComponent();

            Title = Utils.getApplicationTitle();
            _text.Text = subHeader;
            _longErrorText.Text = errorText;
            Icon = appIconUri;
        }

        private void activateButton_Click(object sender, RoutedEventArgs e)
        {
            isActivatePressed = true;
            Close();
        }

        private void buyButton_Click(object sender, RoutedEventArgs e)
        {
            // The buy action runs first; IsActivatePressed stays false.
            LicenseViewManager.licenseBuyAction(LicensePanels.TryOrBuyPanel);
            Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            LicenseViewManager.forceActivationClosed();
        }
    }
}
