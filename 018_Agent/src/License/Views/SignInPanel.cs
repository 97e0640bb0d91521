/*
 * Builds the sign-in form and drives e-mail sign-in. signIn stores the trimmed e-mail, disables
 * the button and calls LicenseManager.signIn, whose callback comes back through the dispatcher to
 * signInFinished. A failure shows its message in the error line. A success either activates the
 * licence queued by performSignInForLicense or passes the result to
 * ViewsManager.processSignInResult. The social buttons hand this panel, as IAuthHandlerView, to
 * ViewsManager, which can read SpecifiedEmail and report through authError and hideError.
 */
using System.Windows;
using System.Windows.Controls;
using Agent.Properties;
using Agent.Views;
using ToolboxCommon;
using ToolboxCommon.License;

namespace Agent.License.Views
{
	/// <summary>
	/// Sign-in: e-mail and password, or a social service (Google, Facebook, Apple), or a licence
	/// key. Sign-in goes through License.dll (LicenseManager.signIn); its error is shown here.
	/// </summary>
	public class SignInPanel : ViewPanel, IAuthHandlerView
	{
		private readonly TextBox _email = new TextBox { Margin = new Thickness(0, 4, 0, 4) };
		private readonly PasswordBox _password = new PasswordBox { Margin = new Thickness(0, 4, 0, 4) };
		private readonly TextBlock _error = new TextBlock { TextWrapping = TextWrapping.Wrap, Foreground = System.Windows.Media.Brushes.Red, Visibility = Visibility.Collapsed };
		private readonly Button _signInButton;
		private ActivationInfo _activationInfo;

		public SignInPanel()
		{
			var title = new Titlebar { Text = Strings.license_SignIn };
			DockPanel.SetDock(title, Dock.Top);
			// The last used e-mail is filled in; a null preference leaves the box empty.
			_email.Text = LicenseManager.Prefs.LicLastUsedEmail ?? "";
			_signInButton = button(Strings.license_SignIn, (s, e) => signIn());
			var content = new StackPanel { Margin = new Thickness(16) };
			content.Children.Add(new TextBlock { Text = Strings.license_email });
			content.Children.Add(_email);
			content.Children.Add(new TextBlock { Text = Strings.license_password });
			content.Children.Add(_password);
			content.Children.Add(_error);
			content.Children.Add(_signInButton);
			content.Children.Add(button(ToolboxCommon.Properties.Strings.license_signIn_google, (s, e) => ViewsManager.authWithGoogle(this)));
			content.Children.Add(button(ToolboxCommon.Properties.Strings.license_signIn_fb, (s, e) => ViewsManager.authWithFacebook(this)));
			content.Children.Add(button("Apple", (s, e) => ViewsManager.processAppleAuth(this)));
			content.Children.Add(button(Strings.license_enterKey, (s, e) => ViewsManager.switchPanel(LicensePanels.ActivatePanel)));
			var root = new DockPanel();
			root.Children.Add(title);
			root.Children.Add(content);
			Content = new Grid { Children = { root } };
		}

		public override LicensePanels PanelType => LicensePanels.SignInPanel;

		public string SpecifiedEmail => _email.Text.Trim();

		/// <summary>
		/// Shared by the other licence panels, so their buttons get the same click wiring and
		/// vertical margin.
		/// </summary>
		internal static Button button(string text, RoutedEventHandler click)
		{
			var btn = new Button { Content = text, Margin = new Thickness(0, 4, 0, 4) };
			btn.Click += click;
			return btn;
		}

		private void signIn()
		{
			hideError();
			_signInButton.IsEnabled = false;
			LicenseManager.Prefs.LicLastUsedEmail = SpecifiedEmail;
			// The e-mail is stored before the call, so it is remembered even when the sign-in
			// fails.
			LicenseManager.signIn((result, needGDPR) => Utils.execInDispatcher(() => signInFinished(result)), SpecifiedEmail, _password.Password);
		}

		private void signInFinished(Result result)
		{
			_signInButton.IsEnabled = true;
			if (result.IsFailed())
			{
				showError(result, null);
				return;
			}
			// The queued licence is taken and cleared before activating, so it is applied once.
			// The activation's own result, not the sign-in's, then goes to processSignInResult.
			if (_activationInfo != null)
			{
				var info = _activationInfo;
				_activationInfo = null;
				LicenseManager.applyLicenseUuid(r => Utils.execInDispatcher(() => ViewsManager.processSignInResult(r)), info.uuid);
				return;
			}
			ViewsManager.processSignInResult(result);
		}

		/// <summary>
		/// The licence to activate once the user has signed in.
		/// </summary>
		internal void performSignInForLicense(ActivationInfo info)
		{
			_activationInfo = info;
		}

		internal void showError(Result result, string link)
		{
			authError(result.Message, link);
		}

		public void authError(string errDescription, string link)
		{
			// A link goes on its own line under the description; a null or empty link shows the
			// description alone.
			_error.Text = string.IsNullOrEmpty(link) ? errDescription : errDescription + "\n" + link;
			_error.Visibility = Visibility.Visible;
		}

		public void hideError()
		{
			_error.Visibility = Visibility.Collapsed;
		}
	}
}
