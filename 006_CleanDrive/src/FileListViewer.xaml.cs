/*
 * Lists the folders and files one cleaner found as FileViewer rows, largest first, under a title
 * taken from the localized name of the cleaning category. addFileViews stores the cleaner, sets
 * the title, then fills the list. The sorted list is kept in a static cache keyed by category and
 * shared by all viewers, and it is reused until clearCache empties it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using to = ToolboxCommon.Utils;
using ToolboxCommon.Properties;
using CleanDriveCommon;

namespace CleanDrive
{
	public partial class FileListViewer : UserControl
	{
		CleanerBase _cleaner;

		/// <summary>
		/// A cached list is returned as it stands, so a category's rows do not follow a later
		/// calculation until clearCache is called.
		/// </summary>
		private static Dictionary<CleanItemsType, List<FileDetails>> _filesCache = new Dictionary<CleanItemsType, List<FileDetails>>();
		internal static void clearCache()
        {
			_filesCache.Clear();
        }

		public FileListViewer()
		{
			InitializeComponent();
		}

		public void addFileViews(CleanerBase cleaner)
		{
			_cleaner = cleaner;
			setCleanTypeTitle(cleaner.ItemType);
			setDirectoriesAndFiles();
		}

		private void setCleanTypeTitle(CleanItemsType cleanItemsType)
		{
			var map = to.getEnumStringsFromAssembly<CleanItemsType>(typeof(CleanItemsType).Assembly);
			txtTitle.Text = map[cleanItemsType];
			filesList.ItemsSource = null;
		}

		/// <summary>
		/// Null means the category has not been built yet, which setDirectoriesAndFiles takes as
		/// the signal to build it.
		/// </summary>
		internal static List<FileDetails> getCachedFiles(CleanItemsType type)
        {
			if (_filesCache.TryGetValue(type, out var found))
            {
				return found;
            }
			return null;
        }

		private void setDirectoriesAndFiles()
		{


			filesList.Items.Clear();
			var files = getCachedFiles(_cleaner.ItemType);
			if (files == null)
			{
				files = new List<FileDetails>();

				var dirs = _cleaner.Directories;	//can be NULL
				// A copy, so removing matched files below leaves the cleaner's own list untouched.
				var filesAll = new List<FileDetails>(_cleaner.Files);

				if (dirs != null)
				{
					foreach (var dir in dirs)
					{
						// The parent path must use the same lower case as NameLowCase to match.
						// With folder c:\temp, a parent of c:\temp\a matches through the separator
						// test, while c:\temp2 does not.
						var parentName = dir.NameLowCase;
						var size = 0L;
						for (var i = 0; i < filesAll.Count; )
						{
							// A file is counted under the first directory that holds it, at any
							// depth, and is then removed, so it is never counted twice.
							if (filesAll[i].Parent != null && (filesAll[i].Parent == parentName || filesAll[i].Parent.StartsWith(parentName + System.IO.Path.DirectorySeparatorChar)))
							{
								size += filesAll[i].Size;
								filesAll.RemoveAt(i);
							}
							else
							{
								++i;
							}
						}
						// The folder's Size is overwritten with the sum of its matched files.
						// Files that match no folder are listed on their own.
						dir.Size = size;
						files.Add(dir);
					}
				}
				files.AddRange(filesAll);


				// OrderByDescending is stable, so entries of equal size keep folders before loose
				// files.
				files = new List<FileDetails>(files.OrderByDescending(x => x.Size));
				_filesCache[_cleaner.ItemType] = files;
			}


			foreach (var f in files)
			{
				filesList.Items.Add(new FileViewer(f));
			}
		}

		private void onLoaded(object sender, RoutedEventArgs e)
		{
			// Lets the main window grow or shrink to fit the list height once it is shown.
			App.MainWnd.SizeToContent = SizeToContent.Height;
		}
	}
}
