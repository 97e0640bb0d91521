using ToolboxCommon;

namespace PresentationMode
{
    /// <summary>
    /// The tool's window: its preferences and about panels (--prefs, --about).
    /// </summary>
    public partial class MainWindow : ToolMainWindow
    {
        public MainWindow(PanelTypes panel) : base(panel)
        {
            InitializeComponent();
        }

        protected override void preparePanels(ToolPanelCollection panels)
        {
            panels.add(PanelTypes.Preferences, new PrefPanel());
            panels.add(PanelTypes.About, new AboutPanel());
        }
    }
}
