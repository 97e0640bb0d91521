/*
 * Closes the ToolboxCommon enum-to-string converter and markup extension over SnoozeDuration.
 */
using System.Windows;
using ToolboxCommon;

namespace BreakTime {
	public sealed class SnoozeToStringConverter : EnumToStringConverter<SnoozeDuration> {}
	public sealed class SnoozeEnumExtension : EnumToStringExtension<SnoozeDuration> { }
}
