/*
 * Gives ColorFormat its own enum-to-string converter and markup extension.
 */
using System.Windows.Markup;

namespace MeasureColor
{
    public sealed class ColorFormatToStringConverter : ToolboxCommon.EnumToStringConverter<ColorFormat>
    {
    }

    public sealed class ColorFormatEnumExtension : ToolboxCommon.EnumToStringExtension<ColorFormat>
    {
    }
}
