/*
 * Adds timer-polled suggestions on top of the trial-aware suggestion logic, plus one concrete case
 * that suggests the WindowOnTop tool when many windows are open. Preferences supply the poll
 * interval, either a stored override or a per-class default. Each timer tick re-reads that
 * interval, stops on opt-out and calls checkAndShowDialog. Its base part handles the test and
 * trial cases and reports whether a subclass may apply its own condition.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ToolboxCommon;
using Agent.Properties;
using App = Agent.App;

namespace Agent.ToolSupport
{
    public abstract class SuggestedToolPreferencesWithPeriod : SuggestedToolPreferences
    {
        public static readonly DependencyProperty CheckIntervalMinutesProp =
            DependencyProperty.Register("CheckIntervalMinutes", typeof(int), typeof(SuggestedToolPreferencesWithPeriod));

        protected abstract int CheckDefaultIntervalMinutes { get; }

        public int CheckIntervalMinutes => (int)GetValue(CheckIntervalMinutesProp);

        /// <summary>
        /// A stored value of zero or less falls back to the subclass default, for example 60
        /// minutes for SuggestedWindowOnTop.
        /// </summary>
        internal TimeSpan CheckInterval => TimeSpan.FromMinutes(CheckIntervalMinutes > 0 ? CheckIntervalMinutes : CheckDefaultIntervalMinutes);

        public SuggestedToolPreferencesWithPeriod(string itemName)
            : base(itemName)
        { }
    }

    abstract class SuggestedToolWithPeriodicalCheck<PrefsT> : TrialSuggestedTool<PrefsT> where PrefsT: SuggestedToolPreferencesWithPeriod
    {
        private DispatcherTimer _checkTimer = new DispatcherTimer();

        /// <summary>
        /// Prefs is created by the base constructor, so the interval can be read here. It is read
        /// again on every tick, so a changed preference applies from the next tick on.
        /// </summary>
        internal SuggestedToolWithPeriodicalCheck(SuggestedToolData data)
            : base(data)
        {
            _checkTimer.Tick += onCheckTimerTick;
            _checkTimer.Interval = Prefs.CheckInterval;
        }

        internal override void start()
        {
            base.start();

            // An opted-out tool never starts polling.
            if (!Prefs.DoNotSuggest)
                _checkTimer.Start();
        }

        private void onCheckTimerTick(object sender, EventArgs e)
        {
            _checkTimer.Interval = Prefs.CheckInterval;
            if (Prefs.DoNotSuggest)
            {
                stop();
                return;
            }

            checkAndShowDialog();
        }

        internal override void stop()
        {
            _checkTimer?.Stop();
            base.stop();
        }

        /// <summary>
        /// Returns false when it has already requested the dialog itself, which happens under test
        /// or when onTrialAction reports true. Otherwise it returns true only once NextDateToDetect
        /// has passed, and SuggestedWindowOnTop applies its own condition only on true.
        /// </summary>
        protected virtual bool checkAndShowDialog()
        {
            if (IsToolUnderTest)
            {
                showDialog();
                return false;
            }

            if (onTrialAction())
            {
                showDialog();
                return false;
            }

            return DateTime.UtcNow >= NextDateToDetect;
        }
    }

    class WindowOnTopSuggestionData : SuggestedToolData
    {
        internal override string ItemId => "WindowOnTop";
        internal override string DlgTitle => Strings.adWindowOnTopTitle;
        internal override string DlgText => Strings.adWindowOnTopText;
        internal override string DlgImgResource => "pack://application:,,,/ObvitorToolbox;component/Images/adWindowOnTop.png";
        /// <summary>
        /// This 6-day value differs from the inherited 7-day first delay, which enables the
        /// activation-day scheduling in determineNextDate during a trial.
        /// </summary>
        internal override TimeSpan TrialDelayInterval => TimeSpan.FromDays(6);
    }

    class SuggestedWindowOnTop : SuggestedToolWithPeriodicalCheck<SuggestedWindowOnTop.Preferences>
    {
        const int MAX_WINDOWS_COUNT = 10;
        const int CHECK_INTERVAL_MINUTES = 60;

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool EnumDesktopWindows(IntPtr hDesktop, EnumDelegate lpEnumCallbackFunction, IntPtr lParam);

        public class Preferences : SuggestedToolPreferencesWithPeriod
        {
            public static readonly DependencyProperty DetectWindowsCountProp =
                DependencyProperty.Register("DetectWindowsCount", typeof(int), typeof(SuggestedWindowOnTop.Preferences));

            public Preferences(string itemName)
                : base(itemName)
            { }

            public int DetectWindowsCount => (int)GetValue(DetectWindowsCountProp);

            /// <summary>
            /// A stored DetectWindowsCount of zero or less means the default of 10.
            /// </summary>
            internal int MaxWindowsCount => DetectWindowsCount > 0 ? DetectWindowsCount : MAX_WINDOWS_COUNT;

            protected override int CheckDefaultIntervalMinutes => CHECK_INTERVAL_MINUTES;
        }

        internal SuggestedWindowOnTop()
        : base(new WindowOnTopSuggestionData())
        { }

        /// <summary>
        /// Counts visible windows with a non-empty rectangle on the current desktop, which a null
        /// desktop handle selects. The callback always returns true so every window is enumerated,
        /// and the delegate stays referenced in a local during the synchronous call.
        /// </summary>
        private int getWindowsCount()
        {
            int wndsCount = 0;
            var callback = new EnumDelegate((hwnd, lp) =>
            {
                var wndInfo = new CloseApps.AppWindow(hwnd);
                if (wndInfo.IsVisible && !wndInfo.WindowRect.isEmpty())
                    ++wndsCount;

                return true;
            });
            EnumDesktopWindows(IntPtr.Zero, callback, IntPtr.Zero);

            return wndsCount;
        }

        /// <summary>
        /// Example: with the default limit, 11 qualifying windows trigger showDialog and 10 do not.
        /// showDialog still passes through the delay and the checks in validateAndShowDialog.
        /// </summary>
        protected override bool checkAndShowDialog()
        {
            if (!base.checkAndShowDialog())
                return false;

            if (getWindowsCount() > Prefs.MaxWindowsCount)
                showDialog();

            return true;
        }

        /// <summary>
        /// After an accepted dialog whose item can be highlighted, the WindowOnTop tool's
        /// "IsIntroShown" preference is set and saved.
        /// </summary>
        internal override void onDialogClosed(SuggestionDialog.CloseReasons closeReason, bool isDoNotSuggestChecked)
        {
            base.onDialogClosed(closeReason, isDoNotSuggestChecked);

            if (closeReason == SuggestionDialog.CloseReasons.Accept && getItemToHighLight() != null)
            {
                var prefs = new ToolPreferences("WindowOnTop");
                prefs.setValueRaw("IsIntroShown", true);
                prefs.save();
            }
        }

        public delegate bool EnumDelegate(IntPtr hWnd, int lParam);
    }
}
