/*
 * Checks a remote XML feed for a newer build of the running product and for changed resource
 * files, downloads what applies into the temp folder, and reports state and results back to the
 * owning UpdaterLogic. checkForUpdates starts checkForUpdatesLoop on the thread pool. That loop
 * resolves the feed address, parses the feed through chooseDownloadVersion and its helpers, then
 * either downloads the product installer with downloadUpdate or fetches each changed resource with
 * downloadResource. The product download runs asynchronously on a shared UpdaterWebClient while
 * the worker blocks on an event that downloadCompleteCallback sets, and a DispatcherTimer watches
 * progress and cancels a stalled transfer. State changes and results reach the owner through the
 * dispatcher, and after a download executeInstaller can start the saved file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Net;
using System.Windows.Threading;
using System.Threading;
using System.Diagnostics;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using ToolboxCommon.Communication;
using ToolboxCommon.Updater;


namespace ToolboxCommon
{
    public class UpdaterCore
    {
        /// <summary>
        /// Parsed entry from the feed. A product-level entry carries the installer path and
        /// localized descriptions and collects matching resources in Resources. A resource entry
        /// carries a ResourceType and the product and name split from its uuid. ContainUpdate is
        /// false on the empty entry returned when no version matches the running one.
        /// </summary>
        internal   class UpdateInfo
        {
            internal List<UpdateInfo> Resources { get; } = new List<UpdateInfo>();
            internal ToolboxCommon.Updater.ResourceManager.ResourceType ResourceType { set; get; }
            internal Version Version { get; set; }
            internal string FilePath { get; set; }
            internal string Name { get; set; }
            internal string Product { get; set; }
            internal bool ContainUpdate { get; set; }
            internal string Checksum { get; set; }
            internal Dictionary<string, string> UpdateDescription { get; set; }
        }

        /// <summary>
        /// Serves both as the first interval of the progress watchdog and as the longest allowed
        /// gap between progress callbacks before a download is cancelled.
        /// </summary>
        private static readonly TimeSpan PROGRESS_CHECKER_TIMEOUT = TimeSpan.FromSeconds(30);
        /// <summary>
        /// How long terminate waits for the worker thread to exit after cancelling before aborting
        /// it.
        /// </summary>
        private static readonly TimeSpan UPDATER_TERMINATE_TIMEOUT = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Host suffixes checked by isTrustedDomain; the result only changes the wording of the SSL
        /// error log entry.
        /// </summary>
        private static string[] _trustedDomains = { "rensafen.net", "elratix.com", "myelratix.com" };

        /// <summary>
        /// Stages reported to the owner through changeState, in the order a run passes through
        /// them.
        /// </summary>
        internal enum UpdateStates
        {
            Initial = 0,
            CheckForUpdates,
            DownloadingUpdates,
            DownloadingResources,
            DownloadComplete,
        }

        /// <summary>
        /// Full path of the product installer after a fresh or reused download; executeInstaller
        /// launches this path.
        /// </summary>
        public string DownloadedFile;

        private Thread _updateThread;
        private Uri _updateAddress;

        private UpdaterLogic _owner;
        /// <summary>
        /// Signalled by downloadCompleteCallback; downloadUpdate resets it before starting an async
        /// download and blocks on it until the transfer ends for any reason.
        /// </summary>
        private AutoResetEvent _downloadCompletedEvent = new AutoResetEvent(false);
        /// <summary>
        /// One client shared by the async product download and the synchronous resource downloads;
        /// its Result carries the outcome of the last async transfer back to the worker.
        /// </summary>
        private UpdaterWebClient _loader = new UpdaterWebClient();

        /// <summary>
        /// Progress seen at the previous watchdog tick; starting it at -1 keeps the first tick from
        /// matching an initial 0%.
        /// </summary>
        private int _lastDownloadProgress;
        private int _downloadProgress;
        /// <summary>
        /// Time of the latest progress callback, read and written under _progressLock by both the
        /// client's callback and the timer tick.
        /// </summary>
        private DateTime _lastProgressTime;
        /// <summary>
        /// A DispatcherTimer created here ticks on the dispatcher of the thread that constructs
        /// this object.
        /// </summary>
        private DispatcherTimer _progressTimer = new DispatcherTimer() { Interval = PROGRESS_CHECKER_TIMEOUT };
        private object _progressLock = new object();

        /// <summary>
        /// Highest percentage reported so far for the current product download; reset to 0 when one
        /// starts.
        /// </summary>
        public int DownloadProgress { get { return _downloadProgress; } }

        /// <summary>
        /// Wires the client and timer handlers once; the same handlers serve every later download.
        /// </summary>
        public UpdaterCore(UpdaterLogic owner)
        {
            _owner = owner;
            _loader.DownloadFileCompleted += downloadCompleteCallback;
            _loader.DownloadProgressChanged += downloadProgressCallback;
            _progressTimer.Tick += onProgressTimerTick;
        }

        /// <summary>
        /// Returns at once; the check, any downloads and all reporting happen on a thread-pool
        /// task.
        /// </summary>
        public void checkForUpdates()
        {
            System.Threading.Tasks.Task.Run(checkForUpdatesLoop);
        }

        /// <summary>
        /// Reports CheckForUpdates, resolves the feed address, downloads and parses the feed, then
        /// takes one of two branches. If the product entry holds an update newer than the running
        /// version, that installer is downloaded and its path sent to the Updater tool. Otherwise
        /// each changed resource is downloaded and registered, and the run ends with
        /// NothingToUpdate. Exceptions are mapped to result codes below, and a thread abort ends
        /// the run without reporting.
        /// </summary>
        private void checkForUpdatesLoop()
        {
            bool isDomainTrusted;
            try
            {
                changeState(UpdateStates.CheckForUpdates);

                // The permission request starts before the registry check, and only the branch
                // without a direct address waits for its answer.
                _owner.PermissionsRequestor.performRequest();
                
                if (UpdaterLogic.IsUpdatesForbidden)
                {
                    Logging.LOG("Updates are disabled by registry");
                    processResult(UpdaterLogic.UpdateResults.NothingToUpdate);
                    return;
                }

                // A configured direct address skips waiting for the permission result and its URL.
                if (!string.IsNullOrEmpty(_owner.Params.directAddress))
                {
                    Logging.LOGEXT("Used direct update address: '" + _owner.Params.directAddress + "'");
                    _updateAddress = new Uri(_owner.Params.directAddress);
                }
                else
                {
                    _owner.PermissionsRequestor.waitForResult();

                    _updateAddress = _owner.PermissionsRequestor.DownloadUrl;
                    if (_updateAddress == null)
                    {
                        Logging.LOGEXT("The update URL was not received in response to the permission request.");
                        processResult(UpdaterLogic.UpdateResults.NothingToUpdate);
                        return;
                    }
                }

                Logging.LOGEXT(string.Format("Requesting for updates from: '{0}'", _updateAddress));

                XmlDocument xml = new XmlDocument();
                // With no resolver, loading the feed cannot pull in external DTDs or entities.
                xml.XmlResolver = null;
                using (WebClient loader = new WebClient())
                {
                    isDomainTrusted = isTrustedDomain(_updateAddress.Host);
                    // Sets a process-wide ServicePointManager callback: any certificate with a
                    // policy error is rejected and logged, and the trusted-domain result only
                    // chooses the word used in that log entry.
                    ServicePointManager.ServerCertificateValidationCallback = delegate(object s, X509Certificate cert, X509Chain chain, SslPolicyErrors sslError)
                    {
                        if (sslError == SslPolicyErrors.None)
                        {
                            return true;
                        }
                        Logging.LOG(String.Format("Ssl error received {0} for {1} domain {2}", sslError, isDomainTrusted ? "trusted" : "untrusted", _updateAddress.Host));
                        return false;
                    };
                    // Blocking request; HTTP errors and connection failures surface as the
                    // WebException handled below.
                    byte[] buf = loader.DownloadData(_updateAddress);
                    string updatesContent = System.Text.Encoding.UTF8.GetString(buf);
                    Logging.LOGEXT("Received updates descriptions: " + updatesContent);

                    xml.LoadXml(updatesContent);
                }
                // Null means the product is missing from the feed or disabled there; an entry with
                // ContainUpdate false still carries any resource updates.
                UpdateInfo info = chooseDownloadVersion(xml, _owner.Params.usingVersion);
                if (info == null)
                {
                    Logging.LOGEXT("Nothing to update found in updates descriptions that was received");
                    processResult(UpdaterLogic.UpdateResults.NothingToUpdate);
                    return;
                }
                if (info.ContainUpdate && (info.Version > _owner.Params.usingVersion))
                {
                    DownloadedFile = downloadUpdate(info);
                    if (!string.IsNullOrEmpty(DownloadedFile))
                    {
                        // A finished download is signalled by the DownloadComplete state and by a
                        // packet mapping the version string to the file path, sent to the tool
                        // identity named Updater; processResult is not called on this path.
                        changeState(UpdateStates.DownloadComplete);

                        ToolIdentity applicationID = new ToolIdentity("Updater");
                        UpdaterPacket packet = new UpdaterPacket();
                        Dictionary<string, string> downloadedFile = new Dictionary<string, string>();
                        downloadedFile[info.Version.ToString()] = DownloadedFile;
                        packet.DownloadFileVersion = downloadedFile;
                        Client c = new Client(applicationID);
                        c.sendCommand(packet);
                    }
                    else if (_loader.Result == UpdaterWebClient.DownloadResult.Failed)
                    {
                        processResult(UpdaterLogic.UpdateResults.DownloadError);
                    }
                }
                else
                {
                    // Resources download one after another on this thread; a failed one returns
                    // null and is skipped, so the rest still run.
                    foreach (UpdateInfo resource in info.Resources)
                    {
                        if (resource.ContainUpdate)
                        {
                            String downloaded = downloadResource(resource);
                            if (!string.IsNullOrEmpty(downloaded))
                            {
                                // Registers the temp file with ResourceManager under the product,
                                // name, version, type and checksum taken from the feed.
                                ToolboxCommon.Updater.ResourceManager.addResourceFile(downloaded, resource.Name, resource.Version, resource.ResourceType, resource.Product, resource.Checksum);
                                Logging.LOG("Resource " + resource.Name + " updated to latest version. checksum = " + resource.Checksum);
                            }
                        }
                    }
                    processResult(UpdaterLogic.UpdateResults.NothingToUpdate);
                }
            }
            catch (System.Xml.XmlException e)
            {
                Logging.LOG(string.Format("Error parsing updates info: {0}", e));
                processResult(UpdaterLogic.UpdateResults.ParseError);
            }
            catch (System.Net.WebException e)
            {
                // ProtocolError covers HTTP error responses such as 404, which are treated as no
                // feed to apply rather than as a connection fault.
                if (e.Status == WebExceptionStatus.ProtocolError)
                {
                    Logging.LOG("Update xml is not found/not accessible or url is not correct.");
                    processResult(UpdaterLogic.UpdateResults.NothingToUpdate);
                }
                else
                {
                    Logging.LOG(string.Format("Failed to load data: '{0}'", e));
                    processResult(UpdaterLogic.UpdateResults.UnableToConnect);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (System.Exception ex)
            {
                Logging.LOG(string.Format("Loaded permissions data: '{0}'", ex));
                processResult(UpdaterLogic.UpdateResults.CheckError);
            }
            finally
            {
                // Cleared on every exit path, so terminate has nothing to stop once the loop has
                // ended.
                _updateThread = null;
            }
        }

        /// <summary>
        /// Case-insensitive match against each listed domain, either exact or as a subdomain.
        /// Example: with "y.org" listed, "cdn.Y.org" lowercases to "cdn.y.org" and ends with
        /// ".y.org", so it matches; "evily.org" does not, because the dot is required.
        /// </summary>
        internal static bool isTrustedDomain(string checkDom)
        {
            checkDom = checkDom.ToLower();
            foreach (string dom in _trustedDomains)
            {
                if (dom == checkDom || checkDom.EndsWith("." + dom))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Keeps the base name and extension and inserts a random part, so repeated downloads of
        /// the same file get different names. Example: "setup.exe" becomes "setup_" plus the eight
        /// characters of a random file name without its extension, then ".exe".
        /// </summary>
        private string generateUniqueFileName(string originalName)
        {
            string args = System.IO.Path.GetExtension(originalName) ?? "";
            string baseName = System.IO.Path.GetFileNameWithoutExtension(originalName);
            string salt = System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetRandomFileName());
            return baseName + "_" + salt + args;
        }

        /// <summary>
        /// Returns the full temp path of the installer, or null on failure, cancellation or abort.
        /// A file recorded by an earlier run for the same version and checksum is reused if it is
        /// still in the temp folder. Otherwise the file is fetched asynchronously while this worker
        /// blocks on _downloadCompletedEvent, with the progress watchdog running for the whole
        /// transfer.
        /// </summary>
        private string downloadUpdate(UpdateInfo info)
        {
            // if previously we had downloaded the same updates - do not download then
            string alreadyDownloaded = getAlreadyDownloadedUpdate(info);
            if (!string.IsNullOrEmpty(alreadyDownloaded))
            {
                // Preferences hold only the file name, so the temp folder is prepended here,
                // matching how saveDownloadedUpdateInRegistry stores it.
                alreadyDownloaded = Path.Combine(Path.GetTempPath(), alreadyDownloaded);
                if (File.Exists(alreadyDownloaded))
                {
                    Logging.LOG(string.Format("Skip downloading the update {0} - found already downloaded {1}", info.Version, alreadyDownloaded));
                    return alreadyDownloaded;
                }
            }

            changeState(UpdateStates.DownloadingUpdates);
            
            string path = Path.Combine(Path.GetTempPath(), generateUniqueFileName(System.IO.Path.GetFileName(info.FilePath)));
            string fileName = Path.GetFileName(path);
            try
            {
                Logging.LOG(string.Format("Start downloading update, version {0}, from {1} to {2}", info.Version, info.FilePath, path));

                // Resets the watchdog state before the timer starts, so a tick compares against
                // this download and not a previous one.
                _lastDownloadProgress = -1;
                _downloadProgress = 0;
                _lastProgressTime = DateTime.UtcNow;
                _progressTimer.Start();

                // Reset first so a leftover signal cannot release the wait before this transfer
                // completes.
                _downloadCompletedEvent.Reset();
                _loader.DownloadFileAsync(new Uri(info.FilePath), path);
                _downloadCompletedEvent.WaitOne();

                // Result was set by downloadCompleteCallback just before the event fired, so it
                // reflects this transfer.
                _progressTimer.Stop();
                if (_loader.Result == UpdaterWebClient.DownloadResult.Succeeded)
                {
                    Logging.LOG("Update file has been successfully downloaded.");
                    saveDownloadedUpdateInRegistry(info, fileName);
                    return path;
                }
                // A cancelled or failed transfer may leave a partial file, which is removed here.
                File.Delete(path);
            }
            catch (ThreadAbortException)
            {
                // On abort the transfer is cancelled and its completion awaited before deleting,
                // so the client is no longer writing to the file.
                _progressTimer.Stop();
                _loader.CancelAsync();
                _downloadCompletedEvent.WaitOne();
                File.Delete(path);
            }
            catch (Exception e)
            {
                Logging.LOG(string.Format("Error downloading update: {0}\r\n{1}", info.FilePath, e));
            }
            return null;
        }

        /// <summary>
        /// Downloads a resource synchronously into a uniquely named temp file and returns its path,
        /// or null on error; no progress watchdog or completion event is involved.
        /// </summary>
        private string downloadResource(UpdateInfo info)
        {

            changeState(UpdateStates.DownloadingResources);

            string path = Path.Combine(Path.GetTempPath(), generateUniqueFileName(Path.GetFileName(info.FilePath)));
            try
            {
                Logging.LOGEXT(string.Format("Start downloading resource, version {0}, from {1} to {2}", info.Version, info.FilePath, path));

                _loader.DownloadFile(info.FilePath, path);

                return path;
            }
            catch (ThreadAbortException)
            {
                File.Delete(path);
            }
            catch (Exception e)
            {
                Logging.LOG(string.Format("Error downloading update: {0}\r\n{1}", info.FilePath, e));
            }
            return null;
        }

        /// <summary>
        /// Records the outcome in the client's Result before setting the event, because the woken
        /// worker reads Result right away. A cancellation, whether from the watchdog, terminate or
        /// an abort, is recorded as Cancelled.
        /// </summary>
        public void downloadCompleteCallback(object sender, AsyncCompletedEventArgs e)
        {
            var wc = sender as UpdaterWebClient;
            if (e.Cancelled)
            {
                wc.Result = UpdaterWebClient.DownloadResult.Cancelled;
            }
            else if (e.Error == null)
            {
                wc.Result = UpdaterWebClient.DownloadResult.Succeeded;
            }
            else
            {
                Logging.LOG($"An error occurred while downloading the update: {e.Error}");
                wc.Result = UpdaterWebClient.DownloadResult.Failed;
            }
            _downloadCompletedEvent.Set();
        }

        /// <summary>
        /// Keeps progress monotonic: only a higher percentage is stored and forwarded to the owner,
        /// while every callback refreshes the stall clock. Example: callbacks at 12, 12 and 13
        /// notify the owner twice.
        /// </summary>
        public void downloadProgressCallback(object sender, DownloadProgressChangedEventArgs e)
        {
            if (!(sender is UpdaterWebClient))
                return;

            bool update= false;

            lock (_progressLock)
            {
                _lastProgressTime = DateTime.UtcNow;
                if (e.ProgressPercentage > _downloadProgress)
                {
                    update = true;
                    _downloadProgress = e.ProgressPercentage;
                }
            }

            if (update) // log only changes progress. With every chunk progress has no changes.
            {
                Logging.LOGEXT(string.Format("Downloaded {0}%", e.ProgressPercentage));
                Utils.execInDispatcher(() => { _owner.downloadProgressChanged(e.ProgressPercentage); });
            }
        }

        /// <summary>
        /// Declares a stall when the percentage has not risen since the previous tick or no
        /// callback arrived within PROGRESS_CHECKER_TIMEOUT. Otherwise the next tick is set for 30
        /// seconds after the latest callback: a callback 10 seconds ago gives diff 10s and a next
        /// interval of 20s. On a stall DownloadError is reported and the transfer cancelled, which
        /// ends the wait in downloadUpdate.
        /// </summary>
        private void onProgressTimerTick(object sender, EventArgs e)
        {
            DispatcherTimer timer = sender as DispatcherTimer;

            bool hasFatalError = false;

            lock (_progressLock)
            {
                var diff = DateTime.UtcNow - _lastProgressTime;
                hasFatalError = _downloadProgress == _lastDownloadProgress || diff >= PROGRESS_CHECKER_TIMEOUT;
                if (!hasFatalError)
                {
                    _lastDownloadProgress = _downloadProgress;
                    timer.Stop();
                    timer.Interval = PROGRESS_CHECKER_TIMEOUT - diff;
                    timer.Start();
                }
            }

            if (hasFatalError)
            {
                Logging.LOG(string.Format("No downloading progress during {0} seconds. Stop downloading.", PROGRESS_CHECKER_TIMEOUT.TotalSeconds));
                processResult(UpdaterLogic.UpdateResults.DownloadError);
                _loader.CancelAsync();
            }
        }

        /// <summary>
        /// Returns the file name saved by an earlier download only when the stored version equals
        /// the offered one and a non-empty stored checksum equals the offered checksum; any
        /// mismatch or missing value gives null.
        /// </summary>
        private string getAlreadyDownloadedUpdate(UpdateInfo info)
        {
            string lastVersionStr = UpdaterLogic.Prefs.LastAvailableUpdateVersion;
            if ( string.IsNullOrEmpty(lastVersionStr) )
                return null;

            if (new Version(lastVersionStr) != info.Version)
                return null;

            var lastChecksum = UpdaterLogic.Prefs.LastAvailableUpdateChecksum;
            if (string.IsNullOrEmpty(lastChecksum) || !lastChecksum.Equals(info.Checksum))
                return null;

            var lastFileName = UpdaterLogic.Prefs.LastAvailableUpdateFileName;
            if (!string.IsNullOrEmpty(lastFileName) )
                return lastFileName;

            return null;
        }

        /// <summary>
        /// Records the new download so getAlreadyDownloadedUpdate can reuse it on a later run.
        /// Without a checksum nothing is stored, so such updates are fetched again every time. The
        /// previously recorded file is deleted first, with a failure only logged, and the
        /// descriptions are stored as JSON.
        /// </summary>
        private void saveDownloadedUpdateInRegistry(UpdateInfo info, string fileName)
        {
            if (string.IsNullOrEmpty(info.Checksum))
                return; // do not save characteristics for files without checksum

            try
            {
                if (!string.IsNullOrEmpty(UpdaterLogic.Prefs.LastAvailableUpdateFileName))
                {
                    File.Delete(Path.Combine(Path.GetTempPath(), UpdaterLogic.Prefs.LastAvailableUpdateFileName));
                }
            }
            catch (Exception e)
            {
                Logging.LOG(string.Format("Unable to delete previous update file {0}. {1}", UpdaterLogic.Prefs.LastAvailableUpdateFileName, e));
            }

            UpdaterLogic.Prefs.LastAvailableUpdateVersion = info.Version.ToString();
            UpdaterLogic.Prefs.LastAvailableUpdateFileName = fileName;
            UpdaterLogic.Prefs.LastAvailableUpdateChecksum = info.Checksum;
            UpdaterLogic.Prefs.UpdateDescriptions = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(info.UpdateDescription);
        }

        // get all descriptions from >Update
        // <Update>
        //     <Description locale="en_US">...

        private Dictionary<string, string> retrieveUpdateDescriptions(XmlNode updateNode, Version version)
        {
            // Maps each Description's locale attribute to its inner XML, with a later duplicate
            // locale replacing an earlier one. The "version" key is written last, so it wins over
            // a Description whose locale is "version".
            var descriptions      = updateNode.SelectNodes("Description"        );
            var updateDescription = new Dictionary<string, string>();

            foreach (XmlNode descriptionNode in descriptions)
            {
                if (descriptionNode is XmlElement descriptionElement)
                    updateDescription[descriptionElement.GetAttribute("locale")] = descriptionElement.InnerXml;
            }
            updateDescription["version"] = version.ToString();
            return updateDescription;
        }

        /// <summary>
        /// Returns the product entry for the first Update in this Version node whose Ancestry lists
        /// the running version, or null when none does. The target version comes from the Major,
        /// Minor, SubMinor and SubSubMinor children, the path from the first FilePath, and the
        /// checksum from the first Checksum if present. A missing or non-numeric part throws, which
        /// getXmlNodeToUpdateInfo catches before trying the next Version node.
        /// </summary>
        private UpdateInfo updateInfoFromVerionsNode(XmlNode versionNode, string productName, Version currentVersion)
        {
            XmlNodeList updates = versionNode.SelectNodes("Update");
            foreach (XmlNode update in updates)
            {
                var ancestors = update.SelectNodes("Ancestry/Ancestor");
                foreach (XmlNode ancestor in ancestors)
                {
                    Version ancestorVersion = Utils.versionFromString(ancestor.InnerText);
                    if (ancestorVersion == currentVersion)
                    {
                        UpdateInfo retInfo = new UpdateInfo();
                        retInfo.Product = productName;
                        retInfo.Name = productName;
                        retInfo.Version = new Version(
                            int.Parse(versionNode["Major"].InnerText),
                            int.Parse(versionNode["Minor"].InnerText),
                            int.Parse(versionNode["SubMinor"].InnerText),
                            int.Parse(versionNode["SubSubMinor"].InnerText));

                        retInfo.ContainUpdate = true;
                        retInfo.FilePath = update.SelectNodes("FilePath")[0].InnerText;
                        retInfo.UpdateDescription = retrieveUpdateDescriptions(update, retInfo.Version);

                        XmlNodeList checksums = update.SelectNodes("Checksum");
                        if (checksums != null && checksums.Count > 0)
                        {
                            retInfo.Checksum = update["Checksum"].InnerText;
                        }

                        Logging.LOGEXT("Update found for product " + productName + " at " + retInfo.FilePath);
                        return retInfo;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Splits the uuid attribute on '_' into product and name parts, "p_r" giving ["p", "r"],
        /// and reads the Checksum child. Returns false when the uuid attribute is absent or the
        /// checksum text is empty; productName is used only in log messages.
        /// </summary>
        private bool resourceInfoFromUpdateNode(XmlNode updateNode, string productName, out string[] resourceUuid, out string resourceChksum)
        {
            resourceUuid = null;
            resourceChksum = null;
            if (updateNode.Attributes["uuid"] == null)
            {
                Logging.LOG("Failed to get uuid from resource " + productName);
                return false;
            }

            resourceUuid = updateNode.Attributes["uuid"].InnerText.Split('_');
            resourceChksum = updateNode["Checksum"].InnerText;

            if (string.IsNullOrEmpty(resourceChksum))
            {
                Logging.LOG("Failed to get checksum for resource " + productName);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Works like updateInfoFromVerionsNode but for a resource: the entry's Version is the
        /// matched ancestor, which equals the running product version, rather than the Version
        /// node's own numbers. An Update whose checksum equals the one ResourceManager holds for
        /// the installed resource is skipped as already current. UpdateType, when present, is
        /// parsed as an integer into ResourceType.
        /// </summary>
        private UpdateInfo resourceUpdateInfoFromVerionsNode(XmlNode versionNode, string productName, Version currentVersion)
        {
            XmlNodeList updates = versionNode.SelectNodes("Update");
            foreach (XmlNode update in updates)
            {
                string[] resourceUuid;
                string resourceChksum;
                if (!resourceInfoFromUpdateNode(update, _owner.Params.productName, out resourceUuid, out resourceChksum))
                    continue;

                // Part 0 is the product and part 1 the name, the same split stored in the entry
                // below.
                var currentChecksum = ToolboxCommon.Updater.ResourceManager.getResourceChecksum(resourceUuid[1], resourceUuid[0]);
                var ancestors = update.SelectNodes("Ancestry/Ancestor");
                foreach (XmlNode ancestor in ancestors)
                {
                    Version ancestorVersion = Utils.versionFromString(ancestor.InnerText);
                    if (ancestorVersion != null && ancestorVersion == currentVersion)
                    {
                        if (currentChecksum != null && currentChecksum == resourceChksum)
                        {
                            Logging.LOGEXT("Resource " + productName + " already updated. Skip update");
                            continue;
                        }

                        UpdateInfo retInfo = new UpdateInfo();
                        retInfo.Product = resourceUuid[0];
                        retInfo.Name = resourceUuid[1];
                        retInfo.Version = ancestorVersion;
                        retInfo.ContainUpdate = true;
                        retInfo.FilePath = update.SelectNodes("FilePath")[0].InnerText;
                        retInfo.Checksum = resourceChksum;

                        XmlElement updateTypeNode = update["UpdateType"];
                        if (updateTypeNode != null )
                        {
                            retInfo.ResourceType = (ToolboxCommon.Updater.ResourceManager.ResourceType)int.Parse(updateTypeNode.InnerText);
                        }

                        Logging.LOGEXT("Update found for resource " + productName + " at " + retInfo.FilePath);
                        return retInfo;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Reads a Product or Resource node. Returns null when UpdateEnabled is not 1, otherwise
        /// the first non-null entry from its Version nodes in document order. An error in one
        /// Version node is logged and the next is tried, while a thread abort is rethrown so the
        /// run stops. When nothing matches, an empty entry with ContainUpdate false is returned,
        /// which lets chooseDownloadVersion still gather resources.
        /// </summary>
        private UpdateInfo getXmlNodeToUpdateInfo(XmlNode productRoot, Version usingVersion, bool isResource = false)
        {
            string productName = productRoot["ProductName"].InnerText;
            int enabled = int.Parse(productRoot["UpdateEnabled"].InnerText);
            if (enabled != 1)
            {
                Logging.LOGEXT("Updates are disabled for product " + productName + " in update XML");
                return null;
            }

            XmlNodeList versions = productRoot.SelectNodes("./Version");

            foreach (XmlNode version in versions)
            {
                try
                {
                    var retInfo = isResource ? 
                            resourceUpdateInfoFromVerionsNode(version, productName, usingVersion) :
                            updateInfoFromVerionsNode(version, productName, usingVersion);

                    if (retInfo != null)
                    {
                         return retInfo;
                    }
                }
                catch (ThreadAbortException te)
                {
                    throw te;
                }
                catch (Exception e)
                {
                    // catch exceptions to include both, product and resources
                    Logging.LOG(string.Format("An error occurred while parsing version in update xml: {0}", e));
                }
            }

            return new UpdateInfo();
        }


        /// <summary>
        /// Exact, case-sensitive comparison of ProductName text; the first Product with the
        /// configured name wins, and its parent element is returned.
        /// </summary>
        private   XmlNode findProductXmlNode(XmlDocument xml, string productName )
        {
            XmlNodeList products = xml.SelectNodes(".//ElratixUpdates/Product/ProductName");
            foreach (XmlNode product in products)
            {
                if (product.InnerText != productName)
                    continue;
                return product.ParentNode;
            }
            return null;
        }

        /// <summary>
        /// Builds the product entry and attaches each Resource child whose own entry contains an
        /// update; returns null only when the product is absent or disabled.
        /// </summary>
        private UpdateInfo chooseDownloadVersion(XmlDocument xml, Version usingVersion)
        {
            XmlNode ourProductRoot  = findProductXmlNode(xml, _owner.Params.productName);
            if (ourProductRoot == null)
                return null;

            // get info for product
            UpdateInfo ret = getXmlNodeToUpdateInfo(ourProductRoot, usingVersion);
            if (ret == null)
            {
                return null;
            }

            // get list of available resources
            XmlNodeList resources = ourProductRoot.SelectNodes("./Resource");
            foreach (XmlNode resourceVersion in resources)
            {
                UpdateInfo resInfo = getXmlNodeToUpdateInfo(resourceVersion, usingVersion, true);
                if (resInfo != null && resInfo.ContainUpdate)
                {
                    ret.Resources.Add(resInfo);
                }
            }
            return ret;
        }

        /// <summary>
        /// Hands the result to the owner on the dispatcher through Utils.execInDispatcher, since
        /// callers run on the worker task or in the timer tick.
        /// </summary>
        private void processResult(UpdaterLogic.UpdateResults updateResult)
        {
            Utils.execInDispatcher(() => {
                _owner.processUpdateResult(updateResult);
            });
        }

        /// <summary>
        /// Same hand-off as processResult, for state changes.
        /// </summary>
        private void changeState(UpdateStates updateState)
        {
            Utils.execInDispatcher(() => {
                _owner.changeState(updateState);
            });
        }

        /// <summary>
        /// Expects DownloadedFile to hold the installer from a completed download; the owner is
        /// told after the process has been started.
        /// </summary>
        public void executeInstaller(UpdaterLogic.UpdateBehavior behavior)
        {
            string arg = prepareInstallerArgs(behavior);
            Logging.LOG("Start downloaded update package \"" + DownloadedFile + "\" with arguments \"" + arg + "\"");
            Process.Start(DownloadedFile, arg);
            Utils.execInDispatcher(() => {
                _owner.installerLaunched();
            });
        }

        /// <summary>
        /// Silent gives "/silent /update"; any other behavior gives "/nointeractive /update".
        /// </summary>
        public string prepareInstallerArgs(UpdaterLogic.UpdateBehavior behavior)
        {
            return (behavior == UpdaterLogic.UpdateBehavior.Silent ? "/silent" : "/nointeractive") + " /update";
        }

        /// <summary>
        /// Cancels the transfer and gives the worker UPDATER_TERMINATE_TIMEOUT to exit, then aborts
        /// it and waits without limit. Does nothing when no worker thread is recorded, and swallows
        /// every exception.
        /// </summary>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, ControlThread = true)]
        public void terminate()
        {
            try
            {
                if (_updateThread != null)
                {
                    _loader.CancelAsync();
                    if (!_updateThread.Join(UPDATER_TERMINATE_TIMEOUT))
                    {
                        _updateThread.Abort();
                        _updateThread.Join();
                    }
                    _updateThread = null;
                }
            }
            catch { }
        }
    }
}
