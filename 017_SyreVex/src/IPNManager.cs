using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using ToolboxCommon;
using ToolboxCommon.Communication;

namespace SyreVex
{
	////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// In-product notifications: the agent says whether they may be shown and gives the toolbox's
	/// name, AppID and icon; the list comes from Links.IpnListUrl. Shows, clicks and the check's
	/// result go back to the agent.
	/// </summary>
	internal static class IPNManager
	{
		internal enum ReportStatuses {
			Shown, Body, ActionButton
		}

		const int DownloadTimeoutMs = 30000;

		private static readonly Client _agent = new Client(new ToolIdentity(typeof(IPNManager).Assembly.GetName().Name));

		/// <summary>
		/// Shows the first notification of the list that may be shown now, forced or not yet shown,
		/// and tells the agent how many were received and when a later one starts.
		/// </summary>
		internal static void checkIpn(bool forced)
		{
			var ipnProps = _agent.sendCommand(new GetIpnInfoPacket(GetIpnInfoPacket.RequestValues.ALL)) as IpnInfoValuesPacket;
			if (ipnProps == null || !(forced || ipnProps.CanShowIpn)) {
				Logging.LOG($"IPN check skipped: agent answered {ipnProps != null}, can show {ipnProps?.CanShowIpn}");
				return;
			}

			var report = new UpdateIpnInfoPacket { Details = UpdateIpnInfoPacket.InfoDetails.IpnReceived };
			try {
				string json;
				using (var client = new ToolboxWebClient(DownloadTimeoutMs)) {
					json = client.DownloadString(Links.IpnListUrl);
				}
				var ipns = ((object[])new JavaScriptSerializer().DeserializeObject(json)).OfType<IDictionary<string, object>>().ToList();
				report.Count = ipns.Count;

				DateTime? recheck = null;
				bool shown = false;
				foreach (var ipn in ipns) {
					var notif = IPNNotification.create(ipn, ipnProps);
					notif.ForcedShow = forced;
					if (!notif.checkAddConditions(out DateTime? startDate)) {
						if (startDate.HasValue && (!recheck.HasValue || startDate < recheck))
							recheck = startDate;
						continue;
					}
					if (!shown && (notif.ForcedShow || notif.canShow())) {
						NotificationsManager.showNotification(notif);
						shown = true;
					}
				}
				if (recheck.HasValue)
					report.NeedRecheck = recheck.Value.ToUniversalTime();
			}
			catch (Exception e) {
				Logging.LOG($"IPN check failed: {e}");
				report.Details |= UpdateIpnInfoPacket.InfoDetails.SwpError;
				report.Count = -1;
				report.Error = e.Message;
			}
			_agent.sendCommand(report);
		}

		internal static void notificationShown(IPNNotification notif)
		{
			sendCEP(notif, "IPNShown", new[] { "Type", notif.NotificationType.ToString() });
			sendIpnReportStatus(notif.Id, ReportStatuses.Shown);
		}

		/// <summary>
		/// A toast click: the link opens, the click is reported and the state becomes Action.
		/// </summary>
		internal static void processNotificationClick(long id, string url, bool isButton)
		{
			sendIpnReportStatus(id, isButton ? ReportStatuses.ActionButton : ReportStatuses.Body);
			IPNNotification.storeState(id, IPNNotification.States.Action);
			if (!string.IsNullOrEmpty(url))
				Utils.openLink(url);
			CEP.log("IPNClicked", new CEPDictionary { { "Id", id }, { "Source", isButton ? "Button" : "Body" } });
		}

		/// <summary>
		/// The options are name and value pairs.
		/// </summary>
		internal static void sendCEP(IPNNotification notif, string action, string[] options)
		{
			var dic = new CEPDictionary { { "Id", notif.Id } };
			for (int i = 0; i + 1 < options.Length; i += 2)
				dic[options[i]] = options[i + 1];
			CEP.log(action, dic);
		}

		internal static void sendIpnReportStatus(long id, ReportStatuses status)
		{
			Logging.LOGEXT($"IPN {id}: {status}");
			_agent.sendCommand(new UpdateIpnInfoPacket {
				Details = status == ReportStatuses.Shown ? UpdateIpnInfoPacket.InfoDetails.IpnShown : UpdateIpnInfoPacket.InfoDetails.IpnClicked,
				Id = id,
			});
		}

		internal static void sendIpnCommand(IpnActionsPacket packet)
		{
			_agent.sendCommand(packet);
		}
	}
}
