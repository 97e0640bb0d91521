/*
 * Code-behind for the preferences panel: checkboxes can be toggled from the keyboard, and the main
 * window width is set when the panel loads.
 */
using CleanDriveCommon;
using System.Windows.Controls;
using ToolboxCommon;
using ps = ToolboxCommon.Properties.Strings;
using System.Windows.Input;
using System.Windows;

namespace CleanDrive
{
	public partial class PrefPanel : ToolPrefsPanel
	{
		public PrefPanel()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Return or Space flips the box; an indeterminate (null) state becomes checked. The
		/// handler must be attached only to CheckBox controls.
		/// </summary>
		private void checkbox_KeyDown(object sender, KeyEventArgs e)
		{
			var chk = sender as CheckBox;
			if (e.Key == Key.Return || e.Key == Key.Space)
			{
				chk.IsChecked = !chk.IsChecked.GetValueOrDefault();
			}
		}

		private void root_Loaded(object sender, RoutedEventArgs e)
		{
			//CleanDrive window size fix after localization.
			App.MainWnd.Width = 300.0;
		}
	}
}
