/*
 * Builds an about window that hosts only the agent's about panel, hiding the logo, top panel and
 * the maximize and minimize buttons; updateTexts forwards to that panel, so it works only after
 * preparePanels has registered it.
 */
using ToolboxCommon;

namespace Agent
{
	public partial class AboutWindow : ToolMainWindow
	{
		public AboutWindow(PanelTypes startActivePanel) : base(startActivePanel)
		{
			InitializeComponent();
			// a little ugly hack - there are no sizeble panels here, so hide everything
			this._maximizeButton.Visibility = this._minimizeButton.Visibility = System.Windows.Visibility.Hidden;
			this._topPanel.Visibility = System.Windows.Visibility.Hidden;
		}

		protected override void preparePanels(ToolPanelCollection panels)
		{
			panels.Add(PanelTypes.About, new AgentAboutPanel(), null);

			LogoImage.Visibility = System.Windows.Visibility.Hidden;
		}

		internal void updateTexts()
		{
			AgentAboutPanel panel = getPanel<AgentAboutPanel>(PanelTypes.About);
			panel.updateTexts();
		}
	}
}
