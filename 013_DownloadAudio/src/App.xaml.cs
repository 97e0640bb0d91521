/*
 * Starts the DownloadAudio tool as a single-instance app and holds the state its windows share:
 * preferences, the download folder setting and one GrabbersManager. A launch checks the licence,
 * sets the YouTube downloader library path and opens or reuses the main window for its arguments.
 * It then tells the agent the tool is On; exit tells it Off. MainWnd is set here when the window
 * is made and cleared when it closes, so the static lambdas handed to GrabbersManager reach the
 * current window or yield null.
 */
using System;
using System.Windows;
using DownloaderCommon;
using MediaParser;
using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.License;

namespace DownloadAudio
{
    public class EntryPoint : EntryPointBase<EntryPoint, App>
    {
        [STAThread]
        public static void Main(string[] args)
        {
            EntryPointBase<EntryPoint, App>.Start(ToolsGuids.DownloadAudio, Properties.Strings.toolName, args);
        }
    }

    public partial class App : ToolboxApplication, ISingleInstanceApp, IInitializable
    {
        public static DownloadAudioPrefs Prefs { get; } = new DownloadAudioPrefs();

        public static FolderPreferences FolderPrefs { get; } = new FolderPreferences(PreferencesOutputFolders.Downloads, ToolsIDs.DownloadAudio);

        /// <summary>
        /// The audio grabbers, joined to the window's progress and playlist panels.
        /// </summary>
        public static GrabbersManager downloads { get; } = new GrabbersManager(false, () => MainWnd?.progressPanel, () => MainWnd?.PlayList,
            show => MainWnd?.showPlaylist(show), sdi => MainWnd?.prepareDownloadItem(sdi));

        internal static MainWindow MainWnd { get; private set; }

        private static readonly Client _toolChannel = new Client(new ToolIdentity(ToolsIDs.DownloadAudio));

        /// <summary>
        /// Runs the action on the UI thread: at once when called there, otherwise queued, or
        /// waited for when async is false.
        /// </summary>
        public static void execInDispatcher(Action action, bool async = true)
        {
            var dispatcher = Current?.Dispatcher;
            // With no Application dispatcher, or when already on the UI thread, the action runs
            // inline. Invoke blocks the caller until the action finishes; BeginInvoke does not.
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else if (async)
                dispatcher.BeginInvoke(action);
            else
                dispatcher.Invoke(action);
        }

        public static string getDefaultDownloadPath()
        {
            return FolderPrefs.getFolderPath(FolderCheckAction.CheckSilent);
        }

        protected override void OnStartup(StartupEventArgs evn)
        {
            base.OnStartup(evn);
            if (closeOnLicenseExpired())
                return;
            // The downloader library path is set before handleArgs opens any window.
            DownloaderCommon.Downloader.YouTube.setDownloaderLibPath();
            handleArgs(evn.Args);
            _toolChannel.SetToolState(ToolStates.On);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            _toolChannel.SetToolState(ToolStates.Off);
        }

        public void OnFirstInstance(string[] args)
        {
            // Closing is marshalled through execInDispatcher, so it runs on the UI thread
            // whichever thread raises the event.
            _toolChannel.OnExitFromTool += s => execInDispatcher(() => MainWnd?.ForceClose());
            CEP.log(CEP.ACTION_LAUNCH, new CEPDictionary() { { "Type", _launchType } });
            // Run blocks until the application shuts down, so the quit entry is logged only after
            // that.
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
                MainWnd?.Close();
                LicenseManager.finishOnLicenseError();
                return true;
            }
            return false;
        }

        /// <summary>
        /// --about and --prefs open their panels; otherwise the window opens where its lists are.
        /// </summary>
        private void handleArgs(string[] args)
        {
            var type = GetStateToolTypeFromArgs(args);
            // About maps to the About panel and Preference to Preferences. Anything else maps to
            // Undefined, which opens no panel and is not logged.
            var panel = type == ApplicationType.About ? PanelTypes.About : type == ApplicationType.Preference ? PanelTypes.Preferences : PanelTypes.Undefined;
            if (panel != PanelTypes.Undefined)
                CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary() { { "Window", panel.ToString() } });
            if (MainWnd == null)
            {
                MainWnd = new MainWindow(panel);
                // Clearing MainWnd on close makes the next launch build a fresh window instead of
                // showing a closed one.
                MainWnd.Closed += (s, e) => { MainWnd = null; };
            }
            else if (panel != PanelTypes.Undefined)
            {
                MainWnd.showPanel(panel);
            }
            MainWnd.Show();
            MainWnd.restoreAndActivate();
        }
    }
}
