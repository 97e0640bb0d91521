using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ArchiveCommon;
using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.License;

namespace Archive
{
    public partial class App : ToolboxApplication, ISingleInstanceApp, IInitializable
    {
        public static ArchivePreferences Prefs { get; } = new ArchivePreferences();

        internal static MainWindow MainWnd { get; private set; }

        private static readonly Client _toolChannel = new Client(new ToolIdentity("Archive"));

        protected override void OnStartup(StartupEventArgs evn)
        {
            base.OnStartup(evn);
            // The licence is checked before any window is created.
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
            // The agent's exit request cancels running jobs without asking.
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

        /// <summary>
        /// Returns true when the licence is invalid: the window is closed and the licence dialog
        /// shown.
        /// </summary>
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
        /// --about and --prefs open their panels. Existing paths are the files: with an argument
        /// "--target&lt;archive path&gt;" (the prefix, then the path) they are archived at once to that
        /// path, and the tool closes when done unless the user activates its window; with
        /// "--select-target&lt;folder&gt;" they are archived into that folder; otherwise they are added
        /// to the list.
        /// </summary>
        private void handleArgs(string[] args)
        {
            var type = GetStateToolTypeFromArgs(args);
            if (type != ApplicationType.Normal)
            {
                CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary() { { "Window", type == ApplicationType.About ? "About" : "Preferences" } });
                MainWnd.showPanel(type == ApplicationType.About ? PanelTypes.About : PanelTypes.Preferences);
            }
            else
            {
                string[] files = SevenZWrapper.GetFilesFromArgs(args);
                string target = argValue(args, SevenZWrapper.TARGET_ARG_PREFIX);
                string folder = argValue(args, SevenZWrapper.SELECT_TARGET_ARG_PREFIX);
                if (files.Length > 0 && !string.IsNullOrEmpty(target))
                {
                    MainWnd.runArchivation(files, target, false);
                    MainWnd.ShowActivated = false;
                    MainWnd.Show();
                    return;
                }
                if (files.Length > 0 && !string.IsNullOrEmpty(folder))
                    MainWnd.runArchivationToFolder(files, folder);
                else
                {
                    foreach (string file in files)
                        MainWnd.addSingleItem(file);
                    MainWnd.showPanel(PanelTypes.Drop);
                }
            }
            MainWnd.Show();
            MainWnd.restoreAndActivate();
        }

        private static string argValue(string[] args, string prefix)
        {
            return args.FirstOrDefault(x => x.StartsWith(prefix))?.Substring(prefix.Length).Trim('"');
        }

        /// <summary>
        /// progress is 0..1, the mean of the running jobs; it is drawn over the backImage resource
        /// and sent to the agent as the tool's icon.
        /// </summary>
        internal static void sendProgressToAgent(double progress)
        {
            var img = Current.FindResource("backImage") as Image;
            var packet = new ImagePacket();
            packet.asTiff(Utils.prepareProgressImage(MainWnd, img.Source, progress, 96, System.Windows.Media.Brushes.White));
            _toolChannel.sendCommand(packet);
        }
    }
}
