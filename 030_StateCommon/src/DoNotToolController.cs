/*
 * StateController keeps one duration choice and, unless it is Forever, starts a dispatcher timer
 * that raises OnTurnOffTimerTicked and then stops and drops itself, so each scheduled turn-off
 * fires once. A system clock change recomputes the interval, but only for the until-end-of-day
 * choice, whose length depends on the wall clock. The static GetTime turns each DurationOption
 * into a TimeSpan and is shared with DoNotToolsController. The static OtherToolsInConflict reads
 * the running-mode flags that other tools publish in shared memory and reports which of them run
 * in the background.
 */
using System;
using System.Collections.Generic;
using ToolboxCommon;

namespace StateCommon {
    public class StateController {
        public event TimerTickedEventHandler OnTurnOffTimerTicked;
        public delegate void TimerTickedEventHandler();
        private DurationOption _duration;
        private System.Windows.Threading.DispatcherTimer TurnOffTimer;

        public StateController(DurationOption duration) {
            this._duration = duration;
            ScheduleTurningOffIfNeeded();
            Microsoft.Win32.SystemEvents.TimeChanged += OnSystemTimeChanged;
        }

        /// <summary>
        /// Forever gets no timer; in that case any timer still held is stopped and released
        /// instead.
        /// </summary>
        public void ScheduleTurningOffIfNeeded() {
            if (this._duration != DurationOption.Forever) {
                this.TurnOffTimer = new System.Windows.Threading.DispatcherTimer();
                this.TurnOffTimer.Interval = GetTime(this._duration);
                // The event is raised before the timer is stopped and set to null, so subscribers
                // still see the timer while they handle the tick.
                this.TurnOffTimer.Tick += (s, e) => {
                    OnTurnOffTimerTicked?.Invoke();
                    this.SwitchOffTimerSchedule(); 
                }; 
                this.TurnOffTimer.Start();
            } else if (this.TurnOffTimer != null) {
                this.SwitchOffTimerSchedule();
            }
        }

        private void SwitchOffTimerSchedule() {
            if (this.TurnOffTimer != null) {
                this.TurnOffTimer.Stop();
                this.TurnOffTimer = null;
            }
        }

        public static TimeSpan GetTime(DurationOption duration) {
            switch (duration) {
                case DurationOption.OneHour:
                    return TimeSpan.FromHours(1);
                case DurationOption.ThreeHours:
                    return TimeSpan.FromHours(3);
                case DurationOption.SixHours:
                    return TimeSpan.FromHours(6);
                case DurationOption.UntilEndOfDay:
                    // The span runs to the next midnight; for example, at 22:30 the next day's
                    // date minus now gives 1:30:00.
                    return DateTime.Now.AddDays(1).Date - System.DateTime.Now;
                default:
                    // Forever, and any value not listed, maps to TimeSpan.MaxValue, which
                    // DoNotToolsController treats as meaning no turn-off timer.
                    return TimeSpan.MaxValue;
            }
        }

        private void OnSystemTimeChanged(object sender, EventArgs e) {
            // Fixed-hour durations keep their interval after a clock change; only the
            // until-end-of-day span is recomputed from the new time.
            if (this.TurnOffTimer != null && this._duration == DurationOption.UntilEndOfDay) {
                TurnOffTimer.Interval = GetTime(this._duration);
            }
        }

        // Static methods
        public static ToolsConflicted OtherToolsInConflict(ToolsConflicted ignoreTool) {
            ToolsConflicted ret = ToolsConflicted.None;

            // A missing entry casts to null, and GetValueOrDefault then counts it as false.
            bool? bIsDNSOnInPresModeMem = (bool?)SharedMemory.GetDataSingleFromHashTable<Object>(StateDefines.PRES_MODE_MAP_ID, "DoNotSleep");
            RunningMode presModeMode = SharedMemory.GetData<RunningMode>(StateDefines.PRES_MODE_MAP_ID);
            // Presentation mode is reported as conflicting whenever its Background flag is set.
            if ((presModeMode.HasFlag(RunningMode.Background) || (presModeMode.HasFlag(RunningMode.Background) && bIsDNSOnInPresModeMem.GetValueOrDefault()))) {
                ret |= ToolsConflicted.PresentationMode;
            }
            RunningMode dnsMode = SharedMemory.GetData<RunningMode>(StateDefines.DO_NOT_SLEEP_MAP_ID);
            if (dnsMode.HasFlag(RunningMode.Background)) {
                ret |= ToolsConflicted.DoNotSleep;
            }
            RunningMode sleepTimerMode = SharedMemory.GetData<RunningMode>(StateDefines.SLEEP_TIMER_MAP_ID);
            if (sleepTimerMode.HasFlag(RunningMode.Background)) {
                ret |= ToolsConflicted.SleepTimer;
            }

            // Example: Background set for presentation mode and the sleep timer gives 0x06;
            // ignoring SleepTimer (0x04) leaves PresentationMode (0x02).
            ret = ret & ~ignoreTool;

            return ret;
        }
    }

    /// <summary>
    /// The members take the implicit values 0 to 4 in the listed order, so Forever is also the
    /// enum's default value.
    /// </summary>
    public enum DurationOption
    {
        [System.ComponentModel.Description("DurationOptionForever")]
        Forever,         //  (never ending)  
        [System.ComponentModel.Description("DurationOptionUntilEndOfTheDay")]
        UntilEndOfDay,   //         1
        [System.ComponentModel.Description("DurationOptionSixHours")]
        SixHours,        //         2
        [System.ComponentModel.Description("DurationOptionThreeHours")]
        ThreeHours,      //         3
        [System.ComponentModel.Description("DurationOptionOneHour")]
        OneHour,         //         4    
    }
}
