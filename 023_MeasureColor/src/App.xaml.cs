/*
 * Starts the single-instance colour tool. EntryPoint passes the tool id, name and arguments to the
 * shared start-up. App creates the main window unless the licence check fails, marks the tool On
 * in the tool channel, and shows the panel that the arguments ask for. A later launch comes in
 * through OnSecondInstance, which checks the licence again and applies the new arguments. OnExit
 * marks the tool Off.
 */
using System;
using System.Windows;
using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.License;

namespace MeasureColor
{
    public class EntryPoint : EntryPointBase<EntryPoint, App>
    {
        [STAThread]
        public static void Main(string[] args)
        {
            EntryPointBase<EntryPoint, App>.Start(ToolsGuids.MeasureColor, Properties.Strings.toolName, args);
        }
    }

    public partial class App : ToolboxApplication, ISingleInstanceApp, IInitializable
    {
        public static ColorMeterPreferences Prefs { get; } = new ColorMeterPreferences();

        internal static MeasureColorWindow MainWnd { get; private set; }

        private static readonly ToolIdentity _toolId = new ToolIdentity("MeasureColor");
        private readonly Client _toolChannel = new Client(_toolId);

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // When the licence is no longer valid, start-up stops here with no window created.
            if (closeOnLicenseExpired())
                return;
            MainWnd = new MeasureColorWindow();
            // Clearing MainWnd on close lets the ?. calls elsewhere skip a window that is gone.
            MainWnd.Closed += (s, ev) => { MainWnd = null; };
            _toolChannel.SetToolState(ToolStates.On);
            handleArgs(e.Args);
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
            // Run blocks until the application shuts down, so the quit entry is logged after the
            // tool has ended.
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
            // On failure this closes any open window and returns true, so the callers skip
            // handling the arguments.
            if (!LicenseManager.canContinueWork())
            {
                MainWnd?.Close();
                LicenseManager.finishOnLicenseError();
                return true;
            }
            return false;
        }

        private void handleArgs(string[] args)
        {
            // The About argument opens the About panel and any other argument opens the Drop
            // panel; either way the window is shown, restored and activated.
            if (GetStateToolTypeFromArgs(args) == ApplicationType.About)
            {
                CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary() { { "Window", "About" } });
                MainWnd?.showPanel(PanelTypes.About);
            }
            else
                MainWnd?.showPanel(PanelTypes.Drop);
            MainWnd?.Show();
            MainWnd?.restoreAndActivate();
        }
    }
}
