/*
 * Keeps the machine and display awake through the Win32 SetThreadExecutionState call, and
 * registers a login task for DoNotSleep.exe while the mode is on. The duration, given directly or
 * mapped from a DurationOption by StateController.GetTime, decides whether a DispatcherTimer is
 * started, with TimeSpan.MaxValue meaning no timer. The timer only raises OnTurnOffTimerTicked,
 * and switching the mode off is left to whoever handles it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using Microsoft.Win32;
using ToolboxCommon;

namespace StateCommon {
    public class DoNotSleepController {
        public delegate void TimerTickedEventHandler();
        public event TimerTickedEventHandler OnTurnOffTimerTicked;
        private DispatcherTimer TurnOffTimer = null;
        /// <summary>
        /// This is the length of the awake period; ScheduleTurningOffIfNeeded treats
        /// TimeSpan.MaxValue as having no limit.
        /// </summary>
        TimeSpan DoNotSleepDuration;

        // The CharSet enum specifies which character set to use
        // This Interop member is required to call the function
        [DllImport("kernel32.dll", EntryPoint = "SetThreadExecutionState",
        CharSet = CharSet.Auto, SetLastError = true)]
        static extern UInt32 SetThreadExecutionState(UInt32 esFlags);
        public const uint ES_CONTINUOUS = 0x80000000;
        public const uint ES_SYSTEM_REQUIRED = 0x00000001;
        public const uint ES_AWAYMODE_REQUIRED = 0x00000040;
        public const uint ES_DISPLAY_REQUIRED = 0x00000002;

        public DoNotSleepController(DurationOption duration) {
            DoNotSleepDuration = StateController.GetTime(duration);
            SystemEvents.TimeChanged += OnSystemTimeChanged;
        }

        public DoNotSleepController(TimeSpan duration) {
            DoNotSleepDuration = duration;
            SystemEvents.TimeChanged += OnSystemTimeChanged;
        }

        public void enableDoNotSleepMode() {
            // Combined with ES_CONTINUOUS, the system, display and away-mode requirements stay in
            // force for this thread until a later call replaces them.
            SetThreadExecutionState(DoNotSleepController.ES_CONTINUOUS | DoNotSleepController.ES_DISPLAY_REQUIRED | DoNotSleepController.ES_SYSTEM_REQUIRED | DoNotSleepController.ES_AWAYMODE_REQUIRED);
            ScheduleTurningOffIfNeeded();

            ToolScheduler.scheduleAtLogin("DoNotSleep.exe", true);
        }

        public void disableDoNotSleepMode(bool scheduleAtLogin = true) {
            // Passing ES_CONTINUOUS alone clears the requirements that enableDoNotSleepMode set.
            SetThreadExecutionState(DoNotSleepController.ES_CONTINUOUS);
            SwitchOffTimerSchedule();
            // When scheduleAtLogin is false, the login task for DoNotSleep.exe is left registered.
            if(scheduleAtLogin)
                deleteTaskScheduleAtLogin();
        }

        public void deleteTaskScheduleAtLogin() {
            ToolScheduler.scheduleAtLogin("DoNotSleep.exe", false);
        }

        private void SwitchOffTimerSchedule() {
            if(TurnOffTimer != null) {
                TurnOffTimer.Stop();
                TurnOffTimer = null;
            }
        }

        public void ScheduleTurningOffIfNeeded() {
            if(DoNotSleepDuration != TimeSpan.MaxValue) {
                TurnOffTimer = new DispatcherTimer();
                TurnOffTimer.Interval = DoNotSleepDuration;
                // The tick does not stop the timer, so it raises the event again every
                // DoNotSleepDuration until disableDoNotSleepMode is called.
                TurnOffTimer.Tick += (s, e) => {
                    OnTurnOffTimerTicked?.Invoke();
                };
                TurnOffTimer.Start();
            } else if(TurnOffTimer != null) {
                SwitchOffTimerSchedule();
            }
        }

        private void OnSystemTimeChanged(object sender, EventArgs e) {
            // After a clock change, the interval is set to the whole DoNotSleepDuration again
            // rather than to the time that was left.
            if(TurnOffTimer != null)
                TurnOffTimer.Interval = DoNotSleepDuration;
        }
    }
}
