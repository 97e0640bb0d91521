/*
 * Tool categories, each paired with a tag string through DescriptionAttribute. All is 0, and Video
 * is the highest value at 11.
 */
using System;
using System.ComponentModel;


namespace ToolboxCommon {
    [Flags]
    public enum ToolTag {
        /// <summary>
        /// Reflection, for example TypeDescriptor or GetCustomAttribute on the member's field,
        /// returns this string. The member name itself gives "All".
        /// </summary>
        [Description("tagAll")]
        All = 0,
        [Description("tagNew")]
        New = 1,
        [Description("tagAudio")]
        Audio = 2,
        [Description("tagFiles")]
        Files = 3,
        [Description("tagInternet")]
        Internet = 4,
        [Description("tagImages")]
        Images = 5,
        [Description("tagProductivity")]
        Productivity = 6,
        [Description("tagScreenCapture")]
        ScreenCapture = 7,
        [Description("tagSystem")]
        System = 8,
        [Description("tagTime")]
        Time = 9,
        [Description("tagUtilities")]
        Utilities = 10,
        [Description("tagVideo")]
        Video = 11,
    }
}
