using System;
using System.IO;
using WinForms = System.Windows.Forms;

namespace ToolboxCommon
{
    /// <summary>
    /// Notification-area icon with a popup menu built from a TrayIconMenu. A click shows the menu;
    /// a chosen item's command goes to processMenuClick.
    /// </summary>
    public class TrayIconBase : IDisposable
    {
        protected readonly WinForms.NotifyIcon _notifyIcon;
        private WinForms.ContextMenuStrip _menu;

        public TrayIconBase(string iconUri, string name, bool visible)
        {
            _notifyIcon = new WinForms.NotifyIcon
            {
                Icon = loadIcon(iconUri),
                // The tooltip text of a notify icon is limited to 63 characters.
                Text = name == null || name.Length < 64 ? name : name.Substring(0, 63),
                Visible = visible
            };
            _notifyIcon.MouseClick += (s, e) => showPopupMenuInternal(false, true);
        }

        public bool Visible
        {
            get { return _notifyIcon.Visible; }
            set { _notifyIcon.Visible = value; }
        }

        /// <summary>
        /// Replaces the popup menu. A null menu leaves the icon without one.
        /// </summary>
        protected void createPopupMenu(TrayIconMenu menu)
        {
            _menu?.Dispose();
            _menu = null;
            if (menu != null)
            {
                _menu = new WinForms.ContextMenuStrip();
                fillMenu(_menu.Items, menu);
            }
        }

        private void fillMenu(WinForms.ToolStripItemCollection items, TrayIconMenu menu)
        {
            foreach (var mi in menu.menuItems)
            {
                if (mi.type == TrayIconMenu.MenuItemType.Separator)
                {
                    items.Add(new WinForms.ToolStripSeparator());
                    continue;
                }
                var item = new WinForms.ToolStripMenuItem(mi.name)
                {
                    Checked = (mi.state & MenuItemConsts.MFS_CHECKED) != 0,
                    Enabled = (mi.state & MenuItemConsts.MFS_DISABLED) == 0
                };
                if ((mi.state & MenuItemConsts.MFS_DEFAULT) != 0)
                    item.Font = new System.Drawing.Font(item.Font, System.Drawing.FontStyle.Bold);
                if (mi.type == TrayIconMenu.MenuItemType.Submenu)
                {
                    if (mi.submenu != null)
                        fillMenu(item.DropDownItems, mi.submenu);
                }
                else
                {
                    int command = mi.command;
                    item.Click += (s, e) => processMenuClick(command);
                }
                items.Add(item);
            }
        }

        protected virtual void processMenuClick(int command)
        {
        }

        /// <summary>
        /// Shows the popup menu at usePos, else at the cursor; it opens up-left, or down-right when
        /// downRight is set.
        /// </summary>
        protected virtual void showPopupMenuInternal(bool downRight = false, bool inCursorPos = false, Win32Api.POINT? usePos = null)
        {
            if (_menu == null)
                return;
            var pos = usePos.HasValue ? new System.Drawing.Point(usePos.Value.x, usePos.Value.y) : WinForms.Control.MousePosition;
            _menu.Show(pos, downRight ? WinForms.ToolStripDropDownDirection.BelowRight : WinForms.ToolStripDropDownDirection.AboveLeft);
        }

        public void Dispose()
        {
            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
            _menu?.Dispose();
        }

        /// <summary>
        /// Loads the icon from a pack URI (a resource of the application) or from a file path.
        /// </summary>
        private static System.Drawing.Icon loadIcon(string iconUri)
        {
            if (string.IsNullOrEmpty(iconUri))
                return null;
            try
            {
                if (iconUri.StartsWith("pack:", StringComparison.OrdinalIgnoreCase))
                {
                    using (var stream = System.Windows.Application.GetResourceStream(new Uri(iconUri)).Stream)
                        return new System.Drawing.Icon(stream);
                }
                return new System.Drawing.Icon(iconUri);
            }
            catch (Exception e)
            {
                Logging.LOG("Failed to load tray icon " + iconUri + ": " + e.Message);
                return null;
            }
        }
    }
}
