/*
 * Program entry point: passes the tool GUID, localized tool name and arguments to
 * EntryPointBase.Start on an STA thread, which WPF requires.
 */
using ToolboxCommon;

namespace ConvertAudio
{
	public class EntryPoint : EntryPointBase<EntryPoint, App>
	{
		[System.STAThread]
		public static void Main(string[] args)
		{
			EntryPoint.Start(ToolsGuids.ConvertAudio, Properties.Strings.toolName, args);
		}
	}
}
