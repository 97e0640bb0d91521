/*
 * Runs a repeating work-then-break cycle with three dispatcher timers that share static state.
 * WorkTrackingTimer ticks every second, reports the seconds left, optionally treats a long idle
 * spell as a break, and raises OnWorkDurationOver once EndWorkTime has passed. ResetCountTimer
 * zeroes the daily break count at the next local midnight. WorkScheduleTimer waits for the next
 * scheduled start and then resumes tracking. When the work schedule is on and the clock leaves it,
 * tracking is switched off and the schedule timer is armed in its place. EndWorkTime is kept in
 * UTC, while the schedule checks use local time.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Win32;
using ToolboxCommon;
using static ToolboxCommon.Pluralize;
using static ToolboxCommon.StringSubsitution;

namespace BreakTime
{
    public static class Scheduler
    {
        public static DispatcherTimer WorkTrackingTimer = new DispatcherTimer();
        public static DispatcherTimer ResetCountTimer = new DispatcherTimer();
        public static DispatcherTimer WorkScheduleTimer = new DispatcherTimer();
        public static DateTime LastActivityDate;
        public static DateTime EndWorkTime;
        /// <summary>
        /// Set to false once an idle spell has been counted as a break, and back to true on the
        /// next input. While it is false, the end of the work period is not signalled.
        /// </summary>
        private static bool _active         = true;
        /// <summary>
        /// Makes OnUserIdleEqualToBreakDuration fire only once per idle spell.
        /// </summary>
        private static bool _idleBreakTimeCounted = false;

        public static event Action<int> OnTimerTicked;
        public static event Action OnWorkDurationOver;
        public static event Action OnReActivateUser;
        public static event Action OnUserIdleEqualToBreakDuration;
        public static event Action<DateTime?> OnRestartWorkTimer;
        public static event Action<DateTime> OnNextBreakTimeChanged;
        public static event Action OnWorkHoursFinished;
        public static event Action OnWorkHoursResumed;

        public static bool IsOutsideSchedule   => IsOutsideOfSchedule(DateTime.Now);
        /// <summary>
        /// Returns DateTime.MinValue when no selected day falls in the next eight days.
        /// </summary>
        public static DateTime NextTrackingDate => GetNextTrackingDate().GetValueOrDefault();
        /// <summary>
        /// Seconds remaining until EndWorkTime; it goes negative once the period is over.
        /// </summary>
        public static int SecondsUntilEndWork =>(int)(EndWorkTime- DateTime.UtcNow).TotalSeconds;

        /// <summary>
        /// Attaches each handler once. Tracking is not started here; when the app starts outside
        /// the schedule, only the wait for the next start is armed.
        /// </summary>
        static Scheduler()
        {
            WorkTrackingTimer.Tick  += WorkTrackingTimer_Tick;
            ResetCountTimer.Tick    += ResetCountTimer_Tick;
            WorkScheduleTimer.Tick  += ReturnToWorkSchedule_Event;

            if (IsOutsideSchedule&&App.Prefs.UseWorkSchedule)
                startNextWorkSchedule();
        }
        /// <summary>
        /// The interval is the local start time minus local now. With no upcoming selected day, the
        /// timer is left as it was.
        /// </summary>
        public static void startNextWorkSchedule()
        {
            var trackDate = GetNextTrackingDate();
            if (trackDate == null) return;

            WorkScheduleTimer.Interval = (DateTime)trackDate- DateTime.Now;
            WorkScheduleTimer.Start();
        }
        /// <summary>
        /// This runs at the start time. GetNextTrackingDate needs a start strictly later than now,
        /// so the rearm picks the next scheduled day rather than today.
        /// </summary>
        private static void ReturnToWorkSchedule_Event(object sender, EventArgs e)
        {
            startWorkTracking();
            OnWorkHoursResumed?.Invoke();
            WorkScheduleTimer.Stop();
            startNextWorkSchedule();
        }
        /// <summary>
        /// Does nothing outside the schedule when the schedule is in use. Otherwise it sets
        /// EndWorkTime to now plus the work minutes (a nonzero test value takes priority) through
        /// updateDate, so listeners hear the new end. For example, 50 minutes at 10:00 UTC gives
        /// 10:50 UTC.
        /// </summary>
        public static void startWorkTracking()
        {
            if (App.Prefs.UseWorkSchedule&&IsOutsideSchedule)
                return;

            WorkTrackingTimer.Stop();
            WorkTrackingTimer.Interval = TimeSpan.FromSeconds(1);            
            int totalMinutes = App.Prefs.TestWorkDuration==0?(int)App.Prefs.WorkDuration: App.Prefs.TestWorkDuration;
            var utcNow =  DateTime.UtcNow;
                EndWorkTime =  utcNow.AddMinutes(totalMinutes);
            
            updateDate(EndWorkTime);            
            WorkTrackingTimer.Start();

            ResetCountTimer.Stop();
            // The interval runs to local midnight, converted to UTC. At 22:30 local it is 1 h 30
            // min.
            ResetCountTimer.Interval = DateTime.Today.AddHours(24).ToUniversalTime() - DateTime.UtcNow;
            ResetCountTimer.Start();
        }

        /// <summary>
        /// The count is read before it is zeroed so the old total can be logged. The timer is then
        /// rearmed for the following midnight.
        /// </summary>
        private static void ResetCountTimer_Tick(object sender, EventArgs e)
        {
            int totalBreaks = App.Prefs.BreakCount;
            App.Prefs.BreakCount = 0;

            ResetCountTimer.Stop();
            ResetCountTimer.Interval = DateTime.Today.AddHours(24).ToUniversalTime() - DateTime.UtcNow;
            ResetCountTimer.Start();

            CEP.log(CEP.BreakTime.ACTION_BREAKS_COLLECTED, new CEPDictionary { { "Total", totalBreaks } });
        }

        /// <summary>
        /// Leaving the schedule stops both tracking timers, arms the wait for the next start and
        /// skips the work check for this tick.
        /// </summary>
        private static void WorkTrackingTimer_Tick(object sender, EventArgs e)
        {
            if (App.Prefs.UseWorkSchedule)
            {
                var scheduleBreak = IsOutsideSchedule;
                if (scheduleBreak)
                {
                    switchOffWorkTracking();
                    startNextWorkSchedule();
                    OnWorkHoursFinished?.Invoke();
                    return;
                }
            }
            else WorkScheduleTimer.Stop();

            RunWorkTimeChecking();
        }

        private static void RunWorkTimeChecking()
        {
            // In minutes; compared below against idle seconds, so 5 minutes means 300 seconds.
            int testDuration = App.Prefs.TestBreakDuration==0 ? (int)App.Prefs.BreakDuration : App.Prefs.TestBreakDuration;

            OnTimerTicked?.Invoke(SecondsUntilEndWork);

            if (App.Prefs.IsIdleFromWork)
            {
                // Input within the last second after a counted idle break resumes the user and
                // clears the counted flag.
                if (ActivityDetection.LastMouseOrKeyboardActivitySeconds() <= 1 && !_active)//user is not idle and his activity is below 1 s so he is running
                {
                    _active = true;
                    OnReActivateUser?.Invoke();
                    _idleBreakTimeCounted = false;
                    return;
                }
                // An idle spell at least as long as a break counts as a completed break, once, and
                // marks the user inactive.
                if (ActivityDetection.LastMouseOrKeyboardActivitySeconds() >= testDuration*60 && _active && !_idleBreakTimeCounted)//user is idle and his activity is longer than the break duration so he took a break all the work time since he stopped running
                {
                    _idleBreakTimeCounted = true;
                    OnUserIdleEqualToBreakDuration?.Invoke();
                    _active               = false;
                    BreakNotifications.ShowBreakCompleted(true);
                    return;
                }
            }

            // Only fires while the user is active, so an idle user gets no work-over signal until
            // input resumes.
            if (DateTime.UtcNow>=EndWorkTime && _active)
            {                
                _idleBreakTimeCounted = false;
                // Stopped first: a break passed over by do-not-disturb starts the timer again.
                WorkTrackingTimer.Stop();
                OnWorkDurationOver?.Invoke();
            }
        }

        private static DateTime? GetNextTrackingDate()
        {
            // Checks today and the seven following days; a start already past today is skipped, so
            // the same weekday next week is still found.
            for (int dayOffset = 0; dayOffset<=7; dayOffset++)
            {
                DateTime trackingDate = DateTime.UtcNow;

                // The weekday index wraps modulo 7: Saturday (6) plus 2 days gives 1, Monday.
                SelectedDaysInWeek selectedWeekDay = TimeDayHelper.GetSelectedDayOfWeek((DayOfWeek)(((int)DateTime.Today.DayOfWeek+dayOffset)%7));// Convert DayOfWeek to ScheduleIndex

                TimeDayHelper.ParseTime(App.Prefs.SelectedFromTime, out var tsFromTime);// Convert time to timeSpan

                // Each candidate is local midnight of that day plus the configured start time.
                trackingDate = DateTime.Today.AddDays(dayOffset).AddTicks(tsFromTime.Ticks); // Add the previous time without the days

                if (App.Prefs.DaysSelected.HasFlag(selectedWeekDay)&&DateTime.Now<trackingDate)
                    return trackingDate;
            }
            return null;
        }
        /// <summary>
        /// With no days selected the user is never outside the schedule. The day comes from
        /// DateTime.Today, but the time comes from the argument.
        /// </summary>
        private static bool IsOutsideOfSchedule(DateTime today)
        {
            if (App.Prefs.DaysSelected==0)
                return false;

            SelectedDaysInWeek selectedDay = TimeDayHelper.GetSelectedDayOfWeek(DateTime.Today.DayOfWeek);

            if (App.Prefs.DaysSelected.HasFlag(selectedDay))
            {
                TimeDayHelper.ParseTime(App.Prefs.SelectedToTime, out var tsToTime);
                TimeDayHelper.ParseTime(App.Prefs.SelectedFromTime, out var tsFromTime);

                // Both bounds are exclusive. With 09:00–17:00, exactly 09:00:00 counts as outside
                // and 12:00 as inside.
                return !(today.TimeOfDay > tsFromTime && today.TimeOfDay<tsToTime);
            }
            return true;
        }
        /// <summary>
        /// A given newDate is used as is and is compared against UtcNow, so it needs to be in UTC.
        /// Otherwise the work duration is counted from now. Listeners receive the original
        /// argument, which is null when none was given.
        /// </summary>
        public static void restartWorkDurationTimer(DateTime? newDate = null)
        {
            int testDuration = App.Prefs.TestWorkDuration==0 ? (int)App.Prefs.WorkDuration : App.Prefs.TestWorkDuration;
            EndWorkTime = newDate ?? (DateTime.UtcNow.AddMinutes(testDuration));

            if (!WorkTrackingTimer.IsEnabled)
                WorkTrackingTimer.Start();

            OnRestartWorkTimer?.Invoke(newDate);
        }
        /// <summary>
        /// WorkScheduleTimer keeps running, so a pending scheduled start still fires.
        /// </summary>
        public static void switchOffWorkTracking()
        {
            WorkTrackingTimer.Stop();
            ResetCountTimer.Stop();
        }
        internal static void updateDate(DateTime newDate)
        {
            EndWorkTime = newDate;
            OnNextBreakTimeChanged?.Invoke(newDate);
        }
    }
}
