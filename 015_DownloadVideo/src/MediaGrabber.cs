/*
 * Wraps an external command-line downloader to fetch a video page's media and save it into the
 * user's Downloads folder, reporting progress through state changes and events. Start runs the
 * downloader in JSON-dump mode on a worker thread (getVideoInfo), which picks the best video and
 * audio streams with findBestFormats. It then resolves a unique target file and hands the chosen
 * URLs to a VideoAudioMerger. The merger's callbacks drive the state machine and the progress
 * events, with a 300 ms timer limiting how often progress is raised. Cancel stops whichever stage
 * is active: the analysis process or the merger.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Threading;
using ToolboxCommon;
using ToolboxCommon.Updater;

namespace DownloadVideo
{
	public class MediaGrabber
	{
		/// <summary>
		/// Lifecycle reported through StateChanged, from analysis through download and merge to a
		/// finished, failed or cancelled end.
		/// </summary>
		public enum State
		{
			StateNotStarted,
			StateAnalyzing,
			StateAnalyzed,
			StateAnalyzingFailed,
			StateServerConnectionUnavailable,
			StateConnectionFailed,
			StateDownloading,
			StateVideoAudioMerging,
			StateVideoAudioMergeFailed,
			StateFinished,
			StateCancelled
		}

		public delegate void StateChangedEventHandler(State newState);

		public delegate void DownloadCompletedEventHandler(MediaGrabber grabber);

		public delegate void DownloadProgressEventHandler(int percent);
		
		public delegate void DownloadFailedEventHandler(MediaGrabber grabber, Exception error);
		
		public delegate void DownloadCancelledEventHandler();

		/// <summary>
		/// Protocols accepted from the format list; their names, not their values, are matched
		/// against each format's lowercased "protocol" text.
		/// </summary>
		internal enum Formats
		{
			http,
			https,
			http_dash_segments,
		}

		const string UTUBE_CONNECTION_FAILED = "10060";
		const string UTUBE_DL_DATA_FAILED = "11001";
		const string _downloadLibName = "dl.exe";
		/// <summary>
		/// Holds "http", "https" and "http_dash_segments", so a format whose protocol is any other
		/// text is ignored by findBestFormats.
		/// </summary>
		private static readonly string[] SupportedFmt = Enum.GetNames(typeof(Formats));

		public event StateChangedEventHandler StateChanged;
		public event DownloadCompletedEventHandler DownloadCompleted;
		public event DownloadProgressEventHandler DownloadProgress;
		internal event Action<int, long> MergeProgress;
		public event DownloadFailedEventHandler DownloadFailed;
		public event DownloadCancelledEventHandler DownloadCancelled;

		int _percent = 0;
		long _totalBytesToReceive = 0;
		long _bytesReceived = 0;
		State _state = State.StateNotStarted;
		string _targetPath = null;
		Process _process = null;
		VideoAudioMerger _merger = null;
		VideoQuality _quality;
		string _pageURL = null;
		DispatcherTimer _throttleTimer = null;
		string _thumbnailURL = null;
		/// <summary>
		/// Snapshot of the preference taken at Start; findBestFormats may switch it from
		/// Mp4LowerQuality to ConvertToMp4, and that changed value then decides the file extension
		/// and is passed to the merger.
		/// </summary>
		ConvertOptions _usedConvertOptions;

		public State state
		{
			get { return _state; }
		}

		public string pageURL
		{
			get { return _pageURL; }
		}

		public string targetPath { get { return _targetPath; } }
		public string targetName
		{
			get
			{
				return Path.GetFileName(_targetPath);
			}
		}
		public long totalBytesToReceive { get { return _totalBytesToReceive; } }
		public long bytesReceived { get { return _bytesReceived; } }
		public int percent { get { return _percent; } }
		public string id { get; set; }

		public MediaGrabber(VideoQuality qual, string pageURL)
		{
			if (id == null)
			{
				// Every instance gets a fresh GUID string as its id here; the public setter can
				// replace it later.
				id = Guid.NewGuid().ToString();
			}
			_quality = qual;
			_pageURL = pageURL;
			// A DispatcherTimer raises Tick on the dispatcher of the thread that created it, so
			// progress events reach subscribers on that thread.
			_throttleTimer = new DispatcherTimer();
			_throttleTimer.Interval = TimeSpan.FromMilliseconds(300);
			_throttleTimer.Tick += _throttleTimer_Tick;
		}

		void setState(State value)
		{
			_state = value;
			if (StateChanged != null)
			{
				StateChanged(value);
			}
		}

		/// <summary>
		/// Only useful after Start has analysed the page, since _thumbnailURL is filled by
		/// getVideoInfo. The caller owns the returned temp file; on a failed download the temp file
		/// is deleted and null is returned.
		/// </summary>
		public async Task<string> GetThumbnailPath()
		{
			// Some sites maybe has no thumbnails
			if (!string.IsNullOrEmpty(_thumbnailURL))
			{
				string thumbnailPath = Path.GetTempFileName();
				using (var client = new WebClient())
				{
					try
					{
						await client.DownloadFileTaskAsync(_thumbnailURL, thumbnailPath);
						return thumbnailPath;
					}
					catch
					{
						try
						{
							File.Delete(thumbnailPath);
						}
						catch { }
					}
				}
			}
			return null;
		}

		public async void Start()
		{
			setState(State.StateAnalyzing);
			string videoURL = null, audioURL = null, videoFmt = null, audioFmt = null, videoFileName = null;
			Formats format = Formats.http;
			Exception exception = null;
			string ext = null;
			bool neeedAudioConvertion = false;
			_usedConvertOptions = App.Prefs.ConvertOptions;
			// Analysis blocks on the external process, so it runs on the thread pool. The out
			// values land in these locals and in _thumbnailURL before the awaited continuation
			// reads them.
			State state = await Task.Run(() => { return getVideoInfo(out videoURL, out audioURL, out videoFmt, out audioFmt, out videoFileName,
				out _thumbnailURL, out format, out ext, out neeedAudioConvertion, out exception); });

			// The analysis process has ended, so Cancel must no longer try to kill it.
			_process = null;
			if (state == State.StateCancelled)
			{
				if (DownloadCancelled != null) DownloadCancelled();
				setState(State.StateCancelled);
				return;
			}
			if (state == State.StateAnalyzed)
			{
				var basePath = NativeStuff.GetDownloadsFolder();
				if (basePath == null)
				{
					DownloadFailed(this, null);
					return;
				}
				_targetPath = Path.Combine(basePath, videoFileName);
				int num = 1;
				// Name collisions get a numbered suffix: if "Clip.mp4" exists the target becomes
				// "Clip (1).mp4", then "Clip (2).mp4", until an unused name is found.
				while ((File.Exists(_targetPath)))
				{
					var name = string.Format("{0} ({1}){2}", Path.GetFileNameWithoutExtension(videoFileName), num, Path.GetExtension(videoFileName));
					_targetPath = Path.Combine(NativeStuff.GetDownloadsFolder(), name);
					num++;
				}
				// videoInfoState is StateAnalyzed here and is passed on so startDownloader can set
				// it as the final state if the completion handler did not set StateFinished.
				startDownloader(videoURL, audioURL, videoFmt, audioFmt, _targetPath, format, ext, neeedAudioConvertion, state);
			}
			else
			{
				setState(state);
				DownloadFailed(this, exception);
			}
		}

		/// <summary>
		/// Runs the download and optional merge, then turns the outcome into a state. On any
		/// failure except cancellation the partial file is deleted after DownloadFailed is raised.
		/// </summary>
		async void startDownloader(string videoURL, string audioURL, string videoFmt, string audioFmt,
			string targetPath, Formats proto, string ext, bool neeedAudioConvertion, State videoInfoState)
		{
			setState(State.StateDownloading);
			_merger = new VideoAudioMerger();
			_merger.MergeStarted += merger_MergeStarted;
			_merger.OperationCompleted += merger_DownloadFileCompleted;
			_merger.DownloadProgressChanged += merger_DownloadProgressChanged;
			_merger.MergeProgressChanged += merger_MergeProgressChanged;
			try
			{
				await _merger.DownloadVideoAudioTaskAsync(videoURL, audioURL, videoFmt, audioFmt, neeedAudioConvertion, _pageURL, proto, ext, targetPath, _usedConvertOptions);
				// Succeeding sets the state to the analysis result unless the completion handler
				// has already set StateFinished.
				if (_state != State.StateFinished)
					setState(videoInfoState);
			}
			catch (Exception ex)
			{
				var webEx = ex as WebException;
				if (webEx != null)
				{
					// An HTTP protocol error from the server maps to
					// StateServerConnectionUnavailable; other network statuses map to
					// StateConnectionFailed.
					if (webEx.Status == WebExceptionStatus.ProtocolError)
					{
						setState(State.StateServerConnectionUnavailable);
					}
					else if (webEx.Status == WebExceptionStatus.RequestCanceled)
					{
						// Cancellation is reported as cancelled rather than failed, so
						// DownloadFailed is not raised on this path.
						setState(State.StateCancelled);
						if (DownloadCancelled != null) DownloadCancelled();
						try
						{
							File.Delete(targetPath);
						}
						catch { }
						return;
					}
					else
					{
						setState(State.StateConnectionFailed);
					}
				}
				else if (ex.Message == Properties.Strings.errVideoAudioMergeFailed)
				{
					setState(State.StateVideoAudioMergeFailed);
				}
				if (DownloadFailed != null)
				{
					DownloadFailed(this, ex);
				}
				try
				{
					File.Delete(targetPath);
				}
				catch { }
			}
		}

		/// <summary>
		/// If the analysis process is killed, it typically exits non-zero with nothing on stderr,
		/// and getVideoInfo then reports StateCancelled. A cancelled merger is handled by the
		/// RequestCanceled branch in startDownloader.
		/// </summary>
		public void Cancel()
		{
			if (_process != null && !_process.HasExited)
			{
				_process.Kill();
			}
			if (_merger != null)
			{
				_merger.CancelAsync();
			}
		}

		void merger_MergeProgressChanged(int percent, long size)
		{
			if (MergeProgress != null)
			{
				MergeProgress(percent, size);
			}
		}

		void merger_DownloadProgressChanged(long bytesReceived, long totalBytes)
		{
			_totalBytesToReceive = totalBytes;
			_bytesReceived = bytesReceived;
			if (totalBytes > 0)
			{
				// Multiplies before dividing in long arithmetic to keep integer precision: 512 of
				// 2048 bytes gives 100*512/2048 = 25.
				_percent = (int)(100 * bytesReceived / totalBytes);
			}
			try
			{
				// Instead of raising DownloadProgress on every chunk, this starts a one-shot
				// timer. The tick then reports the latest _percent, which gives at most one event
				// per 300 ms.
				if (!_throttleTimer.IsEnabled)
					_throttleTimer.Start();
			}
			catch (Exception ex)
			{
				Logging.PTLog("Error on string throttle timer: {0}", ex);
			}
		}

		void _throttleTimer_Tick(object sender, EventArgs e)
		{
			_throttleTimer.Stop();
			if (DownloadProgress != null)
			{
				DownloadProgress(_percent);
			}
		}

		void merger_MergeStarted()
		{
			// Stops any pending progress tick so a stale download percentage is not raised once
			// merging begins.
			_throttleTimer.Stop();
			setState(State.StateVideoAudioMerging);
		}

		void merger_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			_throttleTimer.Stop();
			// Errors and cancellation reach startDownloader as exceptions from the awaited task,
			// so nothing is reported here for them.
			if (e.Cancelled || e.Error != null)
			{
				return;
			}
			if (DownloadProgress != null)
			{
				DownloadProgress(_percent);
			}
			if (DownloadCompleted != null)
			{
				// StateFinished is set only when DownloadCompleted has subscribers; otherwise
				// startDownloader sets the analysis state after the await.
				setState(State.StateFinished);
				DownloadCompleted(this);
			}
		}

		/// <summary>
		/// Scores every supported format and keeps the highest-rated stream with video and the
		/// highest-rated audio-only stream. An mp4 at quality 720 and height 1080 with 30 fps
		/// scores 1000100 - 360*100 + 30 = 964130. A webm at height 720 with 30 fps scores 1000000
		/// + 30 = 1000030 and wins. Heights below the requested quality lose 1000 per line, ten
		/// times the penalty for exceeding it.
		/// </summary>
		void findBestFormats(VideoQuality qual, IList<object> formats, out IDictionary<string, object> videoFormat, out IDictionary<string, object> audioFormat)
		{
			videoFormat = null;
			audioFormat = null;
			IDictionary<string, object> primaryAudioFormat = null;
			int iqual = (int)qual;
			int videoRating = Int32.MinValue, audioRating = Int32.MinValue;
			foreach (var f in formats)
			{
				var format = f as IDictionary<string, object>;
				if (format != null)
				{
					logFormat("+++ Found format:", format);
					var protocol = Helpers.getString(format, "protocol").ToLower();
					if (SupportedFmt.Contains(protocol))
					{
						var ext = Helpers.getString(format, "ext");
						var acodec = Helpers.getString(format, "acodec");
						var vcodec = Helpers.getString(format, "vcodec");
						var height = Helpers.getInt(format, "height");
						var abr = Helpers.getInt(format, "abr");
						var fps = Helpers.getInt(format, "fps");
						var rating = 0;
						if (string.Equals(ext, "webm", StringComparison.OrdinalIgnoreCase))
						{
							// With Mp4LowerQuality every webm format is excluded from both video
							// and audio selection.
							if (_usedConvertOptions == ConvertOptions.Mp4LowerQuality)
							{
								Logging.PTLogExt("Setting is Mp4LowerQuality, skipping...");
								continue;
							}
							rating += 1000000;
						}
						else if (string.Equals(ext, "mp4", StringComparison.OrdinalIgnoreCase))
						{
							rating += 1000100;
						}
						else if (string.Equals(ext, "m4a", StringComparison.OrdinalIgnoreCase))
						{
							rating += 100000;
						}
						if (height > iqual)
						{
							rating -= (height - iqual) * 100;
						}
						else
						{
							rating -= (iqual - height) * 1000;
						}
						rating += fps;
						rating += abr;
						if (!string.Equals(vcodec, "none", StringComparison.OrdinalIgnoreCase))
						{
							if (rating > videoRating)
							{
								videoRating = rating;
								videoFormat = format;
							}
						}
						else if (!string.Equals(acodec, "none", StringComparison.OrdinalIgnoreCase))
						{
							if (rating > audioRating)
							{
								audioRating = rating;
								audioFormat = format;
								// Below p2304 an audio stream that is neither opus nor vorbis is
								// remembered separately. It is only recorded when it is the best
								// audio seen so far.
								if (iqual < (int)VideoQuality.p2304 && string.Compare(acodec, "opus", true) != 0 && string.Compare(acodec, "vorbis", true) != 0)
								{
									primaryAudioFormat = format;
								}
							}
						}
						Logging.PTLogExt("Rating: {0}", rating);
					}
				}
			}
			if (iqual < (int)VideoQuality.p2304 && primaryAudioFormat != null)
			{
				audioFormat = primaryAudioFormat;
			}
			// If excluding webm left no video at all, the preference is changed to ConvertToMp4
			// and the search is repeated. The repeat cannot recurse again because the option no
			// longer matches.
			if (videoFormat == null && _usedConvertOptions == ConvertOptions.Mp4LowerQuality)
			{
				_usedConvertOptions = ConvertOptions.ConvertToMp4;
				findBestFormats(qual, formats, out videoFormat, out audioFormat);
				return;
			}
			logFormat("Choosen video format:", videoFormat);
			Logging.PTLogExt("\tRating: {0}", videoRating);
			logFormat("Choosen audio format:", audioFormat);
			Logging.PTLogExt("\tRating: {0}", audioRating);
			// A video format that already carries audio needs no separate audio stream, so the
			// audio choice is dropped.
			if (videoFormat != null && audioFormat != null && !string.Equals(Helpers.getString(videoFormat, "acodec"), "none", StringComparison.OrdinalIgnoreCase))
			{
				audioFormat = null;
			}
		}

		void logFormat(string prefix, IDictionary<string, object> format)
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

		private string downloaderLibPath(out string dowloaderDir)
		{
			string moduleName = "DownloadVideo";
			Version version = Assembly.GetExecutingAssembly().GetName().Version;
			dowloaderDir = ResourceManager.getMostActualResourcePath(_downloadLibName, moduleName, version);
			return Path.Combine(dowloaderDir, _downloadLibName);
		}

		/// <summary>
		/// Quotes one argument so the standard Windows command-line parser reads it back unchanged.
		/// Backslashes are doubled only before a quote or the closing quote: a"b becomes "a\"b",
		/// and C:\x\ becomes "C:\x\\". Null or empty input is returned unchanged.
		/// </summary>
		static string quoteArgument(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}
			var quoted = new StringBuilder("\"");
			int slashes = 0;
			foreach (char c in value)
			{
				if (c == '\\')
				{
					slashes++;
					continue;
				}
				quoted.Append('\\', c == '"' ? slashes * 2 + 1 : slashes);
				slashes = 0;
				quoted.Append(c);
			}
			quoted.Append('\\', slashes * 2);
			return quoted.Append('"').ToString();
		}

		/// <summary>
		/// Runs the downloader to dump page metadata as JSON and derives the stream URLs, formats,
		/// extension and file name from it. The default exception carries the "video not found"
		/// message so failures without a specific cause still have one.
		/// </summary>
		private State getVideoInfo(out string videoURL, out string audioURL, out string videoFmt, out string audioFmt, out string videoFileName, out string thumbnail, out Formats format, out string ext, out bool needAdioConvertion, out Exception ex)
		{
			videoURL = videoFmt = audioFmt = audioURL = videoFileName = thumbnail = null;
			format = Formats.http;
			ex = new Exception(Properties.Strings.videoNotFound);
			needAdioConvertion = false;
			ext = ""; // getting extention of selected container, or if none - videos extention.
			try
			{
				string moduleDir;
				string downloaderPath = downloaderLibPath(out moduleDir);
				Logging.PTLogExt("Start downloading video using {0}", downloaderPath);

				_process = new Process()
				{
					StartInfo = new ProcessStartInfo()
					{
						FileName = downloaderPath,
						Arguments = string.Format("--abort-on-error --no-call-home --no-cache-dir --no-playlist --ignore-config --dump-single-json --max-downloads=1 {0}", quoteArgument(_pageURL)),
						UseShellExecute = false,
						RedirectStandardOutput = true,
						RedirectStandardError = true,
						CreateNoWindow = true,
						WorkingDirectory = moduleDir
					}
				};
				_process.Start();
				StringBuilder output = new StringBuilder();
				StringBuilder error = new StringBuilder();
				_process.OutputDataReceived += (sender, e) => { output.AppendLine(e.Data); };
				_process.ErrorDataReceived += (sender, e) => { error.AppendLine(e.Data); };
				_process.BeginOutputReadLine();
				_process.BeginErrorReadLine();
				_process.WaitForExit();
				var outputError = error.ToString();
				// The stderr codes are checked before the exit code, so these failures are
				// reported as connection failures with a WebException.
				if (outputError.Contains(UTUBE_CONNECTION_FAILED) || outputError.Contains(UTUBE_DL_DATA_FAILED))
				{
					ex = new WebException();
					return State.StateConnectionFailed;
				}
				if (_process.ExitCode != 0)
				{
					// The end-of-stream callback appends a null line, so stderr can hold only line
					// breaks; IsNullOrWhiteSpace treats that as empty and so as a cancelled run.
					if (string.IsNullOrWhiteSpace(error.ToString()))
					{
						return State.StateCancelled;
					}
					else
					{
						return State.StateAnalyzingFailed;
					}
				}
				var serializer = new JavaScriptSerializer();
				// Metadata with many formats can exceed the serializer's default size limit, so
				// the limit is raised to the maximum.
				serializer.MaxJsonLength = int.MaxValue;
				var data = serializer.DeserializeObject(output.ToString()) as IDictionary<string, object>;
				if (data == null)
				{
					return State.StateAnalyzingFailed;
				}

				ext = Helpers.getString(data, "ext");

				// for specific providers, where no single-url json infor provided (bilibili.tv for example)
				try
				{
					var formats = (IList<object>)data["formats"];
					IDictionary<string, object> vFormat, aFormat;
					findBestFormats(_quality, formats, out vFormat, out aFormat);
					if (vFormat == null && aFormat == null)
					{
						return State.StateAnalyzingFailed;
					}
					if (vFormat != null)
					{
						videoURL = Helpers.getString(vFormat, "url");
						videoFmt = Helpers.getString(vFormat, "format_id");
					}
					if (aFormat != null)
					{
						var acodec = Helpers.getString(aFormat, "acodec");
						if ((int)_quality < (int)VideoQuality.p2304)
						{
							needAdioConvertion = string.Compare(acodec, "opus", true) == 0 || string.Compare(acodec, "vorbis", true) == 0;
						}
						audioURL = Helpers.getString(aFormat, "url");
						audioFmt = Helpers.getString(aFormat, "format_id");
					}
					ext = vFormat != null ? Helpers.getString(vFormat, "ext") : Helpers.getString(aFormat, "ext");
					if (vFormat != null)
					{
						// An unrecognised protocol makes TryParse leave format at its default,
						// Formats.http.
						Enum.TryParse(Helpers.getString(vFormat, "protocol"), out format);
					}
				}
				catch
				{
					// A missing or non-list "formats" entry throws, and the top-level "url" is
					// then used as a single video stream.
					videoURL = Helpers.getString(data, "url");
				}

				var title = Helpers.getString(data, "title");
				thumbnail = Helpers.getString(data, "thumbnail");
				if (string.IsNullOrEmpty(videoURL) || string.IsNullOrEmpty(title) || string.IsNullOrEmpty(ext))
				{
					return State.StateAnalyzingFailed;
				}

				// Google giving .webm videos where both video and audio is encoded as webm
				// youtube-dl cannot encode it as mp4 well, but we dummy have to give file with .mp4 extention
				// for other players gets fail on .webm too
				var finish_ext = ext;
				if (videoURL != null)
				{
					// Only a webm source kept as webm keeps its extension; every other case, m4a
					// included, is named .mp4.
					if (ext != "webm" || _usedConvertOptions == ConvertOptions.ConvertToMp4)
					{
						finish_ext = "mp4";
					}
				}

				// Invalid file-name characters are removed by splitting on them and joining the
				// pieces: a title "a/b:c" becomes "abc".
				videoFileName = string.Format("{0}.{1}", string.Join("", title.Split(Path.GetInvalidFileNameChars())), finish_ext);
				return State.StateAnalyzed;
			}
			catch (Exception exc)
			{
				ex = exc;
				return State.StateAnalyzingFailed;
			}
		}
	}
}
