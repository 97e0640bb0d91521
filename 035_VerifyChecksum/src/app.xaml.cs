/*
 * Starts the tool through EntryPointBase, which dispatches to the first-instance or
 * second-instance handler. On startup the license is checked before the main window is created and
 * the tool reports its On state over a channel. Arguments from the first launch and from later
 * launches both pass through handleArgs, which picks the About or Drop panel and brings the window
 * forward.
 */
using System;
using System.Windows;
using System.Xml.Serialization;
using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.License;

namespace VerifyChecksum
{
    public class EntryPoint : EntryPointBase<EntryPoint, App>
    {
        [STAThread]
        public static void Main(string[] args)
        {
            EntryPointBase<EntryPoint, App>.Start(ToolsGuids.VerifyChecksum, Properties.Strings.toolName, args);
        }
    }

    public partial class App : ToolboxApplication, ISingleInstanceApp, IInitializable
    {
        public static VerifyChecksumPrefs Prefs { get; } = new VerifyChecksumPrefs();

        internal static MainWindow? MainWnd { get; private set; }

        private static readonly ToolIdentity _toolId = new("VerifyChecksum");
        private static readonly Client _toolChannel = new(_toolId);

        protected override void OnStartup(StartupEventArgs evn)
        {
            base.OnStartup(evn);
            // When the license fails, no window is created, so every later MainWnd access uses ?.
            // and does nothing.
            if (closeOnLicenseExpired())
                return;
            MainWnd = new MainWindow();
            // Clears the reference on close so later argument handling does not touch a closed
            // window.
            MainWnd.Closed += (s, e) => { MainWnd = null; };
            _toolChannel.SetToolState(ToolStates.On);
            handleArgs(evn.Args);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            // Reported after base.OnExit so the Off state is the last state sent.
            _toolChannel.SetToolState(ToolStates.Off);
        }
        public void OnFirstInstance(string[] args)
        {
            _toolChannel.OnExitFromTool += s => MainWnd?.Close();
            CEP.log(CEP.ACTION_LAUNCH, new CEPDictionary() { { "Type", _launchType } });
            // Run blocks until the application exits, so the quit event is logged only after the
            // tool ends.
            Run();
            CEP.log(CEP.ACTION_QUIT);
        }

        public void OnSecondInstance(string[] args)
        {
            if (closeOnLicenseExpired())
                return;
            handleArgs(args);
        }

        /// <summary>
        /// Check license validatiy and abort launch if expired and show license dialog
        /// Returns <see langword="true"/> if license is invalid
        /// </summary>
        private bool closeOnLicenseExpired()
        {
            if (!LicenseManager.canContinueWork())
            {
                MainWnd?.Close();
                LicenseManager.finishOnLicenseError();
                return true;
            }
            return false;
        }

        public void handleArgs(string[] args)
        {
            // Only the About type gets its own panel; any other type opens the Drop panel.
            if (GetStateToolTypeFromArgs(args) == ApplicationType.About)
            {
                CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary() { { "Window", "About" } });
                MainWnd?.showPanel(PanelTypes.About);
            }
            else
            {
                MainWnd?.showPanel(PanelTypes.Drop);
            }
            MainWnd?.Show();
            MainWnd?.restoreAndActivate();
        }
    }
}
