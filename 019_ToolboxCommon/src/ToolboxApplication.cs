/*
 * Base WPF application for each tool. Its constructor sets up culture, license arguments, crash
 * handling, an optional test crash timer, exit signals and recent/executed-list bookkeeping, all
 * before a derived constructor body runs. Shared state lives in statics (the resource-string table
 * and the crash dialog texts) and in lazily created per-instance helpers reached through
 * Application.Current. Derived applications change behavior by overriding the protected virtual
 * hooks, several of which are called from this constructor. Unhandled exceptions flow to
 * performActionOnUnhandledException, which logs them, writes a crash report and shows a dialog.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using ToolboxCommon;
using ToolboxCommon.Controls;
using ToolboxCommon.License;
using ToolboxCommon.Properties;
using Microsoft.Win32;

namespace ToolboxCommon
{
    public class ToolboxApplication : System.Windows.Application
    {
        private static String _unhandledExTitle = "";
        private static String _unhandledExDescription = "";
        private static ResourceStrings _resourcesStrings = null;
        private Timer _autoCrashTimer = null;
        private ToolboxCommon.License.LicenseApplyInfo _licenseApplyInfo = null;

        public enum LaunchType
        {
            ByAgent,
            ByExplorer,
            ByPin,
            ByHotkey,
            ByShellExtension,
            ByContextMenu,
            ByRecentList,
        }

        public enum WaitHandlersType
        {
            All,
            OnExit,
            OnTurnOff
        }

        public LaunchType _launchType = LaunchType.ByAgent;

        public bool isRestoreRestart { get; set; }

        public ToolboxApplication()
        {
            // CEP.init runs before everything else here; CEP.done is called both from the Exit
            // handler and from the unhandled exception handler.
            CEP.init();
            // The shared UIKit theme is merged into the application resources here in the
            // constructor, so its styles can resolve in tool windows.
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/ToolboxCommon;component/Themes/UIKit.xaml") });

            string[] args = Environment.GetCommandLineArgs();
            CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            var lang = culture.TwoLetterISOLanguageName.ToLower();
            // When the UI language is Russian ("ru"), both the UI culture and the formatting
            // culture switch to the fixed culture 0x409; a --locale argument, parsed next,
            // overrides either choice.
            if (lang == "ru" ) {
                culture = CultureInfo.GetCultureInfo(0x409);
                if (culture != null) {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
                    System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                } else
                    Logging.LOG($"Failed to force locale change to {0x409}");
            }

            int locIndex = Array.IndexOf(args, "--locale");
            // The bounds check requires a value after the flag: "--locale de-DE" applies de-DE,
            // while a trailing "--locale" with nothing after it is ignored. An unknown culture
            // name is caught and only logged.
            if (locIndex >= 0 && locIndex < args.Length - 1) {
                string locVal = args[locIndex + 1];
                try {
                    culture = CultureInfo.GetCultureInfo(locVal);
                } catch (CultureNotFoundException) {
                    culture = null;
                }
                if (culture != null) {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
                    System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                } else
                    Logging.LOG("Failed to set locale to " + locVal);
            }

            // getLicenseApplyInfo is virtual, so a derived override runs here before the derived
            // constructor body has executed.
            var licenseInfo = getLicenseApplyInfo();
            licenseInfo.checkRunFromTestWithAutoLicense(args);
            licenseInfo.handleLisenceArguments(args);

            _unhandledExTitle = Strings.errorPlace;
            _unhandledExDescription = Strings.errorTitle;
            // AppDomain.UnhandledException covers exceptions from any thread, including the
            // auto-crash timer callback set up below.
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;
            this.Exit += (_, exitEvn) =>
                {
                    CEP.done();
                };

            Logging.LOG("app/init: version=" + Utils.toProperString(Utils.getAssemblyVersion(false)) + ", Logging " + (Logging.IsExtendedLoggingOn ? "extended" : "normal"));

            // The tool name is the entry executable's file name without its extension; the HKLM
            // subkey under that name may hold an AutoCrashAfter value in seconds.
            string tool = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
            string toolIDSubPath = Path.Combine(CommonDefines.ToolsRegPath, CommonDefines.ToolsRegSubPath, tool);
            using (RegistryKey toolIDSubkey = Registry.LocalMachine.OpenSubKey(toolIDSubPath))
            {
                if ( toolIDSubkey != null )
                {
                    object autoCrashVal = toolIDSubkey.GetValue( "AutoCrashAfter" );
                    if ( autoCrashVal != null )
                    {
                        int autoCrashInterval = 0;
                        if ( Int32.TryParse( autoCrashVal.ToString(), out autoCrashInterval ) )
                        {
                            // Values of zero or less are raised to 1, so "0" crashes after one
                            // second and "30" after 30,000 ms; a non-numeric value starts no
                            // timer.
                            if( autoCrashInterval <= 0 )
                                autoCrashInterval = 1;
                            // The due time is in milliseconds, and a period of 0 fires the
                            // callback once. Storing the timer in the field keeps it referenced,
                            // so it is not collected before it fires.
                            _autoCrashTimer = new Timer( autoCrash, null, autoCrashInterval * 1000, 0 );
                        }
                    }
                }
            }

            // The calls here are virtual hooks; like getLicenseApplyInfo, they run in a derived
            // class whose constructor body has not run yet.
            startWaitForExitHandlers();

            addToExecutedList();

            // BeginInvoke queues the reinstall check on the dispatcher, so it runs only when the
            // dispatcher processes its queue, after construction has finished.
            Dispatcher.BeginInvoke(new Action(() => { checkReinstallNeeded(); }));
        }

        public static void initWithLoadContext(IToolLoadContext context) 
        {
            // Replaces any table already loaded; calling this before the first string lookup
            // avoids loading the entry assembly's resources as a fallback.
            _resourcesStrings = context.getResourceStrings();
        }

        public static ResourceStrings getStringsResouces()
        {
            if (_resourcesStrings == null)
                _resourcesStrings = ResourceStrings.fromMainAssembly(Assembly.GetEntryAssembly());
            return _resourcesStrings;
        }

        public static String getResouceString(string str, CultureInfo culture = null)
        {
            // Null and empty keys are returned unchanged, without a lookup.
            if (String.IsNullOrEmpty(str))
                return str;

            var resources = getStringsResouces();
            object value;
            // A table entry is either a plain string or a static public property, which is read
            // through reflection with the given culture. A missing key is logged and the key
            // itself is returned, so "someKey" is displayed as "someKey".
            if (resources.TryGetValue(str, out value))
            {
                var property = value as PropertyInfo;
                if (property == null)
                    return value as string;
                return property.GetValue(null, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty, null, null, culture) as string;
            }

            Logging.LOG("String resource \"" + str + "\" not found");
            return str;
        }

        /// <summary>
        /// Created once per application on the first call and then cached; the constructor calls
        /// this first, so later calls reuse the same instance.
        /// </summary>
        public virtual ToolboxCommon.License.LicenseApplyInfo getLicenseApplyInfo()
        {
            if (_licenseApplyInfo == null)
                _licenseApplyInfo = Utils.createLicenseApplyInfo(Assembly.GetEntryAssembly());
            return _licenseApplyInfo;
        }

        public static ToolboxCommon.License.LicenseApplyInfo LicenseHandler
        {
            get
            {
                // The hard cast throws if the current application is not a ToolboxApplication,
                // whereas AppId and ToolboxAgentAppId return null in that case.
                return ((ToolboxApplication)Application.Current).getLicenseApplyInfo();
            }
        }

        public ResourceDictionary loadToolResources()
        {
            string tempToolID = Assembly.GetEntryAssembly().Location;
            tempToolID = Path.GetFileNameWithoutExtension(tempToolID);
            // The pack URI uses the entry executable's name as the assembly name, so Tool.exe
            // loads ToolInfo.xaml from the assembly named Tool.
            string url = $"pack://application:,,,/{tempToolID};component/ToolInfo.xaml";

            ResourceDictionary rd = new ResourceDictionary();
            try
            {
                // Setting Source loads the XAML at once. On failure the error is logged and an
                // empty dictionary is returned, so callers must expect missing keys.
                rd.Source = new Uri(url, UriKind.RelativeOrAbsolute);
            }
            catch (Exception ex)
            {
                Logging.PTLog("Can't load resources for tool {0} : {1}", tempToolID, ex);
            }

            return rd;
        }

        protected virtual void startWaitForExitHandlers( WaitHandlersType type = WaitHandlersType.All )
        {
            // The handler that was not requested is passed as null; any value outside the three
            // cases registers nothing.
            switch ( type )
            {
                case WaitHandlersType.OnExit:
                    ToolsDisabler.registerWaitHandlers( onExitEvent, null );
                    break;
                case WaitHandlersType.OnTurnOff:
                    ToolsDisabler.registerWaitHandlers( null, onTurnOffEvent );
                    break;
                case WaitHandlersType.All:
                    ToolsDisabler.registerWaitHandlers( onExitEvent, onTurnOffEvent );
                    break;
                default:
                    break;
            }
        }

        protected virtual void checkReinstallNeeded()
        {
            if (Utils.isReinstallNeeded())
                Utils.runToolboxComponent(Defines.AgentExeName, Defines.AgentCheckReinstallParam);
        }

        protected virtual void addToExecutedList()
        {
            // A recent-list entry is added unless a derived class opts out through
            // shouldAddToRecentList; its arguments come from getArgsForExecFromRecentList, which
            // returns null by default.
            if (shouldAddToRecentList()) {
                AgentTBIcon.addCurrentToolToRecentList(getArgsForExecFromRecentList());
            }

            var rd = loadToolResources();
            try
            {
                // The tool ID is read from the ToolInfo.xaml dictionary. Any exception here is
                // swallowed so that startup continues, including one caused by a dictionary that
                // failed to load.
                new CommonPreferences().addToolToExecutedList(rd["toolID"] as string);
            }
            catch {  }
        }

        protected virtual bool shouldAddToRecentList()
        {
            return true;
        }

        protected virtual String getArgsForExecFromRecentList()
        {
            return null;
        }

        protected virtual void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            performActionOnUnhandledException(args.ExceptionObject as Exception);
            CEP.done();
        }

        internal static void performActionOnUnhandledException(Exception e)
        {
            // The crash report watcher is stopped first; then the exception's type, source,
            // message and full text are logged before the report is saved.
            CrashReportWatcher.StopWatch();
            String str = e.GetType().ToString();

            Logging.LOG("An unhandled exception of type '" + str + "' occured in " + e.Source);
            Logging.LOG("Additional information: " + e.Message);
            Logging.LOG(string.Format("{0}", e));

            var report = new CrashReport(ref e);
            var saveResult = report.SaveToFile();

            // The description format receives the type as {0}, the source as {1}, the saved or
            // failed notice as {2} and the report file name as {3}; the title format receives the
            // type as {0} and the source as {1}.
            var exMessage = string.Format(_unhandledExDescription, str, e.Source, saveResult ? Strings.crashReportSaved : Strings.crashReportFail, report.FileName);
            var exTitle = string.Format(_unhandledExTitle, str, e.Source);

            try
            {
                // When an application is running, the dialog is shown modally on its dispatcher
                // through a synchronous Invoke. When there is none, or if that step throws, a
                // plain MessageBox is shown from the current thread.
                System.Windows.Threading.Dispatcher dispatcher = System.Windows.Application.Current?.Dispatcher;
                if (dispatcher != null)
                {
                    dispatcher.Invoke(
                        () => MsgBox.showModal(exMessage, exTitle),
                        System.Windows.Threading.DispatcherPriority.Normal);
                }
                else
                {
                    showRawErrorMessage(exMessage, exTitle);
                }
            }
            catch (Exception outerEx)
            {
                Logging.LOG($"!!! Error processing failed: {outerEx}");
                showRawErrorMessage(exMessage, exTitle);
            }
        }

        private static void showRawErrorMessage(String exMessage, String exTitle) => MessageBox.Show(exMessage, exTitle, MessageBoxButton.OK, MessageBoxImage.Error);

        private static void autoCrash(Object state)
        {
            // Runs on a thread-pool thread from the auto-crash timer, so the exception reaches the
            // AppDomain UnhandledException handler.
            throw new Exception("Auto crash exception");
        }

        public virtual ApplicationType GetStateToolTypeFromArgs(String[] args)
        {
            // Arguments are matched exactly; when both flags are present, --about wins.
            if (args.Contains("--about"))
            {
                return ApplicationType.About;
            }

            if (args.Contains("--prefs"))
            {
                return ApplicationType.Preference;
            }

            return ApplicationType.Normal;
        }

        protected virtual void onExitEvent()
        {
            // Both default handlers shut down the whole application; overrides can change that for
            // the exit and turn-off signals.
            System.Windows.Application.Current.Shutdown();
        }

        protected virtual void onTurnOffEvent()
        {
            System.Windows.Application.Current.Shutdown();
        }

        protected virtual string getAppId()
        {
            string appId = ShellApi.GetCurrentAppID(Assembly.GetEntryAssembly().Location);
            Logging.LOGEXT( "Obtained appId: " + appId );
            return appId;
        }

        protected virtual string getToolboxAgentAppId()
        {
            try
            {
                // Lookup order: a non-empty ApplicationID value in the agent's registry subkey;
                // otherwise the agent executable's path in this library's folder; otherwise null,
                // if building that path throws.
                try
                {
                    string agentRegPath = CommonDefines.ToolsRegPath + "\\" + "ObvitorToolboxAgent";
                    // CreateSubKey opens the subkey and creates it when it is missing, so on a
                    // first run the key is empty and the method falls through to the path.
                    using (var subkeyAgent = Registry.CurrentUser.CreateSubKey(agentRegPath))
                    {
                        string appId = subkeyAgent.GetValue("ApplicationID") as string;
                        if (String.IsNullOrEmpty(appId) == false)
                        {
                            Logging.LOGEXT("Using Agent's appId: " + appId);
                            return appId;
                        }
                    }
                }
                catch (Exception e)
                {
                    Logging.LOG(String.Format("Failed to retrieve Agent's appId from registry: {0}", e));
                }

                string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Defines.AgentExeName);
                Logging.LOGEXT("Using path as Agent's appId: " + path);
                return path;
            }
            catch (Exception e)
            {
                Logging.LOG(String.Format("Filed to retrive Agent's appId: {0}", e));
            }

            return null;
        }

        public static string AppId
        {
            // Returns null when the current application is not a ToolboxApplication.
            get { return (Application.Current as ToolboxApplication)?.getAppId(); }
        }

        public static string ToolboxAgentAppId
        {
            get { return (Application.Current as ToolboxApplication)?.getToolboxAgentAppId(); }
        }

        public virtual void performOnLicenseExpiredAction()
        {
            // The close is handed to Utils.execInDispatcher; when there is no main window, the
            // null-conditional skips it.
            Utils.execInDispatcher( () => { 
                MainWindow?.Close();
            } );
        }
    }
}
