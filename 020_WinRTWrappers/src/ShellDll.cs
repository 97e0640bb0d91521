/*
 * Looks up the application ID that the shell associates with the current process through a COM
 * app-resolver interface, and falls back to the caller's string when none is returned.
 */
using System;
using System.Runtime.InteropServices;

namespace WinRTWrappers {
	/// <summary>Contains interop for functions required to translate back-foreground processes from Desktop Bridge apps.</summary>
	internal static partial class ShellDll {
		internal static string GetCurrentAppID(string fallback) {
			string ID = fallback;
			IAppResolver8 resolver8 = (IAppResolver8)new StartMenuCacheAndAppResolver();
			IntPtr appPtr = IntPtr.Zero;
			resolver8.GetAppIDForProcess(System.Diagnostics.Process.GetCurrentProcess().Id, out appPtr, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
			// A zero pointer leaves ID as the fallback; otherwise the wide string is copied into
			// managed memory before its COM task allocation is freed.
			if (appPtr != IntPtr.Zero) {
				ID = Marshal.PtrToStringUni(appPtr);
				Marshal.FreeCoTaskMem(appPtr);
			}
			return ID;
		}

		[ComImport, Guid("de25675a-72de-44b4-9373-05170450c140"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		private interface IAppResolver8 {
			/// <summary>
			/// COM maps methods to vtable slots in declaration order, so these unused methods keep
			/// GetAppIDForProcess in its slot.
			/// </summary>
			void GetAppIDForShortcut(IntPtr shellItem, out IntPtr appID);
			void GetAppIDForShortcutObject(IntPtr shellLink, IntPtr shellItem, out IntPtr appID);
			void GetAppIDForWindow(IntPtr hwnd, out IntPtr appID, IntPtr p1, IntPtr p2, IntPtr p3);
			void GetAppIDForProcess(int pid, out IntPtr appID, IntPtr p1, IntPtr p2, IntPtr p3);
		}
	}
}
