using System;
using System.Runtime.InteropServices;

namespace ToolboxCommon
{
    /// <summary>
    /// Shell interop: the application user model ID that the shell resolves for this process.
    /// </summary>
    public static class ShellApi
    {
        /// <summary>
        /// Returns the app ID the shell resolves for this process, or the given fallback when it
        /// resolves none.
        /// </summary>
        public static string GetCurrentAppID(string fallback = null)
        {
            string ID = fallback;
            IAppResolver8 resolver8 = (IAppResolver8)new StartMenuCacheAndAppResolver();
            IntPtr appPtr = IntPtr.Zero;
            resolver8.GetAppIDForProcess(System.Diagnostics.Process.GetCurrentProcess().Id, out appPtr, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            if (appPtr != IntPtr.Zero)
            {
                ID = Marshal.PtrToStringUni(appPtr);
                // The string is allocated by COM, so it is freed once copied.
                Marshal.FreeCoTaskMem(appPtr);
            }
            return ID;
        }

        [ComImport, Guid("660b90c8-73a9-4b58-8cae-355b7f55341b")]
        private class StartMenuCacheAndAppResolver
        {
        }

        [ComImport, Guid("de25675a-72de-44b4-9373-05170450c140"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IAppResolver8
        {
            /// <summary>
            /// Members must stay in this order, since COM calls go by vtable position, not by name.
            /// </summary>
            void GetAppIDForShortcut(IntPtr shellItem, out IntPtr appID);
            void GetAppIDForShortcutObject(IntPtr shellLink, IntPtr shellItem, out IntPtr appID);
            void GetAppIDForWindow(IntPtr hwnd, out IntPtr appID, IntPtr p1, IntPtr p2, IntPtr p3);
            void GetAppIDForProcess(int pid, out IntPtr appID, IntPtr p1, IntPtr p2, IntPtr p3);
        }
    }
}
