/*
 * A user control that lists FileItemInfo entries through the _filesList control and shows a
 * bindable Title. The Files property reads and writes the list's ItemsSource directly, so
 * assigning a collection is what fills the view. The back button asks the main window's encrypt
 * panel, if present, to hide this panel.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using ToolboxCommon;

using ToolboxCommon.Controls;

namespace EncryptFiles
{
   #region class FileListPanel

   public partial class FileListPanel : UserControl
   {
      #region Properties

      /// <summary>
      /// Registered under the name "Title"; the Title property below stores and reads its value
      /// through this field.
      /// </summary>
      public static DependencyProperty TitleProp
         = DependencyProperty.Register( "Title", typeof( string ), typeof( FileListPanel ) );

      public string Title
      {
         get  { return GetValue( TitleProp ) as string; }
         set  { SetValue( TitleProp, value ); }
      }

      internal ObservableCollection<FileItemInfo> Files
      {
         // Yields null when ItemsSource is unset or holds another collection type, because of the
         // as-cast.
         get   { return _filesList.ItemsSource as ObservableCollection<FileItemInfo>; }
         set   { _filesList.ItemsSource = value; }
      }

      #endregion


      #region Methods

      public FileListPanel() : base()
      {
         InitializeComponent();
      }

      private void onBackBtnClick( object sender, RoutedEventArgs e )
      {
        App.MainWnd.MainPanel.EncryptPanel?.showFilesPanel( false );
      }

      /// <summary>
      /// Callers must ensure Files is set and holds at least one item, since Files[0] is read
      /// without a check.
      /// </summary>
      internal void updateView()
      {
         // Need to update scrollview after processing Drop
         _filesList.ScrollIntoView( Files[0] );
      }

      #endregion
   } 

   #endregion 

}
