/*
 * A user control that shows one FileItemInfo taken from its DataContext as an icon, a name, a size
 * and a tooltip. A search-button click or a double-click opens the item. Directories are opened
 * through the shell, and files through Utils.showFileInExplorer. A false result or any exception
 * shows an error box and then asks the encrypt panel to remove files that no longer exist.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;

using ToolboxCommon;
using ToolboxCommon.Controls;

namespace EncryptFiles
{
   #region class FileViewer

   public partial class FileViewer : UserControl
   {
      #region Methods

      public FileViewer() : base()
      {
         InitializeComponent();
      }

      /// Click
      private void onSearchBtnClick( object sender, RoutedEventArgs e )
      {
         showItemInExplorer();
      }

      private void showItemInExplorer()
      {
         // Nothing to open when the DataContext was not a FileItemInfo.
         if( _fileItem == null )
            return;

         try
         {
            if( _fileItem.IsDirectory )
            {
               // UseShellExecute makes the shell open the folder path rather than try to run it as
               // a program.
               var psi = new ProcessStartInfo
               {
                  FileName = _fileItem.FullPath,
                  UseShellExecute = true
               };
               
               Process process  = new Process
               {
                  StartInfo = psi
               };
               
               process.Start();
            }
            else if( !Utils.showFileInExplorer( _fileItem.FullPath ) )
            {
               // Reached when showFileInExplorer returns false; exceptions from either branch take
               // the same path through the catch.
               processShowFileError();
            }
         }
         catch
         {
            processShowFileError();
         }
      }

      private void processShowFileError()
      {
         // The list cleanup runs only after the modal box is closed, and is skipped if MainPanel
         // has no EncryptPanel.
         MsgBox.showModal( Properties.Strings.errFileNotFound, Properties.Strings.toolName,
                           MsgBoxButton.OK, MsgBoxImage.Error, "" );

         // Update FileList
         App.MainWnd.MainPanel.EncryptPanel?.removeNonExistentFiles();
      }

      private void applyFileItem( FileItemInfo item )
      {
         _fileItem = item;

        // Clearing every field keeps stale data off screen when the context is removed or has
        // another type.
        if (item == null)
        {
          _icon.Source = null;
          ToolTip = _nameTxt.Text = _sizeTxt.Text = "";
          return;
        }

        // The icon comes from the shared App.IconsCache, keyed by full path.
        _icon.Source = App.IconsCache[item.FullPath];
        _nameTxt.Text = item.FileName;
        _sizeTxt.Text = item.FileSizeString;
        ToolTip = item.FileName;
      }

      private void onMouseDblClick( object sender, MouseButtonEventArgs e )
      {
         showItemInExplorer();
      }
      #endregion

      /// <summary>
      /// Because of the as-cast, any DataContext that is not a FileItemInfo is handled like null.
      /// </summary>
      private void onDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
        applyFileItem( e.NewValue as FileItemInfo);
      }

      #region Fields

      /// <summary>
      /// The item last applied from the DataContext, read by showItemInExplorer.
      /// </summary>
      private FileItemInfo _fileItem;
      #endregion
   }

   #endregion
}
