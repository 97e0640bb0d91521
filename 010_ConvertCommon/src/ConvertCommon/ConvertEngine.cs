/*
 * Runs one media conversion job by driving the ffprobe and ffmpeg executables that sit in the
 * application folder. ParseVideoParams runs ffprobe on a new thread and parses its JSON into
 * _inputParams, then reports Parsed, Corrupted, NoAudioFound or Failed. Start has to come after a
 * successful parse, because GenerateArgsFromParsedVideo builds the ffmpeg argument list from the
 * stream list that parsing filled. ThreadProc picks a free destination name, has ffmpeg write to a
 * temp file and turns its stderr into a percentage. CompleteConversion then moves the temp file
 * into place or deletes it. State changes go through setState, and Cancel kills ffmpeg and marks
 * the job Cancelled.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using ConvertCommon.Properties;
using System.Web.Script.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Collections;
using ToolboxCommon;

namespace ConvertCommon
{
    /// <summary>
    /// One instance per input file. Events fire on worker threads, except OnStateChanged and
    /// OnVideoAddedToITunes, which are handed to Utils.execInDispatcher.
    /// </summary>
    public class ConvertEngine
    {
        private CancellationToken _cancelToken;
        /// <summary>
        /// Current job state, written only through setState. Start, ConvertVideoUsingFFMpeg and
        /// CompleteConversion read it to choose their path, so Cancelled set here stops a later
        /// start and makes CompleteConversion delete the temp file.
        /// </summary>
        public ConversionState _state;

        public event Action<Object> OnConversionCompleted;
        /// <summary>
        /// Arguments are the engine, the percentage and Size, the estimated number of output bytes
        /// done so far.
        /// </summary>
        public event Action<ConvertEngine, Int32, Int64> OnConversionProgress;
        public event Action<Object, ConversionState> OnConversionFailed;
        public event Action<Object> OnVideoAddedToITunes;
        public event Action<Object, ConversionState> OnStateChanged;
        /// <summary>
        /// Raised by setParsingState with the outcome of probing. A parse that throws inside
        /// parsingReceived raises only OnConversionFailed.
        /// </summary>
        public event Action<ConvertEngine, ConversionState> OnParsingCompleted;

        public enum StreamType
        {
            StreamTypeVideo,
            StreamTypeAudio,
            StreamTypeSubtitle
        }

        /// <summary>
        /// CompleteConversion deletes the temp file for Failed, Cancelled and Corrupted and
        /// publishes the output for Converted. Any other state at that point leaves the files as
        /// they are.
        /// </summary>
        public enum ConversionState
        {
			NotStarted,
			Analyzing,
            Parsed,
            Converting,
            Corrupted,
            NoAudioFound,
            Failed,
            Converted,
            AddedToiTunes,
            Cancelled
		}

        private Process ffmpegProcess;
        private Process ffprobeProcess;

		/// <summary>
		/// Extensions are lower case and keep their leading dot, so a caller comparing a file
		/// extension with Contains must match both.
		/// </summary>
		public static readonly List<String> VIDEO_AUDIO_FORMATS = new List<string>() { ".3g2", ".3g2", ".3gp", ".3gp", ".3gpp", ".aac", ".ac3", ".aiff",
            ".amr", ".ape", ".au", ".avi", ".caf", ".der", ".divx", ".dv", ".flac", ".flv", ".fly", ".m4a", ".m4b", ".m4r", ".m4v", ".m4v", ".mkv", ".mov",
            ".mp3", ".mp4", ".mp4", ".mpeg", ".mpg", ".oga", ".ogg", ".ogv", ".opus", ".pga", ".qt", ".rmvb", ".swf", ".ts", ".ts", ".vob", ".von", ".wav",
            ".web", ".webm", ".wem", ".wma", ".wmv", ".wmv", ".rm" };

        /// <summary>
        /// Set when the ffprobe or ffmpeg process starts. Cleared when it ends, is killed or fails
        /// to start.
        /// </summary>
        public bool IsRunning;
        public bool IsVideo;
        /// <summary>
        /// Last percentage computed by errorReceived, exposed through Percent.
        /// </summary>
        private int _percent;

        /// <summary>
        /// Path.Combine with one argument returns it unchanged, so this is the application base
        /// directory. Both executables are expected there and both run with it as their working
        /// directory.
        /// </summary>
        private static string BASE_PATH = Path.Combine(AppDomain.CurrentDomain.BaseDirectory);
        private static string FFMPEG_PATH = Path.Combine(BASE_PATH, "ffmpeg.exe");
        private static string FFPROBE_PATH = Path.Combine(BASE_PATH, "ffprobe.exe");
        /// <summary>
        /// Subfolder name under the iTunes media folder used by saveInITunes.
        /// </summary>
        private const string HOME_VIDEOS = "Home Videos";

        public String VideoFile { get; set; }
        public ConvertParams PrefParams { get; set; }

        /// <summary>
        /// One entry per stream kept by parsingReceived. sid is ffprobe's "index" and is used for
        /// -map 0:sid. nb_streams holds the stream's nb_frames value, which
        /// GenerateArgsFromParsedVideo treats as a frame count.
        /// </summary>
        public class StreamParams
        {
            public int sid;
            public StreamType type;
            public int bit_rate;
            public int sample_rate;
            public int fps_num;
            public int fps_den;
            public int width;
            public int height;
            public int layaout;
            public String codec;
            public String profile;
            public long nb_streams;
            public int achannels;
        }

        /// <summary>
        /// Container-level values from ffprobe's "format" object, plus per-type counters.
        /// streams_num is advanced together with each streams.Add, so it equals streams.Count.
        /// </summary>
        public class InputParams
        {
            public char[] format;
            public double duration;
            public int bit_rate;
            public long size;
            public int streams_num;
            public int vstreams_num;
            public int astreams_num;
            public int substreams_num;
            public List<StreamParams> streams;

            public InputParams()
            {
                streams = new List<StreamParams>();
            }
        };

        /// <summary>
        /// Filled by parsingReceived and read by GenerateArgsFromParsedVideo and errorReceived for
        /// the stream list and duration.
        /// </summary>
        public InputParams _inputParams { get; set; }

        public String Id;

        /// <summary>
        /// Largest expected video frame count. GenerateArgsFromParsedVideo sets it and
        /// errorReceived divides the current frame by it for the percentage.
        /// </summary>
        public long MaxFrames { get; set; }
        /// <summary>
        /// Only one of this and AudioContainerFromExt is set, chosen by the constructor's isVideo
        /// flag.
        /// </summary>
        public VideoOutputContainer VideoContainerFromExt { get; private set; }
        public AudioOutputContainer AudioContainerFromExt { get; private set; }
        public Int32 Percent
        {
            get { return _percent; }
        }
        /// <summary>
        /// Source size in bytes from ffprobe. Size is scaled from it by how far ffmpeg's reported
        /// time has advanced.
        /// </summary>
        public long TotalSize { get; private set; }
        public long Size { get; private set; }
        public String DestVideoPath { get; set; }
        /// <summary>
        /// A GUID-named file in the temp folder. ffmpeg writes here and CompleteConversion copies
        /// or deletes it.
        /// </summary>
        private String TempVideoPath { get; set; }
        public Boolean IsReady;
        public Boolean IsFailed;

        /// <summary>
        /// Held by CompleteConversion while the temp file is copied or deleted.
        /// </summary>
        public object resource_lock = new object();

        CancellationTokenSource _tokenSource = new CancellationTokenSource();
        /// <summary>
        /// Collects ffprobe stdout lines across parsingReceived calls. The whole buffer is
        /// deserialised once the stream ends.
        /// </summary>
        private StringBuilder output = new StringBuilder();

        /// <summary>
        /// container is an int cast to VideoOutputContainer when isVideo is true and to
        /// AudioOutputContainer otherwise. Id is still null here, so every new instance gets a
        /// fresh GUID string.
        /// </summary>
        public ConvertEngine(string videoFile, int container, bool isVideo)
        {
            if (Id == null)
            {
                Id = Guid.NewGuid().ToString();
            }

            VideoFile = videoFile;
            if (isVideo)
                this.VideoContainerFromExt = (VideoOutputContainer) container;
            else
                this.AudioContainerFromExt = (AudioOutputContainer) container;

            _inputParams = new InputParams();

            IsVideo = isVideo;
        }

        /// <summary>
        /// async void, so control returns to the caller at the first await. ThreadProc runs on the
        /// thread pool. Cancellation is logged inside the task, and other exceptions rethrown by
        /// ThreadProc surface at the await and are logged by the outer catch. If Cancel already
        /// signalled _tokenSource, Task.Run does not start the work and the await throws, which the
        /// outer catch also logs.
        /// </summary>
        public async void Start(ConvertParams prefParams)
        {
            // A job already cancelled before Start does nothing and raises no events.
            if (_state == ConversionState.Cancelled)
            {
                return;
            }
            _cancelToken.ThrowIfCancellationRequested();
            if (_cancelToken.IsCancellationRequested)
            {
                _cancelToken.ThrowIfCancellationRequested();
            }

            PrefParams = prefParams;

            try
            {
                await Task.Run(() =>
                {
                    try
                    {
                        ThreadProc(prefParams);
                    }
                    catch(OperationCanceledException e)
                    {
                        Logging.PTLogExt($"OperationCanceledException thrown with message: {e.Message}");
                    }
                }, _tokenSource.Token);
            }
            catch (Exception ex)
            {
                Logging.PTLog($"Error occurred starting conversion for {VideoFile} - {ex.Message}");
            }
        }

        /// <summary>
        /// Runs after ffmpeg has finished. It either deletes the temp file and reports failure, or
        /// publishes the temp file to DestVideoPath and raises OnConversionCompleted.
        /// </summary>
        private void CompleteConversion()
        {
            if (_state == ConversionState.Failed || _state == ConversionState.Cancelled || _state == ConversionState.Corrupted)
            {
                lock(resource_lock)
                {
                    try
                    {
                        Logging.PTLog("Conversion failed/cancelled or corrupted, deleting file...");
                        File.Delete(TempVideoPath);
                        IsFailed = true;
                        // Any exception in this block is swallowed, including one from
                        // File.Delete. The statements after the throwing one, IsFailed and the
                        // event, are then skipped.
                        OnConversionFailed.Invoke(this, _state);
                    }
                    catch
                    {
                    }
                }                             
                return;
            }

            if (_state == ConversionState.Converted)
            {
                lock (resource_lock)
                {
                    try
                    {
                        // Picks a destination name that does not exist yet, then copies and
                        // removes the temp file. If access to the chosen folder is denied, the
                        // file goes to the Desktop under a name that does not exist there yet.
                        DestVideoPath = FileUtils.createNonDuplicatedFilename(Path.GetDirectoryName(DestVideoPath), Path.GetFileName(DestVideoPath));
                        // Overwrite is allowed, though the name was just chosen to be unused.
                        File.Copy(TempVideoPath, DestVideoPath, true);
                        File.Delete(TempVideoPath);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        string filename = Path.GetFileName(DestVideoPath);
                        DestVideoPath = FileUtils.createNonDuplicatedFilename(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), filename);
                        File.Copy(TempVideoPath, DestVideoPath, true);
                        File.Delete(TempVideoPath);
                    }

                    catch (Exception e)
                    {
                        // Other errors are only logged. The temp file stays where it is and
                        // OnConversionCompleted is still raised below.
                        Logging.PTLog("An unexpected error occurred while copying to destination video path", e);
                    }
                }
                // With an iTunes destination the tools' completion handlers add the file to
                // iTunes.
                OnConversionCompleted?.Invoke(this);
                return;
            }
        }
        /// <summary>
        /// Resolves the output folder and picks an unused file name there. It then builds the
        /// ffmpeg arguments for a temp file and runs ffmpeg synchronously on this worker thread.
        /// CompleteConversion later moves the result to DestVideoPath.
        /// </summary>
        private void ThreadProc(ConvertParams prefParams)
        {
            try
            {
                _cancelToken.ThrowIfCancellationRequested();

                // A placeholder only; the chosen destination replaces it after the name loop.
                DestVideoPath = VideoFile;

                var title = Path.GetFileNameWithoutExtension(VideoFile);
                String destPath = String.Empty;
                // ITunes gives the Home Videos folder under the iTunes media path, Original gives
                // the source file's folder, and any other location uses prefParams.DestPath.
                switch (prefParams.Location)
                {
                    case KnownFolders.ITunes:
                        destPath = saveInITunes();
                        break;

                    case KnownFolders.Original:
                        destPath = Path.GetDirectoryName(VideoFile);
                        break;

                    default:
                        destPath = prefParams.DestPath;
                        break;
                };

                var i = 0;
                String path = String.Empty;

                // Reverse lookup: finds the extension whose mapped value equals the chosen
                // container. If none matches, the default pair has a null key and the file name
                // gets no extension.
                var ext = OutputContainerExtension.ext.FirstOrDefault(x => x.Value == prefParams.Container).Key;

                // The first try has no suffix. Example: title "clip" with ".mp4" tries clip.mp4,
                // then clip(1).mp4, clip(2).mp4, until a name does not exist.
                do
                {
                    _cancelToken.ThrowIfCancellationRequested();

                    path = Path.Combine(destPath, title + ((i > 0) ? "(" + i + ")" : String.Empty) + ext);
                    ++i;
                } while (File.Exists(path));               

                DestVideoPath = path;

                // The temp name keeps the output extension, because ffmpeg picks the output format
                // from it when no -f is given.
                TempVideoPath = Path.Combine(Path.GetTempPath(), string.Format("{0}{1}", Guid.NewGuid(), ext));
                List<string> video_args = GenerateArgsFromParsedVideo(VideoFile, TempVideoPath, prefParams.Quality, prefParams.Container);

                _cancelToken.ThrowIfCancellationRequested();

                ConvertVideoUsingFFMpeg(video_args);
            }
            catch (OperationCanceledException e)
            {
                Logging.PTLogExt($"OperationCanceledException thrown with message: {e.Message}");
            }
            catch (Exception ex)
            {
                Logging.PTLog("Unable to convert video", ex.Data);
                // Rethrown to the Task.Run lambda in Start, which catches only cancellation, so it
                // reaches Start's outer catch.
                throw ex;
            }
        }

        /// <summary>
        /// Signals _tokenSource, which only stops a Start whose task has not begun running, then
        /// kills ffmpeg through CancelFFmpeg. Errors are logged.
        /// </summary>
        public void Cancel()
        {
             try
            {
                _tokenSource.Cancel();
                CancelFFmpeg();
            }
            catch(Exception ex)
            {
                Logging.PTLogExt("Conversion could not be cancelled", ex.Message);
            }           
        }

        /// <summary>
        /// Sets Cancelled before killing the process. After WaitForExit returns,
        /// ConvertVideoUsingFFMpeg sees Cancelled and does not overwrite it. CompleteConversion
        /// then deletes the temp file. If ffmpeg has not started yet, ConvertVideoUsingFFMpeg
        /// returns early on this state.
        /// </summary>
        public void CancelFFmpeg()
        {
            setState(ConversionState.Cancelled);
            if (ffmpegProcess != null)
            {
                try
                {
                     // Stops the asynchronous stderr reading before the kill, so errorReceived
                     // gets no further lines from this run.
                     ffmpegProcess.CancelErrorRead();
                    ffmpegProcess.Kill();
                    IsRunning = false;
                }
                catch (Exception e)
                {
                    Logging.PTLog("Failed to terminate  ffmpegProcess. {0}", e);
                }                    
            }
        }      

        /// <summary>
        /// Builds &lt;user profile&gt;\Music\iTunes\iTunes Media\Home Videos and creates it when
        /// missing. A creation failure is logged and rethrown, and ThreadProc's general catch
        /// passes it on to Start.
        /// </summary>
        private String saveInITunes()
        {
            String myMusicFolder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var iTunesPath = $@"{System.IO.Path.Combine(myMusicFolder, "Music\\iTunes\\iTunes Media", HOME_VIDEOS)}";

            if (!Directory.Exists(iTunesPath))
            {
                try
                {
                    Directory.CreateDirectory(iTunesPath);
                }
                catch (Exception ex)
                {
                    Logging.PTLog(Strings.errHomeVideoiTunes, ex.Data);
                    throw;
                }
            }

            return iTunesPath;
        }

        /// <summary>
        /// Marks the job AddedToiTunes. OnVideoAddedToITunes is raised through the dispatcher after
        /// the state change has been queued.
        /// </summary>
        public void setiTunesAdded()
        {
            setState(ConversionState.AddedToiTunes);
            Utils.execInDispatcher(() =>
            {
                OnVideoAddedToITunes?.Invoke(this);
            });            
        }

		/// <summary>
		/// Returns at once after setting Analyzing. Probing runs on a new thread, and the result
		/// arrives through OnParsingCompleted or OnConversionFailed.
		/// </summary>
		public void ParseVideoParams(String videofile)
        {
            setState(ConversionState.Analyzing);
            new Thread(() =>
            {
                GetVideoParams(videofile);
            }).Start();
        }

        /// <summary>
        /// Raises OnParsingCompleted first. Only Failed and Corrupted also set IsFailed and raise
        /// OnConversionFailed. _state is not changed here.
        /// </summary>
        private void setParsingState(ConversionState value)
        {
            OnParsingCompleted?.Invoke(this, value);
            if (value == ConversionState.Failed || value == ConversionState.Corrupted)
            {
                IsFailed = true;
                OnConversionFailed.Invoke(this, value);
            }
        }

        /// <summary>
        /// Runs ffprobe with JSON output of the format and streams and reads stdout line by line
        /// through parsingReceived. The parameterless WaitForExit also waits for the redirected
        /// output to be drained, so the end-of-stream call into parsingReceived, which does the
        /// parsing, has finished before this method returns.
        /// </summary>
        private void GetVideoParams(String videofile)
        {
            VideoFile = videofile;
            DestVideoPath = videofile;
            ProcessStartInfo startInfo = new ProcessStartInfo();
            // The input path is wrapped in quotes so paths with spaces reach ffprobe as one
            // argument.
            startInfo.Arguments = string.Format("-print_format json -show_format -show_streams -i \"{0}\"", videofile);
            startInfo.RedirectStandardOutput = true;
            startInfo.FileName = FFPROBE_PATH;
            startInfo.WorkingDirectory = BASE_PATH;
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;

            StringBuilder response = new StringBuilder();
            StringBuilder output = new StringBuilder();
            ffprobeProcess = new Process();
            try
            {
                ffprobeProcess = Process.Start(startInfo);
  
                IsRunning = true;

                ffprobeProcess.OutputDataReceived += (sender, e) => parsingReceived(sender, e);
                ffprobeProcess.BeginOutputReadLine();            
                ffprobeProcess.WaitForExit();

            }
            catch (Exception e)
            {
                Logging.PTLog(Strings.errExtractVideoParams, e.Message);
                // Reached, for example, when ffprobe.exe cannot be started. The outcome is
                // reported as Failed through setParsingState.
                ffprobeProcess.Close();
                ffprobeProcess = null;
                setParsingState(ConversionState.Failed);
            }
            finally
            {
                IsRunning = false;
                ffprobeProcess = null;
            }

        }
        /// <summary>
        /// Each non-null line is buffered. Null Data marks the end of ffprobe's output, and only
        /// then is the whole JSON parsed into _inputParams and the outcome reported.
        /// </summary>
        private void parsingReceived(object sender, DataReceivedEventArgs e)
        {
            CultureInfo culture = CultureInfo.InvariantCulture;
            try
            {
                if (e.Data != null)
                {
                    output.AppendLine(e.Data);
                }
                else
                {
                    JavaScriptSerializer serialize = new JavaScriptSerializer();
                    // JavaScriptSerializer turns JSON objects into dictionaries and arrays into
                    // object[], which is what the casts below expect.
                    IDictionary<string, object> responseData = serialize.DeserializeObject(output.ToString()) as IDictionary<string, object>;
                    if (responseData == null || responseData.Count == 0)
                    {
                        IsFailed = true;
                        setState(ConversionState.Failed);
                        OnConversionFailed.Invoke(this, ConversionState.Failed);
                        return;
                    }                    

                    var format = responseData["format"] as IDictionary<string, object>;
                    if(format.ContainsKey("duration"))
                    {
                        // ffprobe writes these numbers as strings with a dot decimal, e.g.
                        // "12.345000", so the invariant culture is needed to read 12.345 on any
                        // system locale.
                        _inputParams.duration = Convert.ToDouble(format["duration"], culture);
                    }
                    if(format.ContainsKey("bit_rate"))
                    {
                        _inputParams.bit_rate = Convert.ToInt32(format["bit_rate"], culture);
                    }
                    if(format.ContainsKey("size"))
                    {
                        TotalSize = _inputParams.size = Convert.ToInt64(format["size"], culture);
                        // A 0-percent event lets listeners read TotalSize before conversion
                        // starts.
                        OnConversionProgress(this, 0, Size);
                    }

                    object[] streams = responseData["streams"] as object[];

                    // Streams are visited in ffprobe order. A stream without codec_type, such as
                    // an attachment or data stream, is skipped by the else branch below.
                    foreach (Dictionary<string, object> ss in streams)
                    {
                        StreamParams s = new StreamParams();
                        if(ss.ContainsKey("codec_type"))
                        {
                            if (ss["codec_type"].Equals("video"))
                            {
                                // skip album art in mp3 files with h:0, w:0
                                if (ss.ContainsKey("width") && Convert.ToInt32(ss["width"], culture) == 0)
                                {
                                    continue;
                                }

                                // also skip album art tagged on mp3 video output by lame
                                if (ss.ContainsKey("disposition"))
                                {
                                    var disposition = ss["disposition"] as Dictionary<string, object>;
                                    // ffprobe gives attached_pic as 0 or 1, and Convert.ToBoolean
                                    // of a nonzero number is true.
                                    if (Convert.ToBoolean(disposition["attached_pic"]))
                                    {
                                        continue;
                                    }
                                }

                                s.type = StreamType.StreamTypeVideo;
                                _inputParams.vstreams_num++;
                            }
                            else if (ss["codec_type"].Equals("audio"))
                            {
                                s.type = StreamType.StreamTypeAudio;
                                _inputParams.astreams_num++;
                                if(ss.ContainsKey("channels"))
                                {
                                    s.achannels = Convert.ToInt32(ss["channels"]);
                                }
                            }
                            else if (ss["codec_type"].Equals("subtitle"))
                            {
                                // DVD bitmap subtitles are dropped entirely: they are not counted,
                                // get no entry and get no -map.
                                if (ss["codec_name"].Equals("dvd_subtitle"))
                                    continue;

                                s.type = StreamType.StreamTypeSubtitle;
                                _inputParams.substreams_num++;
                            }
                            else
                            {
                                continue;
                            }

                            if (ss.ContainsKey("index"))
                            {
                                s.sid = Convert.ToInt32(ss["index"], culture);
                            }

                            if (ss.ContainsKey("codec_name"))
                            {
                                s.codec = (string)ss["codec_name"];
                            }

                            if (ss.ContainsKey("profile"))
                            {
                                s.profile = (string)ss["profile"];
                            }

                            if (ss.ContainsKey("width"))
                            {
                                s.width = Convert.ToInt32(ss["width"], culture);
                            }

                            if (ss.ContainsKey("height"))
                            {
                                s.height = Convert.ToInt32(ss["height"], culture);
                            }

                            if (ss.ContainsKey("r_frame_rate"))
                            {
                                // The rate comes as "num/den", e.g. "30000/1001" gives fps_num
                                // 30000 and fps_den 1001. If it is "0/0", avg_frame_rate is used
                                // instead when present.
                                string[] rates = ((string)ss["r_frame_rate"]).Split('/');
                                s.fps_num = Convert.ToInt32(rates[0], culture);
                                s.fps_den = Convert.ToInt32(rates[1], culture);
                                if (s.fps_den == 0 && s.fps_num == 0 && ss.ContainsKey("avg_frame_rate"))
                                {
                                    string[] avg_rates = ((string)ss["avg_frame_rate"]).Split('/');
                                    s.fps_num = Convert.ToInt32(avg_rates[0], culture);
                                    s.fps_den = Convert.ToInt32(avg_rates[1], culture);
                                }
                            }

                            // This runs inside the loop, so it sees only the streams counted so
                            // far. A subtitle stream kept before any video or audio stream ends
                            // parsing here as Corrupted.
                            if (_inputParams.vstreams_num == 0 && _inputParams.astreams_num == 0)
                            {
                                setParsingState(ConversionState.Corrupted);
                                return;
                            }

                            if (ss.ContainsKey("bit_rate"))
                            {
                                s.bit_rate = Convert.ToInt32(ss["bit_rate"], culture);
                            }

                            if (ss.ContainsKey("sample_rate"))
                            {
                                s.sample_rate = Convert.ToInt32(ss["sample_rate"], culture);
                            }

                            if (ss.ContainsKey("nb_frames"))
                            {
                                // Stored in nb_streams. GenerateArgsFromParsedVideo prefers it to
                                // duration times frame rate when it is nonzero.
                                s.nb_streams = Convert.ToInt64(ss["nb_frames"], culture);
                            }
                            _inputParams.streams.Add(s);
                            _inputParams.streams_num++;
                        }
                        else
                        {
                            // Attachment, data
                            continue;
                        }
                    }

                    // no audio, failed
                    if(!IsVideo && _inputParams.astreams_num == 0)
                    {
                        // Applies only to audio jobs; a video job with no audio stream still
                        // parses. NoAudioFound does not make setParsingState raise
                        // OnConversionFailed, so it is raised here.
                        IsFailed = true;
                        setParsingState(ConversionState.NoAudioFound);
                        OnConversionFailed?.Invoke(this, ConversionState.NoAudioFound);
                        return;
                    }

                    setParsingState(ConversionState.Parsed);
                }
            }
            catch (Exception ex)
            {
                // For example, a reply without "format" or "streams" ends here. OnConversionFailed
                // is raised but OnParsingCompleted is not, and _state is left unchanged.
                Logging.PTLog("An error occurred while parsing data from video", ex);
                IsFailed = true;
                OnConversionFailed?.Invoke(this, ConversionState.Failed);
            }
        }

        /// <summary>
        /// The order is input, then for each kept stream its codec options followed by its -map,
        /// then -vn/-an/-sn for kinds absent from the source, -dn, and the output path last. Some
        /// entries hold two tokens such as "-map 0:1". They still work because
        /// ConvertVideoUsingFFMpeg joins every entry with spaces. vnum, anum and subnum count
        /// output streams per type, which is how ffmpeg numbers -c:v:N and similar options.
        /// </summary>
        public List<String> GenerateArgsFromParsedVideo(String srcPath,
            String dstPath,
            VideoQuality videoQuality,
            int container)
        {
            // -y lets ffmpeg overwrite the temp file. -stats makes it print the progress lines
            // that errorReceived reads.
            List<string> args = new List<string>() { "-hide_banner", "-stats", "-y", "-i", $"\"{srcPath}\"" };

            var videoHeight = (int)GetVideoHeightValue(videoQuality);
            // The width is the 16:9 width for the target height, rounded up to a multiple of 8.
            // Example: 720 gives 1280 (1280+7=1287, masked to 1280), and 480 gives 853, then 860
            // masked to 856. A zero height gives a zero width, meaning there is no size limit.
            var videoWidth = videoHeight == 0 ? 0 : ((((videoHeight * 16) / 9) + 7) & -8);

            // Reset on each call, so only the video streams of this argument list set the divisor
            // for progress.
            MaxFrames = 0;

            Int32 vnum = 0;
            Int32 anum = 0;
            Int32 subnum = 0;

            for (int idx = 0; idx < _inputParams.streams_num; idx++)
            {
                StreamParams s = _inputParams.streams[idx];
                String codec = getCodecDef(container, s.type);

                // No encoder exists for this stream type in the container, e.g. subtitles into
                // AVI. The stream gets neither options nor -map, so it is left out of the output.
                if (String.IsNullOrEmpty(codec))
                {
                    Logging.PTLogExt($"Encoder for convert '{s.codec}' to format '{container}' unsupported, pass stream.");
                    continue;
                }

                switch (s.type)
                {
                    case StreamType.StreamTypeVideo:
                        {
                            // With an unknown frame rate the stream gets no codec or size options
                            // and vnum is not advanced. The -map after the switch still includes
                            // it, so ffmpeg uses its default settings for it.
                            if (s.fps_num == 0 || s.fps_den == 0)
                            {
                                break;
                            }

                            long frames = 0;
                            if (s.nb_streams == 0)
                            {
                                // Example: 10 s at 30000/1001 gives 299.7, truncated to 299
                                // frames.
                                frames = (Int64)(_inputParams.duration * s.fps_num / s.fps_den);
                            }
                            else
                            {
                                frames = s.nb_streams;
                            }

                            if (frames > MaxFrames)
                                MaxFrames = frames;

                            // Stream copy needs the same codec (source h264 counts as matching
                            // h264_mf) and a source that fits inside a nonzero target box.
                            // Example: 1280x720 h264 into MP4 with a 720 target (1280 wide) is
                            // copied. With no size limit the video is always re-encoded.
                            if (((s.codec == "h264" && codec == "h264_mf") || s.codec == codec) && videoHeight > 0 && videoWidth > 0
                                && s.width <= videoWidth && s.height <= videoHeight)
                            {
                                args.Add($"-c:v:{vnum} " + "copy");
                                vnum++;
                                break;
                            }

                            // must be divisible by 8
                            Int32 width = s.width;
                            Int32 height = s.height;

                            // Fits the frame inside the box while keeping its aspect ratio. The
                            // side that was not pinned is rounded up to a multiple of 8. Example:
                            // 1920x800 into 1280x720 gives scalex 1.5 and scaley 1.11, so width
                            // 1280 and height 800/1.5=533, rounded up to 536. A source that
                            // already fits keeps its size without rounding.
                            if (videoWidth > 0 && videoHeight > 0)
                            {
                                if (width > videoWidth || height > videoHeight)
                                {
                                    float scalex = (float)width / (float)(videoWidth);
                                    float scaley = (float)height / (float)(videoHeight);
                                    if (scalex > scaley)
                                    {
                                        width = videoWidth;
                                        height = (((int)(height / scalex) + 7) & -8);
                                    }
                                    else
                                    {
                                        width = (((int)(width / scaley) + 7) & -8);
                                        height = videoHeight;
                                    }
                                }
                            }
                            else
                            {
                                // With no box, each side is only rounded up to a multiple of 8,
                                // e.g. 1918x1078 becomes 1920x1080.
                                width = (width + 7) & -8;
                                height = (height + 7) & -8;
                            }

                            var videoRate = GetBitRateFromQuality(videoQuality);
                            // Starts from the container-wide bit_rate, not the stream's own. With
                            // BitRate.None that value is passed through unchanged.
                            var bitrate = _inputParams.bit_rate;
                            if (videoRate != BitRate.None)
                            {
                                // if user asked for a smaller bitrate, go for it
                                bitrate = bitrate > (int)videoRate ? (int)videoRate : bitrate;

                                // crappy video
                                if (bitrate < 100000)
                                {
                                    bitrate = 100000;
                                }
                            }

                            args.Add("-s");
                            args.Add(String.Format("{0}x{1}", width, height));
                            args.Add(string.Format("-c:v:{0}", vnum));
                            args.Add(codec);
                            args.Add(String.Format("-b:v:{0}", vnum));
                            args.Add(bitrate.ToString());

                            vnum++;
                        }
                        break;

                    case StreamType.StreamTypeAudio:
                        {
                            // These containers take only one audio stream. Extra audio
                            // streams are skipped by `continue`, which also skips their -map, so
                            // they are left out of the output. More than two channels are
                            // downmixed to stereo.
                            if (container == (int)VideoOutputContainer.FLV || container == (int)AudioOutputContainer.AC3 || container == (int)AudioOutputContainer.AIFF
                                || container == (int)AudioOutputContainer.FLAC || container == (int)AudioOutputContainer.MP3 || container == (int)AudioOutputContainer.WAV)
                            {
                                if (anum >= 1)
                                {
                                    Logging.PTLogExt($"Multiple audio streams are not supported for output, skip stream.");
                                    continue;
                                }
                                if (s.achannels > 2)
                                {
                                    // Only the first audio stream reaches this line, so output
                                    // index 0 is always the right one.
                                    args.Add("-ac:a:0 2");
                                }
                            }

                            // FLV only gets the sample rates 11025, 22050 or 44100. The
                            // source rate is rounded up to the next of these, and anything above
                            // 22050 becomes 44100.
                            if (container == (int)VideoOutputContainer.FLV)
                            {
                                if (s.sample_rate <= 11025)
                                {
                                    args.Add("-ar 11025");
                                }
                                else if (s.sample_rate <= 22050)
                                {
                                    args.Add("-ar 22050");
                                }
                                else
                                {
                                    args.Add("-ar 44100");
                                }
                            }
                            // WMV and WMA are downmixed per output audio index. For FLV, a stereo
                            // limit at index 0 may already have been added above.
                            if (container == (int)VideoOutputContainer.FLV || container == (int)VideoOutputContainer.WMV || container == (int)AudioOutputContainer.WMA)
                            {
                                if (s.achannels > 2)
                                {
                                    args.Add(string.Format("-ac:a:{0} 2", anum));
                                }
                            }

                            // M4R cuts the output to 29.99 s of mono audio. The stored
                            // duration is overwritten as well, so time-based progress is measured
                            // against the clipped length and not the source.
                            if (container == (int)AudioOutputContainer.M4R)
                            {
                                _inputParams.duration = 29.99;
                                args.Add("-f mp4 -t 29.99 -ac 1");
                                args.Add(string.Format("-b:a:{0}", anum));
                                args.Add("192k");
                            }
                            else if (s.codec == codec)
                            {
                                // The same codec name means the audio is stream-copied, with no
                                // bitrate or sample-rate options.
                                args.Add(string.Format("-c:a:{0}", anum));
                                args.Add("copy");
                            }
                            else
                            {
                                args.Add(string.Format("-c:a:{0}", anum));
                                args.Add(codec);
                                // MP3 uses a VBR quality level picked from the overall
                                // source bitrate. Every other re-encode uses a fixed 192k. Sample
                                // rates that are not 44100 or 48000 get resampled: anything below
                                // 44100 goes to 44100, anything above it goes to 48000.
                                if (container == (int)AudioOutputContainer.MP3)
                                {
                                    // Example: an overall source bitrate of 128000 gives -q:a 4,
                                    // and 320000 gives -q:a 2.
                                    if (_inputParams.bit_rate <= 129000)
                                    {
                                        args.Add(string.Format("-q:a:{0} 4", anum));
                                    }
                                    else
                                    {
                                        args.Add(string.Format("-q:a:{0} 2", anum));
                                    }
                                }
                                else
                                {
                                    args.Add(string.Format("-b:a:{0}", anum));
                                    args.Add("192k");

                                    // Examples: 22050 becomes 44100, 46000 and 96000 become 48000,
                                    // and 44100 or 48000 are left as they are.
                                    if (s.sample_rate < 44100)
                                    {
                                        args.Add("-ar 44100");
                                    }
                                    else if ((s.sample_rate > 44100 && s.sample_rate < 48000) || (s.sample_rate > 48000))
                                    {
                                        args.Add("-ar 48000");
                                    }
                                }
                            }

                            anum++;
                        }
                        break;

                    case StreamType.StreamTypeSubtitle:
                        {
                            args.Add(string.Format("-c:s:{0}", subnum));
                            args.Add(codec);
                            subnum++;
                        }
                        break;

                    default:
                        throw new ArgumentOutOfRangeException("stream");
                }
                // Added after every case that ends in break, but never after a continue, which is
                // why skipped streams are missing from the output.
                args.Add("-map " + string.Format("0:{0}", _inputParams.streams[idx].sid));
            }

            // These flags follow the source's stream counts, not how many streams of each kind
            // were actually mapped.
            if (_inputParams.vstreams_num == 0)
            {
                args.Add("-vn");
            }
            if (_inputParams.astreams_num == 0)
            {
                args.Add("-an");
            }
            if (_inputParams.substreams_num == 0)
            {
                args.Add("-sn");
            }

            // -dn drops data streams, which parsing never maps.
            args.Add("-dn");
            args.Add(String.Format("\"{0}\"", dstPath));

            return args;
        }

        /// <summary>
        /// Container values below 1000 are VideoOutputContainer members and values from 1000 up are
        /// AudioOutputContainer members. Returns the encoder name for the given stream type, or
        /// null when the container has none for it. Examples are any video stream into an audio
        /// container, or subtitles into AVI, FLV or WMV. A null result makes
        /// GenerateArgsFromParsedVideo drop the stream.
        /// </summary>
        public String getCodecDef(int container, StreamType type)
        {
            String v = null, a = null, s = null;

            if (container < 1000)
            {
                switch ((VideoOutputContainer)container)
                {
                    case VideoOutputContainer.MP4:
                        v = "h264_mf";
                        a = "aac_mf";
                        s = "mov_text";
                        break;

                    case VideoOutputContainer.AVI:
                        v = "mpeg4";
                        a = "ac3";
                        break;

                    case VideoOutputContainer.MOV:
                        v = "h264_mf";
                        a = "aac";
                        s = "mov_text";
                        break;

                    case VideoOutputContainer.MKV:
                        v = "mpeg4";
                        a = "ac3";
                        s = "ass";
                        break;

                    case VideoOutputContainer.FLV:
                        v = "flv1";
                        a = "adpcm_swf";
                        break;

                    case VideoOutputContainer.WMV:
                        v = "msmpeg4v3";
                        a = "aac_mf";
                        break;
                }
            }

            if (container >= 1000)
            {
                switch ((AudioOutputContainer)container)
                {
                    case AudioOutputContainer.MP3:
                        a = "mp3";
                        break;

                    case AudioOutputContainer.AAC:
                    case AudioOutputContainer.M4A:
                    case AudioOutputContainer.M4R:
                        a = "aac";
                        break;

                    case AudioOutputContainer.FLAC:
                        a = "flac";
                        break;

                    case AudioOutputContainer.OGG:
                        // ffmpeg's own "vorbis" encoder is experimental and refuses to run.
                        a = "libvorbis";
                        break;

                    case AudioOutputContainer.WAV:
                        a = "pcm_s16le";
                        break;

                    case AudioOutputContainer.WMA:
                        a = "wmav2";
                        break;

                    case AudioOutputContainer.AC3:
                        a = "ac3";
                        break;

                    case AudioOutputContainer.AIFF:
                        a = "pcm_s16be";
                        break;
                }
            }

            switch (type)
            {
                case StreamType.StreamTypeVideo:
                    return v;
                case StreamType.StreamTypeAudio:
                    return a;
                case StreamType.StreamTypeSubtitle:
                    return s;
                default:
                    return null;
            }
        }

        /// <summary>
        /// _state changes at once on the calling thread, while the event is queued through
        /// Utils.execInDispatcher with the captured value. Handlers therefore get the value passed
        /// here, even if _state has changed again since.
        /// </summary>
        public void setState(ConversionState value)
        {
            _state = value;
            Utils.execInDispatcher(() =>
            {
                OnStateChanged?.Invoke(this, value);
            });            
        }

        /// <summary>
        /// Blocks the calling thread until ffmpeg exits. It then settles the final state and calls
        /// CompleteConversion, on both the normal and the exception path.
        /// </summary>
        public void ConvertVideoUsingFFMpeg(List<String> video_args)
        {     
            // Cancel may have run before this point, and then ffmpeg is never started.
            if(_state == ConversionState.Cancelled)
            {
                Logging.PTLogExt("Conversion has been cancelled");
                IsRunning = false;
                return;
            }
            setState(ConversionState.Converting);
            ProcessStartInfo startInfo = new ProcessStartInfo();
            // Entries are already quoted where needed, so a plain space join forms the command
            // line.
            startInfo.Arguments = string.Join(" ", video_args);
            Logging.PTLogExt("Conversion has started with " + startInfo.Arguments + "...");
            // ffmpeg writes its progress and stats to stderr, and errorReceived reads it.
            startInfo.RedirectStandardError = true;
            startInfo.FileName = FFMPEG_PATH;
            startInfo.WorkingDirectory = BASE_PATH;
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;

            ffmpegProcess = new Process();
            try
            {
                ffmpegProcess = Process.Start(startInfo);
                ffmpegProcess.EnableRaisingEvents = true;
                IsRunning = true;

                ffmpegProcess.Exited += FfmpegProcess_Exited;
                ffmpegProcess.ErrorDataReceived += (sender, e) => errorReceived(sender, e);
                ffmpegProcess.BeginErrorReadLine();            
                // The parameterless WaitForExit also waits for the redirected stderr to be
                // drained, so the last progress lines are handled before the final state is set.
                ffmpegProcess.WaitForExit();  
                // The exit code decides, as in the Exited handler: a run that ends in an error is
                // failed. CompleteConversion moves the output or removes the temp file.
                if(_state != ConversionState.Cancelled)
                {
                    setState(ffmpegProcess.ExitCode == 0 ? ConversionState.Converted : ConversionState.Failed);
                }
                CompleteConversion();
            }
            catch (Exception ex)
            {
                // If Kill throws InvalidOperationException, for instance because no process was
                // started, the IsRunning and IsFailed lines are skipped. CompleteConversion still
                // sees Failed and sets IsFailed itself.
                try
                {
                    Logging.PTLogExt("Conversion has failed with " + ex.Message + "...");
                    setState(ConversionState.Failed);
                    ffmpegProcess.Kill();
                    IsRunning = false;
                    IsFailed = true;
                }
                catch(InvalidOperationException)
                {
                    Logging.PTLogExt("Conversion has failed with InvalidOperationException...");
                }
                CompleteConversion();
            }
            finally
            {
                IsRunning = false;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when ffmpeg exits. Exit code 0 gives Converted; any other
        /// code keeps the current state, so a Cancelled job stays Cancelled.
        /// </summary>
        private void FfmpegProcess_Exited(object sender, EventArgs e)
        {
            var proc = sender as Process;
            try
            {
                setState(proc.ExitCode == 0 ? ConversionState.Converted : _state);
                IsRunning = false;
                IsFailed = proc.ExitCode == 0 ? false : true;
            }
            catch (InvalidOperationException)
            {
                Logging.PTLogExt("Process was not created properly");
            }
        }

        /// <summary>
        /// Handles each stderr line from ffmpeg. Lines with "frame=" give frame-based progress
        /// against MaxFrames. Other lines with "time=", as in audio-only jobs, give time-based
        /// progress against the probed duration.
        /// </summary>
        internal void errorReceived(object sender, DataReceivedEventArgs e)
        {
            int percent = 0;
            long maxframes = MaxFrames;
            int frame = 0;

            if (!string.IsNullOrEmpty(e.Data))
            {
                Logging.PTLogExt(e.Data);
                int index = e.Data.IndexOf("frame=");
                if (index != -1)
                {

                    int fpsIndex = e.Data.IndexOf("fps");
                    if (fpsIndex != -1)
                    {
                        // Example: "frame=  150 fps= 30 ..." gives "frame=  150 ", which is split
                        // on '=' and trimmed to 150. With MaxFrames 300 that is 50 percent.
                        string substr = e.Data.Substring(index, fpsIndex - index);
                        string[] bits = substr.Split('=');
                        substr = bits[1].Trim();


                        frame = Convert.ToInt32(substr);
                    }

                    if (frame != 0)
                    {
                        percent = (int)(((double)frame / (double)maxframes) * 100);
                        OnConversionProgress(this, percent, Size);
                        _percent = percent;
                    }

                    // A line at 100 percent, or one naming video: or audio: sizes, marks the job
                    // Converted.
                    if (percent == 100 || e.Data.IndexOf("video:") != -1 || e.Data.IndexOf("audio:") != -1)
                    {
                        setState(ConversionState.Converted);
                    }

                }
                else
                {
                    var timeIndex = e.Data.IndexOf("time=");
                    if (timeIndex != -1)
                    {
                        try
                        {
                            var culture = CultureInfo.InvariantCulture;
                            var dotIndex = e.Data.IndexOf(".", timeIndex);
                            timeIndex += "time=".Length;

                            // Takes the text between "time=" and the next dot. Example:
                            // "time=00:01:30.50" gives "00:01:30", which the loop below turns into
                            // 90 seconds.
                            var substr = e.Data.Substring(timeIndex, dotIndex - timeIndex);

                            if (!string.IsNullOrEmpty(substr))
                            {
                                var bits = substr.Split(':');
                                double outDuration = 0.0f;
                                // Hours, minutes and seconds are folded as ((h*60)+m)*60+s. A part
                                // that does not parse counts as 0, and fewer than three parts
                                // leave the time at 0.
                                if (bits.Length >= 3)
                                {
                                    for (int h = 0; h < 3; h++)
                                    {
                                        Int32 timePart = 0;
                                        Int32.TryParse(bits[h], out timePart);
                                        outDuration = outDuration * 60 + timePart;
                                    }
                                }

                                // Clamped to the probed duration so the percentage cannot run far
                                // past 100.
                                if (outDuration > _inputParams.duration)
                                    outDuration = _inputParams.duration;

                                double durInt = Math.Floor(_inputParams.duration);

                                // The divisor is the whole seconds of the duration. Example: 90 s
                                // of 180.4 s gives 90/180, which is 50 percent, while Size uses
                                // the exact 90/180.4 share of TotalSize.
                                _percent = percent = (int)(outDuration / durInt * 100);

                                Size = (long)(TotalSize * (outDuration / _inputParams.duration));

                            }
                        }
                        catch (Exception ex)
                        {
                            Logging.PTLogExt("Could not extract time for progress...{0}", ex.Message);
                        }
                        // Raised after the try, so a line whose time could not be read reports 0
                        // percent while _percent keeps its last value.
                        OnConversionProgress(this, percent, Size);
                    }
                }
            }
        }
        /// <summary>
        /// OriginalQuality maps to BitRate.None, meaning no cap. Any quality not listed falls to
        /// the high-quality 720 rate.
        /// </summary>
        private BitRate GetBitRateFromQuality(VideoQuality videoQuality)
        {
            switch (videoQuality)
            {
                case VideoQuality.OriginalQuality:
                    return BitRate.None;

                case VideoQuality.VideoQualityNormalUpTo1080:
                    return BitRate.NormalQualityUpTo1080;

                case VideoQuality.VideoQualityNormalUpTo480:
                    return BitRate.NormalQualityUpTo480;

                case VideoQuality.VideoQualityNormalUpTo720:
                    return BitRate.NormalQualityUpTo720;

                case VideoQuality.VideoQualityLowerQuality1080:
                    return BitRate.LowerQualityUpTo1080;

                case VideoQuality.VideoQualityLowerQuality480:
                    return BitRate.LowerQualityUpTo480;

                case VideoQuality.VideoQualityLowerQuality720:
                    return BitRate.LowerQualityUpTo720;

                case VideoQuality.VideoQualityHigherQuality1080:
                    return BitRate.HighQualityUpTo1080;

                case VideoQuality.VideoQualityHigherQuality480:
                    return BitRate.HighQualityUpTo480;

                case VideoQuality.VideoQualityHigherQuality720:
                default:
                    return BitRate.HighQualityUpTo720;
            }
        }

        /// <summary>
        /// Any quality not listed, including the 480 ones, maps to VideoHeight.Low.
        /// </summary>
        private VideoHeight GetVideoHeightValue(VideoQuality videoQuality)
        {
            switch (videoQuality)
            {
                case VideoQuality.OriginalQuality:
                    return VideoHeight.Original;

                case VideoQuality.VideoQualityNormalUpTo1080:
                case VideoQuality.VideoQualityHigherQuality1080:
                case VideoQuality.VideoQualityLowerQuality1080:
                    return VideoHeight.High;

                case VideoQuality.VideoQualityHigherQuality720:
                case VideoQuality.VideoQualityNormalUpTo720:
                case VideoQuality.VideoQualityLowerQuality720:
                    return VideoHeight.Medium;

                default:
                    return VideoHeight.Low;
            }
        }

        /// <summary>
        /// Adds a leading dot when missing, so "mp4" and ".mp4" look up the same key. An unknown
        /// extension returns 0.
        /// </summary>
        public static int GetOutputContainer(String container)
        {
            if(!container.StartsWith("."))
            {
                container = "." + container;
            }
            int value;
            if (OutputContainerExtension.ext.TryGetValue(container, out value))
            {
                return value;
            }
            return default(int);
        }

        /// <summary>
        /// Kills any process still referenced when the engine is collected. Errors, such as a
        /// process that has already exited, are ignored. ffprobeProcess is reset to null after each
        /// probe, so usually only ffmpeg can still be running here.
        /// </summary>
        ~ConvertEngine()
        {
            try
            {
                ffprobeProcess?.Kill();
            }
            catch { }
            try
            {
                ffmpegProcess?.Kill();
            }
            catch { }
        }
    }
}
