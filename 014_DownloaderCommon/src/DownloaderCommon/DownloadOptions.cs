/*
 * Enumerations for download choices, each member tagged with a Description key string that can be
 * read back through reflection.
 */
using System.ComponentModel;

namespace DownloaderCommon
{
    /// <summary>
    /// Each member's value is a plain number, so casting gives it directly: (int)VideoQualityHigh
    /// is 1080, and the values rise from 360 to 2304.
    /// </summary>
    public enum VideoQuality : int
    {
        [Description("preferredQuality_low")] VideoQualityLow = 360,
        [Description("preferredQuality_normal")] VideoQualityMedium = 720,
        [Description("preferredQuality_high")] VideoQualityHigh = 1080,
        [Description("preferredQuality_max")] VideoQualityMax = 2304
    }

    public enum FormatOutput
    {
        [Description("cmbOriginal")]Original = 0,

        [Description("cmbMp3")]MP3 = 1,
    }
    
    public enum ConvertOptions
    {
        [Description("mp4LowerQuality")] Mp4InLowerQuality = 0,
        [Description("noConversionQuality")] WithoutConversion = 1,
        [Description("convertToMp4Quality")] ConvertToMp4 = 2,
    }

}
