/*
 * The tool's main window, titled and given an icon from RecordApplication. It opens on the
 * requested panel, or on About by default. It always offers About and a Preferences panel bound to
 * the recorder, and adds a Drop panel only when the application supplies one.
 */
using ToolboxCommon;
using System;
using System.Windows.Media.Imaging;

namespace RecordCommon
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : ToolMainWindow
    {
        public MainWindow(PanelTypes panelId) : base(panelId)
        {
            InitializeComponent();

            Title = RecordApplication.ToolName;
            Icon = new BitmapImage(new Uri(RecordApplication.ToolAppIconPath));
        }

        public MainWindow() : base(PanelTypes.About)
        {
            InitializeComponent();

            Title = RecordApplication.ToolName;
            Icon = new BitmapImage(new Uri(RecordApplication.ToolAppIconPath));
        }

        protected override void preparePanels(ToolPanelCollection panels)
        {
            // The base implementation returns null, so a tool without its own main panel gets no
            // Drop panel.
            var mainPanel = RecordApplication.Instance.createMainPanel();
            if (mainPanel != null)
                panels.add(PanelTypes.Drop, mainPanel);
            panels.add(PanelTypes.About, new AboutPanel());
            panels.add(PanelTypes.Preferences, new PrefPanel() { DataContext = RecordApplication.Recorder });
        }
    }
}
