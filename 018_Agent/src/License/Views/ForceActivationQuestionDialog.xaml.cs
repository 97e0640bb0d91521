/*
 * Shows a modal dialog that asks whether to force activation once the activation limit is reached.
 * The texts come either from the error catalog entry for the consumer limit-reached code or from
 * the caller. Activate sets DialogResult to true. Buy starts the purchase flow for the owner panel
 * and sets it to false, and Cancel sets false. Callers read the outcome from ShowDialog.
 */
using System.Windows;
using System.Windows.Controls;

using ToolboxCommon;
using ToolboxCommon.License;
using Agent.Views;
using Agent.Properties;

namespace Agent.License.Views
{
	/// <summary>
	/// Interaction logic for ForceActivationQuestionDialog.
	/// </summary>
	public partial class ForceActivationQuestionDialog : AuxWindow
	{
		/// <summary>
		/// The owner panel type is handed to ViewsManager.buyAction so the purchase flow knows
		/// where it was started.
		/// </summary>
		private LicensePanels _owner;

		public ForceActivationQuestionDialog(LicensePanels ownerPanel)
		{
			_owner = ownerPanel;

			InitializeComponent();
			ErrorMessage err = LicenseErrorsMatcher.Instance.Find(ErrorCodes.PBX_ERR_WEB_PORTAL_LIC_LIMIT_REACHED_CONSUMER);
			setupControls(err.ShortMessage, err.LongMessage);
		}

		public ForceActivationQuestionDialog(LicensePanels ownerPanel, string subHeader, string errorText)
		{
			_owner = ownerPanel;

			InitializeComponent();
			setupControls(subHeader, errorText);
		}

		private void setupControls(string subHeader, string errorText)
		{
			_title.Content = Utils.getApplicationTitle();
			acceptClose();

			_text.Text = subHeader;
			_longErrorText.Text = errorText;
		}

		void activateButtonClick(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			Close();
		}

		void buyButtonClick(object sender, RoutedEventArgs e)
		{
			// The purchase flow starts before the dialog closes with false, so the caller does not
			// go on to activate.
			ViewsManager.buyAction(_owner);
			DialogResult = false;
			Close();
		}

		void cancelButtonClick(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}
	}
}
