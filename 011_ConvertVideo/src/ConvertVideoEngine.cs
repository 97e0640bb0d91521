/*
 * Converts one video file to MP4 by running the ffprobe and ffmpeg executables found in the
 * application's base directory. ParseVideoParams runs ffprobe on its own thread, and
 * parsingReceived collects its JSON output into _inputParams before reporting Parsed, Failed or
 * Corrupted. Start then runs a BackgroundWorker that picks a free destination name, builds ffmpeg
 * arguments from _inputParams with GenerateArgsFromParsedVideo, and runs ffmpeg into a temporary
 * file while errorReceived turns its frame counter into progress. On completion the temporary file
 * is copied to the destination, falling back to the Desktop when access is denied, and is then
 * either handed to iTunes or reported through OnConversionCompleted. The _state value, changed
 * through setState, is shared by the UI, worker and process-event threads and is checked at each
 * step so that a Cancel is not overwritten.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using ConvertVideo.Properties;
using System.Globalization;
using ToolboxCommon;
using System.Web.Script.Serialization;

namespace ConvertVideo
{
    /// <summary>
    /// One instance handles one source file. GenerateArgsFromParsedVideo reads only _inputParams,
    /// so without a completed parse it emits no stream mappings at all.
    /// </summary>
    public class ConvertVideoEngine
    {
        #region FIELDS
        //Members
        public static readonly List<string> VIDEO_FORMATS = new List<string>()
        {
            ".mov",".qt",".mpg",".mpeg",".mp4",".vob",".ts",".dv",".mkv",".3gp",".swf",".flv",".ogv",".webm",".avi",".ogg", ".3gpp", ".3g2", ".divx", ".m4v"
        };
        /// <summary>
        /// Set to true when an ffprobe or ffmpeg process starts. Only the ffmpeg paths and Cancel
        /// set it back to false, so after a parse alone it stays true.
        /// </summary>
        public bool IsRunning = false;
        //Private
        private static string BASE_PATH = Path.Combine(new[] { AppDomain.CurrentDomain.BaseDirectory });
        /// <summary>
        /// Both executables are expected next to the application's binaries, and BASE_PATH is also
        /// used as the working directory of each child process.
        /// </summary>
        private static string FFMPEG_PATH = Path.Combine(BASE_PATH, "ffmpeg.exe");
        private static string FFPROBE_PATH = Path.Combine(BASE_PATH, "ffprobe.exe");
        /// <summary>
        /// Bits per second. Together with _minBitrate it feeds the bitrate choice for re-encoded
        /// video in GenerateArgsFromParsedVideo.
        /// </summary>
        private static int _maxBitrate = 6000000;
        private static int _minBitrate = 4000000;
        private const string HOME_VIDEOS = "Home Videos";

        public event ConversionChangedEventHandler OnConversionProgress;
        public event ParsingCompletedEventHandler OnParsingComplete;
        public event StateChangedEventHandler OnStateChanged;
        public event ConversionCompletedEventHandler OnConversionCompleted;
        public event ConversionFailedEventHandler OnConversionFailed;
        public event OnVideoAddedToiTunes OnVideoAddedToITunes;

        /// <summary>
        /// Failed, Corrupted and Cancelled are the end states that _worker_RunWorkerCompleted
        /// treats as failure. Converted is the only state after which it copies the output file.
        /// </summary>
        public enum ConversionState
        {
            NotStarted = 0,
            Analyzing = 1,
            Parsed = 2,
            Converting = 3,
            Corrupted = 4,
            Failed = 5,
            Converted = 6,
            AddedToiTunes = 7,
            Cancelled = 8,
        }

        public enum StreamType
        {
            StreamTypeVideo = 0,
            StreamTypeAudio = 1,
            StreamTypeSubtitle = 2,
        }

        /// <summary>
        /// One stream kept from the ffprobe output. sid holds the ffprobe stream index used in
        /// "-map 0:sid", and fps_num/fps_den are the two halves of a frame-rate fraction such as
        /// 30000/1001.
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
            public string codec;
            public string profile;
            /// <summary>
            /// Holds the stream's nb_frames frame count, not a stream count. A value of 0 means
            /// unknown, and GenerateArgsFromParsedVideo then estimates the frame count from
            /// duration and frame rate.
            /// </summary>
            public long nb_streams = 0;
        };

        /// <summary>
        /// Format-level values and per-type counters from ffprobe. streams_num is incremented
        /// together with each streams.Add, so it equals streams.Count.
        /// </summary>
        public class InputParams
        {
            public char[] format;
            public double duration;
            public int bit_rate;
            public Int64 size;
            public int streams_num;
            public int vstreams_num = 0;
            public int astreams_num = 0;
            public int substreams_num = 0;
            public List<StreamParams> streams;
            public InputParams()
            {
                streams = new List<StreamParams>();
            }
        };

        /// <summary>
        /// Kept as fields so that Cancel and the finalizer can kill a running child process from
        /// another thread.
        /// </summary>
        private Process ffmpegProcess = null;
        private Process ffprobeProcess = null;

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Changed through setState so that OnStateChanged fires. It is read by the worker, by the
        /// ffmpeg event handlers and by Cancel.
        /// </summary>
        public ConversionState _state;
        private BackgroundWorker _worker;
        private int _percent;
        /// <summary>
        /// Gathers ffprobe stdout line by line until end of stream, and is then deserialized as one
        /// JSON document. It is never cleared.
        /// </summary>
        private StringBuilder output=new StringBuilder();

        // Source paramteres
        public string VideoFile { get; set; }
        public VideoQuality Quality { get; set; }
        public SaveLocation Location { get; set; }
        public InputParams _inputParams { get; set; }

        // Target parameters
        public long MaxFrames { get; set; }
        /// <summary>
        /// Last progress percentage, written both by _worker_ProgressChanged and by errorReceived
        /// as it parses ffmpeg output.
        /// </summary>
        public int percent { get { return _percent; } }
        public string DestVideoPath { get; set; }
        private string TempVideoPath { get; set; }
        public string Id;
        #endregion

        #region HELPERS

        

        /// <summary>
        /// Public so that other code can serialize with the temp-file copy and delete done in
        /// _worker_RunWorkerCompleted.
        /// </summary>
        public object resource_lock = new object();

        /// <summary>
        /// Id has no initializer, so it is always null here and every instance gets a new GUID
        /// string. _inputParams starts empty and stays empty until a parse finishes.
        /// </summary>
        public ConvertVideoEngine(VideoQuality quality, string videoFile, SaveLocation location)
        {
            if (Id == null)
            {
                Id = System.Guid.NewGuid().ToString();
            }
            this.Quality = quality;
            this.VideoFile = videoFile;
            this.Location = location;
            this._inputParams = new InputParams();
        }

        public delegate void ConversionChangedEventHandler(object sender, int progressValue);
        public delegate void ParsingCompletedEventHandler(object sender, ConversionState newState);
        public delegate void StateChangedEventHandler(object sender, ConversionState newState);
        public delegate void ConversionCompletedEventHandler(object sender, RunWorkerCompletedEventArgs result);
        public delegate void ConversionFailedEventHandler(object sender, ConversionState state);
        public delegate void OnVideoAddedToiTunes(object sender);

        /// <summary>
        /// Raises OnStateChanged synchronously on the calling thread. That may be the worker
        /// thread, an ffprobe output thread or the ffmpeg Exited thread, so handlers must marshal
        /// to the UI themselves.
        /// </summary>
        public void setState(ConversionState value)
        {
            _state = value;
            if(OnStateChanged!=null)
                OnStateChanged(this, value);
        }

        /// <summary>
        /// Sets the AddedToiTunes state, which raises OnStateChanged, before raising
        /// OnVideoAddedToITunes, so listeners see the new state first.
        /// </summary>
        public void setiTunesAdded()
        {
            setState(ConversionState.AddedToiTunes);
            if (OnVideoAddedToITunes != null)
                OnVideoAddedToITunes(this);
        }

        /// <summary>
        /// Reports a parse outcome without storing it in _state, which stays Analyzing after a
        /// successful parse. Failed and Corrupted also raise OnConversionFailed.
        /// </summary>
        private void setParsingState(ConversionState value)
        {
            if(OnParsingComplete!=null)
                OnParsingComplete(this, value);
            if(value==ConversionState.Failed || value==ConversionState.Corrupted)
                OnConversionFailed(this,value);
        }

        /// <summary>
        /// An engine already cancelled returns here without creating a worker, so no completion or
        /// failure event follows. The location and quality arguments drive the destination folder
        /// and the encoding settings, but the completion handler checks the Location property
        /// instead.
        /// </summary>
        public void Start(SaveLocation location, VideoQuality quality)
        {
            if(_state==ConversionState.Cancelled)
            {
                return;
            }

            // A new worker is created on each call, and its completion handler runs on the thread
            // whose synchronization context was current when RunWorkerAsync was called.
            _worker = new BackgroundWorker();
            _worker.WorkerSupportsCancellation = true;
            _worker.WorkerReportsProgress = true;
            _worker.DoWork += _worker_DoWork;
            _worker.ProgressChanged += _worker_ProgressChanged;
            _worker.RunWorkerCompleted += _worker_RunWorkerCompleted;

            var parameters = new object[] { location, quality };
            _worker.RunWorkerAsync(parameters);
        }

        /// <summary>
        /// Runs after DoWork returns, which is after ffmpeg has exited because
        /// ConvertVideoUsingFFMpeg blocks. The branch taken depends only on _state: the failure
        /// states clean up, Converted publishes the file, and any other state does nothing.
        /// </summary>
        private void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (_state == ConversionState.Failed || _state == ConversionState.Cancelled || _state == ConversionState.Corrupted)
            {
                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(resource_lock, ref lockTaken);
                        File.Delete(TempVideoPath);
                        OnConversionFailed(this,_state);
                        // Returning inside the try still runs the finally, so the lock is
                        // released.
                        return;
                    }
                    catch { }
                    finally
                    {
                        if (lockTaken)
                        {
                            Monitor.Exit(resource_lock);
                        }
                    }
            }
            else if (_state == ConversionState.Converted)
            {
                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(resource_lock, ref lockTaken);
                        // Copy with overwrite and then delete stands in for a move. DestVideoPath
                        // was already chosen as a name that did not exist in DoWork.
                        File.Copy(TempVideoPath, DestVideoPath, true);
                        File.Delete(TempVideoPath);
                    }
                    catch (UnauthorizedAccessException ex2)
                    {
                        // the source video is under directory Windows (or other can not be writtern directory)
                        string fileName = Path.GetFileName(DestVideoPath);
                        // When the chosen folder cannot be written, the output goes to the Desktop
                        // under a non-duplicated name. DestVideoPath is updated so that the iTunes
                        // step and the completion listeners see where the file actually went.
                        DestVideoPath = FileUtils.createNonDuplicatedFilename(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), fileName);
                        File.Copy(TempVideoPath, DestVideoPath, true);
                        File.Delete(TempVideoPath);
                    }
                    catch (Exception ex)
                    {
                        // Other copy errors are only logged, and the flow below still continues to
                        // the iTunes step or the completion event.
                        Logging.PTLog("An unexpected error occurred while copying to destination video path",ex);
                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            Monitor.Exit(resource_lock);
                        }
                    }
                
                // continue with iTunes intergeration 
                // if the save location was for iTunes
                if (Location == SaveLocation.ITunes) {
                    // The iTunes hand-off runs on a separate thread, and OnConversionCompleted is
                    // not raised in this branch.
                    new Thread(() =>
                    {
                        iTunes.Instance.AddFileToiTunes(this);
                    }).Start();
                    return;
                }
                OnConversionCompleted(this, e);
            }
        }

        /// <summary>
        /// Stores the worker's reported percentage and forwards it to OnConversionProgress.
        /// </summary>
        private void _worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            _percent = e.ProgressPercentage;
                    OnConversionProgress(sender, e.ProgressPercentage);
        }

        /// <summary>
        /// Runs on a thread-pool thread. Failures are stored in e.Result and recorded as Failed,
        /// except when the state is already Cancelled.
        /// </summary>
        private void _worker_DoWork(object sender, DoWorkEventArgs e)
        {
            object[] param = (object[])e.Argument;
            try
            {
                SaveLocation location = (SaveLocation)param[0];
                VideoQuality quality = (VideoQuality)param[1];

                // Starts from the source path, and is replaced below by a free .mp4 name in the
                // target folder.
                DestVideoPath = VideoFile;
                string userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                string videoName = Path.GetFileNameWithoutExtension(VideoFile);
                string dir = Path.GetDirectoryName(VideoFile);
                string fnl = string.Empty;
                if (location == SaveLocation.ITunes)
                {
                    // For the iTunes location, output goes to the Home Videos folder under the
                    // user profile instead of next to the source file.
                    dir = Path.Combine(userProfile, "Music\\iTunes\\iTunes Media\\Home Videos");
                    // home videos directory in iTunes might not exist
                    if (!Directory.Exists(dir))
                    {
                        try
                        {
                            Directory.CreateDirectory(dir);
                        }
                        catch (Exception ex)
                        {
                            // The Cancelled check keeps a user cancel from being turned into
                            // Failed.
                            Logging.PTLog( Strings.errHomeVideoiTunes, ex.Data);
                            e.Result = ex;
                            if (_state != ConversionState.Cancelled)
                                setState(ConversionState.Failed);
                            return;
                        }
                    }
                }
                int i = 0;
                do
                {
                    // Tries name.mp4, then name(1).mp4, name(2).mp4 and so on. For example,
                    // converting clip.mp4 in its own folder yields clip(1).mp4, because clip.mp4
                    // already exists, so the source is never overwritten.
                    fnl = Path.Combine(dir, videoName + (i == 0 ? string.Empty : "(" + i + ")") + ".mp4");
                    i++;
                }
                while (File.Exists(fnl));
                
                // The final name is chosen before conversion starts, so another file could take it
                // before the copy; the copy overwrites in that case.
                DestVideoPath = fnl;

                    // ffmpeg writes to a GUID-named file in the temp folder, and the completion
                    // handler copies it to DestVideoPath afterwards.
                    TempVideoPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".mp4");
                    // Builds the arguments and also sets MaxFrames, which errorReceived needs in
                    // order to compute percentages during the run.
                    List<string> VideoArguments = GenerateArgsFromParsedVideo(VideoFile, TempVideoPath, quality);
                    ConvertVideoUsingFFMpeg(VideoArguments);
            }
            catch (Exception ex)
            {
                e.Result = ex;
                Logging.PTLog(Strings.errHomeVideoiTunes,ex.Data);
                // Any exception, including a failed cast of the worker arguments, ends here. The
                // Cancelled state is kept if it is already set.
                if (_state != ConversionState.Cancelled)
                {
                    setState(ConversionState.Failed);
                }
                return;
            }
        }


        #endregion

        #region ANALYSIS
        /// <summary>
        /// Returns at once. The outcome arrives later through OnParsingComplete or
        /// OnConversionFailed, raised on an ffprobe output thread.
        /// </summary>
        public void ParseVideoParams(string videofile)
        {
            setState(ConversionState.Analyzing);
            new Thread(() =>
            {
                GetVideoParams(videofile);
            }).Start();
        }

        private void GetVideoParams(string videofile)
        {
            VideoFile = videofile;
            DestVideoPath = videofile;
            ProcessStartInfo pi = new ProcessStartInfo();
            // Asks ffprobe for the container format and every stream as one JSON document on
            // stdout. The path is quoted because the arguments form a single command line.
            pi.Arguments = String.Format("-print_format json -show_format -show_streams -i \"{0}\"", videofile);
            pi.RedirectStandardOutput = true;
            pi.FileName = FFPROBE_PATH;
            pi.WorkingDirectory = BASE_PATH;
            pi.UseShellExecute = false;
            pi.CreateNoWindow = true;

            var buffer = new StringBuilder();
            var error = new StringBuilder();

            ffprobeProcess = new Process();
            try
            {
                ffprobeProcess = Process.Start(pi);
                IsRunning = true;
                // The handler is attached before BeginOutputReadLine, so no output line is missed.
                // The final callback, which has null Data, triggers the parse.
                ffprobeProcess.OutputDataReceived += (sender, e) => { parsingReceived(sender, e); };

                ffprobeProcess.BeginOutputReadLine();
                // With asynchronous reading, WaitForExit with no timeout also waits until the
                // redirected output has been fully delivered.
                ffprobeProcess.WaitForExit();
                ffprobeProcess = null;
            }
            catch (Exception ex)
            {
                // If Process.Start throws, for example when ffprobe.exe is missing, the field
                // still holds the unstarted Process created above, so Close has an object to act
                // on.
                Logging.PTLog( Strings.errExtractVideoParams, ex.Message);
                ffprobeProcess.Close();
                ffprobeProcess = null;
                setParsingState(ConversionState.Failed);
            }
        }

        /// <summary>
        /// Each non-null line is buffered. The null line that ends the stream starts the
        /// deserialization and the stream analysis.
        /// </summary>
        private void parsingReceived(object sender, DataReceivedEventArgs e)
        {
            CultureInfo en = CultureInfo.InvariantCulture;
            try
            {
                if (e.Data != null)
                {
                    output.AppendLine(e.Data);
                }
                else
                {
                    // run through the output
                    var jsonSerialiser = new JavaScriptSerializer();
                    // JavaScriptSerializer maps JSON objects to Dictionary<string, object> and
                    // arrays to object[], and the casts below depend on this.
                    var jsonResult   = jsonSerialiser.DeserializeObject(output.ToString()) as System.Collections.Generic.IDictionary<string, object>;
                    // checl if the output has any data
                    if (jsonResult == null || jsonResult.Count == 0)
                    {
                        setState(ConversionState.Failed);
                        OnConversionFailed(this, ConversionState.Failed);
                        return;
                    }

                    // check the format of the video, and collect needed values
                    IDictionary<string, object> format = jsonResult["format"] as IDictionary<string, object>;
                    // A missing "format" or "streams" key throws from the indexer, and the catch
                    // at the end reports Failed.
                    if(format.ContainsKey("duration"))
                    {
                        _inputParams.duration = Convert.ToDouble(format["duration"],en);
                    }
                    if(format.ContainsKey("bit_rate"))
                    {
                        _inputParams.bit_rate = Convert.ToInt32(format["bit_rate"],en);
                    }
                    if (format.ContainsKey("size"))
                    {
                        _inputParams.size = Convert.ToInt64(format["size"],en);
                        // The size key is used here only to reset listeners' progress to 0.
                        OnConversionProgress(this, 0);
                    }

                    // loop through all streams, and count the number of audio and video streams
                    object[] streams = jsonResult["streams"] as object[];
                    // Streams without a codec_type are skipped without being counted or mapped.
                    foreach (Dictionary<String, object> d in streams)
                    {
                        StreamParams sp = new StreamParams();

                        if (d.ContainsKey("codec_type"))
                        {
                            if (d["codec_type"].Equals("video"))
                            {
                                //ignore screenshots video, let them loose
                                if (d.ContainsKey("width") && Convert.ToInt32(d["width"],en) == 0)
                                {
                                    continue;
                                }
                                if(d.ContainsKey("disposition"))
                                {
                                    var disp = d["disposition"] as Dictionary<string,Object>;
                                    if (Convert.ToBoolean(disp["attached_pic"]))
                                    {
                                        continue;
                                    }
                                }
                                sp.type = StreamType.StreamTypeVideo;
                                _inputParams.vstreams_num += 1;
                            }
                            else if (d["codec_type"].Equals("audio"))
                            {
                                sp.type = StreamType.StreamTypeAudio;
                                _inputParams.astreams_num += 1;
                            }
                            else if (d["codec_type"].Equals("subtitle") && !d["codec_name"].Equals("dvd_subtitle"))
                            {
                                sp.type = StreamType.StreamTypeSubtitle;
                                _inputParams.substreams_num += 1;
                            }
                            else continue;

                            if (d.ContainsKey("index"))
                            {
                                sp.sid = Convert.ToInt32(d["index"], en);
                            }
                            if (d.ContainsKey("codec_name"))
                            {
                                sp.codec = (String)d["codec_name"];
                            }
                            if (d.ContainsKey("profile"))
                            {
                                sp.profile = (String)d["profile"];
                            }
                            if (d.ContainsKey("width"))
                            {
                                sp.width = Convert.ToInt32(d["width"],en);
                            }
                            if (d.ContainsKey("height"))
                            {
                                sp.height = Convert.ToInt32(d["height"],en);
                            }
                            if (d.ContainsKey("r_frame_rate"))
                            {
                                // Splits a fraction such as "30000/1001" into fps_num 30000 and
                                // fps_den 1001.
                                string[] r_frame_rate = ((String)d["r_frame_rate"]).Split(new[] { '/' });
                                sp.fps_num = Convert.ToInt32(r_frame_rate[0],en);
                                sp.fps_den = Convert.ToInt32(r_frame_rate[1],en);

                                // some videos may have invalid r_frame_rate, for example with value 0/0, then 
                                // use avg_frame_rate
                                if (sp.fps_den == 0 && sp.fps_num == 0 && d.ContainsKey("avg_frame_rate"))
                                {
                                    string[] avg_frame_rate = ((String)d["avg_frame_rate"]).Split(new[] { '/' });
                                    sp.fps_num = Convert.ToInt32(avg_frame_rate[0],en);
                                    sp.fps_den = Convert.ToInt32(avg_frame_rate[1],en);
                                }
                            }



                            // if there are no audio or no video streams in the input, then its most probably an un-supported video
                            if (_inputParams.vstreams_num == 0 && _inputParams.astreams_num == 0)
                            {
                                // Corrupted goes through setParsingState, which also raises
                                // OnConversionFailed, and parsing stops without reporting Parsed.
                                setParsingState(ConversionState.Corrupted);
                                return;
                            }

                            if(d.ContainsKey("bit_rate"))
                            {
                                sp.bit_rate = Convert.ToInt32(d["bit_rate"],en); 
                            }
                            if(d.ContainsKey("sample_rate"))
                            {
                                sp.sample_rate = Convert.ToInt32(d["sample_rate"],en);
                            }
                            if(d.ContainsKey("nb_frames"))
                            {
                                // Stores the frame count, which later serves as the progress
                                // denominator ahead of the duration-based estimate.
                                sp.nb_streams = Convert.ToInt64(d["nb_frames"],en);

                            }

                            _inputParams.streams.Add(sp);
                            _inputParams.streams_num += 1;
                        }
                    }
                    // Reports Parsed only after all streams are read. _state itself is not
                    // changed.
                    setParsingState(ConversionState.Parsed);
                }
            }
            catch (Exception ex1)
            {
                // Conversion errors, missing keys and failed casts all end here as Failed.
                Logging.PTLog("An error occurred while parsing data from video",ex1);
                setParsingState(ConversionState.Failed);
            }
        }
        #endregion

        #region CONVERSION
        /// <summary>
        /// _state is set to Cancelled first, so the exit-code check in ConvertVideoUsingFFMpeg and
        /// the catch blocks in DoWork do not replace it with Failed. If ffmpeg has not started yet,
        /// that flag alone makes ConvertVideoUsingFFMpeg return early.
        /// </summary>
        public void Cancel()
        {
            setState(ConversionState.Cancelled);

            if (ffmpegProcess != null)
            {
                try
                {
                    // The failure event is raised before the process is killed.
                    // _worker_RunWorkerCompleted later deletes the temp file because the state is
                    // Cancelled.
                    OnConversionFailed(this, ConversionState.Cancelled);
                    ffmpegProcess.CancelErrorRead();
                    // Killing ffmpeg makes WaitForExit in ConvertVideoUsingFFMpeg return, which
                    // lets DoWork finish.
                    ffmpegProcess.Kill();
                    IsRunning = false;
                    _worker.CancelAsync();
                }
                catch (Exception ex2)
                {
                    //nothing to do
                }
            }
        }

        /// <summary>
        /// Blocks until ffmpeg exits. The list is joined with spaces, which is why paths were
        /// wrapped in quotes and why some entries hold two tokens, such as "-map 0:1".
        /// </summary>
        public void ConvertVideoUsingFFMpeg(List<string> video_args)
        {
            if (_state == ConversionState.Cancelled)
            {
                IsRunning = false;
                return;
            }
            setState(ConversionState.Converting);

            ProcessStartInfo pi = new ProcessStartInfo();
            pi.Arguments = string.Join(" ", video_args);
            // ffmpeg writes its progress and stats lines to stderr, so stderr is the stream parsed
            // by errorReceived.
            pi.RedirectStandardError = true;
            pi.FileName = FFMPEG_PATH;
            pi.WorkingDirectory = BASE_PATH;
            pi.UseShellExecute = false;
            pi.CreateNoWindow = true;
            
            ffmpegProcess = new Process();
            try
            {
                ffmpegProcess = Process.Start(pi);
                ffmpegProcess.EnableRaisingEvents = true;
                IsRunning = true;
                // EnableRaisingEvents must be true for Exited to fire. Exited and
                // ErrorDataReceived run on thread-pool threads.
                ffmpegProcess.Exited += FfmpegProcess_Exited;
                ffmpegProcess.ErrorDataReceived += (sender, e) => { errorReceived(sender, e); };

                ffmpegProcess.BeginErrorReadLine();
                ffmpegProcess.WaitForExit();
                // errorReceived sets Converted when it sees the summary line, so a nonzero exit
                // counts as Failed only if that line was never seen and the state was not changed
                // to Cancelled.
                if (ffmpegProcess.ExitCode != 0 && _state == ConversionState.Converting)
                {
                    setState(ConversionState.Failed);
                }
            }
            catch
            {
                // the process exit with error, so, display the error
                // on the main thread (UI)
                try
                {
                    // Kill throws InvalidOperationException when the process never started, and
                    // that exception is ignored here.
                    setState(ConversionState.Failed);
                    ffmpegProcess.Kill();
                    IsRunning = false;
                }
                catch(System.InvalidOperationException) { }
            }
            finally
            {
                IsRunning = false;
            }
        }

        /// <summary>
        /// Raises OnStateChanged again with the current state, so listeners get a notification when
        /// ffmpeg exits.
        /// </summary>
        private void FfmpegProcess_Exited(object sender, EventArgs e)
        {
            try
            {
                setState(_state);
                IsRunning = false;
            }
            catch (System.InvalidOperationException) { }
        }

        /// <summary>
        /// Parses ffmpeg stats lines. For example, "frame=  250 fps= 25 ..." gives the substring
        /// "frame=  250 ", the part after '=' trims to 250, and with MaxFrames 1000 the result is
        /// 25 percent.
        /// </summary>
        internal void errorReceived(object sender, DataReceivedEventArgs e)
        {
            int percentage = 0;
            Int64 tMaxFames = MaxFrames;
            int frames = 0;

            // check if the process has started coverting the files
            if (!String.IsNullOrEmpty(e.Data))
            {
                // search for frames information in furthur tokens
                int fIdx = e.Data.IndexOf("frame=");
                if (fIdx != -1)
                {
                    // search for frame information till fps information
                    int fpsIdx = e.Data.IndexOf("fps");

                    if (fpsIdx != -1)
                    {
                        string tFrames = e.Data.Substring(fIdx, fpsIdx - fIdx);

                        string[] splitFrames = tFrames.Split('=');

                        tFrames = splitFrames[1].Trim();

                        frames = Convert.ToInt32(tFrames);
                    }
                }

                if (frames != 0)
                {
                    percentage = (int) (((double)frames / (double)tMaxFames)*100.0);
                    OnConversionProgress(sender, percentage);
                    _percent = percentage;
                }

                // The "video:" marker appears in ffmpeg's final size summary, so either the
                // summary or a computed 100 percent marks the run as Converted.
                if (percentage == 100 || e.Data.IndexOf("video:") != -1)
                {
                    setState(ConversionState.Converted);
                }
            }
        }

        /// <summary>
        /// Also resets MaxFrames and recomputes it as the largest frame count over all video
        /// streams, so it must run before ffmpeg starts.
        /// </summary>
        public List<string> GenerateArgsFromParsedVideo(String srcPath, String dstPath, VideoQuality videoQuality)
        {
            List<string> args = new List<string>();

            args.Add("-hide_banner");
            args.Add("-stats");
            args.Add("-y");

            args.Add("-i");
            args.Add(String.Format("\"{0}\"", srcPath));

            // The numeric value of VideoQuality is used as a height limit, with a 16:9 width
            // limit. For example, 1080 gives (1080*16)/9 = 1920.
            int vheightLimit = (int) videoQuality; // video height limit
            int vwidthLimit = (vheightLimit*16)/9; // video width limit

            // add streams to the mpeg4 container
            for (int i = 0; i < _inputParams.streams_num; i++)
            {
                // Mappings follow the order of _inputParams.streams, so the Nth kept video, audio
                // or subtitle stream becomes output stream N of its type, matching vid, aid and
                // subid below.
                args.Add("-map "+String.Format("0:{0}", _inputParams.streams[i].sid));
            }

            MaxFrames = 0;


            // configure each input stream
            int vid = 0;
            int aid = 0;
            int subid = 0;
            for (int i = 0; i < _inputParams.streams_num; i++)
            {
                StreamParams sp = _inputParams.streams[i];
                if (sp.type == StreamType.StreamTypeVideo)
                {
                    // A video stream without a usable frame rate still has a -map entry above, but
                    // gets no codec option and does not advance vid.
                    if (sp.fps_num != 0 && sp.fps_den != 0)
                    {
                        Int64 curMaxFrames = 0;
                        // check whether the stream has specified number of frames
                        if (sp.nb_streams == 0)
                        {
                            // Example: a duration of 60.0 at 30000/1001 gives 60 * 30000 / 1001 =
                            // 1798.2, truncated to 1798 frames.
                            curMaxFrames = (Int64)((double)_inputParams.duration * (double)sp.fps_num / (double)sp.fps_den);
                        }
                        else curMaxFrames = sp.nb_streams;

                        if (curMaxFrames > MaxFrames) MaxFrames = curMaxFrames;

                        // conevrt video
                        // do NOT convert H.264/AVC videos to H.264/MPEG-4 part 10/AVC since native mp4 does not support H.264/AVC
                        if (sp.codec.Contains("h264") && sp.width <= vwidthLimit && sp.height <= vheightLimit)
                        {
                            args.Add(String.Format("-c:v:{0} ", vid) + "copy");
                        }
                        else
                        {
                            int vwidth = sp.width;
                            int vheight = sp.height;

                            // adjust output width and height to respect the limits
                            if (vwidth > vwidthLimit || vheight > vheightLimit)
                            {
                                // The larger ratio decides which side is clamped, and the other
                                // side is scaled and rounded up to a multiple of 8. Example:
                                // 1920x800 with limits 1280x720 gives ratio_w 1.5 and ratio_h
                                // 1.11, so the width becomes 1280 and the height becomes 800/1.5 =
                                // 533, then (533+7)&~7 = 536.
                                float ratio_w = (float)vwidth / vwidthLimit;
                                float ratio_h = (float)vheight / vheightLimit;

                                if (ratio_w > ratio_h)
                                {
                                    vwidth = vwidthLimit;
                                    vheight = (((int)(vheight / ratio_w)) + 7) & (~7);
                                }
                                else
                                {
                                    vwidth = (((int)(vwidth / ratio_h)) + 7) & (~7);
                                    vheight = vheightLimit;
                                }
                            }

                            // calculate video bitrate
                            int bitrate = _minBitrate;
                            if (_inputParams.bit_rate > _maxBitrate) bitrate = _maxBitrate;
                            // Traced through both lines, the rate is 4,000,000 when the input
                            // bit_rate is below 4,000,000. Otherwise it is 6,000,000 for
                            // VideoQualityHigh and 4,000,000 for any other quality.
                            if (_inputParams.bit_rate >= _minBitrate) bitrate = videoQuality == VideoQuality.VideoQualityHigh ? 6000000 : 4000000;
                            args.Add("-s");
                            args.Add(String.Format("{0}x{1}", vwidth, vheight));
                            args.Add(String.Format("-c:v:{0}", vid));
                            // h264_mft is ffmpeg's Media Foundation H.264 encoder, so re-encoding
                            // depends on an ffmpeg build that includes it.
                            args.Add("h264_mft");
                            args.Add(String.Format("-b:v:{0}", vid));
                            args.Add(bitrate.ToString());

                        }

                        vid++;
                    }
                    else continue;

                }
                else if (sp.type == StreamType.StreamTypeAudio)
                {
                    // AAC audio is copied as is, and any other codec is re-encoded to AAC at 192k.
                    if (sp.codec.Contains("aac"))
                    {
                        args.Add(String.Format("-c:a:{0}", aid));
                        args.Add("copy");
                    }
                    else
                    {
                        args.Add(String.Format("-c:a:{0}", aid));
                        args.Add("aac_mft");

                        args.Add(String.Format("-b:a:{0}", aid));
                        args.Add("192k");

                        // A rate below 44100 Hz is raised to 44100, exactly 44100 or 48000 is
                        // kept, and anything else becomes 48000. For example, 22050 becomes 44100
                        // and 96000 becomes 48000, while a missing sample_rate (0) becomes 44100.
                        if (sp.sample_rate < 44100)
                        {
                            args.Add("-ar 44100");
                        }
                        else if ((sp.sample_rate > 44100 && sp.sample_rate < 48000) || sp.sample_rate > 48000)
                        {
                            args.Add("-ar 48000");
                        }
                    }

                    aid++;

                }
                else
                {
                    // Each kept subtitle stream is converted to mov_text, the text subtitle format
                    // that MP4 accepts.
                    args.Add(String.Format("-c:s:{0}", subid));
                    args.Add("mov_text");
                    subid++;

                }
            }

            // no need for video/audio/subtitles
            if (_inputParams.vstreams_num == 0) args.Add("-vn");
            // The counts from the parse add flags that disable any stream type the input lacks.
            // -dn always drops data streams.
            if (_inputParams.astreams_num == 0) args.Add("-an");
            if (_inputParams.substreams_num == 0) args.Add("-sn");
            args.Add("-dn");

            // set output file
            args.Add(String.Format("\"{0}\"", dstPath));
            return args;
        }
        #endregion

        /// <summary>
        /// Kills a still-referenced child process when the engine is collected. ffprobeProcess is
        /// set to null after a normal exit, so usually only a running ffmpeg is affected, and any
        /// error is ignored.
        /// </summary>
        ~ConvertVideoEngine()
        {
            try
            {
                if (ffprobeProcess != null)
                    ffprobeProcess.Kill();
                if (ffmpegProcess != null)
                    ffmpegProcess.Kill();
            }
            catch { }
        }
    }
}
