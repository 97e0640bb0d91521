/*
 * Reacts to license events for the agent UI. Renew errors, banner loads and the about window are
 * handed to the views and the main window. An expired license deactivates the tools and moves to
 * the license panel, and the consent page is opened on the UI dispatcher.
 */
using ToolboxCommon.License;


using Agent.ToolSupport;
using Agent.Properties;
using ToolboxCommon;
using Agent.License.Views;
using Agent.Views;

namespace Agent.License
{
    public class GeneralLicenseApplyInfo : LicenseApplyInfo
    {
        public override void showLicenseRenewError(Result renewError)
        {
            ViewsManager.showRenewError(renewError);
        }

        public override void processLicenseExpired()
        {
            ToolsCenter.deactivateAllTools();
            ToolSupportCenter.onLicenseExpired();
            // The panel switch and banner refresh run only when the license view is not already
            // showing, so repeated expiry calls leave the current view alone.
            if (ViewsManager.CurrentPanelType != LicensePanels.LicenseView)
            {
                ViewsManager.switchPanel(LicensePanels.LicenseView, false);
                ViewsManager.showAppropriateBanner();
            }
        }

        public override void showGDPR(string url, string consentId)
        {
            // No consent page is shown for an empty URL or for a license tied to a PD virtual
            // machine; consentId is not used here.
            if (string.IsNullOrEmpty(url) || LicenseManager.License.IsLicenseForPDVirtualMachine())
                return;

            Utils.execInDispatcher(() =>
            {
                GDPRPage.show(url);
            });            
        }

        public override void loadAppropriateBanner()
        {
            ViewsManager.showAppropriateBanner();
        }

        public override void showAboutWindow()
        {
            App.MainWnd?.showAbout(true);
        }
    };
}
