namespace RecordAudio
{
    /// <summary>The bitrate of a compressed recording, in bits per second.</summary>
    public enum SoundQuality
    {
        Small = 96000,
        Medium = 128000,
        Large = 192000
    }

    public enum FormatOutput
    {
        MP3,
        AAC,
        WAV
    }
}
