/*
 * Holds the TakeVideo tool's saved settings as WPF dependency properties: an instant-video flag, a
 * camera source name and an audio source name. Each wrapper only calls GetValue or SetValue, so
 * defaults come from the registration metadata, and hasCamera is derived from the stored camera
 * name.
 */
using ToolboxCommon;
using TakeVideo.Properties;
using System.Windows;

namespace TakeVideo {
    [ToolNameAttribute("TakeVideo")]
    public class TakeVideoPreferences:ToolPreferences {
        /// <summary>
        /// Off by default.
        /// </summary>
        static public readonly DependencyProperty makeInstantVideoProp = DependencyProperty.Register(
            "makeInstantVideo",
            typeof(bool),
            typeof(TakeVideoPreferences),
            new UIPropertyMetadata(false));
        public bool makeInstantVideo {
            get => (bool)GetValue(makeInstantVideoProp);
            set => SetValue(makeInstantVideoProp, value);
        }
        
        /// <summary>
        /// The default comes from the Strings resource rather than from App.noCamera.
        /// </summary>
        static public readonly DependencyProperty cameraSourceProp = DependencyProperty.Register(
            "cameraSource",
            typeof(string),
            typeof(TakeVideoPreferences),
            new UIPropertyMetadata(Strings.none));
        public string cameraSource {
            get => (string)GetValue(cameraSourceProp);
            set => SetValue(cameraSourceProp, value);
        }

        /// <summary>
        /// The default is App.sameAsSystem.
        /// </summary>
        static public readonly DependencyProperty audioSourceProp = DependencyProperty.Register(
            "audioSource",
            typeof(string),
            typeof(TakeVideoPreferences),
            new UIPropertyMetadata(App.sameAsSystem));
        public string audioSource {
            get => (string)GetValue(audioSourceProp);
            set => SetValue(audioSourceProp, value);
        }

        /// <summary>
        /// Uses exact, case-sensitive string comparison, so any other camera name counts as a
        /// camera.
        /// </summary>
        internal bool hasCamera => cameraSource != App.noCamera;
    }
}
