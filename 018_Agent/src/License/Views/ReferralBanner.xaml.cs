/*
 * Code-behind for a user control that does nothing beyond loading its XAML.
 */
using ToolboxCommon.License;
using ToolboxCommon.Properties;
using System.Windows;
using System.Windows.Controls;
using ToolboxCommon;
using Agent;
using Agent.Views;
using Agent.License;
using ToolboxCommon.Colorizer;
using Agent.License.Views;
using CleanDriveCommon;
using Microsoft.Win32;


namespace Agent.License.Views
{
    /// <summary>
    /// Interaction logic for ReferralBanner.xaml
    /// </summary>
    public partial class ReferralBanner : UserControl
    {

        public ReferralBanner()
        {
            InitializeComponent();
        }
    }
}
