/*
 * Tray context menu that is rebuilt from scratch on construction and on each update call. Some
 * items always appear: about, preferences, a help submenu, feature suggestion and quit. The
 * updates check, referral and account items appear only in certain license states. Every item is
 * made through addMenuItem with a shared style and an optional click callback. When the menu
 * opens, it hides some overlays and disables about, preferences and license items for others. When
 * it closes, the main window takes focus back if it is shown. Quit first waits, for a bounded
 * time, for a report to be sent.
 */
using System;
using System.Threading;

using System.Windows;
using System.Windows.Controls;

using ToolboxCommon;
using ToolboxCommon.License;
using ToolboxCommon.Properties;
using ToolboxCommon.TrayIcon;

using Agent.Overlays;
using Agent.Views;

namespace Agent
{
    public class AgentContextMenu : ContextMenu
    {
        /// <summary>
        /// These styles are looked up once, when the type is first used, so the application and its
        /// resources must already be loaded by then.
        /// </summary>
        private static Style _menuStyle = Application.Current.FindResource("Agent.ContextMenu") as Style;
        private static Style _menuItemStyle = Application.Current.FindResource("Agent.ContextMenu.Item") as Style;
        private static Style _menuSeparator = Application.Current.FindResource("Agent.ContextMenu.Separator") as Style;

        /// <summary>
        /// These items are kept as fields so OnOpened can enable or disable them.
        /// </summary>
        private MenuItem        _aboutItem;
        private MenuItem        _prefsItem;
        private MenuItem        _licItem;

        public AgentContextMenu()
        {
            Style = _menuStyle;
            updateItems();
        }
        internal void           update()
        {
            updateItems();
        }
        internal void           enableMenuItem(StandardTrayIcon.MenuItems id, bool enable)
        {

        }
        private void            updateItems()
        {
            // Clearing first makes update a full rebuild instead of an append.
            Items.Clear();
            _aboutItem = addMenuItem(TrayIconResources.AboutTrayMenuItem, 
                                                        onAboutClicked);
            Items.Add(new Separator() { Style = _menuSeparator});

            if (!UpdaterLogic.IsUpdatesForbidden)
            {
                addMenuItem(TrayIconResources.CheckForUpdatesTrayMenuItem, 
                                onCheckForUpdatesClicked);
            }

            // The referral item appears only while the program is active and the trial is not
            // anonymous.
            if (LicenseManager.License.IsReferralProgramActive(false, false) &&
                                                (!LicenseManager.License.IsTrialAnonymous()))
            {
                addMenuItem(TrayIconResources.ReferAFriendTrayMenuItem, 
                                onShareReferralClicked);
            }
            _prefsItem = addMenuItem(TrayIconResources.PreferencesTrayMenuItem, 
                                                        onPrefsClicked);
            // Help has no click action of its own; its two children go into its Items as a
            // submenu.
            MenuItem help = addMenuItem(TrayIconResources.HelpTrayMenuItem, null);
            addMenuItem(help.Items, TrayIconResources.SupportCenterTrayMenuItem, 
                                onSupportCenterClicked);
            addMenuItem(help.Items, TrayIconResources.SendTechnicalDataTrayMenuItem, 
                                onSendReportClicked);
            addMenuItem(TrayIconResources.SuggestFeatureTrayMenuItem, 
                                onSuggestFeatuteClicked);
            // When IsLicenseForPDVirtualMachine is true, the whole account section, including its
            // separator, is left out.
            if (!LicenseManager.License.IsLicenseForPDVirtualMachine())
            {
                Items.Add(new Separator() { Style = _menuSeparator });
                // Signed-in or business users get the account item, which is kept in _licItem.
                // Others get a sign-in item with the same handler, and that item is not tracked,
                // so OnOpened never disables it.
                if (LicenseManager.Account.IsSignedIn() || LicenseManager.License.isBusiness())
                {
                    _licItem = addMenuItem(TrayIconResources.AccountAndLicenseTrayMenuItem, 
                                                        onAccountLicenseClicked);
                }
                else
                {
                    addMenuItem(TrayIconResources.SignInTrayMenuItem,
                                    onAccountLicenseClicked);
                }
            }
            Items.Add(new Separator() { Style = _menuSeparator });
            addMenuItem(Strings.quit, onQuitClicked);
        }
        private void            onQuitClicked()
        {
            CEP.log("QuitClicked");
            // Blocks the caller until the sendCEP callback sets the event or 60,000 ms pass; the
            // app then quits in either case.
            AutoResetEvent      evn = new AutoResetEvent(false);
            CEPGrab.sendCEP(true, 
                                   () => 
                                   { 
                                       evn.Set();
                                   });
            evn.WaitOne(60 * 1000);
            App.MainWnd.quit();
        }
        private void            onAccountLicenseClicked()
        {
            App.MainWnd.showAccountLicensesPanel();
            App.MainWnd.showPanel(true);
            Overlay.hide(false);
        }
        private void            onSuggestFeatuteClicked()
        {
            Utils.OpenSuggestFeatureLink();
        }
        private void            onSendReportClicked()
        {
            App.MainWnd.sendTechnicalData();
        }
        private void            onSupportCenterClicked()
        {
            Utils.OpenSupportCenterLink();
        }
        private void            onPrefsClicked()
        {
            App.MainWnd.showPrerencesPanel();
            showMainWindow();
        }
        private void            onShareReferralClicked()
        {
            App.MainWnd.showShareReferralWindow();
            showMainWindow();
        }
        private void            onCheckForUpdatesClicked()
        {
            CEP.log("CheckForUpdatesClicked");
            UpdaterCheck.checkForUpdates(false);
        }
        private void            onAboutClicked()
        {
            App.MainWnd.showAbout(false);
            showMainWindow();
        }
        /// <summary>
        /// Shared last step of several handlers: show the main window, then hide the current
        /// overlay.
        /// </summary>
        private void            showMainWindow()
        {
            App.MainWnd.showPanel(true);
            Overlay.hide(false);
        }
        protected override void OnOpened(RoutedEventArgs e)
        {
            base.OnOpened(e);

            // Items are disabled while the WhatsNew license view is current or a tutorial or
            // presentation overlay is showing. WhatsNew and highlight overlays are hidden instead,
            // so the items stay usable.
            bool            isOverlayDisabled = ViewsManager.CurrentPanelType == LicensePanels.WhatsNewView;
            if (Overlay.CurrentBanner != null)
            {
                switch (Overlay.CurrentBanner.OverlayType)
                {
                    case OverlayPanels.WhatsNewView:
                    case OverlayPanels.HightlightButtonView:
                        Overlay.hide(true);
                        break;
                    case OverlayPanels.TutorialView: 
                    case OverlayPanels.PresentationView:
                        isOverlayDisabled = true;
                        break;
                    default:
                        break;
                }
            }
            _aboutItem.IsEnabled = !isOverlayDisabled;
            _prefsItem.IsEnabled = !isOverlayDisabled;
            // _licItem is null when the menu was built with the sign-in item instead.
            if (_licItem != null)
            {
                _licItem.IsEnabled = !isOverlayDisabled;
            }
        }
        protected override void OnClosed(RoutedEventArgs e)
        {
            base.OnClosed(e);
            MainWindow          mw = App.MainWnd;
            // Focus goes back to the main window only if it is currently shown.
            if (mw != null && mw.IsShown)
            {
                mw.bringBackToFocus(false);
            }
        }
        private MenuItem        addMenuItem(string title, Action onClick = null)
        {
            return addMenuItem(Items, title, onClick);
        }
        private MenuItem        addMenuItem(ItemCollection items, string title, Action onClick = null)
        {
            // The header text is passed through StringSubsitution.ReplaceParams before display.
            MenuItem        menuItem = new MenuItem() { Style = _menuItemStyle,
                                                Header = StringSubsitution.ReplaceParams(title)};
            // Items without a callback, such as the help parent, get no Click handler.
            if (onClick != null)
            {
                menuItem.Click += (s, e) =>
                                    {
                                        onClick();
                                    };
            }
            items.Add(menuItem);
            return menuItem;
        }
    }
}
