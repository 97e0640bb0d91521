/*
 * Binds the shared enum-to-string converter and extension base types to DurationOption, adding
 * only public parameterless constructors.
 */
using PresentationMode.Properties;
using StateCommon;
using ToolboxCommon;

namespace PresentationMode
{
    public sealed class DurationToStringConverter : EnumToStringConverter<DurationOption>
    {
        public DurationToStringConverter() { }
    }

    public sealed class DurationEnumExtension : EnumToStringExtension<DurationOption>
    {
        public DurationEnumExtension() { }
    }
}
