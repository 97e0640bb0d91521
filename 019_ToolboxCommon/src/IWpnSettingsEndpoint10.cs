using System.Runtime.InteropServices;

namespace ToolboxCommon
{
    /// <summary>
    /// This mirrors IWpnSettingsEndpoint under a different GUID. The method order must stay
    /// identical to it.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("FF94EA7E-7D6C-406E-826E-0AD128677B50")]
    public interface IWpnSettingsEndpoint10
    {
        void QueryAppSetting([In, MarshalAs(UnmanagedType.LPWStr)] string p1, [In] int p2, out int p3);

        void QueryGlobalSetting([In] int p1, out int p2, out int p3);

        void ChangeAppSetting([In, MarshalAs(UnmanagedType.LPWStr)] string p1, [In] int p2, [In] int p3);

        void ChangeGlobalSetting([In] int p1, [In] int p2);
    }
}
