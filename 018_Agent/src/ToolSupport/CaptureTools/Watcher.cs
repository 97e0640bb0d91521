/*
 * Counts new screenshot files and shows the capture-tools suggestion once enough have appeared. A
 * ScreenshotsObserver reports file names, which are collected lower-cased without duplicates, and
 * each report starts a two-second DispatcherTimer. On each tick the collected count is added to
 * the persisted ScreenshotsCount and updateState runs again. At the threshold updateState shows
 * the dialog and stops watching; below it, updateState makes sure an observer is running.
 * Launching any capture tool sets DoNotSuggest and stops everything.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ToolboxCommon;
using System.Windows.Threading;
using System;

namespace Agent.ToolSupport.CaptureTools {
    internal class Watcher : SuggestedTool<Watcher.CaptureToolsPreferences> {
        public class CaptureToolsPreferences : SuggestedToolPreferences {
            public CaptureToolsPreferences(string itemName) : base(itemName) { }
            public static readonly DependencyProperty ScreenshotsCountProp = DependencyProperty.Register(nameof(ScreenshotsCount), typeof(int), typeof(CaptureToolsPreferences), new PropertyMetadata(0));
            public int ScreenshotsCount {
                get => (int)GetValue(ScreenshotsCountProp);
                set => SetValue(ScreenshotsCountProp, value);
            }
        }

        /// <summary>
        /// Threshold on the running total of distinct files, which is summed across ticks and
        /// stored in preferences.
        /// </summary>
        private static int SCREENSHOTS_NUMBER_FOR_SUGGEST = 10;
        private ScreenshotsObserver _filesWatcher = null;
        private DispatcherTimer _filesCounterTimer = new DispatcherTimer() { Interval = FILE_WATCH_INTERVAL };
        /// <summary>
        /// Paths seen since the last tick, lower-cased so that "A.png" and "a.png" reported in one
        /// window count once.
        /// </summary>
        private List<string> _filesList = new List<string>();
        /// <summary>
        /// Serialises the observer callback and the timer tick, which both touch _filesList.
        /// </summary>
        private object _guard = new object();

        static TimeSpan FILE_WATCH_INTERVAL { get; } = TimeSpan.FromMilliseconds(2000);

        internal Watcher() : base(new CaptureToolsSuggestionData()) {
            _filesCounterTimer.Tick += filesCounterTimerTick;
        }

        internal override bool updateState() {
            if (!base.updateState()) {
                return false;
            }

            // Example: a stored count of 8 plus a tick with 2 files gives 10, so the count resets
            // to 0, the dialog shows and the observer stops; a total of 9 keeps watching.
            if (Prefs.ScreenshotsCount >= SCREENSHOTS_NUMBER_FOR_SUGGEST) {
                Prefs.ScreenshotsCount = 0;
                showDialog();
                stopFileWatcher();
            }
            else {
                startFileWatcher();
            }

            return true;
        }

        void startFileWatcher() {
            // Only one observer exists at a time, so repeated updateState calls below the
            // threshold change nothing here.
            if(_filesWatcher == null) {
                ToolboxCommon.Logging.PTLogExt("[CaptureAds] Start file observer");
                _filesWatcher = new ScreenshotsObserver();
                _filesWatcher.FileDetected += filesWatcherFileDetected;
                _filesWatcher.start();
            }
        }

        internal override void onLaunchTool(ToolInfo toolInfo, LaunchType launchType, string[] prms) {
            var toolId = toolInfo.toolID;
            if (toolId == "CaptureArea" || toolId == "CaptureScreen" || toolId == "CaptureWindow") {
                // Using a capture tool directly makes the suggestion unnecessary, and the
                // preference keeps it off.
                Prefs.DoNotSuggest = true;
                stop();
            }
        }

        internal override void updateDoNotSuggest(HashSet<string> list = null) {
            // The loop can only turn the flag on, stopping at the first capture tool found in the
            // executed set.
            if (Prefs.DoNotSuggest) { return; }
            if (list == null) { list = App.CommonPrefs.getExecutedToolsSet(); }
            foreach(var tool in CaptureToolsSuggestionData.Tools) {
                Prefs.DoNotSuggest = Prefs.DoNotSuggest || list.Contains(tool);
                if(Prefs.DoNotSuggest) { break; }
            }
        }

        private void filesWatcherFileDetected(string filename) {
            lock(_guard) {
                var path = filename.ToLower();
                if(!_filesList.Contains(path)) _filesList.Add(path);
                _filesCounterTimer.Start();
            }           
        }

        private void filesCounterTimerTick(object sender, EventArgs e) {
            lock(_guard) {
                // Stopping the timer first means the batch of files gathered so far is counted in
                // a single tick.
                _filesCounterTimer.Stop();
                var filesCount = _filesList.Count;
                _filesList.Clear();
                Prefs.ScreenshotsCount += filesCount;
                updateState();
            }
        }

        internal override void stop() {
            stopFileWatcher();
            base.stop();
        }

        private void stopFileWatcher() {
            if(_filesWatcher != null) {
                ToolboxCommon.Logging.PTLogExt("[CaptureAds] Stop screenshots files observer");
                _filesWatcher.stop();
                // Cleared so that a later startFileWatcher creates a fresh observer.
                _filesWatcher = null;
            }
        }
    }
}
