/*
 * Shows one file or folder entry as a list row with its icon from the shared cache, its short
 * name, its formatted size (zero bytes shown as such) and its full path as a tooltip. The location
 * button opens a folder through the shell and shows a file in Explorer.
 */
using CleanDriveCommon;
using System.Windows;
using System.Windows.Controls;
using ToolboxCommon;
using System.Diagnostics; 
using System.IO;
using ToolboxCommon.Properties;

namespace CleanDrive
{
	public partial class FileViewer : ColorizedListViewItem
	{
		FileDetails _file;

		public FileViewer(FileDetails file)
		{
			InitializeComponent();
			_file = file;
			fileIcon.Source = App.IconsCache[file.Name];
			// If FileInfo rejects the path, the name is taken from the string with
			// Path.GetFileName.
			try
			{
				var finfo = new FileInfo(file.Name);
				txtFileName.Text = finfo.Name;
			}
			catch
			{
				txtFileName.Text = Path.GetFileName(file.Name);
			}
			txtSize.Text = UICleanLogic.getTextForFileSize(file.Size, true);

			txtFileName.ToolTip = file.Name;
			btnLocation.ToolTip = Strings.showItemExplorer;
		}


		private void onBtnLocationClick(object sender, RoutedEventArgs e)
		{
			// An item no longer on disk is ignored.
			FileAttributes attr;
			try
			{
				attr = File.GetAttributes(_file.Name);
			}
			catch (IOException)
			{
				return;
			}
			// A folder is passed straight to the shell with UseShellExecute, which opens it; a
			// file is handed to showFileInExplorer.
			if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
			{
				var proc = new Process();
				proc.StartInfo = new ProcessStartInfo()
				{
					FileName = _file.Name,
					UseShellExecute = true,
				};
				proc.Start();
			}
			else
			{
				Utils.showFileInExplorer(_file.Name);
			}
		}
	}
}
