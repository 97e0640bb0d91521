/*
 * Takes one media item, or a playlist of them, from analysis to a finished file on disk. mainLoop
 * runs on its own thread: getMediaInfo reads the JSON from Helpers.getMediaInfo, and
 * parseVideoInfo with the format scorers picks stream URLs and a unique target name.
 * startDownloader then fetches audio, video and optional subtitle streams through IDownloader
 * instances and finishes them with ffmpeg or Media Foundation. Per-stream byte counters feed two
 * DispatcherTimers that throttle UI events and estimate the remaining time, and ffmpeg output
 * lines become MergeInProgress events. State changes go through setState, the AutoResetEvent
 * behind parseWaiter lets a parent playlist limit how many children it starts, and target names
 * are reserved in a static list shared by every instance.
 */
using CSCore.Codecs;
using CSCore.MediaFoundation;
using DownloaderCommon.Properties;
using DownloadVideo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ToolboxCommon;
using static ToolboxCommon.CEP.DownloadAudio;

namespace DownloaderCommon
{
    public class MediaGrabber
    {
        #region members
        /// <summary>
        /// Names must match the protocol strings in the format JSON exactly. The scorers keep a
        /// format only when its lower-cased protocol is one of these names, and Enum.TryParse in
        /// parseVideoInfo leaves the field at http, the zero member, when the string doesn't parse.
        /// Any protocol other than http or https routes a stream to the DL* downloaders instead of
        /// HttpDownloader.
        /// </summary>
        internal enum Formats { http, https, http_dash_segments, m3u8_native };
        private const string M4A = "m4a";
        private const string AAC = "aac";
        private const string MP3 = "mp3";
        private const string MP4 = "mp4";
        private const string WEBM = "webm";
        private const string WAV = "wav";
        private const string WMA = "wma";

        /// <summary>
        /// Extensions that startDownloader downloads directly for an audio item. A non-http audio
        /// stream whose extension is not in this list, with no audio format id chosen, is instead
        /// fetched through downloadVideoAudio and reduced to its audio by ffmpeg.
        /// </summary>
        private String[] supported_audio_formats = { M4A, AAC, MP3, WAV, WEBM };

        public VideoQuality _quality;
        private ConvertOptions _convertOptions;
        private FormatOutput _soundFormat;

        /// <summary>
        /// ffmpeg processes are held in these fields only while they run, so Cancel can kill them
        /// through cancelAllRunningProcesses. The merge, convert and subtitle steps set their field
        /// back to null once the process has exited.
        /// </summary>
        private Process _mergeProcess;
        private Process _subtitleProcess;
        private Process _convertProcess;
        private Process _infoProcess;

        private IDownloader _videoDownloader, _audioDownloader, _subtitleDownloader;
        private TimeSpan? _estimatedTime = null;
        /// <summary>
        /// Throttles UI progress. downloadProgressChanged starts this timer only when it is idle,
        /// and timerTick stops it before raising DownloadInProgress, so at most one progress event
        /// fires per 300 ms however often the downloaders report.
        /// </summary>
        private DispatcherTimer _throttleTimer = new DispatcherTimer()
        {
            Interval = TimeSpan.FromMilliseconds(300),
            IsEnabled = false
        };
        /// <summary>
        /// Drives the time estimate. Its first tick, after 3 s, only records a baseline in
        /// elapsedTimerTick and switches the interval to 1 s; each later tick adds one speed
        /// sample.
        /// </summary>
        private DispatcherTimer _calcEstimatedTimer = new DispatcherTimer()
        {
            Interval = TimeSpan.FromMilliseconds(3000),
            IsEnabled = false
        };
        /// <summary>
        /// Per-tick speed samples, capped at 60, so at the 1 s interval the estimate averages
        /// roughly the last minute of transfer.
        /// </summary>
        private List<double> _lastSpeeds = new List<double>();
        /// <summary>
        /// Per-stream counters written by the progress handlers. Their sums become BytesReceived
        /// and TotalBytes, and processLine uses the video and audio totals as the fallback output
        /// size.
        /// </summary>
        private long _videoTotal = 0; // in bytes
        private long _videoReceived = 0; // in bytes
        private long _audioTotal = 0; // in bytes
        private long _audioReceived = 0; // in bytes
        private long _subtitleTotal = 0;
        private long _subtitleReceived = 0;
        /// <summary>
        /// Backs parseWaiter. It is set after parsing, on failure, on completion and on Cancel.
        /// Because it is auto-reset, each Set releases a single waiter, and downloadPlaylistAsync
        /// counts finished parses by consuming these signals.
        /// </summary>
        private AutoResetEvent _event = new AutoResetEvent(false);
        /// <summary>
        /// Set by Cancel and by a downloader's incomplete-download report. While it is true,
        /// downloadCompleted won't mark the item Finished and a failed merge isn't turned into an
        /// error. downloadAudio and downloadVideoAudio clear it when they start.
        /// </summary>
        private bool _cancelled = false;
        private object _uiGuard = new object();
        private IDisplayItem _uiItem = null; // Control holds this item

        public string _downloadPath = null;
        private String _videoURL;
        private String _audioURL;
        public String _videoCodec;
        public String _audioCodec;
        private String _videoFmt;
        private String _audioFmt;
        /// <summary>
        /// Default chunk size for HttpDownloader, 10 * 1024 * 1024 bytes. parseVideoInfo replaces
        /// it with http_chunk_size when a chosen format carries downloader_options.
        /// </summary>
        private long _chunkSize = 10485760;
        private long _currentPosition = 0;
        private long _currentAudioPosition = 0;
        private Formats _videoProtocol = Formats.http;
        private Formats _audioProtocol = Formats.http;
        public String _vidExt;
        public String _audioExt;
        /// <summary>
        /// abr of the audio format chosen by findMatchingAudioFormats.
        /// convertToDiffFormatWithMediaFoundation multiplies it by 1000 for the encoder bitrate,
        /// and 0 falls back to 192000.
        /// </summary>
        public int _audio_bitrate = 0;

        public string ID { get; set; }

        public event Action<MediaInfo> OnInCompleteDownload;



        #endregion

        #region public properties

        /// <summary>
        /// Pixel size of the composite playlist thumbnail that preparePlaylistThumbnail renders.
        /// </summary>
        public static readonly double preferedThumbWidth = 64;
        public static readonly double preferedThumbHeight = 36;
        public Action<MediaGrabber> OnProcessPlaylist;

        /// <summary>
        /// Lets a parent wait on this grabber; _event describes when it is signalled.
        /// </summary>
        public WaitHandle parseWaiter { get { return _event; } }
        public MediaInfo Info { get; private set; }
        public DownloadState State { get; set; }
        public string targetPath { get { return Info.targetPath; } }
        public string targetFileName { get { return Info.targetFileName; } }
        public long TotalBytes { get; set; } // in bytes
        public long BytesReceived { get; set; } // in bytes
        public TimeSpan? estimatedTime { get { return _estimatedTime; } }
        public bool IsVerbose { get; set; }
        public bool IsVideo { get; set; } = false;
        public bool DownloadSubtitles { get; set; } = false;
        public string Url { get { return Info.url; } }

        /// <summary>
        /// Reads and writes through this property take _uiGuard, so the item can be swapped from
        /// another thread.
        /// </summary>
        public IDisplayItem uiItem
        {
            get
            {
                lock (_uiGuard)
                    return _uiItem;
            }
            set
            {
                lock (_uiGuard)
                    _uiItem = value;
            }
        }
        #endregion
        #region static variables
        /// <summary>
        /// Lower-cased target paths reserved by any grabber in the process, so two items with the
        /// same title don't pick the same file before either exists on disk. Every access locks the
        /// list itself. Entries are removed after a merge, an audio extraction or a finished
        /// playlist.
        /// </summary>
        private static List<string> _usedFileNames = new List<string>();
        #endregion

        public event Action<MediaInfo, MediaGrabber, IDisplayItem, Exception> DownloadFailed;

        /// <summary>
        /// Restores the resume offsets from info, so a grabber rebuilt for a partly downloaded item
        /// starts its byte counts where the partial files end. It also links info back to this
        /// grabber, which playlist code uses to reach each child. Timer handlers are attached here,
        /// but the timers stay disabled until the first progress report.
        /// </summary>
        public MediaGrabber(MediaInfo info, bool isVideo, bool downloadSubtitles, FormatOutput soundFormat = FormatOutput.Original)
        {
            this.ID = info.ID;
            this._soundFormat = soundFormat;


            info.grabber = this;
            _currentPosition = info.currentPosition;
            _currentAudioPosition = info.audioCurrentPosition;
            this.Info = info;
            this.IsVideo = isVideo;
            this.DownloadSubtitles = downloadSubtitles;
            this.Info.targetPath = info.targetPath;
            this._throttleTimer.Tick += this.timerTick;
            this._calcEstimatedTimer.Tick += this.elapsedTimerTick;

            _videoReceived = info.currentPosition;
            _audioReceived = info.audioCurrentPosition;
            this.BytesReceived = _videoReceived + _audioReceived;
        }

        private DateTime _lastCalcTime = DateTime.Now;
        private long _lastBytes = 0;

        private void elapsedTimerTick(object sender, EventArgs e)
        {
            // A zero baseline means nothing has been measured yet, either on the first tick or
            // when nothing had arrived by then. The code records time and bytes and moves to 1 s
            // sampling. While BytesReceived is still 0, every tick comes back here.
            if (_lastBytes == 0)
            {
                _lastCalcTime = DateTime.Now;
                _lastBytes = this.BytesReceived;
                _calcEstimatedTimer.Stop();
                _calcEstimatedTimer.Interval = TimeSpan.FromSeconds(1);
                _calcEstimatedTimer.Start();
                return;
            }
            var timeFromLast = (DateTime.Now - _lastCalcTime).TotalSeconds;

            // Speed is measured over the real elapsed time, not the nominal interval. If a tick
            // finds no new bytes, the baseline is kept, so the next sample spreads the new bytes
            // over the longer gap. Example: 1,500,000 bytes over 3 s gives 500,000 bytes/s.
            var currentSpeed = (this.BytesReceived - _lastBytes) / timeFromLast;
            if (currentSpeed > 0)
            {
                _lastSpeeds.Add(currentSpeed);
                if (_lastSpeeds.Count > 60)
                {
                    _lastSpeeds.RemoveAt(0);
                }
                // Plain mean of the stored samples; with fewer than 60 it averages what has been
                // collected so far.
                var averageSpeedForMinute = _lastSpeeds.Sum() / _lastSpeeds.Count;
                // Remaining bytes divided by the averaged speed: 30,000,000 bytes left at 500,000
                // bytes/s gives a 60 s estimate.
                _estimatedTime = TimeSpan.FromSeconds((TotalBytes - this.BytesReceived) / averageSpeedForMinute);
                _lastBytes = this.BytesReceived;
                _lastCalcTime = DateTime.Now;
                uiItem.updateItemInfo();
            }
        }

        /// <summary>
        /// The single path for state changes. It writes State and raises DLStateChanged with the
        /// current TotalBytes on the calling thread, which may be a worker thread or a downloader
        /// callback.
        /// </summary>
        private void setState(DownloadState value)
        {
            this.State = value;
            if (DLStateChanged != null)
            {
                DLStateChanged(this.Info, _uiItem, value, this.TotalBytes);
            }
        }

        /// <summary>
        /// Returns the cached local copy when there is one; otherwise it downloads thumbnailUrl
        /// synchronously into a new temp file. A failed download goes through resetThumbnail, which
        /// clears thumbnailFile, so the caller gets null rather than the path of an empty file.
        /// </summary>
        public String getThumbnailPath()
        {
            if (!String.IsNullOrEmpty(this.Info.thumbnailFile))
            {
                return this.Info.thumbnailFile;
            }

            if (String.IsNullOrEmpty(this.Info.thumbnailUrl))
            {
                return null;
            }
            this.Info.thumbnailFile = Path.GetTempFileName();
            using (WebClient client = new WebClient())
            {
                try
                {
                    client.DownloadFile(this.Info.thumbnailUrl, this.Info.thumbnailFile);
                }
                catch
                {
                    this.resetThumbnail();
                }
            }

            return this.Info.thumbnailFile;
        }

        /// <summary>
        /// Deletes the cached file, ignoring file errors, and clears the file, the rendered image
        /// and its image count, so the next prepareThumbnail starts over. ItemThumbnailReset then
        /// reports the reset to subscribers.
        /// </summary>
        public void resetThumbnail()
        {
            try
            {
                if (!String.IsNullOrEmpty(this.Info.thumbnailFile))
                {
                    File.Delete(this.Info.thumbnailFile);
                }
            }
            catch { }
            this.Info.thumbnailFile = null;
            this.Info.thumbnail = null;
            this.Info.thumbnailImgCount = 0;
            if (ItemThumbnailReset != null)
            {
                ItemThumbnailReset(_uiItem);
            }
        }

        /// <summary>
        /// Most events are raised on the thread that triggers them: worker threads, downloader
        /// callbacks or ffmpeg output handlers. PlaylistProcessed goes through
        /// Utils.execInDispatcher, and DownloadInProgress comes from a DispatcherTimer tick.
        /// </summary>
        public event Action<IDisplayItem> DownloadAnalysed;
        public event Action<IDisplayItem> ItemPropertiesUpdated;
        public event Action<IDisplayItem> DownloadPlaylistStarted;
        public event Action<MediaInfo, IDisplayItem> DownloadInProgress;
        public event Action<MediaInfo, IDisplayItem, MediaGrabber> DownloadCompleted;
        public event Action<MediaGrabber, MediaInfo, IDisplayItem, double, long> MergeInProgress;
        public event Action<MediaInfo, IDisplayItem, DownloadState, long> DLStateChanged;
        public event Action<IDisplayItem> ItemThumbnailReset;

        public event Action<MediaGrabber, VideoQuality, ConvertOptions, FormatOutput> PlaylistProcessed;

        /// <summary>
        /// Stores the options that mainLoop, the format scorers and the merge step read, then runs
        /// mainLoop on a new thread and returns at once. A null downloadPath leaves the grabber
        /// untouched. audioFormat replaces the sound format given to the constructor.
        /// </summary>
        public void start(string downloadPath, VideoQuality quality, ConvertOptions convertOptions, FormatOutput audioFormat = FormatOutput.Original, bool onlyParse = false)
        {
            if (downloadPath == null)
            {
                return;
            }
            this._soundFormat = audioFormat;
            _quality = quality;
            _convertOptions = convertOptions;
            _downloadPath = downloadPath;
            Thread mainThread = new Thread(new ThreadStart(() =>
            {
                this.mainLoop(onlyParse, audioFormat);
            }));
            mainThread.Start();
        }

        /// <summary>
        /// Kills the process if it is still running and clears the caller's field through ref.
        /// Exceptions, such as a process that exits between the check and Kill, are swallowed, so
        /// cancellation still reaches the next process.
        /// </summary>
        private void cancelRunningProcess(ref Process process)
        {
            try
            {
                if (process != null && !process.HasExited)
                {
                    process.Kill();
                }
            }
            catch { }
            process = null;
        }

        private void cancelAllRunningProcesses()
        {
            cancelRunningProcess(ref _infoProcess);
            cancelRunningProcess(ref _mergeProcess);
            cancelRunningProcess(ref _convertProcess);
            cancelRunningProcess(ref _subtitleProcess);
        }

        /// <summary>
        /// Thread body started by start. An already parsed item skips analysis and goes straight to
        /// download. Otherwise the item is analysed, parseWaiter is signalled, and the result
        /// decides between failing, queueing for retry, handing a playlist to PlaylistProcessed, or
        /// downloading. A successful single-item parse with a download path and without onlyParse
        /// reaches startDownloader at the end; a parse that throws also reaches it, after being
        /// queued for retry.
        /// </summary>
        public void mainLoop(bool onlyParse, FormatOutput audioFormat)
        {
            try
            {
                // For parsed items, a playlist goes to downloadPlaylist and anything else to
                // startDownloader with the requested sound format.
                if (!onlyParse && Info.isParsed)
                {
                    if (Info.isPlaylist)
                    {
                        downloadPlaylist(_quality, _convertOptions, audioFormat);
                    }
                    else
                    {
                        startDownloader(audioFormat);
                    }
                    return;
                }
                // Finished or Merging items are analysed again, but neither this call nor the
                // setState below overwrites their state. startDownloader can then return early or
                // retry only the merge.
                if (State != DownloadState.Finished && State != DownloadState.Merging)
                {
                    setState(DownloadState.Analyzing);
                }
                Exception ex = null;
                // Cleared before parsing so that prepareTargetName, called from inside
                // getMediaInfo, runs its uniqueness loop and reserves a fresh name. A playlist
                // stays unparsed here; parsePlaylistInfo marks it parsed only when it has no
                // entries.
                Info.isParsed = false;
                DownloadState r = getMediaInfo(out ex, audioFormat);

                if (!Info.isPlaylist)
                {
                    Info.isParsed = true;
                }

                // Signalled before the state is published, so a parent waiting in
                // downloadPlaylistAsync can start its next child as soon as this one is analysed.
                _event.Set();
                setState(State != DownloadState.Finished && State != DownloadState.Merging ? r : State);

                if (r == DownloadState.Cancelled)
                {
                    return;
                }

                // Any result other than Analyzed, or an analysed item with no download path, ends
                // here. ConnectionFailed is queued with PendingDLScheduler for a later attempt
                // instead of being reported. Every other result raises DownloadFailed with ex,
                // which getMediaInfo defaults to a not-found message.
                if (r != DownloadState.Analyzed || _downloadPath == null)
                {
                    if (r != DownloadState.ConnectionFailed)
                    {
                        this.downloadFailed(ex);
                    }
                    else
                    {
                        PendingDLScheduler.instance.PendingDownloads.Add(Helpers.getDownloadFile(this.Info, this.targetPath));
                    }
                    return;
                }

                if (Info.isPlaylist)
                {
                    // PlaylistProcessed is raised on the dispatcher with the options this grabber
                    // was started with; this thread then ends without downloading anything itself.
                    Utils.execInDispatcher(() =>
                    {
                        PlaylistProcessed?.Invoke(this, _quality, _convertOptions, audioFormat);
                    });

                    return;
                }

                if (onlyParse)
                {
                    return;
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception exc)
            {
                // A parse that throws is logged and queued for retry, then still falls through to
                // startDownloader below.
                Logging.PTLog(@"Media info parsing failed: {0}", exc);
                PendingDLScheduler.instance.PendingDownloads.Add(Helpers.getDownloadFile(this.Info, this.Info.targetPath));
            }
            startDownloader(audioFormat);

        }

        /// <summary>
        /// Starts the download on a thread-pool thread for an item that is already parsed,
        /// bypassing mainLoop. The sound format is Original here, so no Media Foundation conversion
        /// follows an audio download; only the m4a/aac remux can run.
        /// </summary>
        public void downloadParsedVideo(bool isVideo, bool isVerbose)
        {
            IsVideo = isVideo;
            this.IsVerbose = isVerbose;
            ThreadPool.QueueUserWorkItem(delegate
            {
                startDownloader(FormatOutput.Original);
            });
        }

        #region download and parsing methods

        /// <summary>
        /// This method is async void, so exceptions can't reach the caller. The catch below turns
        /// every failure into a state change, a PendingDLScheduler entry or a DownloadFailed event.
        /// Video items go through downloadVideoAudio, which raises completion itself. Audio items
        /// download one stream, optionally re-encode it or remux m4a/aac, and then complete.
        /// </summary>
        public async void startDownloader(FormatOutput soundFormat = FormatOutput.Original)
        {
            if (State == DownloadState.Finished)
            {
                return;
            }

            // Retry path for an item whose streams were downloaded but not merged. If the merge
            // now succeeds, the temp streams are deleted and the item completes without
            // downloading again. If it fails, the full download below runs.
            if (State == DownloadState.Merging && this.mergeVideoAndAudio(Info.partialFile, Info.audioPartialFile))
            {
                FileUtils.safeDelete(Info.partialFile);
                FileUtils.safeDelete(Info.audioPartialFile);
                this.downloadCompleted(null);
                return;
            }
            setState(DownloadState.Downloading);
            Logging.PTLog("Start downloading with parameters: {0}, {1}", _quality, _convertOptions);
            try
            {
                if (IsVideo)
                {
                    await this.downloadVideoAudio();
                    return;
                }
                else
                {
                    if (!IsVideo && _audioFmt == null)
                    {
                        // A non-http audio stream whose extension is not in
                        // supported_audio_formats is downloaded as a whole media file and reduced
                        // to its audio track by ffmpeg. TotalBytes is backfilled from the
                        // resulting file when no progress report set it.
                        if (_audioProtocol != Formats.http && _audioProtocol != Formats.https && !supported_audio_formats.Contains(_audioExt))
                        {
                            Exception exception = await this.downloadVideoAudio(false);
                            this.extractAudioFromVideoFile(Info.targetPath);
                            if (this.TotalBytes == 0 && exception == null)
                            {
                                try
                                {
                                    this.TotalBytes = new FileInfo(Info.targetPath).Length;
                                }
                                catch { }
                            }
                            downloadCompleted(exception);
                            return;
                        }
                    }
                    Exception ex = await this.downloadAudio();
                    // When State is Pending, conversion and completion are skipped, and
                    // downloadAudio has left the partial audio file in place.
                    if (State != DownloadState.Pending)
                    {
                        // Re-encoding happens only when soundFormat isn't Original and its
                        // extension string differs from _audioExt. Otherwise the download is kept,
                        // and m4a or aac files are first passed through convertToProperEncoding.
                        var chosenFormat = Helpers.getFormatTypeStr(soundFormat);
                        if (Info.grabber._audioExt != chosenFormat && soundFormat != FormatOutput.Original)
                        {
                            Stopwatch stopwatch = Stopwatch.StartNew();
                            convertToDiffFormatWithMediaFoundation(chosenFormat);
                            stopwatch.Stop();
                            setState(DownloadState.Converting);
                        }
                        else
                        {
                            if (Info.grabber._audioExt == M4A || Info.grabber._audioExt == AAC)
                            {
                                convertToProperEncoding(Info.targetPath);
                            }
                        }
                        setState(DownloadState.DownloadFinished);
                        this.downloadCompleted(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // The WebException status decides the outcome. ProtocolError becomes
                // ServerConnectionUnavailable. RequestCanceled becomes a silent Cancelled with the
                // target deleted. Any other status becomes ConnectionFailed. Both non-cancel cases
                // are queued for retry and then reported through downloadFailed. processException
                // rewrites a cancel caused by a hung network to UnknownError, so that case lands
                // in ConnectionFailed.
                if (ex is WebException)
                {
                    if ((ex as WebException).Status == WebExceptionStatus.ProtocolError)
                    {
                        setState(DownloadState.ServerConnectionUnavailable);
                        PendingDLScheduler.instance.PendingDownloads.Add(Helpers.getDownloadFile(this.Info, this.Info.targetPath));
                    }
                    else
                    {
                        if ((ex as WebException).Status != WebExceptionStatus.RequestCanceled)
                        {
                            setState(DownloadState.ConnectionFailed);
                            PendingDLScheduler.instance.PendingDownloads.Add(Helpers.getDownloadFile(this.Info, this.Info.targetPath));
                        }
                        else
                        {
                            setState(DownloadState.Cancelled);
                            FileUtils.safeDelete(targetPath);
                            return;
                        }
                    }
                }
                else
                {
                    // A merge failure is recognised only by its message, which downloadVideoAudio
                    // builds from Strings.errVideoAudioMergeFailed.
                    if (ex.Message == Strings.errVideoAudioMergeFailed)
                    {
                        setState(DownloadState.MergeFailed);
                    }
                }
                downloadFailed(ex);
                FileUtils.safeDelete(targetPath);
            }

        }

        /// <summary>
        /// Decodes the downloaded file with CSCore and writes it through the Media Foundation MP3
        /// encoder into a unique temp file. The bitrate follows the source when known: an abr of
        /// 160 gives 160000, and 0 gives 192000. Only a completed encode replaces the download,
        /// after prepareTargetName has switched the target to chosenFormat's extension. Any
        /// exception is swallowed, leaving the original file.
        /// </summary>
        private void convertToDiffFormatWithMediaFoundation(string chosenFormat)
        {
            try
            {
                string name = Utils.GetUniqueFileName(chosenFormat);
                bool encoded = false;
                using (var decoder = CodecFactory.Instance.GetCodec(Info.targetPath))
                {
                    using (var _encoder = MediaFoundationEncoder.CreateMP3Encoder(decoder.WaveFormat, name, (_audio_bitrate > 0 ? _audio_bitrate * 1000 : 192000)))
                    {
                        try
                        {
                            MediaFoundationEncoder.EncodeWholeSource(_encoder, decoder);
                            encoded = true;
                        }
                        catch (Exception ex)
                        {
                            Logging.PTLog("Failed to encode file: {0}", ex);
                        }
                    }
                }
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.WaitForFullGCComplete();
                // The original download is replaced only when the encoder produced a complete output.
                // Otherwise the downloaded copy stays at the target path.
                if (encoded && File.Exists(name))
                {
                    FileUtils.safeDelete(Info.targetPath);
                    // When the item is already parsed, prepareTargetName only rebuilds the name
                    // from the title with the new extension and skips its uniqueness loop.
                    prepareTargetName(Path.GetDirectoryName(Info.targetPath), "." + chosenFormat, false);
                    Utils.moveFile(name, Info.targetPath);
                }
                else
                {
                    Logging.PTLog("Failed to convert audio using special flags. Keep downloaded copy");
                }
            }
            catch (Exception)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.WaitForFullGCComplete();
            }
        }

        /// <summary>
        /// Remuxes the m4a or aac download with ffmpeg into a unique temp m4a, copying the audio
        /// stream and using +faststart to move the index to the front, then replaces the target
        /// with it. The process sits in _convertProcess while it runs, so Cancel can kill it. If no
        /// output file appears, the download is kept as it is; a start failure is only logged.
        /// </summary>
        private void convertToProperEncoding(string targetPath)
        {
            string installDir = Utils.getInstallLocation();
            string outputFile = Utils.GetUniqueFileName(MediaGrabber.M4A);

            try
            {
                using (Process proc = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = Path.Combine(installDir, "ffmpeg.exe"),
                        UseShellExecute = false,
                        RedirectStandardError = true,
                        RedirectStandardOutput = true,
                        CreateNoWindow = true,
                        WorkingDirectory = installDir
                    }
                })
                {
                    _convertProcess = proc;
                    // A new ProcessStartInfo has empty Arguments, so this branch always builds the
                    // command line, with both paths passed through Helpers.quote.
                    if (String.IsNullOrEmpty(_convertProcess.StartInfo.Arguments))
                    {
                        String arg = string.Format("-i {0} -c:a copy -movflags +faststart {1}",
                            Helpers.quote(Info.targetPath), Helpers.quote(outputFile));
                        _convertProcess.StartInfo.Arguments = arg;
                    }
                    Logging.PTLogExt("Choosed ext: {0}, used arguments: {1}", _audioExt, _convertProcess.StartInfo.Arguments);
                    if (_convertProcess != null)
                    {
                        _convertProcess.Start();
                        StringBuilder output = new StringBuilder();
                        TimeSpan duration = new TimeSpan();
                        _convertProcess.OutputDataReceived += (sender, e) =>
                        {
                            processLine(e.Data, ref duration);
                            output.AppendLine(e.Data);
                        };
                        _convertProcess.ErrorDataReceived += (sender, e) =>
                        {
                            processLine(e.Data, ref duration);
                            output.AppendLine(e.Data);
                        };
                        // Both pipes are read asynchronously and every line goes to processLine,
                        // which can raise MergeInProgress from ffmpeg's progress lines.
                        _convertProcess.BeginOutputReadLine();
                        _convertProcess.BeginErrorReadLine();
                        _convertProcess.WaitForExit();

                        _convertProcess.Close();
                        _convertProcess = null;

                        if (File.Exists(outputFile))
                        {
                            FileUtils.safeDelete(Info.targetPath);
                            Utils.moveFile(outputFile, Info.targetPath);
                        }
                        else
                        {
                            Logging.PTLog("Failed to convert audio using special flags. Keep downloaded copy");
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Logging.PTLog("Failed to start ffmpeg: {0}", exc.Message);
            }
        }

        /// <summary>
        /// Signals parseWaiter before raising DownloadFailed, so a parent playlist waiting on this
        /// child isn't left blocked by the failure.
        /// </summary>
        private void downloadFailed(Exception ex)
        {
            _event.Set();
            if (DownloadFailed != null)
            {
                DownloadFailed(Info, this, _uiItem, ex);
            }
        }
        #region media merging methods

        #region download AV methods
        /// <summary>
        /// Audio-only download. With a direct audio URL it fetches into a reusable temp m4a,
        /// resuming from Info.audioCurrentPosition, copies that over the target and deletes the
        /// temp. Without one, it downloads the whole media and extracts the audio with ffmpeg. A
        /// failure that isn't a plain cancel sets DownloadFailed or ConnectionFailed, raises
        /// OnInCompleteDownload and throws to startDownloader.
        /// </summary>
        private async Task<Exception> downloadAudio()
        {
            _cancelled = false;
            Exception ex = null;
            if (_audioURL != null)
            {
                // Reuses the partial file from an earlier run, so a resumed download continues the
                // same file; a new unique temp name is picked only the first time.
                string audioTmpPath = Info.audioPartialFile = Info.audioPartialFile ?? Utils.GetUniqueFileName(M4A);
                if (UseYouTubeAudioDownloader)
                {
                    _audioDownloader = new DLAudioDownloader(Info);
                }
                else
                {
                    _audioDownloader = new HttpDownloader(Info, _audioURL, false, _chunkSize);
                }
                _audioDownloader.DownloadProgressChanged += this.audioDownloadProgressChanged;
                _audioDownloader.OnIncompleteDownload += _audiovideoDownloader_OnIncompleteDownload;
                try
                {
                    // Non-http protocols get the page URL and leave stream selection to the DL
                    // downloader through _audioFmt; http formats are fetched from their direct
                    // URL.
                    if (UseYouTubeAudioDownloader)
                    {
                        await _audioDownloader.DownloadFileTaskAsync(Info.audioCurrentPosition, Info.url, _audioFmt, audioTmpPath, IsVerbose);
                    }
                    else
                    {
                        await _audioDownloader.DownloadFileTaskAsync(Info.audioCurrentPosition, _audioURL, _audioFmt, audioTmpPath, IsVerbose);
                    }
                    if (State != DownloadState.Pending)
                    {
                        // Copying rather than moving leaves the temp file for the cleanup below.
                        // With State Pending the target isn't touched and the temp stays for a
                        // later resume.
                        File.Copy(audioTmpPath, Info.targetPath, true);
                    }
                }
                catch (Exception exc)
                {
                    // A cancel is ignored unless isNetworkHungs reports a stalled connection, in
                    // which case it is handled as a failure.
                    if (!_audioDownloader.isCanceled || _audioDownloader.isNetworkHungs())
                    {
                        ex = processException(exc, _videoDownloader, _audioDownloader);
                        setState(ex is DownloaderException ? DownloadState.DownloadFailed : DownloadState.ConnectionFailed);
                        OnInCompleteDownload(Info);
                        throw new Exception("Incomplete download");
                    }
                }
                _audioDownloader.Dispose();
                if (ex == null)
                {
                    _throttleTimer.Stop();
                    _calcEstimatedTimer.Stop();
                    if (State != DownloadState.Pending) // - override cancel state
                    {
                        FileUtils.safeDelete(audioTmpPath);
                    }
                }
            }
            else
            {
                await downloadVideoAudio(false);
                extractAudioFromVideoFile(Info.targetPath);
            }
            if (ex != null)
            {
                throw ex;
            }
            return ex;
        }

        /// <summary>
        /// Runs ffmpeg with -map a, keeping only the audio streams, at -q:a 0 into a unique temp
        /// m4a. The target is replaced only when ffmpeg exits with 0 and the file exists. The
        /// target's reservation in _usedFileNames is dropped once ffmpeg has ended. Callers ignore
        /// the returned flag, and start failures are only logged.
        /// </summary>
        private bool extractAudioFromVideoFile(string targetPath)
        {
            bool res = false;
            string installDir = Utils.getInstallLocation();


            try
            {
                Process proc = new Process();
                proc.StartInfo = new ProcessStartInfo
                {
                    FileName = Path.Combine(installDir, "ffmpeg.exe"),
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true,
                    WorkingDirectory = installDir
                };

                using (proc)
                {
                    string tempOutputFile = Utils.GetUniqueFileName(M4A);

                    if (String.IsNullOrEmpty(proc.StartInfo.Arguments))
                    {
                        String arg = string.Format(@"-i {0} -q:a 0 -map a ""{1}""",
                             Helpers.quote(Info.targetPath), tempOutputFile);
                        proc.StartInfo.Arguments = arg;
                    }
                    proc.Start();
                    StringBuilder output = new StringBuilder();
                    TimeSpan duration = new TimeSpan();
                    proc.OutputDataReceived += (sender, e) =>
                    {
                        processLine(e.Data, ref duration);
                        output.AppendLine(e.Data);
                    };
                    proc.ErrorDataReceived += (sender, e) =>
                    {
                        processLine(e.Data, ref duration);
                        output.AppendLine(e.Data);
                    };
                    proc.BeginOutputReadLine();
                    proc.BeginErrorReadLine();
                    proc.WaitForExit();
                    lock (_usedFileNames)
                        _usedFileNames.Remove(Info.targetPath.ToLower());
                    if (proc.ExitCode == 0 && File.Exists(tempOutputFile))
                    {
                        FileUtils.safeDelete(Info.targetPath);
                        File.Copy(tempOutputFile, Info.targetPath);
                    }
                    proc.Close();
                }
            }
            catch (Exception exc)
            {
                Logging.PTLog("Failed to start ffmpeg: {0}", exc.Message);
            }
            return res;
        }

        /// <summary>
        /// True for http_dash_segments and m3u8_native, which go through the DL* downloaders with
        /// the page URL instead of HttpDownloader.
        /// </summary>
        private bool UseYouTubeAudioDownloader
        {
            get
            {
                return (_audioProtocol != Formats.http && _audioProtocol != Formats.https);
            }
        }

        private bool UseYouTubeVideoDownloader
        {
            get
            {
                return (_videoProtocol != Formats.http && _videoProtocol != Formats.https);
            }
        }

        /// <summary>
        /// Creates one downloader per stream according to its protocol, plus a subtitle downloader
        /// when DownloadSubtitles is set, and hooks up incomplete-download reporting. The caller
        /// attaches the progress handlers.
        /// </summary>
        private void initializeDownloaders()
        {
            this._audioDownloader = UseYouTubeAudioDownloader ? (IDownloader)(new DLAudioDownloader(Info)) : new HttpDownloader(Info, _audioURL, false, _chunkSize);
            this._videoDownloader = UseYouTubeVideoDownloader ? (IDownloader)(new DLVideoDownloader(Info)) : new HttpDownloader(Info, _videoURL, true, _chunkSize);
            if (DownloadSubtitles)
            {
                _subtitleDownloader = new DLVideoDownloader(Info);
            }
            _videoDownloader.OnIncompleteDownload += _audiovideoDownloader_OnIncompleteDownload;
            _audioDownloader.OnIncompleteDownload += _audiovideoDownloader_OnIncompleteDownload;

        }

        /// <summary>
        /// A downloader that stops short marks the grabber cancelled, which stops downloadCompleted
        /// from reporting Finished and suppresses the merge-failure error. The report is then
        /// forwarded to OnInCompleteDownload subscribers.
        /// </summary>
        private void _audiovideoDownloader_OnIncompleteDownload(MediaInfo info)
        {
            _cancelled = true;
            OnInCompleteDownload?.Invoke(info);
        }

        /// <summary>
        /// Video download. With separate video and audio URLs, both streams and any subtitles are
        /// fetched concurrently into temp files and merged by ffmpeg into the target. With one URL,
        /// a single stream goes straight to the target or, for webm with ConvertToMp4, to a temp
        /// file that is re-encoded afterwards. Subtitles are then converted and moved into one
        /// folder with the media. Completion is raised unless reportProgress is false or State is
        /// Pending.
        /// </summary>
        private async Task<Exception> downloadVideoAudio(bool reportProgress = true)
        {
            _cancelled = false;
            var videoPath = this.Info.partialFile = Info.partialFile ?? Utils.GetUniqueFileName(MP4);
            Exception ex = null;
            // Subtitles are written to a folder beside the target named after its base name:
            // Downloads\Clip.mp4 gives Downloads\Clip.
            string dir = System.IO.Path.GetFileNameWithoutExtension(Info.targetPath);
            Info.subtitlePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Info.targetPath), dir);
            if (_videoURL != null && _audioURL != null)
            {
                string audioTmpPath = Info.audioPartialFile = Info.audioPartialFile ?? Utils.GetUniqueFileName(M4A);

                initializeDownloaders();

                _videoDownloader.DownloadProgressChanged += this.videoDownloadProgressChanged;
                _audioDownloader.DownloadProgressChanged += this.audioDownloadProgressChanged;
                if (_subtitleDownloader != null)
                {
                    _subtitleDownloader.DownloadProgressChanged += this._subtitleDownloader_DownloadProgressChanged;
                }

                try
                {
                    // Non-http streams are fetched by page URL plus format id, and direct streams
                    // by their own URL.
                    var videoDownloadUrl = UseYouTubeVideoDownloader ? Info.url : _videoURL;
                    var audioDownloadUrl = UseYouTubeAudioDownloader ? Info.url : _audioURL;

                    var taskList = new List<Task>()
                    {
                        _videoDownloader.DownloadFileTaskAsync(Info.currentPosition, videoDownloadUrl, _videoFmt, videoPath, IsVerbose),
                        _audioDownloader.DownloadFileTaskAsync(Info.audioCurrentPosition, audioDownloadUrl, _audioFmt, audioTmpPath, IsVerbose)
                    };
                    if (_subtitleDownloader != null)
                    {
                        taskList.Add(_subtitleDownloader.StartDownloadSubtitles(Info.url, Info.subtitlePath));
                    }

                    // The downloads run concurrently. If any of them faults, the await throws
                    // after all have ended, and DownloadFinished is not set.
                    await Task.WhenAll(taskList);
                    if (State != DownloadState.Pending)
                    {
                        setState(DownloadState.DownloadFinished);
                    }
                }
                catch (Exception exc)
                {
                    // Operator precedence groups this as (neither downloader cancelled) or (either
                    // network hung). A cancel of either stream is therefore swallowed unless a
                    // stalled connection caused it.
                    if (!_videoDownloader.isCanceled && !_audioDownloader.isCanceled || _videoDownloader.isNetworkHungs() || _audioDownloader.isNetworkHungs())
                    {
                        ex = processException(exc, _videoDownloader, _audioDownloader);
                        setState(ex is DownloaderException ? DownloadState.DownloadFailed : DownloadState.ConnectionFailed);
                    }
                }
                _videoDownloader.Dispose();
                _audioDownloader.Dispose();
                // Pending returns before the merge and before any cleanup, keeping both temp
                // streams and their partial-file paths in Info for a later resume.
                if (State == DownloadState.Pending)
                {
                    return ex;
                }
                if (ex == null)
                {
                    _throttleTimer.Stop();
                    _calcEstimatedTimer.Stop();
                    // Ignore DownloadCompleted event. To get merged file. Set state again to Merging
                    setState(DownloadState.Merging);

                    // A merge failure becomes an error only when nothing cancelled the download;
                    // its message lets startDownloader set MergeFailed.
                    if (!this.mergeVideoAndAudio(videoPath, audioTmpPath) && !_cancelled)
                    {
                        ex = new Exception(Strings.errVideoAudioMergeFailed);
                    }
                }
                // Temp streams are deleted only after a successful merge (which sets Finished, or
                // leaves Merging when subtitles are on). A failed merge keeps them so the
                // Merging-state retry in startDownloader can reuse them.
                if ((Info.grabber.State == DownloadState.Finished || DownloadSubtitles && ex == null && !_cancelled && Info.grabber.State == DownloadState.Merging) && Info.grabber.State != DownloadState.Pending)
                {
                    FileUtils.safeDelete(videoPath);
                    FileUtils.safeDelete(audioTmpPath);
                }
            }
            else
            {
                this._videoDownloader = UseYouTubeVideoDownloader ? (IDownloader)(new DLVideoDownloader(Info)) : new HttpDownloader(Info, _videoURL, true, _chunkSize);
                _videoDownloader.DownloadProgressChanged += this.videoDownloadProgressChanged;
                _videoDownloader.OnIncompleteDownload += _audiovideoDownloader_OnIncompleteDownload;

                if (DownloadSubtitles)
                {
                    _subtitleDownloader = new DLVideoDownloader(Info);
                    _subtitleDownloader.DownloadProgressChanged += this._subtitleDownloader_DownloadProgressChanged;
                }
                try
                {
                    var videoDownloadUrl = UseYouTubeVideoDownloader ? Info.url : _videoURL;
                    // With no video URL, the single stream comes from the audio URL and the audio
                    // format id fills the format argument instead of the video one. For non-http
                    // protocols the page URL is used either way.
                    string audioDownloadUrl = _videoFmt;
                    if (_videoURL == null)
                    {
                        videoDownloadUrl = UseYouTubeVideoDownloader ? Info.url : _audioURL;
                        audioDownloadUrl = _audioFmt;
                    }

                    // webm with ConvertToMp4 is downloaded to the temp mp4 path and re-encoded
                    // into the target later; any other single stream is written straight to the
                    // target. partialFile records which path is used, so a resume continues the
                    // same file.
                    Info.partialFile = _vidExt == WEBM && _convertOptions == ConvertOptions.ConvertToMp4
                        ? videoPath
                        : Info.targetPath;
                    var taskList = new List<Task>()
                    {
                        _videoDownloader.DownloadFileTaskAsync(Info.currentPosition, videoDownloadUrl, audioDownloadUrl,
                            _vidExt == WEBM && _convertOptions == ConvertOptions.ConvertToMp4
                                ? videoPath
                                : Info.targetPath,
                            IsVerbose)
                    };
                    if (DownloadSubtitles)
                    {
                        taskList.Add(_subtitleDownloader.StartDownloadSubtitles(Info.url, Info.subtitlePath));
                    }

                    await Task.WhenAll(taskList);

                }
                catch (Exception exc)
                {
                    if (!_videoDownloader.isCanceled || _videoDownloader.isNetworkHungs())
                    {
                        ex = processException(exc, _videoDownloader, _audioDownloader);
                        setState(ex is DownloaderException ? DownloadState.DownloadFailed : DownloadState.ConnectionFailed);
                    }
                }
                _videoDownloader.Dispose();
                // Only the webm-to-mp4 case needs ffmpeg here. mergeVideoAndAudio without an audio
                // path builds the single-input re-encode command, and the temp file is deleted
                // whether or not the re-encode succeeded.
                if (ex == null && _vidExt == WEBM && _convertOptions == ConvertOptions.ConvertToMp4)
                {
                    _throttleTimer.Stop();
                    _calcEstimatedTimer.Stop();
                    if (State == DownloadState.Pending)
                    {
                        return ex;
                    }
                    // Ignore DownloadCompleted event. To get merged file. Set state again to Merging
                    setState(DownloadState.Merging);

                    if (!this.mergeVideoAndAudio(videoPath) && !_cancelled)
                    {
                        ex = new Exception(Strings.errVideoAudioMergeFailed);
                    }
                    FileUtils.safeDelete(videoPath);
                }
            }
            if (State == DownloadState.Pending)
            {
                return ex;
            }

            // Every .vtt that the subtitle downloader left in the folder is converted to .srt. The
            // media file is then moved into the same folder and targetPath follows it. With no
            // .vtt, the folder is deleted; Directory.Delete fails on a non-empty folder, and that
            // is only logged.
            if (DownloadSubtitles)
            {
                try
                {
                    String fileName = Path.GetFileName(Info.targetPath);
                    string[] file_items = Directory.GetFiles(Info.subtitlePath, "*.vtt");
                    if (file_items?.Count() > 0)
                    {
                        foreach (string file in file_items)
                        {
                            convertSubtitleToSRTFormat(file);
                        }
                        var new_path = Path.Combine(Info.subtitlePath, fileName);
                        Utils.moveFile(Info.targetPath, new_path);
                        Info.targetPath = new_path;
                        this.setState(DownloadState.Finished);
                    }
                    else
                    {
                        Directory.Delete(Info.subtitlePath);
                    }
                }
                catch (Exception _exception)
                {
                    Logging.PTLog("Could not create/move/delete files for specified directory - Reason: {0}", _exception);
                }
            }
            // reportProgress is false when downloadAudio or startDownloader use this method before
            // extracting audio; they raise completion themselves after ffmpeg runs.
            if (reportProgress && State != DownloadState.Pending)
            {
                this.downloadCompleted(ex);
            }
            // A recorded error is thrown after completion handling, so startDownloader's catch
            // reports it. A non-null return can therefore come only from the Pending early
            // returns.
            if (ex != null)
            {
                throw ex;
            }
            return ex;
        }

        /// <summary>
        /// Each stream handler stores its own counters and reports the sum of all three streams, so
        /// listeners see one combined progress value.
        /// </summary>
        private void _subtitleDownloader_DownloadProgressChanged(long received, long total)
        {
            _subtitleReceived = received;
            _subtitleTotal = total;
            this.downloadProgressChanged(_videoReceived + _audioReceived + _subtitleReceived, _videoTotal + _audioTotal + _subtitleTotal);
        }

        private void audioDownloadProgressChanged(long received, long total)
        {
            // A report of 0 received bytes keeps the count already recorded, such as the resume
            // offset set in the constructor, so combined progress doesn't drop back.
            _audioReceived = received == 0 ? _audioReceived : received;
            _audioTotal = total;
            this.downloadProgressChanged(_videoReceived + _audioReceived + _subtitleReceived, _videoTotal + _audioTotal + _subtitleTotal);
        }

        private void videoDownloadProgressChanged(long received, long total)
        {
            _videoReceived = received == 0 ? _videoReceived : received;
            _videoTotal = total;
            this.downloadProgressChanged(_videoReceived + _audioReceived + _subtitleReceived, _videoTotal + _audioTotal + _subtitleTotal);
        }
        #endregion

        #region subtitle methods
        /// <summary>
        /// Converts one .vtt to an .srt with the same base name using ffmpeg, where -y overwrites
        /// an existing file. The .srt is then renamed by replacing every "subtitle" in its full
        /// path with the media file's base name, so subtitle.en.srt becomes Clip.en.srt. The .vtt
        /// is deleted in every case through finally. The process sits in _subtitleProcess while it
        /// runs, so Cancel can kill it.
        /// </summary>
        private void convertSubtitleToSRTFormat(string subtitlePath)
        {
            string installDir = Utils.getInstallLocation();
            string targetDir = Path.GetFileNameWithoutExtension(subtitlePath) + ".srt";
            string targetPath = Path.Combine(Path.GetDirectoryName(subtitlePath), targetDir);
            try
            {
                using (Process proc = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = Path.Combine(installDir, "ffmpeg.exe"),
                        UseShellExecute = false,
                        RedirectStandardError = true,
                        RedirectStandardOutput = true,
                        CreateNoWindow = true,
                        WorkingDirectory = installDir
                    }
                })
                {
                    _subtitleProcess = proc;
                    // The file: prefix makes ffmpeg treat both quoted paths as local files, and
                    // -loglevel repeat+info keeps repeated lines at info level in the output fed
                    // to processLine.
                    _subtitleProcess.StartInfo.Arguments = String.Format(@" -y -loglevel ""repeat+info"" -i file:{0} -f srt file:{1}",
                        Helpers.quote(subtitlePath), Helpers.quote(targetPath));
                    _subtitleProcess.Start();
                    StringBuilder output = new StringBuilder();
                    TimeSpan duration = new TimeSpan();
                    _subtitleProcess.OutputDataReceived += (sender, e) =>
                    {
                        processLine(e.Data, ref duration);
                        output.AppendLine(e.Data);
                    };
                    _subtitleProcess.ErrorDataReceived += (sender, e) =>
                    {
                        processLine(e.Data, ref duration);
                        output.AppendLine(e.Data);
                    };
                    _subtitleProcess.BeginOutputReadLine();
                    _subtitleProcess.BeginErrorReadLine();
                    _subtitleProcess.WaitForExit();

                    var res = _subtitleProcess?.ExitCode;
                    _subtitleProcess = null;

                    Utils.moveFile(targetPath, targetPath.Replace("subtitle", Path.GetFileNameWithoutExtension(Info.targetFileName)));

                }
            }
            catch (Exception exc)
            {
                Logging.PTLog("Failed to start ffmpeg: {0}", exc.Message);
            }
            finally
            {
                FileUtils.safeDelete(subtitlePath);
            }
        }
        #endregion

        /// <summary>
        /// Builds an ffmpeg command from the container, convert option, quality and audio codec,
        /// runs it while feeding its output to processLine, and returns true only on exit code 0.
        /// On success TotalBytes becomes the merged file's size and the item is set Finished. With
        /// subtitles on, downloadVideoAudio sets Finished after moving the files instead. Start
        /// failures are logged and return false.
        /// </summary>
        private bool mergeVideoAndAudio(string videoPath, string audioPath = null)
        {
            bool res = false;
            string installDir = Utils.getInstallLocation();

            try
            {
                using (Process proc = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = Path.Combine(installDir, "ffmpeg.exe"),
                        UseShellExecute = false,
                        RedirectStandardError = true,
                        RedirectStandardOutput = true,
                        CreateNoWindow = true,
                        WorkingDirectory = installDir
                    }
                })
                {
                    _mergeProcess = proc;
                    // For webm sources, ConvertToMp4 re-encodes video to mpeg4 and audio to aac
                    // with loudness normalisation, from one input or two. Otherwise the video is
                    // copied and the audio encoded to vorbis, and below VideoQualityMax the target
                    // name is first switched to .mp4.
                    if (_vidExt == MediaGrabber.WEBM)
                    {
                        if (_convertOptions == ConvertOptions.ConvertToMp4)
                        {
                            if (audioPath == null)
                            {
                                _mergeProcess.StartInfo.Arguments = string.Format(
                                    @"-i {0} -y -c:v mpeg4 -c:a aac -filter:a loudnorm -sn -strict -2 {1}",
                                    Helpers.quote(videoPath),
                                    Helpers.quote(Info.targetPath));
                            }
                            else
                            {
                                _mergeProcess.StartInfo.Arguments = string.Format(@"-i {0} -y -i {1} -c:v mpeg4 -c:a aac -filter:a loudnorm -sn -strict -2 {2}",
                                    Helpers.quote(videoPath), Helpers.quote(audioPath), Helpers.quote(Info.targetPath));
                            }
                        }
                        else
                        {
                            if (_quality < VideoQuality.VideoQualityMax)
                            {
                                prepareTargetName(Path.GetDirectoryName(Info.targetPath), "." + MediaGrabber.MP4,
                                    false);
                            }

                            _mergeProcess.StartInfo.Arguments = string.Format(@"-i {0} -i {1} -y -c:v copy -c:a vorbis -sn -strict -2 {2}",
                                Helpers.quote(videoPath), Helpers.quote(audioPath), Helpers.quote(Info.targetPath));
                        }
                    }
                    // Default command for non-webm sources: video is copied and the audio codec
                    // comes from _audioCodec, which parseVideoInfo sets when an audio format was
                    // chosen. Below Max, opus or vorbis gives aac. An mp4 with opus at Max gives
                    // vorbis plus loudnorm, an mp4 with mp4a.40.2 at any quality gives copy, and
                    // anything else gives vorbis. -sn drops subtitle streams and -strict -2
                    // permits ffmpeg's experimental encoders.
                    if (String.IsNullOrEmpty(_mergeProcess.StartInfo.Arguments))
                    {
                        String arg = @"-y -i {0} -i {1} -c:v copy -c:a ";
                        String acodec = "vorbis";
                        var ac = _audioCodec.ToLower();
                        if (_quality < VideoQuality.VideoQualityMax && (ac == "opus" || ac == "vorbis"))
                        {
                            acodec = "aac";
                        }
                        else
                        {
                            if (_vidExt == MediaGrabber.MP4)
                            {
                                if (ac == "opus")
                                {
                                    acodec = "vorbis -filter:a loudnorm";
                                }
                                else
                                {
                                    if (ac.StartsWith("mp4a") || ac.StartsWith("m4a"))
                                    {
                                        acodec = "copy";
                                    }
                                }
                            }
                        }
                        arg += acodec;
                        arg += " -sn -strict -2 {2}";
                        _mergeProcess.StartInfo.Arguments = String.Format(arg,
                          Helpers.quote(videoPath), Helpers.quote(audioPath), Helpers.quote(Info.targetPath));
                    }
                    Logging.PTLogExt("Choosed ext: {0}, used arguments: {1}", _vidExt, _mergeProcess.StartInfo.Arguments);
                    _mergeProcess.Start();
                    StringBuilder output = new StringBuilder();
                    TimeSpan duration = new TimeSpan();
                    _mergeProcess.OutputDataReceived += (sender, e) =>
                    {
                        processLine(e.Data, ref duration);
                        output.AppendLine(e.Data);
                    };
                    _mergeProcess.ErrorDataReceived += (sender, e) =>
                    {
                        processLine(e.Data, ref duration);
                        output.AppendLine(e.Data);
                    };
                    _mergeProcess.BeginOutputReadLine();
                    _mergeProcess.BeginErrorReadLine();
                    _mergeProcess.WaitForExit();

                    res = _mergeProcess?.ExitCode == 0;
                    _mergeProcess = null;
                    // Releases the name reservation now that the file exists on disk, where
                    // File.Exists in prepareTargetName will find it.
                    lock (_usedFileNames)
                        _usedFileNames.Remove(Info.targetPath.ToLower());
                    if (res)
                    {
                        try
                        {
                            using (FileStream fs = File.OpenRead(Info.targetPath))
                            {
                                this.TotalBytes = fs.Length;
                                fs.Close();
                            }
                            if (!DownloadSubtitles)
                            {
                                setState(DownloadState.Finished);
                            }
                        }
                        catch { }
                    }
                    else
                    {
                        Logging.PTLog("Merging failed: {0}", output.ToString());
                    }
                }
            }
            catch (Exception exc)
            {
                Logging.PTLog("Failed to start ffmpeg: {0}", exc.Message);
            }
            _mergeProcess = null;
            return res;
        }

        /// <summary>
        /// Turns ffmpeg log lines into MergeInProgress events. A "Duration: 00:03:25.04, start..."
        /// line sets duration, keeping the largest value when several inputs report one. A later
        /// "frame=... size=  2048kB time=00:01:42.52 ..." line gives 2,097,152 bytes written and
        /// 100 * 102.52 / 205.04 = 50 percent. Null lines from closed pipes and malformed lines are
        /// ignored.
        /// </summary>
        private void processLine(String line, ref TimeSpan duration)
        {
            if (!String.IsNullOrEmpty(line))
            {
                Logging.PTLogExt(line);
                line = line.Trim();
                try
                {
                    if (line.StartsWith(@"Duration: "))
                    {
                        // The timestamp starts after the ten-character "Duration: " prefix and
                        // ends at the next comma.
                        int i = line.IndexOf(",", 10);
                        TimeSpan t = TimeSpan.Parse(line.Substring(10, i - 10));
                        if (t > duration)
                            duration = t;
                    }
                    else if (duration.TotalMilliseconds > 0 && line.StartsWith(@"frame="))
                    {
                        // Fallback size for a line without a parseable size field: the sum of the
                        // downloaded video and audio totals.
                        long size_writen = _videoTotal + _audioTotal;
                        int p = line.IndexOf(@"size=");
                        if (p > 0)
                        {
                            // The kb search ignores case, so ffmpeg's kB matches; it uses the
                            // first kb in the line.
                            int pt = line.IndexOf(@"kb", StringComparison.InvariantCultureIgnoreCase);
                            if (pt > 0)
                            {
                                string size_str = line.Substring(p + 5, pt - p - 5).Trim();
                                Int32 size = 0;
                                if (Int32.TryParse(size_str, out size))
                                {
                                    size_writen = size * 1024L;// 1kb = 1024b
                                }
                            }
                        }
                        p = line.IndexOf(@"time=");
                        if (p > 0)
                        {
                            int pt = line.IndexOf(' ', p + 5);
                            if (pt > 0)
                            {
                                var time = TimeSpan.Parse(line.Substring(p + 5, pt - p - 5));
                                double prog = 100 * time.TotalMilliseconds / duration.TotalMilliseconds;
                                if (MergeInProgress != null)
                                    MergeInProgress(this, Info, _uiItem, prog, size_writen);
                            }
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Stops both timers and signals parseWaiter on every call. Only an uncancelled run with no
        /// error is marked Finished and reported through DownloadCompleted.
        /// </summary>
        private void downloadCompleted(Exception ex = null)
        {
            this._throttleTimer.Stop();
            this._calcEstimatedTimer.Stop();
            _event.Set();
            if (_cancelled || ex != null)
            {
                return;
            }

            setState(DownloadState.Finished);
            if (DownloadCompleted != null)
            {
                DownloadCompleted(Info, _uiItem, this);
            }
        }

        private void downloadProgress()
        {
            if (DownloadInProgress != null)
            {
                DownloadInProgress(this.Info, this._uiItem);
            }
        }

        private void merger_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            this.downloadCompleted(null);
        }
        #endregion
        #endregion
        #region methods for video info retrieval

        /// <summary>
        /// Runs the info query and returns any state other than Analyzing from Helpers.getMediaInfo
        /// as it is; on Analyzing it expands a playlist or picks formats with parseVideoInfo. The
        /// URL and format fields are reset first, so a re-analysis can't reuse streams from an
        /// earlier parse. ex starts as a not-found message for callers to report. A thrown
        /// exception replaces it, queues the item for retry and returns AnalyzingFailed.
        /// </summary>
        public DownloadState getMediaInfo(out Exception ex, FormatOutput fmtChosen = FormatOutput.Original)
        {

            this._videoProtocol = this._audioProtocol = Formats.http;
            Info.thumbnailUrl = this._videoURL = this._audioURL = this._videoFmt = this._audioFmt = null;
            ex = new Exception(IsVideo ? Strings.videoNotFound : Strings.audioNotFound);
            _vidExt = "";
            try
            {
                IDictionary<string, object> json;
                var downloadState = Helpers.getMediaInfo(ref _infoProcess, Info.url, !Info.isItemInPlaylist, false, out json);
                if (downloadState != DownloadState.Analyzing)
                {
                    return downloadState;
                }
                Info.info = json;
                if (!Info.isItemInPlaylist)
                {
                    // Only a top-level item is checked for a playlist, and a playlist without
                    // entries falls through to be parsed as a single item.
                    if ("playlist".Equals(Helpers.getString(json, "_type"), StringComparison.InvariantCultureIgnoreCase))
                    {
                        Info.url = Helpers.getString(json, "webpage_url");
                        if (parsePlaylistInfo())
                        {
                            return DownloadState.Analyzed;
                        }
                    }
                    Logging.PTLogExt("+++ getVideoInfo {0}\r\n{1}", Info.title, Info.url);
                }
                return parseVideoInfo(Info.info, Helpers.getFormatTypeStr(fmtChosen));
            }
            catch (Exception _ex)
            {
                ex = _ex;
                PendingDLScheduler.instance.PendingDownloads.Add(Helpers.getDownloadFile(this.Info, this.targetPath));
                setState(DownloadState.AnalyzingFailed);
                return DownloadState.AnalyzingFailed;
            }
        }
        /// <summary>
        /// Fills Info.items with one child MediaInfo per entry that has a usable URL, skipping
        /// nested playlist entries. It also reserves a folder named after the playlist title. It
        /// returns false only when there is no entries array, after marking the item parsed.
        /// </summary>
        private bool parsePlaylistInfo()
        {
            Info.title = Helpers.getString(Info.info, "title");
            object[] items = Info.info["entries"] as object[];
            if (items == null)
            {
                Info.isParsed = true;
                return false;
            }
            // An empty extension makes prepareTargetName treat the title as a folder name, adding
            // (1), (2)... until no such directory exists, and reserving the result.
            prepareTargetName(_downloadPath, "");
            Info.items = new List<MediaInfo>();
            Uri uri = new Uri(this.Info.url);
            NameValueCollection query = HttpUtility.ParseQueryString(uri.Query);
            foreach (object iobj in items)
            {
                IDictionary<string, object> item = iobj as IDictionary<string, object>;
                if (item != null)
                {
                    if (item != null && !"YoutubePlayList".Equals(Helpers.getString(item, "ie_key"), StringComparison.InvariantCultureIgnoreCase))
                    {
                        MediaInfo m_info = new MediaInfo()
                        {
                            parent = this.Info
                        };
                        // An entry's url is used as it is when it parses as an absolute Uri;
                        // otherwise prepareVideoUrl treats it as an id and combines it with the
                        // playlist page URL.
                        string url = Helpers.getString(item, "url");
                        if (url != null)
                        {
                            try
                            {
                                new Uri(url);
                                m_info.url = url;
                            }
                            catch
                            {
                            }
                        }
                        if (m_info.url == null)
                        {
                            prepareVideoUrl(uri, query, m_info, Helpers.getString(item, "url"));
                        }
                        if (m_info.url != null)
                        {
                            Info.items.Add(m_info);
                        }
                        Logging.PTLogExt("+++ list item {0}", m_info.url);
                    }
                }
            }
            return true;
        }

        private void prepareVideoUrl(Uri baseUri, NameValueCollection args, MediaInfo item, string id)
        {
            if (String.IsNullOrEmpty(id))
            {
                return;
            }
            args["v"] = id;
            string args_str = null;
            foreach (string key in args.Keys)
            {
                if (args_str == null)
                {
                    args_str = "?";
                }
                else
                {
                    args_str += "&";
                }
                args_str += key + "=" + args[key];
            }
            item.url = String.Format(@"{0}://{1}{2}{3}", baseUri.Scheme, baseUri.Host, baseUri.AbsolutePath, args_str);
        }

        /// <summary>
        /// Fallback when no format was chosen: takes the top-level url for the stream type this
        /// grabber downloads and adds its content size to fullSize.
        /// </summary>
        private void extractUrlAndSizeFromJson(IDictionary<string, object> json)
        {
            if (IsVideo)
            {
                _videoURL = (String)json["url"];
                Info.fullSize += Helpers.contentSize(_videoURL);
            }
            else
            {
                _audioURL = (String)json["url"];
                Info.fullSize += Helpers.contentSize(_audioURL);
            }
        }

        /// <summary>
        /// Chooses streams from the format JSON. Audio items use findMatchingAudioFormats, video
        /// items use findBestFormats, and the top-level url is used when neither yields a format.
        /// From the chosen formats it records extension, protocol, codec, URL, format id, size and
        /// chunk size, then derives the target extension and reserves a name. It returns
        /// AnalyzingFailed when no URL, title or extension was found.
        /// </summary>
        public DownloadState parseVideoInfo(IDictionary<string, object> json, string fmtChosen = null)
        {
            _vidExt = Helpers.getString(json, "ext").ToLower();
            Info.duration = TimeSpan.FromSeconds(Helpers.getInt(json, "duration"));

            Info.fullSize = 0;
            Info.language = Helpers.getString(json, "language");
            // An empty language becomes null, so formats without a language don't earn the +5
            // language bonus in the scorers.
            if (Info.language == "")
            {
                Info.language = null;
            }
            try
            {
                IDictionary<string, object> videoFormat = null;
                IDictionary<string, object> audioFormat = null;
                if (json.ContainsKey("formats"))
                {
                    IList<object> formats = (IList<object>)json["formats"];

                    if (!IsVideo)
                    {
                        findMatchingAudioFormats(formats, out audioFormat, fmtChosen);
                    }
                    else
                    {
                        findBestFormats(_quality, formats, out videoFormat, out audioFormat);
                    }
                    if (videoFormat == null && audioFormat == null)
                    {
                        extractUrlAndSizeFromJson(json);
                    }
                }
                else
                {
                    extractUrlAndSizeFromJson(json);
                }

                if (videoFormat != null)
                {
                    _vidExt = Helpers.getString(videoFormat, "ext").ToLower();
                    Enum.TryParse(Helpers.getString(videoFormat, "protocol"), out _videoProtocol);
                    _videoCodec = Helpers.getString(videoFormat, "vcodec");
                    _videoURL = Helpers.getString(videoFormat, "url");
                    // Sizes are counted only for direct http(s) streams: filesize from the JSON,
                    // or Helpers.contentSize of the URL when filesize is 0. Segmented streams add
                    // nothing to fullSize.
                    if (_videoProtocol == Formats.http || _videoProtocol == Formats.https)
                    {
                        int filesize = Helpers.getInt(videoFormat, "filesize");
                        if (filesize == 0)
                        {
                            Info.fullSize += Helpers.contentSize(_videoURL);
                        }
                        else
                        {
                            Info.fullSize += filesize;
                        }
                    }
                    _videoFmt = Helpers.getString(videoFormat, "format_id");
                    if (videoFormat.ContainsKey("downloader_options"))
                    {
                        var downlaoder_options = videoFormat["downloader_options"] as IDictionary<string, object>;
                        // This unboxing cast needs the stored value to be a boxed int. A failure
                        // while reading it throws into the catch at the end, which replaces
                        // _videoURL with the page URL.
                        _chunkSize = (int)downlaoder_options["http_chunk_size"];
                    }
                }
                if (audioFormat != null)
                {
                    // _audioExt is kept when it is already set, so a value from an earlier parse
                    // survives a re-analysis.
                    if (string.IsNullOrEmpty(_audioExt))
                    {
                        _audioExt = Helpers.getString(audioFormat, "ext").ToLower();
                    }
                    Enum.TryParse(Helpers.getString(audioFormat, "protocol"), out _audioProtocol);
                    _audioCodec = Helpers.getString(audioFormat, "acodec");
                    _audioURL = Helpers.getString(audioFormat, "url");
                    if (_audioProtocol == Formats.http || _audioProtocol == Formats.https)
                    {
                        int filesize = Helpers.getInt(audioFormat, "filesize");
                        if (filesize == 0)
                        {
                            Info.fullSize += Helpers.contentSize(_audioURL);
                        }
                        else
                        {
                            Info.fullSize += filesize;
                        }
                    }
                    _audioFmt = Helpers.getString(audioFormat, "format_id");
                    if (audioFormat.ContainsKey("downloader_options"))
                    {
                        var downlaoder_options = audioFormat["downloader_options"] as IDictionary<string, object>;
                        _chunkSize = (int)downlaoder_options["http_chunk_size"];
                    }
                }
            }
            catch
            {
                _videoURL = Helpers.getString(json, "webpage_url");
            }
            Info.title = Helpers.getString(json, "title");
            Info.thumbnailUrl = Helpers.getString(json, "thumbnail");
            if (string.IsNullOrEmpty(_videoURL) && string.IsNullOrEmpty(_audioURL))
            {
                return DownloadState.AnalyzingFailed;
            }
            if (string.IsNullOrEmpty(Info.title) || string.IsNullOrEmpty(_vidExt))
            {
                return DownloadState.AnalyzingFailed;
            }
            // A video item gets .mp4, except that webm is kept when the convert option is neither
            // ConvertToMp4 nor Mp4InLowerQuality. An audio item with _audioExt "m4a" gets .m4a. An
            // empty audio extension gives "." and becomes .m4a when a video URL exists, otherwise
            // .mp3.
            string targetExt = "." + (IsVideo ? _vidExt : _audioExt);
            if (_videoURL != null)
            {
                if (IsVideo)
                {
                    if (_vidExt != MediaGrabber.WEBM || _convertOptions == ConvertOptions.ConvertToMp4 || _convertOptions == ConvertOptions.Mp4InLowerQuality)
                    {
                        targetExt = ".mp4";
                    }
                }
                else if (targetExt == ".")
                {
                    targetExt = ".m4a";
                }
            }
            if (targetExt == ".")
            {
                targetExt = ".mp3";
            }
            // Info.IsPartial keeps the plain name for a resumed download instead of reserving a
            // new one.
            prepareTargetName(_downloadPath, targetExt, Info.IsPartial);
            return DownloadState.Analyzed;
        }

        /// <summary>
        /// Builds targetFileName from the title with invalid file-name characters removed, so A/B:C
        /// becomes ABC plus fileExt. A partial resume keeps that plain name. With an extension and
        /// an unparsed item, " (n)" suffixes are tried until the path is free on disk, no folder
        /// with that base name exists (single items only) and no other grabber has reserved it; the
        /// result is then reserved. An empty extension names a playlist folder instead.
        /// </summary>
        internal void prepareTargetName(string downloadPath, string fileExt, bool isPartial = false)
        {
            string name = Info.title ?? "";
            char[] invalid = Path.GetInvalidFileNameChars();
            Info.targetFileName = String.Join("", name.Split(invalid)) + fileExt;
            Info.targetPath = Path.Combine(downloadPath, Info.targetFileName);
            if (isPartial)
            {
                return;
            }
            string targetFile = Path.GetFileNameWithoutExtension(Info.targetFileName);
            if (!String.IsNullOrEmpty(fileExt))
            {
                // Names are made unique only before a successful parse; later calls for a parsed
                // item keep the computed name.
                if (!Info.isParsed)
                {
                    string path = Path.Combine(downloadPath, targetFile);
                    int counter = 1;
                    lock (_usedFileNames)
                    {
                        // Example: if Song.mp3 exists, Song (1).mp3 is tried next, then Song
                        // (2).mp3, and so on. The reserved list is compared through ToLower, so
                        // case differences don't produce a second reservation.
                        while (File.Exists(Info.targetPath) || !Info.isItemInPlaylist && Directory.Exists(path) || _usedFileNames.Contains(Info.targetPath.ToLower()))
                        {
                            String newName = String.Format("{0} ({1}){2}", targetFile, counter, fileExt);
                            Info.targetPath = Path.Combine(downloadPath, newName);
                            path = Path.Combine(downloadPath, Path.GetFileNameWithoutExtension(Info.targetPath));
                            counter++;
                        }
                        Info.targetFileName = Path.GetFileName(Info.targetPath);
                        _usedFileNames.Add(Info.targetPath.ToLower());
                    }
                }
            }
            else
            {
                // Folder branch for playlists: only existing directories are checked, and the
                // chosen path is reserved so that updateItemsProperties can release it when the
                // playlist finishes.
                int counter = 1;
                while (Directory.Exists(Info.targetPath))
                {
                    String newName = String.Format("{0} ({1})", targetFile, counter);
                    Info.targetPath = Path.Combine(downloadPath, newName);
                    counter++;
                }
                Info.targetFileName = Path.GetFileName(Info.targetPath);
                lock (_usedFileNames)
                    _usedFileNames.Add(Info.targetPath.ToLower());
            }
        }

        /// <summary>
        /// Picks the highest-scoring format that carries audio and uses a known protocol. A format
        /// whose ext equals frmtChosen scores 2,000,000 + abr; any other scores abr, plus 1,020,000
        /// for m4a or 100,000 for mp4. With frmtChosen mp3: mp3 at 128 scores 2,000,128, m4a at 160
        /// scores 1,020,160, and webm at 160 scores 160. A matching language adds 5, ties keep the
        /// earlier format, and a score of 0 is never picked.
        /// </summary>
        public void findMatchingAudioFormats(IList<object> formats, out IDictionary<string, object> audioFormat, string frmtChosen)
        {
            int rate = 0;
            audioFormat = null;
            foreach (var fobj in formats)
            {
                var format = fobj as IDictionary<string, object>;
                if (format != null)
                {
                    string acodec = Helpers.getString(format, "acodec");
                    // skip video only format
                    if (acodec == "none")
                    {
                        continue;
                    }
                    string proto = Helpers.getString(format, "protocol").ToLower();
                    if (!Enum.GetNames(typeof(Formats)).Contains(proto))
                    {
                        continue;
                    }
                    int currentRate = 0;
                    String ext = Helpers.getString(format, "ext");
                    var _abr = Helpers.getInt(format, "abr");
                    if (frmtChosen != null && String.Equals(ext, frmtChosen, StringComparison.OrdinalIgnoreCase))
                    {
                        currentRate += 2000000;
                        currentRate += _abr;
                    }
                    else
                    {
                        currentRate += _abr;
                        if (ext == MediaGrabber.M4A)
                        {
                            currentRate += 1020000; // give m4a higher priority than mp3
                        }
                        if (ext == MediaGrabber.MP4)
                        {
                            currentRate += 100000; // give mp4 higher priority than webm
                        }
                    }
                    if (Info.language != null && Info.language == Helpers.getString(format, "language"))
                    {
                        currentRate += 5;
                    }
                    if (rate < currentRate)
                    {
                        audioFormat = format;
                        rate = currentRate;
                        _audio_bitrate = _abr;
                    }
                }
            }
        }

        /// <summary>
        /// Scores every usable format and keeps the best one with video and the best audio-only
        /// one. Score = container base (mp4 1,000,100; webm 1,000,000, plus 200 at VideoQualityMax;
        /// m4a 100,000), minus 100 per pixel above the wanted height or 1000 per pixel below it,
        /// plus fps, abr and 5 for a matching language. AV1 streams are skipped, and so is webm
        /// under ConvertToMp4.
        /// </summary>
        private void findBestFormats(VideoQuality qual, IList<object> formats, out IDictionary<string, object> videoFormat, out IDictionary<string, object> audioFormat,
            bool secondAttempt = false)
        {
            videoFormat = null;
            audioFormat = null;
            IDictionary<string, object> audioFormatCand = null;
            // The integer value of the quality enum is compared directly with each format's
            // height.
            int wantedHeight = (int)qual;
            int videoRate = int.MinValue;
            int audioRate = int.MinValue;
            foreach (var fobj in formats)
            {
                var format = fobj as IDictionary<string, object>;
                if (format != null)
                {
                    logFormat("+++ Found format:", format);
                    string proto = Helpers.getString(format, "protocol").ToLower();
                    if (!Enum.GetNames(typeof(Formats)).Contains(proto))
                    {
                        continue;
                    }
                    string ext = Helpers.getString(format, "ext");
                    string acodec = Helpers.getString(format, "acodec");
                    string vcodec = Helpers.getString(format, "vcodec");
                    // skip AV1 codec, since it is not supported by ffmpeg
                    if (!String.IsNullOrEmpty(vcodec) && (vcodec.StartsWith("AV01", StringComparison.InvariantCultureIgnoreCase)
                        || vcodec.StartsWith("AV1", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        continue;
                    }
                    // For video items, only formats with neither a video nor an audio codec are
                    // dropped; audio-only formats stay in to compete for audioFormat.
                    if (IsVideo && (String.IsNullOrEmpty(vcodec) || vcodec == "none") && (String.IsNullOrEmpty(acodec) || acodec == "none"))
                    {
                        // skip incomplete formats
                        continue;
                    }

                    int height = Helpers.getInt(format, "height");
                    int abr = Helpers.getInt(format, "abr");

                    int fps = Helpers.getInt(format, "fps");
                    ext = ext.ToLower();
                    int currentRate = 0;

                    // Under ConvertToMp4, webm is not a candidate at all. Otherwise it ranks 100
                    // below mp4, except at VideoQualityMax, where the extra 200 puts it 100 above.
                    if (ext == MediaGrabber.WEBM)
                    {
                        if (_convertOptions == ConvertOptions.ConvertToMp4)
                        {
                            Logging.PTLogExt("Setting is Mp4LowerQuality, skipping...");
                            continue;
                        }
                        else
                        {
                            currentRate += 1000000;
                            // If quality = Max, then prefer webm
                            if (_quality == VideoQuality.VideoQualityMax)
                            {
                                currentRate += 200;
                            }
                        }
                    }
                    else if (ext == MediaGrabber.MP4)
                    {
                        currentRate += 1000100;
                    }
                    else if (ext == MediaGrabber.M4A)
                    {
                        currentRate += 100000;
                    }
                    // Example with 720 wanted: mp4 1080p30 scores 1,000,100 - 36,000 + 30 =
                    // 964,130, while mp4 480p30 scores 1,000,100 - 240,000 + 30 = 760,130. The
                    // heavier penalty for falling short makes a larger height win over a smaller
                    // one at the same distance.
                    if (height > wantedHeight)
                    {
                        currentRate -= (height - wantedHeight) * 100;
                    }
                    else
                    {
                        currentRate -= (wantedHeight - height) * 1000;
                    }
                    if (Info.language != null && Info.language == Helpers.getString(format, "language"))
                    {
                        currentRate += 5;
                    }
                    currentRate += fps;
                    currentRate += abr;
                    // Any vcodec other than none, including an empty one, makes the format compete
                    // for videoFormat, combined audio-video formats included; the rest compete for
                    // audioFormat.
                    if (!String.Equals(vcodec, "none", StringComparison.OrdinalIgnoreCase))
                    {
                        if (currentRate > videoRate)
                        {
                            videoRate = currentRate;
                            videoFormat = format;
                        }
                    }
                    else if (!String.Equals(acodec, "none", StringComparison.OrdinalIgnoreCase))
                    {
                        if (currentRate > audioRate)
                        {
                            audioRate = currentRate;
                            audioFormat = format;
                            // Below VideoQualityMax, an audio format that becomes the new best and
                            // isn't opus or vorbis is remembered. After the scan it replaces the
                            // overall best audio, so an opus or vorbis stream that led afterwards
                            // still loses. If no such format ever led, the best audio stays as
                            // scored.
                            if (qual < VideoQuality.VideoQualityMax &&
                                (String.Compare(acodec, "opus", true) != 0) &&
                                (String.Compare(acodec, "vorbis", true) != 0))
                            {
                                audioFormatCand = format;
                            }
                        }
                    }
                }
            }
            if (qual < VideoQuality.VideoQualityMax)
            {
                if (audioFormatCand != null)
                {
                    audioFormat = audioFormatCand;
                }
            }
            // When no video format was found under ConvertToMp4, the scan runs once more with
            // secondAttempt set, which stops further recursion, and the inner call's result
            // stands.
            if (videoFormat == null && _convertOptions == ConvertOptions.ConvertToMp4 && !secondAttempt)
            {
                findBestFormats(qual, formats, out videoFormat, out audioFormat, true);
                return;
            }
            this.logFormat("Choosen video format:", videoFormat);
            Logging.PTLogExt("\tRating: {0}", videoRate);
            this.logFormat("Choosen audio format:", audioFormat);
            Logging.PTLogExt("\tRating: {0}", audioRate);
            // A video format that already has an audio codec makes the separate audio unnecessary.
            // audioFormat is dropped, _audioURL stays null, and downloadVideoAudio takes its
            // single-stream path.
            if (audioFormat != null && videoFormat != null)
            {
                if (!String.IsNullOrEmpty(Helpers.getString(videoFormat, "acodec")) &&
                    !String.Equals(Helpers.getString(videoFormat, "acodec"), "none", StringComparison.OrdinalIgnoreCase))
                {
                    // skip audio format
                    audioFormat = null;
                }
            }
        }

        private void logFormat(string prefix, IDictionary<string, object> format)
        {
            if (format != null)
            {
                Logging.PTLogExt(prefix);
                foreach (var kv in format)
                {
                    Logging.PTLogExt("\t{0}: {1}", kv.Key, kv.Value);
                }
            }
        }

        /// <summary>
        /// Turns a RequestCanceled WebException into an UnknownError WebException wrapping it when
        /// either downloader reports a hung network, so startDownloader handles it as a connection
        /// failure rather than a cancel. Any other exception comes back unchanged.
        /// </summary>
        private Exception processException(Exception ex, IDownloader videoDownloader, IDownloader audioDownloader)
        {
            Exception exception = ex;
            if (ex is WebException webEx && webEx.Status == WebExceptionStatus.RequestCanceled)
            {
                if ((videoDownloader != null && videoDownloader.isNetworkHungs()) || (audioDownloader != null && audioDownloader.isNetworkHungs()))
                {
                    exception = new System.Net.WebException("", ex, WebExceptionStatus.UnknownError, null);
                }
            }
            return exception;
        }
        #endregion
        /// <summary>
        /// Stops the grabber's work. The flag is set first so that downloadCompleted and the merge
        /// step see the cancel. Both stream downloaders are cancelled and their cancellation
        /// completed, and the handlers are detached so late callbacks can't touch the counters.
        /// Running ffmpeg processes are killed, playlist children with a grabber are cancelled
        /// recursively, and parseWaiter is signalled to release a waiting parent.
        /// </summary>
        public void Cancel()
        {
            _cancelled = true;
            _videoDownloader?.CancelAsync();
            _audioDownloader?.CancelAsync();

            _videoDownloader?.CompleteCancellation();
            _audioDownloader?.CompleteCancellation();
            if (_audioDownloader != null)
            {
                _audioDownloader.DownloadProgressChanged -= audioDownloadProgressChanged;

                _audioDownloader.OnIncompleteDownload -= _audiovideoDownloader_OnIncompleteDownload;
            }
            if (_videoDownloader != null)
            {
                _videoDownloader.DownloadProgressChanged -= videoDownloadProgressChanged;

                _videoDownloader.OnIncompleteDownload -= _audiovideoDownloader_OnIncompleteDownload;
            }
            if (_subtitleDownloader != null)
            {
                _subtitleDownloader.DownloadProgressChanged -= _subtitleDownloader_DownloadProgressChanged;
            }
            cancelAllRunningProcesses();

            if (Info.items != null)
            {
                foreach (var info in Info.items)
                {
                    if (info.grabber != null)
                    {
                        info.grabber.Cancel();
                    }
                }
            }
            this._event.Set();
        }

        // showing current progress
        private void timerTick(object sender, EventArgs e)
        {
            // Stopping first makes the timer one-shot: downloadProgressChanged restarts it on the
            // next report, so DownloadInProgress fires at most once per 300 ms.
            _throttleTimer.Stop();

            downloadProgress();
        }

        /// <summary>
        /// Stores the combined counters and arms the timers; UI events come only from the timer
        /// ticks. For items in a playlist the estimate timer isn't started here, because
        /// updateItemsProperties starts the parent's timer instead. Timer errors are only logged.
        /// </summary>
        private void downloadProgressChanged(long bytesReceived, long totalBytes)
        {
            this.TotalBytes = totalBytes;
            this.BytesReceived = bytesReceived;
            try
            {
                if (!_throttleTimer.IsEnabled)
                {
                    _throttleTimer.Start();
                }

                if (!_calcEstimatedTimer.IsEnabled && !Info.isItemInPlaylist)
                {
                    _calcEstimatedTimer.Start();
                }
            }
            catch (Exception ex)
            {
                Logging.PTLog("Error on string throttle timer: {0}", ex);
            }
        }

        /// <summary>
        /// Renders the thumbnail into a cached bitmap, 64x36 for video and 36x36 for audio,
        /// letterboxed on black. Example: a 480x360 image for video gives scales of 64/480 and
        /// 36/360 = 0.1. The smaller one wins, so the image is drawn at 48x36, 8 pixels from the
        /// left. Playlists delegate to preparePlaylistThumbnail, and a missing or unreadable image
        /// gives null.
        /// </summary>
        public ImageSource prepareThumbnail()
        {
            int width = this.IsVideo ? 64 : 36;
            int height = 36;
            if (Info.isPlaylist)
            {
                return preparePlaylistThumbnail();
            }
            if (String.IsNullOrEmpty(getThumbnailPath()))
            {
                return null;
            }

            if (Info.thumbnail != null)
            {
                return Info.thumbnail;
            }

            try
            {
                var bitmap = new BitmapImage(new Uri(Info.thumbnailFile));
                double imgWidth = bitmap.Width;
                double imgHeight = bitmap.Height;

                double scale_x = width / imgWidth;
                double scale_y = height / imgHeight;

                //Resizing based on scale factor
                double scale = Math.Min(scale_x, scale_y);
                imgWidth = imgWidth * scale;
                imgHeight = imgHeight * scale;

                DrawingVisual dv = new DrawingVisual();
                using (DrawingContext dc = dv.RenderOpen())
                {
                    dc.DrawRectangle(Brushes.Black, null, new Rect(0, 0, width, height));
                    Rect thumbnailRect = new Rect((width - imgWidth) / 2, (height - imgHeight) / 2, imgWidth, imgHeight); //in thumbnail size
                    dc.DrawImage(bitmap, thumbnailRect);
                }

                // Rendered at 96 dpi, so one drawing unit maps to one pixel of the bitmap.
                RenderTargetBitmap rtb = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
                rtb.Render(dv);

                Info.thumbnail = rtb;
                Info.thumbnailImgCount = 1;

                return Info.thumbnail;
            }

            catch (Exception ex)
            {
                Logging.PTLog("Can't read image for thumbnail: {0}", ex);
                return null;
            }
        }

        /// <summary>
        /// Stacks up to three child thumbnails, each 50x28 with a white 1-pixel frame, into a 64x36
        /// image, and also writes that image as a PNG to thumbnailFile. The cached image is
        /// returned once it already holds three images, or as many as the playlist has items. With
        /// fewer than two usable children it returns null.
        /// </summary>
        private ImageSource preparePlaylistThumbnail()
        {
            if (Info.thumbnailImgCount > 2 || Info.thumbnailImgCount >= Info.items.Count)
            {
                return Info.thumbnail;
            }
            ImageSource[] thumbs = new ImageSource[3];
            int thumb_count = 0;
            // Calls each child's prepareThumbnail, which may download its image, until three have
            // succeeded.
            for (int i = 0; i < Info.items.Count && thumb_count < 3; ++i)
            {
                if (Info.items[i].grabber != null && Info.items[i].grabber.prepareThumbnail() != null)
                {
                    thumbs[thumb_count] = Info.items[i].thumbnail;
                    ++thumb_count;
                }
            }
            if (thumb_count < 2)
            {
                return null;
            }
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                int xOffset = 14;
                int yOffset = 0;
                var pen = new Pen(Brushes.White, 1);
                Info.thumbnailImgCount = 0;
                // Drawn from the last thumbnail back to the first, so the first ends up on top.
                // Offsets step by 14/(n-1) across and 8/(n-1) down: three thumbnails land at
                // (14,0), (7,4) and (0,8), two at (14,0) and (0,8). thumb_count is at least 2
                // here, so the divisor is never zero.
                for (int i = thumb_count - 1; i >= 0; --i)
                {
                    var rect = new Rect(xOffset, yOffset, 50, 28);
                    drawingContext.DrawImage(thumbs[i], rect);
                    drawingContext.DrawRectangle(Brushes.Transparent, pen, rect);
                    Info.thumbnailImgCount++;
                    xOffset -= 14 / (thumb_count - 1);
                    yOffset += 8 / (thumb_count - 1);
                }
            }

            int thumbWidth = (int)preferedThumbWidth;
            int thumbHeight = (int)preferedThumbHeight;
            RenderTargetBitmap rtb = new RenderTargetBitmap(thumbWidth, thumbHeight, 96, 96, PixelFormats.Pbgra32);
            rtb.Render(drawingVisual);
            Info.thumbnail = rtb;
            if (String.IsNullOrEmpty(Info.thumbnailFile))
            {
                Info.thumbnailFile = Path.GetTempFileName();
            }
            // save to file to reduse memmory usage.
            try
            {
                // Any failure while writing the PNG is ignored, and the rendered image is returned
                // either way.
                drawingVisual = new DrawingVisual();
                using (DrawingContext dc = drawingVisual.RenderOpen())
                {
                    var thumbnailRect = new Rect((thumbWidth - rtb.Width) / 2, (thumbWidth - rtb.Height) / 2, rtb.Width, rtb.Height);
                    dc.DrawImage(rtb, thumbnailRect);
                }
                RenderTargetBitmap rtb2 = new RenderTargetBitmap(thumbWidth, thumbWidth, 96, 96, PixelFormats.Pbgra32);
                rtb2.Render(drawingVisual);
                PngBitmapEncoder png = new PngBitmapEncoder();
                png.Frames.Add(BitmapFrame.Create(rtb2));
                using (Stream stream = System.IO.File.Create(Info.thumbnailFile))
                {
                    png.Save(stream);
                }
            }
            catch { }

            return Info.thumbnail;
        }

        /// <summary>
        /// Creates the playlist folder and drops children that failed analysis, connection or
        /// download, or were cancelled. The remaining children start on a new thread through
        /// downloadPlaylistAsync, but only when a UI item is attached and the playlist isn't
        /// already Finished. Each item in Info.items is expected to have a grabber, because its
        /// State is read directly.
        /// </summary>
        private void downloadPlaylist(VideoQuality quality, ConvertOptions convertOptions, FormatOutput soundFormat)
        {
            setState(DownloadState.Analyzed);
            try
            {
                Directory.CreateDirectory(Info.targetPath);
            }
            catch { }
            List<MediaGrabber> grabbers = new List<MediaGrabber>();
            if (Info.items != null)
            {
                // The index advances only when an item is kept, so RemoveAt doesn't skip the item
                // that slides into the removed slot.
                for (int i = 0; i < Info.items.Count;)
                {
                    MediaGrabber grabber = Info.items[i].grabber;
                    DownloadState st = grabber.State;
                    if (st == DownloadState.AnalyzingFailed || st == DownloadState.ConnectionFailed || st == DownloadState.Cancelled || st == DownloadState.DownloadFailed)
                    {
                        Info.items.RemoveAt(i);
                        continue;
                    }
                    grabbers.Add(grabber);
                    ++i;
                }
            }
            if (this.DownloadPlaylistStarted != null)
            {
                this.DownloadPlaylistStarted(this._uiItem);
            }

            if (this._uiItem != null && State != DownloadState.Finished)
            {
                this.setState(DownloadState.Downloading);
                updateItemsProperties();
                // Runs on its own thread so the mainLoop thread can return. Info.targetPath is the
                // playlist folder and becomes each child's download path.
                Thread t = new Thread(new ThreadStart(() => { this.downloadPlaylistAsync(grabbers, quality, convertOptions, Info.targetPath, soundFormat); }));
                t.Start();
            }
        }

        /// <summary>
        /// Starts children in order while keeping at most five parse waits open. At five, WaitAny
        /// blocks until a child signals parseWaiter, which first happens when its analysis ends.
        /// The limit therefore bounds children still being analysed, not children still
        /// downloading. Children already Finished are skipped. Once the queue is empty it waits for
        /// one more signal, then logs ACTION_ADD_PLAYLIST with the number of children queued at the
        /// start.
        /// </summary>
        private void downloadPlaylistAsync(List<MediaGrabber> grabbers, VideoQuality qual, ConvertOptions conv, string path, FormatOutput soundFormat)
        {
            try
            {
                List<WaitHandle> wait = new List<WaitHandle>();
                int count_finished = grabbers.Count;
                while (grabbers.Count > 0 && !this._cancelled)
                {
                    if (wait.Count >= 5)
                    {
                        // WaitAny returns the index of a signalled handle and, since the events
                        // are auto-reset, consumes that signal. The index matches the list, so the
                        // freed slot is removed.
                        int index = WaitHandle.WaitAny(wait.ToArray());
                        wait.RemoveAt(index);
                    }
                    if (!this._cancelled && grabbers.Count > 0)
                    {
                        MediaGrabber grabber = grabbers[0];
                        grabbers.RemoveAt(0);
                        if (grabber.State != DownloadState.Finished)
                        {
                            grabber.start(path, qual, conv, soundFormat);
                            wait.Add(grabber.parseWaiter);
                        }
                    }
                }
                if (!this._cancelled)
                {
                    if (wait.Count > 0)
                    {
                        int index = WaitHandle.WaitAny(wait.ToArray());
                        wait.RemoveAt(index);
                    }

                    CEP.log(ACTION_ADD_PLAYLIST, new CEPDictionary() { { ACTION_SONG_COUNT, count_finished } }, null);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception exc)
            {
                Logging.PTLog("Error downloading playlist: {0}", exc);
            }
        }

        /// <summary>
        /// Aggregates the children's progress into this playlist grabber. Children in an active or
        /// finished state count as analysed; each contributes its real TotalBytes or, while that is
        /// 0, the fullSize estimate from parsing. This method only ever raises the playlist totals.
        /// Once every remaining child is finished, the folder reservation is released and the
        /// playlist completes, or fails when no children are left.
        /// </summary>
        internal void updateItemsProperties()
        {
            if (!Info.isParsed)
            {
                return;
            }
            long totalFiles = 0;
            long filesReceived = 0;
            Info.analizedCount = 0;
            Info.finishedCount = 0;
            if (Info.items != null)
            {
                for (int i = 0; i < Info.items.Count; ++i)
                {
                    // Children detached from a parent or cancelled are left out of both the counts
                    // and the totals.
                    if (Info.items[i].parent != null && !Info.items[i].grabber._cancelled)
                    {
                        MediaGrabber grabber = Info.items[i].grabber;
                        switch (grabber.State)
                        {
                            case DownloadState.Analyzed:
                            case DownloadState.Downloading:
                            case DownloadState.DownloadFinished:
                            case DownloadState.Merging:
                            case DownloadState.Finished:
                            case DownloadState.Pending:
                                {
                                    if (grabber.State == DownloadState.Finished)
                                    {
                                        Info.finishedCount++;
                                    }
                                    if (grabber.TotalBytes == 0)
                                    {
                                        totalFiles += grabber.Info.fullSize;
                                    }
                                    else
                                    {
                                        totalFiles += grabber.TotalBytes;
                                    }
                                    filesReceived += grabber.BytesReceived;
                                    Info.analizedCount++;
                                    break;
                                }
                        }
                    }
                }
                if (totalFiles > TotalBytes)
                {
                    TotalBytes = totalFiles;
                }
                if (filesReceived > BytesReceived)
                {
                    BytesReceived = filesReceived;
                }
                // The estimate timer starts only after every child has been counted as analysed,
                // so the remaining-bytes figure it divides covers the whole playlist.
                if (Info.analizedCount == Info.items.Count && !this._calcEstimatedTimer.IsEnabled)
                {
                    this._calcEstimatedTimer.Start();
                }
                if (this.ItemPropertiesUpdated != null)
                {
                    ItemPropertiesUpdated(_uiItem);
                }
                if (Info.finishedCount == Info.items.Count)
                {
                    lock (_usedFileNames)
                        _usedFileNames.Remove(Info.targetPath.ToLower());
                    if (Info.items.Count == 0)
                    {
                        if (State != DownloadState.DownloadFailed && !_cancelled)
                        {
                            this.setState(DownloadState.DownloadFailed);
                            downloadFailed(new Exception(Strings.downloadFailed));
                        }
                    }
                    else
                    {
                        if (State != DownloadState.Finished)
                        {
                            downloadCompleted();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the playlist's aggregate after a child state change. An Analyzed state also
        /// raises DownloadAnalysed while the composite thumbnail holds fewer than three images.
        /// </summary>
        internal void itemStateChanged(DownloadState state)
        {
            if (state == DownloadState.Analyzed)
                if (Info.thumbnailImgCount < 3)
                {
                    if (DownloadAnalysed != null)
                    {
                        DownloadAnalysed(_uiItem);
                    }
                }
            updateItemsProperties();
        }
    }
}
