/*
 * Shows the panel for when tracking is stopped. It fills the description text, shows today's break
 * count inside a pluralized sentence (or a question mark when the count is zero), and restarts
 * tracking through the main panel when the start-again button is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using Strings = BreakTime.Properties.Strings;

namespace BreakTime
{
	public partial class StoppedView:UserControl
	{
		public StoppedView()
		{
			InitializeComponent();
            _breakOffDesc.Text = ToolboxCommon.StringSubsitution.ReplaceParams(Strings.stopTrackDesc);
        }

		internal void updateLastBreakInfo()
		{
            if (App.Prefs.BreakCount!=0)
			{
				_thoughTookText.Visibility = _txtBreakCount.Visibility = _breaksTodayOffText.Visibility = Visibility.Visible;
				_questionMark.Visibility = Visibility.Collapsed;
				updateThoughTookTexts();
                return;
            }
            // Hidden keeps the space these texts take in the layout, unlike the Collapsed question
            // mark.
            _thoughTookText.Visibility = _txtBreakCount.Visibility = _breaksTodayOffText.Visibility = Visibility.Hidden;
            _questionMark.Visibility = Visibility.Visible;
        }
		/// <summary>
		/// Splits the pluralized sentence at "{0}" so the count element can sit between the two
		/// halves. For example, "A {0} B" becomes "A " before and " B" after.
		/// </summary>
		internal void updateThoughTookTexts()
		{
			string thoughTook = ToolboxCommon.Pluralize.Prepare("thoughYouTook",App.Prefs.BreakCount);
			int paramTextindex = thoughTook.IndexOf("{0}");
			_thoughTookText.Text	  = thoughTook.Substring(0, paramTextindex);
			_breaksTodayOffText.Text = thoughTook.Substring(paramTextindex).Replace("{0}", string.Empty);
		}
		private void btnStartAgainClick(object sender, RoutedEventArgs e)
        {            
			App.MainWnd.MainPanel.startTracking();
		}
	}
}
