/*
 * Closes the generic enum-to-string converter and markup extension over ImageFormat, giving XAML
 * non-generic types it can instantiate.
 */
using ToolboxCommon;

namespace CaptureCommon
{
    public sealed class ImageFormatToStringConverter : EnumToStringConverter<ImageFormat>
    {
        public ImageFormatToStringConverter() : base() { }
    }

    public sealed class ImageFormatEnumExtension : EnumToStringExtension<ImageFormat>
    {
        public ImageFormatEnumExtension() : base() { }
    }
}
