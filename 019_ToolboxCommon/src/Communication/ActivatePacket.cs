/*
 * Carries one activation flag after the shared command header: write emits the header and then 1
 * or 0 as a single byte, and read takes the header and turns that byte back into a bool.
 */
using System;
using System.IO;

namespace ToolboxCommon.Communication {
    //Response data structure:
    /* 0 byte                         4 byte
     * [       uint CommandMagic     ][Activated]     
     */
    [CreateOnAnswer(Commands.Activate)]
    public class ActivatePacket : PacketBase {
        public bool IsActivated { get; set; }

        /// <summary>
        /// With no argument the packet says activated, and read then overwrites that with the
        /// received byte.
        /// </summary>
        public ActivatePacket() : this(true) 
        {
        }

        public ActivatePacket(bool isActivated) : base(Commands.Activate) {
            IsActivated = isActivated;
        }

        /// <summary>
        /// Any nonzero byte reads as true, including the -1 that ReadByte returns at end of stream.
        /// </summary>
        public override void read(Stream inStream) {
            base.read(inStream);

            //Read Activated state
            IsActivated = Convert.ToBoolean(inStream.ReadByte());
        }

        public override void write(Stream outStream) {
            base.write(outStream);
            int activated = IsActivated ? 1 : 0;
            outStream.WriteByte((byte)activated);
        }
    }
}
