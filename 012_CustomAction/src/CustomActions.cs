/*
 * Windows Installer custom actions run during setup, upgrade and removal: they create and delete
 * scheduled tasks, stop or kill the agent and helper processes, swap a possibly locked shell
 * extension DLL, and restart programs that held it. Immediate actions read session properties
 * directly, and some write properties for later actions to use. Deferred actions read only
 * CustomActionData, so values must be passed to them through properties named after the action, as
 * StopOldMod does for RestartProg. Other actions clear per-machine and per-user registry, folders
 * and shortcuts, download a localized EULA, and copy business settings and log preferences into
 * the registry.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Threading;
using System.Net;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using System.Security.Principal;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Reflection;
using ToolboxCommon;
using System.Data;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Runtime.InteropServices;

namespace CustomAction
{
    public class CustomActions
    {
        /// <summary>
        /// Static fields initialise in textual order, so the two task names below are built from
        /// this suffix once, when the type is first used; assigning a new suffix later does not
        /// change them.
        /// </summary>
        public static string TaskNameSuffix = "";
        public static string TaskNameDisableCamera = "DisableCamera" + TaskNameSuffix;
        public static string TaskNameUpdater = "Updater" + TaskNameSuffix;

        [CustomAction]
        public static ActionResult CreateTaskDisableCamera(Session session)
        {
            string name = TaskNameDisableCamera;
            string description = session.CustomActionData["DESCRIPTION"];
            // INSTALLFOLDER is a Windows Installer directory property ending in a backslash, so
            // plain concatenation gives a full path; the quotes keep the path intact for the
            // scheduler if it contains spaces.
            string exe = "\"" + session.CustomActionData["INSTALLFOLDER"] + @"DisableCamera.exe" + "\"";
            string args = "elevated";

            // A false result becomes error 25001 from the Error table, with the task name as its
            // parameter, and the action fails.
            if (!ToolScheduler.addManagedTask(name, description, exe, args))
                return ShowErrorMessageWithParam(session, 25001, name);

            return ActionResult.Success;
        }


        [CustomAction]
        public static ActionResult DeleteTaskDisableCamera(Session session)
        {
            // The removal result is ignored, so uninstall continues even if the task is absent.
            ToolScheduler.removePreparedDuringInstallTask(TaskNameDisableCamera);
            return ActionResult.Success;
        }

        
        [CustomAction]
        public static ActionResult CreateTaskUpdater(Session session)
        {
            string name = TaskNameUpdater;
            string description = session.CustomActionData["DESCRIPTION"];
            string exe = "\"" + session.CustomActionData["INSTALLFOLDER"] + @"PTUH.exe" + "\"";
            string args = "--no-gui";

            // Unlike the camera task, the updater is registered through addRandomManagedTask, with
            // "--no-gui" as its arguments.
            if (!ToolScheduler.addRandomManagedTask(name, description, exe, args))
                return ShowErrorMessageWithParam(session, 25001, name);

            return ActionResult.Success;
        }


        [CustomAction]
        public static ActionResult DeleteTaskUpdater(Session session)
        {
            ToolScheduler.removePreparedDuringInstallTask(TaskNameUpdater);
            return ActionResult.Success;
        }


        [CustomAction]
        public static ActionResult CleanupSystem(Session session)
        {
            /// cleanup ToolboxSystem folder
            ToolScheduler.cleanupToolboxFolder();

            // The product's per-user local app data folder is resolved for the user the action
            // runs as and is removed recursively.
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string appLocAppData = session.CustomActionData["PRODUCTLOCAPPDATA"];
            string appLocAppDataPath = Path.Combine(localAppData, appLocAppData);

            // Each cleanup step has its own try block, so a missing folder, key or shortcut does
            // not stop the steps after it, and the action always succeeds.
            try
            {
                Directory.Delete(appLocAppDataPath, true);
            }
            catch(Exception)
            {
            }

            try
            {
                // DeleteSubKeyTree throws if the key is missing; that case is swallowed here.
                Registry.LocalMachine.DeleteSubKeyTree(session.CustomActionData["REGFOLDER"]);
            }
            catch(Exception)
            {
            }

            // Remove agent startup shortcut, use default startup value instead..
            // It's unable to compute app setting path from here.
            try
            {
                File.Delete(Utils.getAgentStartupLink());
            }
            catch (Exception e)
            {
                session.Log("Can't delete shortcut, {0}", e.ToString());
            }

            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult StopAgent(Session session)
        {
            /// we don't care about agent being stopped, if agent isn't running
            try
            {
                // If the process list cannot be read, the code falls through and tries the
                // force-quit command anyway.
                if (Process.GetProcessesByName("ObvitorToolbox").Length == 0)
                {
                    session.Log("ObvitorToolbox is not started. OK");
                    return ActionResult.Success;
                }
            }
            catch(Exception e)
            {
                session.Log("GetProcessesByName(ObvitorToolbox) failed, {0}", e.Message);
            }


            /// first stop agent with force quit cmd
            using(Process p = new Process())
            {
                // The installed agent executable is run with the force-quit argument and awaited,
                // so the agent can shut itself down before any kill.
                p.StartInfo = new ProcessStartInfo()
                {
                    FileName = Path.Combine(Utils.getInstallLocation(), "ObvitorToolbox.exe"),
                    Arguments = Defines.AgentForceQuitParam,

                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                try
                {
                    p.Start();
                    p.WaitForExit();

                    session.Log("StopAgent exit code " + p.ExitCode);
                }
                catch(Exception e)
                {
                    session.Log("StopAgent failed, {0}", e.Message);
                }
            }


            /// then wait for agent to stop, kill it after timeout
            try
            {
                // The process list is polled every 200 ms for up to 10 000 ms, which is 50 checks.
                // Once the loop ends, time is 10000, so the log shows a timeout of 10 seconds.
                int time = 0;
                int interval = 200;
                while (time < 10 * 1000)
                {
                    if (Process.GetProcessesByName("ObvitorToolbox").Length == 0)
                        return ActionResult.Success;

                    System.Threading.Thread.Sleep(interval);
                    time += interval;
                }

                session.Log("ObvitorToolbox stopping failed with timeout {0}", time / 1000);

                // Only processes still alive after the timeout are killed; the action succeeds
                // whatever happens.
                foreach (Process p in Process.GetProcessesByName("ObvitorToolbox"))
                    p.Kill();
            }
            catch(Exception e)
            {
                session.Log("Next GetProcessesByName(ObvitorToolbox): {0}", e.Message);
            }


            return ActionResult.Success;
        }


        /// <summary>
        /// Runs an executable from the install location with the given arguments, hidden and
        /// without the shell, and blocks until it exits. Any start failure is swallowed and the
        /// exit code is not checked, so callers always get Success.
        /// </summary>
        internal static ActionResult LaunchProcessWithArgs(Session session, string exeName, string args)
        {
            using (Process p = new Process())
            {
                p.StartInfo = new ProcessStartInfo()
                {
                    FileName = Path.Combine(Utils.getInstallLocation(), exeName),
                    Arguments = args,

                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                try
                {
                    session.Log("Start {0} with args: {1}", p.StartInfo.FileName, p.StartInfo.Arguments);
                    p.Start();
                    p.WaitForExit();
                }
                catch { }
            }

            return ActionResult.Success;
        }


        [CustomAction]
        public static ActionResult UninstallEnergySaver(Session session)
        {
            return LaunchProcessWithArgs(session, "EnergySaver.exe", Defines.EnergySaverUninstall);
        }


        [CustomAction]
        public static ActionResult TurnOffNotificationManager(Session session)
        {
            return LaunchProcessWithArgs(session, "ContosoNotificationManager.exe", "--turnoff");
        }


        [CustomAction]
        public static ActionResult StopTools(Session session)
        {
            bool isRemove = false;
            try
            {
                // REMOVE is set to a non-empty feature list only while features are being removed,
                // so this tells closeAllTools whether this is an uninstall. If the property cannot
                // be read, the flag stays false.
                isRemove = session["REMOVE"] != "";
            }
            catch { }

            ToolsDisabler.closeAllTools(isRemove);

            return LaunchProcessWithArgs(session, "DisableCamera.exe", "turnoff");
        }

        //This function creates a random file name at the specified path.
        //The random file name is returned.
        public static string GetTempFileName(string path)
        {
            string fileName;
            do
            {
                // The name is the first 8 characters of a new GUID plus ".tmp", for example
                // "3f2a9c1b.tmp". The loop draws a new name only when that file already exists.
                // The file itself is not created.
                fileName = Path.Combine(path, Guid.NewGuid().ToString().Substring(0, 8) + ".tmp");

            }
            while (File.Exists(fileName));
            return fileName;
        }

        //This function creates a random file name in the system's temp directory
        //and returns the full path with the randomly generated file name.
        public static string GetTempFilePath()
        {
            return GetTempFileName(System.IO.Path.GetTempPath());
        }


        //This function is used to remove the locked file
        public static bool RemoveLockedFile(Session session, string path)
        {
            // A missing file counts as removed.
            if (!File.Exists(path))
                return true;

            FileInfo lockedFileInfo = new FileInfo(path);
            string tempFilePath = null;

            // The file is first renamed to a random temp path, because a loaded DLL can usually be
            // renamed even when it cannot be deleted. Renaming frees the original name for the new
            // copy.
            try
            {
                tempFilePath = GetTempFilePath();
                lockedFileInfo.MoveTo(tempFilePath);
            }
            catch(Exception e)
            {
                session.Log("Failed to move file: '{0}', '{1}', {2}", path, tempFilePath, e.ToString());

                try
                {
                    // The fallback moves the file into the install folder, which is on the same
                    // volume as the original, so a plain rename is possible when a move to the
                    // temp directory fails.
                    tempFilePath = GetTempFileName(session.CustomActionData["INSTALLFOLDER"]);
                    lockedFileInfo.MoveTo(tempFilePath);
                }
                catch (Exception e1)
                {
                    session.Log("Failed to move file: '{0}', '{1}', {2}", path, tempFilePath, e1.ToString());
                    return false;
                }
            }

            // Deletion is tried at the new path. If the file is still locked, MoveFileEx with a
            // null target and DelayUntilReboot schedules deletion at the next reboot. The method
            // returns true even when that scheduling fails, because the original name is already
            // free.
            FileInfo tempFileInfo = new FileInfo(tempFilePath);
            try
            {
                //Try to delete the file
                tempFileInfo.Delete();
            }
            catch
            {
                //Couldn't delete the file. Now, schedule the locked file for removal
                //and once the system is restarted, mark the locked file for deletion
                if(!Win32Api.MoveFileExW(tempFilePath, null, Win32Api.MoveFile.DelayUntilReboot))
                    session.Log("Failed to schedule file to remove: '{0}', error {1}", tempFilePath, Marshal.GetLastWin32Error());
            }

            return true;
        }

        
        //This function is responsible for renaming. ShellExtension.dll_new to ShellExtension.dll
        [CustomAction]
        public static ActionResult RenameShellExtension(Session session)
        {
            // The old DLL has to be moved away first, because FileInfo.MoveTo throws if the target
            // file exists. Only then can ShellExtension.dll_new take its name.
            string fileName = session.CustomActionData["INSTALLFOLDER"] + "ShellExtension.dll";

            if(!RemoveLockedFile(session, fileName))
                return ActionResult.Failure;

            // move "ShellExtension.dll_new" to "ShellExtension.dll"
            try
            {
                FileInfo renamedFileInfo = new FileInfo(fileName + "_new");
                renamedFileInfo.MoveTo(fileName);
            }
            catch(Exception e)
            {
                session.Log("Failed to move ShellExtension file: '{0}'", e.ToString());
                return ActionResult.Failure;
            }

            return ActionResult.Success;
        }


        //This function is responsible for removal of locked file.
        [CustomAction]
        public static ActionResult RemoveShellExtension(Session session)
        {
            string fileName = session.CustomActionData["INSTALLFOLDER"] + "ShellExtension.dll";
            /// remove locked file, just to be sure
            /// ignore any results
            RemoveLockedFile(session, fileName);

            return ActionResult.Success;
        }


        [CustomAction]
        public static ActionResult StopOldMod(Session session)
        {
            try
            {
                // Every running PTUH process is killed; a failure is only logged.
                Process[] ptuhs = Process.GetProcessesByName("PTUH");

                foreach (Process ptuh in ptuhs)
                {
                    ptuh.Kill();
                }
            }
            catch(Exception e)
            {
                session.Log("Failed to stop PTUH, {0}", e.Message);
            }

            // session[...] is read here, so this runs as an immediate action. It collects whatever
            // LockFinder reports for the shell extension DLL so the deferred RestartProg action
            // can start those entries again.
            string fileName = session["INSTALLFOLDER"] + "ShellExtension.dll";
            List<string> lst = LockFinder.Find(session, fileName);

            if (lst.Count > 0)
            {
                JavaScriptSerializer ser = new JavaScriptSerializer();
                string serialized = ser.Serialize(lst);
                // A property named after a deferred action becomes that action's CustomActionData.
                // The "SAVEDPATH=" prefix makes the JSON list readable there as
                // CustomActionData["SAVEDPATH"], for example SAVEDPATH=["C:\\App\\a.exe"].
                session["RestartProg"] = "SAVEDPATH=" + serialized;
            }

            return ActionResult.Success;
        }


        [CustomAction]
        public static ActionResult RestartProg(Session session)
        {
            string recievedString = "";

            try
            {
                // The lookup is wrapped so that a missing SAVEDPATH key keeps the empty string,
                // and the action ends without doing anything.
                recievedString = session.CustomActionData["SAVEDPATH"];
            }
            catch (Exception) { }

            if (recievedString == "") return ActionResult.Success;

            List<string> lst = new List<string>();
            try
            {
                JavaScriptSerializer ser = new JavaScriptSerializer();
                // If deserialisation fails, the empty list is kept and nothing is started.
                lst = ser.Deserialize<List<string>>(recievedString);
            }
            catch (Exception e) 
            {
                session.Log("RestartProg failed: {0}", e.Message);
            }

            // Each entry is started separately, with default shell execution, so one failure does
            // not stop the others.
            foreach (string el in lst)
            {
                try
                {
                    Process process = new Process();
                    process.StartInfo.FileName = el;
                    session.Log("Starting {0}", el);
                    process.Start();
                }
                catch(Exception e)
                {
                    session.Log("Starting {0} failed: {1}", el, e.Message);
                }
            }

            return ActionResult.Success;
        }



        [CustomAction]
        public static ActionResult CreateAgentStartupShortcut(Session session)
        {
            string exePath = Path.Combine(Utils.getInstallLocation(), "ObvitorToolbox.exe");
            string args = Defines.AgentSilentStartParam;

            //Agent.exe.local.dll is located not in InstallFolder.
            // resource manager embedded to CA needs full path to it
            ResourceManager agentResourceManager = new ResourceManager("Agent.Properties.Strings", Assembly.LoadFile(exePath));
            CultureInfo currentCulture = CultureInfo.CurrentUICulture;
            string description = agentResourceManager.GetString("prefsStartupLinkDescription", currentCulture);

            string linkPath = Utils.getAgentStartupLink();

            // When CreateShortcut returns false, every input is logged and the action fails.
            if (!ShellApi.CreateShortcut(exePath, linkPath, args, description))
            {
                session.Log("Create shortcut: exePath {0}, args {1}, description {2}, shortcutPath {3}",
                    exePath, args, description, linkPath);
                return ActionResult.Failure;
            }

            return ActionResult.Success;
        }



        [CustomAction]
        public static ActionResult RemoveOldStartMenuShortcuts(Session session)
        {
            string pbox = session.CustomActionData["PBOXSHORTCUT"];
            string updater = session.CustomActionData["UPDATERSHORTCUT"];
            string dir = session.CustomActionData["TOOLBOXSTARTMENUFOLDER"];

            try
            {
                /// only one level. no folders
                foreach (string file in Directory.GetFiles(dir))
                    {
                    // Any file whose full path ends with either kept shortcut name survives. The
                    // test is a suffix match, so a file whose name ends with a kept name also
                    // survives. Subfolders are not visited.
                    if (!file.EndsWith(pbox) && !file.EndsWith(updater))
                        {
                            File.Delete(file);
                        }
                    }
            }
            catch (Exception e)
            {
                session.Log("Can't delete old shortcuts, {0}", e.ToString());
            }

            return ActionResult.Success;
        }


        private static void removeShortcuts(Session session)
        {
            string startMenuPath = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
            // The per-user Programs folder combined with the default start menu subpath is deleted
            // recursively, if it exists.
            startMenuPath = Path.Combine(startMenuPath, CommonDefines.DefaultStartMenuPath);

            if (Directory.Exists(startMenuPath))
                Directory.Delete(startMenuPath, true);
        }


        [CustomAction]
        public static ActionResult CleanupUser(Session session)
        {
            try
            {
                // Both steps share one try block, so if the registry deletion throws, for example
                // because the key does not exist, removeShortcuts is skipped. Either way the
                // action succeeds.
                Registry.CurrentUser.DeleteSubKeyTree(session.CustomActionData["REGFOLDER"]);
                removeShortcuts(session);
            }
            catch(Exception)
            {
            }

            return ActionResult.Success;
        }


        private const int SHCNE_ASSOCCHANGED = 0x08000000;
        private const int SHCNF_IDLIST = 0x0000;

        [DllImport("shell32.dll")]
        private static extern void SHChangeNotify(int wEventId, int uFlags, IntPtr dwItem1, IntPtr dwItem2);

        [CustomAction]
        public static ActionResult ApplyShellChanges(Session session)
        {
            // SHCNE_ASSOCCHANGED tells the shell that file associations changed so it refreshes;
            // this event is sent with SHCNF_IDLIST and both item pointers zero.
            SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
            return ActionResult.Success;
        }


        [CustomAction]
        public static ActionResult ReadPreviousVersion(Session session)
        {
            // session[...] is read here, so this is an immediate action. It reads the
            // ProductVersion of the file already installed at INSTALLFOLDER\TARGETNAME.
            string targetPath = Path.Combine(session["INSTALLFOLDER"], session["TARGETNAME"]);

            if (!System.IO.File.Exists(targetPath))
            {
                session.Log("Path {0} is not found", targetPath);
                // A missing target file gives an empty PREVIOUS_VERSION and leaves STOP_PTUH
                // unset.
                session["PREVIOUS_VERSION"] = "";
                return ActionResult.Success;
            }

            FileVersionInfo myFileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(targetPath);

            if (myFileVersionInfo == null)
            {
                session.Log("Failed to get version info");
                session["PREVIOUS_VERSION"] = "";
                return ActionResult.Success;
            }

            session["PREVIOUS_VERSION"] = myFileVersionInfo.ProductVersion;

            // An exact string match against the listed versions sets STOP_PTUH to "Yes". Any other
            // version, including a different build suffix, sets it to "No".
            switch(myFileVersionInfo.ProductVersion)
            {
                case "1.0.0.519":
                case "1.0.1.588":
                case "1.1.0.686":
                case "1.1.1.689":
                case "1.1.2.696":
                case "1.5.0.830":
                case "1.5.1.832":
                    session["STOP_PTUH"] = "Yes";
                    break;
                default:
                    session["STOP_PTUH"] = "No";
                    break;
            }

            return ActionResult.Success;
        }


        [CustomAction]
        public static ActionResult EncActivationKey(Session session)
        {
            string key = session["ACTIVATION_KEY"];
            // A null value or a single space counts as no key. Otherwise the property is replaced
            // with the output of Crypto.encrypt, so every later read of ACTIVATION_KEY in this
            // session gets the encrypted value.
            if (key != null && key != " ")
                session["ACTIVATION_KEY"] = Crypto.encrypt(key);

            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult DownloadEULA(Session session)
        {
            var tokenSource = new CancellationTokenSource();
            // The same 5000 ms limit is used for the request timeout, for the inner wait on the
            // response and for the outer wait on the whole task.
            int timeout = 5000;

            string eulaText = null;
            string eulaURL = Utils.getEulaURL();

            if (eulaURL == null)
            {
                session.Log("The appropriate localized EULA isn't found");
                return ActionResult.Success;
            }

            // The download runs on a worker task and writes eulaText through the closure. The
            // token only stops the task if it has not started yet; an outer wait that times out
            // returns at once, and the embedded EULA stays in use.
            if (!Task.Run(() => {

                try
                {
                    WebRequest request = WebRequest.Create(eulaURL);
                    request.Timeout = timeout;
                    session.Log("{0}: Start downloading EULA from eula.example", DateTime.Now.ToString());
                    var task = request.GetResponseAsync();
                    // If the response does not arrive within the timeout, eulaText stays null and
                    // the code below returns without setting anything.
                    if (task.Wait(timeout))
                    {
                        using (var reader = new StreamReader(task.Result.GetResponseStream()))
                        {
                            eulaText = reader.ReadToEnd();
                        }
                    }
                    task.Dispose();
                    return;
                }
                catch (Exception)
                {
                    session.Log("{0}: Unable to get WebResponse from eula.example", DateTime.Now.ToString());
                }
            }, tokenSource.Token).Wait(timeout))
            {
                tokenSource.Cancel();
                session.Log("{0}: Unable to download EULA from eula.example", DateTime.Now.ToString());
                //eulaText empty, use embedded EULA
                return ActionResult.Success;
            }

            if(eulaText == null)
                return ActionResult.Success;

            // The downloaded text is put in EULA_TEXT before the SetDownloadedEULA action is run,
            // so that action can read the property.
            session["EULA_TEXT"] = eulaText;
            session.DoAction("SetDownloadedEULA");
            session.Log("{0}: New EULA has been set successfully", DateTime.Now.ToString());

            return ActionResult.Success;
        }


        /// <summary>
        /// A value that is non-empty and not a single space is written as a string under
        /// HKLM\regPath. When the value is blank and dropRegistryIfEmpty is true, the registry
        /// value is deleted; DeleteValue with false does not throw if the value is absent.
        /// </summary>
        private static void copyParamFromSession(Session session, string sessionKey,
            string regPath, string registryKey,
            bool dropRegistryIfEmpty)
        {
            string paramValue = session.CustomActionData[sessionKey];

            if(!string.IsNullOrEmpty(paramValue) && paramValue != " ")
            {
                Registry.SetValue("HKEY_LOCAL_MACHINE\\" + regPath, registryKey, paramValue);
            }
            else if(dropRegistryIfEmpty)
            {
                using (var key = Registry.LocalMachine.OpenSubKey(regPath, true))
                {
                    if(key != null) key.DeleteValue(registryKey, false);
                }
            }
        }

        [CustomAction]
        public static ActionResult SetBusinessParams(Session session)
        {
            ActionResult ret = ActionResult.Success;

            try
            {
                string path = session.CustomActionData["REGFOLDER"];
                // During an updater-launched install, blank parameters keep the values already in
                // the registry instead of clearing them.
                bool launchedFromUpdater = session.CustomActionData["LAUNCHED_FROM_UPDATER"] == "Yes";
                bool launchedFromStore = session.CustomActionData["LAUNCHED_FROM_STORE"] == "Yes";

                string ActivationKey = session.CustomActionData["ACTIVATION_KEY"];
                if (ActivationKey != null && ActivationKey != " ")
                {
                    // Each install with an activation key gets a new InstallID: a GUID as 32 hex
                    // digits without hyphens.
                    string guid = Guid.NewGuid().ToString("N");
                    Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + path, "ActivationKey", ActivationKey);
                    Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + path, "InstallID", guid);
                }
                else
                {
                    if (!launchedFromUpdater)
                    {
                        RegistryKey regKey = Registry.LocalMachine.OpenSubKey(path, true);

                        if (regKey != null)
                        {
                            regKey.DeleteValue("ActivationKey", false);
                            regKey.DeleteValue("InstallID", false);
                        }
                    }
                }

                copyParamFromSession(session, "ALLOWED_TOOLS", path, "AllowedTools", !launchedFromUpdater);
                copyParamFromSession(session, "VENDOR_ID", path, "Vendor", !launchedFromUpdater);
                copyParamFromSession(session, "SOURCE", path, "Source", !launchedFromUpdater);
                // URL_REF is never deleted, even during a normal install where the parameter is
                // blank.
                copyParamFromSession(session, "URL_REF", path, "UrlRef", false);

                string UpdateEnabled = session.CustomActionData["UPDATE_ENABLED"];
                if (!string.IsNullOrEmpty(UpdateEnabled) && UpdateEnabled != " ")
                {
                    // The comparison ignores case, so "yes", "Yes" and "YES" give UpdatePolicy 1.
                    // Any other non-blank value gives 0. When the value is blank and the install
                    // was not launched from the updater, the default is 1.
                    if(UpdateEnabled.ToUpper() == "YES")
                        Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + path, "UpdatePolicy", 1, RegistryValueKind.DWord);
                    else
                        Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + path, "UpdatePolicy", 0, RegistryValueKind.DWord);
                }
                else if(!launchedFromUpdater) /// set default action
                {
                    Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + path, "UpdatePolicy", 1, RegistryValueKind.DWord);
                }

                // Store is set to 1 for store installs. Otherwise it is removed, except during an
                // updater-launched install.
                if (launchedFromStore)
                {
                    Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + path, "Store", 1, RegistryValueKind.DWord);
                }
                else
                {
                    if (!launchedFromUpdater)
                    {
                        RegistryKey regKey = Registry.LocalMachine.OpenSubKey(path, true);

                        if (regKey != null)
                        {
                            regKey.DeleteValue("Store", false);
                        }
                    }
                }
            }
            catch(Exception e)
            {
                session.Log("Work with registry failed, {0}", e.ToString());
                // Any registry exception fails the action, and the settings written before it stay
                // in place.
                ret = ActionResult.Failure;
            }

            return ret;
        }


        private static ActionResult ShowErrorMessageWithParam(Session session, int errId, string param1)
        {
            // Field 1 holds the Error table number and field 2 fills the [2] placeholder in its
            // template. The method always returns Failure so callers can return its result
            // directly.
            Record r = new Record(3);
            r[1] = errId;
            r[2] = param1;

            session.Message(InstallMessage.Error, r);

            r.Close();
            return ActionResult.Failure;
        }


        [CustomAction]
        public static ActionResult SetSendCEPLogsResult(Session session)
        {
            // Only the exact string "1" turns sending on; an empty or any other value turns it
            // off.
            performSendCepLogs(session["SENDCEPLOGS"] == "1");
            return ActionResult.Success;
        }


        [CustomAction]
        public static ActionResult forceSetSendCEPLogs(Session session)
        {
            try
            {
                string data = session["FORCE_SET_CEP"];

                Int32 intData;
                // TryParse fails on null, empty or non-numeric text, and negative values also
                // count as no value. In both cases nothing changes. For example, "0" turns sending
                // off and "2" turns it on.
                if(!Int32.TryParse(data, out intData) || intData < 0)
                {
                    session.Log("forceSetSendCEPLogs: no value " + data);
                    return ActionResult.Success;
                }

                performSendCepLogs(intData != 0);

                return ActionResult.Success;
            }
            catch(Exception e)
            {
                session.Log(string.Format("forceSetSendCEPLogs failed: {0}", e));
                return ActionResult.Failure;
            }
        }


        private static void performSendCepLogs(bool sendCepLogs)
        {
            // The per-user agent key is built from CommonDefines.ToolsRegPath and ToolsRegSubPath.
            string regPath = string.Format(@"HKEY_CURRENT_USER\{0}\{1}\PrlToolboxAgent", CommonDefines.ToolsRegPath, CommonDefines.ToolsRegSubPath);
            if (!sendCepLogs)
            {
                bool needSendLastCep = true;
                try
                {
                    // GetValue returns the default of 1 if the key exists but has no SendCEPLogs
                    // value, so SendLastCEP is set. If the key itself is missing it returns null,
                    // Convert.ToInt32 turns that into 0, and SendLastCEP is not set. If the stored
                    // value cannot be converted, the flag keeps its initial true.
                    needSendLastCep = Convert.ToInt32(Registry.GetValue(regPath, "SendCEPLogs", 1)) != 0;
                }
                catch (Exception){}
                if (needSendLastCep)
                    Registry.SetValue(regPath, "SendLastCEP", 1, RegistryValueKind.DWord);
            }
            // SendCEPLogs is written after SendLastCEP, so the old value checked above is still
            // the one read.
            Registry.SetValue(regPath, "SendCEPLogs", sendCepLogs ? 1 : 0, RegistryValueKind.DWord);
        }
    }
}
