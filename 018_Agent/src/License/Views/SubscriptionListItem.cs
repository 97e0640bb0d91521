/*
 * Shows one subscription in two columns: on the left its name, display key and a valid-until or
 * expired-on line, on the right an action button in an auto-width column. Setting SubscriptionItem
 * rebuilds the text lines and labels the button Renew when the subscription expired, else
 * Activate. The button is collapsed for the active subscription. A click goes to the current
 * SubscriptionsListPanel, if one is shown.
 */
using System.Windows;
using System.Windows.Controls;
using Agent.Properties;
using Agent.Views;
using ToolboxCommon.License;

namespace Agent.License.Views
{
	/// <summary>
	/// One subscription of the account: its name, key and period, and its action (activate it, or
	/// renew it when it expired; the active one has none).
	/// </summary>
	public class SubscriptionListItem : UserControl
	{
		private readonly StackPanel _info = new StackPanel { Margin = new Thickness(0, 4, 8, 4) };
		private readonly Button _action = new Button { VerticalAlignment = VerticalAlignment.Center };
		private Subscription _subscription;

		public SubscriptionListItem()
		{
			var grid = new Grid();
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			ButtonColumn = new ColumnDefinition { Width = GridLength.Auto };
			grid.ColumnDefinitions.Add(ButtonColumn);
			Grid.SetColumn(_action, 1);
			grid.Children.Add(_info);
			grid.Children.Add(_action);
			_action.Click += actionClick;
			Content = grid;
		}

		internal ColumnDefinition ButtonColumn { get; }

		internal Subscription SubscriptionItem
		{
			get { return _subscription; }
			set
			{
				_subscription = value;
				_info.Children.Clear();
				_info.Children.Add(new TextBlock { Text = value.Name, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap });
				_info.Children.Add(new TextBlock { Text = value.DisplayKey });
				_info.Children.Add(new TextBlock { Text = getSubscriptionDurationString(value) });
				_action.Content = value.IsExpired ? Strings.license_renew : ToolboxCommon.Properties.LicenseStrings.btnActivate;
				_action.Visibility = value.IsActive ? Visibility.Collapsed : Visibility.Visible;
			}
		}

		internal static string getSubscriptionDurationString(Subscription subscription)
		{
			// The final date, in the current culture's short format, fills the localized string,
			// which IsExpired picks between the expired and valid-until wording.
			string date = subscription.getFinalDate().ToShortDateString();
			return string.Format(subscription.IsExpired ? Strings.license_expiredOn : Strings.license_validUntil, date);
		}

		private void actionClick(object sender, RoutedEventArgs e)
		{
			var panel = ViewsManager.getCurrent<SubscriptionsListPanel>();
			// Nothing happens when the current panel is not a subscriptions list.
			if (panel == null)
				return;
			// An expired subscription opens the renew page with its key and UUID; any other is
			// handed over for activation.
			if (_subscription.IsExpired)
				panel.openRenewUrl(_subscription.Key, _subscription.Uuid);
			else
				panel.activateLicense(_subscription);
		}
	}
}
