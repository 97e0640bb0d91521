/*
 * Output container codes. Video uses 0–5 and audio 1000–1009, so both fit into
 * ConvertParams.Container without clashing.
 */
namespace ConvertCommon
{
    public enum VideoOutputContainer
    {
        MP4 = 0,
        AVI = 1,
        MOV = 2,
        FLV = 3,
        WMV = 4,
        MKV = 5
    }

    public enum AudioOutputContainer
    {
        AAC = 1000,
        AC3 = 1001,
        AIFF = 1002,
        FLAC = 1003,
        M4A = 1004,
        M4R = 1005,
        MP3 = 1006,
        OGG = 1007,
        WAV = 1008,
        WMA = 1009
    }
}
