/*
 * Starts the tool on an STA thread by passing its id, localized name and arguments to the shared
 * entry-point base.
 */
using System;
using System.Windows;
using ToolboxCommon;

namespace NetworkUsage
{
    public class EntryPoint : EntryPointBase<EntryPoint, NUApp>
    {
        [STAThread]
        public static new void Main(String[] args)
        {
            EntryPointBase<EntryPoint, NUApp>.Start(ToolsGuids.NetworkUsage, Properties.Strings.toolName, args);
        }

    }

}
