/*
 * Describes an audio capture choice: a source type flag, a display label and an optional device
 * id. Predefined sources are built by fromDevType with localized labels and no id. Custom devices
 * are built by fromAudioSource, which can also mix the device with computer audio.
 * RecordPreferences stores DevType and Id and later matches them against these instances.
 */
namespace RecordCommon
{
    public class CapturEndPoint
    {
        public string DisplayName { get; private set; }
        public string Id { get; private set; }

        public AudioSourceType DevType { get; private set; }

        /// <summary>
        /// True when the type has any bit of ComputerMask set, so mixed types are detected by flag
        /// test rather than by listing them.
        /// </summary>
        public bool isMixed => (DevType & AudioSourceType.ComputerMask) != 0;

        public override string ToString() => DisplayName;

        protected CapturEndPoint(AudioSourceType tp, string displayName, string id = null)
        {
            DevType = tp;
            DisplayName = displayName;
            Id = id;
        }

        /// <summary>
        /// Returns null for any type without its own case, including the custom source types, which
        /// need an id and come from fromAudioSource.
        /// </summary>
        public static CapturEndPoint fromDevType(AudioSourceType tp)
        {
            switch (tp)
            {
                case AudioSourceType.NoAudio:
                    return new CapturEndPoint(tp, Properties.Strings.noSound);
                case AudioSourceType.ComputerAudio:
                    return new CapturEndPoint(tp, ToolboxCommon.Properties.Strings.computer);
                case AudioSourceType.DefaultMicrophone:
                    return new CapturEndPoint(tp, ToolboxCommon.Properties.Strings.defaultInputDevice);
                case AudioSourceType.ComputerAndDefaultMicrophone:
                    return new CapturEndPoint(tp, $"{ToolboxCommon.Properties.Strings.computer} + {ToolboxCommon.Properties.Strings.defaultInputDevice}");
            }
            return null;
        }

        /// <summary>
        /// When mixing is requested, the type becomes ComputerAndCustomAudioSource and the label
        /// gets the computer prefix. The id is kept either way.
        /// </summary>
        public static CapturEndPoint fromAudioSource(string displayName, string id, bool isMixedWithComputer = false)
        {
            var tp = new CapturEndPoint(AudioSourceType.CustomAudioSource, displayName, id);
            if (isMixedWithComputer)
            {
                tp.DevType = AudioSourceType.ComputerAndCustomAudioSource;
                tp.DisplayName = $"{ToolboxCommon.Properties.Strings.computer} + {tp.DisplayName}";
            }
            return tp;
        }
    }
}
