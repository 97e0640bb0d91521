/*
 * Turns do-not-disturb on or off through NotificationSettings, and adds or removes a login task
 * for DoNotDisturb.exe at the same time. When built with untilNextDay set, switching on also
 * starts a DispatcherTimer that fires at the next local midnight. Its tick runs TurnOff and then
 * raises OnTurnOffTimerTicked. A change to the system clock recomputes the interval so that the
 * timer still targets midnight.
 */
using System;
using System.Windows.Threading;
using Microsoft.Win32;
using ToolboxCommon;

namespace StateCommon {
    public class DoNotDisturbController {
        public delegate void TimerTickedEventHandler();
        public event TimerTickedEventHandler OnTurnOffTimerTicked;
        private DispatcherTimer TurnOffTimer = null;

        private bool UntilNextDay {
            get;
            set;
        }

        public DoNotDisturbController(bool untilNextDay) {
            this.UntilNextDay = untilNextDay;
            SystemEvents.TimeChanged += OnSystemTimeChanged;
        }

        public void switchOnDND() {
            NotificationSettings.switchState(true);
            ScheduleTurningOffIfNeeded();
            ToolScheduler.scheduleAtLogin("DoNotDisturb.exe", true);
        }

        public void TurnOff() {
            NotificationSettings.switchState(false);
            SwitchOffTimerSchedule();
            deleteTaskScheduleAtLogin();
        }

        public void deleteTaskScheduleAtLogin() {
            ToolScheduler.scheduleAtLogin("DoNotDisturb.exe", false);
        }

        public void ScheduleTurningOffIfNeeded() {
            if(UntilNextDay) {
                TurnOffTimer = new DispatcherTimer();
                TurnOffTimer.Interval = GetTimeToMidnight();
                // TurnOff runs first so that listeners of OnTurnOffTimerTicked see the state
                // already switched off. TurnOff also stops and clears the timer, so this tick
                // fires only once.
                TurnOffTimer.Tick += (s, e) => {
                    TurnOff();
                    OnTurnOffTimerTicked?.Invoke();
                };
                TurnOffTimer.Start();
            } else if(TurnOffTimer != null) {
                SwitchOffTimerSchedule();
            }
        }

        private void OnSystemTimeChanged(object sender, EventArgs e) {
            if(TurnOffTimer != null)
                TurnOffTimer.Interval = GetTimeToMidnight();
        }

        private void SwitchOffTimerSchedule() {
            if(TurnOffTimer != null) {
                TurnOffTimer.Stop();
                TurnOffTimer = null;
            }
        }

        private TimeSpan GetTimeToMidnight() {
            // This is midnight at the start of the next day: at 22:30 it is 00:00 tomorrow, and
            // the span returned is 1 h 30 min.
            DateTime tomorrow = DateTime.Now.AddDays(1).Date;
            return tomorrow - DateTime.Now;
        }
    }
}
