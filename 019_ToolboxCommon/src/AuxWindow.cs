using System.ComponentModel;
using System.Windows;

namespace ToolboxCommon
{
    /// <summary>
    /// A secondary window of a tool or the agent. Closing it only hides it until acceptClose() is
    /// called; forceClose() closes it for good. onLoad() runs when the window is loaded.
    /// </summary>
    public class AuxWindow : Window
    {
        private bool _closeAccepted;

        public AuxWindow()
        {
            Loaded += (s, e) => onLoad();
        }

        protected virtual void onLoad()
        {
        }

        /// <summary>
        /// From now on Close() closes the window instead of hiding it.
        /// </summary>
        public void acceptClose()
        {
            _closeAccepted = true;
        }

        public virtual void forceClose()
        {
            acceptClose();
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (!_closeAccepted)
            {
                e.Cancel = true;
                Hide();
            }
        }
    }
}
