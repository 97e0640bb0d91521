/*
 * Target heights in pixels, with 0 for keeping the original size.
 */
namespace ConvertCommon
{
    public enum VideoHeight
    {
        Original = 0,
        High = 1080,
        Medium = 720,
        Low = 480
    }

    /// <summary>
    /// Bit-rate values for each quality tier and height. Within a tier, 720 is 2x and 1080 is 4x
    /// the 480 value (Lower: 1M, 2M, 4M); Normal is 1.5x Lower and High is 1.5x Normal; None is -1.
    /// </summary>
    public enum BitRate
    {
        None = -1,
        LowerQualityUpTo480 = 1000000,
        LowerQualityUpTo720 = 2000000,
        LowerQualityUpTo1080 = 4000000,
        NormalQualityUpTo480 = 1500000,
        NormalQualityUpTo720 = 3000000,
        NormalQualityUpTo1080 = 6000000,
        HighQualityUpTo480 = 2250000,
        HighQualityUpTo720 = 4500000,
        HighQualityUpTo1080 = 9000000
    }
}
