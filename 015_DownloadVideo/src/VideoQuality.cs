/*
 * Four quality levels whose explicit integer values rise from low to max, each with a Description
 * attribute text.
 */
using System.ComponentModel;

namespace DownloadVideo
{
    public enum VideoQuality
    {
        [Description("preferredQuality_low")]
        VideoQualityLow = 360,
        [Description("preferredQuality_normal")]
        VideoQualityMedium = 720,
        [Description("preferredQuality_high")]
        VideoQualityHigh = 1080,
        [Description("preferredQuality_max")]
        VideoQualityMax = 2304
    }
}
