using ToolboxCommon;
using ToolboxCommon.Resources;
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

        /// <summary>
        /// Without a panel argument, the window opens on the About panel.
        /// </summary>
        public MainWindow() : base(PanelTypes.AboutPanel)
        {
            InitializeComponent();

            Title = RecordApplication.ToolName;
            Icon = new BitmapImage(new Uri(RecordApplication.ToolAppIconPath));
        }

        protected override void preparePanels(ToolPanelCollection panels)
        {
            panels.add(PanelTypes.AboutPanel, new AboutPanel());
            // Preferences bind to the shared Recorder, the same object the floating window uses as
            // its DataContext.
            panels.add(PanelTypes.PreferencesPanel, new PrefPanel() { DataContext = RecordApplication.Recorder });
        }
    }
}
