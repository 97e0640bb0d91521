/*
 * Base for license panels. Each panel names its LicensePanels type and may override the switching
 * hooks, which do nothing by default. BuyVisibility is always Visible.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolboxCommon.LicenseViews
{
    public abstract class LicensePanel : UserControl
    {
        public abstract LicensePanels PanelType { get; }

        public virtual void panelSwitching() { }
        public virtual void panelSwitched() { }

        public Visibility BuyVisibility
        {
            get { return Visibility.Visible; }
        }
    }
}
