/*
 * Closed, sealed versions of the generic enum extension and converter for the two preference
 * enums, letting XAML, which cannot name generic types directly, bind and list DisplayValues and
 * SpeedUnits as strings.
 */
using System.Windows.Data;
using System.Windows.Markup;
using NetworkUsage;
using ToolboxCommon;
namespace NetworkUsage
{
    public sealed class DisplayValuesEnumExtension : EnumToStringExtension<NUPreferences.DisplayValues> { }
    [ValueConversion(typeof(NUPreferences.DisplayValues), typeof(string))]
    public sealed class DisplayValuesConverter : EnumToStringConverter<NUPreferences.DisplayValues> { }
    public sealed class SpeedUnitsEnumExtension : EnumToStringExtension<NUPreferences.SpeedUnits> { }
    [ValueConversion(typeof(NUPreferences.SpeedUnits), typeof(string))]
    public sealed class SpeedUnitsConverter : EnumToStringConverter<NUPreferences.SpeedUnits> { }
}
