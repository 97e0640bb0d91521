/*
 * Runs an external command-line downloader as a child process and turns its result into the
 * outcome of a Task for the IDownloader contract. DownloadFileTaskAsync and StartDownloadSubtitles
 * both queue startDownload on the thread pool. It asks the subclass for the argument string,
 * starts the process and collects stdout and stderr lines into _processOutput; stdout lines that
 * look like progress become DownloadProgressChanged events. Failed runs are retried within a count
 * and time budget. CancelAsync kills the current process, and the loop sees this through
 * isCanceled, which it shares with the output event threads and any thread that cancels.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using DownloaderCommon;
using ToolboxCommon;
namespace DownloadVideo
{
    internal abstract class DLDownloader : IDownloader
    {
        /// <summary>
        /// Retry budget: at most 10 attempts, and no new attempt starts once 30 seconds have passed
        /// since the first. The time is checked only before an attempt, so a running attempt is
        /// never cut short by it.
        /// </summary>
        private static readonly int MAX_ATTEMPTS_COUNT = 10;
        private static readonly TimeSpan MAX_ATTEMPTS_TIME = TimeSpan.FromSeconds(30);

        private Process _dlProcess = null;
        /// <summary>
        /// A subclass sets these while it builds the arguments. After a successful subtitle run,
        /// the .vtt files are moved from tempFolder to outputPath.
        /// </summary>
        protected string tempFolder;
        protected string outputPath;
        private MediaInfo _info;
        /// <summary>
        /// Timestamped copy of everything the current attempt printed, cleared before each start.
        /// It is logged after a failure and searched for the page-fetch error text.
        /// </summary>
        private string _processOutput = string.Empty;

        protected abstract string getArgumentsString(string url, string fmt, string filePath, bool isVerbose, bool downloadSubtitles);

        public DLDownloader(MediaInfo info)
        {
            _info = info;
        }

        internal override Task DownloadFileTaskAsync(long currentPos, string url, string fmt, string filePath, bool isVerbose)
        {
            // The download runs synchronously inside the pool task. The Task therefore completes
            // when startDownload returns, and it faults with DownloaderException when the run ends
            // without success.
            return Task.Run(() => startDownload(url, fmt, filePath, isVerbose, false));
        }

        internal override Task StartDownloadSubtitles(string url, string outputPath)
        {
            // Subtitle runs pass no format, always run verbose and set downloadSubtitles. That
            // flag keeps filePath from being deleted and makes a final failure end quietly instead
            // of throwing.
            return Task.Run(() => startDownload(url, null, outputPath, true, true));
        }

        /// <summary>
        /// Exit code of the last attempt whose process was still referenced after it exited;
        /// cancelled attempts do not update it.
        /// </summary>
        internal int ExitCode { get; private set; }

        /// <summary>
        /// Blocks the calling thread until a run exits with code 0 or the attempt limits run out;
        /// failing runs are logged and retried.
        /// </summary>
        private void startDownload(string url, string fmt, string filePath, bool isVerbose, bool downloadSubtitles)
        {
            this.isCanceled = false;

            //Delete the file before downloading to make sure it's not partially downloaded from before
            try
            {
                // File.Delete does not fail on a missing file, so only real failures, such as a
                // locked file, reach the log. Subtitle runs skip this because filePath then names
                // the subtitle destination.
                if (!downloadSubtitles)
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception ex)
            {
                Logging.PTLog("Failed to preliminary delete output file: {0}", ex);
            }

            // A process left from an earlier call is killed and released first. CancelAsync sets
            // isCanceled, so the flag is cleared again; otherwise the loop below would never
            // start.
            if (_dlProcess != null)
            {
                CancelAsync();
                this.isCanceled = false;
            }

            DateTime startTime = DateTime.Now;
            bool succeeded = false;
            for (int attemptIdx = 0; attemptIdx < MAX_ATTEMPTS_COUNT && DateTime.Now - startTime < MAX_ATTEMPTS_TIME && !isCanceled; ++attemptIdx)
            {
                // A new Process and a new argument string are made for every attempt. Rebuilding
                // the arguments also gives the video subclass a fresh temp folder each time.
                _dlProcess = new Process();
                _dlProcess.StartInfo.FileName = DownloaderCommon.Downloader.YouTube.YouTubeDLExePath;
                _dlProcess.StartInfo.WorkingDirectory = Utils.getInstallLocation();
                _dlProcess.StartInfo.Arguments = getArgumentsString(url, fmt, filePath, isVerbose, downloadSubtitles);
                _dlProcess.StartInfo.UseShellExecute = false;
                _dlProcess.StartInfo.RedirectStandardError = true;
                _dlProcess.StartInfo.RedirectStandardOutput = true;
                _dlProcess.StartInfo.CreateNoWindow = true;
                _dlProcess.EnableRaisingEvents = true;
                _dlProcess.OutputDataReceived += new DataReceivedEventHandler(dlProcessOutputDataReceived);
                _dlProcess.ErrorDataReceived += new DataReceivedEventHandler(dlProcessErrorDataReceived);
                Logging.PTLogExt("[DLDownloader] Used arguments: {0}", _dlProcess.StartInfo.Arguments);
                _processOutput = string.Empty;
                _dlProcess.Start();
                // Asynchronous reading begins right after Start so that neither redirected pipe
                // fills up and stalls the child. The handlers fill _processOutput while
                // WaitForExit blocks.
                _dlProcess.BeginOutputReadLine();
                _dlProcess.BeginErrorReadLine();
                _dlProcess.WaitForExit();

                try
                {
                    // CancelAsync can set _dlProcess to null while WaitForExit is pending, so a
                    // cancelled run ends the loop here.
                    if (isCanceled)
                        break;
                    if (_dlProcess != null)
                    {
                        var exitCode = _dlProcess.ExitCode;
                        ExitCode = exitCode;
                        if (exitCode == 0)
                        {
                            try
                            {
                                if (tempFolder != null && outputPath != null && downloadSubtitles)
                                    Utils.MoveFiles(tempFolder, outputPath, "*.vtt");
                            }
                            catch (Exception ex)
                            {
                                Logging.PTLog("Failed to move folder : {0}", ex);
                            }
                            succeeded = true;
                            break;
                        }
                    }

                    // Reached only on a non-zero exit or when the process reference was cleared.
                    // The collected output goes to the extended log before the retry decision.
                    Logging.PTLogExt(_processOutput);

                    // Incomplete download is raised only on the final attempt and only for this
                    // page-fetch error text; other failures fail the task after the last attempt.
                    if ((attemptIdx == MAX_ATTEMPTS_COUNT - 1 || DateTime.Now - startTime >= MAX_ATTEMPTS_TIME) && _processOutput.Contains("Unable to download webpage"))
                    {
                        raiseIncompleteDownload(_info);
                    }

                    Logging.PTLogExt("Next attempt: {0}", attemptIdx);
                }
                catch (Exception ex)
                {
                    // An exception while reading the result counts as a failed attempt. On the
                    // tenth attempt the item is reported incomplete, whatever the output said.
                    if (attemptIdx == MAX_ATTEMPTS_COUNT - 1)
                    {
                        raiseIncompleteDownload(_info);
                    }

                    Logging.PTLogExt("Could not check the output of process YouTube-DL - {0}", ex.Message);
                }

                // Null-conditional because CancelAsync may already have disposed and cleared the
                // process. A successful attempt leaves the loop before this point.
                _dlProcess?.Close();
                _dlProcess?.Dispose();
            }

            // A download whose runs all failed fails the task, unless it was cancelled or reported
            // incomplete (Pending); a failed subtitle run leaves the video to go on.
            if (!succeeded && !isCanceled && !downloadSubtitles && _info.grabber.State != DownloadState.Pending)
                throw new DownloaderException(DownloaderCommon.Properties.Strings.errDlDownloaderError);
        }

        /// <summary>
        /// Every non-empty stderr line is logged at once and kept in _processOutput with an Error
        /// mark. Stderr is never parsed for progress.
        /// </summary>
        private void dlProcessErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (String.IsNullOrEmpty(e.Data))
                return;

            _processOutput += string.Format("{0} Error >>> {1}\r\n", DateTime.Now.ToString("[yyyy-MM-dd HH:mm:ss.fff]"), e.Data);
            Logging.PTLog("Error >>> " + e.Data);
        }

        private void dlProcessOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (String.IsNullOrEmpty(e.Data))
                return;

            _processOutput += string.Format("{0} {1}\r\n", DateTime.Now.ToString("[yyyy-MM-dd HH:mm:ss.fff]"), e.Data);

            //raise progress change
            string[] splitted = e.Data.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            // Progress is read only from lines with at least four tokens whose second token ends
            // in %. For a line such as "[download] 45.3% of 12.34MiB at ...", the tokens give 45.3
            // and "12.34MiB".
            if (splitted.Length < 4)
                return;
            string s = splitted[1];
            if (!s.EndsWith("%"))
                return;

            s = s.Substring(0, s.Length - 1);
            double persantage;
            if (!double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out persantage))
                return;

            // The size sits at index 3, right after the percentage and the word "of".
            s = splitted[3];
            string numPart = "";
            // Leading digits and dots form the number, and the rest is the unit, so "12.34MiB"
            // gives 12.34 and MiB. A size that starts with another sign, such as "~", leaves
            // numPart empty, TryParse fails and no event is raised.
            while (s.Length > 0 && ((s[0] >= '0' && s[0] <= '9') || s[0] == '.'))
            {
                numPart += s[0];
                s = s.Substring(1);
            }
            double fullSize;
            if (!double.TryParse(numPart, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out fullSize))
                return;
            // Binary units are scaled by powers of 1024. Any other suffix, such as B, leaves the
            // value unchanged.
            double multiplier = 1;
            if (s == "KiB")
                multiplier = 1024;
            else if (s == "MiB")
                multiplier = 1024 * 1024;
            else if (s == "GiB")
                multiplier = 1024 * 1024 * 1024;
            else if (s == "TiB")
                multiplier = ((double)(1024) * 1024 * 1024 * 1024);
            fullSize *= multiplier;

            // Worked through: 12.34 MiB is 12939427.84 bytes, and 45.3% of that is 5861560.81.
            // After truncation the event gets 5861560 received of 12939427 total.
            raiseProgressChanged((long)(persantage * fullSize / 100), (long)fullSize);
        }

        /// <summary>
        /// May be called from any thread while startDownload waits. Killing the process ends
        /// WaitForExit, and the loop then stops on isCanceled. Any exception here is logged and
        /// dropped.
        /// </summary>
        internal override void CancelAsync()
        {
            isCanceled = true;

            try
            {
                if (_dlProcess != null && !_dlProcess.HasExited)
                {
                    _dlProcess.Kill();
                }

                _dlProcess?.Dispose();
                _dlProcess = null;
            }
            catch (Exception e)
            {
                Logging.PTLogExt(e.Message);
            }
        }

        public override void Dispose()
        {
            // Disposing kills a running process the same way a cancel does.
            CancelAsync();
        }
    }
}
