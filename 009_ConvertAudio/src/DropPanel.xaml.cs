/*
 * A user control whose combo box can be opened from the keyboard: pressing Return or Space opens
 * its drop-down list.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace ConvertAudio
{
    /// <summary>
    /// Interaction logic for DropPanel.xaml
    /// </summary>
    public partial class DropPanel : UserControl
    {
        public DropPanel()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Other keys are ignored and keep their usual ComboBox behaviour.
        /// </summary>
        private void comboBox_KeyDown(object sender, KeyEventArgs e)
        {
            ComboBox combo = sender as ComboBox;

            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                combo!.IsDropDownOpen = true;
            }
        }
    }
}
