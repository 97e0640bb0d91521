/*
 * A selectable entry in a popup list with text, an ItemTypes value and a check mark. A mouse-up,
 * Space or Return raises SelectionSet. When the entry sits directly in a PopupListBox, it then
 * makes itself that box's SelectedPopupItem, which raises PopupItemSelected.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace FindDuplicates
{
	public partial class PopupItem
	{
		public static DependencyProperty TextProp = DependencyProperty.Register( "Text", typeof( string ), typeof( PopupItem ) );
		public static DependencyProperty ItemTypeProp = DependencyProperty.Register( "ItemType", typeof( ItemTypes ), typeof( PopupItem ) );
		public static DependencyProperty IsCheckedProp = DependencyProperty.Register( "IsChecked", typeof( bool ), typeof( PopupItem ) );

		public PopupItem()
		{
			InitializeComponent();
		}

		public string Text
		{
			get { return GetValue( TextProp ) as string; }
			set { SetValue( TextProp, value ); }
		}

		public ItemTypes ItemType
		{
			get { return (ItemTypes)GetValue( ItemTypeProp ); }
			set { SetValue( ItemTypeProp, value ); }
		}

		public bool IsChecked
		{
			get { return (bool)GetValue( IsCheckedProp ); }
			set
			{
				SetValue( IsCheckedProp, value );
				// The mark follows only assignments made through this property; values set by a
				// binding or by SetValue directly bypass the wrapper and leave it as it was.
				// Hidden keeps the mark's layout space.
				checkElement.Visibility = value ? Visibility.Visible : Visibility.Hidden;
			}
		}

		public event EventHandler SelectionSet;

		private void onPreviewMouseUp( object sender, MouseButtonEventArgs e )
		{
			raiseSelectionSet();
		}

		private void onKeyDown( object sender, KeyEventArgs e )
		{
			if ( e.Key == Key.Space || e.Key == Key.Return )
				raiseSelectionSet();
		}

		private void raiseSelectionSet()
		{
			if ( SelectionSet != null )
				SelectionSet( this, EventArgs.Empty );

			// Parent is the logical parent, so an entry nested deeper than a direct child does not
			// update the box.
			if ( Parent is PopupListBox popup )
				popup.SelectedPopupItem = this;
		}
	}
}
