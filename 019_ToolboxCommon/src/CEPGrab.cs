/*
 * Schedules a weekly upload of report files. A dispatcher timer fires; license data, minus its
 * key, uuid, name and host identifiers, goes to CEP.logGrab, and each toolbox_report*.xml in the
 * folder it returns is packed into a tar.gz with 7z.exe and posted to Links.CEPUrl. The next due
 * time is stored in CEPPreferences.CEPSyncDate. The constructor reads it under a named mutex to
 * pick the first timer interval, and setupNextCepDate moves it forward on the dispatcher after a
 * round in which every report was accepted.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Management;
using System.Net;
using System.Threading;
using System.IO;
using System.Web.Script.Serialization;
using System.Windows;

namespace ToolboxCommon
{
    public class CEPGrab
    {
        /// <summary>
        /// Holds the stored next-send date; the constructor and setupNextCepDate read and write
        /// CEPSyncDate through it.
        /// </summary>
        private CEPPreferences _prefs;

        /// <summary>
        /// Used both as the repeat period and as the cap on the first interval.
        /// </summary>
        private static readonly TimeSpan CEPFireInterval = TimeSpan.FromDays(7);
        private System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// A named mutex is system-wide, so every process using this name takes turns reading and
        /// updating the stored date in the constructor.
        /// </summary>
        private static Mutex mutex = new Mutex(false, "Parallels-Toolbox-CEP-Mutex");

        public CEPGrab()
        {
            _prefs = new CEPPreferences();

            mutex.WaitOne();

            try
            {
                DateTime endCEPDate = _prefs.CEPSyncDate;

                timer.Tick += timer_Tick;

                // The stored date has already passed, so the timer gets the full seven-day period.
                if (endCEPDate < DateTime.UtcNow)
                {
                    timer.Interval = CEPFireInterval;
                    // MinValue means no date was ever stored: nothing is sent now and a date a
                    // week ahead is recorded instead. A real past date means a send is overdue, so
                    // one starts at once.
                    if (endCEPDate != DateTime.MinValue)
                        timer_Tick(timer, null);
                    else
                        setupNextCepDate();
                }
                else
                {
                    // Remaining time is capped, e.g. a stored date ten days ahead gives a
                    // seven-day interval.
                    TimeSpan left = endCEPDate - DateTime.UtcNow;
                    if (left > CEPFireInterval)
                        left = CEPFireInterval;

                    timer.Interval = left;
                    // A stored date more than a week ahead is pulled back to now plus seven days
                    // here.
                    setupNextCepDate();
                }

                timer.Start();
            }
            catch
            {
                // Any exception thrown before timer.Start, including one from the immediate tick,
                // leaves the timer stopped.
                Logging.PTLog("Failed read/write stored sync date");
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        private void setupNextCepDate()
        {
            // Without a WPF Application the stored date is not changed.
            if (Application.Current != null)
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    DateTime endCEPDate = DateTime.UtcNow + CEPFireInterval;

                    // The date is only rewritten when it has passed or lies beyond a week. A date
                    // three days ahead, for example, is kept.
                    if (_prefs.CEPSyncDate > endCEPDate || _prefs.CEPSyncDate < DateTime.UtcNow)
                        _prefs.CEPSyncDate = endCEPDate;
                }), System.Windows.Threading.DispatcherPriority.Normal, null);
        }

        void timer_Tick(object sender, EventArgs e)
        {
            // License info is built on the calling thread before the worker thread reads it in
            // sendCEP.
            ToolboxCommon.License.LicenseManager.createLicenseInfo();

            // Runs on a separate thread so the waits for 7z and the upload stay off the dispatcher
            // thread.
            new Thread(sendCEP).Start();
        }

        public void sendCEP()
        {
            string logs = string.Empty;

            IDictionary<string, object> licenseInfo = null;

            var jsonSerializer = new JavaScriptSerializer();

            // When IsLicenseFromPD is true, licenseInfo stays null and logGrab receives null.
            if (!ToolboxCommon.License.LicenseManager.License.IsLicenseFromPD())
            {
                var rawObject = ToolboxCommon.License.LicenseManager.License.GetRawAsJson();
                licenseInfo = jsonSerializer.DeserializeObject(rawObject.ToString()) as IDictionary<string, object>;
            }
            if ((licenseInfo != null) && (licenseInfo.Count > 0))
            {
                // The key and identifying fields are removed before the data is serialized and
                // handed to logGrab.
                licenseInfo.Remove("lic_key");
                licenseInfo.Remove("uuid");
                licenseInfo.Remove("name");

                var hostsArray = licenseInfo["hosts"] as object[];
                if (hostsArray != null && hostsArray.Length > 0)
                {
                    foreach (var host in hostsArray)
                    {
                        var hostDict = host as IDictionary<string, object>;
                        hostDict.Remove("hw_id");
                        hostDict.Remove("name");
                    }
                }

                // Adds "licenseModel": {"status": n}, with n taken from GetStatus.
                var licStatusDict = new Dictionary<string, int>();
                licStatusDict.Add("status", ToolboxCommon.License.LicenseManager.License.GetStatus());
                licenseInfo.Add("licenseModel", licStatusDict);

                string data = jsonSerializer.Serialize(licenseInfo);

                // The returned string is used below as the directory to search for reports.
                logs = CEP.logGrab(data);
            }
            else
                logs = CEP.logGrab(null);

            {
                string searchPattern = "toolbox_report*.xml";
                // Starts at true, so an empty folder counts as success. One failed report makes
                // the result false, but the remaining reports are still tried.
                bool res = true;
                foreach (var fn in Directory.EnumerateFiles(logs, searchPattern, SearchOption.TopDirectoryOnly))
                {
                    res &= ArchiveReport(fn);
                }

                sendReportComplete(res);
            }
        }

        void sendReportComplete(bool result)
        {
            // The stored date moves forward only when every report was accepted; otherwise it
            // keeps the old date.
            if (result)
            {
                setupNextCepDate();
            }

            // Restarting the timer means the next tick comes a full seven days after this round
            // ends, whatever the result.
            timer.Stop();
            timer.Interval = CEPFireInterval;
            timer.Start();
        }

        /// <summary>
        /// Returns true only when the server reply starts with "status=OK". The source report is
        /// then deleted, so a report that fails stays in place for the next round.
        /// </summary>
        private bool ArchiveReport(string fi)
        {
            string dn1 = null;
            string dn2 = null;
            string dn3 = null;
            string executableName = null;
            string tmpName = null;
            // 7z.exe is expected in the install folder.
            executableName = Path.Combine(Utils.getInstallLocation(), "7z.exe");

            try
            {
                string fo = "Report.tar.gz";
                tmpName = getTempDir();
                dn1 = System.IO.Path.Combine(tmpName, "Report.xml");
                // Copied under a fixed name, so the archive always holds Report.xml whatever the
                // source was called.
                File.Copy(fi, dn1);
                dn2 = Path.Combine(tmpName, "Report.tar");
                System.Diagnostics.Process cmd1 = new System.Diagnostics.Process();
                cmd1.StartInfo.FileName = executableName;
                cmd1.StartInfo.Arguments = string.Format("a -ttar \"{0}\" \"{1}\"", dn2, dn1);
                cmd1.StartInfo.CreateNoWindow = true;
                cmd1.StartInfo.UseShellExecute = false;
                cmd1.Start();
                // The gzip step below reads this tar, so the first 7z run must finish first.
                cmd1.WaitForExit();

                dn3 = Path.Combine(tmpName, fo);
                cmd1 = new System.Diagnostics.Process();
                cmd1.StartInfo.FileName = executableName;
                cmd1.StartInfo.Arguments = string.Format("a -tgzip \"{0}\" \"{1}\"", dn3, dn2);
                cmd1.StartInfo.CreateNoWindow = true;
                cmd1.StartInfo.UseShellExecute = false;
                cmd1.Start();
                cmd1.WaitForExit();

                try
                {
                    System.Net.WebClient wc = new WebClient();

                    byte[] rawdata = wc.UploadFile(Links.CEPUrl, dn3);

                    string st = System.Text.Encoding.UTF8.GetString(rawdata);

                    Logging.PTLogExt("CEP sent response: {0}", st);

                    // Anything but an OK reply keeps the source report and reports failure.
                    if (st.StartsWith("status=OK"))
                        File.Delete(fi);
                    else
                        return false;
                }
                catch (Exception ex)
                {
                    Logging.PTLogExt("CEP sent failed: " + ex.Message);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logging.PTLogExt("CEP sent failed: " + ex.Message);
                return false;
            }
            finally
            {
                // Cleanup errors are only logged and do not change the returned result.
                try
                {
                    if (dn1 != null) File.Delete(dn1);
                    if (dn2 != null) File.Delete(dn2);
                    if (dn3 != null) File.Delete(dn3);
                    // The recursive delete also removes anything 7z left in the folder.
                    if (tmpName != null) Directory.Delete(tmpName, true);
                }
                catch (Exception ex)
                {
                    Logging.PTLog("CEP failed to cleanup: " + ex.Message);
                }
            }

            return true;
        }

        /// <summary>
        /// Loops until a new GUID-named folder under the system temp path exists. A failed creation
        /// other than a name collision is passed to the caller.
        /// </summary>
        string getTempDir()
        {
            string tmp = Path.GetTempPath();
            string dirPath = tmp;
            do
            {
                dirPath = Path.Combine(tmp, Guid.NewGuid().ToString());

                // A name already taken by a folder or file is skipped and a new GUID is drawn.
                if (Directory.Exists(dirPath) || File.Exists(dirPath))
                    continue;

                try
                {
                    Directory.CreateDirectory(dirPath);
                }
                catch
                {
                    // If creation failed but the path now exists, the loop retries rather than
                    // throwing.
                    if (!Directory.Exists(dirPath) && !File.Exists(dirPath))
                        throw;
                }

                // If the path turned out to be a file, the loop draws again.
                if (Directory.Exists(dirPath))
                    break;

            } while (true);

            return dirPath;
        }
    }
}
