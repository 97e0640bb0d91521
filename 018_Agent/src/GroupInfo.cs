/*
 * Defines the serializable group data (name, invariant name, description, raw image bytes) and a
 * position-carrying wrapper. Also defines the runtime GroupInfo built from that wrapper, which
 * holds the group's tool list. GroupInfo can turn the raw bytes into a DPI-scaled icon once,
 * either at construction or later through loadImageFromData.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using ToolboxCommon;
using System.Reflection;
using System.Windows;
using Microsoft.Win32;

namespace Agent
{
    [Serializable]
    public class GroupInfoBase
    {
        public string name { get; set; }
        public string invariantName { get; set; }
        public string description { get; set; }
        public byte[] imageData { get; set; }
    }

    [Serializable]
    public class GroupInfoWrap : GroupInfoBase
    {
        public int Index { get; set; }
    }

    public class GroupInfo : GroupInfoBase
    {
        /// <summary>
        /// Copies the serializable fields but not Index, and always starts with an empty tool list.
        /// </summary>
        internal GroupInfo(GroupInfoWrap wrap, bool loadImage)
        {
            name = wrap.name;
            invariantName = wrap.invariantName;
            description = wrap.description;
            imageData = wrap.imageData;
            if (loadImage)
                loadImageFromData();
            tools = new List<ToolInfo>();
        }

        internal void loadImageFromData()
        {
            if (imageData != null)
            {
                // Reads the non-public static SystemParameters.DpiX through reflection. Dividing
                // it by 96 gives the display scale factor.
                var dpiProperty = typeof(SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static);
                double dpi = Convert.ToDouble(dpiProperty.GetValue(null, null)) / 96;

                // For example, at 144 DPI the scale is 1.5, so a frame of 1.5 * 44 = 66 pixels is
                // requested.
                image = Utils.loadIconFrame(imageData, dpi * DefaultGroupIconSize);
                // Clearing the bytes makes later calls do nothing, so the icon is decoded at most
                // once.
                imageData = null;
            }
        }

        internal ImageSource image { get; set; }
        internal List<ToolInfo> tools { get; set; }

        public bool showNewLabel { get; set; }

        public static readonly double DefaultGroupIconSize = 44;
    }
}
