/*
 * Runs the downloader tools end to end against media that ffmpeg makes during the test and a small
 * HTTP server on the loopback address serves. Each test fills a LocalMediaServer with files,
 * points a MediaInfo at their URLs and drives an HttpDownloader, a DLAudioDownloader, a
 * MediaGrabber or a PendingDLScheduler. It then compares the written file with the served bytes or
 * inspects it with ffprobe. The test class's constructor points the tools at yt-dlp and at an
 * ffmpeg.exe link in the install folder, and gives every test its own temporary folder, which
 * Dispose deletes. The server's Cut and CutFrom make ranged requests fail from a chosen offset, so
 * a download can be broken off and then resumed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using DownloaderCommon;
using DownloadVideo;
using ToolboxCommon;
using Xunit;

namespace Toolbox.Tests
{
    /// <summary>
    /// Media files that the test makes with ffmpeg, served with Range support on 127.0.0.1.
    /// Range requests from CutFrom on fail while Cut is set.
    /// </summary>
    public sealed class LocalMediaServer : IDisposable
    {
        /// <summary>
        /// Answers requests on a background thread until Dispose closes it.
        /// </summary>
        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Keyed by the URL path without its leading slash, so a name passed to add matches the
        /// path that url(name) produces.
        /// </summary>
        private readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();
        private readonly string _root;
        /// <summary>
        /// Any extension not listed here goes out as application/rss+xml, so feed.xml in the
        /// playlist test is served as an RSS feed.
        /// </summary>
        private static readonly Dictionary<string, string> _types = new Dictionary<string, string>
        {
            { ".mp4", "video/mp4" }, { ".m4a", "audio/mp4" }, { ".m3u8", "application/vnd.apple.mpegurl" }, { ".ts", "video/mp2t" }
        };
        /// <summary>
        /// While true, a ranged request that starts at or past CutFrom gets 503; a request without
        /// a Range header is still served whole.
        /// </summary>
        public bool Cut { get; set; }
        public long CutFrom { get; set; }

        public LocalMediaServer()
        {
            // Port 0 lets the system choose a free port; the socket is stopped at once so
            // HttpListener can bind the same port.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            _root = "http://127.0.0.1:" + port + "/";
            // HttpListener prefixes must end with a slash, which _root does.
            _listener.Prefixes.Add(_root);
            _listener.Start();
            // A background thread does not keep the test process alive if the loop is still
            // waiting.
            new Thread(serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Makes the file with ffmpeg from the given input and output options and serves it.
        /// </summary>
        public byte[] add(string name, string ffmpegArgs)
        {
            // The temporary name keeps the extension of name because ffmpeg picks the output
            // container from it; the GUID keeps concurrent files apart.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + Path.GetExtension(name));
            // -v error limits ffmpeg's output to errors and -y overwrites without asking; run
            // fails the test if ffmpeg exits nonzero.
            run("ffmpeg", "-v error " + ffmpegArgs + " -y " + file);
            _files[name] = File.ReadAllBytes(file);
            File.Delete(file);
            // The bytes are returned so a test can compare a downloaded file against them.
            return _files[name];
        }

        /// <summary>
        /// Serves bytes as they are, as the HLS test does with ffmpeg's playlist and segments.
        /// </summary>
        public void add(string name, byte[] data) => _files[name] = data;

        public string url(string name) => _root + name;

        private void serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContext throws once the listener is closed, and that ends the loop and the
                // thread.
                try { ctx = _listener.GetContext(); } catch { return; }
                var response = ctx.Response;
                byte[] media;
                // Names that were never added answer 404, such as missing.mp4 in the page JSON.
                if (!_files.TryGetValue(ctx.Request.Url.AbsolutePath.TrimStart('/'), out media))
                {
                    response.StatusCode = 404;
                    response.Close();
                    continue;
                }
                // With no Range header the whole file goes out with the default status 200, from
                // byte 0 to the last byte.
                long from = 0, to = media.Length - 1;
                var range = ctx.Request.Headers["Range"];
                if (range != null)
                {
                    // Only a single range of the form "bytes=from-to" or "bytes=from-" is read;
                    // for "bytes=24576-" the parts are "24576" and "", so to stays the last byte.
                    var parts = range.Substring("bytes=".Length).Split('-');
                    from = long.Parse(parts[0]);
                    // An end past the file is clipped to its last byte.
                    if (parts[1] != "") to = Math.Min(to, long.Parse(parts[1]));
                    // A start past the end gets 416; otherwise, with Cut set, a start at or past
                    // CutFrom gets 503, which is how a test breaks a download off.
                    if (from >= media.Length || Cut && from >= CutFrom)
                    {
                        response.StatusCode = from >= media.Length ? 416 : 503;
                        response.Close();
                        continue;
                    }
                    response.StatusCode = 206;
                    // For a 100-byte file asked from byte 10 this sends "bytes 10-99/100" with a
                    // content length of 90.
                    response.AddHeader("Content-Range", "bytes " + from + "-" + to + "/" + media.Length);
                }
                string type;
                response.ContentType = _types.TryGetValue(Path.GetExtension(ctx.Request.Url.AbsolutePath), out type) ? type : "application/rss+xml";
                // Also set for HEAD, so a client can learn the size without the body.
                response.ContentLength64 = to - from + 1;
                // A client that stops reading, as a cancelled download does, makes the write or
                // close throw; that is swallowed so the loop goes on serving.
                try
                {
                    if (ctx.Request.HttpMethod != "HEAD")
                        response.OutputStream.Write(media, (int)from, (int)(to - from + 1));
                    response.Close();
                }
                catch { }
            }
        }

        /// <summary>
        /// Runs without a shell and reads all standard output before waiting, so a full output pipe
        /// cannot stall the child; any nonzero exit code fails the calling test.
        /// </summary>
        public static string run(string program, string args)
        {
            var p = Process.Start(new ProcessStartInfo(program, args) { UseShellExecute = false, RedirectStandardOutput = true });
            var output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
            return output;
        }

        /// <summary>
        /// Closing the listener makes the pending GetContext throw, which ends serve.
        /// </summary>
        public void Dispose() => _listener.Close();
    }

    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets a fresh folder and Dispose runs
    /// after each one.
    /// </summary>
    public class DownloaderTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        // Mono has no PresentationCore; MediaInfo and ThumbnailWrap keep thumbnails in its image
        // types, which must resolve for the types to load. No test reaches a thumbnail. The hook is set
        // when the test assembly loads, before any test can fail to load PresentationCore (Mono then
        // keeps the failure).
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void resolveImageTypes()
        {
            // Returning this assembly for PresentationCore makes its image types resolve to the
            // ones declared at the end of this file; any other name returns null and is left to
            // the normal lookup.
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) => e.Name.StartsWith("PresentationCore,") ? typeof(DownloaderTests).Assembly : null;
        }

        /// <summary>
        /// A lavfi input of four seconds of a 440 Hz tone, used as the audio in most tests.
        /// </summary>
        private const string SINE = "-f lavfi -i sine=frequency=440:duration=4";

        /// <summary>
        /// The downloader program and ffmpeg as the tools find them: Debian's yt-dlp stands for
        /// dl.exe, and ffmpeg.exe in the install folder (the test's own) is Debian's ffmpeg.
        /// </summary>
        public DownloaderTests()
        {
            Directory.CreateDirectory(_dir);
            // These are static, so every test sets them again: yt-dlp as the downloader program
            // and YouTubeDir as this test's folder.
            DownloaderCommon.Downloader.YouTube.YouTubeDLExePath = "/usr/bin/yt-dlp";
            DownloaderCommon.Downloader.YouTube.YouTubeDir = _dir;
            var ffmpeg = Path.Combine(Utils.getInstallLocation(), "ffmpeg.exe");
            // ln -sf would replace a link anyway; the check only spares a process run after the
            // first test has made it.
            if (!File.Exists(ffmpeg))
                LocalMediaServer.run("ln", "-sf /usr/bin/ffmpeg " + ffmpeg);
        }

        /// <summary>
        /// csv=p=0 prints bare values, one line per entry, and Trim drops the trailing newline so
        /// results compare as plain strings.
        /// </summary>
        private static string probe(string file, string entries) =>
            LocalMediaServer.run("ffprobe", "-v error -show_entries " + entries + " -of csv=p=0 \"" + file + "\"").Trim();

        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public async Task HttpDownloaderFetchesRangeChunksAndResumesAfterACut()
        {
            using (var server = new LocalMediaServer())
            {
                // With 8192-byte chunks and CutFrom at 24576, the first three chunk requests
                // succeed and the fourth gets 503.
                const int chunk = 8192;
                var media = server.add("clip.m4a", SINE);
                var url = server.url("clip.m4a");
                var info = new MediaInfo { url = url, fullSize = media.Length };
                // The grabber is kept only through info: later lines read info.grabber.State.
                new MediaGrabber(info, false, false);
                var path = Path.Combine(_dir, "clip.m4a");
                MediaInfo incomplete = null;

                server.Cut = true;
                server.CutFrom = 3 * chunk;
                var first = new HttpDownloader(info, url, false, chunk);
                first.OnIncompleteDownload += i => incomplete = i;
                await first.DownloadFileTaskAsync(0, url, null, path, false);
                // The broken-off download must report the same MediaInfo as incomplete, leave its
                // grabber Pending and record 24576 bytes done.
                Assert.Same(info, incomplete);
                Assert.Equal(DownloadState.Pending, info.grabber.State);
                Assert.Equal(3 * chunk, info.audioCurrentPosition);

                server.Cut = false;
                // Resuming from the recorded position must yield exactly the served bytes, so the
                // new chunks join the first three with nothing repeated or missing.
                await new HttpDownloader(info, url, false, chunk).DownloadFileTaskAsync(info.audioCurrentPosition, url, null, path, false);
                Assert.Equal(media, File.ReadAllBytes(path));
            }
        }

        [Fact]
        public async Task HttpDownloaderEndsWhenCancelledMidChunkAndFailsWhenItsFileCannotBeOpened()
        {
            using (var server = new LocalMediaServer())
            {
                var media = server.add("clip.m4a", SINE);
                var url = server.url("clip.m4a");
                var info = new MediaInfo { url = url, fullSize = media.Length };
                new MediaGrabber(info, false, false);

                var cancelled = new HttpDownloader(info, url, false, 8192);
                // Cancels at the first progress report, in the middle of the download.
                cancelled.DownloadProgressChanged += (received, total) => cancelled.CompleteCancellation();
                var task = cancelled.DownloadFileTaskAsync(0, url, null, Path.Combine(_dir, "clip.m4a"), false);
                // WhenAny returns the download task itself only if it finishes within ten seconds;
                // otherwise the delay wins and the assert fails.
                Assert.Same(task, await Task.WhenAny(task, Task.Delay(10000)));

                // The folder "missing" is never created, so opening the file throws; ThrowsAny
                // accepts DirectoryNotFoundException, which derives from IOException.
                await Assert.ThrowsAnyAsync<IOException>(() =>
                    new HttpDownloader(info, url, false, 8192).DownloadFileTaskAsync(0, url, null, Path.Combine(_dir, "missing", "clip.m4a"), false));
            }
        }

        [Fact]
        public async Task DownloaderProgramReportsTheFileSizeAndFailsWhenEveryRunFails()
        {
            using (var server = new LocalMediaServer())
            {
                var media = server.add("clip.m4a", SINE);
                var info = new MediaInfo { url = server.url("clip.m4a") };
                new MediaGrabber(info, false, false);
                var path = Path.Combine(_dir, "clip.m4a");
                long total = 0;
                var downloader = new DLAudioDownloader(info);
                downloader.DownloadProgressChanged += (received, size) => total = size;
                await downloader.DownloadFileTaskAsync(0, info.url, "best", path, false);
                Assert.Equal(media, File.ReadAllBytes(path));
                // The size yt-dlp reports in progress may differ slightly from the file, so a
                // margin of ten bytes either way is allowed.
                Assert.InRange(total, media.Length - 10, media.Length + 10);

                // A format yt-dlp cannot match fails every run; afterwards no file is left at
                // path, though the first download had written one there.
                await Assert.ThrowsAsync<DownloaderException>(() => new DLAudioDownloader(info).DownloadFileTaskAsync(0, info.url, "nosuchformat", path, false));
                Assert.False(File.Exists(path));
            }
        }

        [Fact]
        public void AudioIsAnalysedThroughTheDownloaderProgramDownloadedAndRemuxed()
        {
            using (var server = new LocalMediaServer())
            using (var done = new ManualResetEventSlim())
            {
                var media = server.add("clip.m4a", SINE);
                var grabber = new MediaGrabber(new MediaInfo { url = server.url("clip.m4a") }, false, false);
                Exception failure = null;
                grabber.DownloadCompleted += (i, ui, g) => done.Set();
                // A failure without an exception is recorded through the grabber's state, so
                // Assert.Null shows what went wrong.
                grabber.DownloadFailed += (i, g, ui, ex) => { failure = ex ?? new Exception(g.State.ToString()); done.Set(); };
                grabber.start(_dir, VideoQuality.VideoQualityMax, ConvertOptions.WithoutConversion);
                Assert.True(done.Wait(60000));
                Assert.Null(failure);
                Assert.Equal(DownloadState.Finished, grabber.State);
                Assert.Equal(Path.Combine(_dir, "clip.m4a"), grabber.targetPath);
                var source = Path.Combine(_dir, "source.m4a");
                File.WriteAllBytes(source, media);
                // The container bytes can differ after remuxing, so the packet sizes that ffprobe
                // lists are compared instead of the files.
                Assert.Equal(probe(source, "packet=size"), probe(grabber.targetPath, "packet=size"));
            }
        }

        [Fact]
        public void VideoPageJsonChoosesTheBestFormatsThenDownloadsAndMerges()
        {
            using (var server = new LocalMediaServer())
            using (var done = new ManualResetEventSlim())
            {
                var video = server.add("video.mp4", "-f lavfi -i testsrc=size=320x180:rate=10:duration=2 -c:v libx264");
                var audio = server.add("audio.m4a", SINE);
                // Builds one format entry in the shape yt-dlp writes; entries whose file was never
                // added answer 404 if fetched.
                string format(string id, string ext, string vcodec, string acodec, int height, string file, long size) =>
                    "{\"format_id\":\"" + id + "\",\"ext\":\"" + ext + "\",\"protocol\":\"http\",\"vcodec\":\"" + vcodec + "\",\"acodec\":\"" + acodec +
                    "\",\"height\":" + height + ",\"abr\":128,\"filesize\":" + size + ",\"url\":\"" + server.url(file) + "\"}";
                // The title holds a slash and the page ext is webm; the expected target name has
                // the slash dropped and the mp4 extension.
                var json = "{\"title\":\"Clip/test\",\"ext\":\"webm\",\"duration\":2,\"formats\":[" + string.Join(",",
                    format("1080", "mp4", "avc1", "none", 1080, "missing.mp4", 1),
                    format("720", "mp4", "avc1", "none", 720, "video.mp4", video.Length),
                    format("720w", "webm", "vp9", "none", 720, "missing.webm", 1),
                    format("m4a", "m4a", "none", "mp4a.40.2", 0, "audio.m4a", audio.Length),
                    format("opus", "webm", "none", "opus", 0, "missing.opus", 1)) + "]}";
                // With medium quality the expected choice is the 720 mp4 video plus the m4a audio,
                // whose sizes add up to fullSize below.
                var grabber = new MediaGrabber(new MediaInfo { url = server.url("page") }, true, false) { _downloadPath = _dir, _quality = VideoQuality.VideoQualityMedium };
                grabber.DownloadCompleted += (i, ui, g) => done.Set();
                grabber.DownloadFailed += (i, g, ui, ex) => done.Set();

                // The parsed JSON goes straight into parseVideoInfo, so the "page" URL is never
                // fetched.
                Assert.Equal(DownloadState.Analyzed, grabber.parseVideoInfo((IDictionary<string, object>)new JavaScriptSerializer().DeserializeObject(json)));
                Assert.Equal(video.Length + audio.Length, grabber.Info.fullSize);
                Assert.Equal(Path.Combine(_dir, "Cliptest.mp4"), grabber.targetPath);

                grabber.startDownloader();
                Assert.True(done.Wait(60000));
                Assert.Equal(DownloadState.Finished, grabber.State);
                // ffprobe prints one codec_type per stream, and carriage returns are removed in
                // case lines end in CRLF.
                Assert.Equal("video\naudio", probe(grabber.targetPath, "stream=codec_type").Replace("\r", ""));
            }
        }

        [Fact]
        public void StreamedAudioDownloadsThroughTheDownloaderProgramWithItsProgress()
        {
            using (var server = new LocalMediaServer())
            using (var done = new ManualResetEventSlim())
            {
                var hls = Path.Combine(_dir, "hls");
                Directory.CreateDirectory(hls);
                // One-second segments in a vod playlist; every file ffmpeg wrote is then served
                // under its own name, and .m3u8 and .ts get their types from _types.
                LocalMediaServer.run("ffmpeg", "-v error " + SINE + " -c:a aac -f hls -hls_time 1 -hls_playlist_type vod " + Path.Combine(hls, "audio.m3u8"));
                foreach (var file in Directory.GetFiles(hls))
                    server.add(Path.GetFileName(file), File.ReadAllBytes(file));
                var grabber = new MediaGrabber(new MediaInfo { url = server.url("audio.m3u8") }, false, false);
                grabber.DownloadCompleted += (i, ui, g) => done.Set();
                grabber.DownloadFailed += (i, g, ui, ex) => done.Set();
                grabber.start(_dir, VideoQuality.VideoQualityMax, ConvertOptions.WithoutConversion);
                Assert.True(done.Wait(60000));
                Assert.Equal(DownloadState.Finished, grabber.State);
                Assert.Equal(Path.Combine(_dir, "audio.mp4"), grabber.targetPath);
                Assert.Equal("audio", probe(grabber.targetPath, "stream=codec_type"));
                // Progress must have counted bytes and never more than the total.
                Assert.True(grabber.BytesReceived > 0 && grabber.TotalBytes >= grabber.BytesReceived);
            }
        }

        /// <summary>
        /// The row of a playlist, as the tools' windows join it: its items report to it.
        /// </summary>
        private class PlaylistRow : IDisplayItem
        {
            /// <summary>
            /// Every member does nothing; the playlist grabber only needs a uiItem to report to.
            /// </summary>
            public bool IsInvalid { get; set; }
            public void mergeProgress(int percent, long size) { }
            public void downloadFailed(MediaGrabber grabber, Exception error) { }
            public void downloadCompleted() { }
            public void stateChanged(DownloadState newState, long totalBytes, int childCount) { }
            public void updatePlayListInfo() { }
            public void startDownloadPlaylistSelection() { }
            public void updateItemThumnail() { }
            public void updateItemInfo() { }
        }

        [Fact]
        public void PlaylistPageGivesItsItemsWhichDownloadIntoTheirFolder()
        {
            using (var server = new LocalMediaServer())
            using (var done = new ManualResetEventSlim())
            {
                server.add("one.m4a", SINE);
                server.add("two.m4a", SINE);
                // Each item's enclosure points at one of the two served files; its length
                // attribute is not the file's real size.
                server.add("feed.xml", System.Text.Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>Songs</title>" +
                    string.Concat(new[] { "one", "two" }.Select(n => "<item><title>" + n + "</title><guid>" + n + "</guid><enclosure url=\"" + server.url(n + ".m4a") + "\" type=\"audio/mp4\" length=\"1\"/></item>")) +
                    "</channel></rss>"));
                var playlist = new MediaGrabber(new MediaInfo { url = server.url("feed.xml") }, false, false) { _downloadPath = _dir };
                Exception ex;
                // getMediaInfo fetches and reads the feed, giving the channel title and one item
                // per enclosure.
                Assert.Equal(DownloadState.Analyzed, playlist.getMediaInfo(out ex));
                Assert.Equal("Songs", playlist.Info.title);
                Assert.Equal(new[] { "one.m4a", "two.m4a" }, playlist.Info.items.Select(i => new Uri(i.url).Segments.Last()));

                foreach (var item in playlist.Info.items)
                    new MediaGrabber(item, false, false).DLStateChanged += (i, ui, state, total) => i.parent.itemStateChanged(state);
                playlist.uiItem = new PlaylistRow();
                playlist.DownloadCompleted += (i, ui, g) => done.Set();
                playlist.Info.isParsed = true;
                playlist.start(_dir, VideoQuality.VideoQualityMax, ConvertOptions.WithoutConversion);
                Assert.True(done.Wait(60000));
                // The items land in a folder named after the feed's title.
                Assert.Equal(2, Directory.GetFiles(Path.Combine(_dir, "Songs"), "*.m4a").Length);
            }
        }

        [Fact]
        public void PendingDownloadIsFoundAgainAfterARestart()
        {
            var partial = Path.Combine(_dir, "partial.m4a");
            // A hundred bytes, matching the audioCurrentPosition saved below.
            File.WriteAllBytes(partial, new byte[100]);
            // Audio items, saved as the tools save them: the partial file is the audio one.
            var kept = new MediaInfo { url = "http://127.0.0.1/kept", title = "kept", audioCurrentPosition = 100, audioPartialFile = partial };
            var lost = new MediaInfo { url = "http://127.0.0.1/lost", title = "lost", audioCurrentPosition = 100, audioPartialFile = Path.Combine(_dir, "gone.m4a") };
            new MediaGrabber(kept, false, false);
            new MediaGrabber(lost, false, false);
            // Round-tripped through JSON as the saved list would be read back after a restart.
            var saved = new JavaScriptSerializer().Serialize(new List<DownloadFile>
            {
                Helpers.getDownloadFile(kept, kept.partialFile),
                Helpers.getDownloadFile(lost, lost.partialFile)
            });

            var scheduler = new PendingDLScheduler();
            scheduler.PendingDownloads.AddRange(new JavaScriptSerializer().Deserialize<List<DownloadFile>>(saved));
            var loaded = new List<DownloadFile>();
            // The frame pumps this thread's dispatcher until both downloads are loaded, or the
            // timer ends it after ten seconds.
            var frame = new System.Windows.Threading.DispatcherFrame();
            scheduler.DownloadLoaded += f => { loaded.Add(f); frame.Continue = loaded.Count < 2; };
            scheduler.start();
            using (new Timer(_ => frame.Continue = false, null, 10000, Timeout.Infinite))
                System.Windows.Threading.Dispatcher.PushFrame(frame);
            scheduler.turnOffCheckPendingDownloads();

            Assert.Equal(new[] { "http://127.0.0.1/kept", "http://127.0.0.1/lost" }, loaded.Select(f => f.DownloadURL));
            // kept keeps its 100 bytes because its partial file exists; lost starts again from 0
            // because gone.m4a does not.
            Assert.Equal(new long[] { 100, 0 }, loaded.Select(f => f.CurrentAudioPosition));
            Assert.Equal(kept.ID, loaded[0].ID);
            // Each loaded entry is taken out of the pending list.
            Assert.Empty(scheduler.PendingDownloads);
        }
    }
}

namespace System.Windows.Media
{
    /// <summary>Stands in for PresentationCore's type under Mono (see DownloaderTests).</summary>
    public abstract class ImageSource { }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Declared here so the compiler accepts ModuleInitializer on the resolve hooks; it matches the
    /// attribute by its full name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// Derives from ImageSource so the image types keep the same relation they have in
    /// PresentationCore.
    /// </summary>
    public abstract class BitmapSource : ImageSource { }
}
