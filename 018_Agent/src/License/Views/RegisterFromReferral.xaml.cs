/*
 * Registration panel for users who come through a referral, creating an account and then applying
 * the referral bonus. Network calls run on new threads and results come back through
 * Utils.execInDispatcher. A free address may first go through the consent page; after the account
 * is created, the user is signed in, the referral ID is registered and the license is activated
 * with it. The result of that activation picks the next panel. Social sign-in buttons hand this
 * panel to ViewsManager as IAuthHandlerView, and authCompleted joins the same post-sign-in path.
 */
using ToolboxCommon.License;
using ToolboxCommon.Properties;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ToolboxCommon;
using Agent;
using Agent.Views;
using Agent.License;
using System.Threading;
using System.Text.RegularExpressions;
using Agent.License.Views;
using CleanDriveCommon;

namespace Agent.License.Views
{
    /// <summary>
    /// Interaction logic for RegisterFromReferral.xaml
    /// </summary>
    public partial class RegisterFromReferral : ViewPanel, IAuthHandlerView
    {
        public RegisterFromReferral()
        {
            InitializeComponent();
            // The form is prefilled with the last email used for licensing, and the create button
            // state is set from it right away.
            _emailEdit.Text = LicenseManager.Prefs.LicLastUsedEmail;
            editsTextChanged();

            FocusAppropriateElement();
        }

        private void RegisterFromReferral_Loaded(object sender, RoutedEventArgs e)
        {
            CEP.log("RegisterFromReferralShown");
        }


        private void FocusAppropriateElement()
        {
            // Deferred at Input priority so focus is set once the panel can take it. Focus goes to
            // the first empty field, name then email, and to the password box if both are filled.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, (Action)(() =>
            {
                if (String.IsNullOrWhiteSpace(_nameEdit.Text))
                {
                    _nameEdit.Focus();
                    Keyboard.Focus(_nameEdit);
                }
                else if (String.IsNullOrWhiteSpace(_emailEdit.Text))
                {
                    _emailEdit.Focus();
                    Keyboard.Focus(_emailEdit);
                }
                else
                {
                    _passwordEdit.txtPasswordbox.Focus();
                    Keyboard.Focus(_passwordEdit.txtPasswordbox);
                }
            }));
        }


        private void passwordEditPasswordChanged()
        {
            _passwordError.Visibility = Visibility.Hidden;
            editsTextChanged();
        }

        private void editsTextChanged()
        {
            // Requires at least six password characters, which matches the limit in
            // passwordEditLostFocus; "abcde" keeps the button disabled. The name is not required.
            _createButton.IsEnabled = _passwordEdit.Password.Length > 5 && _emailEdit.Text.Length > 0;
        }

        private void createButtonClick(object sender, RoutedEventArgs e)
        {
            tryCreateAccount();
        }

        private void tryCreateAccount()
        {
            _throbber.Visibility = Visibility.Visible;
            _passwordError.Visibility = _emailError.Visibility = _globalError.Visibility = Visibility.Hidden;
            // Every input is disabled while the request runs, and finalizeVisual or showError
            // enables inputs again.
            _nameEdit.IsEnabled = _emailEdit.IsEnabled = _passwordEdit.IsEnabled = _createButton.IsEnabled = false;

            // The values are read here on the UI thread, because the worker thread below cannot
            // touch the controls.
            string email = _emailEdit.Text;
            string password = _passwordEdit.Password;
            string name = _nameEdit.Text;

            var thread = new Thread((x) =>
            {
                createAccount(email, password, name);
            });

            thread.Start();
        }

        /// <summary>
        /// Runs on a worker thread. An existing address becomes an "already exists" error that is
        /// reported on the UI thread.
        /// </summary>
        private void createAccount(string email, string password, string name)
        {
            bool exists;
            Result result = LicenseManager.Account.IsExists(email, out exists);

            if (result.IsSuccess())
            {
                if (exists)
                {
                    result = new Result(ErrorCodes.PBX_ERR_WEB_PORTAL_ACCOUNT_ALREADY_EXISTS);
                }
                else
                {
                    // For a new address, processGDPR takes over unless the license is for a PD
                    // virtual machine. This method then returns without reporting a result itself.
                    if (!LicenseManager.License.IsLicenseForPDVirtualMachine())
                    {
                        processGDPR(email, password, name);
                    }
                    return;
                }
            }

            Utils.execInDispatcher(() =>
            {
                createAccountFinished(result);
            });
        }

        private void processGDPR (string email, string password, string name)
        {
            string GDPRurl;
            string consentId;

            // A null consent URL means no consent page is needed, so the account is created on the
            // current worker thread with the returned consentId.
            Result res = LicenseManager.Account.GetConsentUrl(false, out GDPRurl, out consentId);
            if (res.IsSuccess())
            {
                if (GDPRurl == null)
                    createNewAccount(email, password, name, consentId);
                else
                    Utils.execInDispatcher(() =>
                    {
                        // GDPRPage is a window, so it is created through the dispatcher on the UI
                        // thread.
                        showGDPR(GDPRurl, email, password, name, consentId);
                    });
            }
            else
                Utils.execInDispatcher(() =>
                {
                    createAccountFinished(res);
                });
        }

        private void createNewAccount (string email, string password, string name, string consentId)
        {
            Result result =  LicenseManager.CreateNewAccount(email, password, name, consentId);
            Utils.execInDispatcher(() =>
            {
                createAccountFinished(result);
            });
        }

        private void showGDPR (string url, string email, string password, string name, string consentId)
        {
            GDPRPage gdprPage = GDPRPage.show(url);
            // UserAction is raised when the consent window closes, with Accepted or Canceled.
            gdprPage.UserAction += (GDPRPage.States r) =>
            {
                page_UserAction(r, url, email, password, name, consentId);
            };

            gdprPage.RequestFailed += (GDPRPage.FailReason reason) =>
            {
                // The form is enabled again before the error is shown, so the user can retry.
                finalizeVisual();
                switch (reason)
                {
                    case GDPRPage.FailReason.CanNotShow:
                        showError(LicenseStrings.GDPR_SHOW_FAILED); 
                        break;
                    case GDPRPage.FailReason.CanNotAccept:
                        showError(LicenseStrings.GDPR_ACCEPT_FALIED);
                        break;
                }
            };
        }

        private void page_UserAction (GDPRPage.States resut, string url, string email, string password, string name, string consentId)
        {
            // Acceptance starts account creation on a new thread, because the callback runs on the
            // UI thread. Any other state just enables the form again, with no error.
            if (resut == GDPRPage.States.Accepted)
            {
                new Thread((object o) =>
                {
                    createNewAccount(email, password, name, consentId);
                }).Start();
            }
            else
                finalizeVisual();
        }

        /// <summary>
        /// Runs on the UI thread. On success, it signs in with the credentials still in the form,
        /// and authFinished continues the flow.
        /// </summary>
        private void createAccountFinished(Result result)
        {
            finalizeVisual();

            if (result.IsSuccess())
                LicenseManager.signIn(authFinished, _emailEdit.Text, _passwordEdit.Password);
            else
                showError(result.Message);
        }

        public void showThrobber(bool show)
        {
            Utils.execInDispatcher(() =>
            {
                _throbber.Visibility = show ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            });
        }

        /// <summary>
        /// On success, registering the referral ID moves to a worker thread, because it is a
        /// blocking LicenseManager call.
        /// </summary>
        private void authFinished(Result res, bool consentRequired)
        {
            if (res.IsSuccess())
            {
                new Thread(registerReferralId).Start();
            }
            else
            {
                showError(res.Message);
            }
        }
        /// <summary>
        /// Runs on a worker thread. License activation is sent back to the UI thread, and failures
        /// go through showError, which dispatches itself.
        /// </summary>
        private void registerReferralId()
        {
            Result result = LicenseManager.registerReferralId();
            if (result.IsSuccess())
            {
                Utils.execInDispatcher(() =>
                {
                    LicenseManager.License.ActivateWithReferralId(referralActivationCompleted);
                });
            } else {
                showError(result.Message);
            }
        }
        private void referralActivationCompleted(Result res)
        {
            _throbber.Visibility = System.Windows.Visibility.Collapsed;
            // Each activation result is logged with its result code, whether it succeeded or not.
            string analyticsEventName = "ReferralBonusActivated";
            CEPDictionary analyticsKeyValuePairs = new CEPDictionary();
            analyticsKeyValuePairs.Add("Result", res.Code);
            CEP.log(analyticsEventName, analyticsKeyValuePairs);

            if (res.IsSuccess())
            {
                // Successful activation shows the Welcome panel, and failure goes to the panel for
                // entering an existing license.
                Agent.Views.ViewsManager.switchPanel(LicensePanels.Welcome);
            }
            else
            {
                Agent.Views.ViewsManager.switchPanel(LicensePanels.IsWasLicense);
            }
        }

        private void finalizeVisual()
        {
            _nameEdit.IsEnabled = _emailEdit.IsEnabled = _passwordEdit.IsEnabled = _createButton.IsEnabled = true;
            _throbber.Visibility = Visibility.Collapsed;
        }

        private void onSignInFinished(Result res)
        {
            ViewsManager.processSignInResult(res);
        }

        private void emailEditLostFocus(object sender, RoutedEventArgs e)
        {
            bool error = false;
            if (_emailEdit.Text.Length == 0)
            {
                _emailError.Text = Properties.Strings.license_emailEmptyError;
                error = true;
            }
            else
            {
                const string EmailRegex = @"^([\w-\.\+]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";

                error = !Regex.IsMatch(_emailEdit.Text, EmailRegex);
                if (error)
                {
                    _emailError.Text = Properties.Strings.license_emailInvalid;
                }
            }

            // Errors are only set here. Typing in the field hides the message through
            // emailEditTextChanged.
            if (error)
            {
                CustomProperties.SetContainsUserTextError(_emailEdit, true);
                _emailError.Visibility = Visibility.Visible;
            }
        }

        private void passwordEditLostFocus(object sender, RoutedEventArgs e)
        {
            if (_passwordEdit.Password.Length < 6)
            {
                CustomProperties.SetContainsUserTextError(_passwordEdit, true);
                _passwordError.Text = Properties.Strings.license_passwordTooShort;
                _passwordError.Visibility = Visibility.Visible;
            }
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                tryCreateAccount();
        }

        private void authFacebookClick(object sender, RoutedEventArgs e)
        {
            ViewsManager.authWithFacebook(this);
        }

        private void authGoogleClick(object sender, RoutedEventArgs e)
        {
            ViewsManager.authWithGoogle(this);
        }

        private void authAppleClick(object sender, RoutedEventArgs e)
        {
            ViewsManager.processAppleAuth(this);
        }

        public void showError(string text)
        {
            // Dispatched so worker threads can call it directly. Besides showing the message, it
            // enables the email, password and social sign-in controls again and brings the main
            // window forward.
            Utils.execInDispatcher(() =>
            {
                hideError();
                _globalError.Text = text;
                _globalError.Visibility = Visibility.Visible;
                _throbber.Visibility = Visibility.Hidden;
                _emailEdit.IsEnabled = _passwordEdit.IsEnabled = _fbSignIn.IsEnabled = _googleSignIn.IsEnabled = true;
                ViewsManager.activateMainWindow(true);
            });
        }

        public void hideError()
        {
            // Both error controls are null-checked before use.
            if (_emailError != null)
                _emailError.Visibility = Visibility.Hidden;
            if (_passwordError != null)
                _passwordError.Visibility = Visibility.Hidden;
        }

        public override LicensePanels PanelType
        {
            get { return LicensePanels.RegisterFromReferral; }
        }

        private void haveKeyButtonClick (object sender, RoutedEventArgs e)
        {
            ViewsManager.switchPanel(LicensePanels.IsWasLicense);
        }

        /// <summary>
        /// Social sign-in completion reaches the same referral registration as email sign-up, with
        /// consentRequired set to true.
        /// </summary>
        public void authCompleted (Result result)
        {
            authFinished(result, true);
        }

        public void authError (string errDescription, string link)
        {
            showError(errDescription);
        }

        /// <summary>
        /// Lets the social auth handlers read the email currently typed in the form.
        /// </summary>
        public string SpecifiedEmail
        {
            get { return this._emailEdit.Text; }
        }

        private void emailEditTextChanged (object sender, TextChangedEventArgs e)
        {
            _emailError.Visibility = Visibility.Hidden;
            editsTextChanged();
        }

        /// <summary>
        /// Only updates the button state, since the name field has no error label to clear.
        /// </summary>
        private void nameEditTextChanged (object sender, TextChangedEventArgs e)
        {
            editsTextChanged();
        }
    }
}
