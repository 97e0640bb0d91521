/*
 * Results are numbered from 1, so Trial is 1 and UndefinedButExistent is 5.
 */
namespace ToolboxCommon.License {
    public enum PDLicenseResult {
        Trial = 1,
        Perpetual,
        Subscription,
        None,
        UndefinedButExistent
    };
}
