using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using ConvertCommon;
using ToolboxCommon;
using Xunit;
using State = ConvertCommon.ConvertEngine.ConversionState;

namespace Toolbox.Tests
{
    /// <summary>
    /// The engine runs Debian's ffprobe and, for ffmpeg, the stand-in in stubs/ffmpeg, which hands
    /// on to Debian's ffmpeg (the Windows build beside the tools has the Media Foundation encoders).
    /// </summary>
    [Collection("ConvertEngine")]
    public class ConvertCommonTests : IDisposable
    {
        private static string stubsFolder()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "stubs");
        }

        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "convert-" + Guid.NewGuid())).FullName;

        static ConvertCommonTests()
        {
            typeof(ConvertEngine).GetField("FFMPEG_PATH", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Path.Combine(stubsFolder(), "ffmpeg", "ffmpeg"));
            typeof(ConvertEngine).GetField("FFPROBE_PATH", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "ffprobe");
        }

        public void Dispose() => Directory.Delete(_dir, true);

        private static string run(string program, string args)
        {
            var p = Process.Start(new ProcessStartInfo(program, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            string output = p.StandardOutput.ReadToEnd();
            p.StandardError.ReadToEnd();
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
            return output;
        }

        private string make(string name, string lavfi)
        {
            string path = Path.Combine(_dir, name);
            run("ffmpeg", $"-v error -y {lavfi} \"{path}\"");
            return path;
        }

        private string makeWav() => make("tone.wav", "-f lavfi -i sine=frequency=440:duration=3 -ar 44100");

        private static (string format, double duration, string codecs) probe(string path)
        {
            string[] lines = run("ffprobe", $"-v error -show_entries format=format_name,duration:stream=codec_name -of default=nw=1:nk=1 \"{path}\"").Trim().Split('\n');
            // One line per stream's codec, then the format's name and duration.
            return (lines[lines.Length - 2], double.Parse(lines[lines.Length - 1], CultureInfo.InvariantCulture), string.Join(",", lines, 0, lines.Length - 2));
        }

        /// <summary>
        /// Parses and converts as the tools do: the job from the manager, Start once Parsed; the
        /// result is the engine's final event.
        /// </summary>
        private static async Task<(ConvertEngine engine, State? failed)> convert(string file, int container, bool isVideo, ConvertParams prefs, Action<ConvertEngine> beforeStart = null)
        {
            var engine = new ConversionsManager().AddGrabber(file, container, isVideo);
            var done = new TaskCompletionSource<State?>();
            engine.OnConversionCompleted += o => done.TrySetResult(null);
            engine.OnConversionFailed += (o, s) => done.TrySetResult(s);
            engine.OnParsingCompleted += (e, s) =>
            {
                if (s != State.Parsed)
                    return;
                beforeStart?.Invoke(e);
                e.Start(prefs);
            };
            engine.ParseVideoParams(file);
            Assert.Same(done.Task, await Task.WhenAny(done.Task, Task.Delay(60000)));
            return (engine, done.Task.Result);
        }

        [Theory]
        [InlineData(AudioOutputContainer.AAC, "aac", "aac")]
        [InlineData(AudioOutputContainer.AC3, "ac3", "ac3")]
        [InlineData(AudioOutputContainer.AIFF, "aiff", "pcm_s16be")]
        [InlineData(AudioOutputContainer.FLAC, "flac", "flac")]
        [InlineData(AudioOutputContainer.M4A, "mov,mp4,m4a,3gp,3g2,mj2", "aac")]
        [InlineData(AudioOutputContainer.M4R, "mov,mp4,m4a,3gp,3g2,mj2", "aac")]
        [InlineData(AudioOutputContainer.MP3, "mp3", "mp3")]
        [InlineData(AudioOutputContainer.OGG, "ogg", "vorbis")]
        [InlineData(AudioOutputContainer.WAV, "wav", "pcm_s16le")]
        [InlineData(AudioOutputContainer.WMA, "asf", "wmav2")]
        public async Task WavConvertsToEachAudioFormatInTheChosenFolder(AudioOutputContainer container, string format, string codec)
        {
            string wav = makeWav();
            string outDir = Directory.CreateDirectory(Path.Combine(_dir, "out")).FullName;
            var (engine, failed) = await convert(wav, (int)container, false, new ConvertAudioPrefParams(KnownFolders.Other, container, outDir));
            Assert.Null(failed);
            Assert.Equal(State.Converted, engine._state);
            string ext = container == AudioOutputContainer.WAV ? ".wav" : "." + container.ToString().ToLower();
            Assert.Equal(Path.Combine(outDir, "tone" + ext), engine.DestVideoPath);
            var (f, duration, codecs) = probe(engine.DestVideoPath);
            Assert.Equal(format, f);
            Assert.Equal(codec, codecs);
            Assert.InRange(duration, 2.9, 3.2);
        }

        [Fact]
        public async Task VideoConvertsToTheDefaultBesideTheSourceUnderANewName()
        {
            string video = make("clip.avi", "-f lavfi -i testsrc=size=320x240:rate=25:duration=2 -f lavfi -i sine=duration=2 -c:v mpeg4 -c:a mp3 -shortest");
            File.WriteAllText(Path.Combine(_dir, "clip.mp4"), "taken");
            var (engine, failed) = await convert(video, (int)VideoOutputContainer.MP4, true,
                new ConvertVideoPrefParams(VideoQuality.OriginalQuality, KnownFolders.Original, VideoOutputContainer.MP4, null));
            Assert.Null(failed);
            Assert.Equal(Path.Combine(_dir, "clip(1).mp4"), engine.DestVideoPath);
            var (f, duration, codecs) = probe(engine.DestVideoPath);
            Assert.Equal("mov,mp4,m4a,3gp,3g2,mj2", f);
            Assert.Equal("h264,aac", codecs);
            Assert.InRange(duration, 1.9, 2.2);
        }

        [Fact]
        public async Task BrokenInputIsReportedAsFailed()
        {
            string broken = Path.Combine(_dir, "broken.mp3");
            File.WriteAllBytes(broken, new byte[4096]);
            var (engine, failed) = await convert(broken, (int)AudioOutputContainer.WAV, false, new ConvertAudioPrefParams(KnownFolders.Other, AudioOutputContainer.WAV, _dir));
            Assert.Equal(State.Failed, failed);
            Assert.True(engine.IsFailed);
        }

        [Fact]
        public async Task AnFfmpegRunThatEndsInAnErrorIsFailedAndLeavesNoFile()
        {
            string wav = makeWav();
            // The input goes bad between the parse and the run, so ffmpeg exits with an error.
            var (engine, failed) = await convert(wav, (int)AudioOutputContainer.MP3, false, new ConvertAudioPrefParams(KnownFolders.Other, AudioOutputContainer.MP3, _dir),
                e => File.WriteAllBytes(wav, new byte[100]));
            Assert.Equal(State.Failed, failed);
            Assert.Equal(State.Failed, engine._state);
            Assert.True(engine.IsFailed);
            Assert.False(engine.IsRunning);
            Assert.False(File.Exists(Path.Combine(_dir, "tone.mp3")));
        }
    }
}
