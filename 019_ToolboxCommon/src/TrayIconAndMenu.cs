/*
 * Holds the menu model handed to the tray icon base class, a subclassable tray icon whose menu
 * comes from an overridable factory method, and the numeric flags used with menu items.
 * TrayIconMenu is a flat list of items, separators and nested TrayIconMenu submenus, built in
 * display order through its Add methods. TrayIconWithCustomMenu calls getMenuItemsList in its
 * constructor and in recreateMenu and passes the result to createPopupMenu.
 */
using System;
using System.Collections.Generic;

namespace ToolboxCommon
{
    public class TrayIconWithCustomMenu : TrayIconBase
    {
        /// <summary>
        /// getMenuItemsList is virtual and is called from this constructor, so an override runs
        /// before the subclass's own constructor body has set its fields.
        /// </summary>
        public TrayIconWithCustomMenu(string iconUri, string localizedToolName)
            : base(iconUri, localizedToolName, true)
        {
            createPopupMenu(getMenuItemsList());
        }

        /// <summary>
        /// Subclasses call this after their state changes so that getMenuItemsList is consulted
        /// again.
        /// </summary>
        protected void recreateMenu()
        {
            createPopupMenu(getMenuItemsList());
        }

        public virtual TrayIconMenu getMenuItemsList()
        {
            return new TrayIconMenu();
        }
    }

    public class TrayIconMenu
    {
        public enum MenuItemType
        {
            MenuItem,
            Submenu,
            Separator
        };

        /// <summary>
        /// One struct covers all three kinds; type decides which fields matter: command for
        /// MenuItem, submenu for Submenu, and none for Separator.
        /// </summary>
        public struct MenuItem
        {
            public MenuItemType type;
            public string name;
            public Int32 command;
            public UInt32 state;
            public TrayIconMenu submenu;
        }

        /// <summary>
        /// Readonly only fixes the list reference; items can still be added or removed through it.
        /// </summary>
        public readonly List<MenuItem> menuItems;

        public TrayIconMenu()
        {
            menuItems = new List<MenuItem>();
        }

        public void AddMenuItem(string name, Int32 command, UInt32 state = 0)
        {
            MenuItem menuItem = new MenuItem()
            {
                type = MenuItemType.MenuItem,
                name = name,
                command = command,
                state = state
            };
            menuItems.Add(menuItem);
        }

        /// <summary>
        /// The submenu entry leaves command at its default of 0, so clicks are identified only
        /// through the nested menu's own items.
        /// </summary>
        public void AddSubmenu(string name, TrayIconMenu submenu, UInt32 state = 0)
        {
            MenuItem menuItem = new MenuItem()
            {
                type = MenuItemType.Submenu,
                name = name,
                submenu = submenu,
                state = state
            };
            menuItems.Add(menuItem);
        }

        public void AddSeparator()
        {
            MenuItem menuItem = new MenuItem()
            {
                type = MenuItemType.Separator
            };
            menuItems.Add(menuItem);
        }
    };

    /// <summary>
    /// The MFS_ state values are public and UInt32, so callers can pass them as the state argument
    /// of AddMenuItem or AddSubmenu; the remaining flags are internal to this assembly.
    /// </summary>
    public static class MenuItemConsts
    {
        // Menu item mask bits
        internal static readonly UInt32 MIIM_STATE = 0x00000001;
        internal static readonly UInt32 MIIM_ID = 0x00000002;
        internal static readonly UInt32 MIIM_SUBMENU = 0x00000004;
        internal static readonly UInt32 MIIM_STRING = 0x00000040;
        internal static readonly UInt32 MIIM_FTYPE = 0x00000100;
        // Menu item types
        internal static readonly UInt32 MFT_SEPARATOR = 0x00000800;
        internal static readonly UInt32 TPM_LEFTALIGN = 0x0000;
        internal static readonly UInt32 TPM_RIGHTALIGN = 0x0008;
        internal static readonly UInt32 TPM_BOTTOMALIGN = 0x0020;
        internal static readonly UInt32 TPM_TOPALIGN = 0x0000;
        internal static readonly UInt32 TPM_RETURNCMD = 0x0100;
        internal static readonly UInt32 TPM_RIGHTBUTTON = 0x0002;
        // Menu item states
        public static readonly UInt32 MFS_CHECKED = 0x00000008;
        public static readonly UInt32 MFS_DISABLED = 0x00000003;
        public static readonly UInt32 MFS_DEFAULT = 0x00001000;
    };
}
