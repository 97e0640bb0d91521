using System;
using System.Windows.Markup;
using ToolboxCommon;
using BreakTime.Properties;

namespace BreakTime.UserControls
{
    // Converter
    public sealed class SnoozeToStringConverter : EnumToStringConverter<SnoozeDuration> { }
    // Converter Extension
    public sealed class SnoozeEnumExtension : EnumToStringExtension<SnoozeDuration> { }
}
