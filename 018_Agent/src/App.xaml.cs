/*
 * Runs the agent's WPF application as a single-instance app: the first launch goes through
 * OnFirstInstance, and each later launch passes its arguments to OnSecondInstance. OnFirstInstance
 * records the arguments and does version and telemetry bookkeeping. It may relaunch itself
 * unelevated; otherwise it starts a named-event listener for forced exit and then calls Run, which
 * raises OnStartup. OnSecondInstance turns the forwarded command-line flags into panels on the
 * main window. An unhandled OutOfMemoryException gets a rate-limited garbage collection, and if
 * these exceptions keep coming the process restarts itself once through performRestart.
 */
using System;
using System.Runtime;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Diagnostics;
using System.Security.Principal;
using ToolboxCommon;
using ToolboxCommon.License;
using System.Threading;
using System.Windows.Threading;
using ToolboxCommon.Notifications;
using Agent.Properties;
using Agent.License.Views;
using Agent.UI;


using Agent.Views;
using Defines = ToolboxCommon.Defines;
using System.Windows.Automation.Provider;



namespace Agent
{
    public partial class App : ToolboxApplication, ISingleInstanceApp
    {
        /// <summary>
        /// Name of a system-wide event. Another process can signal it to make this agent quit;
        /// OnFirstInstance creates the handle and waits on it.
        /// </summary>
        internal static readonly string _exitFromAgentEventName = "ElratixToolboxExitFromAgentEvent";
        /// <summary>
        /// Starts at MinValue so that the first OutOfMemoryException always passes the 10-second
        /// check and triggers a collection at once.
        /// </summary>
        private DateTime _lastGCTime = DateTime.MinValue;
        private EventWaitHandle _exitFromAgentEvent;
        /// <summary>
        /// Counts OutOfMemoryExceptions raised since the last forced collection; reset to zero each
        /// time a collection runs.
        /// </summary>
        private int _outOfMemExceptionsCount;

        /// <summary>
        /// Starts as an empty collection so that checkRenewError and checkElevated can read it
        /// before OnFirstInstance stores the real arguments.
        /// </summary>
        internal static ReadOnlyCollection<string> CommandLineArgs { get; private set; } = new ReadOnlyCollection<string>(new List<string>());

        /// <summary>
        /// Added to the relaunch command line by checkElevated, so the unelevated copy does not try
        /// to drop elevation again.
        /// </summary>
        internal static readonly String noElevationArg = "--no-elevation";
        internal static readonly String createLinkArg = "--create-startup-link";
        internal static readonly String removeLinkArg = "--remove-startup-link";

        internal static readonly String execAfterResumeParam = "--resume-restore";

        internal static readonly String cepSendParam = "--cep-send";

        /// <summary>
        /// Passed to the restarted process by performRestart; its presence on the command line
        /// stops processSyncFlushErrors from triggering another restart.
        /// </summary>
        internal static readonly String restartOnMemoryErrorParam = "--restart-on-mem-error";

        internal static readonly String dbgUiDebug = "--ui-debug";
        internal static readonly String dbgWhatsNewParam = "--whatsnew";
        internal static readonly String dbgTutorialParam = "--tutorial";
        internal static readonly String dbgTrialParam = "--trial-banner";
        internal static readonly String dbgTrialExpiredParam = "--trial-expired-banner";

        internal static bool IsFirstLaunch { get; private set; } = false;
        internal static bool IsUpgradedVersion { get; private set; }
        internal static bool LaunchedAfterInstallation { get; private set; }

        public static AgentPreferences Prefs { get; } = new AgentPreferences();

        internal static CommonPreferences CommonPrefs { get; } = new CommonPreferences();
        /// <summary>
        /// Minimum number of seconds between two forced collections in processSyncFlushErrors.
        /// </summary>
        static readonly double GC_INTERVAL_SEC = 10.0;
        
        public App() : base()
        {
            DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(onDispatcherUnhandledException);
        }

        /// <summary>
        /// Only OutOfMemoryException is marked handled, so the dispatcher keeps running. Any other
        /// exception stops the tools and stays unhandled, so WPF's default handling for it
        /// continues.
        /// </summary>
        private void onDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            var ex = e.Exception as OutOfMemoryException;
            if (ex != null)
            {
                try
                {
                    processSyncFlushErrors(ex);
                    e.Handled = true;
                }
                catch (Exception ex1)
                {
                    // If the recovery itself throws, e.Handled stays false and the original
                    // exception goes on to default handling.
                    Logging.PTLog($"Fatal error on processing of OutOfMemoryException: {ex1}");
                }
            }
            else
            {
                ToolsCenter.stop();
            }
        }

        /// <summary>
        /// Rate-limits recovery from OutOfMemoryException. At most one full collection runs per 10
        /// seconds, and further exceptions inside that window are counted. Example: an exception at
        /// t=0 collects, then nine more before t=10 bring the count to 9 without effect, and a
        /// tenth restarts the process unless it was itself started with the restart flag.
        /// </summary>
        private void processSyncFlushErrors(OutOfMemoryException omEx)
        {
            if ((DateTime.Now - _lastGCTime).TotalSeconds >= GC_INTERVAL_SEC)
            {
                if (omEx.StackTrace.Contains("DUCE.Channel.SyncFlush"))
                {
                    Logging.PTLog("SyncFlush memory exception catched");
                }

                // Collects, waits for finalizers to run, then waits for the full collection to
                // finish before recording the time.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.WaitForFullGCComplete();
                _lastGCTime = DateTime.Now;
                _outOfMemExceptionsCount = 0;
            }
            else //epxecting GC.Collect to be executed shortly
            {
                // The command-line check reads the real process arguments, so a process that
                // performRestart started never restarts again for this reason.
                if (++_outOfMemExceptionsCount >= 10 && !Environment.GetCommandLineArgs().Contains(restartOnMemoryErrorParam))
                {
                    performRestart(restartOnMemoryErrorParam);
                }
            }
        }

        /// <summary>
        /// Overridden with an empty body, so the base class step has no effect in this app.
        /// </summary>
        protected override void addToExecutedList()
        {
        }

        /// <summary>
        /// Empty override: this app sets up its own exit wait through the named event in
        /// OnFirstInstance, not through the base handlers.
        /// </summary>
        protected override void startWaitForExitHandlers(WaitHandlersType type = WaitHandlersType.All)
        {
        }

        /// <summary>
        /// Runs inside Run(), so it executes after OnFirstInstance's version checks. A missing
        /// registry version means first launch, and the current assembly version is written in its
        /// place.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            Prefs.ApplicationID = getAppId();

            AgentTheme.register();
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/ObvitorToolbox;component/Themes/Themes.xaml") });

            var regVersion = UpdaterLogic.getRegLastVersion(ToolsIDs.ToolboxAgent);
            if (regVersion == null)
            {
                ToolboxCommon.CEP.log("FirstLaunch");
                IsFirstLaunch = true;
                regVersion = ToolboxCommon.Utils.getAssemblyVersion();
                // After this write, resetOrUpdateReferralValues below gets the current version, so
                // the 3.1 migration cannot apply on a first launch.
                UpdaterLogic.setRegLastVersion(ToolsIDs.ToolboxAgent, regVersion);
            }

            // On an upgrade, OnFirstInstance has already stored the new version through
            // checkIfRecentlyUpdated. This second call therefore sees the new version, and the
            // bonus value is not multiplied twice.
            resetOrUpdateReferralValues(regVersion);

            CEPGrab.checkLastCEPCondition();

            CEPGrab.processCommandLineParams(CommandLineArgs.ToArray());
        }

        /// <summary>
        /// Treats any assembly version above the stored one as an upgrade. In that case it may show
        /// the consent page to a signed-in user, shows the update notification and stores the new
        /// version. That write makes the result true only once per upgrade.
        /// </summary>
        public bool checkIfRecentlyUpdated(Version regVersion)
        {
            var asmVersion = Utils.getAssemblyVersion();
            IsUpgradedVersion = asmVersion > regVersion;

            if (IsUpgradedVersion)
            {
                if (!LicenseManager.License.IsLicenseForPDVirtualMachine() && LicenseManager.Account.IsSignedIn())
                {
                    LicenseManager.Account.GetConsentUrl(false, out var consentURL, out var _);
                    if (consentURL != null)
                    {
                        Utils.execInDispatcher(() =>
                        {
                            GDPRPage.show(consentURL);
                        });
                    }
                }

                ShowNotificationAboutCompletedUpdate();
                UpdaterLogic.setRegLastVersion(ToolsIDs.ToolboxAgent, asmVersion);
                return true;
            }

            return false;
        }

        public void resetOrUpdateReferralValues(Version regVersion)
        {
            var asmVersion = Utils.getAssemblyVersion();
            //Updating from previous version
            if (regVersion.Major == 3 && regVersion.Minor == 1 && asmVersion > new Version(3,5,0,0))
            {
                Logging.PTLog("Resetting referral banner to show again...");
                LicenseManager.Prefs.DoNotShowReferral = false;

                Logging.PTLog("Updating bonus activations to amount in months...");
                LicenseManager.Prefs.BonusActivationsToShow *= 3;
            }
        }

        /// <summary>
        /// On the very first run only, sends telemetry at exit and blocks for up to 60 seconds
        /// until the send callback signals. The flag is set first, so the next run skips this even
        /// if the wait times out.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);

            if (!Prefs.NonFirstRun)
            {
                Prefs.NonFirstRun = true;
                var evn = new AutoResetEvent(false);

                CEPGrab.sendCEP(true, () => evn.Set());
                evn.WaitOne(60000);
            }
        }

        /// <summary>
        /// Built and shown on the UI thread through execInDispatcher, because this method is
        /// reached from OnFirstInstance before Run starts the dispatcher loop.
        /// </summary>
        private void ShowNotificationAboutCompletedUpdate()
        {
            Utils.execInDispatcher(() =>
            {
                var notificatonCustom = new Notification(ToolboxCommon.Properties.Strings.tbCaption, "pack://application:,,,/Images/appIcon.ico")
                {
                    InformativeText = Strings.notifDetailsMsg,
                    Title = string.Format(Strings.notifUpdateTitle, ToolboxCommon.Properties.Strings.tbCaption),
                    ActionButtonTitle = Strings.details,
                    OtherButtonTitle = Strings.close,
                    ButtonAction = new OpenFileAction(Links.UpdateInfoUrl)
                };

                notificatonCustom.show();
            });
        }

        /// <summary>
        /// Version handling here covers only existing installs. A missing registry version is left
        /// for OnStartup, which treats it as a first launch.
        /// </summary>
        public void OnFirstInstance(string[] args)
        {
            for (int i = 0; i < args.Length; ++i)
            {
                Logging.PTLogExt($" Argument {i} = {args[i]}");
            }

            // Stored before checkElevated, which reads these arguments both to decide on elevation
            // and to build the relaunch command line.
            CommandLineArgs = new ReadOnlyCollection<string>(args);

            CEPGrab.init();
            var regVersion = UpdaterLogic.getRegLastVersion(ToolsIDs.ToolboxAgent);
            if (regVersion != null)
            {
                resetOrUpdateReferralValues(regVersion);
                LaunchedAfterInstallation = checkIfRecentlyUpdated(regVersion);
                if (LaunchedAfterInstallation)
                {
                    CEPGrab.sendCEP(true);
                }
            }

            ToolboxCommon.CEP.log(ToolboxCommon.CEP.ACTION_LAUNCH, new CEPDictionary { { "Type", _launchType } });

            // When checkElevated returns true, a new unelevated process has been started and
            // Shutdown requested, so Run is skipped and only the quit event below is logged.
            if (!checkElevated())
            {
                HandleURISchema(args);
                
                isAutoTestActivated = LicenseApplyInfo.isRunFromTestWithAutoLicense(args);
                isAutoTestWOLicense = Array.IndexOf(args, ToolboxCommon.Defines.RunAsTestArgument) >= 0;
                Logging.PTLogExt($"First Instance IsAutoTestActivated:{isAutoTestActivated} IsAutoTestWOLicense: {isAutoTestWOLicense}");

                // Auto-reset named event shared with other processes. The wait is registered once
                // with an infinite timeout, and TaskInfo carries the registration so the callback
                // can unregister it.
                _exitFromAgentEvent = new EventWaitHandle(false, EventResetMode.AutoReset, _exitFromAgentEventName);
                var taskInfo = new TaskInfo();
                taskInfo.Handle = ThreadPool.RegisterWaitForSingleObject(_exitFromAgentEvent, exitFromAgentCallback, taskInfo, Timeout.Infinite,
                                        true);
                IPNSupport.init();

                // Blocks until the application shuts down; the quit log below runs only
                // afterwards.
                Run();
            }

            ToolboxCommon.CEP.log(ToolboxCommon.CEP.ACTION_QUIT);
        }

        /// <summary>
        /// Only acts when some argument starts with the referral-details prefix. Constructing a Uri
        /// from the first argument throws for a malformed value, which skips the referral window
        /// and only logs the error.
        /// </summary>
        private void HandleURISchema(string[] args)
        {
            try
            {
                if (args.Length > 0)
                {
                    var toolboxArg = args.FirstOrDefault(x => x.StartsWith(ToolboxCommon.Defines.LaunchReferralDetailsPrm));
                    if (toolboxArg != null)
                    {
                        ToolboxCommon.CEP.log("ShowToolboxClicked", CEPEvents.ShowToolboxFromReferral);
                            
                        new Uri(args[0].Trim());
                        LicenseManager.Account.GetReferralProgramStatus(out var isInProgram);

                        if (isInProgram)
                        {
                            ToolboxCommon.CEP.log("ReferralWindowShown", new CEPDictionary { { "ShownFrom", ReferralShownFrom.UriSchema.ToString() } });
                            MainWnd.showShareReferralWindow();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.PTLog("An error occurred when handling URI: {0}", ex);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when the named event is signaled. It unregisters the wait
        /// and marshals shutdown to the UI thread.
        /// </summary>
        private void exitFromAgentCallback(object state, bool timedOut)
        {
            if (state is TaskInfo taskInfo && taskInfo.Handle != null)
            {
                taskInfo.Handle.Unregister(null);
            }

            Utils.execInDispatcher(exitOnForceQuit);
        }

        /// <summary>
        /// Logs and sends telemetry, and removes the tray icon before shutting down.
        /// Environment.Exit then ends the process at once instead of waiting for the dispatcher to
        /// wind down.
        /// </summary>
        private void exitOnForceQuit()
        {
            ToolboxCommon.CEP.log(ToolboxCommon.CEP.ACTION_STOP, new CEPDictionary { { "Reason", "force-quit" } });
            CEPGrab.sendCEP(false);
            MainWnd?.removeTrayIcon();
            Shutdown();
            Environment.Exit(0);
        }

        /// <summary>
        /// An admin user without the no-elevation flag or auto-test mode is relaunched unelevated.
        /// The original arguments, the flag and this process id are joined into a single argument
        /// string.
        /// </summary>
        private bool checkElevated()
        {
            if (!ToolboxCommon.Utils.isCurrentUserAdmin() || CommandLineArgs.Contains(noElevationArg) || isAutoTestActivated)
                return false;

            String args = ToolboxCommon.Utils.argumentListToString(CommandLineArgs);
            args = String.Format("{0} {1} {2}", args, noElevationArg, Process.GetCurrentProcess().Id);

            ToolboxCommon.Utils.executeProcessUnelevated(Assembly.GetEntryAssembly().Location, new string[] { args });

            Shutdown();
            return true;
        }
        
        internal static bool isAutoTestActivated { get; set; }
        internal static bool isAutoTestWOLicense { get; set; }

        /// <summary>
        /// Receives the arguments of a later launch. Without a main window, only the
        /// account-licenses panel request and the IPN check are processed. Otherwise the else-if
        /// chain handles just the first recognized flag, and the shared steps after it always run.
        /// </summary>
        public void OnSecondInstance(string[] args)
        {
            for (int i = 0; i < args.Length; ++i)
            {
                Logging.PTLogExt($" Argument {i} = {args[i]}");
            }

            if (args.Contains(Defines.AgentShowAccountLicenses))
            {
                ToolboxCommon.CEP.log("ShowToolboxClicked", CEPEvents.ShowToolboxSecondLaunch, CEPEvents.SecondLaunchShowSubscriptions);
                MainWnd?.showAccountLicensesPanel();
            }

            IPNSupport.checkCommandLine(args);

            if (MainWnd != null)
            {
                MainWnd.onSecondInstance();
                
                // Each flag is tested in this order. A command line carrying both the preferences
                // and about flags opens preferences only.
                if (args.FirstOrDefault(x => x == Defines.AgentShowPrefenecesParam) != null)
                {
                    ToolboxCommon.CEP.log("ShowToolboxClicked", CEPEvents.ShowToolboxSecondLaunch, CEPEvents.SecondLaunchPreferences);

                    MainWnd.showPrerencesPanel();
                }
                else if (args.FirstOrDefault(x => x == Defines.AgentShowAboutParam) != null)
                {
                    ToolboxCommon.CEP.log("ShowToolboxClicked", CEPEvents.ShowToolboxSecondLaunch, CEPEvents.SecondLaunchAbout);

                    MainWnd.showAbout(false);
                }
                else if (args.FirstOrDefault(x => x == Defines.AgentCheckLicenseParam) != null)
                {
                    ToolboxCommon.CEP.log("ShowToolboxClicked", CEPEvents.ShowToolboxSecondLaunch, CEPEvents.SecondLaunchCheckLicenseExpired);

                    MainWnd.checkLicenseAndShowPanel(false);
                }
                else if (args.Contains(Defines.AgentCheckReinstallParam))
                {
                    ToolboxCommon.CEP.log("ShowToolboxClicked", CEPEvents.ShowToolboxSecondLaunch, CEPEvents.SecondLaunchCheckReinstall);

                    MainWnd.checkReinstallNeeded();
                }
                else if (args.Contains(Defines.AgentShowAccountLicenses))
                {
                    ToolboxCommon.CEP.log("ShowToolboxClicked", CEPEvents.ShowToolboxSecondLaunch, CEPEvents.SecondLaunchCheckReinstall);
                }
                else if (args.Contains(Defines.AgentShowRenewErrorParam))
                {
                    ToolboxCommon.CEP.log("ShowToolboxClicked", CEPEvents.ShowToolboxSecondLaunch, CEPEvents.SecondLaunchRenewError);

                    // Passing args means the renew code is read from this launch's arguments, and
                    // the stored CommandLineArgs stay unchanged.
                    var error = checkRenewError(args);
                    if (error.IsFailed())
                    {
                        ViewsManager.showRenewError(error);
                    }
                }
                else if (args.Contains(Defines.AgentSearchForToolsPrm))
                {
                    MainWnd.showPanel(true);
                    if (ViewsManager.CurrentPanelType != LicensePanels.General)
                    {
                        ViewsManager.switchPanel(LicensePanels.General, false);
                    }

                    ToolboxCommon.CEP.log("SearchForTool");

                    // The search bar opens 200 ms after the General panel is shown and selected.
                    Utils.performActionAfterTimeout(200, () =>
                    {
                        MainView.showSearchBar();
                    });
                }
                else
                {
                    ToolboxCommon.CEP.log("ShowToolboxClicked", CEPEvents.ShowToolboxSecondLaunch);
                    int toolIndex = Array.IndexOf(args, Defines.AgentToolForbiddenParam);
                    int toolInIndex = Array.IndexOf(args, Defines.AgentToolNotInPackParam);

                    // The tool name is the argument right after the flag. A forbidden-tool flag
                    // given last still opens the panel with a null name, while a not-in-pack flag
                    // given last shows nothing.
                    if (toolIndex >= 0)
                    {
                        if (toolIndex < args.Length - 1)
                        {
                            MainWnd.showForbiddenToolPanel(args[toolIndex + 1], false);
                        }
                        else
                        {
                            MainWnd.showForbiddenToolPanel(null, false);
                        }
                    }
                    else if (toolInIndex >= 0)
                    {
                        if (toolInIndex < args.Length - 1)
                        {
                            MainWnd.showForbiddenToolPanel(args[toolInIndex + 1], true);
                        }
                    }

                }

                UIHelpers.performActionByArgs(args);

                CEPGrab.processCommandLineParams(args);
                
                HandleURISchema(args);

                MainWnd.showPanel(true);                
                // Focus is restored 500 ms after the panel is shown instead of right away.
                Utils.performActionAfterTimeout(500, () => MainWnd.bringBackToFocus(false));

                Logging.PTLogExt($"Second Instance: IsAutoTestActivated:{isAutoTestActivated}");

                if (LicenseApplyInfo.isRunFromTestWithAutoLicense(args))
                {
                    MainWnd.updateLicensePanels();
                    ViewsManager.switchPanel(LicensePanels.General, false);
                }
            }
        }

        protected override void checkReinstallNeeded()
        {
        }

        /// <summary>
        /// Finds the renew-error flag and parses the next argument as an error code. Example: with
        /// the stored arguments [x, flag, 42] and args null, it returns Result(42) and the stored
        /// list becomes [x], so the code is handled once. A missing value or a non-integer one
        /// yields SUCCESS.
        /// </summary>
        public static Result checkRenewError(string[] args = null)
        {
            var cmdArgs = new List<string>(args == null ? CommandLineArgs.ToArray() : args);
            int index = cmdArgs.IndexOf(Defines.AgentShowRenewErrorParam);
            if (index >= 0 && index < cmdArgs.Count - 1)
            {
                if (int.TryParse(cmdArgs[index + 1], out int code))
                {
                    if (args == null)
                    {
                        cmdArgs.RemoveRange(index, 2);
                        CommandLineArgs = new ReadOnlyCollection<string>(cmdArgs);
                    }
                    return new Result(code);
                }
            }

            return Result.SUCCESS;
        }

        /// <summary>
        /// Uses Application.MainWindow when it is a MainWindow. Otherwise it promotes the first
        /// open MainWindow to that role, so later reads take the fast path. It returns null if
        /// there is no application or no such window.
        /// </summary>
        internal static MainWindow MainWnd
        {
            get
            {
                if (Application.Current != null)
                {
                    if (Application.Current.MainWindow is MainWindow wnd)
                        return wnd;

                    foreach (Window w in Application.Current.Windows)
                    {
                        if (w is MainWindow wnd1)
                        {
                            Application.Current.MainWindow = wnd1;
                            return wnd1;
                        }
                    }
                }

                return null;
            }
        }

        protected override string getToolboxAgentAppId()
        {
            return getAppId();
        }

        /// <summary>
        /// Starts a new unelevated copy, then quits this one. Example: process arguments [exe,
        /// restartFlag, 1234, -x] drop the exe, then the flag together with its old process id,
        /// leaving [-x]. The silent-start flag is then added if the window is hidden, or removed if
        /// it is shown. The result is [restartFlag, currentPid, -x, ...].
        /// </summary>
        internal static void performRestart(string restartCommand)
        {
            List<string> args = new List<string>(Environment.GetCommandLineArgs().Skip(1));

            int index = args.IndexOf(restartCommand);
            if (index >= 0)
            {
                args.RemoveAt(index);
                // The value after the flag is removed only if one exists, so a flag at the end of
                // the list does not cause an out-of-range removal.
                if (index < args.Count)
                {
                    args.RemoveAt(index);
                }
            }

            index = args.IndexOf(Defines.AgentSilentStartParam);
            if (MainWnd == null || !MainWnd.IsShown)
            {
                if (index < 0)
                {
                    args.Add(Defines.AgentSilentStartParam);
                }
            }
            else if (index >= 0)
            {
                args.RemoveAt(index);
            }

            args.Insert(0, restartCommand);
            args.Insert(1, Process.GetCurrentProcess().Id.ToString());

            Utils.executeProcessUnelevated(Assembly.GetEntryAssembly().Location, args.ToArray());

            // Shutdown errors are swallowed so that a failure while quitting does not disturb the
            // restart already launched.
            try
            {
                MainWnd?.quit();
                ToolsCenter.stop();
                Application.Current?.Shutdown();
            }
            catch {}
        }
    }
}
