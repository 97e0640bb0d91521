/*
 * Carries a tool state change. After the shared header, write puts the state as one byte and then
 * the forced flag as 1 or 0, and read takes them back in that same order.
 */
using System.IO;

namespace ToolboxCommon.Communication {
    //Response data structure:
    /* 0 byte                         4 byte                                   5 byte
     * [       uint CommandMagic     ][    State                              ][Forced]     
     */
    [CreateOnAnswer(Commands.ChangeState)]
    public class ChangeStatePacket : PacketBase {
        public ChangeStatePacket() : this(false) {
        }

        public ChangeStatePacket(bool forced) : base(Commands.ChangeState) {
            Forced = forced;
        }

        public ChangeStatePacket(ToolStates state, bool forced = false) : base(Commands.ChangeState) {
            State = state;
            Forced = forced;
        }

        public override void read(Stream inStream) {
            base.read(inStream);
            // Only the low byte of State is sent, so read can return any value that byte holds,
            // even one that ToolStates does not name.
            State = (ToolStates)inStream.ReadByte();
            Forced = inStream.ReadByte() != 0;
        }

        public override void write(Stream outStream) {
            base.write(outStream);
            outStream.WriteByte((byte)State);
            outStream.WriteByte((byte)(Forced ? 1 : 0));
        }

        public ToolStates State { get; set; }
        public bool Forced { get; set; }
    }
}
