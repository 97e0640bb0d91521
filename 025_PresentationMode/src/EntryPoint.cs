/*
 * Process entry point that passes the tool's identifier, localized name and command-line arguments
 * to the shared base Start routine.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using PresentationMode.Properties;
using StateCommon;
using ToolboxCommon;

namespace PresentationMode
{
    public class EntryPoint : EntryPointBase<EntryPoint, PresentationMode.App>
    {
        /// <summary>
        /// WPF requires the UI thread to run in a single-threaded apartment, so Main must carry
        /// STAThread.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Start(ToolsGuids.PresentationMode, Strings.toolName, args);
            return;
        }
    }
}
