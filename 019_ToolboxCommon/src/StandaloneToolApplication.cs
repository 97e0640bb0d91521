/*
 * Extends ToolboxApplication with a license-window hook that does nothing unless a subclass
 * overrides it.
 */
using System.Windows;
using System.Windows.Forms;

namespace ToolboxCommon
{
    public class StandaloneToolApplication : ToolboxApplication
    {
        public StandaloneToolApplication()
        {

        }

        public virtual void showLicenseWindow()
        {

        }

    }
}
