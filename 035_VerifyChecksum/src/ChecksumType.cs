using System.ComponentModel;

namespace VerifyChecksum
{
    /// <summary>
    /// Checksum types offered by the tool; descriptions are the Strings keys of their names
    /// </summary>
    public enum ChecksumType
    {
        [Description("checksumMD5")] MD5,
        [Description("checksumSHA1")] SHA1,
        [Description("checksumSHA256")] SHA256,
        [Description("checksumSHA512")] SHA512,
        [Description("checksumCRC32")] CRC32
    }
}
