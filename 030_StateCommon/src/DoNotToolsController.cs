/*
 * DoNotToolsController switches one tool's mode on or off, chosen by its tool ID: "DoNotSleep"
 * sets the thread execution state and "DoNotDisturb" switches the notification settings. Enabling
 * also starts an optional turn-off timer and registers "<toolID>.exe" to run at login; disabling
 * stops the timer and, by default, removes the login entry. Unlike StateController's timer, this
 * one does not stop after ticking, so it raises OnTurnOffTimerTicked once per interval until
 * disableDoNotMode stops it.
 */
using System;
using System.Runtime.InteropServices;
using ToolboxCommon;

namespace StateCommon
{
    public class DoNotToolsController
    {
        /// <summary>
        /// These are the Windows execution-state flags; with ES_CONTINUOUS the request stays in
        /// effect until a later call replaces it.
        /// </summary>
        public const uint ES_CONTINUOUS = 0x80000000;
        public const uint ES_SYSTEM_REQUIRED = 0x00000001;
        public const uint ES_AWAYMODE_REQUIRED = 0x00000040;
        public const uint ES_DISPLAY_REQUIRED = 0x00000002;

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern uint SetThreadExecutionState(uint esFlags);

        private System.Windows.Threading.DispatcherTimer _turnOffTimer;
        private TimeSpan _duration;
        private DurationOption _doNotOption;
        private readonly string _toolID;
        public event TimerTickedEventHandler OnTurnOffTimerTicked;

        public delegate void TimerTickedEventHandler();

        /// <summary>
        /// The duration goes through StateController.GetTime, so Forever becomes TimeSpan.MaxValue,
        /// and the option is kept for recomputing after a clock change.
        /// </summary>
        public DoNotToolsController(string toolID, DurationOption duration)
        {
            this._duration = StateController.GetTime(duration);
            this._doNotOption = duration;
            this._toolID = toolID;
            Microsoft.Win32.SystemEvents.TimeChanged += OnSystemTimeChanged;
        }

        /// <summary>
        /// This constructor leaves _doNotOption at its default, Forever, so a clock change never
        /// adjusts a timer built from a raw TimeSpan.
        /// </summary>
        public DoNotToolsController(string toolID, TimeSpan duration)
        {
            this._duration = duration;
            this._toolID = toolID;
            Microsoft.Win32.SystemEvents.TimeChanged += OnSystemTimeChanged;
        }

        public void enableDoNotMode()
        {
            // An unrecognised tool ID changes no system setting, but still gets the timer and the
            // login task below.
            switch (_toolID)
            {
                case "DoNotSleep":
                    // Asks Windows to keep the system and the display awake and to allow away mode
                    // until the ES_CONTINUOUS-only call in disableDoNotMode clears it.
                    SetThreadExecutionState(ES_CONTINUOUS | ES_DISPLAY_REQUIRED | ES_SYSTEM_REQUIRED | ES_AWAYMODE_REQUIRED);                
                    break;
                case "DoNotDisturb":
                    // NotificationSettings.switchState takes a quiet-mode flag, so passing true
                    // here turns notifications off.
                    NotificationSettings.switchState(true);
                    break;
            }

            scheduleTurningOffIfNeeded();
            ToolScheduler.scheduleAtLogin(_toolID + ".exe", true);
        }

        public void disableDoNotMode(bool scheduleAtLogin = true)
        {
            switch (_toolID)
            {
                case "DoNotSleep":
                    SetThreadExecutionState(ES_CONTINUOUS);
                    break;
                case "DoNotDisturb":
                    NotificationSettings.switchState(false);
                    break;
            }

            // The timer is cleared for every tool ID, including unknown ones, and so is the login
            // schedule unless the caller passes false.
            switchOffTimerSchedule();
            if (scheduleAtLogin)
                deleteTaskScheduleAtLogin();
        }

        public void deleteTaskScheduleAtLogin() { 
            ToolScheduler.scheduleAtLogin(_toolID + ".exe", false);
        }

        private void switchOffTimerSchedule()
        {
            if (this._turnOffTimer != null)
            {
                this._turnOffTimer.Stop();
                this._turnOffTimer = null;
            }
        }

        public void scheduleTurningOffIfNeeded()
        {
            // TimeSpan.MaxValue means no end; any other span, including the computed
            // until-end-of-day span, starts a timer.
            if (this._duration != TimeSpan.MaxValue)
            {
                this._turnOffTimer = new System.Windows.Threading.DispatcherTimer();
                this._turnOffTimer.Interval = this._duration;
                // The handler leaves the timer running, so the event repeats each interval until
                // switchOffTimerSchedule is called.
                this._turnOffTimer.Tick += (s, e) =>
                {
                    OnTurnOffTimerTicked?.Invoke();
                };
                this._turnOffTimer.Start();
            }
            else if (this._turnOffTimer != null)
            {
                switchOffTimerSchedule();
            }
        }

        private void OnSystemTimeChanged(object sender, EventArgs e)
        {
            // Only the timer's interval is recomputed; _duration keeps the span that was computed
            // when the controller was built.
            if (this._turnOffTimer != null && this._doNotOption == DurationOption.UntilEndOfDay)
            {
                this._turnOffTimer.Interval = StateController.GetTime(this._doNotOption);
            }
        }

    }
}
