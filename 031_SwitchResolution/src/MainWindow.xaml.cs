using ToolboxCommon;

namespace SwitchResolution
{
    /// <summary>
    /// The tool's window: its about panel (--about, the tray menu's About).
    /// </summary>
    public partial class MainWindow : ToolMainWindow
    {
        public MainWindow() : base(PanelTypes.About)
        {
            InitializeComponent();
        }

        protected override void preparePanels(ToolPanelCollection panels)
        {
            panels.add(PanelTypes.About, new AboutPanel());
        }
    }
}
