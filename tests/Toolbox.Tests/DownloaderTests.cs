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
    /// A media file that the test makes with ffmpeg, served with Range support on 127.0.0.1.
    /// Requests from CutFrom on fail while Cut is set.
    /// </summary>
    public sealed class LocalMediaServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public byte[] Media { get; }
        public string Url { get; }
        public bool Cut { get; set; }
        public long CutFrom { get; set; }

        public LocalMediaServer(string name, string ffmpegInput)
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + Path.GetExtension(name));
            run("ffmpeg", "-v error -f lavfi -i " + ffmpegInput + " -y " + file);
            Media = File.ReadAllBytes(file);
            File.Delete(file);
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            Url = "http://127.0.0.1:" + port + "/" + name;
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        private void serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); } catch { return; }
                var response = ctx.Response;
                long from = 0, to = Media.Length - 1;
                var range = ctx.Request.Headers["Range"];
                if (range != null)
                {
                    var parts = range.Substring("bytes=".Length).Split('-');
                    from = long.Parse(parts[0]);
                    if (parts[1] != "") to = Math.Min(to, long.Parse(parts[1]));
                    if (from >= Media.Length)
                    {
                        response.StatusCode = 416;
                        response.Close();
                        continue;
                    }
                    if (Cut && from >= CutFrom)
                    {
                        response.StatusCode = 503;
                        response.Close();
                        continue;
                    }
                    response.StatusCode = 206;
                    response.AddHeader("Content-Range", "bytes " + from + "-" + to + "/" + Media.Length);
                }
                response.ContentType = "audio/mp4";
                response.ContentLength64 = to - from + 1;
                try
                {
                    if (ctx.Request.HttpMethod != "HEAD")
                        response.OutputStream.Write(Media, (int)from, (int)(to - from + 1));
                    response.Close();
                }
                catch { }
            }
        }

        public static string run(string program, string args)
        {
            var p = Process.Start(new ProcessStartInfo(program, args) { UseShellExecute = false, RedirectStandardOutput = true });
            var output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
            return output;
        }

        public void Dispose() => _listener.Close();
    }

    public class DownloaderTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        // Mono has no PresentationCore; MediaInfo and ThumbnailWrap keep thumbnails in its image
        // types, which must resolve for the types to load. No test reaches a thumbnail.
        static DownloaderTests()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) => e.Name.StartsWith("PresentationCore,") ? typeof(DownloaderTests).Assembly : null;
        }

        public DownloaderTests() => Directory.CreateDirectory(_dir);

        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public async Task HttpDownloaderFetchesRangeChunksAndResumesAfterACut()
        {
            using (var server = new LocalMediaServer("clip.m4a", "sine=frequency=440:duration=4"))
            {
                const int chunk = 8192;
                var info = new MediaInfo { url = server.Url, fullSize = server.Media.Length };
                new MediaGrabber(info, false, false);
                var path = Path.Combine(_dir, "clip.m4a");
                MediaInfo incomplete = null;

                server.Cut = true;
                server.CutFrom = 3 * chunk;
                var first = new HttpDownloader(info, server.Url, false, chunk);
                first.OnIncompleteDownload += i => incomplete = i;
                await first.DownloadFileTaskAsync(0, server.Url, null, path, false);
                Assert.Same(info, incomplete);
                Assert.Equal(DownloadState.Pending, info.grabber.State);
                Assert.Equal(3 * chunk, info.audioCurrentPosition);

                server.Cut = false;
                await new HttpDownloader(info, server.Url, false, chunk).DownloadFileTaskAsync(info.audioCurrentPosition, server.Url, null, path, false);
                Assert.Equal(server.Media, File.ReadAllBytes(path));
            }
        }
    }
}

namespace System.Windows.Media
{
    /// <summary>Stands in for PresentationCore's type under Mono (see DownloaderTests).</summary>
    public abstract class ImageSource { }
}

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource { }
}
