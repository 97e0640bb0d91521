/*
 * Runs a form where the user enters a name, email and password to create an account. Edits hide
 * inline errors and turn the create button on or off, and submitting locks the form, shows a
 * throbber and runs the server calls on worker threads. The existence check comes first, then a
 * consent URL request; a returned URL opens a consent page on the UI thread, and accepting it
 * starts account creation on another thread. Results come back through the Dispatcher to
 * createAccountFinished or finalizeVisual, which unlock the form; success returns to the previous
 * sign-in panel with the password filled in for auto sign-in.
 */
using System;
using System.CodeDom.Compiler;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows.Media.Animation;
using System.Drawing;
using ToolboxCommon.License;
using LicenseManager = ToolboxCommon.License.LicenseManager;

namespace ToolboxCommon.LicenseViews {
	/// <summary>
	/// Interaction logic for RegisterPanel.xaml
	/// </summary>
	public partial class RegisterPanel : LicensePanel {
		public RegisterPanel() {
			this.InitializeComponent();
			this.SetUIKitProperties();
			this._emailEdit.Text = LicenseManager.Prefs.LicLastUsedEmail;
			this._passwordEdit.PwdFontSize = 15;
			// Runs the enable check once so the button matches the prefilled email, and stays
			// disabled until a name and a password of six or more characters are entered.
			this.editsTextChanged();
			// Tools mode uses plain red for error text, otherwise the theme's error brush
			// resource.
			_emailError.Foreground = _passwordError.Foreground = _nameError.Foreground = LicenseViewManager.UseForTools ? System.Windows.Media.Brushes.Red : (SolidColorBrush) FindResource("DarkThemeErrorBrush");
			titleText.Content = Utils.getApplicationTitle();
			FocusAppropriateElement();
		}
		
		private void FocusAppropriateElement() {
			// Queued at Input priority so focus is set after the constructor returns; it goes to
			// the first empty field of name and email, else to the password box.
			Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)(() => {
				if (string.IsNullOrWhiteSpace(_nameEdit._textBox.Text)) {
					_nameEdit._textBox.Focus();
					Keyboard.Focus(_nameEdit._textBox);
				} else if (string.IsNullOrWhiteSpace(_emailEdit._textBox.Text)) {
					_emailEdit._textBox.Focus();
					Keyboard.Focus(_emailEdit._textBox);
				} else {
					_passwordEdit.txtPasswordbox.Focus();
					Keyboard.Focus(_passwordEdit.txtPasswordbox);
				}
			}));
		}
		
		private void SetUIKitProperties() {
			ThemeUIKitHelper uiKit = new ThemeUIKitHelper(LicenseViewManager.UseForTools ? Theme.Kinds.Dark : Theme.Kinds.Light);
			uiKit.SetButtonProperties(_createButton, Colour.Gray);
		}

		private void optionButton_Click(object sender, System.Windows.RoutedEventArgs e) {
			LicenseViewManager.showPopupMenu();
		}
		private void backButton_Click(object sender, System.Windows.RoutedEventArgs e) {
			LicenseViewManager.licenseSwitchBack();
		}
		private void passwordEditPasswordChanged() {
			this._passwordError.Visibility = Visibility.Hidden;
			this.editsTextChanged();
		}
		private void editsTextChanged() {
			// Length > 5 means at least six password characters; for example, a five-character
			// password keeps the button disabled even with name and email filled.
			this._createButton.IsEnabled = (this._passwordEdit.Password.Length > 5 && this._nameEdit.Text.Length > 0 && this._emailEdit.Text.Length > 0);
		}
		private void createButtonClick(object sender, RoutedEventArgs e) {
			this.tryCreateAccount();
		}
		private void tryCreateAccount() {
			this._throbber.Visibility = Visibility.Visible;
			// Clears errors left from a previous attempt before the new one starts.
			_globalError.Visibility = _nameError.Visibility = _emailError.Visibility = _passwordError.Visibility = Visibility.Hidden;
			this._nameEdit.IsEnabled = this._emailEdit.IsEnabled = this._passwordEdit.IsEnabled = _createButton.IsEnabled = false;
			// Values are read here on the UI thread because WPF controls can't be touched from the
			// worker thread started below.
			var email = _emailEdit.Text;
			var password = _passwordEdit.Password;
			var name = _nameEdit.Text;
			new Thread(o => createAccount(email, password, name)).Start();
		}
		
		private void createAccount(string email, string password, string name) {
			bool exists;
			// Runs on the worker thread and blocks it until the existence check returns.
			var result = LicenseManager.Account.IsExists(email, out exists);
			if (result.IsSuccess() && !exists) {
				this.processGDPR(email, password, name);
			} else {
				// A failed check reports its own result, while a successful check that reaches
				// here means the account exists, so the already-exists error is reported.
				this.Dispatcher.BeginInvoke(new Action(() => createAccountFinished(!result.IsSuccess() ? result : new Result(ErrorCodes.PBX_ERR_WEB_PORTAL_ACCOUNT_ALREADY_EXISTS))));
			}
		}
		
		private void processGDPR(string email, string password, string name) {
			string url, consentId;
			var res = LicenseManager.Account.GetConsentUrl(false, out url, out consentId);
			if (res.IsSuccess()) {
				// A null URL means no consent page is needed, so the account is created directly
				// on this same worker thread.
				if (url == null) {
					this.createNewAccount(email, password, name, consentId);
				} else {
					this.Dispatcher.BeginInvoke(new Action(() => showGDPR(url, email, password, name, consentId)));
				}
			} else {
				this.Dispatcher.BeginInvoke(new Action(() => createAccountFinished(res)));
			}
		}
		
		private void createNewAccount(string email, string password, string name, string consentId) {
			// The blocking create call stays on the worker thread, and only the result handling is
			// marshaled to the UI thread.
			var result = LicenseManager.CreateNewAccount(email, password, name, consentId);
			this.Dispatcher.BeginInvoke(new Action(() => createAccountFinished(result)));
		}
		
		private void showGDPR(string url, string email, string password, string name, string consentId) {
			var page = GDPRPage.show(url);
			// Back stays disabled while the consent page is open, and finalizeVisual turns it on
			// again.
			this.backButton.IsEnabled = false;
			page.UserAction += r => page_UserAction(r, url, email, password, name, consentId);
			page.RequestFailed += reason => {
				this.finalizeVisual();
				// Every failure reason unlocks the form, but only the two listed reasons add a
				// message.
				switch (reason) {
					case GDPRPage.FailReason.CanNotShow:
						this.showError(Properties.LicenseStrings.GDPR_SHOW_FAILED);
						break;
					case GDPRPage.FailReason.CanNotAccept:
						this.showError(Properties.LicenseStrings.GDPR_ACCEPT_FALIED);
						break;
				}
			};
		}
		
		private void page_UserAction(GDPRPage.States resut, string url, string email, string password, string name, string consentId) {
			switch(resut) {
				case GDPRPage.States.Accepted:
					// Acceptance runs account creation on its own thread; any other state just
					// unlocks the form with no error shown.
					new System.Threading.Thread(o => createNewAccount(email, password, name, consentId)).Start();
					break;

				default:
					finalizeVisual();
					break;
			}
		}
		
		private void createAccountFinished(Result result) {
			finalizeVisual();
			if (result.IsSuccess()) {
				// The email is saved only on success, so the next constructor prefills it.
				LicenseManager.Prefs.LicLastUsedEmail = _emailEdit.Text;
				SignInPanel panel = LicenseViewManager.getPrevious<SignInPanel>();
				// The password is handed to the previous sign-in panel before switching back to
				// it.
				panel.passwordToAutoSignIn = _passwordEdit.Password;
				LicenseViewManager.licenseSwitchBack();
			} else {
				showError(result.Message);
			}
		}
		
		private void showError(string message) {
			_globalError.Text = message;
			_globalError.Visibility = Visibility.Visible;
			// Brings the license window forward so the error can be seen.
			LicenseViewManager.activateWindowIfExists();
		}
		
		private void finalizeVisual() {
			this.backButton.IsEnabled = this._nameEdit.IsEnabled = this._emailEdit.IsEnabled = this._passwordEdit.IsEnabled = this._createButton.IsEnabled = true;
			this._throbber.Visibility = Visibility.Collapsed;
		}
		
		private void onSignInFinished(Result res) {
			LicenseViewManager.processSignInResult(res);
		}
		private void nameEditLostFocus(object sender, RoutedEventArgs e) {
			if (this._nameEdit.Text.Length == 0) {
				this._nameEdit.IsErrorMarkVisible = true;
				this._nameError.Text = Properties.Strings.license_nameEmptyError;
				this._nameError.Visibility = Visibility.Visible;
			}
		}
		private void nameEditTextChanged(string obj) {
			this._nameError.Visibility = Visibility.Hidden;
			this.editsTextChanged();
		}
		private void emailEditLostFocus(object sender, RoutedEventArgs e) {
			bool err = false;
			if (this._emailEdit.Text.Length == 0) {
				this._emailError.Text = Properties.Strings.license_emailEmptyError;
				err = true;
			} else {
				err = !System.Text.RegularExpressions.Regex.IsMatch(this._emailEdit.Text, "^([\\w-\\.\\+]+)@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.)|(([\\w-]+\\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\\]?)$");
				if (err) {
					this._emailError.Text = Properties.Strings.license_emailInvalid;
				}
			}
			if (err) {
				this._emailEdit.IsErrorMarkVisible = true;
				this._emailError.Visibility = Visibility.Visible;
			}
		}
		private void emailEditTextChanged(string obj) {
			this._emailError.Visibility = Visibility.Hidden;
			this.editsTextChanged();
		}
		private void passwordEditLostFocus(object sender, RoutedEventArgs e) {
			// Same six-character minimum that editsTextChanged uses to enable the button.
			if (this._passwordEdit.Password.Length < 6) {
				this._passwordEdit.IsErrorMarkVisible = true;
				this._passwordError.Text = Properties.Strings.license_passwordTooShort;
				this._passwordError.Visibility = Visibility.Visible;
			}
		}
		private void controlLoaded(object sender, RoutedEventArgs e) {
			// Tools mode hides the title and option button and shows the manager's shared
			// main-window image.
			if (LicenseViewManager.UseForTools) {
				titleText.Visibility = optionButton.Visibility = Visibility.Hidden;
				mainWindowImage.Source = LicenseViewManager.mainWindowImage;
			}
			optionsBtn.Source = LicenseViewManager.backButton;
		}
		
		public override LicensePanels PanelType {
			get {
				return LicensePanels.RegisterPanel;
			}
		}
		
		private void OnPreviewKeyDown(object sender, KeyEventArgs e) {
			// Enter acts like the create button only while that button is enabled, so the same
			// input checks apply.
			if (e.Key == Key.Return && _createButton.IsEnabled)
				tryCreateAccount();
		}
		
	}
}
