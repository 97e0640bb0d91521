/*
 * Models IPN notifications as toasts: a stored state record for each notification, a system
 * variant whose clicks go to IPNManager through IPNAction, and a base class that can be rebuilt
 * from registry JSON. NotificationsManager.showNotification asks checkShowConditions and then
 * calls show, which hands the notification to a Win10Notification. Actions are stored as
 * dictionaries with short keys so they survive serialization, and a protocol activation URI is
 * reduced back to an action string for Win10Notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using Microsoft.Win32;
using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.Notifications;

namespace SyreVex
{
	////////////////////////////////////////////////////////////////////////////////////////////////////
	internal partial class IPNNotification : NotificationBase
	{
		/// <summary>
		/// Declaration order is a rank: updateStoredState only writes a state at least as high as
		/// the stored one, so a later Shown never overwrites a close or an action.
		/// </summary>
		internal enum States {
			None, Shown, Closed, ClosedDoNotShowAgain, Action
		}

		internal class StoredState {
			internal States State { get; set; }
			internal DateTime LastStateChanged { get; set; } = DateTime.Now;

			internal StoredState() { }
			internal StoredState(string str) : this() {
				this.parse(str);
			}

			/// <summary>
			/// A missing state key gives 0 (None), and a missing or unparsable date keeps the
			/// construction time; any error is only logged.
			/// </summary>
			internal void parse(string str) {
				try {
					var dic = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(str);
					State = (States)dic.get("state", 0);
					if (App.parseDate(dic.get("changed", ""), out DateTime date)) {
						LastStateChanged = date;
					}
				}
				catch (Exception e) {
					Logging.LOG($"Failed to read notification state from string '{str}': {e}");
				}
			}

			public override string ToString() {
				var dic = new { state = (int)this.State, changed = App.dateToString(this.LastStateChanged) };
				return new JavaScriptSerializer().Serialize(dic);
			}
		}
	}


	////////////////////////////////////////////////////////////////////////////////////////////
	internal class IPNSystemNotification : IPNNotification
	{
		internal override NotificationTypes NotificationType {
			get { return NotificationTypes.System; }
		}

		/// <summary>
		/// The body action always uses the url field, which may be null; a button action is added
		/// only for a non-empty custom_button_name, and the last argument tells IPNManager which of
		/// the two was clicked.
		/// </summary>
		internal IPNSystemNotification(IDictionary<string, object> ipn, IpnInfoValuesPacket ipnProps)
			: base(ipn, ipnProps)
		{
			var url = ipn.get("url", (string)null);
			this.ToastAction = new IPNAction(this.Id, url, false);

			var customBtnName = ipn.get("custom_button_name", (string)null);
			if (!string.IsNullOrEmpty(customBtnName))
			{
				this.ActionButtonTitle = customBtnName;
				url = ipn.get("custom_button_url", (string)null);
				this.ButtonAction = new IPNAction(this.Id, url, true);
			}
		}
		
	}

	////////////////////////////////////////////////////////////////////////////////////////////
	public class IPNAction : BaseButtonAction
	{
		string _url;
		bool _isButtonAction;
		long _ownerId = -1;

		public IPNAction()
		{
		}

		public IPNAction(long ownerId, string url, bool isButtonAction)
		{
			_ownerId = ownerId;
			_url = url;
			_isButtonAction = isButtonAction;
		}

		public override void execute()
		{
			IPNManager.processNotificationClick(_ownerId, _url, _isButtonAction);
		}

		/// <summary>
		/// Writes oid, url and btn (1 or 0), the same keys deserialize reads back, with oid falling
		/// back to -1 when absent.
		/// </summary>
		public override IDictionary<string, object> serialize()
		{
			var dic = base.serialize();
			dic.@set("oid", _ownerId);
			dic.@set("url", _url);
			dic.@set("btn", _isButtonAction ? 1 : 0);
			return dic;
		}

		public override void deserialize(IDictionary<string, object> vals)
		{
			base.deserialize(vals);
			_ownerId = vals.get("oid", (long)-1);
			_url = vals.get("url", (string)null);
			_isButtonAction = vals.get("btn", 0) == 1;
		}
	}

	////////////////////////////////////////////////////////////////////////////////////////////
	internal class NotificationsManager
	{
		internal static void showNotification(NotificationBase info)
		{
			if (!info.checkShowConditions())
				return;

			info.show();
		}

		/// <summary>
		/// Unless DbgKeepNotify is non-zero the entry is deleted as it is read, so a stored key
		/// normally shows once.
		/// </summary>
		internal static void showNotificationFromRegistry(string key)
		{
			var notif = NotificationBase.fromRegistry(key, KeepNotifiesInRegistry);
			if (notif != null) {
				NotificationsManager.showNotification(notif);
			}
		}

		internal static void hadleProtocolAction(string protocolString)
		{
			try {
				var uri = new Uri(protocolString);
				var query = uri.Query;
				var idx = query.IndexOf('=');
				if (idx < 0) 
					return;
				var actionStr = query.Substring(idx + 1);
				Win10Notification.handleActionString(actionStr);
			} catch (Exception e) {
				Logging.LOG($"Failed to process protocol action string {protocolString}: {e}");
			}
		}

		internal static bool KeepNotifiesInRegistry {
			get { return App.getRegInt("DbgKeepNotify", 0, NotificationDefines.RegistryPath) != 0; }
		}

		/// <summary>
		/// Disabled only when the Explorer value exists and parses to 0; a missing value or text
		/// such as off gives true.
		/// </summary>
		internal static bool IsNotificationsEnabled {
			get {
				var regValue = App.getRegValue("EnableBalloonTips", "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Advanced");
				return !(regValue != null && int.TryParse($"{regValue}", out int val) && val == 0);
			}
		}
	}

	////////////////////////////////////////////////////////////////////////////////////////////
	internal class NotificationBase : Notification
	{
		/// <summary>
		/// The subkey is deleted even when it held no value, and the false argument suppresses the
		/// missing-key error; null comes back for an empty name, a missing or unreadable entry, or
		/// a registry error.
		/// </summary>
		internal static NotificationBase fromRegistry(string keyName, bool keepKeyInRegistry = false)
		{
			if (String.IsNullOrEmpty(keyName))
				return null;
			try {
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(NotificationDefines.RegistryPath)) {
					if (key != null) {
						NotificationBase info = null;
						using (RegistryKey nKey = key.OpenSubKey(keyName)) {
							if (nKey != null) {
								var val = nKey.GetValue("Notification") as string;
								info = deserialize(val);
							}
						}
						if (!keepKeyInRegistry)
							key.DeleteSubKey(keyName, false);
						return info;
					}
				}
			} catch (Exception e) {
				Logging.LOG($"Can't restore NotificationInfo from registry: {e}");
			}
			return null;
		}

		/// <summary>
		/// Reverses the short-key JSON layout; any exception yields null rather than a partly
		/// filled object.
		/// </summary>
		internal static NotificationBase deserialize(string str)
		{
			try {
				JavaScriptSerializer ser = new JavaScriptSerializer();
				var dic = ser.DeserializeObject(str) as IDictionary<string, object>;
				var info = new NotificationBase{
					AppID = dic.get("id", (string)null),
					Argument = dic.get("a", (string)null),
					AppName = dic.get("an", (string)null),
					Title = dic.get("t", (string)null),
					Subtitle = dic.get("s", (string)null),
					InformativeText = dic.get("i", (string)null),
					ActionButtonTitle = dic.get("abt", (string)null),
					OtherButtonTitle = dic.get("obt", (string)null),
					ContentImagePath = dic.get("ci", (string)null),
					LogoImagePath = dic.get("lip", (string)null),
					ButtonAction = BaseButtonAction.fromDictionary(dic.get("aba", (Dictionary<string, object>)null)),
					OtherButtonAction = BaseButtonAction.fromDictionary(dic.get("oba", (Dictionary<string, object>)null)),
					ToastAction = BaseButtonAction.fromDictionary(dic.get("ta", (Dictionary<string, object>)null)),
					Sound = soundFromString(dic.get("sd", (string)null)),
					Group = dic.get("g", (string)null),
					Tag = dic.get("tag", (string)null),
				};
				return info;
			} catch { }
			return null;
		}

		private static Audio soundFromString(string str)
		{
			// TryParse fails on null or an unknown name, and both fall back to Audio.Default.
			if (Enum.TryParse(str, out Audio audio)) {
				return audio;
			} else {
				return Audio.Default;
			}
		}

		internal virtual bool checkShowConditions()
		{
			return true;
		}

		public override void show()
		{
			var toast = new Win10Notification(this);
			toast.show();
		}
	}

}
