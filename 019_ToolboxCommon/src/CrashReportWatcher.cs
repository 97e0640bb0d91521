/*
 * Raises CrashReportsAppeared when a file that matches this version's crash mask is written in the
 * crash report directory and the collector then counts at least one fresh report. The constructor
 * creates the directory if it is missing and starts two watchers: one for writes to report files,
 * and one on the local application data folder that recreates the crash directory and restarts the
 * first watcher when a directory with a fixed name is deleted. A static flag shared by all
 * instances and cleared by StopWatch silences the report events for the rest of the process.
 */
using System;
using System.IO;

namespace ToolboxCommon
{
    public class CrashReportWatcher
    {
        public delegate void CrashReportsAppearedEventHandler(object sender, EventArgs e);
        public event CrashReportsAppearedEventHandler CrashReportsAppeared;

        private FileSystemWatcher watcher;
        private FileSystemWatcher deletionWatcher;
        /// <summary>
        /// Static, so one StopWatch call affects every instance; only the static constructor sets
        /// it to true.
        /// </summary>
        static private bool canWatch;

        /// <summary>
        /// Skips raising when no handler is subscribed.
        /// </summary>
        private void onCrashReportsAppeared()
        {
            if (CrashReportsAppeared != null)
            {
                CrashReportsAppeared(this, new EventArgs());
            }
        }

        static CrashReportWatcher()
        {
            canWatch = true;
        }

        public CrashReportWatcher()
        {
            // The result is discarded, so this call only queries the collector and changes no
            // state.
            CheckFreshReports();

            string crashReportDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), CrashReport.CrashReportDir);
            // If creating the directory or starting the watchers fails, the error is logged and
            // the instance stays alive but raises no events.
            try
            {
                if (!Directory.Exists(crashReportDir))
                {
                    Directory.CreateDirectory(crashReportDir);
                }
                WatchForCrashReports(crashReportDir);
                WatchForDeletion(crashReportDir);
            }
            catch (Exception e)
            {
                Logging.PTLog("Unable to start watching for crash reports");
                Logging.PTLog(e.Message);
            }
        }

        private void WatchForCrashReports(string dir)
        {
            watcher = new FileSystemWatcher();
            watcher.Path = dir;
            // Only LastWrite is watched, so Changed can fire several times while one report is
            // written, and each time the fresh count is computed again.
            watcher.NotifyFilter = NotifyFilters.LastWrite;
            watcher.Filter = CrashReport._crashMask;

            watcher.Changed += new FileSystemEventHandler(OnChanged);

            watcher.EnableRaisingEvents = true;
        }

        private void WatchForDeletion(string dir)
        {
            deletionWatcher = new FileSystemWatcher();
            deletionWatcher.Path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            deletionWatcher.NotifyFilter = NotifyFilters.DirectoryName;
            // The filter matches a directory with this exact name directly under the local
            // application data folder, and only its deletion triggers the handler.
            deletionWatcher.Filter = "ParallelsToolbox";

            deletionWatcher.Deleted += new FileSystemEventHandler(
                (o, e) =>
                {
                    string crashReportDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), CrashReport.CrashReportDir);
                    try
                    {
                        Directory.CreateDirectory(crashReportDir);

                        // Turning raising off and on restarts the report watcher against the newly
                        // created directory.
                        watcher.EnableRaisingEvents = false;
                        watcher.EnableRaisingEvents = true;
                    }
                    catch (Exception Ex)
                    {
                        Logging.PTLog("Unable to recreate '{0}' to start watching for crash reports.", crashReportDir);
                        Logging.PTLog(Ex.Message);

                    }
                });

            deletionWatcher.EnableRaisingEvents = true;
        }

        public Boolean CheckFreshReports()
        {
            return CrashReportsCollector.FreshReportsCount() > 0;
        }

        /// <summary>
        /// FileSystemWatcher raises this on a thread pool thread, so CrashReportsAppeared handlers
        /// run off the UI thread.
        /// </summary>
        private void OnChanged(object source, FileSystemEventArgs e)
        {
            if (!canWatch)
            {
                return;
            }
            // The fresh count compares file creation times with the last observed cut-off, so
            // later writes raise the event again until FixObserveState moves that cut-off forward.
            if (CrashReportsCollector.FreshReportsCount() > 0)
            {
                onCrashReportsAppeared();
            }
        }

        static public void StopWatch()
        {
            canWatch = false;
        }
    }
}
