/*
 * Base UserControl for tool buttons held in a controller's panel. Its members do nothing or return
 * null until a subclass overrides them to expose its image, label and tool item, and to refresh or
 * detach itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ToolboxCommon;

namespace Agent.UI
{
    public class InPanelButton : UserControl
    {
        public InPanelButton()
        {
        }

        internal Point Location
        {
            get
            {
                Point location = new Point(0, 0);
                try
                {
                    // PointToScreen throws when the control has no presentation source (not yet
                    // shown or already removed), so the getter then falls back to (0,0).
                    location = PointToScreen(new Point(0, 0));
                }
                catch
                {
                }
                return location;
            }
        }

        internal virtual void detach()
        {
        }

        public virtual ImageSource Image
        {
            get { return null; }
            set { }
        }

        public virtual String LabelText
        {
            get { return null; }
            set { }
        }

        public virtual IInfoItem ContentItem
        {
            get { return null; }
        }

        internal virtual void updateControlsState()
        {
        }
    }
}
