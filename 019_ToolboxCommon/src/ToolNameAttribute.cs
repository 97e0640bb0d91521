using System;

namespace ToolboxCommon
{
    /// <summary>
    /// Names the registry subkey a ToolPreferences class stores its values under.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ToolNameAttribute : Attribute
    {
        public ToolNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
