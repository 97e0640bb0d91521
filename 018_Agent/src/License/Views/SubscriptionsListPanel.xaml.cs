/*
 * Lists the user's subscriptions so one can be activated. For a business license it shows only the
 * formatted key and buttons and fetches nothing. Otherwise a background task fetches the
 * subscription list and the raw details, merges them by uuid and sends the result to the UI
 * thread; an empty list redirects to the enter-license panel. Activation goes through
 * applyLicenseUuid. A limit-reached error opens the force-activation dialog and retries with the
 * key and hardware id, and every result ends in activatoinFinished.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using ToolboxCommon;
using ToolboxCommon.License;
using Agent.Views;
using Agent.Properties;

namespace Agent.License.Views
{
	/// <summary>
	/// Interaction logic for SubscriptionsListPanel.xaml
	/// </summary>
	public partial class SubscriptionsListPanel : ViewPanel
	{
		//-----------------------------------------------

		private const double DEFAULT_ACTION_BUTTON_WIDTH = 136;

		//-----------------------------------------------

		public double ActionButtonMinWidth { get { return (double)GetValue(ActionButtonMinWidthProp); } set { SetValue(ActionButtonMinWidthProp, value); } }
		/// <summary>
		/// Defaults to 136 and is raised to the widest button column among the listed items so the
		/// action buttons line up.
		/// </summary>
		public static DependencyProperty ActionButtonMinWidthProp = DependencyProperty.Register("ActionButtonMinWidth", typeof(double), typeof(SubscriptionsListPanel), new PropertyMetadata(DEFAULT_ACTION_BUTTON_WIDTH));

		//-----------------------------------------------


		public override LicensePanels PanelType { get { return LicensePanels.SubscriptionsList; } }

		public SubscriptionsListPanel()
		{
			this.InitializeComponent();
			updateTexts();
		}

		private void updateTexts()
		{
			// The throbber stays up and the list hidden until the business info is shown or the
			// fetched data arrives.
			showThrobber(true);
			_subscriptionsView.Visibility = Visibility.Hidden;

			if (LicenseManager.License.isBusiness())
			{
				showBusinessInfo();
			}
			else
			{
				_businessInfoPanel.Visibility = Visibility.Collapsed;
				_buttonsPanel.Visibility = Visibility.Collapsed;
				// The network fetch runs off the UI thread; requestData sends its UI work back
				// through execInDispatcher.
				Task.Run(() => 
				{
					requestData();
				});
			}
		}

		private void showThrobber(bool show)
		{
			if (show)
			{
				_throbberPanel.Visibility = Visibility.Visible;
				_throbber.Visibility = Visibility.Visible;
			}
			else
			{
				_throbberPanel.Visibility = Visibility.Collapsed;
				_throbber.Visibility = Visibility.Collapsed;
			}
		}

		private void showBusinessInfo()
		{
			_businessInfoPanel.Visibility = Visibility.Visible;
			_buttonsPanel.Visibility = Visibility.Visible;
			_subscriptionsView.Visibility = Visibility.Collapsed;
			string key = LicenseManager.License.GetKey();
			_businessKeyBox.Text = Subscription.formatDisplayKey(key);
			showThrobber(false);
		}

		private void requestData()
		{
            LicenseManager.Account.GetEmail();
			Utils.execInDispatcher(() =>
			{
			});
			// Any exception from the fetch or the merge is only logged, and no UI update follows.
			try
			{
				List<Subscription> subscriptions = LicenseManager.License.getSubscriptionsList();

				JsonData rawList = LicenseManager.License.getAllSubscriptions();
				if (rawList != null && rawList.IsArray)
				{
					// Raw entries are indexed by their uuid string; for duplicate uuids the last
					// entry wins.
					Dictionary<string, JsonData> dictionary = new Dictionary<string, JsonData>();
					for (int i = 0, len = rawList.Count; i < len; ++i)
					{
						JsonData item = rawList.getValue(i);
						string uuid = item.getString("uuid");
						dictionary[uuid] = item;
					}

					// Subscriptions with no matching raw entry keep their own data; when rawList
					// is null or not an array nothing is merged, but the list is still shown.
					foreach (var item in subscriptions)
					{
						string uuid = item.Uuid;
						JsonData details;
						if (dictionary.TryGetValue(uuid, out details))
						{
							item.applyDetails(details);
						}
					}
				}

				// processSubscriptionsList changes controls, so it must run on the dispatcher
				// thread.
				Utils.execInDispatcher(() =>
				{
					processSubscriptionsList(subscriptions);
				});
			}
			catch(Exception e)
			{
				Logging.PTLog("Error occurred when trying to get subscriptions - {0}", e.Message);
			}
		}

		private void processSubscriptionsList(List<Subscription> subscriptions)
		{
			// With an empty list the user goes to the enter-license panel and this panel is
			// removed from ViewsManager.
			if (subscriptions.Count > 0)
			{
				_buttonsPanel.Visibility = Visibility.Visible;
				updateSubscriptions(subscriptions);
				return;
			}

			ViewsManager.switchPanel(LicensePanels.EnterLicensePanel, true);
			ViewsManager.remove(this);
		}

		private void updateSubscriptions(List<Subscription> subscriptions)
		{
			// The width is reset before measuring so it can shrink when the list changes.
			ActionButtonMinWidth = DEFAULT_ACTION_BUTTON_WIDTH;
            _businessInfoPanel.Visibility = Visibility.Collapsed;
			_subscriptionsView.Visibility = Visibility.Visible;
			_subscriptions.Children.Clear();

			// Only the first active subscription gets the "active" section; it is removed from the
			// passed list so it does not appear again under the available ones.
			Subscription activeSubscription = subscriptions.FirstOrDefault(x => x.IsActive);
			var styleTitle = this.FindResource("license.subscriptionsTitles") as Style;
			if (activeSubscription != null)
			{
				var activeTitle = new TextBlock() { Text = Strings.license_activeLicense, Style = styleTitle };
				_subscriptions.Children.Add(activeTitle);

				subscriptions.Remove(activeSubscription);
				_subscriptions.Children.Add(new SubscriptionListItem() { SubscriptionItem = activeSubscription });
			}

			if (subscriptions.Count > 0)
			{
				// Available subscriptions are sorted so the latest final date comes first.
				var orderedSubscriptions = subscriptions.OrderByDescending(x => x.getFinalDate());
				var availableTitle = new TextBlock() { Text = Strings.license_availableLicenses, Style = styleTitle };
				_subscriptions.Children.Add(availableTitle);

				foreach (var subscr in orderedSubscriptions)
				{
					var item = new SubscriptionListItem() { SubscriptionItem = subscr };
					_subscriptions.Children.Add(item);

					// Each item is measured and arranged at once so ButtonColumn.ActualWidth holds
					// a real value, which may raise the shared minimum width. For example, with
					// columns 120, 150 and 140 the width goes 136, then 150, then stays 150.
					item.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
					item.Arrange(new Rect(new Point(0, 0), item.DesiredSize));

					if (ActionButtonMinWidth < item.ButtonColumn.ActualWidth)
					{
						ActionButtonMinWidth = item.ButtonColumn.ActualWidth;
					}
				}
			}

			_subscriptionsView.Visibility = Visibility.Visible;
			showThrobber(false);
		}

		internal void openRenewUrl(string key, string uuid)
        {
			// A null or empty renew URL opens nothing.
			string url = LicenseManager.License.GetRenewUrl(key, uuid);
			if (!string.IsNullOrEmpty(url))
			{
				Utils.openLink(url);
			}
		}

		//-----------------------------------------------

		internal override void panelSwitched()
		{
			base.panelSwitched();
			// When another panel has become current this panel removes itself, unless that panel
			// is the enter-license panel, in which case it stays in ViewsManager.
			if (ViewsManager.CurrentPanel != this)
			{
				//позволим другим окнам дальше работать - лайсенс меня
				if (ViewsManager.CurrentPanelType == LicensePanels.EnterLicensePanel)
				{
					return;
				}

				ViewsManager.remove(this);
			}
		}

		internal void activateLicense(Subscription subsc)
		{
			showThrobber(true);
			// The subscription is passed along so a limit-reached result can retry with its key.
			LicenseManager.applyLicenseUuid((Result r) =>
			{
				activatoinFinished(r, subsc);
			}, subsc.Uuid);
		}

		internal void showError(string error)
		{
			showThrobber(false);
			_errorText.Text = error;
			_errorPanel.Visibility = Visibility.Visible;
		}

		internal void hideError()
		{
			_errorPanel.Visibility = Visibility.Collapsed;
		}

		private void errorOkButtonClick(object sender, RoutedEventArgs e)
		{
			hideError();
		}

		private void activatoinFinished(Result result, Subscription subsc)
		{
			// A limit-reached failure leads to the force-activation dialog; any other failure
			// shows its message.
			if (result.IsFailed())
			{
				if (result.Code == ErrorCodes.PBX_ERR_WEB_PORTAL_LIC_LIMIT_REACHED_CONSUMER)
				{
					processForceActivation(result, subsc);
					return;
				}

				showError(result.Message);
				return;
			}

			// licenseApplied runs for every result that did not fail, but the activated overlay
			// appears only when IsSuccess is true.
			LicenseManager.licenseApplied(result);
			showThrobber(false);

			if (result.IsSuccess())
			{
				LicenseActivatedPanel.show(this.Content as Grid, 500);
			}
		}

		private void processForceActivation(Result result, Subscription subsc)
		{
			showThrobber(true);
			// The hardware id of the device to deactivate is taken from the error JSON before the
			// dialog opens.
			var hwId = LicenseManager.getDeactivationHwId(result.getJson());
			var forceDialog = new ForceActivationQuestionDialog(this.PanelType);
			// A null or false dialog result counts as a refusal and just hides the throbber.
			if (!forceDialog.ShowDialog().GetValueOrDefault())
			{
				showThrobber(false);
				return;
			}

			// The retry passes the key and hardware id and comes back through activatoinFinished,
			// so another limit-reached result asks again.
			LicenseManager.applyLicense((Result r) => { activatoinFinished(r, subsc); }, subsc.Key, hwId);
		}

		private void haveKeyButtonClick(object sender, RoutedEventArgs e)
		{
			ViewsManager.switchPanel(LicensePanels.EnterLicensePanel, false);
		}

		private void buyButtonClick(object sender, RoutedEventArgs e)
		{
			ViewsManager.buyAction(PanelType);
		}

		private void onCloseButtonClick()
		{
			ViewsManager.switchBackToNormal();
		}
	}
}
