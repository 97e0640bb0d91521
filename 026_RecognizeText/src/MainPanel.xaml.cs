using System.Windows;
using System.Windows.Controls;
using ToolboxCommon;

namespace RecognizeText
{
    public partial class MainPanel : UserControl
    {

        /// <summary>
        /// Initializes a new instance of the MainPanel class.
        /// </summary>
        public MainPanel()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Only ends the drop animation; loading the dropped file happens elsewhere.
        /// </summary>
        internal void dropAction(object sender, System.Windows.DragEventArgs e)
        {
            dropFileCanvas.stopDragAnimation();
        }
    }
}
