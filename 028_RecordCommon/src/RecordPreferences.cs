/*
 * Holds the recorder's persisted settings as dependency properties on a ToolPreferences base:
 * audio source, quality, click highlighting and the progress window position. The audio source is
 * stored as a string encoding a CapturEndPoint's type and id. getAudioSource matches that string
 * against the list of currently available endpoints. It also accepts older plain-string values and
 * falls back to the default microphone, then computer audio. The window position is kept as an
 * invariant-culture string, so it round-trips regardless of locale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ToolboxCommon;
using System.Windows.Controls;




namespace RecordCommon
{
    public class RecordPreferences : ToolPreferences
    {
        public static readonly DependencyProperty AudioSourceProp = DependencyProperty.Register("AudioSource", typeof(string), typeof(RecordPreferences));
        public string AudioSource
        {
            get => (string)GetValue(AudioSourceProp);
            set => SetValue(AudioSourceProp, value);
        }

        /// <summary>
        /// A null selection leaves the stored value unchanged.
        /// </summary>
        internal void setAudioSource(CapturEndPoint selectedDevice)
        {
            if (selectedDevice == null) return;
            // Encodes the source as ";#<numeric type>#;<id>". For example, a type whose value is 3
            // with id "abc" becomes ";#3#;abc". A null id leaves nothing after "#;".
            AudioSource = $";#{(int)selectedDevice.DevType}#;{selectedDevice.Id}";
        }

        /// <summary>
        /// Never returns an endpoint outside devices. The result can still be null when no endpoint
        /// matches, including when an empty setting finds no NoAudio endpoint, since that case
        /// skips the fallback. Null list entries are skipped.
        /// </summary>
        public CapturEndPoint getAudioSource(List<CapturEndPoint> devices)
        {
            var srvString = AudioSource;
            if (string.IsNullOrEmpty(srvString))
            {
                return devices.FirstOrDefault(x => x != null && x.DevType == AudioSourceType.NoAudio);
            }
            if (srvString.StartsWith(";#"))
            {
                // The search starts after the two-character prefix. The text between position 2
                // and the separator must parse as an int that is a defined AudioSourceType value.
                // Otherwise the string falls through to the older formats below.
                var devSep = srvString.IndexOf("#;", 2);
                if (devSep > 0 && int.TryParse(srvString.Substring(2, devSep - 2), out int tp) && Enum.GetValues(typeof(AudioSourceType)).Cast<AudioSourceType>().Contains((AudioSourceType)tp))
                {
                    var id = srvString.Substring(devSep + 2);
                    // Blank ids become null so they match predefined endpoints from fromDevType,
                    // whose Id is null.
                    if (string.IsNullOrWhiteSpace(id))
                    {
                        id = null;
                    }
                    var tpr = (AudioSourceType)tp;
                    return devices.FirstOrDefault(x => x != null && x.DevType == tpr && x.Id == id) ?? defaultAudioSource(devices);
                }
            }
            CapturEndPoint ept = null;
            // Older settings stored a fixed name for the two predefined sources, and any other
            // string is treated as a custom device id.
            if (srvString == "DefaultMicrophone")
            {
                ept = devices.FirstOrDefault(x => x != null && x.DevType == AudioSourceType.DefaultMicrophone);
            }
            else if (srvString == "ComputerSound")
            {
                ept = devices.FirstOrDefault(x => x != null && x.DevType == AudioSourceType.ComputerAudio);
            }
            else
            {
                ept = devices.FirstOrDefault(x => x != null && x.DevType == AudioSourceType.CustomAudioSource && x.Id == srvString);
            }
            return ept ?? defaultAudioSource(devices);
        }

        /// <summary>
        /// Prefers the default microphone, then computer audio. Returns null if devices has
        /// neither.
        /// </summary>
        CapturEndPoint defaultAudioSource(List<CapturEndPoint> devices)
        {
            CapturEndPoint ept = devices.FirstOrDefault(x => x != null && x.DevType == AudioSourceType.DefaultMicrophone);
            if (ept == null)
            {
                ept = devices.FirstOrDefault(x => x != null && x.DevType == AudioSourceType.ComputerAudio);
            }
            return ept;
        }

        public static readonly DependencyProperty QualityProp = DependencyProperty.Register("Quality", typeof(RecordQuality), typeof(RecordPreferences), new UIPropertyMetadata(RecordQuality.Original));
        public RecordQuality Quality
        {
            get => (RecordQuality)GetValue(QualityProp);
            set => SetValue(QualityProp, value);
        }

        public static readonly DependencyProperty HighlightMouseClicksProp = DependencyProperty.Register("HighlightMouseClicks", typeof(bool), typeof(RecordPreferences), new PropertyMetadata(false));
        public bool HighlightMouseClicks
        {
            get => (bool)GetValue(HighlightMouseClicksProp);
            set => SetValue(HighlightMouseClicksProp, value);
        }
        
        public static readonly DependencyProperty ProgressCounterPointStrProp = DependencyProperty.Register("ProgressCounterPointStr", typeof(string), typeof(RecordPreferences), new PropertyMetadata("-1,-1"));
        public string ProgressCounterPointStr
        {
            get => GetValue(ProgressCounterPointStrProp) as string;
            set => SetValue(ProgressCounterPointStrProp, value);
        }

        /// <summary>
        /// Any unparsable stored string reads as (-1,-1).
        /// </summary>
        public Point ProgressCounterPosition
        {
            get
            {
                try { return Point.Parse(ProgressCounterPointStr); }
                catch { }
                return new Point(-1, -1);
            }
            // Writes with the invariant culture. For example, (100.5, 20) is stored as "100.5,20",
            // so a locale with a comma decimal separator cannot corrupt it.
            set => ProgressCounterPointStr = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public RecordPreferences(string toolName) : base(toolName)
        {
        }
    }
}
