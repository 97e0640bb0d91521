using System;
using System.Linq;
using System.Windows;
using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.License;

namespace SwitchResolution
{
    public class EntryPoint : EntryPointBase<EntryPoint, App>
    {
        [STAThread]
        public static void Main(string[] args)
        {
            EntryPointBase<EntryPoint, App>.Start(ToolsGuids.SwitchResolution, Properties.Strings.toolName, args);
        }
    }

    public partial class App : ToolboxApplication, ISingleInstanceApp, IInitializable
    {
        internal const string NotificationRevertArg = "--notification-revert";

        public static SwitchResolutionPrefs Prefs { get; } = new SwitchResolutionPrefs();

        private SwitchResTrayIcon _trayIcon;
        private MainWindow _aboutWindow;

        private static readonly ToolIdentity _toolId = new ToolIdentity("SwitchResolution");
        private readonly Client _toolChannel = new Client(_toolId);

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The tool lives in the tray; it ends on Quit or after a change, not with a window.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            if (closeOnLicenseExpired())
                return;
            // Started by a notification's Revert button: the mode is set back and the tool ends.
            if (e.Args.Contains(NotificationRevertArg))
            {
                handleArgs(e.Args);
                Shutdown();
                return;
            }
            _trayIcon = new SwitchResTrayIcon();
            _toolChannel.SetToolState(ToolStates.On);
            handleArgs(e.Args);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _trayIcon?.Dispose();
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
                _aboutWindow?.Close();
                LicenseManager.finishOnLicenseError();
                return true;
            }
            return false;
        }

        /// <summary>
        /// --notification-revert sets the mode in its payload back; --about opens the about window;
        /// any other start opens the tray menu at the cursor.
        /// </summary>
        private void handleArgs(string[] args)
        {
            int revert = Array.IndexOf(args, NotificationRevertArg);
            if (revert >= 0)
            {
                if (revert + 1 < args.Length)
                    SwitchResLogic.revert(args[revert + 1]);
            }
            else if (GetStateToolTypeFromArgs(args) == ApplicationType.About)
                showAbout();
            else
                _trayIcon?.showMenu();
        }

        internal void showAbout()
        {
            CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary() { { "Window", "About" } });
            if (_aboutWindow == null)
            {
                _aboutWindow = new MainWindow();
                _aboutWindow.Closed += (s, e) => { _aboutWindow = null; if (_trayIcon == null || !_trayIcon.Visible) Current.Shutdown(); };
            }
            _aboutWindow.Show();
            _aboutWindow.restoreAndActivate();
        }

        /// <summary>
        /// Quit: the tool ends now, or, while its about window is open, when that closes.
        /// </summary>
        internal static void turnOffIfNoWindows()
        {
            var app = (App)Current;
            if (app._aboutWindow == null)
                app.Shutdown();
            else if (app._trayIcon != null)
                app._trayIcon.Visible = false;
        }

        /// <summary>
        /// After a change from the menu the tool's work is done: it ends unless its about window
        /// is open. A Revert starts it again.
        /// </summary>
        internal static void closeIfFinished()
        {
            turnOffIfNoWindows();
        }
    }
}
