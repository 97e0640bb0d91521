/*
 * Kinds of network connection, with fixed numeric values and Other as the zero default.
 */
namespace NetworkUsage
{
    public enum NetworkChannelType
    {
        Other = 0,
        Ethernet = 1,
        Wifi = 2,
        HotSpot = 3,
        Bluetooth = 4
    };
}
