using System.Windows.Controls;

namespace DownloadAudio
{
    /// <summary>
    /// The drop area: a link is dropped on the window or pasted with the canvas button.
    /// </summary>
    public partial class MainPanel : UserControl
    {
        public MainPanel()
        {
            InitializeComponent();
        }
    }
}
