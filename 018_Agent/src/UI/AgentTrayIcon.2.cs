/*
 * A tray icon that skips the base class's menu building and opens the main window's WPF popup menu
 * instead.
 */
using System.Collections.Generic;
using System.Windows;

using ToolboxCommon;

namespace Agent.UI
{
	public class AgentTrayIcon : StandardTrayIcon
	{

		public AgentTrayIcon(string iconUri, string localizedToolName, bool updatesAvailable, bool isVisible = true) :
			base(iconUri, localizedToolName, null, isVisible)
		{
		}

		protected override TrayIconMenu prepareMenu(List<StandardTrayIcon.MenuItems> menuItems)
		{
			return null; // we don't let Windows Forms create menu, we use WPF one.
		}

		/// <summary>
		/// The position arguments are ignored, and display is handed to the main window.
		/// </summary>
		protected override void showPopupMenuInternal(bool downRight = false, bool inCursorPos = false, Win32Api.POINT? usePos = null)
		{
			App.MainWnd.showPopupMenu();
		}
	}
}
