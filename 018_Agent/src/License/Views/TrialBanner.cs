/*
 * Shows the trial's remaining days next to a buy button docked to the right. create returns a
 * banner only while LicenseManager reports a valid trial. updateInfo fills the text from
 * LicenseManager.DaysLeft.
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
	/// The days left of a running trial, with a buy button.
	/// </summary>
	public class TrialBanner : Banner
	{
		/// <summary>
		/// Null unless a trial is running.
		/// </summary>
		internal static TrialBanner create(ViewPanel parent)
		{
			if (!LicenseManager.License.IsValidTrial())
				return null;
			return new TrialBanner(parent);
		}

		private readonly TextBlock _text = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 8, 0) };

		private TrialBanner(ViewPanel parent) : base(parent, NotificationWnd.NoticeType.Information)
		{
			var panel = new DockPanel();
			var buy = new Button { Content = ToolboxCommon.Properties.LicenseStrings.btnBuyLicense };
			// The buy action is given the type of the panel that hosts the banner.
			buy.Click += (s, e) => ViewsManager.buyAction(parent.PanelType);
			DockPanel.SetDock(buy, Dock.Right);
			panel.Children.Add(buy);
			panel.Children.Add(_text);
			Content = panel;
			updateInfo();
		}

		internal override BannerTypes BannerType => BannerTypes.Trial;

		internal override void updateInfo()
		{
			// Only the text is rebuilt, so calling this again refreshes the day count in place.
			_text.Text = string.Format(Strings.license_trialDaysLeft, LicenseManager.DaysLeft());
		}
	}
}
