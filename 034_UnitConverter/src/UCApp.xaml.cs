/*
 * Runs the unit converter as a single-instance toolbox app. The first start goes through
 * OnFirstInstance, which blocks in Run. That call leads to OnStartup, which checks the license,
 * loads Units, builds the static MainWnd and reports the tool as On. Later starts are forwarded to
 * OnSecondInstance, which checks the license again and passes their arguments to handleArgs.
 * MainWnd is null before startup and after the window closes, so every call on it is
 * null-conditional.
 */
using System.Windows;
using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.License;

namespace UnitConverter
{
    public partial class UCApp : ToolboxApplication, ISingleInstanceApp, IInitializable
    {
        internal static UCPreferences Prefs { get; } = new UCPreferences();

        internal static MainWindow MainWnd { get; private set; }

        private static readonly ToolIdentity _toolId = new("UnitConverter");
        private static readonly Client _toolChannel = new(_toolId);

        protected override void OnStartup(StartupEventArgs evn)
        {
            base.OnStartup(evn);
            // The license is checked before any window is created.
            if (closeOnLicenseExpired())
                return;
            Units.init();
            // The window opens straight on the About panel when the arguments ask for it, and on
            // panel 0 otherwise.
            MainWnd = new MainWindow(GetStateToolTypeFromArgs(evn.Args) == ApplicationType.About ? (int)PanelTypes.About : 0);
            // Clearing the reference makes the later MainWnd?. calls do nothing once the window is
            // gone.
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
            // A request from the tool channel to exit only closes the window, and the app then
            // shuts down through the normal close path.
            _toolChannel.OnExitFromTool += s => MainWnd?.Close();
            CEP.log(CEP.ACTION_LAUNCH, new CEPDictionary() { { "Type", _launchType } });
            // Run blocks until the app exits, so the quit event is logged after the whole session.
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
                // At startup this check runs before MainWnd exists, so there may be no window to
                // close.
                MainWnd?.Close();
                LicenseManager.finishOnLicenseError();
                return true;
            }
            return false;
        }

        /// <summary>
        /// --about opens the About panel (2); anything else the converter (0).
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
                MainWnd?.showPanel(0);
            }
            MainWnd?.restoreAndActivate();
        }
    }
}
