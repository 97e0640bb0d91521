/*
 * Process entry point that starts the Archive tool through the shared EntryPointBase, passing the
 * tool's GUID, name and arguments.
 */
using System;
using ToolboxCommon;

namespace Archive
{
    public class EntryPoint : EntryPointBase<EntryPoint, App>
    {
        [STAThread]
        public static void Main(string[] args)
        {
            EntryPointBase<EntryPoint, App>.Start(ToolsGuids.Archive, Properties.Strings.toolName, args);
        }
    }
}
