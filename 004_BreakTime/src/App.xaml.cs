using System;
using System.Windows;
using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.License;

namespace BreakTime
{
    public partial class App : ToolboxApplication, ISingleInstanceApp, IInitializable
    {
        /// <summary>
        /// Created before Scheduler is first touched: its static constructor reads the preferences.
        /// </summary>
        public static BreakTimePrefs Prefs { get; } = new BreakTimePrefs();

        internal static MainWindow MainWnd { get; private set; }

        /// <summary>
        /// True on the tool's first start (no launch date saved yet): the main panel shows its
        /// first-time view.
        /// </summary>
        internal static bool IsFirstLaunchBehavior { get; private set; }

        private static readonly ToolIdentity _toolId = new ToolIdentity("BreakTime");
        private readonly Client _toolChannel = new Client(_toolId);

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            if (closeOnLicenseExpired())
                return;
            IsFirstLaunchBehavior = Prefs.LastLaunchDate == DateTime.MinValue;
            Prefs.LastLaunchDate = DateTime.Now;

            Scheduler.OnTimerTicked += s => MainWnd?.updateTimeCountdown(s);
            Scheduler.OnNextBreakTimeChanged += d => MainWnd?.onNextBreakTimeChanged(d);
            Scheduler.OnRestartWorkTimer += d => MainWnd?.onRestartWorkTimer(d);
            Scheduler.OnUserIdleEqualToBreakDuration += () => MainWnd?.hideNextBreakTime();
            Scheduler.OnReActivateUser += () => MainWnd?.onReActivateUser();
            Scheduler.OnWorkHoursResumed += () => MainWnd?.onWorkHoursResumed();
            Scheduler.OnWorkHoursFinished += () => MainWnd?.onWorkHoursFinished();
            Scheduler.OnWorkDurationOver += BreakNotifications.TimeForBreak;

            handleArgs(e.Args);
            // Tracking left on at the last exit goes on at start; else the next scheduled start,
            // armed when Scheduler is first touched, waits for the user.
            if (Prefs.IsTracking)
                Scheduler.startWorkTracking();
            else
                Scheduler.WorkScheduleTimer.Stop();
            _toolChannel.SetToolState(ToolStates.On);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            _toolChannel.SetToolState(ToolStates.Off);
        }

        public void OnFirstInstance(string[] args)
        {
            _toolChannel.OnExitFromTool += s => MainWnd?.ForceClose();
            CEP.log(CEP.ACTION_LAUNCH, new CEPDictionary() { { "Type", _launchType } });
            Run();
            CEP.log(CEP.ACTION_QUIT);
        }

        public void OnSecondInstance(string[] args)
        {
            if (closeOnLicenseExpired())
                return;
            handleArgs(args);
        }

        private bool closeOnLicenseExpired()
        {
            if (!LicenseManager.canContinueWork())
            {
                MainWnd?.ForceClose();
                LicenseManager.finishOnLicenseError();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tracking started outside the work schedule waits for its next start, as at the tool's start.
        /// </summary>
        private static void startTracking()
        {
            Scheduler.startWorkTracking();
            if (Prefs.UseWorkSchedule && Scheduler.IsOutsideSchedule)
                Scheduler.startNextWorkSchedule();
        }

        /// <summary>
        /// Stopped tracking stays stopped: the next scheduled start is dropped too.
        /// </summary>
        private static void stopTracking()
        {
            Scheduler.switchOffWorkTracking();
            Scheduler.WorkScheduleTimer.Stop();
        }

        /// <summary>
        /// --about and --prefs open their panels; otherwise the break panel. The window is made
        /// once; closing it ends the tool, and with it the tracking.
        /// </summary>
        private void handleArgs(string[] args)
        {
            var type = GetStateToolTypeFromArgs(args);
            PanelTypes panel = type == ApplicationType.About ? PanelTypes.About
                             : type == ApplicationType.Preference ? PanelTypes.Preferences : (PanelTypes)BreakTime.MainWindow.BREAK_PANEL;
            if (type != ApplicationType.Normal)
                CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary() { { "Window", type.ToString() } });
            if (MainWnd == null)
            {
                MainWnd = new MainWindow(panel);
                MainWnd.OnTrackingStarted += startTracking;
                MainWnd.OnTrackingStopped += stopTracking;
                MainWnd.Closed += (s, e) => MainWnd = null;
                MainWindow = MainWnd;
            }
            else
                MainWnd.showPanel(panel);
            // The agent restarts a tracking tool at login with --to-restore: it tracks with its
            // window made, so that the tool lives on between breaks and closes on the agent's
            // request, but not shown.
            if (isRestoreRestart)
                return;
            MainWnd.Show();
            MainWnd.restoreAndActivate();
        }
    }
}
