/*
 * Shows one file of a duplicate set as a list row with its name, its folder and a check box tied
 * to the file's selected flag. Assigning Item copies the flag and path into the dependency
 * properties. Any change to IsChecked writes back to the FileInfo and raises CheckedChanged. The
 * folder text is trimmed to fit its box and recomputed on each size change. A file whose removal
 * failed is drawn red with a warning shown.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ToolboxCommon;

namespace FindDuplicates
{
	public partial class DuplicateItem
	{
		public delegate void CheckedChangedHandler( DuplicateItem sender );

		public static DependencyProperty FileNameProp = DependencyProperty.Register( "FileName", typeof( string ), typeof( DuplicateItem ) );
		public static DependencyProperty DirectoryProp = DependencyProperty.Register( "Directory", typeof( string ), typeof( DuplicateItem ) );
		/// <summary>
		/// Defaults to false, and the callback runs only when the value actually changes, so the
		/// model and the CheckedChanged listeners see real changes only.
		/// </summary>
		public static DependencyProperty IsCheckedProp = DependencyProperty.Register( "IsChecked", typeof( bool? ), typeof( DuplicateItem ), new PropertyMetadata( false, checkedChanged ) );

		public event CheckedChangedHandler CheckedChanged;

		FileInfo _item;

		public DuplicateItem()
		{
			InitializeComponent();
		}

		internal DuplicateItem( FileInfo item ) : this()
		{
			Item = item;
			
			if ( item.removeError )
            {
                foreach ( var tb in getTextBlocks() )
                    tb.Foreground = Brushes.Red;

                warningText.Visibility = Visibility.Visible;
            }
        }

		internal FileInfo Item
		{
			get { return _item; }
			set
			{
				_item = value;
				// If the new flag differs from the current check state, the callback writes the
				// same value back and raises CheckedChanged.
				IsChecked = _item.selected;
				FileName = Path.GetFileName( _item.filenameWin );
				trimDirectory();
			}
		}
		
		private void trimDirectory()
		{
			// Before layout the box is 0 wide, so the full folder is shown; dirBoxSizeChanged
			// trims it once the box has a size.
			if ( dirBox.ActualWidth == 0 )
				Directory = Path.GetDirectoryName( _item.filenameWin );
			else
				Directory = Utils.trimPath( this, _item.filenameWin, dirBox );
		}

		public string FileName
		{
			get { return GetValue( FileNameProp ) as string; }
			set { SetValue( FileNameProp, value ); }
		}

		public string Directory
		{
			get { return GetValue( DirectoryProp ) as string; }
			set { SetValue( DirectoryProp, value ); }
		}

		/// <summary>
		/// A null (indeterminate) state counts as not selected.
		/// </summary>
		static void checkedChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			( (DuplicateItem)d ).processCheckedChanged( (bool?)e.NewValue ?? false );
		}

		private void processCheckedChanged( bool value )
		{
			_item.selected = value;
			if ( CheckedChanged != null )
				CheckedChanged( this );
		}

		public bool? IsChecked
		{
			get { return (bool?)GetValue( IsCheckedProp ); }
			set { SetValue( IsCheckedProp, value ); }
		}

		private void dirBoxSizeChanged( object sender, SizeChangedEventArgs e )
		{
			trimDirectory();
		}

		private void browseClick( object sender, RoutedEventArgs e )
		{
			Utils.ShowFileInExplorer( _item.filenameWin );
		}

		/// <summary>
		/// Reloads the check state from the model after the selection was changed outside this row.
		/// </summary>
		internal void update()
		{
			IsChecked = _item.selected;
		}

		private void previewKeyDown( object sender, KeyEventArgs e )
		{
			if ( e.Key != Key.Space )
				return;

			// Space toggles the box, and null is treated as false, so it becomes checked.
			IsChecked = !IsChecked.GetValueOrDefault();

			if ( !(bool)IsChecked )
				App.MainWnd.getPanel<FilesPanel>( Panels.Files ).lastSelected.IsOpen = false;
		}

        public override ListView getParent()
        {
            return App.MainWnd.ResultPanel.dupsList;
        }
    }
}
