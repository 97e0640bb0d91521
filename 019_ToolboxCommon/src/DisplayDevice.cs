/*
 * Serializable entry for one display, holding an edid string and the rememember and enabled flags.
 */
using System;
using System.Management;
using System.Windows;

namespace ToolboxCommon
{
    [Serializable]
    public class DisplayDevice
    {
        public string edid;
        public bool rememember;
        public bool enabled;
    }
}
