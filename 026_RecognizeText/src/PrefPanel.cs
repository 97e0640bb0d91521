/*
 * Turns the high-quality language checkbox into OnUseHighQualityChanged, raising true when it is
 * checked and false when it is unchecked; listeners receive only the new state, not the event
 * arguments.
 */
using System.Windows;
using System.Windows.Controls;
using ToolboxCommon;

namespace RecognizeText
{
    public partial class PrefPanel : ToolPrefsPanel
    {
        public PrefPanel()
        {
            InitializeComponent();
        }

        public event System.Action<bool> OnUseHighQualityChanged;

        private void chkUseHighQualityLang_Checked(object sender, RoutedEventArgs e)
        {
            OnUseHighQualityChanged?.Invoke(true);
        }

        private void chkUseHighQualityLang_Unchecked(object sender, RoutedEventArgs e)
        {
            OnUseHighQualityChanged?.Invoke(false);
        }
    }
}
