/*
 * Builds a popup with two PopupItem buttons, edit and remove, and passes the clicked one's
 * ActionTypes value on to listeners after the popup closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Agent.Properties;

namespace Agent
{
	public class PopupMenuItem
	{
		public ActionTypes ActionType { get; set; }

		public string ActionName { get; set; }
	}

	/// <summary>
	/// AgentPopupMenu.xaml の相互作用ロジック
	/// </summary>
	public partial class AgentPopupMenu : System.Windows.Controls.Primitives.Popup
	{
		/// <summary>
		/// Raised after the popup has closed, carrying the action of the item that was clicked.
		/// </summary>
		public event Action<ActionTypes> MenuItemClicked;

		public AgentPopupMenu()
		{
			InitializeComponent();

			// Each item gets its label, its action and the shared click handler before it is added
			// to spMenuItems, so insertion order is display order: edit above remove.
			PopupItem item = new PopupItem();
			item.ItemName = Strings.prefsEditShortcut;
			item.ActionType = ActionTypes.Edit;
			item.ItemClicked += PopupItem_ItemClicked;
			spMenuItems.Children.Add(item);

			item = new PopupItem();
			item.ItemName = Strings.menuItem_Remove;
			item.ActionType = ActionTypes.Remove;
			item.ItemClicked += PopupItem_ItemClicked;
			spMenuItems.Children.Add(item);
		}

		private void PopupItem_ItemClicked(ActionTypes actionType)
		{
			// close the popup
			this.IsOpen = false;

			// Fire event to notify parent of action.
			if (MenuItemClicked != null)
				this.MenuItemClicked(actionType);
		}
	}
}
