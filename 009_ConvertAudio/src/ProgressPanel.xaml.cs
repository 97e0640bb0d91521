/*
 * Holds two stacks of conversion rows: running ones in spConvertingVideoItems and finished ones in
 * spPastConversions. TotalProgress averages the running conversions into one fraction for the
 * whole panel. AddToCompletedConversion puts a row at the top of the past list and reveals its
 * file menus. ClearAllAction removes the past rows from the screen, from App.Prefs.PastConversions
 * and from a ConversionsManager, then raises OnClickAllClicked.
 */
using ConvertCommon;
using System.Windows;
using System.Windows.Controls;
using ToolboxCommon;
using ToolboxCommon.Properties;

namespace ConvertAudio
{
	public partial class ProgressPanel : UserControl
	{
		public event System.Action OnClickAllClicked;

		public ProgressPanel(bool load)
		{
			InitializeComponent();
			if (load)
			{
				pastConversionsHeader.Visibility = Visibility.Visible;
			}
		}

		public double TotalProgress()
		{
			int totalPercent = 0;
			int itemsConverting = 0;
			// Each child must be a SingleConvertProgressItem or a MultiConvertProgressItem, since
			// any other element fails the cast below. A multi row counts each of its running
			// conversions separately.
			foreach (UIElement item in spConvertingVideoItems.Children)
			{
				if (item is SingleConvertProgressItem)
				{
					SingleConvertProgressItem ci = (SingleConvertProgressItem)item;
					if (ci.IsRunning())
					{
						totalPercent += ci.Percent;
						itemsConverting++;
					}
				}
				else
				{
					MultiConvertProgressItem ci = (MultiConvertProgressItem)item;
					foreach (ConvertEngine cv in ci.MultiConversionsInfo.conversions)
					{
						if (cv.IsRunning)
						{
							totalPercent += cv.Percent;
							++itemsConverting;
						}
					}
				}
			}
			// Integer division truncates before scaling. For example, running rows at 30 and 45
			// give 75 / 2 = 37, which is returned as 0.37. With nothing running the result is 0.
			return itemsConverting == 0 ? 0.0d : totalPercent / (itemsConverting) / 100.0d;
		}

		public void AddToCompletedConversion(SingleConvertProgressItem sdi)
		{
			pastConversionsHeader.Visibility = Visibility.Visible;
			if (!sdi.IsInvalid)
			{
				sdi.menuOpen.Visibility = Visibility.Visible;
				sdi.menuRemoveFromlist.Header = Strings.removeFromList;
				sdi.menuShowItemExplorer.Visibility = Visibility.Visible;
				sdi.Height = 50;
			}
			// Inserting at index 0 keeps the newest finished conversion at the top. Invalid rows
			// keep their Open and Show in Explorer menus hidden.
			spPastConversions.Children.Insert(0, sdi);
		}

		public void AddToCompletedConversion(MultiConvertProgressItem mcp)
		{
			pastConversionsHeader.Visibility = Visibility.Visible;
			mcp.menuOpen.Visibility = Visibility.Visible;
			mcp.menuRemoveFromlist.Header = Strings.removeFromList;
			mcp.menuShowItemExplorer.Visibility = Visibility.Visible;
			mcp.Height = 50;

			spPastConversions.Children.Insert(0, mcp);
		}

		internal void ClearAllAction(object sender, RoutedEventArgs e)
		{
			ConversionsManager cm = new ConversionsManager();
			foreach (UIElement item in spPastConversions.Children)
			{
				// Single rows are matched by file path and multi rows by folder path, each
				// compared against a saved entry's AudioPath.
				string param = item is SingleConvertProgressItem ? ((SingleConvertProgressItem)item).FilePath : ((MultiConvertProgressItem)item).FolderPath;
				App.Prefs.PastConversions.RemoveAll(x => x.AudioPath == param);
				if (item is SingleConvertProgressItem)
				{
					if (((SingleConvertProgressItem)item).cve != null)
					{
						cm.RemoveGrabber(((SingleConvertProgressItem)item).cve);
					}
				}
				else
				{
					MultiConvertProgressItem mcp = (MultiConvertProgressItem)item;
					if (mcp.MultiConversionsInfo != null)
						cm.RemoveGrabbers(mcp.MultiConversionsInfo.conversions);
				}
			}
			// The children are cleared only after the loop, because changing the collection while
			// it is being enumerated would throw.
			spPastConversions.Children.Clear();
			pastConversionsHeader.Visibility = Visibility.Collapsed;
			OnClickAllClicked?.Invoke();
		}
	}
}
