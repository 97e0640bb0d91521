using System.Windows;
using System.Windows.Controls;

namespace RecognizeText
{
    /// <summary>
    /// The recognized text, which the user can edit and copy to the clipboard.
    /// </summary>
    public partial class ResultPanel : UserControl
    {
        public ResultPanel()
        {
            InitializeComponent();
        }

        private void btnCopyClip_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(decodedText.Text ?? "");
        }
    }
}
