/*
 * Three conversion choices, each with an explicit integer value and a Description attribute text.
 */
using System.ComponentModel;

namespace DownloadVideo
{
    public enum ConvertOptions
    {
        [Description("mp4LowerQuality")]
        Mp4InLowerQuality = 0,
        [Description("noConversionQuality")]
        WithoutConversion = 1,
        [Description("convertToMp4Quality")]
        ConvertToMp4 = 2
    }
}
