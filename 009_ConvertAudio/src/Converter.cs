/*
 * Lets XAML show AudioOutputContainer values as text, as a converter and as a markup extension.
 */
using ConvertCommon;
using ToolboxCommon;

namespace ConvertAudio
{
    public sealed class ContainerToStringConverter : EnumToStringConverter<AudioOutputContainer>
    {
    }

    public sealed class ContainerEnumExtension : EnumToStringExtension<AudioOutputContainer>
    {
    }

}
