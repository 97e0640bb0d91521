using System.Runtime.InteropServices;

namespace NetworkUsage
{
    internal partial class AdapterConnection
    {
        /// <summary>
        /// The Network List Manager coclass that INetworkListManager names.
        /// </summary>
        [ComImport]
        [Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B")]
        internal class NetworkListManager
        {
        }
    }
}
