/*
 * Lets the user activate a licence by key or, through forceActivate, by a licence UUID, and shows
 * the outcome. activate disables the button and calls LicenseManager, whose callback is sent back
 * through the dispatcher. activationFinished re-enables the button, passes the result to
 * licenseApplied, then either shows the message in the red error line or refreshes the panels and
 * leaves for the normal view. While activateOnSwitch is set, panelSwitched activates whatever key
 * the box holds once this panel becomes current.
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
	/// Activation with a licence key through License.dll (LicenseManager.applyLicense); the
	/// result's error is shown here, a success returns to the tools.
	/// </summary>
	public class ActivatePanel : ViewPanel
	{
		private readonly TextBox _key = new TextBox { Margin = new Thickness(0, 4, 0, 4) };
		private readonly TextBlock _error = new TextBlock { TextWrapping = TextWrapping.Wrap, Foreground = System.Windows.Media.Brushes.Red, Visibility = Visibility.Collapsed };
		private readonly Button _activateButton;

		public ActivatePanel()
		{
			var title = new Titlebar { Text = Strings.license_keyTitle };
			DockPanel.SetDock(title, Dock.Top);
			// The typed key is trimmed, and the null UUID sends it down the key path of activate.
			_activateButton = SignInPanel.button(ToolboxCommon.Properties.LicenseStrings.btnActivate, (s, e) => activate(_key.Text.Trim(), null));
			var content = new StackPanel { Margin = new Thickness(16) };
			content.Children.Add(_key);
			content.Children.Add(_error);
			content.Children.Add(_activateButton);
			var root = new DockPanel();
			root.Children.Add(title);
			root.Children.Add(content);
			Content = new Grid { Children = { root } };
		}

		public override LicensePanels PanelType => LicensePanels.ActivatePanel;

		/// <summary>
		/// Activates the entered key as soon as the panel is shown (set after a sign-in).
		/// </summary>
		internal bool activateOnSwitch { get; set; }

		internal override void panelSwitched()
		{
			base.panelSwitched();
			// The flag is cleared before activating, so switching back here later does not
			// activate again; it stays set while another panel is current.
			if (activateOnSwitch && ViewsManager.CurrentPanel == this)
			{
				activateOnSwitch = false;
				activate(_key.Text.Trim(), null);
			}
		}

		internal void setFocus()
		{
			_key.Focus();
		}

		internal void forceActivate(string key, string uuid)
		{
			_key.Text = key ?? "";
			activate(key, uuid);
		}

		private void activate(string key, string uuid)
		{
			_error.Visibility = Visibility.Collapsed;
			_activateButton.IsEnabled = false;
			// The licence callback may arrive off the UI thread, so the result goes through the
			// dispatcher before any control is touched.
			void finished(Result r) => Utils.execInDispatcher(() => activationFinished(r));
			// A non-empty UUID wins over the key: forceActivate(key, uuid) shows the key in the
			// box but activates by UUID.
			if (string.IsNullOrEmpty(uuid))
				LicenseManager.applyLicense(finished, key);
			else
				LicenseManager.applyLicenseUuid(finished, uuid);
		}

		private void activationFinished(Result result)
		{
			_activateButton.IsEnabled = true;
			LicenseManager.licenseApplied(result);
			if (result.IsFailed())
			{
				_error.Text = result.Message;
				_error.Visibility = Visibility.Visible;
				return;
			}
			ViewsManager.updatePanels();
			ViewsManager.switchBackToNormal();
		}
	}
}
