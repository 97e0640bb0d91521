using System.Windows;
using System.Windows.Forms;

namespace ToolboxCommon
{
    /// <summary>
    /// Represents types of panels.
    /// </summary>
    public enum LicensePanels
    {
        /// <summary>
        /// None is the zero value, so it is what an unset LicensePanels field holds. It means that
        /// no panel has been chosen.
        /// </summary>
        None = 0,

        /// <summary>
        /// Normal panel.
        /// </summary>
        NormalPanel = 1,

        /// <summary>
        /// TryOrBuy panel.
        /// </summary>
        TryOrBuyPanel = 2,

        /// <summary>
        /// SignIn panel.
        /// </summary>
        SignInPanel = 3,

        /// <summary>
        /// Activate panel.
        /// </summary>
        ActivatePanel = 4,

        /// <summary>
        /// Register panel.
        /// </summary>
        RegisterPanel = 5,

        /// <summary>
        /// Expired panel.
        /// </summary>
        ExpiredPanel = 6,

        /// <summary>
        /// TimeToBuy panel.
        /// </summary>
        TimeToBuy = 7,

        /// <summary>
        /// Confirmation of an account panel.
        /// </summary>
        ConfirmAccountPanel = 8,

        /// <summary>
        /// Settings panel.
        /// </summary>
        SettingsPanel = 9,

        /// <summary>
        /// Trial over panel.
        /// </summary>
        TrialOver = 10,

        /// <summary>
        /// Trial over final panel.
        /// </summary>
        TrialOverFinal = 11,

        /// <summary>
        /// ToolManagement panel to activate license.
        /// </summary>
        ToolManagementPanel = 12,

        /// <summary>
        /// ForBidden tool message panel.
        /// </summary>
        ForbiddenTool = 13,

        // Panels of the agent's views.
        ACCOUNT_PANEL = 14,
        AboutPanel = 15,
        DESKTOP_HOME_PANEL = 17,
        Dashboard = 18,
        EnterLicensePanel = 19,
        Errors = 20,
        General = 22,
        InfoPanel = 23,
        IsWasLicense = 24,
        LicenseView = 25,
        Main = 26,
        MyObvitorPanel = 27,
        NO_CONNECTION_PANEL = 28,
        NormalState = 29,
        OtherSettings = 30,
        Preferences = 31,
        ProductKeyPanel = 32,
        RegisterFromReferral = 33,
        SERVICE_UNAVAILABLE_PANEL = 34,
        SignInFromExpiredTrial = 35,
        SignInIntoAccount = 36,
        SignInNeeded = 37,
        SocialServiceAuth = 38,
        SubscriptionsList = 39,
        TOOLS = 40,
        ToolTrialOver = 42,
        ToolboxErrors = 43,
        ToolsManage = 44,
        TrialExpiry = 45,
        TrialIsOverCantBuy = 46,
        UpgradePanel = 48,
        Welcome = 49,
        WhatsNewView = 50,
    }
}
