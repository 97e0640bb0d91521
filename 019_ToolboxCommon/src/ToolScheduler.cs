using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using Microsoft.Win32.TaskScheduler;

namespace ToolboxCommon
{
    /// <summary>
    /// Windows Task Scheduler tasks of the toolbox, all kept in one task folder: the tools' logon
    /// tasks and the managed tasks that the installer prepares (and removes on uninstall).
    /// </summary>
    public static class ToolScheduler
    {
        /// <summary>
        /// Appended to the command line of every logon task, so a tool can tell it was started at logon.
        /// </summary>
        public static readonly string OnLogonTaskSuffix = "--on-logon";
        private static readonly string ToolboxFolder = "Elratix Toolbox";

        private static TaskFolder getToolboxFolder()
        {
            return TaskService.Instance.GetFolder("\\" + ToolboxFolder) ?? TaskService.Instance.RootFolder.CreateFolder(ToolboxFolder, null, false);
        }

        private static string logonTaskName(string exeName)
        {
            return Path.GetFileNameWithoutExtension(exeName) + "OnLogon";
        }

        private static string currentToolExe => Utils.getCurrentToolName() + ".exe";

        /// <summary>
        /// Creates (on) or deletes (off) the current user's logon task that starts exeName from the install folder.
        /// </summary>
        public static bool scheduleAtLogin(string exeName, bool on)
        {
            try
            {
                TaskFolder folder = getToolboxFolder();
                if (!on)
                {
                    folder.DeleteTask(logonTaskName(exeName), false);
                    return true;
                }
                string user = WindowsIdentity.GetCurrent().Name;
                TaskDefinition td = TaskService.Instance.NewTask();
                td.RegistrationInfo.Description = exeName;
                td.Principal.LogonType = TaskLogonType.InteractiveToken;
                td.Settings.DisallowStartIfOnBatteries = false;
                td.Settings.StopIfGoingOnBatteries = false;
                td.Settings.ExecutionTimeLimit = TimeSpan.Zero;
                td.Triggers.Add(new LogonTrigger() { UserId = user });
                td.Actions.Add(new ExecAction(Path.Combine(Utils.getInstallLocation(), exeName), OnLogonTaskSuffix, Utils.getInstallLocation()));
                folder.RegisterTaskDefinition(logonTaskName(exeName), td, TaskCreation.CreateOrUpdate, user, null, TaskLogonType.InteractiveToken);
                return true;
            }
            catch (Exception e)
            {
                Logging.LOG("ToolScheduler: scheduleAtLogin(" + exeName + ", " + on + ") failed: " + e.Message);
                return false;
            }
        }

        public static bool scheduleAtLogin(bool on)
        {
            return scheduleAtLogin(currentToolExe, on);
        }

        public static bool hasCurrentToolAtLoginTask()
        {
            try
            {
                return TaskService.Instance.GetTask("\\" + ToolboxFolder + "\\" + logonTaskName(currentToolExe)) != null;
            }
            catch (Exception e)
            {
                Logging.LOG("ToolScheduler: hasCurrentToolAtLoginTask failed: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// A task started on demand that runs exe elevated in the session of any member of Users.
        /// </summary>
        public static bool addManagedTask(string name, string description, string exe, string args)
        {
            return addManagedTask(name, description, exe, args, null);
        }

        /// <summary>
        /// Same as addManagedTask, also run once a day at a time of day picked at random.
        /// </summary>
        public static bool addRandomManagedTask(string name, string description, string exe, string args)
        {
            return addManagedTask(name, description, exe, args, new DailyTrigger() { StartBoundary = DateTime.Today.AddMinutes(new Random().Next(24 * 60)) });
        }

        private static bool addManagedTask(string name, string description, string exe, string args, Trigger trigger)
        {
            try
            {
                string users = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null).Translate(typeof(NTAccount)).Value;
                TaskDefinition td = TaskService.Instance.NewTask();
                td.RegistrationInfo.Description = description;
                td.Principal.GroupId = users;
                td.Principal.RunLevel = TaskRunLevel.Highest;
                td.Settings.DisallowStartIfOnBatteries = false;
                td.Settings.StopIfGoingOnBatteries = false;
                td.Settings.MultipleInstances = TaskInstancesPolicy.Parallel;
                if (trigger != null)
                    td.Triggers.Add(trigger);
                td.Actions.Add(new ExecAction(exe, args, null));
                getToolboxFolder().RegisterTaskDefinition(name, td, TaskCreation.CreateOrUpdate, users, null, TaskLogonType.Group);
                return true;
            }
            catch (Exception e)
            {
                Logging.LOG("ToolScheduler: adding task " + name + " failed: " + e.Message);
                return false;
            }
        }

        public static void removePreparedDuringInstallTask(string name)
        {
            try
            {
                TaskService.Instance.GetFolder("\\" + ToolboxFolder)?.DeleteTask(name, false);
            }
            catch (Exception e)
            {
                Logging.LOG("ToolScheduler: removing task " + name + " failed: " + e.Message);
            }
        }

        /// <summary>
        /// Deletes every task of the toolbox folder, then the folder itself.
        /// </summary>
        public static void cleanupToolboxFolder()
        {
            try
            {
                TaskFolder folder = TaskService.Instance.GetFolder("\\" + ToolboxFolder);
                if (folder == null)
                    return;
                foreach (Task task in folder.Tasks.ToArray())
                    folder.DeleteTask(task.Name, false);
                TaskService.Instance.RootFolder.DeleteFolder(ToolboxFolder, false);
            }
            catch (Exception e)
            {
                Logging.LOG("ToolScheduler: cleanup of the task folder failed: " + e.Message);
            }
        }
    }
}
