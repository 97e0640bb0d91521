using System;
using System.Web.Script.Serialization;

namespace ToolboxCommon.Communication {
    [CreateOnAnswer(Commands.IpnActions)]
    public class IpnActionsPacket : DctDataPacket {
        [Flags]
        public enum IpnActions {
            OpenAgentWindow = 1,
            // The notification manager sends ShowWindow, the agent reacts to ShowTimed.
            ShowWindow = OpenAgentWindow,
            ShowTimed = OpenAgentWindow
        }

        public IpnActionsPacket() : base(Commands.IpnActions) {
        }

        public IpnActions Actions {
            // Stored as int for JSON transport; a missing entry gives 0, meaning no action.
            get { return (IpnActions)_data.get<int>("Actions", 0); }
            set { _data.set("Actions", (int)value); }
        }
    }
}
