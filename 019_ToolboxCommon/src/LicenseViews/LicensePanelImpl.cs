/*
 * Supplies the default license panel, which reports itself as NormalPanel and adds nothing else.
 */
namespace ToolboxCommon.LicenseViews
{
    public class LicensePanelImpl : LicensePanel
    {
        

        public override LicensePanels PanelType
        {
            get
            {
                return LicensePanels.NormalPanel;
            }
        }
    }
}
