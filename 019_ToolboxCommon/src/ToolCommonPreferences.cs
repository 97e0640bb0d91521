/*
 * Concrete ToolPreferences that passes the given tool name to its base.
 */
using Microsoft.Win32;
using ToolboxCommon;

namespace ToolboxCommon
{
    public class ToolCommonPreferences : ToolPreferences
    {
        public ToolCommonPreferences(string derivedTool) : base(derivedTool) {}
    }
}
