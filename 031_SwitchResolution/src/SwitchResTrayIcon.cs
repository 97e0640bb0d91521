/*
 * Rebuilds the tray menu each time it opens: SwitchResLogic's items, then About, a separator and
 * Quit. A click on About opens the application's about window, and every other command goes to
 * SwitchResLogic.
 */
using ToolboxCommon;
using ToolboxCommon.TrayIcon;

namespace SwitchResolution
{
    /// <summary>
    /// The tray icon: its menu is SwitchResLogic's list of displays and modes, read again each time
    /// it opens, then About and Quit.
    /// </summary>
    internal class SwitchResTrayIcon : TrayIconWithCustomMenu
    {
        /// <summary>
        /// processMenuClick tests this id before anything else, so a SwitchResLogic item with id 1
        /// would open About instead.
        /// </summary>
        internal const int ABOUT_ID = 1;

        public SwitchResTrayIcon() : base("pack://application:,,,/SwitchResolution;component/Images/appIcon.ico", Properties.Strings.toolName)
        {
        }

        public override TrayIconMenu getMenuItemsList()
        {
            var menu = SwitchResLogic.getMenuItemsList();
            menu.AddMenuItem(StringSubsitution.ReplaceParams(TrayIconResources.AboutTrayMenuItem), ABOUT_ID);
            menu.AddSeparator();
            menu.AddMenuItem(ToolboxCommon.Properties.Strings.quit, SwitchResLogic.QUIT_ID);
            return menu;
        }

        internal void showMenu()
        {
            // Opens the menu at the cursor position; App.handleArgs uses this for a start without
            // other arguments.
            showPopupMenuInternal(false, true);
        }

        protected override void showPopupMenuInternal(bool downRight = false, bool inCursorPos = false, Win32Api.POINT? usePos = null)
        {
            // The menu is recreated before every showing, so it lists the displays and modes as
            // they are at that moment.
            recreateMenu();
            base.showPopupMenuInternal(downRight, inCursorPos, usePos);
        }

        protected override void processMenuClick(int command)
        {
            if (command == ABOUT_ID)
                ((App)App.Current).showAbout();
            else
                SwitchResLogic.processMenuClick(command);
        }
    }
}
