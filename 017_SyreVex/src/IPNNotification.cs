/*
 * Builds an IPN notification from a server dictionary, decides when it may be shown, and keeps its
 * lifecycle state in the registry. create picks the custom or system subclass, and the constructor
 * copies text fields and an optional start/end interval. checkShowConditions and
 * checkAddConditions test that interval against local time. Showing records the notification with
 * IPNManager and raises its stored state to Shown through updateStoredState, which never lowers a
 * rank.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Win32;
using System.Web.Script.Serialization;
using ToolboxCommon.Communication;
using ToolboxCommon.Notifications;
using ToolboxCommon;

namespace SyreVex
{
	internal partial class IPNNotification : NotificationBase
	{
		internal enum NotificationTypes {
			Default, System, Custom
		}

		internal bool ForcedShow { get; set; } = false;

		internal DateTime? StartTime { get; private set; } = null;
		internal DateTime? EndTime { get; private set; } = null;
		internal int RemindPeriod { get; private set; } = -1;

		internal virtual NotificationTypes NotificationType {
			get { return NotificationTypes.Default; }
		}

		public override bool HasUserActions {
			get { return true; }
		}

		internal long Id { get; private set; } = -1;

		internal IpnInfoValuesPacket IpnInfoValues { get; }

		internal static IPNNotification create(IDictionary<string, object> ipn, IpnInfoValuesPacket ipnProps)
		{
			// Only type 2 selects the custom window; any other number, such as 5, gets the system
			// toast.
			int notifType = ipn.get("notification_type", (int)NotificationTypes.Default);
			if (notifType == 2)
				return new IPNCustomNotification(ipn, ipnProps);
			// otherwise (for notifType == 0 or == 1) - use default IPN notification
			return new IPNSystemNotification(ipn, ipnProps);
		}

		private IDictionary<string, object> _ipnData = new Dictionary<string, object>();

		protected IPNNotification(IDictionary<string, object> ipn, IpnInfoValuesPacket ipnProps)
		{
			_ipnData = ipn;
			this.IpnInfoValues = ipnProps;
			this.Id = ipn.get("id", 0L);
			this.AppName = ipnProps.AppName;
			this.AppID = ipnProps.AppId;
			this.LogoImagePath = ipnProps.IconPath;
			this.Title = ipn.get("title", (string)null);
			this.Subtitle = ipn.get("message_line1", (string)null);
			this.InformativeText = ipn.get("message_line2", (string)null);

			// interval[0] is the start and interval[1] the end; an entry that fails App.parseDate
			// leaves that bound null, meaning unlimited.
			var interval = ipn.get("interval", (object[])null);
			if (interval != null && interval.Length != 0) {
				DateTime date;
				if (App.parseDate($"{interval[0]}", out date))
					StartTime = date;
				if (interval.Length > 1 && App.parseDate($"{interval[1]}", out date))
					EndTime = date;
			}

			this.RemindPeriod = ipn.get("remind_period", -1);
		}

		internal override bool checkShowConditions()
		{
			if (this.EndTime.HasValue) {
				if (this.EndTime.Value < DateTime.Now) {
					return false;
				}
			}
			if (this.StartTime.HasValue) {
				if (this.StartTime.Value > DateTime.Now) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Uses the same date checks as checkShowConditions, but a notification that has not
		/// started yet also reports its StartTime as recheckDate; an expired one leaves it null,
		/// since it can never qualify.
		/// </summary>
		internal bool checkAddConditions(out DateTime? recheckDate)
		{
			recheckDate = null;

			if (this.EndTime.HasValue) {
				if (this.EndTime.Value < DateTime.Now) {
					return false;
				}
			}

			if (this.StartTime.HasValue) {
				if (this.StartTime.Value > DateTime.Now) {
					recheckDate = this.StartTime.Value;
					return false;
				}
			}

			return true;
		}



		internal virtual bool canShow() 
		{
			return getStoredState().State == States.None;
		}

		public override void show()
		{
			base.show();
			IPNManager.notificationShown(this);
			updateStoredState(States.Shown);
		}

		/// <summary>
		/// An Id of 0 or less never reads the registry, so its state is always a fresh None and
		/// canShow stays true.
		/// </summary>
		internal StoredState getStoredState()
		{
			var state = new StoredState();
			if (this.Id > 0) {
				var stateStr = App.getRegString(this.Id.ToString(), null, NotificationDefines.IpnRegPath);
				if (!string.IsNullOrEmpty(stateStr)) {
					state.parse(stateStr);
				}
			}
			return state;
		}

		internal void updateStoredState(States newState)
		{
			var state = getStoredState();
			// Example: with Closed (2) stored, a new Shown (1) is ignored and a new Action (4) is
			// written.
			if (newState >= state.State) {
				storeState(this.Id, newState);
			}
		}

		internal static void storeState(long id, States state)
		{
			// Stored under the notification id as value name, with StoredState's JSON as data;
			// failures are only logged.
			var newState = new StoredState { State = state, LastStateChanged = DateTime.Now };
			try {
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(NotificationDefines.IpnRegPath)) {
					key.SetValue(id.ToString(), newState.ToString());
				}
			} catch (Exception e) {
				Logging.LOG($"Failed to store new notification state: {e}");
			}
		}
		
	}
}
