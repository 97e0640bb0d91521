/*
 * Code-behind for a WPF window that loads its XAML layout and exposes two named elements from it,
 * a grid and a license panel, to outside code.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace ToolboxCommon.LicenseViews
{
    /// <summary>
    /// Interaction logic for LicenseWindow.xaml
    /// </summary>
    public partial class LicenseWindow : Window
    {

        public LicenseWindow()
        {
            // Builds the XAML tree; until it runs, the named fields behind both properties are
            // null.
            InitializeComponent();
        }

        public Grid ContainerGrid
        {
            get
            {
                return licenseGrid;
            }
        }

        public LicensePanel NormalFace
        {
            get
            {
                return normalFace;
            }
        }





    }

}
