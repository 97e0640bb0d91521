using System;
using System.Collections.Generic;
using ToolboxCommon;
using ToolboxCommon.Communication;

namespace SyreVex
{
	////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// An IPN shown as a web page in the WebViewWindow pop-up.
	/// </summary>
	internal class IPNCustomNotification : IPNNotification
	{
		internal override NotificationTypes NotificationType {
			get { return NotificationTypes.Custom; }
		}

		internal string Url { get; }
		internal int Width { get; }
		internal int Height { get; }

		/// <summary>
		/// A pop-up with a remind period comes back; only such a one offers "Don't show again".
		/// </summary>
		internal bool IsRepeatable {
			get { return this.RemindPeriod > 0; }
		}

		internal IPNCustomNotification(IDictionary<string, object> ipn, IpnInfoValuesPacket ipnProps)
			: base(ipn, ipnProps)
		{
			this.Url = ipn.get("url", (string)null);
			this.Width = ipn.get("width", 400);
			this.Height = ipn.get("height", 300);
		}

		/// <summary>
		/// A repeatable pop-up that was shown or closed shows again remind_period days later.
		/// </summary>
		internal override bool canShow()
		{
			var state = getStoredState();
			return state.State == States.None
				|| this.IsRepeatable && state.State <= States.Closed && state.LastStateChanged.AddDays(this.RemindPeriod) <= DateTime.Now;
		}

		public override void show()
		{
			var window = new WebViewWindow();
			App.hold();
			window.Closed += (s, e) => App.release();
			window.showNotification(this);
			IPNManager.notificationShown(this);
			updateStoredState(States.Shown);
		}
	}
}
