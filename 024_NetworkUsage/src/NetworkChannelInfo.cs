/*
 * Tracks traffic totals for one network channel across periodic samples. Each update takes raw
 * interface counters plus the matching AdapterConnection and classifies the channel type. It
 * returns the unicast bytes sent and received since the previous sample and adds them to running
 * totals. A channel can also be restored from a stored entry with its totals, after which its
 * first active update only sets a counter baseline.
 */
using System;

namespace NetworkUsage
{
    class NetworkChannelInfo
    {
        internal NetworkChannelInfo(ChannelId id, DateTime tm)
        {
            Id = id;
            LastCheck = tm;
        }

        /// <summary>
        /// Restores totals, name and type from a saved entry; the last-sample counters start at
        /// zero and the marked time at its minimum, so the first active update rebaselines instead
        /// of counting the whole counter.
        /// </summary>
        internal static NetworkChannelInfo fromInfoEntry(NetworkInfoEntry entry, DateTime tm)
        {
            return new NetworkChannelInfo(ChannelId.fromString(entry.ID), tm)
            {
                LastCheck = tm,
                Name = entry.Name,
                Description = entry.Description,
                Sent = entry.Sent,
                Received = entry.Received,
                Type = entry.Type
            };
        }

        internal ChannelId Id { get; private set; }
        internal string Name { get; private set; }
        internal string Description { get; private set; }
        internal ulong Sent { get; private set; }
        internal ulong Received { get; private set; }
        internal ulong LastSent { get; private set; }
        internal ulong LastReceived { get; private set; }
        internal DateTime LastCheck { get; private set; }
        internal bool IsActive { get; private set; }
        internal NetworkChannelType Type { get; private set; }

        /// <summary>
        /// Connect time the current counter baseline belongs to; MinValue means no baseline yet.
        /// </summary>
        DateTime _markedTime = DateTime.MinValue;

        internal Measurement update(DateTime tm, IPHLApi.NetworkEntityRaw entity, AdapterConnection connDesc)
        {
            // A missing entity, missing description or disconnected connection marks the channel
            // inactive and clears the baseline; the next active update takes the counters as its
            // new baseline, so the counter as a whole is never counted as traffic.
            if (null == entity || null == connDesc || !connDesc.IsConnected)
            {
                IsActive = false;
                LastReceived = LastSent = 0;
                _markedTime = DateTime.MinValue;
                LastCheck = tm;
                return null;
            }

            Name = connDesc.Name;
            Description = connDesc.Description;

            // Description first, alias as fallback; used only to rename wired channels below.
            string adapterDesc = entity.InterfaceInfo.Description;
            if (String.IsNullOrEmpty(adapterDesc))
            {
                adapterDesc = entity.InterfaceInfo.Alias;
            }

            var row = entity.InterfaceInfo;
            switch (row.Type)
            {
                case IPHLApi.IFTYPE.IF_TYPE_ETHERNET_CSMACD:
                case IPHLApi.IFTYPE.IF_TYPE_ISO88025_TOKENRING:
                    Type = NetworkChannelType.Ethernet;
                    if (!String.IsNullOrEmpty(adapterDesc))
                    {
                        Name = adapterDesc;
                    }
                    break;
                case IPHLApi.IFTYPE.IF_TYPE_IEEE80211:
                    Type = NetworkChannelType.Wifi;
                    break;
                default:
                    {
                        // Interface types that are neither wired nor 802.11 are classified by
                        // their physical medium instead.
                        switch (row.PhysicalMediumType)
                        {
                            case IPHLApi.NDIS_PHYSICAL_MEDIUM.NdisPhysicalMediumWirelessLan:
                            case IPHLApi.NDIS_PHYSICAL_MEDIUM.NdisPhysicalMediumWirelessWan:
                            case IPHLApi.NDIS_PHYSICAL_MEDIUM.NdisPhysicalMediumNative802_11:
                                Type = NetworkChannelType.Wifi;
                                break;
                            case IPHLApi.NDIS_PHYSICAL_MEDIUM.NdisPhysicalMediumBluetooth:
                                Type = NetworkChannelType.Bluetooth;
                                break;
                            default:
                                Type = NetworkChannelType.Other;
                                break;
                        }
                    }
                    break;
            }

            // Unicast bytes only: broadcast and multicast octets are removed from the totals.
            ulong snt = row.OutOctets - row.OutBroadcastOctets - row.OutMulticastOctets;
            ulong rcd = row.InOctets - row.InBroadcastOctets - row.InMulticastOctets;
            // Rebaselines when there is no baseline or the connection is newer than it; for
            // example a first sample with snt 5000 sets LastSent to 5000 and yields Sent 0, and a
            // next snt of 7000 yields 2000.
            if (_markedTime < connDesc.ConnectedAt)
            {
                LastSent = snt;
                LastReceived = rcd;
                _markedTime = connDesc.ConnectedAt;
            }

            // Interval runs from the previous sample, even an inactive one, since LastCheck is set
            // on that path too.
            var res = new Measurement()
            {
                Interval = tm - LastCheck,
                Sent = snt - LastSent,
                Received = rcd - LastReceived
            };
            Sent += res.Sent;
            Received += res.Received;
            LastCheck = tm;
            LastSent = snt;
            LastReceived = rcd;
            // IsActive follows the adapter's operational state, separately from the connection
            // check above.
            IsActive = entity.AdapterInfo.OperStatus == IPHLApi.IF_OPER_STATUS.IfOperStatusUp;
            return res;
        }
    }

    /// <summary>
    /// Deltas from one update: bytes sent and received and the time span they cover.
    /// </summary>
    internal class Measurement
    {
        internal ulong Sent;
        internal ulong Received;
        internal System.TimeSpan Interval;
    }

}
