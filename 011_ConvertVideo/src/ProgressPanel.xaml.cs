/*
 * Shows the conversions that are running and, below them, finished ones, with the newest on top.
 * TotalProgress averages the percentages of running items. Clearing takes the listed items out of
 * the saved history and their grabbers out of a ConversionsManager, then hides the header.
 */
using ConvertCommon;
using System.Windows;
using System.Windows.Controls;

using ToolboxCommon;

namespace ConvertVideo
{
	public partial class ProgressPanel : UserControl
	{
		#region prepare
		public ProgressPanel(bool load)
		{
			InitializeComponent();
			if (load)
			{
				pastConversionsHeader.Visibility = Visibility.Visible;
			}
		}
		#endregion

		#region functions
		/// <summary>
		/// Integer average of running items, scaled to a fraction: percents 40 and 75 give 115/2 =
		/// 57, then 0.57.
		/// </summary>
		public double TotalProgress()
		{
			int total = 0, count = 0;
			foreach (SingleConvertProgressItem item in spConvertingVideoItems.Children)
			{
				if (item.IsRunning())
				{
					total += item.Percent;
					count++;
				}
			}
			if(count == 0)
			{
				// With nothing running, this returns 0 instead of dividing by zero.
				return 0;
			}
			return total / count / 100d;
		}
		#endregion

        #region eventHandler
        public void ClearAllAction(object sender, RoutedEventArgs e)
        {
            var cm = new ConversionsManager();
            foreach (SingleConvertProgressItem child in spPastConversions.Children)
            {
                // Removes every history entry with this item's path, including any duplicates.
                App.Prefs.PastConversions.RemoveAll(x => x.VideoPath == child.FilePath);
                if (child.cve != null)
                {
                    cm.RemoveGrabber(child.cve);
                }
            }
            spPastConversions.Children.Clear();
            pastConversionsHeader.Visibility = Visibility.Collapsed;
        }

        public void AddClearAllAction(RoutedEventHandler onclearAll)
        {
            clearAllBtn.CommandParameter = this;
            clearAllBtn.Click += onclearAll;
        }

        public void AddToCompletedConversion(SingleConvertProgressItem sdi)
        {           
            pastConversionsHeader.Visibility = Visibility.Visible;

            // Invalid items keep their default height and don't get the open or show-in-explorer
            // menu entries.
            if (!sdi.IsInvalid)
            {
                sdi.menuOpen.Visibility = Visibility.Visible;
                sdi.menuRemoveFromlist.Header = ToolboxCommon.Properties.Strings.removeFromList;
                sdi.menuShowItemExplorer.Visibility = Visibility.Visible;
                sdi.Height = 50;
            }
            // Inserting at index 0 keeps the most recent completion at the top.
            spPastConversions.Children.Insert(0, sdi);
        }
        #endregion
    }
}
