/*
 * Code-behind for the preferences panel: after loading its markup it prepares the save combo box,
 * hides the sketch option where sketching is unsupported, and lets Enter open a combo box's
 * drop-down.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ToolboxCommon;

namespace CaptureCommon
{
    public partial class PrefPanel : ToolPrefsPanel
    {
        public PrefPanel()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because named controls exist only once the markup
            // is loaded.
            this.saveComboPanel.prepareComboBox();

            if (!CaptureHelper.IsSketchSupported())
                this.chkUseSketch.Visibility = Visibility.Collapsed;
        }

        private void combobox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            var comboBox = sender as ComboBox;
            if (comboBox != null && (e.Key == Key.Enter || e.Key == Key.Return))
                comboBox.IsDropDownOpen = true;
        }
    }
}
