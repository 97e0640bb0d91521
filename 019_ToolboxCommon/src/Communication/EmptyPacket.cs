namespace ToolboxCommon.Communication {
    /// <summary>
    /// An answer with no data.
    /// </summary>
    [CreateOnAnswer(Commands.None)]
    public class EmptyPacket : PacketBase {
        public EmptyPacket() : base(Commands.None) {
        }
    }
}
