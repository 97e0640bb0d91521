/*
 * Records usage events as XML fragments in a log file under the local application data folder, and
 * later turns that file into a problem report. log and logFarewell build an event element. While
 * the background worker started by the static constructor is alive, the element is handed over
 * through a locked queue and an AutoResetEvent; otherwise it is written on the calling thread.
 * Every write takes a named mutex, so writers sharing CEP_MUTEX_NAME take turns, and a write that
 * finds no file first writes a header that leaves the report root open. logGrab moves the file
 * aside under the same mutex and appends the footer that closes the report, using license data
 * prepared by extractLicenseInfoAndData.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Management;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Threading;
using System.Xml;
using ToolboxCommon.License;

namespace ToolboxCommon
{
    public class CEP
    {
        /// <summary>
        /// The native call's int result is written unchanged into the HasBattery element.
        /// </summary>
        [DllImport("EnergySaverCore.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int isBatteryPresent();

        /// <summary>
        /// Action names for log. The string passed ends up unencoded in the action attribute of the
        /// event element.
        /// </summary>
        public static string ACTION_LAUNCH = "Launch";
        public static string ACTION_QUIT = "Quit";
        public static string ACTION_START = "Start";
        public static string ACTION_STOP = "Stop";
        public static string ACTION_STATUS = "Status";
        public static string ACTION_OPEN_WINDOW = "OpenWindow";
        public static string ACTION_TRAY_MENU = "ContextMenu";
        public static string ACTION_LOCATION = "SetLocation";
        public static string ACTION_CEPENABLED = "CepEnabled";
        public static string ACTION_CEPDISABLED = "CepDisabled";

        public class Actions
        {
            public const string SuggestFeatureClicked = "SuggestFeatureClicked";
            public const string BuyClicked = "BuyClicked";
        }

        public class TransformText
        {
            public const string PasteAutoChanged = "PasteAutomaticallyChanged";
            public const string TransformationTypeChanged = "TransformationTypeChanged";
            public const string CopyToClipboard = "CopyToClipboard";
        }


        public class LicenseTexts
        {
            public const string TrialStarted = "TrialStarted";
            public const string NewUserAccountCreated = "NewUserAccountCreated";
            public const string ExistingUserAccountSignedIn = "ExistingUserAccountSignedIn";
        }

        public class Referral
        {
            public const string ShareReferralLinkClicked = "ShareReferralLinkClicked";
            public const string ReferralWindowShown = "ReferralWindowShown";
            public const string ReferralWindowClosed = "ReferralWindowClosed";
        }

        private const string CEP_PRODUCT_NAME = "Elratix Toolbox for Windows";
        private const string CEP_MUTEX_NAME = "Elratix-Toolbox-CEP-Mutex";
        private const string CEP_REPORT_FILE_NAME = "toolbox_report";

        /// <summary>
        /// Events accumulate in this one file until logGrab moves it away. The next write then
        /// starts a fresh file with a new header.
        /// </summary>
        private static readonly string CEP_LOG_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "prl_toolbox_ceplog.xml");

        /// <summary>
        /// Cleared only by disable. Once false, log and logFarewell drop every event.
        /// </summary>
        static private bool _isEnabled = true;
        static private object _initGuard = new object();
        static private object _eventsGuard = new object();
        /// <summary>
        /// Pending event XML in arrival order, guarded by _eventsGuard, which also guards
        /// _mainTask.
        /// </summary>
        static private Queue<string> _events = new Queue<string>();
        /// <summary>
        /// The worker sets this to null when its loop ends, which is how IsRunning learns the
        /// worker is gone.
        /// </summary>
        static private Task _mainTask = null;
        /// <summary>
        /// Auto-reset, so one Set wakes the worker once. Several Set calls before it wakes collapse
        /// into a single wake-up, and the worker then drains the whole queue.
        /// </summary>
        static private AutoResetEvent _signal = new AutoResetEvent(false);
        static private bool _isRunning = true;

        public static CEPPreferences Prefs { get; private set; }
        public static LicenseDetails LicenseInfoData { get; private set; }

        /// <summary>
        /// Starts the single background writer as soon as the class is first used.
        /// </summary>
        static CEP()
        {
            _mainTask = Task.Run(() => { proceessEvents(); });
        }

        /// <summary>
        /// Creates the preferences only once. checkInit runs this through the WPF dispatcher, since
        /// CEPPreferences is built on dependency properties.
        /// </summary>
        static public void init()
        {
            lock (_initGuard)
            {
                if (Prefs == null)
                    Prefs = new CEPPreferences();
            }
        }

        /// <summary>
        /// Clearing _isRunning and then signalling lets the worker finish its current drain and
        /// leave its loop. Once the worker has exited, further calls return at once.
        /// </summary>
        static public void done()
        {
            if (!IsRunning)
                return;

            _isRunning = false;
            _signal.Set();
        }

        static private string dequeueEvent()
        {
            lock (_eventsGuard)
            {
                return _events.Count > 0
                    ? _events.Dequeue()
                    : null;
            }
        }

        static private string peekEvent()
        {
            lock (_eventsGuard)
            {
                return _events.Count > 0
                    ? _events.Peek()
                    : null;
            }
        }

        static private void proceessEvents()
        {
            try
            {
                // Each wake-up drains the queue in order. The event is peeked before the write and
                // dequeued only after it succeeds, so a failed write leaves it queued, and the
                // break defers it to the next signal.
                while (_isRunning)
                {
                    _signal.WaitOne();

                    for (var name = peekEvent(); name != null; name = peekEvent())
                    {
                        var result = writeEvent(name);
                        if (!result)
                            break;

                        dequeueEvent();
                    }
                }
            }
            catch (Exception e)
            {
                // An unexpected exception ends the worker for good; from then on logEvent writes
                // events on the caller's thread.
                Logging.PTLog($"Error in process CEP events loop: {e}");
            }
            finally
            {
                // Clearing _mainTask makes IsRunning false, so later events are written directly
                // instead of queued where nothing reads them.
                lock (_eventsGuard)
                {
                    _mainTask = null;
                }
            }
        }

        /// <summary>
        /// True only while done has not been called and the worker task has not exited.
        /// </summary>
        static private bool IsRunning
        {
            get
            {
                if (!_isRunning)
                    return false;

                lock (_eventsGuard)
                {
                    return _mainTask != null;
                }
            }
        }

        /// <summary>
        /// Turns off all further logging in this process and stops the worker.
        /// </summary>
        static public void disable()
        {
            _isEnabled = false;
            done();
        }

        /// <summary>
        /// Unlike log, this ignores the SendCEPLogs preference and has no catch, so exceptions
        /// raised while building the event reach the caller. Write errors are still handled inside
        /// writeEvent.
        /// </summary>
        static public void logFarewell(string action, CEPDictionary options)
        {
            checkInit();

            if (_isEnabled)
            {
                logEvent(action, options, null);
            }
        }

        static public void log(string action, CEPDictionary options = null, CEPDictionary details = null)
        {
            checkInit();

            try
            {
                // If checkInit could not create Prefs, reading SendCEPLogs throws, the catch below
                // logs it, and the event is skipped.
                if (_isEnabled && Prefs.SendCEPLogs)
                {
                    logEvent(action, options, details);
                }
            }
            catch (Exception e)
            {
                Logging.PTLog($"Failed to write CEP log entry: {e}");
            }
        }

        /// <summary>
        /// Checks Prefs under the lock first. Otherwise it runs init synchronously on the
        /// application's dispatcher. With no current Application or dispatcher, it returns and
        /// Prefs stays null.
        /// </summary>
        static private void checkInit()
        {
            lock (_initGuard)
            {
                if (Prefs != null)
                    return;
            }

            var app = Application.Current;
            if (app == null)
                return;

            var dispatcher = app.Dispatcher;
            if (dispatcher == null)
                return;

            dispatcher.Invoke(init);
        }


        static public void resetLicenseJsonData()
        {
            LicenseInfoData = null;
        }

        /// <summary>
        /// Prepares the license JSON and info for the report footer, with identifying fields
        /// removed. When IsLicenseForPDVirtualMachine is true, nothing is parsed and
        /// LicenseInfoData keeps its previous value.
        /// </summary>
        static public void extractLicenseInfoAndData()
        {
            try
            {
                IDictionary<string, object> licenseDataDictionary = null;
                JavaScriptSerializer oSerializer = new JavaScriptSerializer();

                if (!LicenseManager.License.IsLicenseForPDVirtualMachine())
                {
                    string licenseData = LicenseManager.License.GetRawAsJson();
                    licenseDataDictionary = oSerializer.DeserializeObject(licenseData.ToString()) as IDictionary<string, object>;

                }

                if (licenseDataDictionary != null)
                {
                    if (licenseDataDictionary.Count > 0)
                    {
                        // Remove on an absent key just returns false, so licenses without these
                        // fields pass through.
                        licenseDataDictionary.Remove("lic_key");
                        licenseDataDictionary.Remove("uuid");
                        licenseDataDictionary.Remove("name");
                        licenseDataDictionary.Remove("edition");
                        licenseDataDictionary.Remove("is_beta");
                        licenseDataDictionary.Remove("is_suspended");
                        licenseDataDictionary.Remove("products");

                        // The indexer throws if "hosts" is absent; the catch below then clears
                        // LicenseInfoData.
                        object[] machineDataArray = licenseDataDictionary["hosts"] as object[];
                        if (machineDataArray != null)
                        {
                            if (machineDataArray.Length > 0)
                            {
                                foreach (var obj in machineDataArray)
                                {
                                    IDictionary<string, object> machineDataDictionary = obj as IDictionary<string, object>;
                                    // Strips the hardware id and name from each host entry.
                                    machineDataDictionary.Remove("hw_id");
                                    machineDataDictionary.Remove("name");
                                }
                            }
                        }

                        //licensing model status to add to json data
                        var licdataModel = new Dictionary<string, int>();
                        licdataModel.Add("status", LicenseManager.License.GetStatus());
                        licenseDataDictionary.Add("licenseModel", licdataModel);

                        // Re-serialized after the edits and pretty-printed for the footer.
                        var serializedString = oSerializer.Serialize(licenseDataDictionary);

                        LicenseInfoData = new LicenseDetails
                        {
                            LicenseJSONData = LicenseManager.License.ConvertJsonToPrettyFormat(serializedString),
                            LicenseInfo = LicenseManager.License.LicenseInfo,
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.PTLog("Unable to load License data for CEP:", ex.Message);
                LicenseInfoData = null;
            }
        }

        /// <summary>
        /// Moves the accumulated log to toolbox_report.xml in the local application data folder, or
        /// to the first free numbered name, then appends the footer. If no log exists nothing is
        /// written, and the folder path is returned in either case.
        /// </summary>
        static public string logGrab(LicenseDetails rawInfo)
        {
            var retFrom = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            if (!File.Exists(CEP_LOG_PATH))
                return retFrom;

            string destFile = Path.Combine(retFrom, "toolbox_report.xml");

            if (File.Exists(destFile))
            {
                // Example: with toolbox_report.xml and toolbox_report (1).xml present, the loop
                // stops at n = 2 and picks toolbox_report (2).xml.
                int n = 1;
                for (; ; )
                {
                    destFile = Path.Combine(retFrom, $"{CEP_REPORT_FILE_NAME} ({n}).xml");
                    if (!File.Exists(destFile))
                        break;
                    ++n;
                }
            }

            try
            {
                // Uses the same mutex as writeEvent, so the file is not moved while an event is
                // being written. The footer goes in after release because writers no longer open
                // the moved file.
                using (new MutexLocker(CEP_MUTEX_NAME))
                {
                    File.Move(CEP_LOG_PATH, destFile);
                }
                // The footer closes the CepCustomData and ElratixProblemReport elements that the
                // header opened and each event left open.
                using (StreamWriter sw = File.AppendText(destFile))
                {
                    writeFooter(sw, rawInfo);
                }
            }
            catch (Exception e)
            {
                // A failed move or append is only logged, and the caller still gets the folder
                // path.
                Logging.PTLog($"Failed write footer to CEP: {e}");
            }

            return retFrom;
        }

        /// <summary>
        /// Prefers the WMI Caption of the first operating system object. If the query fails or
        /// returns nothing, it falls back to the ProductName registry value.
        /// </summary>
        static private string getProductName()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
                {
                    foreach (ManagementBaseObject os in searcher.Get())
                        return string.Format("{0}", os.Properties["Caption"].Value);
                }
            }
            catch { }

            var productName = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion").GetValue("ProductName");
            return string.Format("{0}", productName);
        }

        static private string getStoreInstallationState()
        {
            var key = Registry.LocalMachine.OpenSubKey(CommonDefines.ToolsRegPath);
            // A missing Store value reads as "0".
            return key.GetValue("Store", "0").ToString();
        }

        /// <summary>
        /// Serializes the OSVersion element alone with tab indentation. The Substring drops the XML
        /// declaration so the text can be spliced into the header.
        /// </summary>
        static public string getOSVersionXmlString()
        {
            var doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", "yes"));
            doc.AppendChild(getOSVersionXml(doc));

            using (var sw = new StringWriter())
            {
                var settings = Utils.getCommonXmlSettings();
                settings.IndentChars = "\t";

                using (XmlWriter xw = XmlWriter.Create(sw, settings))
                {
                    doc.WriteTo(xw);
                }
                var xml = sw.ToString();

                return xml.Substring(xml.IndexOf("<OSVersion"));
            }
        }

        static public XmlElement getOSVersionXml(XmlDocument doc)
        {
            string OsProductName = getProductName();

            // Example: caption "C" gives "C Version " followed by the version text. An empty
            // caption gives the version text alone.
            if (OsProductName != "")
                OsProductName += " Version ";

            OsProductName += Utils.OSVersion.ToString();

            var osVersion = doc.CreateElement("OSVersion");
            osVersion.SetAttribute("dyn_lists", "");

            XmlDocumentExtensions.addValue(osVersion, "Type", 2);
            XmlDocumentExtensions.addValue(osVersion, "Major", Utils.OSVersion.Major);
            XmlDocumentExtensions.addValue(osVersion, "Minor", Utils.OSVersion.Minor);
            XmlDocumentExtensions.addValue(osVersion, "SubMinor", Utils.OSVersion.Build);
            // The combined display string is HTML-encoded before it is stored.
            XmlDocumentExtensions.addValue(osVersion, "StringPresentation", WebUtility.HtmlEncode(OsProductName));
            XmlDocumentExtensions.addValue(osVersion, "OsArchitecture", Utils.getArchitectureInfo());
            return osVersion;
        }

        static string getMoreHostInfo()
        {
            // VirtualMachine is 1 or 0, and HasBattery is the native call's raw int.
            return string.Format("\t<VirtualMachine>{0}</VirtualMachine>\n", ComputerInfo.IsVirtualMachine() ? 1 : 0) +
                   string.Format("\t<HasBattery>{0}</HasBattery>\n", isBatteryPresent());
        }

        static private void writeHeader(StreamWriter sw, string productName)
        {
            // Opens ElratixProblemReport and CepCustomData and leaves both open for the events
            // appended after it. Locale swaps hyphens for underscores, so en-US becomes en_US.
            var str =
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
                "<ElratixProblemReport>\n" +
                "<Type>9</Type>\n" +
                "<ReportReason>0</ReportReason>\n" +
                $"<ProductName>{productName}</ProductName>\n" +
                $"<HardwareUUID>{Utils.getHardwareId()}</HardwareUUID>\n" +
                $"{getOSVersionXmlString()}\n" +
                $"<Locale>{CultureInfo.CurrentUICulture.Name.Replace('-', '_')}</Locale>\n" +
                $"<ClientVersion>{Utils.toProperString(Utils.getAssemblyVersion(false))}</ClientVersion>\n" +
                $"<StoreInstallation>{getStoreInstallationState()}</StoreInstallation>\n" +
                $"<MoreHostInfo>\n{getMoreHostInfo()}</MoreHostInfo>\n" +
                getSourceInstXmlString() +
                "<CepCustomData>\n";

            sw.Write(str);
        }

        /// <summary>
        /// Adds a Source element only when the registry holds a non-empty Source value, and inserts
        /// that value as is.
        /// </summary>
        static string getSourceInstXmlString()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(CommonDefines.ToolsRegPath))
            {
                var source = key.GetValue("Source", "") as string;
                if (!string.IsNullOrEmpty(source))
                    return "<Source>" + source + "</Source>\n";
            }
            return "";
        }

        /// <summary>
        /// Adds only the license parts that are present: the JSON is HTML-encoded, while
        /// LicenseInfo is inserted as is. The campaign element follows, then the report root is
        /// closed.
        /// </summary>
        static private void writeFooter(StreamWriter sw, LicenseDetails licenseDetails)
        {
            var str = "</CepCustomData>\n";
            if (licenseDetails?.LicenseJSONData != null)
                str += $"<LicenseData>{WebUtility.HtmlEncode(licenseDetails.LicenseJSONData)}</LicenseData>\n";
            if (licenseDetails?.LicenseInfo != null)
                str += $"<LicenseInfo>\n{licenseDetails.LicenseInfo}</LicenseInfo>\n";

            str += makeUrlRefInfo();
            str += "</ElratixProblemReport>\n";

            sw.Write(str);
        }

        /// <summary>
        /// Builds url_campaign from the UrlRef registry value. A missing, empty or unreadable value
        /// gives "null". Example: UrlRef "abc" gives "abc_url" when Links.getUrlRef returns text,
        /// and "abc_user_no_link" when it does not.
        /// </summary>
        static private string makeUrlRefInfo()
        {
            string urlRef = null;
            string result = "<url_campaign>";
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(CommonDefines.ToolsRegPath))
                    urlRef = key?.GetValue(CommonDefines.UrlRefKeyName) as string;
            }
            catch { }

            if (string.IsNullOrEmpty(urlRef))
                result += "null";
            else if (!string.IsNullOrEmpty(Links.getUrlRef()))
                result += urlRef + "_url";
            else
                result += urlRef + "_user_no_link";

            result += "</url_campaign>\n";
            return result;
        }

        /// <summary>
        /// Creates the file with a header on first use, then reopens it for appending. Callers hold
        /// the CEP mutex, so only one writer finds the file missing and writes the header.
        /// </summary>
        static private StreamWriter logOpen()
        {
            if (!File.Exists(CEP_LOG_PATH))
            {
                var sw = File.CreateText(CEP_LOG_PATH);
                writeHeader(sw, CEP_PRODUCT_NAME);
                sw.Close();
            }

            var stream = File.AppendText(CEP_LOG_PATH);

            return stream;
        }

        /// <summary>
        /// Renders the dictionary as one self-closing element with an attribute per entry; keys are
        /// not encoded. Floats and doubles use en-GB formatting, so 2.5 stays "2.5" whatever the
        /// user's culture. Other values go through ToString and are then HTML-encoded.
        /// </summary>
        static private string appendAttributes(string tagName, CEPDictionary attrs)
        {
            string response = "\t<" + tagName;

            foreach (var v in attrs)
            {
                if (v.Value is float || v.Value is double)
                    response += $" {v.Key}=\"{Convert.ToDouble(v.Value).ToString(new CultureInfo("en-GB"))}\"";
                else
                    response += $" {v.Key}=\"{WebUtility.HtmlEncode(v.Value.ToString())}\"";
            }

            response += "/>\n";
            return response;
        }

        /// <summary>
        /// Example with options only: an opening event tag with a UTC millisecond timestamp, tool,
        /// toolversion and action attributes, then a tab-indented options element, then a closing
        /// tag. With neither dictionary, the event element is self-closed.
        /// </summary>
        static private void logEvent(string action, CEPDictionary options, CEPDictionary details)
        {
            var entryAssembly = Assembly.GetEntryAssembly();

            var xml =
                $"<event timestamp=\"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss.fff}\" tool=\"{entryAssembly.GetName().Name}\"" +
                $" toolversion=\"{Utils.toProperString(Utils.getAssemblyVersion(false))}\" action=\"{action}\"";

            if (options == null && details == null)
                xml += "/>\n";
            else
            {
                xml += ">\n";
                if (options != null)
                    xml += appendAttributes("options", options);
                if (details != null)
                    xml += appendAttributes("details", details);
                xml += "</event>\n";
            }

            // Queues the event while the worker lives. Once the worker has stopped, the event is
            // written synchronously instead of being left in an undrained queue.
            if (IsRunning)
            {
                lock (_eventsGuard)
                {
                    _events.Enqueue(xml);
                }
                _signal.Set();
            }
            else
            {
                writeEvent(xml);
            }
        }

        /// <summary>
        /// Returns false instead of throwing, so the worker can keep the event queued and retry on
        /// a later signal.
        /// </summary>
        static private bool writeEvent(string evn)
        {
            try
            {
                using (new MutexLocker(CEP_MUTEX_NAME))
                {
                    using (var sw = logOpen())
                    {
                        sw.Write(evn);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Logging.PTLog("Failed write event to CEP: {0}", e);
                return false;
            }
        }

        /// <summary>
        /// License strings for writeFooter; a null property is left out of the report.
        /// </summary>
        public class LicenseDetails
        {
            public string LicenseInfo { get; set; }
            public string LicenseJSONData { get; set; }

            public void clear()
            {
                LicenseInfo = null;
                LicenseJSONData = null;
            }
        }

        #region Recognize Text

        public class RecognizeText
        {
            public static string ACTION_RECOGNIZE = "Recognize";
        }

        #endregion

        #region Break Time

        public class BreakTime
        {
            public static string ACTION_BREAKS_COLLECTED = "BreaksCollected";
        }

        #endregion

        #region Convert Video

        public class ConvertVideo
        {
            public static string ACTION_CHANGE_QUALITY = "QualityChanged";
        }

        #endregion
        
        #region Download Audio

        public class DownloadAudio
        {
            public static string ACTION_ADD_PLAYLIST = "PlaylistAdded";
            public static string ACTION_SONG_COUNT = "SongCount";
        }

        #endregion

        #region Encrypt Files

        public class EncryptFiles
        {
            public static string ENCRYPTMODE = "EncryptMode";
            public static string ACTION_ENCRYPT = "Encrypt";
            public static string ACTION_DECRYPT = "Decrypt";
            public static string ENCRYPT_TIME_VALUE = "EncryptTimeSec";
            public static string DECRYPT_TIME_VALUE = "DecryptTimeSec";
            public static string FINISH_STATUS = "FinishStatus";
            public static string FILE_COUNT = "FileCount";
        }

        #endregion

        #region Tools Suggestions
        /// <summary>
        /// Names for the suggestion dialog event, its option keys and the user-action values.
        /// </summary>
        public static class ToolsSuggestions
        {
            public static readonly string ACTION_SUGGESTION_DIALOG = "SuggestionDialogShown";
            public static readonly string OPTION_USER_ACTION = "UserAction";
            public static readonly string OPTION_SUGGESTOR_TYPE = "SuggestorType";

            public static readonly string SUGGESTOR_CAPTURE_TOOLS = "CaptureTools";

            public static readonly string USER_ACTION_LATER = "Later";
            public static readonly string USER_ACTION_DO_NOT_SUGGEST = "DoNotSuggestAgain";
            public static readonly string USER_ACTION_ACCEPT_AND_LATER = "ActionAndLater";
            public static readonly string USER_ACTION_ACCEPT_AND_NEVER = "ActionAndNever";
            public static readonly string USER_ACTION_NOT_SHOW_SUGGESTIONS = "DoNotShowSuggestions";
        }
        #endregion

        #region Close Apps
        public static class CloseApps
        {
            public static readonly string FORCE_EXIT_VALUE = "ForceExitApps";
            public static readonly string MINIMIZE_VALUE = "MinimizeApps";
            public static readonly string EXIT_VALUE = "ExitApps";
        }
        #endregion
    }
}
