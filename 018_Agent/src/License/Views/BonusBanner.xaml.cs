/*
 * Shows a congratulations banner that announces bonus subscription months. The static create
 * factory returns null when there are no bonus activations left to show or the user has dismissed
 * the banner. Otherwise it builds the banner and fills its texts from the license preferences and
 * the license expiration date. Clicking "got it" saves the dismissal, resets the count and removes
 * the banner, so later create calls return null.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using ToolboxCommon;
using ToolboxCommon.License;
using Agent.Views;
using ToolboxCommon.Properties;

namespace Agent.License.Views
{
	/// <summary>
	/// Interaction logic for BonusBanner.xaml
	/// </summary>
	public partial class BonusBanner : Banner
	{
		#region properties
		internal static BonusBanner create(ViewPanel parent)
		{
			// A count of zero or less, or an earlier dismissal, yields null instead of a banner,
			// so callers must handle a null result.
			if (LicenseManager.Prefs.BonusActivationsToShow < 1 || LicenseManager.Prefs.BonusBannerHidden)
			{
				return null;
			}

			var banner = new BonusBanner(parent);
			Logging.PTLogExt("Bonus banner is visible - Bonus Count: {0}", LicenseManager.Prefs.BonusActivationsToShow);

			banner.updateInfo();

			return banner;
		}
		#endregion

		public BonusBanner(ViewPanel parent) : base(parent, NotificationWnd.NoticeType.Congratulations)
		{
			InitializeComponent();

			updateInfo();
		}

		#region Utils

		static string monthAddedString(int monthAdded)
		{
			return Pluralize.Format("bonusMonthAdded", monthAdded);
		}

		#endregion

		#region Overrides...


		internal override void updateInfo()
		{
			DateTime? subscriptionEndDate = LicenseManager.License.GetExpirationDate();
			string subscriptionEndDatePlaceholder = string.Empty;
			if (subscriptionEndDate.HasValue)
			{
				// The leading space separates the date from the text before it in the description;
				// with no expiration date the placeholder stays empty.
				subscriptionEndDatePlaceholder = " " + subscriptionEndDate.Value.ToShortDateString();
			}

			this._txtMonthsAdded.Text = monthAddedString(LicenseManager.Prefs.BonusActivationsToShow);
			// The "{0}" marker in bonusCongratDesc is replaced by the date text in bold.
			_txtBonusExtDateDesc.ReplacePlaceholderWithBoldFormat(Strings.bonusCongratDesc, subscriptionEndDatePlaceholder, "{0}");
		}

		private void gotItClick(object sender, RoutedEventArgs e)
		{
			Logging.PTLogExt("Bonus Banner hidden");
			// Both preferences are cleared, so either check in create keeps the banner from coming
			// back.
			LicenseManager.Prefs.BonusBannerHidden = true;
			LicenseManager.Prefs.BonusActivationsToShow = 0;
			CEP.log("BonusBannerClosed", null);
			remove();
		}

		internal override BannerTypes BannerType { get { return BannerTypes.Bonus; } }
		#endregion
	}
}
