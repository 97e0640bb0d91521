/*
 * Checks the recorder's WAV output and how capture endpoints are chosen for each source type.
 * SineSource gives SoundWriter only a format (8 kHz, 16-bit, mono) and no data, because the test
 * feeds the samples through Write itself. NAudio's reader then reads the file back for the
 * comparison.
 */
using System;
using System.IO;
using CSCore;
using RecordAudio;
using RecordCommon;
using Xunit;

namespace Toolbox.Tests
{
    public class RecordTests
    {
        private class SineSource : IWaveSource
        {
            public WaveFormat WaveFormat { get; } = new WaveFormat(8000, 16, 1);
            public int Read(byte[] buffer, int offset, int count) => 0;
            public void Dispose() { }
        }

        [Fact]
        public void SoundWriterWritesWhatIsRecordedAsWav()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
            // One second of a 440 Hz sine: 8000 samples of 2 bytes each, stored low byte first,
            // with amplitude 16000 to stay within short. For example, i = 1 gives sin(0.3456) ×
            // 16000, about 5419.
            var pcm = new byte[8000 * 2];
            for (int i = 0; i < 8000; i++)
            {
                short v = (short)(Math.Sin(2 * Math.PI * 440 * i / 8000) * 16000);
                pcm[2 * i] = (byte)v;
                pcm[2 * i + 1] = (byte)(v >> 8);
            }
            try
            {
                using (var writer = new SoundWriter(new SineSource(), path, 128000, FormatOutput.WAV))
                {
                    // The samples are written in two calls of unequal size, so the file must join
                    // the pieces in order.
                    writer.Write(pcm, 0, 4000);
                    writer.Write(pcm, 4000, pcm.Length - 4000);
                }
                using (var reader = new NAudio.Wave.WaveFileReader(path))
                {
                    Assert.Equal(8000, reader.WaveFormat.SampleRate);
                    Assert.Equal(1, reader.WaveFormat.Channels);
                    // The buffer is 10 bytes larger, so a read that returns exactly pcm.Length
                    // shows that no extra data was written.
                    var back = new byte[pcm.Length + 10];
                    Assert.Equal(pcm.Length, reader.Read(back, 0, back.Length));
                    Array.Resize(ref back, pcm.Length);
                    Assert.Equal(pcm, back);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void CaptureEndPointsMixComputerSoundByType()
        {
            // Both source types that include computer sound give mixed endpoints; the custom
            // source type alone gives no endpoint.
            Assert.True(CapturEndPoint.fromDevType(AudioSourceType.ComputerAndDefaultMicrophone).isMixed);
            Assert.True(CapturEndPoint.fromDevType(AudioSourceType.ComputerAudio).isMixed);
            Assert.False(CapturEndPoint.fromDevType(AudioSourceType.DefaultMicrophone).isMixed);
            Assert.Null(CapturEndPoint.fromDevType(AudioSourceType.CustomAudioSource));

            // With true, fromAudioSource yields the computer-plus-custom type and a display name
            // ending in the device name; without it the endpoint is not mixed.
            var custom = CapturEndPoint.fromAudioSource("Headset", "id-1", true);
            Assert.Equal(AudioSourceType.ComputerAndCustomAudioSource, custom.DevType);
            Assert.Equal("id-1", custom.Id);
            Assert.EndsWith(" + Headset", custom.DisplayName);
            Assert.False(CapturEndPoint.fromAudioSource("Headset", "id-1").isMixed);
        }
    }
}
