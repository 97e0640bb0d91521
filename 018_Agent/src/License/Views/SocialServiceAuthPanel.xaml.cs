/*
 * Runs a social sign-in (Apple, Google or Facebook) from this panel: each entry point sets the
 * titles and starts a performer through its auth function, cancelling any performer still running,
 * so only the newest one is kept. The finish callback runs on the dispatcher, switches the view
 * back and passes the performer's result to the views manager. A flag set at start makes the main
 * window hide its panel once, at the next panel switch.
 */
using System;

using System.Windows;
using System.Windows.Controls;

using Agent.Properties;
using Agent.Views;

using ToolboxCommon;

namespace Agent.License.Views
{
	/// <summary>
	/// Interaction logic for SocialServiceAuthPanel.xaml
	/// </summary>
	public partial class SocialServiceAuthPanel : ViewPanel
	{
		/// <summary>
		/// Set when a sign-in starts and cleared after one use in panelSwitched.
		/// </summary>
		private bool _needToHide;
		private SignInPerformer _currentPerformer;

		public SocialServiceAuthPanel()
		{
			InitializeComponent();
		}

		public override LicensePanels PanelType => LicensePanels.SocialServiceAuth;

		private void backButtonClick()
		{
			cancel();
		}

		private void cancelClick(object sender, RoutedEventArgs e)
		{
			cancel();
		}

		public void cancel()
		{
			_currentPerformer?.cancel();
			// Clearing the field means a later cancel does nothing until a new sign-in starts.
			_currentPerformer = null;
		}

		private void handleAuthFinished(SignInPerformer performer)
		{
			Utils.execInDispatcher(() =>
			{
				if (App.MainWnd != null)
				{
					// The argument is true when the main window is not shown.
					ViewsManager.switchBack(!App.MainWnd.IsShown);
				}
				ViewsManager.socialServiceAuthFinished(performer.Result);
			});
		}

		internal override void panelSwitched()
		{
			base.panelSwitched();
			
			if (_needToHide)
			{
				App.MainWnd?.hidePanel(true);
				_needToHide = false;
			}
		}

		private void processAuth(string title, string socialTitle, Func<SignInFinishedHandler, SignInPerformer> authFunc)
		{
			_needToHide = true;

			_mainTitle.Text = title;
			_authInfo.Text = StringSubsitution.ReplaceParams(string.Format(Strings.license_commonTitle, socialTitle));

			// Stops a sign-in that is still running before a new performer replaces it.
			_currentPerformer?.cancel();

			_currentPerformer = authFunc(handleAuthFinished);
		}

		internal void authWithAppleID()
		{
			processAuth(Strings.license_siwaSignIn, Strings.license_siwaTitle, SignInWithApple.processAppleAuth);
		}

		internal void authWithGoogle()
		{
			processAuth(Strings.license_googleSignIn, Strings.license_googleTitle, SignInWithGoogle.processGoogleAuth);
		}

		internal void authWithFacebook()
	{
			processAuth(Strings.license_facebookSignIn, Strings.license_facebookTitle, SignInWithFacebook.processFacebookAuth);
		}
	}
}
