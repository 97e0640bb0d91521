/*
 * Estimates the time left in a conversion from the elapsed time and the percent done, and runs a
 * WPF DispatcherTimer that counts seconds since the last estimate. The timer starts on the first
 * setEstimate call with a nonzero value, and each such call resets the count.
 */
using System;
using System.Windows.Threading;
using ToolboxCommon;

namespace ConvertCommon
{
	public class EstimateTime
	{
		private DispatcherTimer EstTimer;
		private DateTime StartConvertingTime { get; set; }
		private TimeSpan RemainTime { get; set; }

        public Action OnFinishEvent { get; set; }

		private int tick = 0;
		
		public EstimateTime(DateTime startConvertingTime)
		{
			StartConvertingTime = startConvertingTime;
			EstTimer = new DispatcherTimer();
			EstTimer.Interval = TimeSpan.FromSeconds( 1 );
			// Ticks every second while 12 seconds or fewer remain, otherwise every 3 seconds. For
			// example, RemainTime 60 and tick 0 give dif 60, so the interval becomes 3 and tick
			// becomes 3.
			EstTimer.Tick += (s, e) => {
				TimeSpan dif = TimeSpan.FromSeconds(RemainTime.TotalSeconds - tick);
				if (dif.TotalSeconds <= 12 )
				{
					EstTimer.Interval = TimeSpan.FromSeconds( 1 );
					tick++;
				}
				else
				{
					EstTimer.Interval = TimeSpan.FromSeconds( 3 );
					tick += 3;
				}
			};
		}

		public void Stop()
		{
			EstTimer?.Stop();
		}

		public void setEstimate(int progressValue)
		{
			// Linear estimate: 30 s elapsed at 25 percent gives 30 * 75 / 25 = 90 s left. A
			// progressValue of 0 gives no estimate yet.
			if (progressValue == 0)
				return;
			RemainTime = TimeSpan.FromSeconds( (DateTime.Now - StartConvertingTime).TotalSeconds * (100 - progressValue) / progressValue );
			// Each new estimate restarts the count from zero, and calling Start on a timer that is
			// already running just keeps it running.
			tick = 0;
			EstTimer.Start();
		}

		public string getTimeLeft()
		{
			return Utils.getTimeLeftString(RemainTime);
		}
	}
}
