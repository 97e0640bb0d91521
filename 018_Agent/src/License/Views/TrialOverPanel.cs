/*
 * Builds the trial-over message with up to three buttons. Buy is added unless cantBuy is set,
 * sign-in only when no account is signed in at construction, and enter-key always.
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
	/// The trial is over: buy (unless buying is not possible), sign in, or enter a key.
	/// </summary>
	public class TrialOverPanel : ViewPanel
	{
		private readonly bool _cantBuy;

		public TrialOverPanel(bool cantBuy)
		{
			_cantBuy = cantBuy;
			var content = new StackPanel { Margin = new Thickness(16), VerticalAlignment = VerticalAlignment.Center };
			content.Children.Add(new TextBlock { Text = Strings.license_trialOverTitle, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap });
			content.Children.Add(new TextBlock { Text = Strings.license_trialOverText, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 8) });
			if (!cantBuy)
				content.Children.Add(SignInPanel.button(ToolboxCommon.Properties.LicenseStrings.btnBuyLicense, (s, e) => ViewsManager.buyAction(PanelType)));
			// The sign-in check runs once here; signing in later does not take the button off this
			// instance.
			if (!LicenseManager.Account.IsSignedIn())
				content.Children.Add(SignInPanel.button(Strings.license_SignIn, (s, e) => ViewsManager.switchPanel(LicensePanels.SignInPanel)));
			content.Children.Add(SignInPanel.button(Strings.license_enterKey, (s, e) => ViewsManager.switchPanel(LicensePanels.ActivatePanel)));
			Content = new Grid { Children = { content } };
		}

		/// <summary>
		/// One class stands for two panel types, and cantBuy picks which one.
		/// </summary>
		public override LicensePanels PanelType => _cantBuy ? LicensePanels.TrialIsOverCantBuy : LicensePanels.TrialOver;
	}
}
