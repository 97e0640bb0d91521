using System;
using ToolboxCommon;

namespace VerifyChecksum
{
    /// <summary>
    /// Convert <see cref="ChecksumType"/> to <see cref="String"/>
    /// </summary>
    public sealed class ChecksumToStringConverter : EnumToStringConverter<ChecksumType>
    {
    }

    /// <summary>
    /// Provide a list of <see cref="ChecksumType"/> values
    /// </summary>
    public sealed class ChecksumEnumExtension : EnumToStringExtension<ChecksumType>
    {
    }
}
