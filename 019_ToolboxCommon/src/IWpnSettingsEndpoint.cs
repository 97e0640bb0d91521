using System.Runtime.InteropServices;

namespace ToolboxCommon
{
    /// <summary>
    /// The vtable order of these methods is fixed by the native interface. The parameters are
    /// passed straight through to the native calls.
    /// </summary>
    [Guid("241D6316-3467-4A6D-9EFB-D5DBC0CC327C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWpnSettingsEndpoint
    {
        void QueryAppSetting([In, MarshalAs(UnmanagedType.LPWStr)] string p1, [In] int p2, out int p3);

        void QueryGlobalSetting([In] int p1, out int p2, out int p3);

        void ChangeAppSetting([In, MarshalAs(UnmanagedType.LPWStr)] string p1, [In] int p2, [In] int p3);

        void ChangeGlobalSetting([In] int p1, [In] int p2);
    }
}
