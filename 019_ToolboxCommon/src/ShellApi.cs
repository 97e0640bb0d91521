using System;
using System.IO;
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

        /// <summary>
        /// Writes the shortcut linkPath that starts target with args, through the shell's folder
        /// items (Shell.Application), which need the .lnk file to exist first.
        /// </summary>
        public static bool CreateShortcut(string target, string linkPath, string args, string description)
        {
            try
            {
                File.Create(linkPath).Close();
                Type shellType = Type.GetTypeFromProgID("Shell.Application");
                dynamic shell = Activator.CreateInstance(shellType);
                dynamic link = shell.NameSpace(Path.GetDirectoryName(linkPath)).Items().Item(Path.GetFileName(linkPath)).GetLink;
                link.Path = target;
                link.Arguments = args;
                link.Description = description;
                link.Save();
                return true;
            }
            catch (Exception e)
            {
                Logging.PTLog("Can't create shortcut for {0} in {1}.\n{2}", target, linkPath, e);
                return false;
            }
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
