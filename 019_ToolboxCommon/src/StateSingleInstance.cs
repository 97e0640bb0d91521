namespace ToolboxCommon
{
    /// <summary>
    /// Single instance for the state tools (EntryPointStateBase); it behaves as SingleInstance,
    /// keyed by the tool id.
    /// </summary>
    public class StateSingleInstance : SingleInstance
    {
        public StateSingleInstance(ISingleInstanceApp appClass, string uniqueAppIdentifier, string toolName)
            : base(appClass, uniqueAppIdentifier)
        {
        }
    }
}
