/*
 * Builds a banner with an invitation button, which opens the share window marked as shown from the
 * trial banner, and a close button docked to the right.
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
	/// Invites the user to the referral programme (ShareReferralWindow); closing it stops the
	/// invitation.
	/// </summary>
	public class ReferralInviteBanner : Banner
	{
		internal static ReferralInviteBanner create(ViewPanel parent, bool ignoreDate)
		{
			return new ReferralInviteBanner(parent);
		}

		private ReferralInviteBanner(ViewPanel parent) : base(parent, NotificationWnd.NoticeType.Information)
		{
			var panel = new DockPanel();
			var close = new Button { Content = "\u2715" };
			// DoNotShowReferral is set in the licence preferences first, then the banner takes
			// itself off its panel.
			close.Click += (s, e) =>
			{
				LicenseManager.Prefs.DoNotShowReferral = true;
				remove();
			};
			DockPanel.SetDock(close, Dock.Right);
			var invite = new Button { Content = Strings.license_referralInvite };
			invite.Click += (s, e) => ShareReferralWindow.show(ReferralShownFrom.TrialBanner);
			panel.Children.Add(close);
			panel.Children.Add(invite);
			Content = panel;
		}

		internal override BannerTypes BannerType => BannerTypes.ReferralInvite;
	}
}
