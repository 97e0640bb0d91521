/*
 * Main license panel for the agent, which only reports Main as its panel type and adds nothing
 * else to the base panel.
 */
using ToolboxCommon.License;
using System.Windows.Controls;
using Agent.Preferences;
using System.Windows;
using Agent.License;
using Agent.Preferences.Subscription;

namespace Agent
{
    public class MainAgentPanel : ToolboxCommon.LicenseViews.LicensePanel
    {
        public override ToolboxCommon.LicenseViews.LicensePanels PanelType
        {
            get { return ToolboxCommon.LicenseViews.LicensePanels.Main; }
        }

        public MainAgentPanel() : base()
        {
        }
    }
}
