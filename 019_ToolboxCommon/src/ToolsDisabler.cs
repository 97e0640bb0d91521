/*
 * Signals tools running in other processes through named kernel events, and lets the current tool
 * wait for those signals. closeAllTools enumerates every event name in ToolsExitEvents or
 * ToolsTurnOffEvents by reflection and sets each one that already exists. On exit it also stores
 * which stateful tools were running. registerWaitHandlers creates the current tool's two events
 * and registers one-shot thread-pool waits. Their callback unregisters, closes the event and posts
 * the given action to the WPF dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace ToolboxCommon
{
    public static class ToolsDisabler
    {
        // internal enum!
        internal enum ToolsToRestore
        {
            /// <summary>
            /// Each name must be the start of a field name in ToolsExitEvents; for example,
            /// DoNotSleep matches DoNotSleepExit.
            /// </summary>
            DoNotDisturb = 0,
            DoNotSleep,
            HideDesktop,
            PresentationMode,
            MuteMicrophone,
            BreakTime
        }

        public static void closeAllTools(bool turnOff = false)
        {
            // Only public static fields are read; each field's value is an event name, and the
            // field's name identifies the tool.
            FieldInfo[] eventsInfo = turnOff ? typeof(ToolsTurnOffEvents).GetFields() : typeof(ToolsExitEvents).GetFields();
            List<string> toolsToold = new List<string>();

            string[] enumNames = Enum.GetNames(typeof(ToolsToRestore));

            foreach (var tool in eventsInfo)
            {
                string toolName = tool.GetValue(null) as string;
                // A failure on one event is swallowed, so the remaining tools are still signalled.
                try
                {
                    // Only events already created by a running tool's registerWaitHandlers open; a
                    // tool that is not running is skipped and nothing is created.
                    if (EventWaitHandle.TryOpenExisting(toolName, out EventWaitHandle waitHandle))
                    {
                        if (!turnOff)
                        {
                            foreach (var name in enumNames)
                            {
                                // Prefix test: the field DoNotDisturbExit starts with
                                // DoNotDisturb, so "DoNotDisturb" is recorded, while a field such
                                // as ArchiveExit matches no name.
                                if (tool.Name.StartsWith(name))
                                {
                                    toolsToold.Add(name);
                                    break;
                                }
                            }
                        }

                        // Setting the auto-reset event wakes the waiting tool's callback once.
                        waitHandle.Set();
                        waitHandle.Close();
                    }
                }
                catch
                {
                    // do nothing
                }
            }

            // Turn-off never records names, and an exit with no restorable tool running leaves the
            // stored preference untouched. Example: with DoNotSleep and HideDesktop running this
            // stores "DoNotSleep;HideDesktop", in the order GetFields returned the fields.
            if (toolsToold.Count > 0)
            {
                var cPref = new CommonPreferences();
                cPref.ToolsToRestore = string.Join(";", toolsToold);
            }
        }

        static FieldInfo getFieldInfo(Type type, string fieldName)
        {
            // Case-insensitive match on the field name; returns null when nothing matches.
            return type.GetFields().FirstOrDefault(x => x.Name.Equals(fieldName, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// One registration: the event, the action to run, and the wait handle the callback needs
        /// to unregister itself.
        /// </summary>
        internal class TaskInfo
        {
            internal System.Threading.EventWaitHandle _event;
            internal Action _action;
            internal RegisteredWaitHandle _waitHandle;
        }

        public static void registerWaitHandlers(Action onExitAction, Action onTurnOffAction)
        {
            string currentToolName = Utils.getCurrentToolName();

            // Both fields must exist for the current tool even when only one action is given; if
            // either is missing, the method throws.
            FieldInfo exitFieldInfo = getFieldInfo(typeof(ToolsExitEvents), currentToolName + "Exit");
            if (exitFieldInfo == null)
            {
                throw new Exception(string.Format("Can't register wait for exit event for {0}", currentToolName));
            }

            FieldInfo turnOffFieldInfo = getFieldInfo(typeof(ToolsTurnOffEvents), currentToolName + "TurnOff");
            if (turnOffFieldInfo == null)
            {
                throw new Exception(string.Format("Can't register wait for turn off event for {0}", currentToolName));
            }

            // Grants the built-in Users group full control of the events, so other processes
            // running as such users can open and set them.
            EventWaitHandleAccessRule rule = new EventWaitHandleAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                                                                EventWaitHandleRights.FullControl, AccessControlType.Allow);
            EventWaitHandleSecurity security = new EventWaitHandleSecurity();
            security.AddAccessRule(rule);

            string exitEvent = exitFieldInfo.GetValue(null) as string;
            string turnOffEvent = turnOffFieldInfo.GetValue(null) as string;

            // create wait for named events 

            bool createdNew;
            if (onExitAction != null)
            {
                // Auto-reset and initially unsignalled; if another process already created the
                // event, the existing one is opened and createdNew is not used.
                TaskInfo info = new TaskInfo() { _event = new EventWaitHandle(false, EventResetMode.AutoReset, exitEvent, out createdNew, security), _action = onExitAction };
                // The lock stops the callback, which may run at once if the event is already set,
                // from reading _waitHandle before it is assigned.
                lock (info)
                {
                    // executeOnlyOnce is true and there is no timeout, so the callback fires at
                    // most once, on the signal.
                    info._waitHandle = ThreadPool.RegisterWaitForSingleObject(info._event, waitEventCallback, info, Timeout.Infinite, true);
                }
            }

            if (onTurnOffAction != null)
            {
                TaskInfo info = new TaskInfo() { _event = new EventWaitHandle(false, EventResetMode.AutoReset, turnOffEvent, out createdNew, security), _action = onTurnOffAction };
                lock (info)
                {
                    info._waitHandle = ThreadPool.RegisterWaitForSingleObject(info._event, waitEventCallback, info, Timeout.Infinite, true);
                }
            }
        }

        private static void waitEventCallback(object state, bool timedOut)
        {
            TaskInfo info = state as TaskInfo;
            if (info == null)
            {
                return;
            }

            // Blocks until registration has stored _waitHandle.
            lock (info)
            {
                info._waitHandle.Unregister(null);
            }
            // Once the wait is unregistered and the event closed, this registration cannot fire
            // again.
            info._event.Close();

            if (info._action == null || Application.Current == null || Application.Current.Dispatcher == null)
            {
                return;
            }

            // Posted asynchronously so the action runs on the UI thread, not the thread-pool
            // thread; without a current Application or dispatcher the action is dropped.
            Application.Current.Dispatcher.BeginInvoke(info._action, DispatcherPriority.Normal);
        }
    }
}
