/*
 * Lists the network interfaces that are up and not loopback by calling the Windows IP Helper
 * functions, pairing each adapter's address record with its interface statistics row.
 * getActiveEntities fills an unmanaged buffer owned by the instance with GetAdaptersAddresses,
 * growing it while the call reports overflow. It then walks the native linked list through each
 * node's Next pointer, copies every node into IP_ADAPTER_ADDRESSES, and fetches the matching
 * MIB_IF_ROW2 with GetIfEntry2 by interface index. The buffer is allocated in the constructor,
 * reused and possibly enlarged by later calls, and freed in the finalizer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace NetworkUsage
{
	internal class IPHLApi
	{
		internal const int MAX_INTERFACE_NAME_LEN = 256;
		internal const int MAXLEN_PHYSADDR = 8;
		internal const int MAXLEN_IFDESCR = 256;
		/// <summary>
		/// Sizes the inline PhysicalAddress array of IP_ADAPTER_ADDRESSES; PhysicalAddressLength
		/// tells how many of these bytes are valid.
		/// </summary>
		internal const int MAX_ADAPTER_ADDRESS_LENGTH = 8;
		// The maximal size of description buffer is 256 bytes.
		internal const int IF_MAX_STRING_SIZE = 256;
		// The maximal size of physical address is 32 bytes.
		internal const int IF_MAX_PHYS_ADDRESS_LENGTH = 32;
		/// <summary>
		/// Win32 result meaning the buffer is too small; in that case GetAdaptersAddresses writes
		/// the required byte count back through SizePointer, which the retry loop in
		/// getActiveEntities relies on.
		/// </summary>
		internal const uint ERROR_BUFFER_OVERFLOW = 111;
		/// <summary>
		/// Sizes the inline Dhcpv6ClientDuid array; Dhcpv6ClientDuidLength gives the used part.
		/// </summary>
		internal const int MAX_DHCPV6_DUID_LENGTH = 130;

		/// <summary>
		/// getActiveEntities passes Family 0 (AF_UNSPEC, both IPv4 and IPv6) and Flags 0; a result
		/// of 0 means the buffer now holds the first list node.
		/// </summary>
		[DllImport("iphlpapi.dll", EntryPoint = "GetAdaptersAddresses", ExactSpelling = true, SetLastError = true)]
		internal static extern uint GetAdaptersAddresses(
			uint Family,
			uint Flags,
			IntPtr Reserved,
			IntPtr AdapterAddresses,
			ref uint SizePointer);

		/// <summary>
		/// PtrToStructure copies this record field by field in declaration order, so every field
		/// must keep the native order and size; removing or reordering one shifts all later fields.
		/// String fields are read from native pointers, ANSI for AdapterName and UTF-16 for the
		/// rest.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct IP_ADAPTER_ADDRESSES
		{
			internal uint Length;
			internal uint IfIndex;
			/// <summary>
			/// Address of the next adapter record inside the same buffer; zero ends the list.
			/// </summary>
			internal IntPtr Next;
			[MarshalAs(UnmanagedType.LPStr)]
			internal string AdapterName;
			internal IntPtr FirstUnicastAddress;
			internal IntPtr FirstAnycastAddress;
			internal IntPtr FirstMulticastAddress;
			internal IntPtr FirstDnsServerAddress;
			[MarshalAs(UnmanagedType.LPWStr)]
			internal string DnsSuffix;
			[MarshalAs(UnmanagedType.LPWStr)]
			internal string Description;
			[MarshalAs(UnmanagedType.LPWStr)]
			internal string FriendlyName;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_ADAPTER_ADDRESS_LENGTH)]
			internal byte[] PhysicalAddress;
			internal uint PhysicalAddressLength;
			internal IP_ADAPTER_FLAGS Flags;
			internal uint Mtu;
			internal IFTYPE IfType;
			internal IF_OPER_STATUS OperStatus;
			internal uint Ipv6IfIndex;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			internal SCOPE_LEVEL[] ZoneIndices;
			internal IntPtr FirstPrefix;
			internal ulong TrasmitLinkSpeed;
			internal ulong ReceiveLinkSpeed;
			internal IntPtr FirstWinsServerAddress;
			internal IntPtr FirstGatewayAddress;
			internal uint Ipv4Metric;
			internal uint Ipv6Metric;
			internal NET_LUID Luid;
			internal SOCKET_ADDRESS Dhcpv4Server;
			internal uint CompartmentId;
			internal Guid NetworkGuid;
			internal NET_IF_CONNECTION_TYPE ConnectionType;
			internal TUNNEL_TYPE TunnelType;
			internal SOCKET_ADDRESS Dhcpv6Server;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_DHCPV6_DUID_LENGTH)]
			internal byte[] Dhcpv6ClientDuid;
			internal uint Dhcpv6ClientDuidLength;
			internal uint Dhcpv6Iaid;
			internal IntPtr FirstDnsSuffix;
		}

		internal enum SCOPE_LEVEL : uint
		{
			ScopeLevelInterface = 0x1,
			ScopeLevelLink = 0x2,
			ScopeLevelSubnet = 0x3,
			ScopeLevelAdmin = 0x4,
			ScopeLevelSite = 0x5,
			ScopeLevelOrganization = 0x8,
			ScopeLevelGlobal = 0xe,
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct NET_LUID
		{
			internal ulong Value;
		}

		[StructLayout(LayoutKind.Sequential, Size = 8)]
		internal struct SOCKET_ADDRESS
		{
			internal IntPtr lpSockaddr;
			internal int iSockaddrLength;
		}

		internal enum NET_IF_CONNECTION_TYPE: uint
		{
			NET_IF_CONNECTION_DEDICATED = 1,
			NET_IF_CONNECTION_PASSIVE = 2,
			NET_IF_CONNECTION_DEMAND = 3,
			NET_IF_CONNECTION_MAXIMUM = 4,
		}

		internal enum TUNNEL_TYPE: uint
		{
			TUNNEL_TYPE_NONE = 0,
			TUNNEL_TYPE_OTHER = 1,
			TUNNEL_TYPE_DIRECT = 2,
			TUNNEL_TYPE_6TO4 = 11,
			TUNNEL_TYPE_ISATAP = 13,
			TUNNEL_TYPE_TEREDO = 14,
			TUNNEL_TYPE_IPHTTPS = 15,
		}

		[Flags]
		internal enum IP_ADAPTER_FLAGS: uint
		{
			IP_ADAPTER_DDNS_ENABLED = 0x00000001,
			IP_ADAPTER_REGISTER_ADAPTER_SUFFIX = 0x00000002,
			IP_ADAPTER_DHCP_ENABLED = 0x00000004,
			IP_ADAPTER_RECEIVE_ONLY = 0x00000008,
			IP_ADAPTER_NO_MULTICAST = 0x00000010,
			IP_ADAPTER_IPV6_OTHER_STATEFUL_CONFIG = 0x00000020,
			IP_ADAPTER_NETBIOS_OVER_TCPIP_ENABLED = 0x00000040,
			IP_ADAPTER_IPV4_ENABLED = 0x00000080,
			IP_ADAPTER_IPV6_ENABLED = 0x00000100,
			IP_ADAPTER_IPV6_MANAGE_ADDRESS_CONFIG = 0x00000200
		}

		/// <summary>
		/// With CharSet.Unicode, each ByValTStr string is an inline UTF-16 array of
		/// IF_MAX_STRING_SIZE + 1 characters, the extra one for the terminator.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct MIB_IF_ROW2
		{
			internal ulong InterfaceLuid;
			internal uint InterfaceIndex;
			internal Guid InterfaceGuid;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = IF_MAX_STRING_SIZE + 1)]
			internal string Alias;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = IF_MAX_STRING_SIZE + 1)]
			internal string Description;

			internal uint physicalAddressLength;

			[MarshalAs(UnmanagedType.ByValArray, SizeConst = IF_MAX_PHYS_ADDRESS_LENGTH)]
			internal byte[] PhysicalAddress;

			[MarshalAs(UnmanagedType.ByValArray, SizeConst = IF_MAX_PHYS_ADDRESS_LENGTH)]
			internal byte[] PermanentPhysicalAddress;

			internal uint Mtu;

			internal IFTYPE Type;

			internal uint TunnelType;
			internal uint MediaType;
			internal NDIS_PHYSICAL_MEDIUM PhysicalMediumType;
			internal uint AccessType;
			internal uint DirectionType;
			/// <summary>
			/// One byte of packed flags, so the following fields depend on the native padding after
			/// it.
			/// </summary>
			internal byte InterfaceAndOperStatusFlags;
			internal IF_OPER_STATUS OperStatus;
			internal uint AdminStatus;
			internal NET_IF_MEDIA_CONNECT_STATE MediaConnectState;
			internal Guid NetworkGuid;
			internal uint ConnectionType;
			internal ulong TransmitLinkSpeed;
			internal ulong ReceiveLinkSpeed;
			internal ulong InOctets;
			internal ulong InUcastPkts;
			internal ulong InNUcastPkts;
			internal ulong InDiscards;
			internal ulong InErrors;
			internal ulong InUnknownProtos;
			internal ulong InUcastOctets;
			internal ulong InMulticastOctets;
			internal ulong InBroadcastOctets;
			internal ulong OutOctets;
			internal ulong OutUcastPkts;
			internal ulong OutNUcastPkts;
			internal ulong OutDiscards;
			internal ulong OutErrors;
			internal ulong OutUcastOctets;
			internal ulong OutMulticastOctets;
			internal ulong OutBroadcastOctets;
			internal ulong OutQLen;

			/// <summary>
			/// All fields start zeroed and only InterfaceIndex is set; with InterfaceLuid left at
			/// zero, GetIfEntry2 identifies the interface by its index.
			/// </summary>
			internal MIB_IF_ROW2(uint interfaceIndex)
			{
				this = new MIB_IF_ROW2();
				InterfaceIndex = interfaceIndex;
			}
		}

		internal enum IFTYPE: uint
		{
			IF_TYPE_OTHER = 1,
			IF_TYPE_ETHERNET_CSMACD = 6,
			IF_TYPE_ISO88025_TOKENRING = 9,
			IF_TYPE_PPP = 23,
			IF_TYPE_SOFTWARE_LOOPBACK = 24,
			IF_TYPE_ATM = 37,
			IF_TYPE_IEEE80211 = 71,
			IF_TYPE_TUNNEL = 131,
			IF_TYPE_IEEE1394 = 144,
		}

		internal enum IF_OPER_STATUS: uint
		{
			IfOperStatusUp = 1,
			IfOperStatusDown,
			IfOperStatusTesting,
			IfOperStatusUnknown,
			IfOperStatusDormant,
			IfOperStatusNotPresent,
			IfOperStatusLowerLayerDown,
		}

		internal enum INTERNAL_IF_OPER_STATUS: uint
		{
			IF_OPER_STATUS_NON_OPERATIONAL = 0,
			IF_OPER_STATUS_UNREACHABLE = 1,
			IF_OPER_STATUS_DISCONNECTED = 2,
			IF_OPER_STATUS_CONNECTING = 3,
			IF_OPER_STATUS_CONNECTED = 4,
			IF_OPER_STATUS_OPERATIONAL = 5
		}

		internal enum NET_IF_MEDIA_CONNECT_STATE
		{
			MediaConnectStateUnknown = 0,
			MediaConnectStateConnected = 1,
			MediaConnectStateDisconnected = 2
		}

		internal enum NDIS_PHYSICAL_MEDIUM
		{
			NdisPhysicalMediumUnspecified = 0,
			NdisPhysicalMediumWirelessLan = 1,
			NdisPhysicalMediumCableModem = 2,
			NdisPhysicalMediumPhoneLine = 3,
			NdisPhysicalMediumPowerLine = 4,
			NdisPhysicalMediumDSL = 5, // includes ADSL and UADSL (G.Lite)
			NdisPhysicalMediumFibreChannel = 6,
			NdisPhysicalMedium1394 = 7,
			NdisPhysicalMediumWirelessWan = 8,
			NdisPhysicalMediumNative802_11 = 9,
			NdisPhysicalMediumBluetooth = 10,
			NdisPhysicalMediumInfiniband = 11,
			NdisPhysicalMediumWiMax = 12,
			NdisPhysicalMediumUWB = 13,
			NdisPhysicalMedium802_3 = 14,
			NdisPhysicalMedium802_5 = 15,
			NdisPhysicalMediumIrda = 16,
			NdisPhysicalMediumWiredWAN = 17,
			NdisPhysicalMediumWiredCoWan = 18,
			NdisPhysicalMediumOther = 19
		}

		/// <summary>
		/// Returns 0 on success, filling the rest of Row in place.
		/// </summary>
		[DllImport("iphlpapi.dll", EntryPoint = "GetIfEntry2", ExactSpelling = true, SetLastError = true)]
		internal static extern uint GetIfEntry2(ref MIB_IF_ROW2 Row);

		/// <summary>
		/// The buffer pointer and size belong to each instance. The size
		/// grows when the native call reports that more room is needed.
		/// </summary>
		IntPtr _buff = IntPtr.Zero;
		/// <summary>
		/// Starting size in bytes. It is replaced by the size GetAdaptersAddresses reports, so
		/// after one overflow to, say, 20000 bytes, later calls start at 20000.
		/// </summary>
		uint _buffSize = 16384;

		internal IPHLApi()
		{
			// 16k should be enough for all of cases
			_buff = Marshal.AllocHGlobal((int)_buffSize);
		}

		/// <summary>
		/// Frees the current pointer, which ReAllocHGlobal may have moved since the constructor.
		/// </summary>
		~IPHLApi()
		{
			Marshal.FreeHGlobal(_buff);
		}

		/// <summary>
		/// Holds copies of both native records for one interface; Id comes from the GUID in the
		/// interface row.
		/// </summary>
		internal class NetworkEntityRaw
		{
			internal Guid Id => InterfaceInfo.InterfaceGuid;
			internal IP_ADAPTER_ADDRESSES AdapterInfo { get; private set; }
			internal MIB_IF_ROW2 InterfaceInfo { get; private set; }
			internal NetworkEntityRaw(IP_ADAPTER_ADDRESSES adapterInfo, MIB_IF_ROW2 iface)
			{
				AdapterInfo = adapterInfo;
				InterfaceInfo = iface;
			}
		}

		/// <summary>
		/// Returns one entry per adapter that is up, is not software loopback and whose GetIfEntry2
		/// call succeeds; any other failure of the adapter query yields an empty list.
		/// </summary>
		internal List<NetworkEntityRaw> getActiveEntities()
		{
			var ret = new List<NetworkEntityRaw>();
			var retVal = GetAdaptersAddresses(0, 0, IntPtr.Zero, _buff, ref _buffSize);
			// Reallocates to the reported size and retries. It loops because the adapter list can
			// grow between calls, so the second attempt may overflow again.
			while (retVal == ERROR_BUFFER_OVERFLOW)
			{
				_buff = Marshal.ReAllocHGlobal(_buff, (IntPtr)_buffSize);
				retVal = GetAdaptersAddresses(0, 0, IntPtr.Zero, _buff, ref _buffSize);
			}
			// Any nonzero result other than overflow ends with an empty list.
			if (retVal != 0)
			{
				return ret;
			}
			var currPtr = _buff;
			while (currPtr != IntPtr.Zero)
			{
				var adaptAddr = Marshal.PtrToStructure<IP_ADAPTER_ADDRESSES>(currPtr);
				// Advancing before the filter keeps the continue below from rereading the same
				// node forever.
				currPtr = adaptAddr.Next;
				if ((adaptAddr.OperStatus != IF_OPER_STATUS.IfOperStatusUp)
					|| (adaptAddr.IfType == IFTYPE.IF_TYPE_SOFTWARE_LOOPBACK))
					continue;
				var i = new MIB_IF_ROW2(adaptAddr.IfIndex);
				// Adapters whose interface row cannot be read are left out instead of failing the
				// whole list.
				if (GetIfEntry2(ref i) == 0)
				{
					ret.Add(new NetworkEntityRaw(adaptAddr, i));
				}
			}

			return ret;
		}
	}
}
