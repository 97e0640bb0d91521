/*
 * Imports a COM interface by GUID whose methods each return an endpoint interface pointer, wrapped
 * as a runtime-callable object.
 */
using System;
using System.Runtime.InteropServices;

namespace ToolboxCommon
{
    [Guid( "9FA045CB-B9B3-47BA-842F-E2AB458F2B0C" )]
    [InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
    [ComImport]
    public interface IWpnPlatform
    {
        /// <summary>
        /// IUnknown-based methods are called by vtable slot, so declaration order must not change.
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
