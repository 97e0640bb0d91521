using TakeVideo.Properties;

namespace TakeVideo {
    /// <summary>
    /// The source values that TakeVideoPreferences uses as defaults; the tool's App is not in this code base.
    /// </summary>
    public partial class App {
        /// <summary>The camera source that means no camera; the same text as the default cameraSource.</summary>
        internal static readonly string noCamera = Strings.none;
        internal static readonly string sameAsSystem = "SameAsSystem";
    }
}
