/*
 * Shared downloader helpers: running the external downloader for a page's JSON description,
 * reading fields from that JSON, and turning finished or interrupted downloads into DownloadFile
 * records. getMediaInfo quotes the URL into the command line and returns the parsed object that
 * getString and getInt then read. contentSize asks the server for a size with a HEAD request. The
 * remaining methods format durations and time left for display.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using ToolboxCommon;

namespace DownloaderCommon
{

    public static class Helpers
    {
        /// <summary>
        /// Gives null both when the key is absent and when the value is not a string, so a number
        /// stored under the key also yields null.
        /// </summary>
        public static string getString(this IDictionary<string, object> _this, string name)
        {
            object obj;
            if (_this.TryGetValue(name, out obj))
            {
                return obj as string;
            }
            return null;
        }

        /// <summary>
        /// Convert.ToInt32 accepts numbers and numeric strings and rounds fractions, so 2.6 gives
        /// 3. A missing key, a null value or a value that fails to convert, such as "abc", all give
        /// 0.
        /// </summary>
        public static int getInt(this IDictionary<string, object> _this, string name)
        {
            object obj;
            if (_this.TryGetValue(name, out obj))
            {
                try
                {
                    return Convert.ToInt32(obj);
                }
                catch { }
            }
            return 0;
        }

        /// <summary>
        /// Double quotes are removed rather than escaped, so a"b becomes "ab" and the value stays
        /// one command-line argument. A null string throws.
        /// </summary>
        public static string quote(this string _this)
        {
            return "\"" + _this.Replace("\"", "") + "\"";
        }

        /// <summary>
        /// The pending record of an item that could not finish: where it stopped and where its
        /// partial files are, so the scheduler can start it again.
        /// </summary>
        public static DownloadFile getDownloadFile(MediaInfo info, string targetPath)
        {
            // Absent pieces are tolerated: with no parent, ParentID and PlaylistUrl are null; with
            // no items, ChildCount is 0. The duration is truncated to whole seconds, so 90.7 s is
            // stored as 90.
            return new DownloadFile()
            {
                ID = info.ID,
                IsPartial = true,
                VideoName = info.title,
                DownloadURL = info.url,
                TargetPath = targetPath,
                AudioPath = info.audioPartialFile,
                FileSize = info.fullSize,
                Duration = (int)info.duration.TotalSeconds,
                State = DownloadState.Pending,
                IsVideo = info.grabber != null && info.grabber.IsVideo,
                ParentID = info.parent?.ID,
                PlaylistUrl = info.parent?.url,
                ChildCount = info.items?.Count ?? 0,
                CurrentVideoPosition = info.currentPosition,
                CurrentAudioPosition = info.audioCurrentPosition
            };
        }

        /// <summary>
        /// The history record of a row.
        /// </summary>
        public static DownloadFile getDownloadFile(SingleDownloadItem sdi, string targetPath)
        {
            var grabber = sdi.Grabber;
            // With no grabber the row is recorded as Finished, with size 0, duration 0 and not a
            // video. DownloadStatus is null when the tooltip is not a string.
            return new DownloadFile()
            {
                ID = sdi.ID,
                VideoName = sdi.VideoFileName,
                DownloadURL = sdi.VideoUrl,
                TargetPath = targetPath,
                IsInvalid = sdi.IsInvalid,
                DownloadStatus = sdi.ToolTip as string,
                FileSize = grabber?.TotalBytes ?? 0,
                Duration = grabber == null ? 0 : (int)grabber.Info.duration.TotalSeconds,
                State = grabber?.State ?? DownloadState.Finished,
                IsVideo = grabber != null && grabber.IsVideo,
                ChildCount = grabber?.Info.items?.Count ?? 0
            };
        }

        public static string getFormatTypeStr(FormatOutput format)
        {
            // Only MP3 has a name here; every other format gives null.
            return format == FormatOutput.MP3 ? "mp3" : null;
        }

        /// <summary>
        /// The Content-Length the server gives for the URL, 0 when unknown.
        /// </summary>
        public static long contentSize(string url)
        {
            try
            {
                // HEAD fetches only the headers. ContentLength is -1 when the header is missing,
                // and Math.Max turns that into 0.
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "HEAD";
                using (var response = request.GetResponse())
                    return Math.Max(0, response.ContentLength);
            }
            catch (Exception ex)
            {
                Logging.PTLogExt("Can't get the size of {0}: {1}", url, ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Runs the downloader program for the page's JSON description. Returns Analyzing with
        /// the JSON, or why there is none: Cancelled when the process was killed (non-zero exit,
        /// no error text), ConnectionFailed on a network error, otherwise AnalyzingFailed.
        /// </summary>
        public static DownloadState getMediaInfo(ref Process process, string url, bool allowPlaylist, bool isVerbose, out IDictionary<string, object> json)
        {
            // Set first, so every early return below leaves it null.
            json = null;
            // Assigned through ref before starting, so the caller's variable refers to the running
            // process while this method blocks.
            process = new Process()
            {
                StartInfo = new ProcessStartInfo()
                {
                    FileName = Downloader.YouTube.YouTubeDLExePath,
                    Arguments = "--abort-on-error --no-call-home --no-cache-dir --ignore-config --dump-single-json "
                        + (allowPlaylist ? "--flat-playlist " : "--no-playlist ") + (isVerbose ? "--verbose " : "") + quote(url),
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    WorkingDirectory = Downloader.YouTube.YouTubeDir
                }
            };
            var proc = process;
            var output = new StringBuilder();
            var error = new StringBuilder();
            // At end of stream e.Data is null, and AppendLine then adds only an empty line.
            proc.OutputDataReceived += (sender, e) => { output.AppendLine(e.Data); };
            proc.ErrorDataReceived += (sender, e) => { error.AppendLine(e.Data); };
            proc.Start();
            // Both pipes are read asynchronously before waiting, so a full pipe cannot stall the
            // child process.
            proc.BeginOutputReadLine();
            proc.BeginErrorReadLine();
            // The parameterless wait also waits for the redirected streams to finish, so output
            // and error are complete afterwards.
            proc.WaitForExit();
            var errorText = error.ToString();
            Logging.PTLogExt("[getMediaInfo] exit code {0}: {1}", proc.ExitCode, errorText);
            // Windows socket errors: 10060 timed out, 11001 host not found.
            if (errorText.Contains("10060") || errorText.Contains("11001"))
                return DownloadState.ConnectionFailed;
            // Network errors are checked first, so a failed connection with a non-zero exit is
            // still reported as ConnectionFailed.
            if (proc.ExitCode != 0)
                return string.IsNullOrWhiteSpace(errorText) ? DownloadState.Cancelled : DownloadState.AnalyzingFailed;
            // The default length limit can reject large outputs, such as long playlist dumps.
            var serializer = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
            // A top-level array or other non-object JSON fails the cast and is reported as
            // AnalyzingFailed.
            json = serializer.DeserializeObject(output.ToString()) as IDictionary<string, object>;
            return json == null ? DownloadState.AnalyzingFailed : DownloadState.Analyzing;
        }

        /// <summary>
        /// A duration as m:ss, or h:mm:ss from an hour up.
        /// </summary>
        public static string getVideoDurationString(TimeSpan duration)
        {
            // 75 s gives "1:15" and 3725 s gives "1:02:05".
            return duration.ToString(duration.TotalHours >= 1 ? @"h\:mm\:ss" : @"m\:ss");
        }

        /// <summary>
        /// The time left as "x h y min left", "x min left" or "x s left".
        /// </summary>
        public static string getTimeLeftString(TimeSpan left)
        {
            // 2 h 5 min passes 2 and 5. 90 s reaches the minutes branch as 1. 0.4 s is raised to 1
            // so that "0 s" is never shown.
            if (left.TotalHours >= 1)
                return string.Format(Properties.Strings.timeLeftHours, (int)left.TotalHours, left.Minutes);
            if (left.TotalMinutes >= 1)
                return string.Format(Properties.Strings.timeLeftMinutes, (int)left.TotalMinutes);
            return string.Format(Properties.Strings.timeLeftSeconds, Math.Max(1, (int)left.TotalSeconds));
        }
    }
}
