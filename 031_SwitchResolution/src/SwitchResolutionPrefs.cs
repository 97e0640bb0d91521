using System;
using System.Collections.Generic;
using System.Windows;
using ToolboxCommon;

namespace SwitchResolution
{
    /// <summary>
    /// A recent resolution of one monitor (by its device id), with the DEVMODE fields that find the
    /// mode again.
    /// </summary>
    [Serializable]
    public class ResolutionInfoItem
    {
        public string monitorDevId;
        public int dmBitsPerPel;
        public int dmPelsWidth;
        public int dmPelsHeight;
        public int dmDisplayFlags;
        public int dmDisplayFrequency;
        // An int, as in DEVMODE: the stored list's reader takes no enum types.
        public int dmDisplayFixedOutput;
    }

    [ToolName("SwitchResolution")]
    public class SwitchResolutionPrefs : ToolPreferences
    {
        public static readonly DependencyProperty LastResolutionsDataProp = DependencyProperty.Register("LastResolutionsData", typeof(byte[]), typeof(SwitchResolutionPrefs), new PropertyMetadata(null));

        public byte[] LastResolutionsData
        {
            get { return GetValue(LastResolutionsDataProp) as byte[]; }
            set { SetValue(LastResolutionsDataProp, value); }
        }

        /// <summary>
        /// The recent resolutions of all monitors, stored as one serialised list; each read gives a
        /// new copy, and a change is kept by setting it back.
        /// </summary>
        public List<ResolutionInfoItem> LastResolutionsList
        {
            get { return BinarySerializer<ResolutionInfoItem>.Serialize(LastResolutionsData); }
            set { LastResolutionsData = BinarySerializer<ResolutionInfoItem>.DeSerialize(value); }
        }
    }
}
