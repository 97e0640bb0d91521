using System;

namespace ToolboxCommon.Communication {
    /// <summary>
    /// Names the command for which PacketBase.readPacket creates the marked packet class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class CreateOnAnswerAttribute : Attribute {
        public CreateOnAnswerAttribute(Commands command) {
            Command = command;
        }

        public Commands Command { get; private set; }
    }
}
