using System.Windows;
using StateCommon;
using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.License;

namespace PresentationMode
{
    public partial class App : ToolboxApplication, ISingleInstanceApp, IInitializable
    {
        public static PresentationModePrefs Prefs { get; } = new PresentationModePrefs();
        public static CommonPreferences CommonPrefs { get; } = new CommonPreferences();

        /// <summary>
        /// Background while presentation mode is on, GUI while its window is open; written to the
        /// PRES_MODE_MAP_ID shared memory, where the agent and BreakTime read it.
        /// </summary>
        internal RunningMode _runningMode = RunningMode.None;

        private readonly SharedMemory _stateMemory = new SharedMemory(StateDefines.PRES_MODE_MAP_ID);
        private HideDesktopController _hideDesktop;
        private DoNotDisturbController _doNotDisturb;
        private DoNotSleepController _doNotSleep;
        private StateController _turnOffTimer;
        private DurationOption _turnOffDuration;
        private MainWindow _window;

        private static readonly ToolIdentity _toolId = new ToolIdentity("PresentationMode");
        private readonly Client _toolChannel = new Client(_toolId);

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The mode stays on with no window open; the tool ends when its running mode is None.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            if (closeOnLicenseExpired())
                return;
            handleArgs(e.Args);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Closed by the agent or the system while on: the states are given back.
            if (_runningMode.HasFlag(RunningMode.Background))
                switchStates(false);
            _stateMemory.SetData(RunningMode.None);
            _stateMemory.Close();
            base.OnExit(e);
            _toolChannel.SetToolState(ToolStates.Off);
        }

        public void OnFirstInstance(string[] args)
        {
            _toolChannel.OnExitFromTool += s => Shutdown();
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
                _window?.Close();
                LicenseManager.finishOnLicenseError();
                return true;
            }
            return false;
        }

        /// <summary>
        /// --about and --prefs open the window; a start without them turns the mode on, or off
        /// when it is on.
        /// </summary>
        private void handleArgs(string[] args)
        {
            var type = GetStateToolTypeFromArgs(args);
            if (type == ApplicationType.Normal)
            {
                changeRunningMode(StateDefines.CalculateNewRunningMode(_runningMode, args));
                return;
            }
            var panel = type == ApplicationType.About ? PanelTypes.About : PanelTypes.Preferences;
            CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary() { { "Window", panel.ToString() } });
            if (_window == null)
            {
                _window = new MainWindow(panel);
                _window.Closed += (s, e) => { _window = null; changeRunningMode(_runningMode & ~RunningMode.GUI); };
            }
            else
                _window.showPanel(panel);
            _window.Show();
            _window.restoreAndActivate();
            changeRunningMode(_runningMode | RunningMode.GUI);
        }

        private void changeRunningMode(RunningMode mode)
        {
            bool on = mode.HasFlag(RunningMode.Background);
            bool wasOn = _runningMode.HasFlag(RunningMode.Background);
            _runningMode = mode;
            if (on != wasOn)
            {
                switchStates(on);
                ScheduleTurningOffIfNeeded();
                CEP.log(on ? CEP.ACTION_START : CEP.ACTION_STOP);
            }
            _stateMemory.SetData(_runningMode);
            _toolChannel.SetToolState(on ? ToolStates.On : ToolStates.Off);
            if (_runningMode == RunningMode.None)
                Shutdown();
        }

        /// <summary>
        /// Turns the states chosen in the preferences on or off together.
        /// </summary>
        private void switchStates(bool on)
        {
            if (Prefs.HideDesktop)
                ChangeHideDesktopState(on);
            if (Prefs.DoNotDisturb)
                ChangeDoNotDisturbState(on);
            if (Prefs.DoNotSleep)
                ChangeSleepMode(on);
        }

        public void ChangeHideDesktopState(bool hide)
        {
            _hideDesktop ??= new HideDesktopController();
            _hideDesktop.iconsVisible = !hide;
        }

        public void ChangeDoNotDisturbState(bool on)
        {
            _doNotDisturb ??= new DoNotDisturbController(false);
            if (on)
                _doNotDisturb.switchOnDND();
            else
                _doNotDisturb.TurnOff();
        }

        public void ChangeSleepMode(bool on)
        {
            _doNotSleep ??= new DoNotSleepController(DurationOption.Forever);
            if (on)
                _doNotSleep.enableDoNotSleepMode();
            else
                _doNotSleep.disableDoNotSleepMode();
        }

        /// <summary>
        /// While the mode is on, the chosen duration runs from when it was turned on or chosen;
        /// when it is over the mode turns off. A timer replaced by a newer one does nothing.
        /// </summary>
        public void ScheduleTurningOffIfNeeded()
        {
            if (!_runningMode.HasFlag(RunningMode.Background))
            {
                _turnOffTimer = null;
                return;
            }
            // The preferences panel reports its duration when it opens; the same duration keeps
            // its running timer.
            if (_turnOffTimer != null && _turnOffDuration == Prefs.PresentationDuration)
                return;
            _turnOffDuration = Prefs.PresentationDuration;
            var timer = new StateController(_turnOffDuration);
            timer.OnTurnOffTimerTicked += () =>
            {
                if (timer == _turnOffTimer)
                    changeRunningMode(_runningMode & ~RunningMode.Background);
            };
            _turnOffTimer = timer;
        }
    }
}
