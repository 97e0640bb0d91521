/*
 * Drives one update check at a time: it stores the caller's parameters, starts UpdaterCore, and
 * reacts to the states and results the core reports back through changeState,
 * downloadProgressChanged, processUpdateResult and installerLaunched. An optional UpdaterWindow
 * shows progress; without one the check is silent, and when a download completes the class either
 * raises a notification, opens the window late, or runs the installer at once, depending on
 * behavior and on whether listed tools are running. The state field is shared by these paths and
 * counts as idle only while it is Initial. Static helpers read and write per-product settings in
 * the registry.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Linq;
using ToolboxCommon.Notifications;

namespace ToolboxCommon
{
    public class UpdaterLogic
    {
        public class UpdaterParams
        {
            /// <summary>
            /// Defaults describe the toolbox product itself with Silent behavior; callers change
            /// fields before passing the object to checkForUpdates.
            /// </summary>
            public string productName = Defines.ElratixToolboxUpdateXmlProductName;
            public string localizedProductName = Properties.Strings.tbCaption;
            public string appIcon = "pack://application:,,,/Resources/defaultLogo.ico";
            public Version usingVersion = Utils.getAssemblyVersion(true);
            public string directAddress;
            public UpdateBehavior behavior = UpdateBehavior.Silent;

            /// <summary>
            /// An empty or null ancestor keeps the current usingVersion; otherwise the version
            /// parsed from ancestor replaces it.
            /// </summary>
            public void updateUsingVersion(string ancestor)
            {
                if (!string.IsNullOrEmpty(ancestor))
                {
                    usingVersion = Utils.versionFromString(ancestor);
                }
            }
        };

        public enum UpdateBehavior
        {
            Interactive,
            Silent,
            SilentIfNoUpdates,
            NotificationIfUpdateAvailable
        }

        private UpdaterWindow updaterWindow;
        private UpdaterCore core;
        private PermissionsRequestor permReq;
        /// <summary>
        /// Reset to Initial by finalize and by a windowless result; any other value means a check
        /// is in progress and blocks new non-interactive checks.
        /// </summary>
        private UpdaterCore.UpdateStates state;

        public UpdaterParams Params { get; private set;} = new UpdaterParams();

        /// <summary>
        /// A silent update is defined purely as having no window, so creating the window later
        /// switches the run to UI mode.
        /// </summary>
        internal bool SilentUpdate { get => updaterWindow == null; }
        internal string LocalizableProductName => Params.localizedProductName;
        internal string AppIcon => Params.appIcon;
        internal UpdateBehavior Behavior => Params.behavior;

        public PermissionsRequestor PermissionsRequestor { get { return permReq; } }

        public UpdaterLogic()
        {
            core = new UpdaterCore(this);
        }

        public UpdaterLogic(string downloadedfile)
            : this()
        {
            core.DownloadedFile = downloadedfile;
        }

        /// Check updater configuration, show update checking window and check
        /// available updates on remote server.
        public void checkForUpdates(UpdaterParams prm)
        {
            if (checkUpdateAlreadyInProgress(prm))
            {
                return;
            }

            Params = prm;
            state = UpdaterCore.UpdateStates.Initial;

            if (prm.behavior == UpdateBehavior.Interactive)
            {
                createUpdaterWindow();
            }

            // A new PermissionsRequestor is made for each check from the version being updated;
            // finalize waits on it before discarding it.
            permReq = new PermissionsRequestor(Params.usingVersion);
            core.checkForUpdates();
        }

        private void createUpdaterWindow()
        {
            updaterWindow = new UpdaterWindow(this);
            updaterWindow.InstallButtonClicked += onInstallButtonClicked;
            updaterWindow.UpdateCancelled += onUpdateCancelClick;
        }

        /// <summary>
        /// Returns true when the new request is absorbed by the current one. Interactive: activate
        /// an existing window, or, if a silent run is under way, create the window and replay the
        /// current state so it shows where the run is, for example the download screen during
        /// DownloadingUpdates. Any non-interactive request is ignored while state is not Initial.
        /// Otherwise false lets a new check start.
        /// </summary>
        private bool checkUpdateAlreadyInProgress(UpdaterParams newPrm)
        {
            Logging.LOGEXT($"newBehavior = {newPrm.behavior}, updaterWindow = {updaterWindow}, state = {state}");
            if (newPrm.behavior == UpdateBehavior.Interactive)
            {
                if (updaterWindow != null)
                {
                    Logging.LOGEXT($"Activate already exists Updater window");
                    updaterWindow.Activate();
                }
                else if (state != UpdaterCore.UpdateStates.Initial)
                {
                    Logging.LOGEXT($"Create new Updater window - switch from silent to UI mode");
                    createUpdaterWindow();
                    changeState(state);
                    updaterWindow.Activate();
                }
                else
                {
                    return false;
                }
                return true;
            }
            else if ((newPrm.behavior == UpdateBehavior.SilentIfNoUpdates || newPrm.behavior == UpdateBehavior.Silent ||
                newPrm.behavior == UpdateBehavior.NotificationIfUpdateAvailable) && state != UpdaterCore.UpdateStates.Initial)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// An ordinary method, not a C# finalizer. It stops the core, closes the window, and waits
        /// for the permission request before resetting state, so a new check cannot start while
        /// these are still busy.
        /// </summary>
        public void finalize()
        {
            core?.terminate();
            core = null;

            updaterWindow?.closeUpdaterWindow();
            updaterWindow = null;

            permReq?.waitForResult();
            permReq = null;

            state = UpdaterCore.UpdateStates.Initial;
        }

        /// <summary>
        /// The notification's button runs the downloaded file with installer arguments built for
        /// the current behavior.
        /// </summary>
        internal void showNotificationAboutUpdate()
        {
            new Notification(LocalizableProductName, AppIcon)
            {
                Title = string.Format(Updater.Resources.UpdaterResources.newVersionAvailable, LocalizableProductName),
                ActionButtonTitle = Updater.Resources.UpdaterResources.install,
                OtherButtonTitle = Updater.Resources.UpdaterResources.close,
                ButtonAction = new ExecuteAction(core.DownloadedFile, core.prepareInstallerArgs(Behavior))
            }.show();
        }

        /// Launch setup program for downloaded update file
        public void installUpdate(UpdateBehavior behavior)
        {
            // The installer runs on the dispatcher, which lets callers invoke this from any
            // thread.
            Utils.execInDispatcher(() =>
            {
                core.executeInstaller(behavior);
            });
        }

        public enum UpdateResults
        {
            UnableToConnect,
            CheckError,
            ParseError,
            DownloadError,
            NothingToUpdate
        }

        /// Hide update progress from user and show update checking results
        internal void processUpdateResult(UpdateResults updateResult)
        {
            if (updaterWindow != null)
            {
                updaterWindow.showUpdateResult(updateResult);
            }
            else
            {
                state = UpdaterCore.UpdateStates.Initial;
            }

            if (updateResult == UpdateResults.NothingToUpdate)
            {
                Logging.LOGEXT("Nothing to update. You're using the latest version of " + Params.productName);
            }
            else
            {
                Logging.LOGEXT("Update failed with error " + updateResult);
            }

            // Interactive callers see the result in the window, so UpdateFinished is raised only
            // for the other behaviors.
            if (Params.behavior != UpdateBehavior.Interactive)
            {
                UpdateFinished?.Invoke(updateResult);
            }
        }

        /// Handle updater state change
        internal void changeState(UpdaterCore.UpdateStates updateState)
        {
            // State is stored first so that checkUpdateAlreadyInProgress can later replay it into
            // a newly created window.
            state = updateState;

            switch (updateState)
            {
                case (UpdaterCore.UpdateStates.CheckForUpdates):
                    Logging.LOGEXT($"Updater: checking for updates...");

                    updaterWindow?.showCheckingForUpdates();
                    break;

                case (UpdaterCore.UpdateStates.DownloadingUpdates):
                case (UpdaterCore.UpdateStates.DownloadingResources):
                    Logging.LOGEXT($"Updater: downloading {(updateState == UpdaterCore.UpdateStates.DownloadingUpdates ? "updates" : "resource updates")}...");

                    updaterWindow?.showDownloadingUpdates(updateState == UpdaterCore.UpdateStates.DownloadingResources, core.DownloadProgress);
                    break;

                case (UpdaterCore.UpdateStates.DownloadComplete):
                    Logging.LOGEXT($"Updater: update downloading completed");

                    // Windowless completion splits three ways: NotificationIfUpdateAvailable shows
                    // a notification; SilentIfNoUpdates, or any behavior while a listed tool is
                    // running, opens the window and calls this method again, which now takes the
                    // window branch; only a Silent run with no listed tool running launches the
                    // installer directly.
                    if (updaterWindow != null)
                    {
                        updaterWindow.showDownloadCompleted();
                    }
                    else
                    {
                        if (Behavior == UpdateBehavior.SilentIfNoUpdates ||
                            Behavior == UpdateBehavior.NotificationIfUpdateAvailable ||
                            hasRunningTools())
                        {
                            Utils.execInDispatcher(() =>
                            {
                                if (Behavior == UpdateBehavior.NotificationIfUpdateAvailable)
                                {
                                    showNotificationAboutUpdate();
                                    NotificationShown?.Invoke();
                                }
                                else
                                {
                                    createUpdaterWindow();
                                    changeState(UpdaterCore.UpdateStates.DownloadComplete);
                                }
                            });
                        }
                        else
                        {
                            core.executeInstaller(Behavior);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// The downloading view is always shown with the resources flag false, whichever download
        /// is running.
        /// </summary>
        internal void downloadProgressChanged(int progress)
        {
            updaterWindow?.showDownloadingUpdates(false, progress);
        }

        // broadcast event if subscribed
        public event Action UpdateCancelled;
        public event Action InstallerLaunched;
        public event Action NotificationShown;
        public event Action<UpdateResults> UpdateFinished;
        /// <summary>
        /// Cleanup runs before InstallerLaunched, so subscribers find the window closed and state
        /// back at Initial.
        /// </summary>
        internal void installerLaunched()
        {
            finalize();
            InstallerLaunched?.Invoke();
        }

        /// Button Install_Update pressed - install now
        private void onInstallButtonClicked()
        {
            Logging.LOGEXT($"Updater: launch downloaded update");
            core.executeInstaller(Behavior);
        }

        /// Button Cancel_Update pressed
        private void onUpdateCancelClick()
        {
            Logging.LOGEXT($"Updater: cancelled on stage {state}");
            finalize();
            UpdateCancelled?.Invoke();
        }


        /// <summary>
        /// Collects the executable path of every tool subkey whose ShowInUI parses to a nonzero
        /// integer, then checks whether any running process has one of those paths. Example:
        /// InstallLocation "C:\Tools\" and subkey "Editor" give "c:\tools\editor.exe". Missing keys
        /// give false.
        /// </summary>
        private bool hasRunningTools()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(CommonDefines.ToolsRegPath))
            {
                if (key == null)
                {
                    return false;
                }

                string productFolder = key.GetValue("InstallLocation") as string;
                if (string.IsNullOrEmpty(productFolder))
                {
                    // InstallLocation is joined directly to the tool name, so it must end with a
                    // separator; the fallback appends one to the assembly's folder.
                    productFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\";
                }

                using (RegistryKey subKey = key.OpenSubKey(CommonDefines.ToolsRegSubPath))
                {
                    if (subKey == null)
                    {
                        return false;
                    }

                    var subKeyNames = subKey.GetSubKeyNames();
                    List<string> tools = new List<string>();

                    foreach (string name in subKeyNames)
                    {
                        using (RegistryKey entryKey = subKey.OpenSubKey(name))
                        {
                            var value = entryKey.GetValue("ShowInUI");
                            int showInUI = 0;
                            // A missing, non-numeric or zero ShowInUI leaves the tool out of the
                            // list.
                            if (value == null || !int.TryParse(value.ToString(), out showInUI) || showInUI == 0)
                            {
                                continue;
                            }
                            string toolPath = $"{productFolder}{name}.exe".ToLower();
                            tools.Add(toolPath);
                        }
                    }

                    foreach (Process process in Process.GetProcesses())
                    {
                        try
                        {
                            // Both sides are lowercased so the path match ignores case; reading
                            // another process's main module can throw, and the empty catch skips
                            // that process.
                            string processPath = process.MainModule.FileName.ToLower();
                            if (tools.FirstOrDefault(x => x == processPath) != null)
                            {
                                return true;
                            }
                        }
                        catch
                        { }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reads machine-wide settings; both outputs stay null when the product key does not exist.
        /// </summary>
        public static  void readSettingsFromRegistry(string productRegName, out string address, out string ancestor)
        {
            string regProductPath = Path.Combine(CommonDefines.ToolsRegPath, CommonDefines.ToolsRegSubPath, productRegName);
            ancestor = address = null;
            using (var key = Registry.LocalMachine.OpenSubKey(regProductPath))
            {
                if (key != null)
                {
                    address = key.GetValue("web-portal") as string;
                    ancestor = key.GetValue("use-ancestor") as string;
                }
            }
        }
        /// <summary>
        /// Last version is per user; a missing product key gives null.
        /// </summary>
        public static Version getRegLastVersion(string productRegName)
        {
            string regProductPath = Path.Combine(CommonDefines.ToolsRegPath, CommonDefines.ToolsRegSubPath, productRegName);
            using (var key = Registry.CurrentUser.OpenSubKey(regProductPath))
            {
                if (key != null)
                {
                    string lastVers = key.GetValue("lastVersion") as string;
                    return Utils.versionFromString(lastVers);
                }
            }
            return null;
        }
        public static void setRegLastVersion(string productRegName, Version currentVersion)
        {
            string regProductPath = Path.Combine(CommonDefines.ToolsRegPath, CommonDefines.ToolsRegSubPath, productRegName);
            // CreateSubKey opens the key or creates it, so the first write for a product works
            // without setup.
            using (var key = Registry.CurrentUser.CreateSubKey(regProductPath))
            {
                if (key == null)
                {
                    return;
                }

                key.SetValue("lastVersion", Utils.toProperString(currentVersion), RegistryValueKind.String);
            }
        }
        public static string getUpdateDescriptions(string productRegName)
        {
            string regProductPath = Path.Combine(CommonDefines.ToolsRegPath, CommonDefines.ToolsRegSubPath, productRegName);
            using (var key = Registry.CurrentUser.OpenSubKey(regProductPath))
            {
                // Null when either the key or the value is absent, or when the value is not a
                // string.
                return key?.GetValue("UpdateDescriptions") as string;
            }
        }

        public static bool IsUpdatesForbidden
        {
            get
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(CommonDefines.ToolsRegPath))
                {
                    if (key != null)
                    {
                        try
                        {
                            // Returns true when UpdatePolicy is zero or absent, since the default
                            // passed to GetValue is 0; a missing key, a nonzero value or a failed
                            // conversion gives false.
                            return Convert.ToUInt32(key.GetValue("UpdatePolicy", 0)) == 0;
                        }
                        catch
                        {
                        }
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// One preferences instance shared by every UpdaterLogic in the process.
        /// </summary>
        internal static Updater.UpdaterPreferences Prefs { get; } = new Updater.UpdaterPreferences();
    }
}
