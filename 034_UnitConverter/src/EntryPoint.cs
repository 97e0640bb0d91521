/*
 * Starts the tool through the shared entry-point base with its tool id, localized name and
 * arguments.
 */
using ToolboxCommon;

namespace UnitConverter
{
	public class EntryPoint: EntryPointBase<EntryPoint, UCApp>
	{
		[System.STAThread]
		public static void Main(string[] args)
		{
			Start(ToolboxCommon.ToolsGuids.UnitConverter, Properties.Strings.toolName, args);
		}

		public EntryPoint() { }
	}
}
