/*
 * Forms the base class for license-related view panels, with each subclass naming its panel type.
 * panelSwitching and panelSwitched bracket a switch, and they toggle a flag shared by every panel.
 * showAppropriateBanner picks at most one banner per panel and tracks it in _banner. removeBanner
 * detaches it from the enclosing GeneralPanel's main view. Subclasses choose which banners they
 * allow by overriding isBannerSupported.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using ToolboxCommon;

namespace Agent.Views
{
    public abstract class ViewPanel : UserControl
    {
        public abstract LicensePanels PanelType { get; }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
                        
        /// <summary>
        /// isPanelSwitching is static, so it is one flag for all panels. It stays true from any
        /// panel's panelSwitching call until some panel's panelSwitched call.
        /// </summary>
        internal virtual void panelSwitching() 
        {
            isPanelSwitching = true;            
        }
            
        internal virtual void panelSwitched()
        {
            isPanelSwitching = false;
            ScrollbarList.Set(this);
        }

        internal static bool isPanelSwitching { get; private set; }

        /// <summary>
        /// Banners are tried in priority order: trial, then bonus, then referral invite. The first
        /// one created stops the search, so a panel shows at most one.
        /// </summary>
        internal virtual void showAppropriateBanner()
        {
            destroyAllBanners();
            if (checkAndCreateTrialPanel()) return;
            if (checkAndCreateBonusPanel()) return;
            if (checkAndCreateReferInvitePanel()) return;
        }

        /// <summary>
        /// Returns true only if the banner type is supported and TrialBanner.create returns a
        /// non-null banner. Any previous banner is removed before it is replaced.
        /// </summary>
        protected virtual bool checkAndCreateTrialPanel()
        {
            if (!isBannerSupported(Banner.BannerTypes.Trial)) return false;
            removeBanner(_banner);
            _banner = License.Views.TrialBanner.create(this);
            return _banner != null;
        }

        protected virtual bool checkAndCreateBonusPanel()
        {
            if (!isBannerSupported(Banner.BannerTypes.Bonus)) return false;
            removeBanner(_banner);
            _banner = License.Views.BonusBanner.create(this);
            return _banner != null;
        }

        /// <summary>
        /// Error panels (no connection, service unavailable) ask the license whether a referral
        /// banner may show there. The date check is skipped when the subclass disables it or when
        /// automated testing is active. The create call receives the inverse of the subclass's date
        /// setting.
        /// </summary>
        protected virtual bool checkAndCreateReferInvitePanel()
        {
            if (!isBannerSupported(Banner.BannerTypes.ReferralInvite)) return false;
            var showOnErrorPanel = PanelType == LicensePanels.NO_CONNECTION_PANEL ||
                                   PanelType == LicensePanels.SERVICE_UNAVAILABLE_PANEL;
            var checkDate = isIfReferralDateNeedsToBeChecked;
            if (!ToolboxCommon.License.LicenseManager.License.CanReferralBannerShow(showOnErrorPanel, 
                                            checkDate && !App.isAutoTestActivated)) 
                                        return false;
            _banner = License.Views.ReferralInviteBanner.create(this,!checkDate);
            return true;
        }

        protected virtual bool isIfReferralDateNeedsToBeChecked => true;

        /// <summary>
        /// The base panel supports no banner types, so showAppropriateBanner shows nothing unless a
        /// subclass overrides this.
        /// </summary>
        internal virtual bool isBannerSupported(Banner.BannerTypes type) 
        {
            return false;
        }

        internal void updateBanners()
        {
            if (_banner != null) _banner.updateInfo();
        }

        /// <summary>
        /// Follows Content Grid, then its GeneralPanel parent, then _mainView.Content as a Panel,
        /// and removes the banner from that panel's children. If any link in that chain is missing,
        /// nothing is removed. UpdateLayout forces layout to run again at once.
        /// </summary>
        internal void removeBanner(Banner banner)
        {
            var gridPanel = Content as Grid;
            if (gridPanel.Parent != null)
            {
                var panel = gridPanel.Parent as GeneralPanel;
                if (panel != null)
                {
                    var mainView = panel._mainView;
                    if (mainView !=null)
                    {
                        var content = mainView.Content as Panel;
                        if (content != null)
                        {
                            content.Children.Remove(banner);
                            content.UpdateLayout();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clearing _banner makes Banner return null and makes updateBanners a no-op until a new
        /// banner is created.
        /// </summary>
        internal void destroyAllBanners()
        {
            if (_banner != null)
            {
                removeBanner(_banner);
                _banner = null;
            }
        }

        internal Banner Banner
        {
            get
            {
                return _banner;
            }
        }

        private Banner _banner;
    }
}
