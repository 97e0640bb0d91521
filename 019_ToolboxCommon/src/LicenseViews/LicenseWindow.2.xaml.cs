using ToolboxCommon.Logging;
using System.Windows;
using System.Windows.Forms;

namespace ToolboxCommon.LicenseViews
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
    }
}
