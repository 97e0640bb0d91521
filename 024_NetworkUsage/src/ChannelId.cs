/*
 * Identifies a channel by an adapter GUID paired with a network GUID, with value equality,
 * hashing, ordering and a text form. ToString writes "{adapter}-{network}", which fromString
 * splits at "}-{" to rebuild the pair. The IFormattable overload joins the two GUIDs with the
 * caller's format and no braces, so only the parameterless ToString output is guaranteed to parse
 * back.
 */
using System;
using ToolboxCommon;

namespace NetworkUsage {
    internal struct ChannelId : IFormattable, IComparable, IComparable<ChannelId>, IEquatable<ChannelId> {
        internal Guid AdapterId { get; private set; }
        internal Guid NetworkId { get; private set; }
        internal ChannelId(Guid adapterId, Guid networkId) : this()
        {
            AdapterId = adapterId;
            NetworkId = networkId;
        }

        internal ChannelId(AdapterConnection connDesc) :
            this(connDesc.AdapterId, connDesc.NetworkId)
        {
        }

        /// <summary>
        /// For a "D" text of 36 characters, "{" sits at 0 and "}" at 37, so midIdx is 37. The
        /// adapter part is characters 0–37 with both braces, and the network part starts at 39, its
        /// own "{". A null string becomes empty, and a separator at index 0 is rejected.
        /// </summary>
        internal static ChannelId fromString(string str)
        {
            str = str ?? "";
            int midIdx = str.IndexOf("}-{");
            if(midIdx>0)
            {
                string aIdStr = str.Substring(0, midIdx + 1);
                string nIdStr = str.Substring(midIdx + 2);
                Guid aId, nId;
                if(Guid.TryParse(aIdStr, out aId)
                   &&
                    Guid.TryParse(nIdStr, out nId))
                {
                    return new ChannelId(aId, nId);
                }
            }

            // Any unparsable input is logged and yields a pair of empty GUIDs instead of throwing.
            Logging.LOG("Wrong connection ID format: " + str);
            return new ChannelId(Guid.Empty, Guid.Empty);
        }

        public static bool operator ==(ChannelId e0, ChannelId e1)
        {
            return e0.AdapterId==e1.AdapterId && e0.NetworkId==e1.NetworkId;
        }

        public static bool operator !=(ChannelId e0, ChannelId e1)
        {
            return !(e0 == e1);
        }

        public override bool Equals(object obj)
        {
            if(obj!=null && obj is ChannelId)
            {
                ChannelId other = (ChannelId)obj;
                return this == other;
            }

            return false;
        }

        /// <summary>
        /// XOR keeps equal ids on equal hashes, as operator == requires.
        /// </summary>
        public override int GetHashCode()
        {
            return AdapterId.GetHashCode() ^ NetworkId.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{{{0}}}-{{{1}}}", AdapterId.ToString("D"), NetworkId.ToString("D"));
        }

        public string ToString(string fmt, IFormatProvider prov)
        {
            return AdapterId.ToString(fmt, prov) + "-" + NetworkId.ToString(fmt, prov);
        }

        public bool Equals(ChannelId other)
        {
            return this == other;
        }

        /// <summary>
        /// Null and non-ChannelId values return 1, ranking this instance after them.
        /// </summary>
        public int CompareTo(object obj)
        {
            if(obj!=null && obj is ChannelId)
            {
                ChannelId other = (ChannelId)obj;
                return CompareTo(other);
            }

            return 1;
        }

        /// <summary>
        /// Orders by adapter first, and by network only when the adapters are equal.
        /// </summary>
        public int CompareTo(ChannelId other)
        {
            int res = AdapterId.CompareTo(other.AdapterId);
            if(res == 0)
            {
                res = NetworkId.CompareTo(other.NetworkId);
            }

            return res;
        }
    }

}
