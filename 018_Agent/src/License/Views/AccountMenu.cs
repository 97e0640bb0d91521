/*
 * Builds the account dropdown: a disabled first item showing the signed-in email, a separator,
 * then items that open the account settings or license management links or sign out. The email
 * header is refreshed each time the menu opens, because the account can change after the menu is
 * built.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Agent.Properties;
using ToolboxCommon;
using ToolboxCommon.License;
using Agent.ToolSupport;

namespace Agent.License.Views
{
    public class AccountMenu : ContextMenu
    {
        /// <summary>
        /// Resolved once from the application resources when the class is first used, so it needs a
        /// running Application.
        /// </summary>
        private static Style _menuItemStyle = Application.Current.FindResource("Agent.ContextMenu.Item") as Style;

        public AccountMenu()
        {
            Style = FindResource("Agent.ContextMenu") as Style;

            addMenuItem(getEmailString()).IsEnabled = false;
            Items.Add(new Separator() { Style = FindResource("Agent.ContextMenu.Separator") as Style });

            addMenuItem(Strings.license_accountSettings, openAccountSettings);
            addMenuItem(Strings.license_manageLicenses, openManageLicenses);
            addMenuItem(Strings.license_SignOut, performSignOut);
        }

        protected override void OnOpened(RoutedEventArgs e)
        {
            base.OnOpened(e);
            // Index 0 is the email item that the constructor adds first.
            var item = Items.Count > 0 ? Items[0] as MenuItem : null;
            if (item != null)
                item.Header = getEmailString();
        }

        private string getEmailString()
        {
            var email = LicenseManager.Account.GetEmail();

            if (string.IsNullOrEmpty(email))
                return Strings.notSignedin;

            // Longer addresses are cut to 32 characters plus an ellipsis, so a 40-character
            // address becomes 35 characters.
            var maxLen = 32;
            if (email.Length <= maxLen)
                return email;

            return email.Substring(0, maxLen) + "...";
        }

        MenuItem addMenuItem(string title, Action clickAction = null)
        {
            var item = new MenuItem() { Style = _menuItemStyle, Header = title };
            Items.Add(item);

            // Items without an action, such as the email header, get no click handler.
            if (clickAction != null)
                item.Click += (s, e) => clickAction();

            return item;
        }

        void openAccountSettings()
        {
            ToolboxCommon.Utils.openLink(LicenseManager.Account.getAccountSettingsUrl());
        }

        void openManageLicenses()
        {
            ToolboxCommon.Utils.openLink(LicenseManager.Account.getManageLicensesUrl());
        }

        void performSignOut()
        {
            CEP.log("SignOutClicked", null, null);
            App.MainWnd.signOut();
        }
    }

    class ActivationInfo
    {
        internal string key, uuid;
    }
}
