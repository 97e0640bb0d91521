/*
 * Repeats the IWpnSettingsEndpoint members in the same slot order under another GUID, so each
 * method maps to the same native vtable position.
 */
using System.Runtime.InteropServices;

namespace ToolboxCommon
{
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("FF94EA7E-7D6C-406E-826E-0AD128677B50")]
    public interface IWpnSettingsEndpoint10
    {
        /// <summary>
        /// appId crosses as a null-terminated UTF-16 pointer, as in IWpnSettingsEndpoint.
        /// </summary>
        void QueryAppSetting([In, MarshalAs(UnmanagedType.LPWStr)] string appId, [In] int setting, out int value);

        void QueryGlobalSetting([In] int setting, out int value, out int changedReason);

        void ChangeAppSetting([In, MarshalAs(UnmanagedType.LPWStr)] string appId, [In] int setting, [In] int value);

        void ChangeGlobalSetting([In] int setting, [In] int value);
    }
}
