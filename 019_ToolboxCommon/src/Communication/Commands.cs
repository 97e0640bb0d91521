using ToolboxCommon.License;
using System.Xml.Serialization;
using System.CodeDom.Compiler;

namespace ToolboxCommon.Communication {
    /// <summary>
    /// Every value is numbered explicitly, so each command keeps its number when members are added
    /// or reordered.
    /// </summary>
    public enum Commands {
        /// <summary>
        /// Zero is also what default(Commands) yields.
        /// </summary>
        None        = 0,  // no-op command initializes this
        Register    = 1,  // Register a tool with an agent.
        ChangeState = 2,  // turn the tool on/off. Used by agent to communicate with the tool
        Text        = 3,
        ImageData   = 4,
        Activate    = 5,
        Updater     = 6,
        GetAgentInfo = 7,
        AgentWindows = 8,
        GetIpnInfo = 9,
        IpnInfoValues = 10,
        UpdateIpnInfo = 11,
        IpnActions = 12,
        // Names the agent uses for the same commands.
        ImagePacket = ImageData,
        SendUpdaterInfo = Updater,
        IpnHandle = IpnActions
    }



}
