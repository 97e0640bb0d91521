/*
 * Starts the external updater executable on a schedule. scheduleSilentCheckForUpdates does nothing
 * when updates are forbidden. Otherwise it runs one check after a short delay and starts a
 * DispatcherTimer for regular checks. The regular checks happen at a random moment 1 to 24 hours
 * after launch and then at that same time of day, unless a positive registry value under HKLM sets
 * a fixed interval in seconds. Both paths run the updater in silent-if-no-updates mode.
 */
using System;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Threading;
using System.IO;
using ToolboxCommon;

namespace Agent
{
    internal static class UpdaterCheck
    {
        private static DispatcherTimer _regularUpdateTimer = new DispatcherTimer();
        private const int OnLaunchCheckDelayMS = 15_000;
        /// <summary>
        /// Target moment of the next regular check. Each tick moves it forward by whole days.
        /// </summary>
        private static DateTime _nextCheckTime;

        static int? getRegDelayValue()
        {
            var key = System.IO.Path.Combine(CommonDefines.ToolsRegPath, CommonDefines.ToolsRegSubPath, "Updater");
            using (RegistryKey updaterKey = Registry.LocalMachine.OpenSubKey(key))
            {
                if (updaterKey != null)
                {
                    // A missing value reads as the -1 default. That default and any zero or
                    // negative value give null, so the random daily schedule is used.
                    var rlt = (int)updaterKey.GetValue("initial-delay", -1);
                    if (rlt > 0)
                        return rlt;
                }
            }
            return null;
        }

        internal static void scheduleSilentCheckForUpdates()
        {
            if (UpdaterLogic.IsUpdatesForbidden)
                return;

            // NextDouble lies in [0,1), so hours lies in [1,24). For example, 0.5 gives 12.5
            // hours.
            double hours = 1.0 + new Random().NextDouble() * 23;
            _nextCheckTime = DateTime.Now + TimeSpan.FromHours(hours);

            // First launch or just-upgraded runs check after 100 ms, other launches after 15 s.
            int initialCheckDelayMs = (App.IsFirstLaunch || App.IsUpgradedVersion) ? 100 : OnLaunchCheckDelayMS;
            Utils.performActionAfterTimeout(initialCheckDelayMs, onInitialUpdateTimerTick);
            Logging.LOGEXT($"Initial update process will start after {initialCheckDelayMs} ms. States: IsFirstLaunch: {App.IsFirstLaunch}, run after update: {App.IsUpgradedVersion}");

            _regularUpdateTimer.Tick += (s, e) => { onRegularUpdateTimerTick(); };
            updateTimerInteval();
            var regDelay = getRegDelayValue();
            _regularUpdateTimer.Interval = regDelay != null ? TimeSpan.FromSeconds(regDelay.Value)
                                                            : _nextCheckTime - DateTime.Now;
            Logging.LOGEXT($"First regular update checking will be at {DateTime.Now + _regularUpdateTimer.Interval}");
            _regularUpdateTimer.Start();
        }

        private static void updateTimerInteval()
        {
            var regDelay = getRegDelayValue();
            _regularUpdateTimer.Interval = regDelay != null ? TimeSpan.FromSeconds(regDelay.Value)
                                                            : _nextCheckTime - DateTime.Now;
        }

        private static void onInitialUpdateTimerTick()
        {
            Logging.LOGEXT("Start initial update checking.");
            checkForUpdates(true);
        }
        
        private static void onRegularUpdateTimerTick()
        {
            Logging.LOGEXT("Start regular update checking.");
            // The timer is stopped while the check and the rescheduling run, then restarted with
            // the new interval.
            _regularUpdateTimer.Stop();
            checkForUpdates(true);
            // Adds whole days until the target is in the future, keeping the time of day. Example:
            // a target of 14:00 with the tick at 14:00:01 moves to 14:00 the next day.
            while (_nextCheckTime < DateTime.Now)
            {
                _nextCheckTime += TimeSpan.FromDays(1);
            }
            updateTimerInteval();
            Logging.LOGEXT($"Next regular update checking will be at {DateTime.Now + _regularUpdateTimer.Interval}");
            _regularUpdateTimer.Start();
        }

        internal static void checkForUpdates(bool silentIfNoUpdates)
        {
            var path = System.IO.Path.Combine(Utils.getInstallLocation(), "PTUH.exe");
            // Both timer paths pass true, so the updater runs with --silent-if-no-updates. Only a
            // false argument runs it without arguments.
            if (silentIfNoUpdates)
                Utils.executeProcess(path, new string[] { "--silent-if-no-updates" });
            else
                Utils.executeProcess(path);
        }
    }
}
