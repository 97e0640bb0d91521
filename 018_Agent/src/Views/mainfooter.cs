using System.Windows;
using System.Windows.Controls;

namespace Agent.Views
{
    /// <summary>
    /// Interaction logic for MainFooter.xaml
    /// </summary>
    public partial class MainFooter : UserControl
    {
        public MainFooter()
        {
            // Loads MainFooter.xaml and sets _icon; _icon is null until this runs.
            InitializeComponent();
        }
    }
}
