/*
 * Measures network traffic on a background worker and reports it to the main and floating windows.
 * run starts a 1000 ms timer that posts Tick commands and queues updateLoop on the thread pool;
 * other threads post reset, export or exit the same way, through one guarded command slot and an
 * AutoResetEvent. Each tick reads interface counters, credits traffic to a per-channel record for
 * the current day, and averages the last three ticks into one speed. Collected data is saved to
 * history every minute, on day change, before reset or export, and when the loop ends.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ToolboxCommon;

namespace NetworkUsage
{
    public static class Observer
    {
        public static string UploadSign = "\uE110";
        public static string DownloadSign = "\uE1FD";
        public static string UpDownSign = "\uE8CB";
        public static string WarningSign = "\uE814";

        /// <summary>
        /// Timer period; with MEASURE_SMOOTH_COUNT of 3, a displayed speed covers about three
        /// seconds.
        /// </summary>
        private const int MEASURE_INTERVAL_MS = 1000;
        private const int MEASURE_SMOOTH_COUNT = 3;
        private static readonly TimeSpan AUTOSAVE_INTERVAL = TimeSpan.FromMinutes(1);
        /// <summary>
        /// Decimal units: 1,500,000 bytes is shown as 1.5 MB, not as binary mebibytes.
        /// </summary>
        private const double KB_DENOMINATOR = 1000.0;
        private const double MB_DENOMINATOR = 1000.0 * 1000.0;
        private const double GB_DENOMINATOR = 1000.0 * 1000.0 * 1000.0;

        /// <summary>
        /// Per-channel records for the active day; rebuilt from history on first use and after a
        /// day change, and emptied by a reset.
        /// </summary>
        private static List<NetworkChannelInfo> _networks = null;

        private enum Commands { None, Tick, ResetTodayData, ExportData, Exit}

        private static Commands _command = Commands.None;
        private static object _cmdGuard = new object();
        /// <summary>
        /// Set by exportData before its command is posted, then read by the worker when it handles
        /// ExportData.
        /// </summary>
        private static string _fileToExport = null;

        /// <summary>
        /// Wakes the worker; because it is auto-reset, several Sets before one wait wake it only
        /// once, and the single command slot then holds the latest command.
        /// </summary>
        private static System.Threading.AutoResetEvent _commandSignal = new System.Threading.AutoResetEvent(false);
        private static System.Threading.Timer _workingTimer = null;
        private static IPHLApi _ipHelper = new IPHLApi();

        internal static bool IsRunning => _workingTimer != null;
        /// <summary>
        /// Takes the pending command; None when there is none.
        /// </summary>
        private static Commands Command
        {
            get { lock (_cmdGuard) { var cmd = _command; _command = Commands.None; return cmd; } }
        }
        /// <summary>
        /// Only one command waits at a time: a later command replaces a pending one, but a Tick
        /// does not replace a pending Reset or Export (the worker measures with those anyway).
        /// </summary>
        private static void sendCommand(Commands cmd)
        {
            lock (_cmdGuard) { if (cmd != Commands.Tick || _command == Commands.None) _command = cmd; }
            _commandSignal?.Set();
        }
        internal static void run()
        {
            // Gives the first tick an elapsed interval measured from start rather than from
            // DateTime.MinValue.
            _prevMeasurement = DateTime.Now;
            // The timer is set before the worker starts, which ends its loop once IsRunning is false.
            _workingTimer = new Timer(o => sendCommand(Commands.Tick)
                                     , null
                                     , 0
                                     , MEASURE_INTERVAL_MS);
            ThreadPool.QueueUserWorkItem((o) => { updateLoop(); });
        }
        private static void updateLoop()
        {
            CEPScheduler.changeState("NetworkUsage", CEP.ACTION_START, null);
            DateTime prevAutoSave = DateTime.Now;

            try
            {
                while (true)
                {
                    // Each wake handles at most one command; a wake with an empty slot runs only
                    // the autosave check below.
                    _commandSignal.WaitOne();//wait for update interval timer or command from other thread
                    var cmd = Command;
                    if (cmd == Commands.Exit) break;
                    // A failure in one step is logged and the loop keeps running, so one bad
                    // measurement or export does not stop monitoring.
                    try
                    {
                        switch (cmd)
                        {
                            case Commands.ResetTodayData:
                                CEP.log("Reset");
                                performReset();
                                break;
                            case Commands.Tick:
                                update();
                                break;
                            case Commands.ExportData:
                                // Measuring and saving first makes the exported file include the
                                // traffic counted up to this moment.
                                update();
                                saveCollectedData();
                                CEP.log("Export");
                                HistoryManager.exportData(_fileToExport);
                                break;

                        }
                    }
                    catch (Exception e)
                    {
                        Logging.LOG($"Error processing main loop step: {e.ToString()}");
                    }

                    var checkNow = DateTime.Now;
                    if (checkNow - prevAutoSave > AUTOSAVE_INTERVAL)
                    {
                        saveCollectedData();
                        prevAutoSave = checkNow;
                    }

                    // stop clears the timer before posting Exit, so the loop also ends here if the
                    // Exit was lost to another command arriving first.
                    if (!IsRunning) break;
                }
            }
            catch (Exception e)
            {
                Logging.LOG($"Error in main loop: {e.ToString()}");
            }
            // Final save so traffic counted since the last autosave is kept on exit.
            saveCollectedData();
            CEPScheduler.changeState("NetworkUsage", CEP.ACTION_STOP, null);
        }
        private static bool saveCollectedData()
        {
            // Nothing is saved until the first update has loaded the day's entries.
            if (_activeEntries != null && _networks != null)
            {
                HistoryManager.updateEntries(_activeEntries, _networks);
                return true;
            }
            return false;
        }
        internal static void stop()
        {
            _workingTimer?.Dispose();
            _workingTimer = null;
            sendCommand(Commands.Exit);
        }

        #region Update Loop

        private static DateTime _prevMeasurement = DateTime.MinValue;
        private static Queue<Measurement> _smoothQueue = new Queue<Measurement>();
        private static DataEntriesList _activeEntries = null;

        private static void update()
        {
            // Ticks are ignored until the main window exists, since the results are shown there.
            if (NUApp.MainWindow == null) return;
            var now = DateTime.Now;

            if (_activeEntries != null)
            {
                //next day ? create new entry
                if (_activeEntries.Timestamp.Date != now.Date)
                {
                    // The finished day is saved, and now is read again so that the new day's entry
                    // starts after the save.
                    saveCollectedData();
                    now = DateTime.Now;
                    NUApp.MainWindow.updateGeneralTitle(false);
                    _activeEntries = null;
                }
            }
            //first time get today entry from history
            if(_activeEntries == null)
            {
                // Loads today's entry from history, so counts already recorded earlier the same
                // day continue to add up.
                _activeEntries = HistoryManager.getWorkingEntryForDay(now);
                _networks = new List<NetworkChannelInfo>();
                foreach (var entry in _activeEntries.Entries)
                    _networks.Add(NetworkChannelInfo.fromInfoEntry(entry, now));
            }

            var ids = _ipHelper.getActiveEntities();
            var activeConnections = AdapterConnection.getConnections();
            // Starts with the time since the previous tick; any adapter reporting a longer
            // interval raises it, so the sum is never divided by too short a time.
            Measurement smooth = new Measurement { Interval = now - _prevMeasurement };
            foreach (var entity in ids)
            {
                // Skips entities with no medium type that have never carried a byte in either
                // direction.
                if (entity.InterfaceInfo.PhysicalMediumType == 0 && entity.InterfaceInfo.InOctets == 0 && entity.InterfaceInfo.OutOctets == 0) continue;

                AdapterConnection conn = activeConnections.Find(x => x.AdapterId == entity.Id);
                // Only traffic on adapters with a connected and identified connection is counted.
                if (conn == null || !conn.IsConnected || !conn.IsIdentified) continue;

                ChannelId cid = new ChannelId(conn);
                var networkInfo = _networks.Find(x => x.Id == cid);
                if(networkInfo == null)
                {
                    // A channel first seen today gets a new record, which is saved with the
                    // others.
                    networkInfo = new NetworkChannelInfo(cid, now); 
                    _networks.Add(networkInfo);
                }

                var currentAdapterMeasurement = networkInfo.update(now, entity, conn);
                if (currentAdapterMeasurement != null)
                {
                    if (currentAdapterMeasurement.Interval > smooth.Interval)
                        smooth.Interval = currentAdapterMeasurement.Interval;
                    smooth.Sent += currentAdapterMeasurement.Sent;
                    smooth.Received += currentAdapterMeasurement.Received;
                }
            }

            // Keeps a sliding window of the last three ticks, e.g. 300, 450 and 150 KB over 1 s
            // each give 900 KB over 3 s, shown as 300 KB/s.
            _smoothQueue.Enqueue(smooth);
            while (_smoothQueue.Count > MEASURE_SMOOTH_COUNT)
                _smoothQueue.Dequeue();

            int inactiveCount = 0;
            foreach (var network in _networks)
            {
                // Channels not seen in this pass, having a LastCheck earlier than now, are updated
                // with no data so their state can change to inactive.
                if (!network.IsActive || network.LastCheck < now)
                    network.update(now, null, null);
                if (!network.IsActive) inactiveCount++;
            }

            Measurement currentMeasurement = null;
            // When every channel is inactive, or there are none, the measurement stays null and
            // the views show the warning sign.
            if(inactiveCount < _networks.Count)
            {
                currentMeasurement = new Measurement();
                foreach (var m in _smoothQueue)
                {
                    currentMeasurement.Sent += m.Sent;
                    currentMeasurement.Received += m.Received;
                    currentMeasurement.Interval += m.Interval;
                }
            }

            _prevMeasurement = now;
            // The UI thread gets an array snapshot, so later changes to _networks by the worker do
            // not reach the code it runs.
            var nets = _networks.ToArray();
            Utils.execInDispatcher(() => {
                NUApp.MainWindow?.updateNetworks(nets);
                NUApp.FloatingWindow?.updateMeasurement(currentMeasurement);
                sendStatsToAgent(currentMeasurement);
            });
        }
        private static void sendStatsToAgent(Measurement values)
        {
            NUApp.MainWindow?.updateSpeedForAgent(values);
        }

        #endregion
        
        private static void performReset()
        {
            // Saves first so that data up to the reset is kept in history before a fresh entry
            // replaces it for the rest of the day.
            saveCollectedData();

            _networks = new List<NetworkChannelInfo>();
            _activeEntries = DataEntriesList.createNew(DateTime.Now);
        }
        internal static void resetTodayData()
        {
            sendCommand(Commands.ResetTodayData);
        }

        internal static void exportData(string fileName)
        {
            _fileToExport = fileName;
            sendCommand(Commands.ExportData);
        }
        /// <summary>
        /// Chooses the largest unit below the value, e.g. 999 gives bytes and 2,500,000,000 gives
        /// 2.5 GB; the format strings come from resources.
        /// </summary>
        internal static string amountToString(ulong amount, IFormatProvider fmtProv = null)
        {
            double dAmount = (double)amount;
            if (dAmount < KB_DENOMINATOR) return String.Format(fmtProv, Properties.Strings.stringBytes, dAmount);
            if (dAmount < MB_DENOMINATOR) return String.Format(fmtProv, Properties.Strings.stringKB, dAmount / KB_DENOMINATOR);
            if (dAmount < GB_DENOMINATOR) return String.Format(fmtProv, Properties.Strings.stringMB, dAmount / MB_DENOMINATOR);
            return String.Format(fmtProv, Properties.Strings.stringGB, dAmount / GB_DENOMINATOR);
        }
        internal static string speedToString(ulong amount, TimeSpan tm)
        {
            double dAmount = (double)amount;
            // A zero interval skips the division, so the amount is formatted as if it were already
            // per second.
            if (tm != TimeSpan.Zero) dAmount /= tm.TotalSeconds;
            switch (NUApp.Prefs.SpeedUnit)
            {
                case NUPreferences.SpeedUnits.BitsPerSecond:
                    // Example: 375,000 bytes over 3 s is 125,000 B/s, times 8 is 1,000,000 bits/s,
                    // formatted as 1 Mbps.
                    dAmount *= 8;
                    if (dAmount >= GB_DENOMINATOR) return String.Format(Properties.Strings.stringGbps, dAmount / GB_DENOMINATOR);
                    else if (dAmount >= MB_DENOMINATOR) return String.Format(Properties.Strings.stringMbps, dAmount / MB_DENOMINATOR);                    
                    else return String.Format(Properties.Strings.stringKbps, dAmount / KB_DENOMINATOR);
                case NUPreferences.SpeedUnits.BytesPerSecond:
                    if (dAmount >= GB_DENOMINATOR) return String.Format(Properties.Strings.stringGBsec, dAmount / GB_DENOMINATOR);
                    else if (dAmount >= MB_DENOMINATOR) return String.Format(Properties.Strings.stringMBsec, dAmount / MB_DENOMINATOR);
                    else return String.Format(Properties.Strings.stringKBsec, dAmount / KB_DENOMINATOR);
                // Reached only for a value outside the two defined units, and then returns null.
                default: return null;
            }
        }
    }
}
