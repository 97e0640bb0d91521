/*
 * A button that holds a label and an ActionTypes value as dependency properties, so XAML can bind
 * them. Clicking it raises ItemClicked with the stored action.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Agent
{
	public partial class PopupItem : Button
	{
		public string ItemName
		{
			get { return (string)GetValue(ItemNameProp); }
			set { SetValue(ItemNameProp, value); }
		}

		public static DependencyProperty ItemNameProp = DependencyProperty.Register("ItemName", typeof(string), typeof(PopupItem), new PropertyMetadata(null));

		public ActionTypes ActionType
		{
			get { return (ActionTypes)GetValue(ActionTypeProp); }
			set { SetValue(ActionTypeProp, value); }
		}

		/// <summary>
		/// An item whose action is never set reports the enum's default value.
		/// </summary>
		public static DependencyProperty ActionTypeProp = DependencyProperty.Register("ActionType", typeof(ActionTypes), typeof(PopupItem), new PropertyMetadata(default(ActionTypes)));

		public PopupItem()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Does nothing when no handler is subscribed to ItemClicked.
		/// </summary>
		private void _popupItem_Click(object sender, RoutedEventArgs e)
		{
			if (ItemClicked != null)
				this.ItemClicked(this.ActionType);
		}

		public event Action <ActionTypes> ItemClicked;
	}
}
