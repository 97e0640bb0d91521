using System;
using ToolboxCommon;

namespace BreakTime
{
    public class EntryPoint : EntryPointBase<EntryPoint, App>
    {
        [STAThread]
        public static void Main(string[] args)
        {
            EntryPointBase<EntryPoint, App>.Start(ToolsGuids.BreakTime, Properties.Strings.toolName, args);
        }
    }
}
