/*
 * Starts the tool through a shared single-instance entry point, then builds the main window,
 * reports the tool's on and off state over a client channel, and sends the command-line arguments
 * of the first and each later launch to the panel they ask for. The license is checked before the
 * window exists and again on each later launch, and the window is closed when work can't go on.
 * MainWnd is cleared when its window closes, so every later use goes through null-conditional
 * access.
 */
using System;
using System.Windows;
using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.License;
using FindDuplicates.Properties;

namespace FindDuplicates
{
    public class EntryPoint : EntryPointBase<EntryPoint, App>
    {
        [STAThread]
        public static void Main(string[] args)
        {
            EntryPointBase<EntryPoint, App>.Start(ToolsGuids.FindDuplicates, Strings.toolName, args);
        }
    }

    public partial class App : ToolboxApplication, ISingleInstanceApp, IInitializable
    {
        public static FindDuplicatesPrefs Prefs { get; } = new FindDuplicatesPrefs();

        internal static Listener Listener { get; } = new Listener();

        internal static IconsCache Icons { get; } = new IconsCache();

        internal static MainWindow MainWnd { get; private set; }

        private static readonly ToolIdentity _toolId = new("FindDuplicates");
        /// <summary>
        /// Static fields are initialized in the order they are written, so _toolId must stay above
        /// this line or the client would receive null.
        /// </summary>
        private static readonly Client _toolChannel = new(_toolId);

        protected override void OnStartup(StartupEventArgs evn)
        {
            base.OnStartup(evn);
            // The license is checked before any window is created.
            if (closeOnLicenseExpired())
                return;
            MainWnd = new MainWindow();
            // Clearing the reference keeps later launches and exit requests from touching a closed
            // window.
            MainWnd.Closed += (s, e) => { MainWnd = null; };
            _toolChannel.SetToolState(ToolStates.On);
            handleArgs(evn.Args);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            _toolChannel.SetToolState(ToolStates.Off);
        }

        public void OnFirstInstance(string[] args)
        {
            _toolChannel.OnExitFromTool += s => MainWnd?.Close();
            CEP.log(CEP.ACTION_LAUNCH, new CEPDictionary() { { "Type", _launchType } });
            // Run blocks until the application shuts down, so the quit event is logged after the
            // message loop ends.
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
                // This check can run from OnStartup before any window exists, hence the
                // null-conditional close.
                MainWnd?.Close();
                LicenseManager.finishOnLicenseError();
                return true;
            }
            return false;
        }

        /// <summary>
        /// --about opens the About panel; anything else (also --notification, from the toast of a
        /// finished removal) brings the main panel to the front as it is.
        /// </summary>
        public void handleArgs(string[] args)
        {
            if (GetStateToolTypeFromArgs(args) == ApplicationType.About)
            {
                CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary() { { "Window", "About" } });
                MainWnd?.showPanel(PanelTypes.About);
            }
            else
            {
                MainWnd?.showPanel(PanelTypes.Drop);
            }
            // Restores and activates the window after either panel has been chosen.
            MainWnd?.restoreAndActivate();
        }

        /// <summary>
        /// A folder to search, chosen in the folder dialog; null when the user cancels.
        /// </summary>
        internal static string chooseItem()
        {
            // The owner may be null, and the dialog then opens without an owner.
            return Win32Api.browseForFolder(null, Strings.chooseLocation, MainWnd);
        }
    }
}
