/*
 * Builds a tray icon's popup menu from a caller-chosen list of MenuItems and routes clicks on it
 * back to the caller. The constructor and recreateMenu both pass the list through prepareMenu and
 * hand the result to the base class's createPopupMenu. Each entry's command id is its enum value
 * cast to int, so processMenuClick can cast the id back, log it, raise ItemClicked, and then
 * either raise the matching per-item event or open a link through Utils. Menu layout is fixed by
 * prepareMenu; the list only decides which entries appear.
 */
using System;
using System.Collections.Generic;

namespace ToolboxCommon
{
    public class StandardTrayIcon : TrayIconBase
    {
        /// <summary>
        /// Member order sets the numeric values (ShowAbout is 0, Quit is 10), and those values are
        /// the command ids stored in the menu, so reordering or inserting members changes which id
        /// maps to which action.
        /// </summary>
        public enum MenuItems
        {
            ShowAbout,
            SignIn,
            AccountAndLicense,
            CheckForUpdates,
            ReferAFriend,
            Preferences,
            SupportCenter,
            SendTechnicalData,
            SuggestFeature,
            OtherTools,
            Quit
        }

        /// <summary>
        /// Per-item click events; SupportCenter, SuggestFeature and OtherTools have no event
        /// because processMenuClick handles them itself by opening a link.
        /// </summary>
        public event Action AboutMenuClicked;
        public event Action SignInClicked;
        public event Action AccountAndLicenseClicked;
        public event Action CheckForUpdatesMenuClicked;
        public event Action PeferencesMenuClicked;
        public event Action ReferAFriendClicked;
        public event Action SendTechnicalDataMenuClicked;
        public event Action QuitMenuClicked;
        /// <summary>
        /// Carries the clicked command cast to MenuItems, and is raised before the per-item event.
        /// </summary>
        public event Action<MenuItems> ItemClicked;

        /// <summary>
        /// A null menuItems list gives an empty menu, because prepareMenu returns a fresh
        /// TrayIconMenu without adding anything.
        /// </summary>
        public StandardTrayIcon(string iconUri, string localizedToolName, List<MenuItems> menuItems, bool isVisible = true)
            : base(iconUri, localizedToolName, isVisible)
        {
            createPopupMenu(prepareMenu(menuItems));
        }

        /// <summary>
        /// Rebuilds the whole popup menu from a new list, for example after sign-in state changes
        /// which of SignIn or AccountAndLicense should show.
        /// </summary>
        public void recreateMenu(List<MenuItems> menuItems)
        {
            createPopupMenu(prepareMenu(menuItems));
        }

        private void logTrayMenuAction(string action)
        {
            // Lowercases only the first character, so "ShowAbout" is logged as "showAbout"; enum
            // names are never empty, so the Substring calls have at least one character to work
            // on.
            action = action.Substring(0, 1).ToLower() + action.Substring(1);
            CEP.log(CEP.ACTION_TRAY_MENU, null, new CEPDictionary() { { "Action", action } });
        }

        /// <summary>
        /// Entries always come out in this fixed order whatever the list order, and a duplicated
        /// list entry still adds one item because each check uses Contains.
        /// </summary>
        protected virtual TrayIconMenu prepareMenu(List<MenuItems> menuItems)
        {
            TrayIconMenu menu = new TrayIconMenu();
            if (menuItems == null)
            {
                return menu;
            }
            if (menuItems.Contains(MenuItems.ShowAbout))
            {
                menu.AddMenuItem(StringSubsitution.ReplaceParams(TrayIcon.TrayIconResources.AboutTrayMenuItem, Array.Empty<string>()), (int)MenuItems.ShowAbout);
            }

            // Added whether or not About is listed, so even an empty, non-null list yields a menu
            // holding one separator.
            menu.AddSeparator();

            if (menuItems.Contains(MenuItems.CheckForUpdates))
            {
                menu.AddMenuItem(TrayIcon.TrayIconResources.CheckForUpdatesTrayMenuItem, (int)MenuItems.CheckForUpdates);
            }
            if (menuItems.Contains(MenuItems.ReferAFriend))
            {
                menu.AddMenuItem(TrayIcon.TrayIconResources.ReferAFriendTrayMenuItem, (int)MenuItems.ReferAFriend);
            }
            if (menuItems.Contains(MenuItems.Preferences))
            {
                menu.AddMenuItem(TrayIcon.TrayIconResources.PreferencesTrayMenuItem, (int)MenuItems.Preferences);
            }

            // The Help submenu is created only when at least one of its two entries is requested,
            // so no empty submenu is shown.
            if (menuItems.Contains(MenuItems.SupportCenter) ||
                menuItems.Contains(MenuItems.SendTechnicalData))
            {
                TrayIconMenu subMenu = new TrayIconMenu();
                if (menuItems.Contains(MenuItems.SupportCenter))
                {
                    subMenu.AddMenuItem(TrayIcon.TrayIconResources.SupportCenterTrayMenuItem, (int)MenuItems.SupportCenter);
                }
                if (menuItems.Contains(MenuItems.SendTechnicalData))
                {
                    subMenu.AddMenuItem(TrayIcon.TrayIconResources.SendTechnicalDataTrayMenuItem, (int)MenuItems.SendTechnicalData);
                }
                menu.AddSubmenu(TrayIcon.TrayIconResources.HelpTrayMenuItem, subMenu);
            }
            if (menuItems.Contains(MenuItems.SuggestFeature))
            {
                menu.AddMenuItem(TrayIcon.TrayIconResources.SuggestFeatureTrayMenuItem, (int)MenuItems.SuggestFeature);
            }
            if (menuItems.Contains(MenuItems.OtherTools))
            {
                menu.AddMenuItem(TrayIcon.TrayIconResources.OtherToolsTrayMenuItem, (int)MenuItems.OtherTools);
            }

            // SignIn takes priority: if both SignIn and AccountAndLicense are listed, only SignIn
            // is added, under one separator.
            bool signInMenu = menuItems.Contains(MenuItems.SignIn);
            if (signInMenu || menuItems.Contains(MenuItems.AccountAndLicense))
            {
                menu.AddSeparator();
                if (signInMenu)
                {
                    menu.AddMenuItem(TrayIcon.TrayIconResources.SignInTrayMenuItem, (int)MenuItems.SignIn);
                }
                else
                {
                    menu.AddMenuItem(TrayIcon.TrayIconResources.AccountAndLicenseTrayMenuItem, (int)MenuItems.AccountAndLicense);
                }
            }

            if (menuItems.Contains(MenuItems.Quit))
            {
                menu.AddSeparator();
                // The Quit text comes from Properties.Strings rather than the tray icon resources
                // used by the other entries.
                menu.AddMenuItem(Properties.Strings.quit, (int)MenuItems.Quit);
            }

            return menu;
        }

        /// <summary>
        /// Called with the command id of the clicked entry; ids are the MenuItems values set in
        /// prepareMenu.
        /// </summary>
        protected override void processMenuClick(int command)
        {
            // ItemClicked fires for any command value, including ones that match no MenuItems
            // member, before the IsDefined check below.
            ItemClicked?.Invoke((MenuItems)command);

            // Unknown ids stop here, so they are neither logged nor passed to the switch.
            if (!Enum.IsDefined(typeof(MenuItems), command))
            {
                return;
            }

            Action callback = null;
            MenuItems commandAsEnum = (MenuItems)command;
            // Every defined command is logged, including the link-opening ones that have no event.
            logTrayMenuAction(commandAsEnum.ToString());

            switch (commandAsEnum)
            {
                case MenuItems.ShowAbout:
                    callback = AboutMenuClicked;
                    break;
                case MenuItems.SignIn:
                    callback = SignInClicked;
                    break;
                case MenuItems.AccountAndLicense:
                    callback = AccountAndLicenseClicked;
                    break;
                case MenuItems.CheckForUpdates:
                    callback = CheckForUpdatesMenuClicked;
                    break;
                case MenuItems.ReferAFriend:
                    callback = ReferAFriendClicked;
                    break;
                case MenuItems.Preferences:
                    callback = PeferencesMenuClicked;
                    break;
                // These three cases open links directly and leave callback null, so nothing
                // further is invoked.
                case MenuItems.SupportCenter:
                    Utils.OpenSupportCenterLink();
                    break;
                case MenuItems.SendTechnicalData:
                    callback = SendTechnicalDataMenuClicked;
                    break;
                case MenuItems.SuggestFeature:
                    Utils.OpenSuggestFeatureLink();
                    break;
                case MenuItems.OtherTools:
                    Utils.OpenOtherToolsLink();
                    break;
                case MenuItems.Quit:
                    callback = QuitMenuClicked;
                    break;
            }
            // The chosen event delegate is invoked once; an event with no subscribers is null and
            // is skipped.
            callback?.Invoke();
        }
    }
}
