/*
 * Downloads a video stream and an audio stream in parallel to temporary files, then runs
 * ffmpeg.exe from the install location to merge them into the target path. With a single stream it
 * downloads straight to the target, and goes through ffmpeg only for webm with the mp4 conversion
 * option. Dash segment formats use DLDownloader with the page URL; other formats use
 * HttpDownloader. Download progress from both streams is summed, and ffmpeg's time output becomes
 * a percentage raised on the UI dispatcher. CancelAsync sets a shared flag and stops the
 * downloaders and ffmpeg, and the async method reports its outcome through OperationCompleted
 * before rethrowing any error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.ComponentModel;
using ToolboxCommon;
using DownloadVideo.Properties;

namespace DownloadVideo
{
    public class VideoAudioMerger
    {
        /// <summary>
        /// The ffmpeg process currently running, kept so CancelAsync can kill it; set back to null
        /// once it has exited.
        /// </summary>
        Process _ffmpeg;

        // used for double mp4-webm download
        Downloader _videoDownloader;
        Downloader _audioDownloader;

        /// <summary>
        /// Latest byte counts per stream, written by downloader_DownloadProgressChanged. The two
        /// totals are also passed along with merge progress.
        /// </summary>
        long _videoTotal, _videoReceived, _audioTotal, _audioReceived;
        /// <summary>
        /// Reset at the start of each download, set by CancelAsync, and read to keep a killed
        /// ffmpeg from being reported as a merge failure.
        /// </summary>
        bool _cancelled;

        internal delegate void MergeStartedEventHandler();
        internal delegate void ProgressChangedEventHandler(long bytesReceived, long totalBytes);

        internal event MergeStartedEventHandler MergeStarted;
        internal event AsyncCompletedEventHandler OperationCompleted;

        internal event ProgressChangedEventHandler DownloadProgressChanged;
        internal event Action<int, long> MergeProgressChanged;

        /// <summary>
        /// ext, convOption and neeedAudioConvertion only affect the ffmpeg arguments. pageUrl
        /// replaces the stream URLs for dash segments in the two-stream path.
        /// </summary>
        internal async Task DownloadVideoAudioTaskAsync(string videoURL, string audioURL, string videoFmt, string audioFmt, bool neeedAudioConvertion, string pageUrl, MediaGrabber.Formats format, string ext, string targetPath, ConvertOptions convOption)
        {
            _cancelled = false;
            Exception exception = null;

            // start async download of video and audio
            var videoTmpPath = System.IO.Path.GetTempFileName();
            if (videoURL != null && audioURL != null)
            {
                var audioTmpPath = System.IO.Path.GetTempFileName();

                // For dash segments both DLDownloaders receive the same page URL, and only
                // videoFmt versus audioFmt selects which stream each one fetches.
                if (format == MediaGrabber.Formats.http_dash_segments)
                {
                    _videoDownloader = new DLDownloader();
                    _audioDownloader = new DLDownloader();
                }
                else
                {
                    _videoDownloader = new HttpDownloader();
                    _audioDownloader = new HttpDownloader();
                }
         
                // Both downloaders share one handler, which tells them apart by comparing the
                // sender with these fields.
                _videoDownloader.DownloadProgressChanged += downloader_DownloadProgressChanged;
                _audioDownloader.DownloadProgressChanged += downloader_DownloadProgressChanged;

                try
                {                   
                    // force download via dl.exe for dash segments
                    if (format == MediaGrabber.Formats.http_dash_segments)
                        await Task.WhenAll(new Task[]{
                            _videoDownloader.DownloadFileTaskAsync(pageUrl, videoFmt, videoTmpPath),
                            _audioDownloader.DownloadFileTaskAsync(pageUrl, audioFmt, audioTmpPath)
                        });
                    else
                        await Task.WhenAll(new Task[]{
                            _videoDownloader.DownloadFileTaskAsync(videoURL, videoFmt, videoTmpPath),
                            _audioDownloader.DownloadFileTaskAsync(audioURL, audioFmt, audioTmpPath)
                        });
                }
                catch (Exception ex)
                {
                    // Either download failing faults WhenAll. The error is kept rather than
                    // thrown, so the merge is skipped but the temp files below are still deleted.
                    exception = ex;
                }

                // handle exception after cleaning-up        
           
                if (exception == null)
                {
                    if (MergeStarted != null)
                        MergeStarted();

                    // The result is negated, so mergeTask yields true when ffmpeg failed; for
                    // example, an exit code of 1 makes mergeVideoAndAudio return false and
                    // mergeTask true.
                    var mergeTask = Task.Run<bool>(() => !mergeVideoAndAudio(videoTmpPath, audioTmpPath, targetPath, ext, neeedAudioConvertion, convOption));

                    // run in background so UI is not blocked. Keeps UI responsive when merging long video/audio
                    if (await mergeTask && !_cancelled)
                    {
                        // Reached only when the merge failed and CancelAsync was not called;
                        // killing ffmpeg also gives a nonzero exit code, but that case stays an
                        // error-free cancellation.
                        exception = new Exception(Strings.errVideoAudioMergeFailed);
                    }
                }

                // intermediate files cleaning
                try
                {
                    // Deletion failures are swallowed so that they never replace the download or
                    // merge outcome.
                    File.Delete(videoTmpPath);
                }
                catch
                {
                }

                try
                {
                    File.Delete(audioTmpPath);
                }
                catch
                {
                }
            }
            else
            {   
                // force download via dl.exe for dash segments                
                if (format == MediaGrabber.Formats.http_dash_segments)
                    _videoDownloader = new DLDownloader();
                else
                    _videoDownloader = new HttpDownloader();                
         
                _videoDownloader.DownloadProgressChanged += downloader_DownloadProgressChanged;

                // download single url
                try
                {          
                    // A null videoURL selects the audio URL and format. A webm destined for mp4
                    // goes to the temp file for conversion; anything else is written directly to
                    // targetPath.
                    await _videoDownloader.DownloadFileTaskAsync((videoURL == null)? audioURL: videoURL, (videoURL == null) ? audioFmt : videoFmt, (ext == "webm" && convOption == ConvertOptions.ConvertToMp4) ? videoTmpPath : targetPath);                
                }
                catch (Exception ex)
                {
                    exception = ex;
                }

                if (exception == null && ext == "webm" && convOption == ConvertOptions.ConvertToMp4)
                {
                    if (MergeStarted != null)
                        MergeStarted();

                    // audioPath is null here, which makes mergeVideoAndAudio build its
                    // single-input conversion command.
                    if (await Task.Run<bool>(() => !mergeVideoAndAudio(videoTmpPath, null, targetPath, ext, neeedAudioConvertion, convOption)) && !_cancelled)
                    {
                        exception = new Exception(Strings.errVideoAudioMergeFailed);
                    }

                    try
                    {
                        File.Delete(videoTmpPath);
                    }
                    catch
                    {
                        //ignore
                    }
                }
            }

            if (OperationCompleted != null)
            {
                // Subscribers get the error and the cancelled flag before the returned task
                // faults, so both channels see the same outcome.
                OperationCompleted(this, new AsyncCompletedEventArgs(exception, _cancelled, null));
            }

            if (exception != null)
                throw exception;
        }

        public void CancelAsync()
        {
            // The flag is set before stopping anything, so the merge-result check that follows a
            // kill already sees it.
            _cancelled = true;

            if (_videoDownloader != null)
                _videoDownloader.CancelAsync();

            if (_audioDownloader != null)
                _audioDownloader.CancelAsync();

            if (_ffmpeg != null && !_ffmpeg.HasExited)
                _ffmpeg.Kill();
        }

        /// <summary>
        /// Builds the ffmpeg command, runs it to completion on the calling thread and returns true
        /// only for exit code 0. A failure to start ffmpeg is logged and also returns false.
        /// </summary>
        bool mergeVideoAndAudio(string videoPath, string audioPath, string outputPath, string ext, bool neeedAudioConvertion, ConvertOptions convOption)
        {
            bool res = false;
            var installLoc = Utils.getInstallLocation();

            try
            {
                _ffmpeg = new Process()
                              {
                                  StartInfo = new ProcessStartInfo()
                                                  {
                                                      FileName = Path.Combine(installLoc, "ffmpeg.exe"),
                                                      UseShellExecute = false,
                                                      RedirectStandardError = true,
                                                      RedirectStandardOutput = true,
                                                      CreateNoWindow = true,
                                                      WorkingDirectory = installLoc,
                                                  },
                              };

                // Disposes the process when the merge ends, after the field has already been
                // cleared on the normal path.
                using (var ffmpeg = _ffmpeg)
                {
                    // process conversion and ext overrides
                    if (ext == "webm")
                    {
                        switch (convOption)
                        {
                            case ConvertOptions.ConvertToMp4:
                                // sound can not be mp4 because its provided in webm container
                                if (audioPath == null)
                                    _ffmpeg.StartInfo.Arguments = String.Format("-i {0} -c:v mpeg4 -c:a aac -sn -strict -2 {1}", Helpers.quote(videoPath), Helpers.quote(outputPath));
                                else
                                    _ffmpeg.StartInfo.Arguments = String.Format("-i {0} -i {1} -c:v mpeg4 -c:a aac -sn -strict -2 {2}", Helpers.quote(videoPath), Helpers.quote(audioPath), Helpers.quote(outputPath));
                                break;

                            case ConvertOptions.WithoutConversion:
                                // sound can not be mp4 because its provided in webm container
                                _ffmpeg.StartInfo.Arguments = String.Format("-i {0} -i {1} -c:v copy -c:a aac -sn -strict -2 {2}", Helpers.quote(videoPath), Helpers.quote(audioPath), Helpers.quote(outputPath));
                                break;
                        }                      
                    }                

                    // Empty arguments mean no webm rule applied. Both streams are then copied,
                    // except that audio is re-encoded to aac when neeedAudioConvertion is set.
                    if (String.IsNullOrEmpty(_ffmpeg.StartInfo.Arguments))
                    {
                        if (neeedAudioConvertion)
                            _ffmpeg.StartInfo.Arguments = String.Format("-i {0} -i {1} -c:v copy -c:a aac -sn -strict -2 {2}", Helpers.quote(videoPath), Helpers.quote(audioPath), Helpers.quote(outputPath));
                        else
                            _ffmpeg.StartInfo.Arguments = String.Format("-i {0} -i {1} -c:v copy -c:a copy -sn -strict -2 {2}", Helpers.quote(videoPath), Helpers.quote(audioPath), Helpers.quote(outputPath));
                    }
                    Logging.PTLogExt("Choosed ext: {0}, used arguments: {1}", ext, _ffmpeg.StartInfo.Arguments);
                   
                    // The handlers are attached after Start but before BeginOutputReadLine and
                    // BeginErrorReadLine, which is when line events begin, so no line is missed.
                    _ffmpeg.Start();

                    // Both streams are collected so that the whole ffmpeg output can be logged
                    // when the exit code is nonzero.
                    var output = new StringBuilder();
                    // The lambdas update this captured variable through processLine's ref
                    // parameter, so the longest Duration seen persists across lines.
                    var duration = new TimeSpan();

                    _ffmpeg.OutputDataReceived += (sender, e) =>
                    {
                        processLine(e.Data, ref duration);
                        output.AppendLine(e.Data);
                    };

                    _ffmpeg.ErrorDataReceived += (sender, e) =>
                    {
                        processLine(e.Data, ref duration);
                        output.AppendLine(e.Data);
                    };

                    _ffmpeg.BeginOutputReadLine();
                    _ffmpeg.BeginErrorReadLine();
                    _ffmpeg.WaitForExit();

                    res = _ffmpeg.ExitCode == 0;
                    // Cleared so that a later CancelAsync does not try to kill a process that has
                    // finished.
                    _ffmpeg = null;

                    if (res == false)
                    {
                        Logging.PTLog("Merging failed: {0}", output.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Logging.PTLog("Failed to start ffmpeg: {0}", e.Message);
            }

            return res;
        }

        /// <summary>
        /// Parses ffmpeg progress. For "Duration: 00:01:40.00, start: 0" the text between offset 10
        /// and the comma gives 100 s. A later "frame= 250 ... time=00:00:25.00 bitrate=..." then
        /// gives 25 s, or 25 percent. Parse errors are swallowed.
        /// </summary>
        void processLine(string line, ref TimeSpan duration)
        {
            if (String.IsNullOrEmpty(line))
                return;

            Logging.PTLogExt(line);
            line = line.Trim();

            try
            {
                // The line is trimmed first, so indented Duration lines still match. With several
                // inputs, the longest duration wins.
                if (line.StartsWith("Duration: "))
                {
                    var comma = line.IndexOf(",", 10);
                    var time = TimeSpan.Parse(line.Substring(10, comma - 10));
                    if (time > duration)
                        duration = time;
                }
                else if (duration.TotalMilliseconds > 0 && line.StartsWith("frame="))
                {
                    var timeIndex = line.IndexOf("time=");
                    if (timeIndex > 0)
                    {
                        var space = line.IndexOf(' ', timeIndex + 5);
                        if (space > 0)
                        {
                            var time = TimeSpan.Parse(line.Substring(timeIndex + 5, space - timeIndex - 5));
                            var percent = 100.0 * time.TotalMilliseconds / duration.TotalMilliseconds;
                            if (MergeProgressChanged != null)
                            {
                                // Output callbacks arrive on process reader threads, so the event
                                // is posted to the WPF dispatcher with the percent truncated to
                                // int.
                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        MergeProgressChanged((int)percent, _videoTotal + _audioTotal);
                                    }), DispatcherPriority.Normal);
                            }
                        }
                    }

                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sums both streams. Video at 30 of 100 MB and audio at 5 of 10 MB report 35 of 110 MB.
        /// With a single stream, the audio fields keep whatever they held before.
        /// </summary>
        void downloader_DownloadProgressChanged(Downloader sender, long received, long total)
        {
            if (sender == _videoDownloader)
            {
                _videoTotal = total;
                _videoReceived = received;
            }
            else if (sender == _audioDownloader)
            {
                _audioTotal = total;
                _audioReceived = received;
            }

            if (DownloadProgressChanged != null)
                DownloadProgressChanged(_videoReceived + _audioReceived, _videoTotal + _audioTotal);
        }
    }
}
