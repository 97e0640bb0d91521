/*
 * Puts two ways of fetching a file behind one abstract Downloader. DLDownloader runs a dl.exe
 * found next to the entry assembly and waits for it on a pool thread. HttpDownloader hands the URL
 * to a WebClient. Both turn their own progress signals into the shared DownloadProgressChanged
 * event, passing themselves as sender along with received and total byte counts. DLDownloader gets
 * those counts by parsing percent and size from the tool's standard output lines.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

namespace DownloadVideo
{
    internal abstract class Downloader : IDisposable
    {
        internal abstract Task DownloadFileTaskAsync(string url, string fmt, string filePath);
        internal abstract void CancelAsync();
        public abstract void Dispose();

        /// <summary>
        /// The sender argument lets one handler serve several downloaders and tell them apart by
        /// reference.
        /// </summary>
        internal event Action<Downloader, long, long> DownloadProgressChanged;

        protected void raiseProgressChanged(long received, long total)
        {
            if (DownloadProgressChanged != null)
            {
                DownloadProgressChanged(this, received, total);
            }
        }
    }

    internal class DLDownloader : Downloader
    {
        Process _dlProcess;

        internal DLDownloader()
        {
        }

        /// <summary>
        /// Runs the blocking process wait on a pool thread, so the returned task faults with the
        /// IOException from startDownload when the tool exits with a nonzero code.
        /// </summary>
        internal override Task DownloadFileTaskAsync(string url, string fmt, string filePath)
        {
            return Task.Run(() => startDownload(url, fmt, filePath));
        }

        static string escapeQuotes(string value)
        {
            // A double quote inside the URL or format would end the quoted argument early, so each
            // one becomes %22; null becomes an empty argument.
            return value == null ? "" : value.Replace("\"", "%22");
        }

        void startDownload(string url, string fmt, string filePath)
        {
            // remove target file
            File.Delete(filePath);

            var args = string.Format("--abort-on-error --no-call-home --no-cache-dir --no-playlist --ignore-config --hls-prefer-native --max-downloads=1 -o \"{0}\" -f \"{1}\" \"{2}\"", 
                                    filePath, escapeQuotes(fmt), escapeQuotes(url));

            // A process left from an earlier call on this instance is killed and disposed before a
            // new one replaces the field.
            if (_dlProcess != null)
            {
                CancelAsync();
            }

            _dlProcess = new Process();
            var installLoc = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            _dlProcess.StartInfo.FileName = Path.Combine(installLoc, "dl.exe");
            _dlProcess.StartInfo.Arguments = args;
            _dlProcess.StartInfo.UseShellExecute = false;
            _dlProcess.StartInfo.RedirectStandardError = true;
            _dlProcess.StartInfo.RedirectStandardOutput = true;
            _dlProcess.StartInfo.CreateNoWindow = true;
            _dlProcess.StartInfo.WorkingDirectory = installLoc;
            _dlProcess.EnableRaisingEvents = true;
            // Only standard output is parsed for progress, but standard error is also redirected
            // and read so the child cannot stall on a full pipe.
            _dlProcess.OutputDataReceived += dlProcessOutputDataReceived;
            _dlProcess.Start();
            _dlProcess.BeginOutputReadLine();
            _dlProcess.BeginErrorReadLine();
            // Keeps a local reference so the wait and exit-code check use this run's process even
            // if CancelAsync clears the field meanwhile.
            var process = _dlProcess;
            process.WaitForExit();
            if (process.ExitCode != 0)
                throw new IOException(string.Format("The downloader exited with code {0}.", process.ExitCode));
        }

        void dlProcessOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Data))
                return;

            // Progress line looks like: [download]   9.8% of 21.34MiB at    3.55MiB/s ETA 00:02
            var tokens = e.Data.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            // Non-progress lines fall out at the checks below: fewer than four tokens, a second
            // token without a trailing %, or numbers that do not parse.
            if (tokens.Length < 4)
                return;

            var strPercent = tokens[1];
            if (!strPercent.EndsWith("%"))
                return;
            strPercent = strPercent.Substring(0, strPercent.Length - 1);

            double percent = 0;
            if (!double.TryParse(strPercent, NumberStyles.Float, CultureInfo.InvariantCulture, out percent))
                return;

            strPercent = tokens[3];
            var strTotal = "";
            // Estimated sizes carry a leading ~, as in ~21.34MiB. The ~ is stripped, the leading
            // digits and dots form the number, and what remains is treated as the unit.
            while (strPercent.StartsWith("~"))
                strPercent = strPercent.Substring(1);

            while (strPercent.Length > 0 && (strPercent[0] >= '0' && strPercent[0] <= '9' || strPercent[0] == '.'))
            {
                strTotal = strTotal + strPercent[0];
                strPercent = strPercent.Substring(1);
            }

            double total = 0;
            if (!double.TryParse(strTotal, NumberStyles.Float, CultureInfo.InvariantCulture, out total))
                return;

            // With the example line, 9.8 and 21.34 MiB give a total of 21.34 × 1048576 = 22376611
            // bytes and received = 9.8 × 22376611.84 / 100 ≈ 2192907. An unrecognised unit keeps
            // the multiplier at 1.
            double multiplier = 1.0;
            if (strPercent == "KiB")
                multiplier = 1024;
            else if (strPercent == "MiB")
                multiplier = 1024 * 1024;
            else if (strPercent == "GiB")
                multiplier = 1024 * 1024 * 1024;
            else if (strPercent == "TiB")
                multiplier = 1024.0 * 1024 * 1024 * 1024;

            total = total * multiplier;

            base.raiseProgressChanged((long) (percent * total / 100), (long)total);
        }

        /// <summary>
        /// Kill can throw if the process has already exited. That is ignored, the process is
        /// disposed either way, and the field is left null so a later call does nothing.
        /// </summary>
        internal override void CancelAsync()
        {
            if (_dlProcess != null)
            {
                try
                {
                    _dlProcess.Kill();
                    _dlProcess.WaitForExit();
                }
                catch
                {
                }

                _dlProcess.Dispose();
                _dlProcess = null;
            }
        }

        public override void Dispose()
        {
            CancelAsync();
        }
    }

    internal class HttpDownloader : Downloader
    {
        WebClient _webClient;

        internal HttpDownloader()
        {
            _webClient = new WebClient();
            _webClient.DownloadProgressChanged += webClientDownloadProgressChanged;
        }

        /// <summary>
        /// fmt is not used here; the WebClient saves the URL's response to filename.
        /// </summary>
        internal override Task DownloadFileTaskAsync(string url, string fmt, string filename)
        {
            return _webClient.DownloadFileTaskAsync(url, filename);
        }

        internal override void CancelAsync()
        {
            _webClient.CancelAsync();
        }

        void webClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            base.raiseProgressChanged(e.BytesReceived, e.TotalBytesToReceive);
        }

        public override void Dispose()
        {
            _webClient.Dispose();
        }
    }
}
