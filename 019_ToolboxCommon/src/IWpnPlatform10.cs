/*
 * Declares the same five endpoint factories as IWpnPlatform under a different GUID, so a cast from
 * the COM object queries for this identifier instead.
 */
using System;
using System.Runtime.InteropServices;

namespace ToolboxCommon
{
    [Guid("DF8E9480-CA73-448E-B8F0-DA000F581428")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport]
    public interface IWpnPlatform10
    {
        /// <summary>
        /// Order fixes the vtable slot; reordering would call the wrong native method.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        object CreateAppEndpoint();
        [return: MarshalAs(UnmanagedType.Interface)]
        object CreatePresentationEndpoint();
        [return: MarshalAs(UnmanagedType.Interface)]
        object CreateRegistrationEndpoint();
        [return: MarshalAs(UnmanagedType.Interface)]
        object CreateSettingsEndpoint();
        [return: MarshalAs(UnmanagedType.Interface)]
        object CreateIdleTaskEndpoint();
    }
}
