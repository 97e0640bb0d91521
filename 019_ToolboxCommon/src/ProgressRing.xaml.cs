/*
 * Loads the control's XAML-defined content; there is no other logic.
 */
using System.Windows.Controls;

namespace ToolboxCommon
{
    public partial class ProgressRing : UserControl
    {
        public ProgressRing()
        {
            InitializeComponent();
        }
    }
}
