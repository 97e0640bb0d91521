/*
 * Shows the account email as a button that opens a popup of account actions. Each action closes
 * the popup first, then either opens a link or signs out through the main window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using ToolboxCommon;
using ToolboxCommon.License;

namespace Agent.License.Views
{
	/// <summary>
	/// Interaction logic for AccountBar.xaml
	/// </summary>
	public partial class AccountBar : Border
	{
		public AccountBar()
		{
			InitializeComponent();
		}

		void emailButtonClick( object sender, RoutedEventArgs e )
		{
			// Setting Width to NaN clears the width fixed on the last opening, so Measure reports
			// the content's natural width.
			_popupContainer.Width = double.NaN;
			_popupContainer.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			_popupContainer.UpdateLayout();
			Size size = _popupContainer.DesiredSize;
			Point bottomRight = _emailButton.PointToScreen(new Point(_emailButton.ActualWidth, _emailButton.ActualHeight));

			// Example: content is 120 wide and the button is 80 wide with its bottom-right corner
			// at (500, 300). The rectangle spans X 380 to 500 starting at Y 300, so the popup's
			// right edge lines up with the button's.
			double width = Math.Max(size.Width, _emailButton.ActualWidth);
			var surroundsTarget = new Rect(bottomRight.X - width, bottomRight.Y, width, size.Height);
			_popupContainer.Width = width;
			
			_popup.PlacementRectangle = surroundsTarget;
			_popup.IsOpen = true;
		}

		void accountSettingsButtonClick(object sender, RoutedEventArgs e)
		{
			string url = LicenseManager.Account.getAccountSettingsUrl();
			_popup.IsOpen = false;
			Utils.openLink(url);
		}

		void manageLicensesButtonClick(object sender, RoutedEventArgs e)
		{
			string url = LicenseManager.Account.getManageLicensesUrl();
			_popup.IsOpen = false;
			Utils.openLink(url);
		}

		void signOutButtonClick( object sender, RoutedEventArgs e )
		{
			_popup.IsOpen = false;

			CEP.log("SignOutClicked");
			App.MainWnd.signOut();
		}

		internal void showEmail(string email)
		{
			_emailButton.Content    = email;
			// Hidden, not Collapsed, keeps the button's layout space when no email is known.
			_emailButton.Visibility = string.IsNullOrEmpty(email) ? Visibility.Hidden : Visibility.Visible;
		}
	}
}
