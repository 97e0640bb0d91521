/*
 * A static coordinator for tool helpers and suggestion dialogs. init builds the handler list and
 * seeds the global schedule, mainWindowCreated starts every handler, and window, sign-out,
 * license, launch and panel events are fanned out to all handlers. Suggestions register through
 * registerAndGetNextDate. A DispatcherTimer recomputes SchedulerState from
 * LastSuggestionDialogDate and asks registered suggestions to update. At most one SuggestionDialog
 * exists at a time: tryCreateDialogForTool gates and opens it, and adDialogClosed clears it,
 * stamps the date and notifies the tool.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using Agent.ToolSupport.CaptureTools;
using Toolbox = ToolboxCommon;
using StateCommon;
using System.Windows.Threading;
using ToolboxCommon;

namespace Agent.ToolSupport {
    class ToolSupportCenter {
        /// <summary>
        /// Persisted under "ToolsAds.Center". The integer values are optional overrides, and zero
        /// or a negative value means the built-in default is used.
        /// </summary>
        [ToolNameAttribute("ToolsAds.Center")]
        public class Preferences : ToolboxCommon.ToolPreferences {
            public static readonly DependencyProperty LastSuggestionDialogDateProp = DependencyProperty.Register("LastSuggestionDialogDate", typeof(string), typeof(Preferences));

            /// <summary>
            /// Time of the last suggestion dialog, stamped both when it opens and when it closes.
            /// The whole global schedule counts from this value.
            /// </summary>
            public DateTime LastSuggestionDialogDate {
                get { return dateFromString(GetValue(LastSuggestionDialogDateProp) as string); }
                set { SetValue(LastSuggestionDialogDateProp, stringFromDate(value)); }
            }

            /// <summary>
            /// When positive, this value replaces every timer interval computed in setupTimer.
            /// </summary>
            public static readonly DependencyProperty CheckIntervalMinutesProp = DependencyProperty.Register("CheckIntervalMinutes", typeof(int), typeof(Preferences));
            public int CheckIntervalMinutes {
                get { return (int)GetValue(CheckIntervalMinutesProp); }
            }

            public static readonly DependencyProperty TrialIntervalDaysProp = DependencyProperty.Register("TrialIntervalDays", typeof(int), typeof(Preferences));
            public int TrialIntervalDays {
                get { return (int)GetValue(TrialIntervalDaysProp); }
            }

            public static readonly DependencyProperty FirstIntervalMinutesProp = DependencyProperty.Register("FirstIntervalMinutes", typeof(int), typeof(Preferences));
            public int FirstIntervalMinutes {
                get { return (int)GetValue(FirstIntervalMinutesProp); }
            }

            public static readonly DependencyProperty SuggestionsIntervalMinutesProp = DependencyProperty.Register("SuggestionsIntervalMinutes", typeof(int), typeof(Preferences));
            public int SuggestionsIntervalMinutes {
                get { return (int)GetValue(SuggestionsIntervalMinutesProp); }
            }

            public static readonly DependencyProperty IntervalForTimeTriggeredMinutesProp = DependencyProperty.Register("IntervalForTimeTriggeredMinutes", typeof(int), typeof(Preferences));
            public int IntervalForTimeTriggeredMinutes {
                get { return (int)GetValue(IntervalForTimeTriggeredMinutesProp); }
            }

            public static readonly DependencyProperty IgnoreDialogDelayProp = DependencyProperty.Register("IgnoreDialogDelay", typeof(bool), typeof(Preferences));
            public bool IgnoreDialogDelay {
                get { return (bool)GetValue(IgnoreDialogDelayProp); }
            }
        }

        static List<ToolActionsPerformer> _toolsHandlers = new List<ToolActionsPerformer>();
        static List<SuggestedToolBase> _suggestedTools = new List<SuggestedToolBase>();


        static SuggestionDialog _suggestionDialog;
        static DispatcherTimer _suggestionTimer = new DispatcherTimer();

        internal enum SchedulerStates { WaitForDate, CanShowDependent, CanShowAny }

        static Preferences Prefs { get; } = new Preferences();

        /// <summary>
        /// Defaults: 7 days before the first suggestion, 5 days between suggestions, and 2 extra
        /// days for time-triggered ones.
        /// </summary>
        static TimeSpan FirstInterval {
            get { return Prefs.FirstIntervalMinutes > 0 ? TimeSpan.FromMinutes(Prefs.FirstIntervalMinutes) : TimeSpan.FromDays(7); }
        }

        static TimeSpan SuggestionsInterval {
            get { return Prefs.SuggestionsIntervalMinutes > 0 ? TimeSpan.FromMinutes(Prefs.SuggestionsIntervalMinutes) : TimeSpan.FromDays(5); }
        }

        static TimeSpan IntervalForTimeTriggered {
            get { return Prefs.IntervalForTimeTriggeredMinutes > 0 ? TimeSpan.FromMinutes(Prefs.IntervalForTimeTriggeredMinutes) : TimeSpan.FromDays(2); }
        }

        /// <summary>
        /// Every tick runs checkState, which also rebuilds the timer interval.
        /// </summary>
        static ToolSupportCenter() {
            _suggestionTimer.Tick += (object s, EventArgs e) => { checkState(); };
        }

        /// <summary>
        /// Handlers added here are started only by mainWindowCreated, so this must run first. On
        /// first run the date is seeded so the first window opens after FirstInterval: with
        /// defaults the seed is now + 7 d − 5 d = now + 2 d, and adding the 5-day interval gives
        /// now + 7 d.
        /// </summary>
        internal static void init() {
            if (Prefs.LastSuggestionDialogDate == DateTime.MinValue) {
                Prefs.LastSuggestionDialogDate = DateTime.UtcNow + FirstInterval - SuggestionsInterval;
            }
            App.CommonPrefs.SettingChanged += commonPrefsSettingChanged;

            _toolsHandlers.Add(new CleanDriveReminderLogic());
            _toolsHandlers.Add(new EnergySaver());
            _toolsHandlers.Add(new PresentatonModeDetectLogic());
            _toolsHandlers.Add(new BreakTimeLogic());
            _toolsHandlers.Add(new CaptureTools.Watcher());
            _toolsHandlers.Add(new SuggestedHideDesktop());
            _toolsHandlers.Add(new SuggestedDownloadAudio());
            _toolsHandlers.Add(new SuggestedDownloadVideo());
            _toolsHandlers.Add(new SuggestedSleepTimer());
            _toolsHandlers.Add(new SuggestedCloseApps());
            _toolsHandlers.Add(new SuggestedWindowOnTop());
            _toolsHandlers.Add(new SuggestedUnitConverter());
        }

        /// <summary>
        /// An open dialog blocks everything, and auto-test or a valid trial allows everything.
        /// Otherwise the time since the last dialog decides. Example with defaults: 4 days gives
        /// WaitForDate, 6 days gives CanShowDependent (non-time-triggered only), and 8 days gives
        /// CanShowAny.
        /// </summary>
        internal static SchedulerStates SchedulerState {
            get {
                if (_suggestionDialog != null) { return SchedulerStates.WaitForDate; }

                if (App.isAutoTestActivated) { return SchedulerStates.CanShowAny; }

                if (Toolbox.License.LicenseManager.License.IsValidTrial()) { return SchedulerStates.CanShowAny; }

                if (DateTime.UtcNow > Prefs.LastSuggestionDialogDate) {
                    TimeSpan delta = DateTime.UtcNow - Prefs.LastSuggestionDialogDate;
                    if (delta > SuggestionsInterval) {
                        if (delta > SuggestionsInterval + IntervalForTimeTriggered) {
                            return SchedulerStates.CanShowAny;
                        } else {
                            return SchedulerStates.CanShowDependent;
                        }
                    }
                }

                return SchedulerStates.WaitForDate;
            }
        }

        /// <summary>
        /// The next tick is the time until the current state would change, or 24 hours in
        /// CanShowAny, or CheckIntervalMinutes whenever that is set. Any result outside (0, 24 h)
        /// becomes 24 h; for example, 3 days still to wait gives a 24-hour tick. No timer runs in
        /// auto-test mode.
        /// </summary>
        static void setupTimer() {
            _suggestionTimer.Stop();

            if (App.isAutoTestActivated) { return; }

            TimeSpan delta = Prefs.CheckIntervalMinutes > 0 ? TimeSpan.FromMinutes(Prefs.CheckIntervalMinutes) : TimeSpan.FromHours(24);

            switch (SchedulerState) {
                case SchedulerStates.WaitForDate:
                    delta = Prefs.LastSuggestionDialogDate + SuggestionsInterval - DateTime.UtcNow;
                    break;

                case SchedulerStates.CanShowDependent:
                    delta = Prefs.LastSuggestionDialogDate + SuggestionsInterval + IntervalForTimeTriggered - DateTime.UtcNow;
                    break;
                default:
                    break;
            }

            if (Prefs.CheckIntervalMinutes > 0) {
                delta = TimeSpan.FromMinutes(Prefs.CheckIntervalMinutes);
            }

            if (delta > TimeSpan.Zero && delta < TimeSpan.FromHours(24)) {
                _suggestionTimer.Interval = delta;
            } else {
                _suggestionTimer.Interval = TimeSpan.FromHours(24);
            }

            _suggestionTimer.Start();
        }

        /// <summary>
        /// ToList takes a snapshot because updateState may stop a tool, which removes it from
        /// _suggestedTools during the loop. Tools are visited earliest NextDateToDetect first, and
        /// time-triggered ones are skipped unless updateAll is set.
        /// </summary>
        static void updateSuggestionStates(bool updateAll) {
            _suggestedTools.Where(x => updateAll || !x.ToolData.IsTimeTriggered).OrderBy(y => y.NextDateToDetect).ToList().ForEach(x => x.updateState());
        }

        /// <summary>
        /// The timer is rescheduled before any tool is updated, so the next tick is already set.
        /// WaitForDate does nothing more.
        /// </summary>
        static void checkState() {
            setupTimer();
            Logging.LOGEXT($"[Suggestions] New state: {SchedulerState}, current interval: {DateTime.UtcNow - Prefs.LastSuggestionDialogDate}");

            switch (SchedulerState) {
                case SchedulerStates.WaitForDate:
                    break;

                case SchedulerStates.CanShowDependent:
                    updateSuggestionStates(false);
                    break;

                case SchedulerStates.CanShowAny:
                    updateSuggestionStates(true);
                    break;
            }
        }

        internal static void mainWindowCreated(HwndSource source) {
            _toolsHandlers.ForEach(t => t.start());
            checkState();
        }

        /// <summary>
        /// Closing an open dialog raises its Closed event, so adDialogClosed and the tool's
        /// onDialogClosed run before the handlers are stopped.
        /// </summary>
        internal static void mainWindowClosing(HwndSource source) {
            _suggestionDialog?.Close();
            _toolsHandlers.ForEach(t => t.stop());
        }

        public static void onSignOut() {
            _suggestionDialog?.Close();
            _toolsHandlers.ForEach(t => t.onSignOut());
        }
        public static void onLicenseExpired() {
            _suggestionDialog?.Close();
            _toolsHandlers.ForEach(t => t.onLicenseExpired());
        }

        internal static void onLaunchTool(ToolInfo toolInfo, LaunchType launchType, string[] prms) {
            _toolsHandlers.ForEach(t => t.onLaunchTool(toolInfo, launchType, prms));
        }

        internal static void panelShow() {
            _toolsHandlers.ForEach(t => t.onPanelShow());
        }

        internal static void panelHide() {
            _toolsHandlers.ForEach(t => t.onPanelHide());
        }

        /// <summary>
        /// Only changes to the executed-tools list are forwarded, and handlers receive the freshly
        /// read set.
        /// </summary>
        static void commonPrefsSettingChanged(ToolPreferences prefs, DependencyPropertyChangedEventArgs evn) {
            if (evn.Property == CommonPreferences.executedToolsProp) {
                var executedTools = App.CommonPrefs.getExecutedToolsSet();
                _toolsHandlers.ForEach(t => t.onExecutedToolsChanged(executedTools));
            }
        }

        /// <summary>
        /// A tool under test always passes. Then come the user's DoNotShowSuggestions, the
        /// do-not-disturb, presentation or recording state read from shared memory, an already open
        /// dialog, and finally the scheduler state, where CanShowDependent rejects time-triggered
        /// tools.
        /// </summary>
        internal static bool canShowDialog(SuggestedToolBase tool) {
            if (tool.IsToolUnderTest) { return true; }

            if (App.Prefs.DoNotShowSuggestions) {
                Logging.LOGEXT("Suggestion dialog will be skipped...");
                return false;
            }

            var runningMode = SharedMemory.GetData<RunningMode>(StateDefines.DO_NOT_DISTURB_MAP_ID);
            var presMode = SharedMemory.GetData<RunningMode>(StateDefines.PRES_MODE_MAP_ID);
            var isRecording = SharedMemory.GetData<bool>(ToolboxCommon.CommonDefines.RECORDING_TOOLS_ID);
            Logging.LOGEXT($"Is recording: {isRecording} Is DND Mode: {runningMode.HasFlag(RunningMode.Background)} Is PM Mode: {presMode.HasFlag(RunningMode.Background)}");
            if (isRecording || runningMode.HasFlag(RunningMode.Background) || presMode.HasFlag(RunningMode.Background)) {
                Logging.LOGEXT("Suggestion dialog will be skipped...");
                return false;
            }

            if (_suggestionDialog != null) {
                Logging.LOGEXT("[Suggestions] Can't show dialog for " + tool.ToolData.ItemId + ". Dialog already shown for " + _suggestionDialog.CurrentTool?.ToolData?.ItemId);
                return false;
            }

            switch (SchedulerState) {
                case SchedulerStates.WaitForDate:
                    Logging.LOGEXT($"[Suggestions] Can't show dialog for {tool.ToolData.ItemId}. Waiting for date: now {DateTime.UtcNow}, last shown {Prefs.LastSuggestionDialogDate}");
                    return false;
                case SchedulerStates.CanShowDependent:
                    if (tool.ToolData.IsTimeTriggered) {
                        Logging.LOGEXT($"[Suggestions] Can't show dialog for {tool.ToolData.ItemId}. Tool is time triggered: now {DateTime.UtcNow}, last shown {Prefs.LastSuggestionDialogDate}");
                        return false;
                    }
                    break;

                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// LastSuggestionDialogDate is stamped when the dialog opens, so the global interval starts
        /// counting while it is still visible.
        /// </summary>
        internal static SuggestionDialog tryCreateDialogForTool(SuggestedToolBase tool, IInfoItem ti) {
            if (!canShowDialog(tool)) {
                return null;
            }

            Toolbox.Logging.LOGEXT("[Suggestions] Dialog shown for " + tool.ToolData.ItemId);
            Prefs.LastSuggestionDialogDate = DateTime.UtcNow;

            _suggestionDialog = new SuggestionDialog();
            _suggestionDialog.prepareDialog(tool, ti);
            _suggestionDialog.Closed += adDialogClosed;
            _suggestionDialog.Show();
            _suggestionDialog.bringToFront();

            return _suggestionDialog;
        }

        /// <summary>
        /// The result is read before the field is cleared, and the field is cleared before the tool
        /// is called. The tool's rescheduling therefore sees no open dialog and a fresh
        /// LastSuggestionDialogDate.
        /// </summary>
        static void adDialogClosed(object sender, EventArgs e) {
            var tool = _suggestionDialog.CurrentTool;
            var closeReason = _suggestionDialog.CloseReason;
            var doNotSuggest = _suggestionDialog.IsDoNotSuggestChecked;
            _suggestionDialog = null;

            Prefs.LastSuggestionDialogDate = DateTime.UtcNow;
            tool?.onDialogClosed(closeReason, doNotSuggest);
        }

        /// <summary>
        /// Only the test flag and IgnoreDialogDelay can replace the tool's own delay with zero.
        /// </summary>
        internal static TimeSpan getDialogBeforeDelay(SuggestedToolBase tool, bool isToolUnderTest, TimeSpan delayToShowDialog) {
            if (isToolUnderTest || Prefs.IgnoreDialogDelay) { return TimeSpan.Zero; }

            return delayToShowDialog;
        }

        /// <summary>
        /// A configured FirstIntervalMinutes replaces the preferred first delay only outside a
        /// trial. Under test the delay is zero.
        /// </summary>
        internal static TimeSpan getFirstDelay(bool isToolUnderTest, TimeSpan preferredDelay) {
            if (isToolUnderTest) { return TimeSpan.Zero; }

            if (Prefs.FirstIntervalMinutes > 0 && !Toolbox.License.LicenseManager.License.IsTrial()) {
                return FirstInterval;
            }

            return preferredDelay;
        }

        /// <summary>
        /// During a valid trial the preferred delay is used as is, except that a past time on the
        /// current UTC day becomes now; past times on earlier days are returned unchanged.
        /// Otherwise the result is never earlier than the global window. Example: last dialog on
        /// day 0, a 5-day interval and a 3-day preferred delay from day 0 give day 5, or day 7 if
        /// time-triggered.
        /// </summary>
        internal static DateTime getNextDateToDetect(SuggestedToolBase tool, bool isToolUnderTest, TimeSpan preferredDelay) {
            if (isToolUnderTest) { return DateTime.UtcNow; }

            DateTime nextDate = DateTime.UtcNow + preferredDelay;
            if (Toolbox.License.LicenseManager.License.IsValidTrial()) {
                if (nextDate < DateTime.UtcNow) {
                    if (nextDate.Date == DateTime.UtcNow.Date) { return DateTime.UtcNow; }
                }
                return nextDate;
            }

            DateTime canShow = Prefs.LastSuggestionDialogDate + SuggestionsInterval;

            if (tool.ToolData.IsTimeTriggered) {
                canShow += IntervalForTimeTriggered;
            }

            return canShow > nextDate ? canShow : nextDate;
        }

        /// <summary>
        /// Adds the tool once, then turns the absolute date into a delay from now, so a stored date
        /// goes through the same trial and global-window rules.
        /// </summary>
        internal static DateTime registerAndGetNextDate(SuggestedToolBase tool, bool isToolUnderTest, DateTime dateToDetect) {
            if (!_suggestedTools.Contains(tool)) { _suggestedTools.Add(tool); }
            TimeSpan delta = dateToDetect - DateTime.UtcNow;
            return getNextDateToDetect(tool, isToolUnderTest, delta);
        }

        internal static void unregisterTool(SuggestedToolBase tool) {
            _suggestedTools.Remove(tool);
        }
    }
}
