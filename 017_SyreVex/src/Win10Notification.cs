using System;
using System.Collections.Generic;
using System.Threading;
using System.Web.Script.Serialization;
using ToolboxCommon;
using ToolboxCommon.Notifications;
using Toast = WinRTWrappers.Notification;

namespace SyreVex
{
	////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Shows a notification as a Windows 10 toast (020's WinRTWrappers.Notification) and runs the
	/// action of the part that is clicked.
	/// </summary>
	internal class Win10Notification
	{
		private readonly NotificationBase _info;
		private int _done;

		internal Toast Toast { get; }

		internal Win10Notification(NotificationBase info)
		{
			_info = info;
			Toast = new Toast {
				AppName = info.AppName,
				Title = info.Title,
				Subtitle = info.Subtitle,
				InformativeText = info.InformativeText,
				ActionButtonTitle = info.ActionButtonTitle,
				OtherButtonTitle = info.OtherButtonTitle,
				ContentImagePath = info.ContentImagePath,
				LogoImagePath = info.LogoImagePath,
				// The two Audio enums order their members differently: they meet by name.
				Sound = (Toast.Audio)Enum.Parse(typeof(Toast.Audio), info.Sound.ToString()),
			};
		}

		internal void show()
		{
			if (!NotificationsManager.IsNotificationsEnabled) {
				Logging.LOG($"Notifications are turned off, not shown: {_info.Title}");
				return;
			}
			Toast.Clicked += onClicked;
			Toast.Dismissed += s => finish();
			App.hold();
			Toast.Show();
		}

		internal void onClicked(object sender, Toast.ClickType clickType)
		{
			var action = clickType == Toast.ClickType.ActionButton ? _info.ButtonAction
				: clickType == Toast.ClickType.OtherButton ? _info.OtherButtonAction : _info.ToastAction;
			action?.execute();
			finish();
		}

		private void finish()
		{
			if (Interlocked.Exchange(ref _done, 1) == 0)
				App.release();
		}

		/// <summary>
		/// The action string is a button action as its serialize() writes it, in JSON, escaped for
		/// the URI.
		/// </summary>
		internal static void handleActionString(string actionStr)
		{
			var vals = new JavaScriptSerializer().DeserializeObject(Uri.UnescapeDataString(actionStr)) as IDictionary<string, object>;
			BaseButtonAction.fromDictionary(vals).execute();
		}
	}
}
