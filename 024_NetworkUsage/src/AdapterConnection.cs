/*
 * Wraps the Windows Network List Manager COM API to describe each current network connection of
 * the machine. getConnections creates the manager, walks its connection enumerator and builds one
 * AdapterConnection per connection through the private constructor, dropping any connection whose
 * construction throws. The constructor takes the adapter id from the connection. From the network
 * it belongs to, it reads the name, connection state, description, network id and connect time,
 * plus an identified flag read through the network's property bag. The interfaces declare the
 * native vtable and dispatch layouts, so their member order and DispIds have to match the native
 * interfaces for calls to land on the right methods.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Collections;
using System.Runtime.CompilerServices;

namespace NetworkUsage
{
    internal partial class AdapterConnection
    {
        /// <summary>
        /// The IPropertyBag interface exposes a property bag. This is a
        /// collection of one or more named properties. Properties can be
        /// individually set, retrieved, and removed.
        /// </summary>
        [ComImport]
        [Guid("55272A00-42CB-11CE-8135-00AA004BB851")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IPropertyBag
        {
            /// <summary>
            /// Read fills pVar with the named property's value as a VARIANT; the constructor passes
            /// IntPtr.Zero for the error log.
            /// </summary>
            void Read([In][MarshalAs(UnmanagedType.LPWStr)]    string pszPropName, [In][Out] ref object pVar, IntPtr pErrorLog);
            void Write([In][MarshalAs(UnmanagedType.LPWStr)]   string pszPropName, ref object pVar);
        }

        /// <summary>
        /// One link between an adapter and a network; the constructor reads the adapter id and the
        /// parent network from here.
        /// </summary>
        [ComImport]
        [Guid("DCB00005-570F-4A9B-8D69-199FDBA5723B")]
        [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
        private interface INetworkConnection
        {
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.Interface)]
            AdapterConnection.INetwork GetNetwork();

            [DispId(2)]
            bool IsConnectedToInternet { [DispId(2)] get; }

            [DispId(3)]
            bool IsConnected { [DispId(3)] get; }

            [DispId(4)]
            AdapterConnection.NLM_CONNECTIVITY GetConnectivity();

            [DispId(5)]
            Guid GetConnectionId();

            [DispId(6)]
            Guid GetAdapterId();

            [DispId(7)]
            AdapterConnection.NLM_DOMAIN_TYPE GetDomainType();
        }

        [ComImport]
        [Guid("DCB00003-570F-4A9B-8D69-199FDBA5723B")]
        [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
        private interface IEnumNetworks : IEnumerable
        {
            /// <summary>
            /// DispId -4 is the standard DISPID_NEWENUM, which is what lets a C# foreach walk this
            /// collection.
            /// </summary>
            [DispId(-4)]
            [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "")]
            new IEnumerator GetEnumerator();

            /// <summary>
            /// Next fills up to celt entries of rgelt, whose length is taken from the first
            /// parameter, and reports how many it filled in pceltFetched.
            /// </summary>
            [PreserveSig]
            [DispId(1)]
            void Next(uint celt,
                        [Out][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 0)] AdapterConnection.INetwork[] rgelt,
                        out uint pceltFetched);

            [PreserveSig]
            [DispId(2)]
            void Skip([In] uint celt);

            [PreserveSig]
            [DispId(3)]
            void Reset();

            [DispId(4)]
            [return: MarshalAs(UnmanagedType.Interface)]
            AdapterConnection.IEnumNetworks Clone();
        }

        [ComImport]
        [Guid("DCB00002-570F-4A9B-8D69-199FDBA5723B")]
        [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
        private interface INetwork
        {
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            string GetName();

            [DispId(2)]
            void SetName([In][MarshalAs(UnmanagedType.BStr)] string szNetworkNewName);

            [DispId(3)]
            [return: MarshalAs(UnmanagedType.BStr)]
            string GetDescription();

            [DispId(4)]
            void SetDescription([In][MarshalAs(UnmanagedType.BStr)] string szDescription);

            [DispId(5)]
            Guid GetNetworkId();

            [DispId(6)]
            AdapterConnection.NLM_DOMAIN_TYPE GetDomainType();

            [DispId(7)]
            [return: MarshalAs(UnmanagedType.Interface)]
            AdapterConnection.IEnumNetworkConnections GetNetworkConnections();

            /// <summary>
            /// The four out values are the low and high 32-bit halves of two FILETIMEs, creation
            /// first and connection second; the constructor uses only the connection pair.
            /// </summary>
            [DispId(8)]
            void GetTimeCreatedAndConnected(out uint pdwLowDateTimeCreated, out uint pdwHighDateTimeCreated, out uint pdwLowDateTimeConnected, out uint pdwHighDateTimeConnected);

            [DispId(9)]
            bool IsConnectedToInternet { [DispId(9)] get; }

            [DispId(10)]
            bool IsConnected { [DispId(10)] get; }

            [DispId(11)]
            AdapterConnection.NLM_CONNECTIVITY GetConnectivity();

            [DispId(12)]
            AdapterConnection.NLM_NETWORK_CATEGORY GetCategory();

            [DispId(13)]
            void SetCategory([In] AdapterConnection.NLM_NETWORK_CATEGORY NewCategory);
        }

        [ComImport]
        [Guid("DCB00006-570F-4A9B-8D69-199FDBA5723B")]
        [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
        private interface IEnumNetworkConnections : IEnumerable
        {
            [DispId(-4)]
            [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "")]
            new IEnumerator GetEnumerator();

            [PreserveSig]
            [DispId(1)]
            void Next(uint celt,
                        [Out][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 0)] AdapterConnection.INetworkConnection[] rgelt,
                        out uint pceltFetched);

            [PreserveSig]
            [DispId(2)]
            void Skip([In] uint celt);

            [PreserveSig]
            [DispId(3)]
            void Reset();

            [DispId(4)]
            [return: MarshalAs(UnmanagedType.Interface)]
            AdapterConnection.IEnumNetworkConnections Clone();
        }

        /// <summary>
        /// Root interface; the CoClass attribute lets new NetworkListManager() produce an object
        /// that getConnections casts to this interface.
        /// </summary>
        [ComImport]
        [Guid("DCB00000-570F-4A9B-8D69-199FDBA5723B")]
        [CoClass(typeof(AdapterConnection.NetworkListManager))]
        [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
        private interface INetworkListManager
        {
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.Interface)]
            AdapterConnection.IEnumNetworks GetNetworks([In] AdapterConnection.NLM_ENUM_NETWORK Flags);

            [DispId(2)]
            [return: MarshalAs(UnmanagedType.Interface)]
            AdapterConnection.INetwork GetNetwork([In] Guid gdNetworkId);

            [DispId(3)]
            [return: MarshalAs(UnmanagedType.Interface)]
            AdapterConnection.IEnumNetworkConnections GetNetworkConnections();

            [DispId(4)]
            [return: MarshalAs(UnmanagedType.Interface)]
            AdapterConnection.INetworkConnection GetNetworkConnection([In] Guid gdNetworkConnectionId);

            [DispId(5)]
            bool IsConnectedToInternet { [DispId(5)] get; }

            [DispId(6)]
            bool IsConnected { [DispId(6)] get; }

            [DispId(7)]
            AdapterConnection.NLM_CONNECTIVITY GetConnectivity();

            /// <summary>
            /// The simulated profile struct is passed by reference, so its sequential layout below
            /// has to match the native one.
            /// </summary>
            [DispId(8)]
            void SetSimulatedProfileInfo(ref AdapterConnection.NLM_SIMULATED_PROFILE_INFO pSimulatedInfo);

            [DispId(9)]
            void ClearSimulatedProfileInfo();
        }

        internal System.Guid AdapterId { get; private set; }
        internal string Name { get; private set; }
        internal string Description { get; private set; }
        internal System.Guid NetworkId { get; private set; }
        /// <summary>
        /// UTC time of the latest connection to the network, built in the constructor from the
        /// connected FILETIME halves.
        /// </summary>
        internal System.DateTime ConnectedAt { get; private set; }
        internal bool IsConnected { get; private set; }
        /// <summary>
        /// False only when the network class property reads as something other than identified;
        /// read failures leave it true.
        /// </summary>
        internal bool IsIdentified { get; private set; }

        /// <summary>
        /// Fixed layout with Unicode text and 4-byte packing; ProfileName is marshaled as an inline
        /// buffer of 256 characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
        internal struct NLM_SIMULATED_PROFILE_INFO
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            internal string ProfileName;
            internal NLM_CONNECTION_COST cost;
            internal uint UsageInMegabytes;
            internal uint DataLimitInMegabytes;
        };

        private enum NLM_ENUM_NETWORK
        {
            NLM_ENUM_NETWORK_CONNECTED = 0x1,
            NLM_ENUM_NETWORK_DISCONNECTED = 0x2,
            /// <summary>
            /// ALL is the union of the two other flags, 0x1 | 0x2.
            /// </summary>
            NLM_ENUM_NETWORK_ALL = 0x3
        };

        private enum NLM_NETWORK_CATEGORY
        {
            NLM_NETWORK_CATEGORY_internal = 0,
            NLM_NETWORK_CATEGORY_PRIVATE,
            NLM_NETWORK_CATEGORY_DOMAIN_AUTHENTICATED
        };

        private enum NLM_NETWORK_CLASS
        {
            /// <summary>
            /// Numbering starts at 1, so the 0 that Convert.ToInt32 yields for a null property
            /// matches no member and reads as not identified.
            /// </summary>
            NLM_NETWORK_IDENTIFYING = 1,
            NLM_NETWORK_IDENTIFIED,
            NLM_NETWORK_UNIDENTIFIED
        };

        private enum NLM_DOMAIN_TYPE
        {
            NLM_DOMAIN_TYPE_NON_DOMAIN_NETWORK,
            NLM_DOMAIN_TYPE_DOMAIN_NETWORK,
            NLM_DOMAIN_TYPE_DOMAIN_AUTHENTICATED
        };

        [Flags]
        private enum NLM_CONNECTIVITY
        {
            /// <summary>
            /// Flags combine per address family and reach; for example IPv4 internet plus IPv6
            /// local network gives 0x40 | 0x200 = 0x240, while 0 alone means disconnected.
            /// </summary>
            NLM_CONNECTIVITY_DISCONNECTED = 0,
            NLM_CONNECTIVITY_IPV4_NOTRAFFIC = (1 << 0),
            NLM_CONNECTIVITY_IPV6_NOTRAFFIC = (1 << 1),
            NLM_CONNECTIVITY_IPV4_SUBNET = (1 << 4),
            NLM_CONNECTIVITY_IPV4_LOCALNETWORK = (1 << 5),
            NLM_CONNECTIVITY_IPV4_INTERNET = (1 << 6),
            NLM_CONNECTIVITY_IPV6_SUBNET = (1 << 8),
            NLM_CONNECTIVITY_IPV6_LOCALNETWORK = (1 << 9),
            NLM_CONNECTIVITY_IPV6_INTERNET = (1 << 10)
        };

        [Flags]
        internal enum NLM_CONNECTION_COST : uint
        {
            /// <summary>
            /// A base kind in the low bits combines with state bits from 0x10000 upward; for
            /// example variable plus roaming is 0x4 | 0x40000 = 0x40004.
            /// </summary>
            NLM_CONNECTION_COST_UNKNOWN = 0,
            NLM_CONNECTION_COST_UNRESTRICTED = 0x1,
            NLM_CONNECTION_COST_FIXED = 0x2,
            NLM_CONNECTION_COST_VARIABLE = 0x4,
            NLM_CONNECTION_COST_OVERDATALIMIT = 0x10000,
            NLM_CONNECTION_COST_CONGESTED = 0x20000,
            NLM_CONNECTION_COST_ROAMING = 0x40000,
            NLM_CONNECTION_COST_APPROACHINGDATALIMIT = 0x80000
        };

        /// <summary>
        /// Each call crosses into COM and can throw, and getConnections relies on that to discard
        /// the whole connection, so a partly filled object is never returned.
        /// </summary>
        private AdapterConnection(INetworkConnection conn)
        {
            AdapterId = conn.GetAdapterId();
            INetwork net = conn.GetNetwork();
            Name = net.GetName();
            IsConnected = net.IsConnected;

            try
            {
                // If the network object has no property bag, the cast yields null and Read throws,
                // so the catch below covers a missing bag as well as a failed read.
                IPropertyBag netProps = net as IPropertyBag;
                object networkClass = null;
                netProps.Read("NA_NetworkClass", ref networkClass, IntPtr.Zero);
                // Convert.ToInt32 unboxes the integer from the VARIANT; a null value becomes 0.
                var networkType = (NLM_NETWORK_CLASS)Convert.ToInt32(networkClass);
                IsIdentified = (NLM_NETWORK_CLASS.NLM_NETWORK_IDENTIFIED == networkType);
            }
            catch
            {
                // Any failure defaults to identified, so only a successful read of another class
                // marks the network unidentified.
                IsIdentified = true;
            }

            Description = net.GetDescription();
            NetworkId = net.GetNetworkId();
            uint d1, d2, d3, d4;
            net.GetTimeCreatedAndConnected(out d1, out d2, out d3, out d4);
            // The high half is shifted into the top 32 bits and the low half fills the bottom; for
            // example d4 = 1, d3 = 5 gives 4294967301 ticks of 100 ns since 1601 UTC.
            long ft = ((long)d4 << 32) | d3;
            ConnectedAt = System.DateTime.FromFileTimeUtc(ft);
        }

        /// <summary>
        /// The list keeps enumerator order and is empty when there are no connections or every one
        /// fails to construct; skipped connections are not reported.
        /// </summary>
        internal static List<AdapterConnection> getConnections()
        {
            var res = new List<AdapterConnection>();
            var networkManager = new NetworkListManager() as INetworkListManager;
            IEnumNetworkConnections networkConnections = networkManager.GetNetworkConnections();
            // foreach goes through GetEnumerator (DISPID_NEWENUM) rather than calling Next
            // directly.
            foreach (INetworkConnection networkConnection in networkConnections)
            {
                try
                {
                    // A connection that throws while being read is skipped, so one bad entry
                    // cannot stop the rest.
                    res.Add(new AdapterConnection(networkConnection));
                }
                catch (Exception)
                { }
            }

            return res;
        }
    }
}
