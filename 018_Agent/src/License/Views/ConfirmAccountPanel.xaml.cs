using System.Windows;
using System.Windows.Controls;
using Agent.Views;
using ToolboxCommon;

namespace Agent.License.Views
{
    /// <summary>
    /// Interaction logic for ConfirmAccountPanel.xaml
    /// </summary>
    public partial class ConfirmAccountPanel : ViewPanel
    {
        public ConfirmAccountPanel()
        {
            InitializeComponent();
        }

        public void setTitle(string titleText)
        {
            signInSubtitle.Text = titleText;
        }

        public void setErrorText(string text)
        {
            
            // Null or empty hides the message instead of showing a blank line; Hidden keeps row
            // 2's height, so the button below does not shift when an error appears or clears.
            if(string.IsNullOrEmpty(text))
            {
                _errorText.Visibility = Visibility.Hidden;
                return;
            }

            _errorText.Visibility = Visibility.Visible;
            _errorText.Text = text;
        }

        private void continueButton_Click(object sender, RoutedEventArgs e)
        {
            // The false argument's meaning lies in ViewsManager.switchPanel.
            ViewsManager.switchPanel(LicensePanels.General, false);
        }

        /// <summary>
        /// Identifies this panel to the panel switcher by the type it is created for.
        /// </summary>
        public override LicensePanels PanelType => LicensePanels.ConfirmAccountPanel;
    }
}
