using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ToolboxCommon.Communication {
    //Packet header, followed by the data of the concrete packet:
    /* 0 byte                        4 byte                    8 byte
     * [       uint CommandMagic     ][ int ToolIdLength       ][ UTF8 ToolId ]
     */
    public class PacketBase {
        public PacketBase(Commands cmd) {
            Command = cmd;
        }

        public Commands Command { get; private set; }

        /// <summary>
        /// The sending tool; Client sets it, answers carry none.
        /// </summary>
        public ToolIdentity ToolId { get; set; }

        /// <summary>
        /// readPacket has already taken the command, so read starts at the tool id.
        /// </summary>
        public virtual void read(Stream inStream) {
            string name = inStream.readString();
            ToolId = string.IsNullOrEmpty(name) ? null : new ToolIdentity(name);
        }

        public virtual void write(Stream outStream) {
            byte[] cmd = BitConverter.GetBytes((uint)Command);
            outStream.Write(cmd, 0, cmd.Length);
            outStream.writeString(ToolId?.toolName ?? "");
        }

        /// <summary>
        /// Reads one packet of the class marked [CreateOnAnswer] for its command. Returns null
        /// when the stream ends before a packet starts or the command is unknown.
        /// </summary>
        public static PacketBase readPacket(Stream inStream) {
            byte[] buffer = new byte[4];
            int got = 0, n;
            while (got < buffer.Length && (n = inStream.Read(buffer, got, buffer.Length - got)) > 0)
                got += n;
            if (got == 0)
                return null;
            if (got < buffer.Length)
                throw new EndOfStreamException();

            var cmd = (Commands)BitConverter.ToUInt32(buffer, 0);
            if (!_packetTypes.Value.TryGetValue(cmd, out Type type)) {
                Logging.PTLog("Unknown packet command: {0}", cmd);
                return null;
            }
            var packet = (PacketBase)Activator.CreateInstance(type);
            packet.read(inStream);
            return packet;
        }

        private static readonly Lazy<Dictionary<Commands, Type>> _packetTypes = new Lazy<Dictionary<Commands, Type>>(findPacketTypes);

        private static Dictionary<Commands, Type> findPacketTypes() {
            Type[] types;
            try {
                types = typeof(PacketBase).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e) {
                // Types that fail to load (e.g. a missing UI assembly) are no packets anyway.
                types = e.Types.Where(t => t != null).ToArray();
            }
            var res = new Dictionary<Commands, Type>();
            foreach (var tp in types.Where(t => t.IsSubclassOf(typeof(PacketBase)))) {
                var attr = tp.GetCustomAttributes(typeof(CreateOnAnswerAttribute), false).FirstOrDefault() as CreateOnAnswerAttribute;
                if (attr != null)
                    res[attr.Command] = tp;
            }
            return res;
        }
    }
}
