namespace ToolboxCommon.Communication {
    /// <summary>
    /// Names the tool that sends packets to the agent; the agent finds the tool by toolName.
    /// </summary>
    public class ToolIdentity {
        public ToolIdentity(string name) {
            toolName = name;
        }

        public string toolName { get; private set; }
    }
}
