/*
 * Signs the user in with email and password, or hands off to Facebook, Google or registration.
 * signIn stores the email, shows the throbber and passes the result to
 * LicenseViewManager.processSignInResult. setEmail, showThrobber, setErrorText and showError are
 * public, so other code can fill in and drive this panel too.
 */
using System.Windows;
using ToolboxCommon.License;

namespace ToolboxCommon.LicenseViews
{
    /// <summary>
    /// Interaction logic for SignInPanel.xaml
    /// </summary>
    public partial class SignInPanel : LicensePanel
    {
        /// <summary>
        /// Set by RegisterPanel: the new account is signed in as soon as this panel is back.
        /// </summary>
        public string passwordToAutoSignIn;

        public SignInPanel()
        {
            InitializeComponent();
            // The field is prefilled with the email that signIn saved on the last attempt.
            _emailEdit.Text = LicenseManager.Prefs.LicLastUsedEmail;
        }

        public override LicensePanels PanelType
        {
            get { return LicensePanels.SignInPanel; }
        }

        public override void panelSwitched()
        {
            // When the panel becomes current with a stored password, that password fills the field
            // and is cleared before signing in, so the automatic sign-in happens only once.
            if (!string.IsNullOrEmpty(passwordToAutoSignIn))
            {
                _passwordEdit.Password = passwordToAutoSignIn;
                passwordToAutoSignIn = null;
                signIn();
            }
        }

        public void setEmail(string email)
        {
            _emailEdit.Text = email;
        }

        public void showThrobber(bool show)
        {
            _throbber.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            // The button is disabled while the throbber shows, so a second request can't start
            // during the first.
            _signInButton.IsEnabled = !show;
        }

        public void setErrorText(string text)
        {
            _errorText.Text = text;
            // Null or empty hides the error line; signIn calls this with null to clear an earlier
            // error.
            _errorText.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
        }

        public void showError(Result result)
        {
            // The throbber is hidden before the message is shown, which leaves the panel editable
            // again.
            showThrobber(false);
            setErrorText(result.Message);
        }

        private void signIn()
        {
            setErrorText(null);
            showThrobber(true);
            // The email is saved before the request, so it is kept even when the sign-in fails.
            LicenseManager.Prefs.LicLastUsedEmail = _emailEdit.Text;
            // The consentRequired flag is ignored here, and success and failure both go to
            // processSignInResult.
            LicenseManager.signIn((res, consentRequired) =>
            {
                showThrobber(false);
                LicenseViewManager.processSignInResult(res);
            }, _emailEdit.Text, _passwordEdit.Password);
        }

        private void signInButton_Click(object sender, RoutedEventArgs e)
        {
            signIn();
        }

        private void facebookButton_Click(object sender, RoutedEventArgs e)
        {
            LicenseViewManager.Instance.authorizeThroughFacebook();
        }

        private void googleButton_Click(object sender, RoutedEventArgs e)
        {
            LicenseViewManager.Instance.authorizeThroughGoogle();
        }

        private void createAccountButton_Click(object sender, RoutedEventArgs e)
        {
            LicenseViewManager.licenseSwitchPanel(LicensePanels.RegisterPanel);
        }

        private void backButton_Click(object sender, RoutedEventArgs e)
        {
            LicenseViewManager.licenseSwitchBack();
        }
    }
}
