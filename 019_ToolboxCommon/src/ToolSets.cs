/*
 * Picks the list of allowed tool names once, when the class is first used, from a string value
 * under a local-machine registry key. When the value equals the name in a nested type's
 * ToolSetAttribute, that type is built with its parameterless constructor and its list is copied
 * into Tools. Otherwise the value itself is split into names. The nested ToolSetbase subclasses
 * fill in their names in static constructors, which run when that constructor is invoked.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Win32;

namespace ToolboxCommon
{
    /// <summary>
    /// Contains collection of toolsets. Each toolset can be obtained by an attribute.
    /// </summary>
    public static class ToolSets
    {
        /// <summary>
        /// Stays null when the key or value is missing or empty, or when anything in the static
        /// constructor throws, so callers must handle null.
        /// </summary>
        public static string[] Tools { get; private set; }

        static ToolSets()
        {
            try
            {
                // Opened read-only; a missing key gives null and leaves Tools unset.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(CommonDefines.ToolsRegPath, false))
                {
                    if (key == null)
                        return;

                    string toolSetName = key.GetValue(CommonDefines.RegToolsAllowed) as string;
                    if (!string.IsNullOrEmpty(toolSetName))
                    {
                        // Only public nested types are searched; ToolSetbase carries no
                        // ToolSetAttribute here and is passed over.
                        foreach (var type in typeof(ToolSets).GetNestedTypes())
                        {
                            var toolSetAttribute = (ToolSetAttribute)type.GetCustomAttributes(typeof(ToolSetAttribute), false).FirstOrDefault();
                            if (toolSetAttribute != null)
                            {
                                if (toolSetAttribute.Name == toolSetName)
                                {
                                    // Example: the value "BusinessToolSet" matches Business, whose
                                    // 25 names are copied into a new array. The first matching
                                    // type wins.
                                    Tools = (type.GetConstructor(Type.EmptyTypes).Invoke(new object[0]) as ToolSetbase).Tools.ToArray();
                                    break;
                                }
                            }
                        }

                        // try to parse other names format
                        if (Tools == null)
                        {
                            // Example: "Archive;CaptureArea,," gives two names. A value that
                            // matches no toolset name and has no separators becomes a one-name
                            // list.
                            Tools = toolSetName.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                        }
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Base class for toolsets
        /// </summary>
        public class ToolSetbase
        {
            /// <summary>
            /// Static, so one list is shared by ToolSetbase and every derived class; each
            /// subclass's static constructor appends to it.
            /// </summary>
            private static List<string> _tools = new List<string>();

            protected static void add(params string[] tools)
            {
                _tools.AddRange(tools);
            }

            /// <summary>
            /// The list of tools
            /// </summary>
            public IReadOnlyList<string> Tools
            {
                get { return _tools; }
            }
        }

        /// <summary>
        /// Toolset for business.
        /// </summary>
        [ToolSet("BusinessToolSet")]
        public class Business : ToolSetbase
        {
            static Business()
            {
                // Runs once per process, before the first Business instance is created, so these
                // names are appended only once.
                add("Archive",
                    "CaptureArea",
                    "CaptureScreen",
                    "CaptureWindow",
                    "DisableCamera",
                    "DoNotDisturb",
                    "DoNotSleep",
                    "EjectVolumes",
                    "HideDesktop",
                    "LockScreen",
                    "MuteMicrophone",
                    "Launch",
                    "RecordArea",
                    "RecordAudio",
                    "RecordScreen",
                    "RecordWindow",
                    "TakePhoto",
                    "TakeVideo",
                    "Unarchive",
                    "CleanDrive",
                    "PresentationMode",
                    "SwitchResolution",
                    "SleepTimer",
                    "FindDuplicates",
                    "ResizeImages");
            }
        }
    }
}
