using System;
using System.Windows.Threading;
using ToolboxCommon.Notifications;

namespace Agent.ToolSupport
{
	/// <summary>
	/// A notification that waits for its date: when the date comes (checked every hour, so dates
	/// months away work), OnTimeToSendNotifActivated is raised and the owner decides to show it.
	/// </summary>
	internal class NotificationScheduler : Notification
	{
		private static readonly TimeSpan CHECK_INTERVAL = TimeSpan.FromHours(1);
		private readonly DispatcherTimer _timer = new DispatcherTimer();
		private readonly DateTime _date;

		internal event Action OnTimeToSendNotifActivated;

		internal NotificationScheduler(DateTime date) : base(ToolboxCommon.Properties.Strings.tbCaption)
		{
			_date = date;
			_timer.Tick += (s, e) => check();
		}

		internal void Start()
		{
			_timer.Interval = TimeSpan.FromSeconds(1);
			_timer.Start();
		}

		internal void SwitchOffScheduler()
		{
			_timer.Stop();
		}

		private void check()
		{
			_timer.Interval = CHECK_INTERVAL;
			if (DateTime.Now < _date)
				return;
			_timer.Stop();
			OnTimeToSendNotifActivated?.Invoke();
		}
	}
}
