// Stand-in for the CSCore audio library (not served here): only the members the parts call.
// Decoding and encoding are handed on to NAudio's Media Foundation reader and encoder (Windows).
using System;

namespace CSCore
{
    /// <summary>PCM format of a source or an encoder's input.</summary>
    public class WaveFormat
    {
        public WaveFormat(int sampleRate, int bits, int channels)
        {
            SampleRate = sampleRate;
            BitsPerSample = bits;
            Channels = channels;
        }

        public int SampleRate { get; }
        public int BitsPerSample { get; }
        public int Channels { get; }
    }

    /// <summary>A readable PCM source.</summary>
    public interface IWaveSource : IDisposable
    {
        WaveFormat WaveFormat { get; }
        int Read(byte[] buffer, int offset, int count);
    }

    /// <summary>A sink that takes PCM bytes.</summary>
    public interface IWriteable
    {
        void Write(byte[] buffer, int offset, int count);
    }
}

namespace CSCore.Codecs
{
    /// <summary>Opens an audio file as a PCM source through Media Foundation.</summary>
    public class CodecFactory
    {
        public static CodecFactory Instance { get; } = new CodecFactory();

        /// <summary>
        /// This stub always opens the file with NAudio's Media Foundation reader, whatever its
        /// extension, while CSCore's factory first picks a decoder registered for the extension.
        /// </summary>
        public IWaveSource GetCodec(string fileName)
        {
            return new MediaFoundationSource(new NAudio.Wave.MediaFoundationReader(fileName));
        }

        private class MediaFoundationSource : IWaveSource
        {
            private readonly NAudio.Wave.MediaFoundationReader _reader;

            public MediaFoundationSource(NAudio.Wave.MediaFoundationReader reader)
            {
                _reader = reader;
                WaveFormat = new WaveFormat(reader.WaveFormat.SampleRate, reader.WaveFormat.BitsPerSample, reader.WaveFormat.Channels);
            }

            public WaveFormat WaveFormat { get; }

            public int Read(byte[] buffer, int offset, int count) => _reader.Read(buffer, offset, count);

            public void Dispose() => _reader.Dispose();
        }
    }
}

namespace CSCore.MediaFoundation
{
    /// <summary>
    /// Collects the PCM written to it in a temporary WAV file and encodes it into the target file
    /// when disposed.
    /// </summary>
    public class MediaFoundationEncoder : IWriteable, IDisposable
    {
        private readonly string _pcmFile = System.IO.Path.GetTempFileName();
        private readonly string _targetFile;
        private readonly int _bitRate;
        private readonly bool _aac;
        private NAudio.Wave.WaveFileWriter _pcm;

        private MediaFoundationEncoder(WaveFormat format, string targetFile, int bitRate, bool aac = false)
        {
            _targetFile = targetFile;
            _bitRate = bitRate;
            _aac = aac;
            _pcm = new NAudio.Wave.WaveFileWriter(_pcmFile, new NAudio.Wave.WaveFormat(format.SampleRate, format.BitsPerSample, format.Channels));
        }

        public static MediaFoundationEncoder CreateMP3Encoder(WaveFormat format, string targetFile, int bitRate)
        {
            return new MediaFoundationEncoder(format, targetFile, bitRate);
        }

        public static MediaFoundationEncoder CreateAACEncoder(WaveFormat format, string targetFile, int bitRate)
        {
            return new MediaFoundationEncoder(format, targetFile, bitRate, true);
        }

        public static void EncodeWholeSource(MediaFoundationEncoder encoder, IWaveSource source)
        {
            var buffer = new byte[65536];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                encoder.Write(buffer, 0, read);
        }

        public void Write(byte[] buffer, int offset, int count) => _pcm.Write(buffer, offset, count);

        /// <summary>
        /// Unlike CSCore's encoder, which encodes as data is written, this stub puts nothing in the
        /// target file until Dispose. The buffered WAV is encoded only then, so an encoding error
        /// is thrown here. The temporary file is deleted even when encoding fails, and a second
        /// Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_pcm == null)
                return;
            _pcm.Dispose();
            _pcm = null;
            try
            {
                NAudio.MediaFoundation.MediaFoundationApi.Startup();
                using (var reader = new NAudio.Wave.WaveFileReader(_pcmFile))
                {
                    if (_aac)
                        NAudio.Wave.MediaFoundationEncoder.EncodeToAac(reader, _targetFile, _bitRate);
                    else
                        NAudio.Wave.MediaFoundationEncoder.EncodeToMp3(reader, _targetFile, _bitRate);
                }
            }
            finally
            {
                System.IO.File.Delete(_pcmFile);
            }
        }
    }
}

namespace CSCore.Codecs.WAV
{
    /// <summary>Writes the PCM written to it as a WAV file.</summary>
    public class WaveWriter : IWriteable, IDisposable
    {
        private readonly NAudio.Wave.WaveFileWriter _writer;

        public WaveWriter(string fileName, WaveFormat format)
        {
            _writer = new NAudio.Wave.WaveFileWriter(fileName, new NAudio.Wave.WaveFormat(format.SampleRate, format.BitsPerSample, format.Channels));
        }

        public void Write(byte[] buffer, int offset, int count) => _writer.Write(buffer, offset, count);

        public void Dispose() => _writer.Dispose();
    }
}
