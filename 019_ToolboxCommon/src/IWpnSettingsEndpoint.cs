/*
 * Declares an IUnknown COM interface for reading and changing per-app and global integer settings;
 * without PreserveSig, a failing HRESULT surfaces as a COMException.
 */
using System.Runtime.InteropServices;

namespace ToolboxCommon
{
    [Guid("241D6316-3467-4A6D-9EFB-D5DBC0CC327C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWpnSettingsEndpoint
    {
        /// <summary>
        /// appId crosses as a null-terminated UTF-16 pointer.
        /// </summary>
        void QueryAppSetting([In, MarshalAs(UnmanagedType.LPWStr)] string appId, [In] int setting, out int value);

        void QueryGlobalSetting([In] int setting, out int value, out int changedReason);

        void ChangeAppSetting([In, MarshalAs(UnmanagedType.LPWStr)] string appId, [In] int setting, [In] int value);

        void ChangeGlobalSetting([In] int setting, [In] int value);
    }
}
