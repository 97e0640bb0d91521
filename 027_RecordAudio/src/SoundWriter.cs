/*
 * Writes captured audio to a file using an encoder chosen by FormatOutput. The constructor builds
 * the encoder from the source's WaveFormat. Write forwards buffers to it. Dispose releases it,
 * which closes the output file. The quality value is passed only to the MP3 and AAC encoders.
 */
using CSCore;
using CSCore.Codecs.WAV;
using CSCore.MediaFoundation;
using System;

namespace RecordAudio
{
    public class SoundWriter : IWriteable, IDisposable
    {
        private IWriteable writer;

        public SoundWriter(IWaveSource soundInSource, string targetFilePath, int quality, FormatOutput soundFrmt)
        {
            writer = CreateEncoder(soundInSource, targetFilePath, quality, soundFrmt);
        }

        public void Dispose()
        {
            // CreateEncoder only returns these two types, so this covers every writer it can make.
            if (writer is MediaFoundationEncoder mxEnc)
            {
                mxEnc.Dispose();
            }
            else if (writer is WaveWriter waveWriter)
            {
                waveWriter.Dispose();
            }
        }

        private IWriteable CreateEncoder(IWaveSource soundInSource, string targetFilePath, int quality, FormatOutput soundFrmt)
        {
            switch (soundFrmt)
            {
                case FormatOutput.MP3:
                    return MediaFoundationEncoder.CreateMP3Encoder(soundInSource.WaveFormat, targetFilePath, quality);
                case FormatOutput.AAC:
                    return MediaFoundationEncoder.CreateAACEncoder(soundInSource.WaveFormat, targetFilePath, quality);
                case FormatOutput.WAV:
                // Any FormatOutput value that is not listed also falls back to an uncompressed WAV
                // file.
                default:
                    return new WaveWriter(targetFilePath, soundInSource.WaveFormat);
            }
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            // The null-conditional call skips the write when writer is null.
            writer?.Write(buffer, offset, count);
        }

    }
}
