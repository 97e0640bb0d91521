/*
 * Lists where a converted video is saved, each value tagged with a description key, plus two types
 * that specialise generic enum-to-string bases for it.
 */
using ToolboxCommon;
using System.ComponentModel;

namespace ConvertVideo
{
    public enum SaveLocation
    {
        [Description("original_location")]
        OriginalLocation,
        [Description("itunes")]
        ITunes
    }

    public sealed class LocationToStringConverter : EnumToStringConverter<SaveLocation>
    {
    }

    public sealed class LocationEnumExtension : EnumToStringExtension<SaveLocation>
    {
    }
}
