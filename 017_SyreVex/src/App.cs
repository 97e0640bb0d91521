using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Microsoft.Win32;
using ToolboxCommon;
using ToolboxCommon.Notifications;

namespace SyreVex
{
	////////////////////////////////////////////////////////////////////////////////////////////
	internal static class EntryPoint
	{
		[STAThread]
		public static void Main(string[] args)
		{
			CEP.init();
			App.run(args);
			CEP.done();
		}
	}

	////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// The notification manager has no window of its own: a toast that waits for its click and the
	/// web pop-up keep this thread's dispatcher running, which stops when the last of them is done
	/// or when the installer turns the manager off.
	/// </summary>
	internal static class App
	{
		private const string TurnOffEventName = @"Global\ElratixToolbox_ContosoNotificationManagerTurnOffEvent";

		private static Dispatcher _dispatcher;
		private static int _pending;

		internal static void run(string[] args)
		{
			_dispatcher = Dispatcher.CurrentDispatcher;
			handleArgs(args);
			if (_pending > 0) {
				var turnOff = new EventWaitHandle(false, EventResetMode.ManualReset, TurnOffEventName);
				ThreadPool.RegisterWaitForSingleObject(turnOff, (s, t) => _dispatcher.BeginInvokeShutdown(DispatcherPriority.Normal), null, Timeout.Infinite, true);
				Dispatcher.Run();
			}
		}

		internal static void handleArgs(string[] args)
		{
			var arg = args.FirstOrDefault();
			Logging.LOGEXT($"Notification manager started with: {string.Join(" ", args)}");
			switch (arg) {
				case NotificationDefines.CmdLineArgs.FromReg:
					NotificationsManager.showNotificationFromRegistry(args.ElementAtOrDefault(1));
					break;
				case NotificationDefines.CmdLineArgs.TurnOff:
					if (EventWaitHandle.TryOpenExisting(TurnOffEventName, out EventWaitHandle turnOff)) {
						turnOff.Set();
						turnOff.Close();
					}
					break;
				case NotificationDefines.CmdLineArgs.CheckIPN:
				case NotificationDefines.CmdLineArgs.CheckIPNForced:
					IPNManager.checkIpn(arg == NotificationDefines.CmdLineArgs.CheckIPNForced);
					break;
				default:
					// The activation of a toast comes as the protocol URI alone.
					if (Uri.TryCreate(arg, UriKind.Absolute, out Uri uri) && !uri.IsFile)
						NotificationsManager.hadleProtocolAction(arg);
					break;
			}
		}

		/// <summary>
		/// Keeps the process for a toast or pop-up until the matching release.
		/// </summary>
		internal static void hold()
		{
			Interlocked.Increment(ref _pending);
		}

		internal static void release()
		{
			if (Interlocked.Decrement(ref _pending) == 0)
				_dispatcher?.BeginInvokeShutdown(DispatcherPriority.Normal);
		}

		/// <summary>
		/// Dates are stored and received as UTC text (Defines.DATE_FORMAT); the result is local time,
		/// to compare with DateTime.Now.
		/// </summary>
		internal static bool parseDate(string str, out DateTime date)
		{
			return DateTime.TryParse(str, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out date);
		}

		internal static string dateToString(DateTime date)
		{
			return date.ToUniversalTime().ToString(Defines.DATE_FORMAT, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// HKCU values; a missing key or value, or one of another type, gives the default.
		/// </summary>
		internal static object getRegValue(string name, string path)
		{
			try {
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path)) {
					return key?.GetValue(name);
				}
			} catch (Exception e) {
				Logging.LOG($"Failed to read {path}\\{name}: {e}");
			}
			return null;
		}

		internal static string getRegString(string name, string def, string path)
		{
			return getRegValue(name, path) as string ?? def;
		}

		internal static int getRegInt(string name, int def, string path)
		{
			return getRegValue(name, path) is int val ? val : def;
		}
	}
}
