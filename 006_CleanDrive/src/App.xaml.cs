using System;
using System.Windows;
using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.License;

namespace CleanDrive
{
    public class EntryPoint : EntryPointBase<EntryPoint, App>
    {
        [STAThread]
        public static void Main(string[] args)
        {
            EntryPointBase<EntryPoint, App>.Start(ToolsGuids.CleanDrive, Properties.Strings.toolName, args);
        }
    }

    public partial class App : ToolboxApplication, ISingleInstanceApp, IInitializable
    {
        public static CleanDrivePrefs Prefs { get; } = new CleanDrivePrefs();
        public static CommonPreferences CommonPrefs { get; } = new CommonPreferences();
        public static IconsCache IconsCache { get; } = new IconsCache();

        internal static MainWindow MainWnd { get; private set; }

        private static readonly ToolIdentity _toolId = new ToolIdentity("CleanDrive");
        private static readonly Client _toolChannel = new Client(_toolId);

        protected override void OnStartup(StartupEventArgs evn)
        {
            base.OnStartup(evn);
            if (closeOnLicenseExpired())
                return;
            MainWnd = new MainWindow();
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
        /// Returns <see langword="true"/> if the license is invalid; the license dialog is then shown.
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
            var type = GetStateToolTypeFromArgs(args);
            if (type == ApplicationType.About)
                CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary() { { "Window", "About" } });
            MainWnd?.showPanel(type == ApplicationType.About ? PanelTypes.About : type == ApplicationType.Preference ? PanelTypes.Preferences : PanelTypes.Drop);
            MainWnd?.Show();
            MainWnd?.restoreAndActivate();
        }
    }
}
