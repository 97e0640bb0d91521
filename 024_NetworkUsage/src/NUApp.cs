/*
 * Drives the tool's lifetime as a single-instance WPF application. OnFirstInstance may stop early,
 * when a logon launch finds OpenOnStart off or the license check fails. Otherwise it closes the
 * main window when the tool channel signals exit, then calls Run, which raises Startup. OnStartup
 * marks the tool active over the channel, opens the requested panel through performAction and
 * starts Observer. A later instance passes its arguments to performAction on the existing window.
 * OnExit logs the quit, marks the tool inactive and stops Observer before the base shutdown.
 */
using System;
using System.Linq;
using System.Windows;
using ToolboxCommon;

namespace NetworkUsage
{
    public partial class NUApp : ToolboxApplication, ISingleInstanceApp, IInitializable
    {
        internal static MainWindow MainWindow { get; private set; }
        internal static FloatingWindow FloatingWindow { get; private set; }
        /// <summary>
        /// Casts Application.Current to NUApp, so it only works while this class is the running
        /// application.
        /// </summary>
        internal static ToolboxCommon.Communication.Client ToolChannel
            => ((NUApp)NUApp.Current)._toolChannel;
        public static NUPreferences Prefs { get; } = new NUPreferences();

        private static readonly ToolboxCommon.Communication.ToolIdentity _toolId = new ToolboxCommon.Communication.ToolIdentity("NetworkUsage");
        private ToolboxCommon.Communication.Client _toolChannel = new ToolboxCommon.Communication.Client(_toolId);


        protected override void OnExit(ExitEventArgs e)
        {
            CEP.log(CEP.ACTION_QUIT);
            sendActiveState(false);
            Observer.stop();
            base.OnExit(e);
        }

        public void OnFirstInstance(string[] args)
        {
            // Reads the process's own command line, while the check below reads the args passed
            // in.
            bool autoStarted = Environment.GetCommandLineArgs().Contains(ToolboxCommon.ToolScheduler.OnLogonTaskSuffix);
            CEP.log(CEP.ACTION_LAUNCH, new CEPDictionary() { { "Type", _launchType }, { "AutoStarted", autoStarted ? "1" : "0" } });
            if(!Prefs.OpenOnStart && args.Contains(ToolboxCommon.ToolScheduler.OnLogonTaskSuffix))
            {
                CEP.log(CEP.ACTION_QUIT, new CEPDictionary() { { "Reason", "Wrong start on logon" } });
                return;
            }
            if (closeOnLicenseExpired())
            {
                CEP.log(CEP.ACTION_QUIT, new CEPDictionary() { { "Reason", "License expired" } });
                return;
            }

            // Closing the main window here lets a shutdown request on the tool channel end the
            // application.
            _toolChannel.OnExitFromTool += (ToolboxCommon.Communication.Client s) =>
            {
                MainWindow?.Close();
            };
            Run();
            CEP.log(CEP.ACTION_QUIT);
        }

        public void OnSecondInstance(string[] args)
        {
            if (!closeOnLicenseExpired())
            {
                performAction(args);
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            #region Pre-init
            sendActiveState(true);
            #endregion

            #region Init
            performAction(Environment.GetCommandLineArgs());
            #endregion

            #region Post-init
            Observer.run();
            #endregion
        }

        internal static void initFloatingWindow()
        {
            FloatingWindow = new FloatingWindow();
            FloatingWindow.Show();
        }

        /// <summary>
        /// A normal start opens the networks panel, --prefs the preferences, --about the About panel. The main window is created
        /// once and reused. Its Closed handler clears the field so that a later call builds a new
        /// one.
        /// </summary>
        void performAction(string[] args)
        {
            ApplicationType type = GetStateToolTypeFromArgs(args);
            // Any type other than Normal or Preference keeps this default of About.
            PanelTypes viewType = PanelTypes.About;
            switch (type)
            {
                case ApplicationType.Normal:
                    // The networks panel id is a MainWindow constant cast to PanelTypes.
                    viewType = (PanelTypes)NetworkUsage.MainWindow.NETWORKS_PANEL_ID;
                    break;
                case ApplicationType.Preference:
                    viewType = PanelTypes.Preferences;
                    break;
            }
            if (MainWindow == null)
            {
                MainWindow = new MainWindow(viewType);
                MainWindow.Closed += (object s, EventArgs e) => { MainWindow = null; };
            }
            else
            {
                MainWindow.showPanel(viewType);
            }
            // A logon-task launch shows the window minimized. Any other launch brings it to the
            // front.
            if (args.Contains(ToolboxCommon.ToolScheduler.OnLogonTaskSuffix))
            {
                MainWindow.WindowState = WindowState.Minimized;
                MainWindow.Show();
            }
            else
            {
                MainWindow.Show();
                MainWindow.restoreAndActivate();
            }
        }

        internal static void quit()
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Returns true after calling finishOnLicenseError, so callers skip their normal work when
        /// the license forbids it.
        /// </summary>
        bool closeOnLicenseExpired()
        {
            if (!ToolboxCommon.License.LicenseManager.canContinueWork())
            {
                ToolboxCommon.License.LicenseManager.finishOnLicenseError();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Maps the flag to ToolStates.On or Off for the tool channel. It is called with true in
        /// OnStartup and false in OnExit.
        /// </summary>
        internal void sendActiveState(bool active)
        {
            _toolChannel.SetToolState(active ? ToolStates.On : ToolStates.Off, false);
        }
    }
}
