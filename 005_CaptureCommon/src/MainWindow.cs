/*
 * Main window of a capture tool: both constructors load the markup, then set the title and icon,
 * passing the initial panel to the base class (About by default), while preparePanels registers
 * the About and Preferences panels.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using ToolboxCommon;

namespace CaptureCommon
{
    public partial class MainWindow : ToolMainWindow
    {
        public MainWindow(String toolId, String toolName, String iconPath) : base(PanelTypes.About)
        {
            this.InitializeComponent();
            this.Title = toolName;
            // The single-argument Uri constructor needs an absolute URI, so a relative iconPath
            // throws UriFormatException here.
            this.Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri(iconPath));
        }

        public MainWindow(String toolId, String toolName, String iconPath, PanelTypes panelId) : base(panelId)
        {
            this.InitializeComponent();
            this.Title = toolName;
            this.Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri(iconPath));
        }

        protected override void preparePanels(ToolPanelCollection panels)
        {
            panels.add(PanelTypes.About, new AboutPanel(), null);
            panels.add(PanelTypes.Preferences, new PrefPanel(), null);
        }
    }
}
