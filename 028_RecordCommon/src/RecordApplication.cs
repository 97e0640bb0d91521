/*
 * Single-instance WPF application class shared by the recording tools. initialize stores the tool
 * identity and sets up the agent channel, preferences, tray icons and shared memory, so it must
 * run before the instance handlers. The first launch reads its arguments and runs the application;
 * OnStartup creates the recorder and then either opens a window or starts recording. Later
 * launches arrive through OnSecondInstance, which stops recording, toggles it or opens a window.
 * Stop paths report the inactive state, and automatic shutdown waits until no recording,
 * post-processing or visible main window remains. Subclasses supply the recording session and an
 * optional main panel.
 */
using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.License;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace RecordCommon
{
    public partial class RecordApplication : ToolboxApplication, ISingleInstanceApp, IInitializable
    {
        /// <summary>
        /// When this argument is present, KeepPartsFiles is set.
        /// </summary>
        private static String KEEP_FILES_ARG = "--keep-parts";
        public static FolderPreferences FolderPrefs { get; } = new FolderPreferences(PreferencesOutputFolders.Recordings, Utils.getCurrentToolName());

        //================ for TrayIcon from agent =======================
        private static BitmapImage toolboxIconImage;
        /// <summary>
        /// Icons sent to the agent: the red one while blinking, the normal one otherwise.
        /// </summary>
        private static BitmapImage toolboxRedImage;
        
        private SharedMemory _sharedMemory;

        private Client _toolChannel;

        /// <summary>
        /// Launch mode taken from the arguments; OnStartup uses it to choose between opening a
        /// window and starting a recording.
        /// </summary>
        private ApplicationType Type = ApplicationType.Normal;
        internal static String ToolName { get; private set; }
        internal static String ToolAppIconPath { get; private set; }
        internal static RecordType ToolType { get; private set; }
        internal static Boolean KeepPartsFiles { get; private set; }

        /// <summary>
        /// ToolId is not changed when the tool is customized, and it serves
        /// as in-app tool identifier (e.g. Agent can use it in settings storage, etc.)
        /// </summary>
        internal static String ToolId { get; private set; }
        internal static MainWindow MainWnd { get; private set; }
        public static RecordPreferences Prefs { get; private set; }
        internal static RecordHelper Recorder { get; private set; }

        internal static RecordApplication Instance => Current as RecordApplication;

        public RecordApplication()
        {}

        public void initialize(String toolName, String toolIdentify, RecordType toolType, String toolAppIconPath, String toolboxIconPath, String toolboxActiveIconPath)
        {
            ToolName = toolName;
            ToolAppIconPath = toolAppIconPath;
            ToolType = toolType;
            ToolId = toolIdentify;
            
            // A Windows log-off or shutdown stops an active recording, or otherwise shuts the app
            // down.
            SessionEnding += delegate { forceFinalize(); };

            _toolChannel = new Client(new ToolIdentity(toolIdentify));
            // When the agent asks the tool to exit, any recording is stopped and reported off
            // before the window closes and the app shuts down.
            _toolChannel.OnExitFromTool += delegate
            {
                if (Recorder.IsRecordInProgress)
                {
                    Recorder.doStopRecord();
                    sendActiveState(false);
                }
                MainWindow?.Close();
                Shutdown();
            };
            
            Prefs = new RecordPreferences(toolIdentify);

            toolboxIconImage = new BitmapImage(new Uri(toolboxIconPath));
            toolboxRedImage = new BitmapImage(new Uri(toolboxActiveIconPath));

            // sendActiveState writes the active flag into this shared memory.
            _sharedMemory = new SharedMemory(CommonDefines.RECORDING_TOOLS_ID);
        }

        public void OnFirstInstance(String[] args)
        {
            CEP.log(CEP.ACTION_LAUNCH, new CEPDictionary {{ "Type", _launchType }});

            if (closeOnLicenseExpired())
                return;

            // Type must be set before Run, because OnStartup runs inside Run and reads it.
            Type = GetStateToolTypeFromArgs(args);
            KeepPartsFiles = args.Contains(KEEP_FILES_ARG);

            // Run blocks until the application shuts down; the inactive state is then reported one
            // last time.
            Run();
            sendActiveState(false);

            CEP.log(CEP.ACTION_QUIT);
        }

        public void OnSecondInstance(String[] args)
        {
            // A null Recorder means OnStartup has not run yet in this process, so the launch is
            // ignored.
            if (closeOnLicenseExpired() || Recorder == null)
                return;

            // A hotkey launch only stops a running recording; it never starts one.
            if (args.Contains(Defines.LaunchFromHotkeyPrm))
            {
                if (Recorder.IsRecordInProgress)
                {
                    Recorder.doStopRecord();
                    sendActiveState(false);
                }
                return;
            }

            ApplicationType type = GetStateToolTypeFromArgs(args);
            if (type == ApplicationType.Normal)
            {
                // unfortunately this check is necessary. Even after the application window is closed, the application object is still available
                if (MainWnd != null)
                    MainWnd.restoreAndActivate();
                else
                {
                    // With no main window open, a plain launch toggles recording: it stops an
                    // active recording or starts a new one.
                    if (Recorder.IsRecordInProgress)
                    {
                        Recorder.doStopRecord();
                        sendActiveState(false);
                    }
                    else
                        mainLogic(args);
                }
            }
            else
            {
                // Preference or About launches open or switch the window and record the new mode
                // in Type.
                openWindow(type);
                Type = type;
            }
        }
        
        private bool closeOnLicenseExpired()
        {
            // When the license no longer allows work, the window closes and LicenseManager handles
            // the exit; callers then return early.
            if (!LicenseManager.canContinueWork())
            {
                MainWnd?.Close();
                LicenseManager.finishOnLicenseError();
                return true;
            }
            return false;
        }

        private void forceFinalize()
        {
            sendActiveState(false);

            // An active recording is stopped instead of shutting down at once.
            if (Recorder != null && Recorder.IsRecordInProgress)
                Recorder.doStopRecord();
            else
                Shutdown();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The recorder is created before any window or mainLogic can use it.
            Recorder = new RecordHelper();

            if (Type != ApplicationType.Normal)
                openWindow(Type);
            else
                mainLogic(Environment.GetCommandLineArgs());
        }

        /// <summary>
        /// The app keeps running while recording or post-processing, or while the main window is
        /// visible.
        /// </summary>
        internal static void shutdownIfPossible()
        {
            if (Recorder.IsRecordInProgress || Recorder.IsInPostProcess)
                return;

            if (MainWnd != null && MainWnd.IsVisible)
                return;

            Current.Shutdown();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The recorder is finalized before the inactive state is reported.
            Recorder.finalize();
            sendActiveState(false);
            
            base.OnExit(e);
        }

        void openWindow(ApplicationType type)
        {
            if (type == ApplicationType.Preference || type == ApplicationType.About)
                CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary
                {
                    { "Window", type == ApplicationType.Preference ? "Preferences" : "About" }
                }, null);

            // A visible window is reused: it is restored, activated and switched to the requested
            // panel; Normal mode only activates it.
            if (MainWnd != null && MainWnd.IsVisible)
            {
                MainWnd.WindowState = WindowState.Normal;
                MainWnd.Activate();

                switch (type)
                {
                    case ApplicationType.Preference:
                        MainWnd.showPanel(PanelTypes.Preferences);
                        break;
                    case ApplicationType.About:
                        MainWnd.showPanel(PanelTypes.About);
                        break;
                }
            }
            else
            {
                if (type == ApplicationType.Preference)
                    MainWnd = new MainWindow(PanelTypes.Preferences);
                else if (type == ApplicationType.About)
                    MainWnd = new MainWindow(PanelTypes.About);
                else
                    MainWnd = new MainWindow();

                // Clearing MainWnd on close makes a later plain launch toggle recording instead of
                // restoring the window.
                MainWnd.Closed += delegate
                {
                    MainWnd = null;
                    shutdownIfPossible();
                };
                
                MainWnd.Show();
                MainWnd.restoreAndActivate();
            }
        }

        //=============================== main logic and API method for the tool
        
        public void mainLogic(String[] args)
        {
            // Acts as a toggle: a running recording or an active countdown is stopped.
            if (Recorder.IsRecordInProgress || Recorder.DelayCounterVisible)
            {
                Recorder.doStopRecord();
                sendActiveState(false);
            }
            else
            {
                // For example, "--delay 5" sets Delay to 5. A trailing "--delay" fails the bounds
                // check, and a non-numeric value fails TryParse; both give 0.
                Int32 prmIndex = Array.IndexOf(args, "--delay");
                if (prmIndex >= 0 && prmIndex < args.Length - 1
                    && Int32.TryParse(args[prmIndex + 1], out Int32 delay))
                {
                    RecordHelper.Delay = delay;
                }
                else
                {
                    RecordHelper.Delay = 0;
                }

                Recorder.doStartRecord();
                sendActiveState(true);
            }
        }

        private void sendActiveState(Boolean active)
        {
            // The same flag goes to shared memory and, as On or Off, to the agent channel.
            _sharedMemory.SetData(active, CommonDefines.RECORDING_TOOLS_ID);
            
            _toolChannel.SetToolState(active ? ToolStates.On : ToolStates.Off);
        }
        
        internal static void sendBlinkToAgent(bool blink)
        {
            ImagePacket packet = new ImagePacket();
            // The chosen icon is encoded as PNG and sent to the agent as a command.
            packet.asPng(blink ? toolboxRedImage : toolboxIconImage);
            Instance._toolChannel.sendCommand(packet);
        }

        /// <summary>
        /// The tool's recording on the chosen sound source into filePath; null when it can't start.
        /// </summary>
        protected internal virtual IRecordSession startRecordSession(CapturEndPoint audioSource, String filePath)
        {
            return null;
        }

        /// <summary>The tool's main panel in its window, shown beside About and Preferences; none by default.</summary>
        protected internal virtual FrameworkElement createMainPanel()
        {
            return null;
        }

        protected override void onExitEvent()
        {
            // Both the agent's exit event and its turn-off event stop recording or shut down
            // through forceFinalize.
            forceFinalize();
        }

        protected override void onTurnOffEvent()
        {
            forceFinalize();
        }
    }
}
