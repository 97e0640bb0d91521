
namespace ToolboxCommon.License
{
    /// <summary>
    /// Defines all possible results for license check.
    /// </summary>
    public enum PDLicenseStatusResult
    {
        /// <summary>
        /// License is valid.
        /// </summary>
        Valid = 1,
        /// <summary>
        /// License is invalid.
        /// </summary>
        Invalid = 2,
        /// <summary>
        /// License is expired.
        /// </summary>
        Expired = 3
    }
}
