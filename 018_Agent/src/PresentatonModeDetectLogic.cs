/*
 * Watches display-change window messages through a hook on the main window's HwndSource. It
 * compares the current monitor list with the last stored snapshot and reacts to added or removed
 * monitors using the stored display preferences. A remembered, enabled monitor launches
 * presentation mode, an unknown one gets a NewDisplayPmWindow prompt centered on it, and losing
 * the last enabled display while the mode runs launches the tool again to switch it off. The hook
 * is added on start when auto-detection is on and the tool is installed, then added or removed as
 * the AutoDetectDisplays preference changes. Prompt windows are tracked in a list and closed on
 * stop, license expiry and sign-out.
 */
using Agent.ToolSupport;
using Microsoft.Win32;
using StateCommon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using ToolboxCommon;
using ToolboxCommon.License;

namespace Agent
{
    class PresentatonModeDetectLogic : ToolActionsPerformer
    {
        private List<MonitorInfo> _monitorDisplayIds; // Current monitor display ids
        /// <summary>
        /// Monitor count from the last processed display change, compared with the new count to
        /// decide whether anything was added or removed.
        /// </summary>
        private int _monitorCount;
        private const int WM_DISPLAYCHANGE = 0x007E; // Windows message PnP display notification
        private const int WM_DEVICECHANGE = 0x0219; // Windows message device notification
        /// <summary>
        /// Prompt windows opened by this class. An entry is removed when its monitor disconnects,
        /// and the whole list is cleared by closeAllOpenedPMNotifications.
        /// </summary>
        private List<NewDisplayPmWindow> _presModeWindows = new List<NewDisplayPmWindow>();

        internal PresentatonModeDetectLogic()
        {
            // The list starts empty so it is never null before the dispatcher call fills it with
            // the real monitor snapshot.
            _monitorCount = Win32Api.GetSystemMetricsForMonitors();
            _monitorDisplayIds = new List<MonitorInfo>();

            Utils.execInDispatcher(() =>
            {
                _monitorDisplayIds = MonitorHelper.InitializeMonitorList();
            });
        }

        internal override void start()
        {
            base.start();

            // The preference handler is always attached, while the display hook is attached only
            // when auto-detection is on and the presentation tool is installed.
            App.CommonPrefs.PropertyChanged += _commonPrefs_PropertyChanged;
            if (App.CommonPrefs.AutoDetectDisplays && getPMTool() != null)
            {
                App.MainWnd.HSource.AddHook(processDisplayChanges);
            }

            // Test-only path: an unlicensed auto-test run with --new-monitor-dialog opens a prompt
            // for a fake monitor at screen center and tracks it like a real prompt.
            if (App.isAutoTestWOLicense && App.CommandLineArgs.Contains("--new-monitor-dialog"))
            {
                var window = new NewDisplayPmWindow(new MonitorInfo() { deviceName = "Test Monitor", edid = "<null>" }, alreadyRunning: false);
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                window.Show();
                _presModeWindows.Add(window);
            }
        }

        internal override void stop()
        {
            // Prompts are closed before the base stops.
            closeAllOpenedPMNotifications();
            base.stop();
        }

        internal static ToolInfo getPMTool()
        {
            // Returns null when no installed tool has the ID "PresentationMode".
            return ToolsCenter.Tools.FirstOrDefault(x => x.toolID == "PresentationMode");
        }

        /// <summary>
        /// The same unelevated launch of the tool serves both to turn presentation mode on and to
        /// switch it off.
        /// </summary>
        internal static void execPMTool()
        {
            var info = getPMTool();
            if (info != null)
            {
                Utils.executeProcessUnelevated(info.installPath);
            }
        }

        private void _commonPrefs_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the AutoDetectDisplays change is acted on. Its value is read by reflection on
            // the sender, and a null value counts as true, so the hook is added. Unlike start,
            // this path does not check that the tool is installed.
            bool autoDetectMonitor = true;
            if (e.PropertyName == nameof(App.CommonPrefs.AutoDetectDisplays))
            {
                var autoDetObj = sender.GetType().GetProperty(e.PropertyName).GetValue(sender);
                if (autoDetObj != null)
                {
                    autoDetectMonitor = (bool)autoDetObj;
                }
                AddRemoveAutoDetectTrigger(autoDetectMonitor);
            }
        }

        private void AddRemoveAutoDetectTrigger(bool add)
        {
            if (!add)
            {
                App.MainWnd.HSource.RemoveHook(processDisplayChanges);
                return;
            }
            App.MainWnd.HSource.AddHook(processDisplayChanges);
        }

        private IntPtr processDisplayChanges(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // The hook always returns zero and never sets handled, so other hooks on the same
            // source still see every message.
            switch (msg)
            {
                case WM_DISPLAYCHANGE:
                    // Scan for monitors
                    if (!LicenseManager.canContinueWork())
                    {
                        return IntPtr.Zero;
                    }

                    int monCount = Win32Api.GetSystemMetricsForMonitors();
                    Logging.LOGEXT($"New Monitor count: {monCount}");
                    var monList = MonitorHelper.RetrieveAndFillMonitorSerialIds();

                    // Number of monitors dropped or increased
                    if (monCount != _monitorCount)
                    {
                        // New monitor connected
                        var monitorAdded = MonitorHelper.getMonitorAdded(monList, _monitorDisplayIds);
                        // An added monitor is acted on only when the new list holds at least two
                        // monitors. Returning here also skips the snapshot update below.
                        if (monitorAdded != null)
                        {
                            if (monList == null || monList.Count <= 1)
                            {
                                return IntPtr.Zero;
                            }
                            Logging.LOGEXT("New monitor detected - " + monitorAdded.edid);
                            applyPMOnMonitorAddition(monitorAdded, monList);
                        }
                        else
                        {
                            var monitorRemoved = MonitorHelper.getMonitorRemoved(monList, _monitorDisplayIds);
                            Logging.LOGEXT("Monitor removal detection - " + monitorRemoved?.edid);
                            if (monitorRemoved != null)
                            {
                                handleMonitorRemoval(monitorRemoved, monCount);
                            }
                        }
                    }

                    // The snapshot is replaced after every processed display change, including
                    // ones where the count did not change. For example, going from 1 to 2 monitors
                    // stores the 2-monitor list, and the next change is compared against it.
                    _monitorDisplayIds = monList;
                    _monitorCount = monCount;
                    break;

                // Device-change messages are recognized but trigger nothing.
                case WM_DEVICECHANGE:
                    break;
            }

            return IntPtr.Zero;
        }

        private void applyPMOnMonitorAddition(MonitorInfo newMonitorAdded, List<MonitorInfo> newMonitorList)
        {
            // Stays false for a monitor not found in the stored display IDs, which leads to the
            // prompt below.
            bool remember = false;
            if (newMonitorAdded != null)
            {
                var PMRunningMode = SharedMemory.GetData<RunningMode>(StateDefines.PRES_MODE_MAP_ID);

                // Check if Monitor has been trusted/remembered
                foreach (var dev in App.CommonPrefs.DisplayIDs)
                {
                    // Matching is by EDID, and only the first stored entry with that EDID counts.
                    // A remembered entry suppresses the prompt even when it is disabled or the
                    // mode is already running in the background. In those two cases nothing is
                    // launched either.
                    if (newMonitorAdded.edid == dev.edid)
                    {
                        if (dev.enabled && dev.rememember && !PMRunningMode.HasFlag(RunningMode.Background))
                        {
                            Logging.LOGEXT("Presentation Mode is turning on...");
                            execPMTool();
                        }
                        remember = dev.rememember;
                        break;
                    }
                }
                // Display a notification that a new monitor has been added
                if (!remember)
                {
                    calculateWindowPositionAndShow(newMonitorList, newMonitorAdded);
                }
            }
        }

        /// <summary>
        /// Centers the prompt on the new monitor. For example, a 1920x1080 monitor at x=1920, y=0
        /// with a 400x200 window gives Top=(1080-200)/2+0=440 and Left=(1920-400)/2+1920=2680. The
        /// window is told whether presentation mode already runs in the background.
        /// </summary>
        private void calculateWindowPositionAndShow(List<MonitorInfo> newMonitorList, MonitorInfo newMonitorAdded)
        {
            var PMRunningMode = SharedMemory.GetData<RunningMode>(StateDefines.PRES_MODE_MAP_ID);
            NewDisplayPmWindow newDisplayPmWindow = new NewDisplayPmWindow(newMonitorAdded, 
              PMRunningMode.HasFlag(RunningMode.Background));
            newDisplayPmWindow.Top = ((newMonitorAdded.height - newDisplayPmWindow.Height) / 2) + newMonitorAdded.yPos;
            newDisplayPmWindow.Left = ((newMonitorAdded.width - newDisplayPmWindow.Width) / 2) + newMonitorAdded.xPos;
            newDisplayPmWindow.Show();

            _presModeWindows.Add(newDisplayPmWindow);
        }

        /// <summary>
        /// Any prompt for the departing monitor is closed first, so it cannot outlive that monitor
        /// even when the mode is not switched off.
        /// </summary>
        private void handleMonitorRemoval(MonitorInfo monitorRemoved, int newMonitorCount)
        {
            Logging.LOGEXT("Monitor disconnected - device EDID " + monitorRemoved.edid + "/ Name " + monitorRemoved.deviceName);
            // Close any opened PM notification for critical windows
            closeAnyOpenedPMNotifications(monitorRemoved);
            if (shouldPMSwitchOff(monitorRemoved, newMonitorCount))
            {
                Logging.LOGEXT("Presentation mode will be switched off...");
                execPMTool();
            }
        }

        /// <summary>
        /// A removed monitor with no stored entry never switches the mode off. With one monitor
        /// left, an enabled entry is enough. Otherwise the removed entry must be enabled and no
        /// other stored entry may be enabled, whether or not those monitors are connected. In every
        /// case the mode must currently be running in the background.
        /// </summary>
        private bool shouldPMSwitchOff(MonitorInfo monitorRemoved, int newMonitorCnt)
        {
            bool switchOff = false;
            // Check if PM has been enabled for that monitor
            var display = App.CommonPrefs.DisplayIDs.FirstOrDefault(x => x.edid == monitorRemoved.edid);
            if (display == null)
            {
                return false;
            }
            if (newMonitorCnt == 1 && display.enabled)
            {
                return shouldPMSwitchOff();
            }

            var remainingDisps = App.CommonPrefs.DisplayIDs.Where(x => x.enabled && x.edid != display.edid).ToList();
          Logging.LOGEXT($"Other enabled devices: {remainingDisps.Count} " +
              $"- Monitor Display to be removed is enabled: {display.enabled}");
            if (remainingDisps.Count == 0 && display.enabled)
            {
                switchOff = shouldPMSwitchOff();
            }

            return switchOff;
        }

        /// <summary>
        /// Reads the shared-memory running state; the Background flag is taken to mean presentation
        /// mode is on.
        /// </summary>
        private bool shouldPMSwitchOff()
        {
            var PMRunningMode = SharedMemory.GetData<RunningMode>(StateDefines.PRES_MODE_MAP_ID);

            // Check if PM is on
            if (PMRunningMode.HasFlag(RunningMode.Background))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handles only the first prompt whose monitor EDID matches. It is closed if still open and
        /// removed from the tracking list, and an exception during this is logged rather than
        /// propagated.
        /// </summary>
        private void closeAnyOpenedPMNotifications(MonitorInfo monitorRemoved)
        {
            var notifyWindow = _presModeWindows.FirstOrDefault(x => x.NewMonitor.edid == monitorRemoved.edid);
            if (notifyWindow != null)
            {
                //Close the window
                try
                {
                    if (!notifyWindow.IsClosed)
                    {
                        notifyWindow.Close();
                    }
                    _presModeWindows.Remove(notifyWindow);
                }
                catch (Exception ex)
                {
                    Logging.LOG("An error occurred while attempting to close opened PM notification: " + ex.Message);
                }
            }
        }

        internal override void onLicenseExpired()
        {
            closeAllOpenedPMNotifications();
        }

        internal override void onSignOut()
        {
            closeAllOpenedPMNotifications();
        }

        /// <summary>
        /// Windows already closed are skipped, and the list is emptied either way, so a later call
        /// does nothing.
        /// </summary>
        private void closeAllOpenedPMNotifications()
        {
            foreach (var window in _presModeWindows)
            {
                if (!window.IsClosed)
                {
                    window.Close();
                    
                }
            }
            _presModeWindows.Clear();
        }
    }
}
