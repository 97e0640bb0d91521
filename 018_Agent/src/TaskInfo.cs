using System.Threading;

namespace Agent
{
	/// <summary>
	/// Holds the registration of a wait on a named event, so its callback can unregister it.
	/// </summary>
	internal class TaskInfo
	{
		internal RegisteredWaitHandle Handle;
	}
}
