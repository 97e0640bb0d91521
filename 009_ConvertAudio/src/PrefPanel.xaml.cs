/*
 * Preferences panel: its constructor prepares the save-location combo box, and its key handler
 * opens a combo box's drop-down when Return or Space is pressed.
 */
using System.Windows.Controls;
using System.Windows.Input;
using ToolboxCommon;
using ToolboxCommon.Controls;

namespace ConvertAudio
{
	public partial class PrefPanel : ToolPrefsPanel
	{
		public PrefPanel()
		{
			InitializeComponent();
			if (saveComboPanel != null)
			{
				saveComboPanel.prepareComboBox();
			}
		}

		private void comboBox_KeyDown(object sender, KeyEventArgs e)
		{
			ComboBox s = sender as ComboBox;
			// Lets keyboard users expand the list without a mouse; other keys pass through
			// untouched.
			if (e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Space)
			{
				s.IsDropDownOpen = true;
			}
		}
	}
}
