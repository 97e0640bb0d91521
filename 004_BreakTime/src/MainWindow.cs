/*
 * Hosts the break-timer tool window, which has three panels: the break panel, an About panel and a
 * Preferences panel. preparePanels creates the main and preference panels, registers them and
 * subscribes to their events. Preference changes are routed back into the main panel's tracking
 * text and into Scheduler timer restarts. The internal methods let outside code push next-break
 * times, countdown seconds and schedule state into the main panel's duration view. Start/stop
 * clicks are turned into the OnTrackingStarted or OnTrackingStopped events, chosen by
 * App.Prefs.IsTracking.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Input;
using ToolboxCommon;

namespace BreakTime
{
    public partial class MainWindow : ToolMainWindow
    {
        #region Fields
        private MainPanel _mainPanel;
        private PrefPanel _prefPanel;
        public const int BREAK_PANEL = 5;
        /// <summary>
        /// Width for the Preferences panel, read once from the UI culture. A Japanese UI gets 430,
        /// any other language gets 386.
        /// </summary>
        internal static readonly int PREFS_PANEL_MAXWIDTH = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ja" ? 430 : 386;
        #endregion
        #region Events

        public event Action OnTrackingStopped;
        public event Action OnTrackingStarted;
        #endregion
        #region Constructor

        public MainWindow(PanelTypes panel) : base(panel)
        {
            InitializeComponent();
            // Width and MaxWidth are set together so the window cannot grow wider than this.
            // Preferences gets PREFS_PANEL_MAXWIDTH and any other panel gets 300.
            Width = MaxWidth = panel == PanelTypes.Preferences ? PREFS_PANEL_MAXWIDTH : 300;
        }
        #endregion
        #region Properties

        /// <summary>
        /// True while Scheduler reports a negative number of seconds until the end of work, or
        /// while the main panel says it is counting down. The schedule handler checks this so it
        /// does not restart the work timer during a countdown.
        /// </summary>
        private bool IsCurrentlyCountingDown => Scheduler.SecondsUntilEndWork < 0 || _mainPanel.IsCountingDown;
        internal MainPanel MainPanel => _mainPanel;
        #endregion
        #region Overrides

        protected override void preparePanels(ToolPanelCollection panels)
        {
            _mainPanel = new MainPanel();
            _mainPanel.StartStopClicked += onStartStopClicked;

            _prefPanel = new PrefPanel();
            _prefPanel.BreakOrWorkDurationChanged += onBreakOrWorkDurationChanged;

            // The main panel's limit is the larger of its own defined maximum and the preferences
            // width. With a Japanese UI, 430 wins unless DEFINED_MAXWIDTH is larger.
            panels.setPanelMaxWidth(_mainPanel, Math.Max(MainPanel.DEFINED_MAXWIDTH, PREFS_PANEL_MAXWIDTH));
            _prefPanel.OnWorkScheduleSettingChanged += onWorkScheduleSettingChanged;
            panels.add(BREAK_PANEL, _mainPanel, CommonResources["MainBreakImg"], CommonResources["MainBreakImgPressed"], BreakTime.Properties.Strings.tabBreakTime);
            panels.add(PanelTypes.About, new AboutPanel(), null);
            panels.add(PanelTypes.Preferences, _prefPanel, null);
        }

        protected override bool beforeSwitchAnimation(int prevIdx, int nextIdx)
        {
            // set focus on the top panel
            FocusManager.SetFocusedElement(this, _topPanel);
            // nextIdx is a position, so it is mapped to a panel id before the same width rule as
            // the constructor is applied. SizeToContent.Height lets the height follow the content
            // while the width stays fixed.
            Width = MaxWidth = getPanelIdByIndex(nextIdx) == (int)PanelTypes.Preferences ? PREFS_PANEL_MAXWIDTH : 300;
            SizeToContent = SizeToContent.Height;
            return base.beforeSwitchAnimation(prevIdx, nextIdx);
        }

        #endregion
        #region Event Handlers

        private void onWorkScheduleSettingChanged(bool switchState)
        {
            // Nothing happens while tracking is off.
            if (App.Prefs.IsTracking)
            {
                // With the switch off, only the work timer is restarted, and only when no
                // countdown is running.
                if (!switchState)
                {
                    if (!IsCurrentlyCountingDown)
                    {
                        Scheduler.restartWorkDurationTimer();
                    }
                }
                else
                {
                    if (!Scheduler.IsOutsideSchedule)
                    {
                        if (!IsCurrentlyCountingDown)
                        {
                            Scheduler.restartWorkDurationTimer();
                        }
                        this._mainPanel.createAndLoadTrackingText();
                    }
                    else
                    {
                        // Outside the schedule, tracking is switched off, any open break window is
                        // closed and the next work schedule is started before the not-tracking
                        // view is shown.
                        Scheduler.switchOffWorkTracking();
                        BreakNotifications.CloseBreakWindow();
                        Scheduler.startNextWorkSchedule();
                        this._mainPanel.showNotTrackingOutsideSchedule();
                    }
                }
            }
        }
        private void onStartStopClicked()
        {
            // Which event fires depends on IsTracking as read when the click is handled: true
            // raises started, false raises stopped.
            if (App.Prefs.IsTracking)
            {
                OnTrackingStarted?.Invoke();
            }
            else
            {
                OnTrackingStopped?.Invoke();
            }
        }

        private void onBreakOrWorkDurationChanged(bool isWork)
        {
            this._mainPanel.changeTrackingDescription(isWork);
        }

        #endregion
        #region Public Functions
        internal void closeFirstTimePanel()
        {
            // Preferences is shown first, then the main panel is reset to its Stopped view.
            showPanel(PanelTypes.Preferences);
            _mainPanel.showView(BreakTime.MainPanel.Views.Stopped);
        }

        public void ForceClose()
        {
            Close();
        }

        internal void onNextBreakTimeChanged(DateTime newDate)
        {
            DateTime trackedtime = DateTime.UtcNow;
            this._mainPanel.DurationView.showNextBreak(true);
            this._mainPanel.updateNextBreakTimeInPanel(newDate);

            // Seconds from newDate to now. A break 90 seconds in the future gives -90.
            this._mainPanel.DurationView.updateTimeCountdown((int)(trackedtime - newDate).TotalSeconds);

        }

        internal void onRestartWorkTimer(DateTime? newDate)
        {
            this._mainPanel.createAndLoadTrackingText();
            this._mainPanel.DurationView.showNextBreak(true);
            this._mainPanel.updateNextBreakTimeInPanel(newDate);

        }
        internal void updateTimeCountdown(int elapsedSeconds)
        {
            this._mainPanel.DurationView.updateTimeCountdown(elapsedSeconds);

        }

        internal void hideNextBreakTime()
        {
            this._mainPanel.DurationView.showNextBreak(false);
        }

        internal void onReActivateUser()
        {
            this._mainPanel.DurationView.showNextBreak(true);
            // null is passed as the next-break time here.
            this._mainPanel.updateNextBreakTimeInPanel(null);
        }
        internal void onWorkHoursResumed()
        {
            this._mainPanel.createAndLoadTrackingText();
        }

        internal void onWorkHoursFinished()
        {
            this._mainPanel.showNotTrackingOutsideSchedule();
        }
        #endregion
    }
}
