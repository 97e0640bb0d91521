/*
 * Carries the icon visibility state sent with HideDesktopController's events.
 */
using System;

namespace StateCommon
{
    public class IconsVisibilityEventArgs : EventArgs
    {
        public bool iconsVisible { get; set; }
    }
}
