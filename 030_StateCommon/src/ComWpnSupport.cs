using System;
using System.Linq;
using System.Runtime.InteropServices;

// This file contains the undocumented or unpublished interfaces to the COM objects in wpnclient.dll.
// Some of these were pieced together from the xml-formatted metadata in that same dll.

namespace StateCommon {
    /// <summary>
    /// For IUnknown-based interfaces, methods map to vtable slots in declaration order. Reordering
    /// or inserting members calls the wrong native method.
    /// </summary>
    [ComImport, Guid("9FA045CB-B9B3-47BA-842F-E2AB458F2B0C"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWpnPlatform {
        [return: MarshalAs(UnmanagedType.Interface)]
        object CreateAppEndpoint();
        [return: MarshalAs(UnmanagedType.Interface)]
        object CreatePresentationEndpoint();
        [return: MarshalAs(UnmanagedType.Interface)]
        object CreateRegistrationEndpoint();
        [return: MarshalAs(UnmanagedType.Interface)]
        object /* IWpnSettingsEndpoint */ CreateSettingsEndpoint();
        /// <summary>
        /// Leaving out trailing members is harmless because earlier slots keep their positions.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        object CreateIdleTaskEndpoint();
        // Missing the GetCapabilities() call
    };

    [ComImport, Guid("241D6316-3467-4A6D-9EFB-D5DBC0CC327C"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWpnSettingsEndpoint {
        void QueryAppSetting(
            [In, MarshalAs(UnmanagedType.LPWStr)] String appId,
            [In] int setting,
            out int value);

        /// <summary>
        /// value receives the setting's value, which callers read as enabled when nonzero.
        /// Callers ignore changedReason.
        /// </summary>
        void QueryGlobalSetting(
            [In] int setting,
            out int value, out int changedReason);

        void ChangeAppSetting(
            [In, MarshalAs(UnmanagedType.LPWStr)] String appId,
            [In] int setting, [In] int value);

        /// <summary>
        /// Callers pass 1 as value to enable and 0 to disable.
        /// </summary>
        void ChangeGlobalSetting(
            [In] int setting, [In] int value);
    };

    // For Win10
    [ComImport, Guid("DF8E9480-CA73-448E-B8F0-DA000F581428"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWpnPlatform10 {
        /// <summary>
        /// Same slot layout as IWpnPlatform under a different GUID; NotificationSettings tries this
        /// one first.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        object CreateAppEndpoint();
        [return: MarshalAs(UnmanagedType.Interface)]
        object CreatePresentationEndpoint();
        [return: MarshalAs(UnmanagedType.Interface)]
        object CreateRegistrationEndpoint();
        [return: MarshalAs(UnmanagedType.Interface)]
        object /* IWpnSettingsEndpoint10 */ CreateSettingsEndpoint();
        [return: MarshalAs(UnmanagedType.Interface)]
        object CreateIdleTaskEndpoint();
        // Not in win7--missing the GetCapabilities() call
    };

    /// <summary>
    /// Same layout as IWpnSettingsEndpoint; obtained by casting the result of
    /// IWpnPlatform10.CreateSettingsEndpoint.
    /// </summary>
    [ComImport, Guid("FF94EA7E-7D6C-406E-826E-0AD128677B50"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWpnSettingsEndpoint10 {
        void QueryAppSetting(
            [In, MarshalAs(UnmanagedType.LPWStr)] String appId,
            [In] int setting,
            out int value);

        void QueryGlobalSetting(
            [In] int setting,
            out int value, out int changedReason);

        void ChangeAppSetting(
            [In, MarshalAs(UnmanagedType.LPWStr)] String appId,
            [In] int setting, [In] int value);

        void ChangeGlobalSetting(
            [In] int setting, [In] int value);
    };

}
