using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using RecordCommon;
using ToolboxCommon;

namespace RecordAudio
{
    /// <summary>
    /// One recording of the computer's sound (WASAPI loopback), the default microphone or both mixed,
    /// written as 16-bit PCM through SoundWriter; the record panel, when shown, follows it.
    /// </summary>
    internal class AudioRecording : IRecordSession
    {
        private readonly List<IWaveIn> _captures = new List<IWaveIn>();
        private readonly List<BufferedWaveProvider> _buffers = new List<BufferedWaveProvider>();
        private readonly IWaveProvider _output;
        private readonly SoundWriter _writer;
        private readonly RecordPanel _panel;
        private readonly DispatcherTimer _ticker;
        private readonly byte[] _chunk = new byte[65536];
        private readonly object _lock = new object();
        private volatile bool _paused;

        public AudioRecording(CapturEndPoint source, string path, int bitRate, FormatOutput format, RecordPanel panel)
        {
            // The microphone comes first when it records: it delivers sound all the time, while
            // the loopback delivers none while the computer is silent.
            if ((source.DevType & AudioSourceType.DefaultMicrophone) != 0)
                _captures.Add(new WasapiCapture());
            if ((source.DevType & AudioSourceType.ComputerMask) != 0)
                _captures.Add(new WasapiLoopbackCapture());

            var inputs = new List<ISampleProvider>();
            foreach (var capture in _captures)
            {
                // Read in full (silence where a source has nothing yet), or the mixer drops it.
                var buffer = new BufferedWaveProvider(capture.WaveFormat) { DiscardOnBufferOverflow = true, ReadFully = true };
                _buffers.Add(buffer);
                ISampleProvider input = buffer.ToSampleProvider();
                // A second source is brought to the first one's channels and rate, so they mix.
                if (inputs.Count > 0 && input.WaveFormat.Channels == 1 && inputs[0].WaveFormat.Channels == 2)
                    input = new MonoToStereoSampleProvider(input);
                if (inputs.Count > 0 && input.WaveFormat.Channels == 2 && inputs[0].WaveFormat.Channels == 1)
                    input = new StereoToMonoSampleProvider(input);
                if (inputs.Count > 0 && input.WaveFormat.SampleRate != inputs[0].WaveFormat.SampleRate)
                    input = new WdlResamplingSampleProvider(input, inputs[0].WaveFormat.SampleRate);
                inputs.Add(input);
                var index = _buffers.Count - 1;
                capture.DataAvailable += (s, e) => onData(index, e);
            }
            _output = new SampleToWaveProvider16(inputs.Count == 1 ? inputs[0] : new MixingSampleProvider(inputs));
            _writer = new SoundWriter(new PcmSource(_output.WaveFormat), path, bitRate, format);

            _panel = panel;
            _panel?.StartRecord();
            _ticker = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };
            _ticker.Tick += (s, e) => { if (!_paused) _panel?.MakeRecordTick(); };
            _ticker.Start();
            foreach (var capture in _captures)
                capture.StartRecording();
        }

        /// <summary>
        /// Sound read while paused is dropped; the first source's sound drives the writing, the
        /// others are mixed into it.
        /// </summary>
        private void onData(int index, WaveInEventArgs e)
        {
            if (_paused)
                return;
            _buffers[index].AddSamples(e.Buffer, 0, e.BytesRecorded);
            if (index == 0)
                writeBuffered();
        }

        private void writeBuffered()
        {
            lock (_lock)
            {
                // As much as the first source has buffered, in the output's format.
                int left = _buffers[0].BufferedBytes / _buffers[0].WaveFormat.BlockAlign * _output.WaveFormat.BlockAlign;
                int read;
                short peak = 0;
                while (left > 0 && (read = _output.Read(_chunk, 0, Math.Min(left, _chunk.Length))) > 0)
                {
                    left -= read;
                    _writer.Write(_chunk, 0, read);
                    for (int i = 0; i + 1 < read; i += 2)
                        peak = Math.Max(peak, Math.Abs((short)(_chunk[i] | (_chunk[i + 1] << 8))));
                }
                if (_panel != null)
                    Utils.execInDispatcher(() => _panel.recVis.Value = peak / 32768.0);
            }
        }

        public void pause()
        {
            _paused = true;
        }

        public void resume()
        {
            _paused = false;
        }

        public RecordResult stop()
        {
            _ticker.Stop();
            _panel?.StopRecord();
            try
            {
                foreach (var capture in _captures)
                    capture.Dispose();
                writeBuffered();
                _writer.Dispose();
                return RecordResult.Stopped;
            }
            catch (Exception e)
            {
                Logging.PTLogExt("Audio recording failed", e.Message);
                return RecordResult.AudioError;
            }
        }

        /// <summary>The format SoundWriter encodes from.</summary>
        private class PcmSource : CSCore.IWaveSource
        {
            public PcmSource(WaveFormat format)
            {
                WaveFormat = new CSCore.WaveFormat(format.SampleRate, format.BitsPerSample, format.Channels);
            }

            public CSCore.WaveFormat WaveFormat { get; }

            public int Read(byte[] buffer, int offset, int count) => 0;

            public void Dispose()
            {
            }
        }
    }
}
