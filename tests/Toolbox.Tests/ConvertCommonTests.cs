/*
 * Runs ConvertEngine and ConversionsManager end to end against ffmpeg and ffprobe, and also tests
 * their pure parts. Media inputs are generated with ffmpeg's lavfi sources in a temporary folder
 * for each test. They are converted through the engine's parse-then-start events, and the outputs
 * are probed for container, codecs and duration. The engine's static tool paths are set once, in
 * the static constructor, so every test here runs the same executables. Other tests fill in parsed
 * stream parameters by hand and compare the generated ffmpeg argument list. The rest check
 * extension lookup, overall progress over the manager's static job list, and the time-left
 * estimate.
 */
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
        /// <summary>
        /// Walks up the parent folders of the test binaries until one contains a "stubs" folder.
        /// </summary>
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
            // The tool paths are private static fields set through reflection. The static
            // constructor sets them before any test in this class runs. ffprobe is given as a bare
            // name, so it is found on PATH.
            typeof(ConvertEngine).GetField("FFMPEG_PATH", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Path.Combine(stubsFolder(), "ffmpeg", "ffmpeg"));
            typeof(ConvertEngine).GetField("FFPROBE_PATH", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "ffprobe");
        }

        public void Dispose() => Directory.Delete(_dir, true);

        private static string run(string program, string args)
        {
            // Both output streams are redirected. Standard error is read to the end and dropped,
            // and a nonzero exit code fails the test.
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
            // "-y" overwrites an earlier file of the same name, and "-v error" keeps ffmpeg quiet
            // apart from errors.
            run("ffmpeg", $"-v error -y {lavfi} \"{path}\"");
            return path;
        }

        /// <summary>
        /// Makes a 3-second 440 Hz sine tone at 44100 Hz; ffmpeg picks WAV from the extension.
        /// </summary>
        private string makeWav() => make("tone.wav", "-f lavfi -i sine=frequency=440:duration=3 -ar 44100");

        private static (string format, double duration, string codecs) probe(string path)
        {
            // With nw=1:nk=1, ffprobe prints bare values, one per line. Trim drops the final
            // newline, so the split has no empty last entry. For the tone.wav file the lines are
            // "pcm_s16le", "wav" and the duration, so codecs is "pcm_s16le". The duration is
            // parsed with the invariant culture because ffprobe writes '.' as its decimal point.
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
            // TrySetResult lets the first of the completed and failed events decide the result;
            // any later event is ignored.
            var done = new TaskCompletionSource<State?>();
            engine.OnConversionCompleted += o => done.TrySetResult(null);
            engine.OnConversionFailed += (o, s) => done.TrySetResult(s);
            engine.OnParsingCompleted += (e, s) =>
            {
                // Any other parse outcome starts nothing. The broken-input test expects a Failed
                // state, which can only come through OnConversionFailed.
                if (s != State.Parsed)
                    return;
                // The hook runs after parsing and before Start. Tests use it to spoil the input or
                // to attach a progress handler.
                beforeStart?.Invoke(e);
                e.Start(prefs);
            };
            engine.ParseVideoParams(file);
            // If neither event arrives within 60 seconds, WhenAny returns the delay task and the
            // test fails rather than hanging.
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
            // The expected extension is the enum name in lower case; for example, M4R gives
            // "tone.m4r" in the chosen folder.
            string ext = container == AudioOutputContainer.WAV ? ".wav" : "." + container.ToString().ToLower();
            Assert.Equal(Path.Combine(outDir, "tone" + ext), engine.DestVideoPath);
            var (f, duration, codecs) = probe(engine.DestVideoPath);
            Assert.Equal(format, f);
            Assert.Equal(codec, codecs);
            // The range allows for encoder padding around the 3-second tone.
            Assert.InRange(duration, 2.9, 3.2);
        }

        [Fact]
        public async Task VideoConvertsToTheDefaultBesideTheSourceUnderANewName()
        {
            // Two lavfi inputs, a test pattern and a tone, give a clip with one video stream and
            // one audio stream; "-shortest" ends it with the shorter one.
            string video = make("clip.avi", "-f lavfi -i testsrc=size=320x240:rate=25:duration=2 -f lavfi -i sine=duration=2 -c:v mpeg4 -c:a mp3 -shortest");
            // Because clip.mp4 is already taken, the engine must pick clip(1).mp4.
            File.WriteAllText(Path.Combine(_dir, "clip.mp4"), "taken");
            var (engine, failed) = await convert(video, (int)VideoOutputContainer.MP4, true,
                new ConvertVideoPrefParams(VideoQuality.OriginalQuality, KnownFolders.Original, VideoOutputContainer.MP4, null));
            Assert.Null(failed);
            Assert.Equal(Path.Combine(_dir, "clip(1).mp4"), engine.DestVideoPath);
            var (f, duration, codecs) = probe(engine.DestVideoPath);
            Assert.Equal("mov,mp4,m4a,3gp,3g2,mj2", f);
            Assert.Equal("h264,aac", codecs);
            Assert.InRange(duration, 1.9, 2.2);
            Assert.Equal(100, engine.Percent);
        }

        [Fact]
        public async Task BrokenInputIsReportedAsFailed()
        {
            string broken = Path.Combine(_dir, "broken.mp3");
            // 4096 zero bytes do not parse as audio, so the job fails before any conversion
            // starts.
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
        [Fact]
        public async Task CancelStopsTheRunningConversionAndLeavesNoFile()
        {
            // A 30-second 720p clip keeps the conversion running long enough for a progress event
            // to arrive before it ends.
            string video = make("long.avi", "-f lavfi -i testsrc=size=1280x720:rate=25:duration=30 -c:v mpeg4");
            string outDir = Directory.CreateDirectory(Path.Combine(_dir, "out")).FullName;
            var (engine, failed) = await convert(video, (int)VideoOutputContainer.MP4, true,
                new ConvertVideoPrefParams(VideoQuality.OriginalQuality, KnownFolders.Other, VideoOutputContainer.MP4, outDir),
                e => e.OnConversionProgress += (c, percent, size) => { if (percent > 0) c.Cancel(); });
            Assert.Equal(State.Cancelled, failed);
            Assert.Equal(State.Cancelled, engine._state);
            // A percent between 1 and 99 shows that the run stopped partway through rather than
            // before starting or after finishing.
            Assert.InRange(engine.Percent, 1, 99);
            Assert.Empty(Directory.GetFiles(outDir));
        }

        private static ConvertEngine.StreamParams stream(ConvertEngine.StreamType type, int sid, string codec, int width = 0, int height = 0, int sampleRate = 0, int channels = 0)
        {
            // The frame rate is fixed at 25/1; the fields left at zero stand for whatever a given
            // stream type does not use.
            return new ConvertEngine.StreamParams { type = type, sid = sid, codec = codec, width = width, height = height, fps_num = 25, fps_den = 1, sample_rate = sampleRate, achannels = channels };
        }

        private static List<string> args(int container, VideoQuality quality, int bitRate, params ConvertEngine.StreamParams[] streams)
        {
            // The third argument is true for container numbers below 1000, which this helper
            // treats as video containers.
            var engine = new ConvertEngine("in.mkv", container, container < 1000);
            // The duration, bitrate and per-type stream counts are set as a parse would leave
            // them, so argument generation can run without ffprobe.
            engine._inputParams.duration = 60;
            engine._inputParams.bit_rate = bitRate;
            foreach (var s in streams)
            {
                engine._inputParams.streams.Add(s);
                engine._inputParams.streams_num++;
                if (s.type == ConvertEngine.StreamType.StreamTypeVideo) engine._inputParams.vstreams_num++;
                if (s.type == ConvertEngine.StreamType.StreamTypeAudio) engine._inputParams.astreams_num++;
            }
            return engine.GenerateArgsFromParsedVideo("in.mkv", "out", quality, container);
        }

        [Theory]
        // Fits the 1280x720 box by the larger ratio; the bitrate is capped at the quality's.
        [InlineData("mpeg4", 1920, 1200, VideoQuality.VideoQualityNormalUpTo720, "-s 1152x720 -c:v:0 h264_mf -b:v:0 3000000")]
        // Already h264 and inside the box: copied.
        [InlineData("h264", 640, 360, VideoQuality.VideoQualityNormalUpTo720, "-c:v:0 copy")]
        // Original quality never copies; the size is rounded up to a multiple of 8.
        [InlineData("h264", 642, 362, VideoQuality.OriginalQuality, "-s 648x368 -c:v:0 h264_mf -b:v:0 5000000")]
        public void VideoStreamIsScaledIntoTheQualityBoxOrCopied(string codec, int width, int height, VideoQuality quality, string expected)
        {
            // Worked sizes for the cases above: 1920x1200 against the 1280x720 box gives ratios of
            // 1.5 and about 1.667. Dividing by the larger ratio gives 1152x720. 642x362 rounds up
            // to 648x368. The input bitrate of 5000000 is kept for original quality and cut to
            // 3000000 for the 720 quality.
            var list = args((int)VideoOutputContainer.MP4, quality, 5000000, stream(ConvertEngine.StreamType.StreamTypeVideo, 0, codec, width, height));
            // "-map 0:0" picks the stream with sid 0. "-an -sn -dn" follow because there is no
            // audio, subtitle or data stream.
            Assert.Equal("-hide_banner -stats -y -i \"in.mkv\" " + expected + " -map 0:0 -an -sn -dn \"out\"", string.Join(" ", list));
        }

        [Theory]
        // MP3 is VBR: q 4 up to 129 kb/s, q 2 above; one audio stream only, downmixed to stereo.
        [InlineData(AudioOutputContainer.MP3, 128000, "-ac:a:0 2 -c:a:0 mp3 -q:a:0 4 -map 0:1")]
        [InlineData(AudioOutputContainer.MP3, 320000, "-ac:a:0 2 -c:a:0 mp3 -q:a:0 2 -map 0:1")]
        // The ringtone is 29.99 s of mono at 192k.
        [InlineData(AudioOutputContainer.M4R, 128000, "-f mp4 -t 29.99 -ac 1 -b:a:0 192k -map 0:1 -f mp4 -t 29.99 -ac 1 -b:a:1 192k -map 0:2")]
        // Other re-encodes are 192k, resampled to 44100 below it.
        [InlineData(AudioOutputContainer.OGG, 128000, "-c:a:0 libvorbis -b:a:0 192k -ar 44100 -map 0:1 -c:a:1 libvorbis -b:a:1 192k -ar 44100 -map 0:2")]
        public void AudioArgumentsFollowTheFormat(AudioOutputContainer container, int bitRate, string expected)
        {
            // Two AC3 streams at 32000 Hz, with 6 and 2 channels. MP3 maps only the first, while
            // M4R and OGG map both.
            var list = args((int)container, VideoQuality.OriginalQuality, bitRate,
                stream(ConvertEngine.StreamType.StreamTypeAudio, 1, "ac3", sampleRate: 32000, channels: 6),
                stream(ConvertEngine.StreamType.StreamTypeAudio, 2, "ac3", sampleRate: 32000, channels: 2));
            // "-vn" appears because these are audio containers, and no video is written.
            Assert.Equal("-hide_banner -stats -y -i \"in.mkv\" " + expected + " -vn -sn -dn \"out\"", string.Join(" ", list));
        }

        [Fact]
        public void OutputContainerComesFromTheExtensionWithOrWithoutDot()
        {
            Assert.Equal((int)AudioOutputContainer.MP3, ConvertEngine.GetOutputContainer("mp3"));
            Assert.Equal((int)VideoOutputContainer.MKV, ConvertEngine.GetOutputContainer(".mkv"));
            // An unknown extension falls back to MP4.
            Assert.Equal((int)VideoOutputContainer.MP4, ConvertEngine.GetOutputContainer("xyz"));
        }

        [Fact]
        public void OverallProgressIsTheMeanOfConvertingJobsAndConvertingWins()
        {
            ((List<ConvertEngine>)typeof(ConversionsManager).GetField("_grabbers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            // The job list is static and shared by every manager, so it is emptied first;
            // otherwise jobs left by other tests would change the mean.
            var manager = new ConversionsManager();
            var percent = typeof(ConvertEngine).GetField("_percent", BindingFlags.NonPublic | BindingFlags.Instance);
            ConvertEngine job(State state, int p)
            {
                var e = manager.AddGrabber("in.wav", (int)AudioOutputContainer.MP3, false);
                // The state and percent are set directly; no conversion runs in this test.
                e._state = state;
                percent.SetValue(e, p);
                return e;
            }
            double progress = -1;
            var overall = ConversionsManager.OverallState.None;
            manager.OverallProgressChanged += (o, p, s) => { progress = p; overall = s; };

            var failed = job(State.Failed, 0);
            var analyzing = job(State.Analyzing, 0);
            manager.calcTotalProgress();
            Assert.Equal(0, progress);
            Assert.Equal(ConversionsManager.OverallState.Analyzing, overall);
            Assert.True(manager.hasActiveConversion());

            var jobs = new List<ConvertEngine> { job(State.Converting, 40), job(State.Converting, 80) };
            manager.calcTotalProgress();
            // 0.6 is (40 + 80) / 2 / 100. If the analyzing job's 0 were counted, the value would
            // be 0.4, so only converting jobs enter the mean.
            Assert.Equal(0.6, progress, 3);
            Assert.Equal(ConversionsManager.OverallState.Converting, overall);

            // Once only the failed job remains, nothing counts as active. Removing the failed job
            // as well leaves the shared list empty.
            manager.RemoveGrabbers(jobs);
            manager.RemoveGrabber(analyzing);
            Assert.False(manager.hasActiveConversion());
            manager.RemoveGrabber(failed);
        }

        [Fact]
        public void TimeLeftIsEstimatedFromTheElapsedTime()
        {
            // The estimate starts 30 seconds in the past.
            var estimate = new EstimateTime(DateTime.Now.AddSeconds(-30));
            // No percent done yet: no estimate, and no failure.
            estimate.setEstimate(0);
            Assert.Equal("0:00", estimate.getTimeLeft());
        }
    }
}
