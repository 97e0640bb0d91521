/*
 * Bundles the output settings of a conversion: the kind of destination folder, the path, the
 * container and, for video, a quality. Audio and video containers share the int Container, and
 * their enum values do not overlap (video 0–5, audio 1000–1009), so the number alone tells which
 * kind it is. The two subclasses only choose the matching base constructor.
 */
using System.ComponentModel;
using ToolboxCommon;

namespace ConvertCommon
{
    public class ConvertVideoPrefParams : ConvertParams
    {
        public ConvertVideoPrefParams(VideoQuality quality, KnownFolders location, VideoOutputContainer container, string path)
            : base(location, container, path, quality) { }
    }

    public class ConvertAudioPrefParams : ConvertParams
    {
        public ConvertAudioPrefParams(KnownFolders location, AudioOutputContainer container, string path)
            : base(location, container, path)  { }
    }

    public class ConvertParams
    {
        public KnownFolders Location { get; }
        public int Container { get; }
        public string DestPath { get; }
        /// <summary>
        /// Set only by the video constructor; audio params keep the default, OriginalQuality (0).
        /// </summary>
        public VideoQuality Quality { get; }

        public ConvertParams(KnownFolders location, AudioOutputContainer container, string destPath)
        {
            Location = location;
            Container = (int)container;
            DestPath = destPath;
        }

        public ConvertParams(KnownFolders location, VideoOutputContainer container, string destPath, VideoQuality quality)
        {
            Location = location;
            Container = (int)container;
            DestPath = destPath;
            Quality = quality;
        }
    }

    /// <summary>
    /// The numeric values are not in quality order (Higher tiers 1–3, Normal 480–1080, Lower
    /// 2160–8640), so code should match members rather than compare them with &lt; or &gt;. Each
    /// Description holds a key string rather than display text.
    /// </summary>
    public enum VideoQuality
    {
        [Description("preferredQuality_Original")]       OriginalQuality = 0,
        [Description("preferredQuality_HigherQuality1080")] VideoQualityHigherQuality1080 = 1,
        [Description("preferredQuality_HigherQuality720")]  VideoQualityHigherQuality720 = 2,
        [Description("preferredQuality_HigherQuality480")]   VideoQualityHigherQuality480 = 3,
        [Description("preferredQuality_NormalQuality480")] VideoQualityNormalUpTo480 = 480,
        [Description("preferredQuality_normal")] VideoQualityNormalUpTo720 = 720,
        [Description("preferredQuality_high")] VideoQualityNormalUpTo1080 = 1080,
        [Description("preferredQuality_LowerQuality1080")]  VideoQualityLowerQuality1080 = 2160,
        [Description("preferredQuality_LowerQuality720")]   VideoQualityLowerQuality720 = 4320,
        [Description("preferredQuality_LowerQuality480")]   VideoQualityLowerQuality480 = 8640
    }
}
