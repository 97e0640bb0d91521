using ConvertCommon;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using ToolboxCommon;

namespace ConvertVideo
{
	// Description for the Quality Combobox for Convert Video Tool
	public sealed class QualityToStringConverter : EnumToStringConverter<VideoQuality> { }

	// Custom text values for each index in the QualityComboBox
	public sealed class QualityEnumExtension : EnumToStringExtension<VideoQuality>
	{
		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			var ipvList = base.ProvideValue(serviceProvider) as string[];
			var list = ipvList.ToList();

			// Switche between the position of HD and SD video in the combobox
			int oldIndex = list.FindIndex(x => x == EnumTable[VideoQuality.VideoQualityNormalUpTo480]);
			list[oldIndex] = EnumTable[VideoQuality.VideoQualityNormalUpTo1080];

			int newIndex = list.FindIndex(oldIndex + 1, x => x == EnumTable[VideoQuality.VideoQualityNormalUpTo1080]);
			list[newIndex] = EnumTable[VideoQuality.VideoQualityNormalUpTo480];

			// Returns a List instead of the base string array; both work as ItemsSource.
			return list;
		}
	}

	// Description for the Filenames of the Convert Video Tool
	public sealed class ContainerToStringConverter : EnumToStringConverter<VideoOutputContainer> { }
	public sealed class ContainerEnumExtension : EnumToStringExtension<VideoOutputContainer> { }

	// PARTIAL CLASS. Usercontrol with Settings of the Convert Video Tool + functions
	public partial class PrefPanel : ToolPrefsPanel
	{
		#region prepare

		public PrefPanel()
		{
			InitializeComponent();
			saveComboPanel_prepare();
		}
		#endregion

		#region functions
		// Preparation for the saveComboBox
		public void saveComboPanel_prepare()
		{
			// iTunes output is allowed only for MP4; the save combo is rebuilt afterwards so its
			// choices match.
			VideoOutputContainer container = App.Prefs.Container;

			// In the MP4 case, iTunes Output is allowed
			if (container == VideoOutputContainer.MP4)
			{
				App.Prefs.ITunesAllowed = true;
			}
			else
			{
				App.Prefs.ITunesAllowed = false;
			}

			// May run before the XAML named element exists, hence the null check.
			saveComboPanel?.prepareComboBox();
		}
		#endregion

		#region eventHandler
		private void comboBox_KeyDown(object sender, KeyEventArgs e)
		{
			ComboBox cb = sender as ComboBox;
			// Return or Space opens the drop-down so the combo box can be used from the keyboard.
			if (e.Key == Key.Return || e.Key == Key.Space)
			{
				cb.IsDropDownOpen = true;
			}
		}

		// Handle user changes to the output container combo box
		private void container_SelectionChanged(object sender, RoutedEventArgs e)
		{
			saveComboPanel_prepare();
		}


		private void cmbVideoQuality_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			string eventRef = CEP.ConvertVideo.ACTION_CHANGE_QUALITY;
			CEPDictionary dict = new CEPDictionary();
			// Logs the quality from the prefs, which the binding is expected to have updated
			// already.
			dict.Add("Quality", App.Prefs.Quality.ToString());
			CEP.log(eventRef, dict, null);
		}
		#endregion
	}
}
