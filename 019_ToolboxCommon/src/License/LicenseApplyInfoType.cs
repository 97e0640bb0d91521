/*
 * License option bits and notification kinds; LicenseNotificationType starts at DoNotShow, which
 * is 0.
 */
namespace ToolboxCommon.License {
    using System;

    /// <summary>
    /// Each member is its own bit and can be combined, so WorkAfterLicenseExpired | SupportedInLite
    /// gives 4 | 8 = 12.
    /// </summary>
    [Flags]
    public enum LicenseApplyInfoFlags {
        None = 0,
        WorkAfterAnonymousTrialExpired = 1,
        WorkAfterSignedTrialExpired = 2,
        WorkAfterLicenseExpired = 4,
        SupportedInLite = 8,
        License16 = 16
    }

    public enum LicenseNotificationType {
        DoNotShow,
        AutoRenewalFailedGracePeriodActive,
        AutoRenewalFailedGracePeriodExpired,
        AutoRenewalOffNotice1d,
        AutoRenewalOffNotice3d,
        AutoRenewalOffNotice14d,
        AutoRenewalOffGracePeriodActive,
        AutoRenewalOffGracePeriodExpired,
        ReferralGraceTrialPeriodExpired
    }
}
