/*
 * A tray icon with no menu of its own: prepareMenu yields null.
 */
using System.Collections.Generic;
using Agent.Properties;
using ToolboxCommon;

namespace Agent.UI
{
	public class AgentTrayIcon : StandardTrayIcon
	{
		public AgentTrayIcon(string iconUri, string localizedToolName, bool updatesAvailable, bool isVisible = true)
			: base(iconUri, localizedToolName, null, isVisible: isVisible) {}

		protected override TrayIconMenu prepareMenu(List<MenuItems> menuItems)
		{
			return null;
		}

		/// <summary>
		/// Every popup request goes to the main window's popup menu, whatever position arguments
		/// are passed.
		/// </summary>
		protected override void showPopupMenuInternal(bool downRight = false, bool inCursorPos = false,
		                                              Win32Api.POINT? usePos = null)
		{
			App.MainWnd.showPopupMenu();
		}
	}
}
