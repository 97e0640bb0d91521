/*
 * Chooses which of three subviews the panel shows (first-run, stopped or running) from App state
 * and preferences, and updates their texts and the scheduler's next break time. chooseContent is
 * the one decision point. The constructor, startTracking, stopTracking,
 * showNotTrackingOutsideSchedule and a BreakCount preference change all call it. Start and stop
 * change App.Prefs.IsTracking before raising StartStopClicked, so subscribers see the new state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ToolboxCommon;

namespace BreakTime {
    /// <summary>
    /// Interaction logic for MainPanel.xaml
    /// </summary>
    public partial class MainPanel : UserControl {
        
        public event Action NextClicked;
        public event Action StartStopClicked;

        /// <summary>
        /// Applied as both Width and MaxWidth, which fixes the panel at 300 units.
        /// </summary>
        internal const int DEFINED_MAXWIDTH = 300;
        internal enum Views {
            FirstTime, Stopped, Running
        }

        public MainPanel() {
            InitializeComponent();
            this.Width = this.MaxWidth = DEFINED_MAXWIDTH;
            
            chooseContent();
            // Make sure UI reflects prefs object...
            BreakTimePrefs.PropertyChanged += prefsPropChanged;
        }
        
        internal void chooseContent() {
            // Texts are refreshed first on every path, before a view is picked.
            changeTrackingDescription(false);

            if (App.IsFirstLaunchBehavior) {
                showView(Views.FirstTime);
                return;
            }

            // The outside-schedule text applies only when tracking is on, the time is outside the
            // schedule and the work schedule is enabled. Tracking alone falls through to the
            // duration text.
            if (App.Prefs.IsTracking && Scheduler.IsOutsideSchedule && App.Prefs.UseWorkSchedule) {
                createAndLoadOutsideScheduleText ();
                return;
            }
            if (App.Prefs.IsTracking) {
                createAndLoadTrackingText ();
                return;
            }

            showView(Views.Stopped);
        }
        
        public void createAndLoadTrackingText() {
		    // A nonzero test duration overrides the preference, and 0 means WorkDuration is used.
		    // The same rule applies to the break duration.
		    var workDuration = App.Prefs.TestWorkDuration == 0 ? (int)App.Prefs.WorkDuration : App.Prefs.TestWorkDuration;
			var breakDuration = App.Prefs.TestBreakDuration == 0 ? (int)App.Prefs.BreakDuration: App.Prefs.TestBreakDuration;
            createAndLoadBreakDurationText (workDuration, breakDuration);
            showView(Views.Running);
            _stoppedView.updateLastBreakInfo();
            // An end time that has already passed is replaced with now plus the work duration.
            if (Scheduler.SecondsUntilEndWork <= 0) {
                updateNextBreakTimeInPanel ();            
            }
        }
        private void createAndLoadOutsideScheduleText() {
            showView(Views.Running);
            _stoppedView.updateLastBreakInfo();
            this._durationView.updateOutsideScheduleText();
        }
        private void createAndLoadBreakDurationText (int workDuration, int breakDuration) {
            this._durationView.updateBreakDurationText (workDuration, breakDuration);
        }
        /// <summary>
        /// When workTimeChanged is true, the next break time is also reset from now.
        /// </summary>
        internal void changeTrackingDescription(bool workTimeChanged) {
            var workDuration = App.Prefs.TestWorkDuration == 0 ? (int)App.Prefs.WorkDuration : App.Prefs.TestWorkDuration;
			var breakDuration = App.Prefs.TestBreakDuration == 0 ? (int)App.Prefs.BreakDuration: App.Prefs.TestBreakDuration;
            createAndLoadBreakDurationText (workDuration, breakDuration);
            _durationView.updateYouTookText();
            if (workTimeChanged) {
                updateNextBreakTimeInPanel();
            }
            _stoppedView.updateThoughTookTexts();
        }
        public void updateNextBreakTimeInPanel(DateTime? newDate = null) {
            // Without a date, the next break is now in UTC plus the effective work duration. At
            // 10:00 UTC with 50 minutes, it is set to 10:50 UTC.
            if (newDate == null) {
                var workDuration = App.Prefs.TestWorkDuration == 0 ? (int)App.Prefs.WorkDuration : App.Prefs.TestWorkDuration;
                newDate = DateTime.UtcNow.AddMinutes(workDuration);
            }
            Scheduler.EndWorkTime = newDate.Value;
        }
        public void showNotTrackingOutsideSchedule () {
            _durationView.showNextBreak(show: false);
            chooseContent();
        }

        private void btnNext_Click(object sender, RoutedEventArgs e) {
            if (NextClicked != null)
                NextClicked.Invoke();
        }

        public void startTracking() {
            App.Prefs.IsTracking = true;
            // Logs the effective durations rather than the raw preference values.
            CEP.log(CEP.ACTION_START, new CEPDictionary() {
                { "WorkDuration", BreakTimePrefs.EffectiveWorkDuration() },
                { "BreakDuration", BreakTimePrefs.EffectiveBreakDuration() },
            });

            if (StartStopClicked != null)
				StartStopClicked.Invoke();
            chooseContent();
        }
        public void stopTracking() {
            App.Prefs.IsTracking = false;
            CEP.log(CEP.ACTION_STOP);
            if (StartStopClicked != null)
				StartStopClicked.Invoke();
            // The view is switched before the notification and work tracking timers are stopped.
            chooseContent();
            BreakNotifications.stopTimers();
            Scheduler.WorkTrackingTimer.Stop();
        }
        
        private void prefsPropChanged(DependencyProperty prop) {
            // Only BreakCount changes trigger a re-evaluation. Other preference changes leave the
            // view as it is.
            if (prop == BreakTimePrefs.BreakCountProp) {
                chooseContent();
            }
        }

        /// <summary>
        /// Each case collapses all three subviews and then shows one, so exactly one is visible
        /// afterwards. The Stopped case also refreshes its last-break info.
        /// </summary>
        internal void showView(Views view) {
            switch (view) {
                case Views.FirstTime:
                    this._firstTimeView.Visibility = this._stoppedView.Visibility = this._durationView.Visibility = Visibility.Collapsed;
                    _firstTimeView.Visibility = Visibility.Visible;
                    break;
                case Views.Running:
                    this._firstTimeView.Visibility = this._stoppedView.Visibility = this._durationView.Visibility = Visibility.Collapsed;
                    _durationView.Visibility = Visibility.Visible;
                    break;
                case Views.Stopped:
                    this._firstTimeView.Visibility = this._stoppedView.Visibility = this._durationView.Visibility = Visibility.Collapsed;
                    _stoppedView.Visibility = Visibility.Visible;
                    _stoppedView.updateLastBreakInfo();
                    break;
            }
        }
        internal bool IsCountingDown {
            get { return _durationView.IsCountingDown; }
        }
        internal DurationView DurationView {
            get { return _durationView; }
        }
    }
}
