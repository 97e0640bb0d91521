using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ToolboxCommon;
using ToolboxCommon.License;

namespace Agent
{
	public partial class AgentAboutPanel : UserControl
	{
		public AgentAboutPanel()
		{
			InitializeComponent();
			SetUIKitProperties();
			// The account panel appears only for a signed-in user whose license is not from PD, so
			// it never shows together with the PD license info below.
			accountPanel.Visibility = (LicenseManager.Account.IsSignedIn() && LicenseManager.License.IsLicenseFromPD()== false) ? Visibility.Visible : Visibility.Collapsed;

			if (LicenseManager.License.IsLicenseFromPD())
				_pdLicInfo.Visibility = Visibility.Visible;

			if (LicenseManager.License.isBusiness())
			{
				anotherKeyButton.Visibility = Visibility.Visible;
				titleBusiness.Visibility = System.Windows.Visibility.Visible;
				titleBusiness.Text = Properties.Strings.aboutForBusinessTitle;
				title.FontSize = 34;
			}

			updateTexts();

			_privacyLink.Content = Links.PrivacyPolicyUrl;
		}

		private void SetUIKitProperties()
		{
			var uiKitHelper = new ThemeUIKitHelper(Theme.dark);
			uiKitHelper.SetButtonProperties(_signOut, Colour.blue);
		}

		public string copyright
		{
			get { return ToolboxCommon.Properties.Strings.copyright; }
		}

		public string userName
		{
			get { return LicenseManager.Account.GetEmail(); }
		}

		public string version
		{
			get { return String.Format(Properties.Strings.version,  Utils.AssemblyVersionFormatted());  }
		}

		public string renewal
		{
			get { return this.extractLicenseText(); }
		}

		#region On button clicks

		private void MoreInfo_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Process.Start(Links.ParallelsLogoUrl);
		}
		private void SignOut_Click(object sender, RoutedEventArgs e)
		{
			App.MainWnd.signOut();
		}

		/// <summary>
		/// Checks run in order: a PD license always reads as active; a trial with an expiration
		/// date shows that date; otherwise a valid license shows its main period end date; every
		/// other case, including a missing date, falls back to the not-active text.
		/// </summary>
		private string extractLicenseText()
		{
			string activeInfo = Properties.Strings.licenseActiveInfo;
			string notActiveInfo = Properties.Strings.licensingNotActive;
			if (LicenseManager.License.IsLicenseFromPD())
				return Properties.Strings.licenseActive;

			DateTime? date;
			if (LicenseManager.License.IsTrial())
			{
				date = LicenseManager.License.GetExpirationDate();
				if (date != null)
					return String.Format(Properties.Strings.licensingTrialInfo, date.Value.ToShortDateString());
			}

			if (LicenseManager.License.IsValid())
			{
				date = LicenseManager.License.GetMainPeriodEndDate();
				if (date != null)
					return String.Format(activeInfo, date.Value.ToShortDateString());
			}
			return String.Format(notActiveInfo);
		}

#endregion

		private void anotherKeyButton_Click(object sender, RoutedEventArgs e)
		{
			LicenseManager.License.Reset();
			App.MainWnd.useAnotherKey();
		}

		internal void updateTexts()
		{
			// A selected tools pack overrides the title line with the pack name; with no pack, the
			// line is hidden unless the license is business, which keeps the business title set in
			// the constructor.
			if (ToolsPack.CurrentPack != ToolsPack.PackID.None)
			{
				titleBusiness.Visibility = System.Windows.Visibility.Visible;
				titleBusiness.Text = Utils.getCurrentPackName();
			}
			else if (!LicenseManager.License.isBusiness())
			{
				titleBusiness.Visibility = System.Windows.Visibility.Hidden;
			}
		}

		private void privacyLinkClick(object sender, RoutedEventArgs e)
		{
			Process.Start(Links.PrivacyPolicyUrl);
		}
	}
}
