/*
 * Holds the checksum type in the tool's preferences as a WPF dependency property that defaults to
 * SHA256. App.Prefs exposes the single instance that HashAlgorithms reads when it is built.
 */
using System.Windows;
using ToolboxCommon;

namespace VerifyChecksum
{
    [ToolName("VerifyChecksum")]
    public class VerifyChecksumPrefs : ToolPreferences
    {
        public static readonly DependencyProperty ChecksumProp = DependencyProperty.Register(
            nameof(Checksum),
            typeof(ChecksumType),
            typeof(VerifyChecksumPrefs),
            new UIPropertyMetadata(ChecksumType.SHA256));

        public ChecksumType Checksum
        {
            get { return (ChecksumType)GetValue(ChecksumProp); }
            set { SetValue(ChecksumProp, value); }
        }
    }
}
