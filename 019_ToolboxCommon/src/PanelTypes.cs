/*
 * Where a referral was shown from (0 to 6), and panel identifiers with range bounds.
 */
namespace ToolboxCommon {
    using System;


    public enum ReferralShownFrom {
        MainScreen = 0,
        TrialExpiredScreen,
        LicenseExpiredScreen,
        Menu,
        Notification,
        TrialBanner,
        UriSchema
    }

    public enum PanelTypes {
        Undefined = -1,
        /// <summary>
        /// MIN and Drop share 0, so MIN up to MAX-1 covers Drop to Preferences. MAX (4) is the
        /// panel count.
        /// </summary>
        MIN = 0,
        Drop = 0,
        Progress,
        About,
        Preferences,

        MAX,
    }
}
