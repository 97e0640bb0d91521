using System.Diagnostics;
using System.IO;
using System.Linq;
using ToolboxCommon;

namespace Agent.ToolSupport
{
	/// <summary>
	/// Break Time counts work time in its own process: when the agent starts and the user left
	/// break tracking on (BreakTime's IsTracking), the tool is started again as a restore
	/// (--to-restore), so the breaks go on after a restart. A Break Time that still runs is left
	/// alone (a second instance would open its window); at this point the tools' states are not yet
	/// checked, so its process is looked for.
	/// </summary>
	internal class BreakTimeLogic : ToolActionsPerformer
	{
		internal override void start()
		{
			base.start();
			if (new ToolPreferences(ToolsIDs.BreakTime).getValueTyped<bool>("IsTracking") != true)
				return;
			var tool = ToolsCenter.Tools.FirstOrDefault(x => x.toolID == ToolsIDs.BreakTime);
			if (tool != null && Process.GetProcessesByName(Path.GetFileNameWithoutExtension(tool.installPath)).Length == 0)
				Utils.executeProcessUnelevated(tool.installPath, Defines.LaunchToRestorePrm);
		}
	}
}
