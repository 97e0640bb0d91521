/*
 * Passes the tool's GUID, localized name and arguments to EntryPointBase.Start from an STA main
 * thread.
 */
using ToolboxCommon;

namespace ConvertVideo
{
	public class EntryPoint : EntryPointBase<EntryPoint, App>
	{
		[System.STAThread]
		public static void Main(string[] args)
		{
			EntryPoint.Start(ToolsGuids.ConvertVideo, Properties.Strings.toolName, args);
		}
	}
}
