/*
 * Runs one break at a time. TimeForBreak starts a one-second DispatcherTimer and opens either a
 * full-screen window per monitor or a single notification window. On each tick, recent input
 * resets the elapsed count and adds to ignoredSeconds; otherwise elapsed grows until progress
 * reaches 1 and the completed notice is shown. Button clicks go through BreakActions_Clicked to
 * Snooze, skip or close, and these close the windows and restart the Scheduler's work timer. All
 * state lives in static fields shared by these methods, and notifState decides whether a new break
 * may start.
 */
using System;
using System.Collections.Generic;
using System.Media;
using System.Windows;
using System.Windows.Media;

using ToolboxCommon;

namespace BreakTime
{
    public static class BreakNotifications
    {
        /// <summary>
        /// At most one small notification window is kept, because ShowNotification closes the
        /// previous one before making a new one.
        /// </summary>
        private static BreakNotificationWindow breakNotifWindow;
        /// <summary>
        /// Holds one entry per monitor while a full-screen break runs, and is emptied by
        /// closeFullScreenBreakWindows.
        /// </summary>
        private static List<UserControls.BreakFullScreenWindow> breakFullScreenWindows = new List<UserControls.BreakFullScreenWindow>();
        /// <summary>
        /// Public so other code can read it. While it is Started, shouldShowBreakNotif refuses a
        /// new break.
        /// </summary>
        public static NotificationState notifState = NotificationState.NotStarted;

        private static System.Windows.Threading.DispatcherTimer breakTimer;
        private static System.Windows.Threading.DispatcherTimer idleTimer;

        /// <summary>
        /// Counts ticks that saw input within the last 5 seconds. When it reaches the break length
        /// in seconds, the break is skipped.
        /// </summary>
        private static int ignoredSeconds = 0;
        /// <summary>
        /// Seconds of the current break counted toward completion. It is reset whenever recent
        /// input is seen.
        /// </summary>
        private static int elapsedSeconds = 0;
        private static SoundPlayer player;
        /// <summary>
        /// Set by UpdateProgress as elapsed over total break seconds. BreakTimer_Tick reads it to
        /// tell a finished break.
        /// </summary>
        private static double progress;

        public static void TimeForBreak()
        {
            if (shouldShowBreakNotif())
            {
                // Activity counted during an earlier break does not shorten this one.
                ignoredSeconds = 0;
                // A new player and timer are made for each break, and the timer calls
                // BreakTimer_Tick once a second.
                player = new SoundPlayer();
                breakTimer = new System.Windows.Threading.DispatcherTimer();
                breakTimer.Interval = TimeSpan.FromSeconds(1);
                breakTimer.Tick += BreakTimer_Tick;
                breakTimer.Start();

                // openWindow sets notifState to Started, which blocks further breaks until this
                // one ends.
                openWindow();
            }
            // Do-not-disturb or presentation mode passes the break over: the next work period
            // starts, as after a skip.
            else if (notifState != NotificationState.Started)
                Scheduler.restartWorkDurationTimer();
        }

        /// <summary>
        /// Stops the break timer and the Scheduler's work-tracking timer; idleTimer is left
        /// running.
        /// </summary>
        public static void stopTimers()
        {
            breakTimer?.Stop();
            Scheduler.WorkTrackingTimer.Stop();
        }

        private static bool shouldShowBreakNotif()
        {
            // Any state other than Completed, NotStarted or Snoozed, such as a running break,
            // refuses a new break.
            if (notifState != NotificationState.Completed &&
                notifState != NotificationState.NotStarted &&
                notifState != NotificationState.Snoozed)
            {
                return false;
            }

            // Reads the do-not-disturb and presentation-mode flags from shared memory. Either one
            // carrying the Background flag suppresses the break.
            var doNotDisturbMode = SharedMemory.GetData<StateCommon.RunningMode>(StateCommon.StateDefines.DO_NOT_DISTURB_MAP_ID);
            var presentationMode = SharedMemory.GetData<StateCommon.RunningMode>(StateCommon.StateDefines.PRES_MODE_MAP_ID);

            return !doNotDisturbMode.HasFlag(StateCommon.RunningMode.Background)
                && !presentationMode.HasFlag(StateCommon.RunningMode.Background);
        }

        private static void playSound()
        {
            try
            {
                // player stays null until the first break starts. The catch logs any failure to
                // load or play the file, so the break still goes on.
                if (player != null)
                {
                    player.SoundLocation = App.Prefs.SoundFile;
                    player.Play();
                }
            }
            catch (Exception ex)
            {
                Logging.PTLog($"Failed to play sound: {ex}");
            }
        }

        private static void stopSound()
        {
            player?.Stop();
        }

        private static void openWindow()
        {
            // A nonzero test value overrides the preference. The value is in minutes, since
            // UpdateProgress multiplies it by 60.
            int breakDuration = App.Prefs.TestBreakDuration == 0 ? (int)App.Prefs.BreakDuration : App.Prefs.TestBreakDuration;

            if (App.Prefs.ShowFullScreenNotif)
            {
                // Opens one full-screen window for each monitor reported by MonitorHelper.
                var monitorId = MonitorHelper.RetrieveAndFillMonitorSerialIds();
                foreach (var monitor in monitorId)
                {
                    showFullScreenBreakWindow(monitor);
                }

                notifState = NotificationState.Started;
                elapsedSeconds = 0;
                // Fills in the full countdown at once instead of waiting for the first tick.
                UpdateProgress(breakDuration, 0);
            }
            else
            {
                // Without full screen, a single window is shown with snooze and skip buttons.
                ShowNotification(Properties.Strings.takeBreak,
                            Pluralize.Format("takeBreakDesc", (int)App.Prefs.BreakDuration),
                            Properties.Strings.snooze, Properties.Strings.skipBreak,
                            Theme.Current.TakeBreakNotifIcon, false);
                elapsedSeconds = 0;
                notifState = NotificationState.Started;
            }
            // Sound plays only when the preference differs from the no-sound string.
            if (App.Prefs.SoundFile != Properties.Strings.noSound)
            {
                playSound();
            }
        }

        private static void showFullScreenBreakWindow(MonitorInfo monitor)
        {
            int screenWidth = monitor.width;
            int screenHeight = monitor.height;

            var breakFullScreenWindow = new UserControls.BreakFullScreenWindow(screenWidth,
                screenHeight, monitor.xPos, monitor.yPos);
            breakFullScreenWindow.InformativeText = Pluralize.Format("takeBreakDesc", (int)App.Prefs.BreakDuration);
            breakFullScreenWindow.ActionButtonTitle = Properties.Strings.snooze;
            breakFullScreenWindow.OtherButtonTitle = Properties.Strings.skipBreak;
            // After a snooze the snooze button is hidden, so this break can only be skipped.
            if (notifState == NotificationState.Snoozed)
            {
                breakFullScreenWindow.OtherButtonTitle = Properties.Strings.skipBreak;
                breakFullScreenWindow.btnActionButtonTitle.Visibility = Visibility.Collapsed;

            }
            breakFullScreenWindow.Clicked += BreakActions_Clicked;
            breakFullScreenWindows.Add(breakFullScreenWindow);
            breakFullScreenWindow.Show();
        }

        /// <summary>
        /// Shared teardown after a skip or snooze: resets the count, closes all windows,
        /// reschedules, stops the sound and stops the break timer.
        /// </summary>
        private static void onBreakStoppedOrSnoozed()
        {
            elapsedSeconds = 0;
            closeFullScreenBreakWindows();
            setNewBreakDate();
            stopSound();
            CloseBreakWindow();
            stopBreakTimer();
        }

        private static void setNewBreakDate()
        {
            // After a snooze, Snooze has already set the work timer to the snooze end, so it is
            // not overwritten here. Outside the work schedule nothing is rescheduled.
            if (notifState != NotificationState.Snoozed && !Scheduler.IsOutsideSchedule)
            {
                int timeToWork = App.Prefs.TestWorkDuration == 0 ? (int)App.Prefs.WorkDuration : App.Prefs.TestWorkDuration;
                // For example, a 50-minute work duration sets the next break 50 minutes from now
                // in UTC, both in the Scheduler's date and in its timer.
                var newDate = DateTime.UtcNow.AddMinutes(timeToWork);
                Scheduler.updateDate(newDate);
                Scheduler.restartWorkDurationTimer(newDate);
            }
        }

        private static void BreakActions_Clicked(ClickType clickType)
        {
            // Snooze minutes come from the test value when it is nonzero, else from the enum
            // value.
            int timeSnoozed = App.Prefs.TestSnoozeDuration == 0 ? (int)App.Prefs.SnoozeDuration : App.Prefs.TestSnoozeDuration;
            elapsedSeconds = 0;
            switch (clickType)
            {
                // ActionButton snoozes, OtherButton skips, and DoneButton only closes the
                // completed notice.
                case ClickType.ActionButton:
                    Snooze(timeSnoozed);
                    break;
                case ClickType.OtherButton:
                    performCompletedOrSkippedBreakAction();
                    break;
                case ClickType.DoneButton:
                    CloseBreakWindow();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// SkipBreak already marks the break complete and restarts the work timer. Setting
        /// Completed again lets setNewBreakDate, inside onBreakStoppedOrSnoozed, restart the timer
        /// from the work duration.
        /// </summary>
        private static void performCompletedOrSkippedBreakAction()
        {
            elapsedSeconds = 0;
            SkipBreak();
            notifState = NotificationState.Completed;
            onBreakStoppedOrSnoozed();
        }

        private static void stopBreakTimer()
        {
            if (breakTimer != null)
            {
                breakTimer.Stop();
                breakTimer.IsEnabled = false;
            }
        }

        private static void BreakTimer_Tick(object sender, EventArgs e)
        {
            var breakDuration = App.Prefs.TestBreakDuration == 0 ? (int)App.Prefs.BreakDuration : App.Prefs.TestBreakDuration;

            // Once the break is complete, a tick only waits for the user to return. Input within 5
            // seconds stops this timer, closes the notice 5 seconds later and restarts the work
            // timer.
            if (progress >= 1 && notifState == NotificationState.Completed)
            {
                if (ActivityDetection.LastMouseOrKeyboardActivitySeconds() < 5)
                {
                    // The break timer stops at once, so only one closing timer is made.
                    breakTimer.Stop();
                    // Setting IsEnabled to true already starts the timer.
                    var timer = new System.Windows.Threading.DispatcherTimer
                    {
                        Interval = TimeSpan.FromSeconds(5),
                        IsEnabled = true
                    };

                    // Runs once, because it stops itself on its first tick.
                    timer.Tick += (s, ev) =>
                    {
                        timer.Stop();
                        CloseBreakWindow();
                        breakTimer.Stop();
                    };

                    timer.Start();
                    Scheduler.restartWorkDurationTimer();
                }
                return;
            }

            var secondsUserIdle = ActivityDetection.LastMouseOrKeyboardActivitySeconds();
            // During a running break, input within the last 5 seconds resets the count to 0 and
            // adds one ignored second.
            if (notifState != NotificationState.Completed)
            {
                if (secondsUserIdle < 5)
                {
                    ignoredSeconds++;
                    SetElapsedSeconds(0);
                }
            }

            // If activity keeps resetting the count for the whole break length, e.g. 5 min = 300
            // ticks, the break is skipped.
            if (ignoredSeconds >= breakDuration * 60)
            {
                SkipBreak();
                ignoredSeconds = 0;
                return;
            }

            // After a reset this leaves elapsedSeconds at 1, not 0.
            elapsedSeconds += 1;
            // With a 5-minute break, 300 idle ticks bring progress to 1 and show the completed
            // notice.
            UpdateProgress(breakDuration, elapsedSeconds);
        }

        /// <summary>
        /// Hides the snooze button in every open window and keeps skip as the only other button.
        /// </summary>
        private static void ChangeButtonsInWindow()
        {

            if (breakNotifWindow != null)
            {
                breakNotifWindow.OtherButtonTitle = Properties.Strings.skipBreak;
                breakNotifWindow.btnActionButtonTitle.Visibility = Visibility.Collapsed;
            }

            foreach (var break_window in breakFullScreenWindows)
            {

                break_window.OtherButtonTitle = Properties.Strings.skipBreak;
                break_window.btnActionButtonTitle.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The parameter shadows the field of the same name; callers pass the value to draw.
        /// </summary>
        private static void UpdateProgress(int breakDuration, int elapsedSeconds)
        {
            var breakDurationInSeconds = breakDuration * 60;
            // For example, 5 minutes and 150 elapsed give 300 seconds, progress 0.5 and 150
            // seconds remaining.
            progress = elapsedSeconds / Convert.ToDouble(breakDurationInSeconds);

            var remainingSeconds = breakDurationInSeconds - elapsedSeconds;

            if (progress >= 1)
            {
                // ShowBreakCompleted sets Completed, so the next tick takes the early branch.
                ShowBreakCompleted();
            }
            else
            {
                if (App.Prefs.ShowFullScreenNotif)
                {
                    foreach (var break_window in breakFullScreenWindows)
                    {
                        break_window.UpdateCountdown(remainingSeconds);
                    }
                }
                else
                {
                    // The small window shows progress as a drawn icon instead of a countdown.
                    breakNotifWindow?.GenerateProgressLogoIcon(progress);
                }
            }
        }

        /// <summary>
        /// With idleBreak, a separate one-second idleTimer closes the notice once the user returns.
        /// </summary>
        public static void ShowBreakCompleted(bool idleBreak = false)
        {
            notifState = NotificationState.Completed;
            if (idleBreak)
            {
                idleTimer = new System.Windows.Threading.DispatcherTimer();
                idleTimer.Interval = TimeSpan.FromSeconds(1);
                idleTimer.Tick += IdleTimer_Tick;
                idleTimer.Start();
            }

            // The pre-increment bumps the stored BreakCount before formatting, so the first
            // completed break shows 1.
            ShowNotification(null,
                            Pluralize.Format("notifBreakComplete", ++App.Prefs.BreakCount),
                            null,
                            Properties.Strings.done,
                            Theme.Current.EndBreakNotifIcon, true);

        }

        /// <summary>
        /// Same close-on-return rule as the completed branch of BreakTimer_Tick, but the work timer
        /// is not restarted.
        /// </summary>
        private static void IdleTimer_Tick(object sender, EventArgs e)
        {
            if (ActivityDetection.LastMouseOrKeyboardActivitySeconds() < 5)
            {
                idleTimer.Stop();
                var timer = new System.Windows.Threading.DispatcherTimer
                {
                    Interval = TimeSpan.FromSeconds(5),
                    IsEnabled = true
                };

                timer.Tick += (s, ev) =>
                {
                    timer.Stop();
                    CloseBreakWindow();
                    idleTimer.Stop();
                };

                timer.Start();
            }
        }


        /// <summary>
        /// Replaces any existing small window and then closes the full-screen windows, so this
        /// notice takes their place.
        /// </summary>
        private static void ShowNotification(string notifTitle, string infoText, string actionButton, string otherButton, ImageSource logoImagePath, bool isCompleted)
        {
            try
            {
                if (breakNotifWindow != null)
                {
                    breakNotifWindow.Close();
                }
                breakNotifWindow = new BreakNotificationWindow();
                breakNotifWindow.IsCompleted = isCompleted;
                breakNotifWindow.Clicked += BreakActions_Clicked;
                breakNotifWindow.NotifTitle = notifTitle;
                // A null image makes this throw, and the catch logs it.
                breakNotifWindow.LogoImagePath = logoImagePath.ToString();
                breakNotifWindow.OtherButtonTitle = otherButton;
                breakNotifWindow.InformativeText = infoText;
                breakNotifWindow.ActionButtonTitle = actionButton;
                breakNotifWindow.btnActionButtonTitle.Visibility = actionButton == null ? Visibility.Collapsed : Visibility.Visible;

                // A completed notice draws a full progress icon; a new break draws an empty one.
                breakNotifWindow.GenerateProgressLogoIcon(isCompleted ? 1 : 0);

                if (notifState == NotificationState.Snoozed)
                {
                    ChangeButtonsInWindow();
                }

                breakNotifWindow.Show();

                // Closes these windows without emptying the list.
                foreach (var break_window in breakFullScreenWindows)
                {
                    break_window.Close();
                }
            }
            catch (Exception ex)
            {
                Logging.PTLog("An error occurred while showing completed notification- {0}", ex);
            }
        }

        /// <summary>
        /// Marks the break complete, resets the count, closes all windows and restarts the work
        /// timer with Scheduler's no-argument overload.
        /// </summary>
        public static void SkipBreak()
        {
            notifState = NotificationState.Completed;

            breakTimer?.Stop();
            SetElapsedSeconds(0);
            CloseBreakWindow();
            Scheduler.restartWorkDurationTimer();
        }

        /// <summary>
        /// snoozeTime is in minutes; for example, 1 puts the next break one minute from now.
        /// </summary>
        public static void Snooze(int snoozeTime)
        {
            notifState = NotificationState.Snoozed;

            breakTimer?.Stop();
            SetElapsedSeconds(0);
            CloseBreakWindow();
            Scheduler.restartWorkDurationTimer(DateTime.UtcNow.AddMinutes(snoozeTime));
            // Set again before the teardown, because setNewBreakDate must see Snoozed to keep the
            // snooze time.
            notifState = NotificationState.Snoozed;

            stopSound();
            onBreakStoppedOrSnoozed();
        }

        public static void CloseBreakWindow()
        {
            closeFullScreenBreakWindows();
            breakNotifWindow?.Close();
        }

        private static void closeFullScreenBreakWindows()
        {
            // Closes each window and then empties the list, so later updates and closes skip
            // windows that are already closed.
            breakFullScreenWindows.ForEach(x => x.Close());
            breakFullScreenWindows.Clear();
        }

        private static void SetElapsedSeconds(int seconds)
        {
            elapsedSeconds = seconds;
        }
    }
}
