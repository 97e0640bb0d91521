/*
 * Shows and hides a window with the system's charm-panel transition, using DWM entry points
 * imported by ordinal. Both paths first compute a target rectangle from the primary monitor's work
 * area converted to physical pixels, then wrap DwmTransitionWindowWithRects in a begin and end
 * transition request pair. Showing cloaks the window before it is made visible so nothing is drawn
 * until the transition runs, then uncloaks it; hiding runs the transition, cloaks the window, and
 * only then hides it.
 */
using System;
using System.Runtime.InteropServices;
using ToolboxCommon;

namespace Agent
{
	internal static class DwmAnimation
	{
		private const int CCHDEVICENAME = 32;
		#region api stuff
		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr GetModuleHandle(string lpModuleName);

		[DllImport("kernel32", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true)]
		private static extern IntPtr GetProcAddress(IntPtr hModule, IntPtr procName);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern bool GetMonitorInfo(IntPtr hMonitor, ref MonitorInfoEx lpmi);

		[DllImport("user32.dll")]
		private static extern IntPtr MonitorFromWindow(IntPtr hwnd, UInt32 dwFlags);

		[DllImport("user32.dll")]
		private static extern bool ShowWindow(IntPtr hWnd, uint nCmdShow);

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		internal struct MonitorInfoEx
		{
			internal int Size;
			internal Win32Api.RECT Monitor;
			internal Win32Api.RECT WorkArea;
			internal UInt32 Flags;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHDEVICENAME)]
			internal String DeviceName;
			internal void Init()
			{
				// Size works out as 4 for Size, 16 for each of the two RECTs and 4 for Flags,
				// giving 40, plus 32 characters of two bytes each for DeviceName, so 104 bytes,
				// matching the Unicode form of the struct that CharSet.Auto selects.
				this.Size = 40 + 2 * CCHDEVICENAME;
				this.DeviceName = String.Empty;
			}
		}

		[DllImport("dwmapi.dll")]
		private static extern int DwmSetWindowAttribute(IntPtr hwnd, UInt32 attr, ref UInt32 attrValue, int attrSize);

		[DllImport("dwmapi.dll", EntryPoint = "#138")]
		private static extern UInt32 DwmBeginTransitionRequest(UInt32 val);

		[DllImport("dwmapi.dll", EntryPoint = "#140")]
		private static extern UInt32 DwmEndTransitionRequest(UInt32 val);

		[DllImport("dwmapi.dll", EntryPoint = "#141")]
		private static extern UInt32 DwmTransitionWindowWithRects(IntPtr hwnd, UInt32 flags, IntPtr beginSource, IntPtr beginDestination, IntPtr endSource, IntPtr endDestination, ref Win32Api.RECT clip);

		[DllImport("User32.dll")]
		private static extern Boolean LogicalToPhysicalPointForPerMonitorDPI(IntPtr hwnd, ref Win32Api.POINT pt);

		private static readonly UInt32 MONITOR_DEFAULTTOPRIMARY = 0x00000001;
		private static readonly UInt32 DWMTARGET_CHARMPANEL = 0x0000002A;
		private static readonly UInt32 DWMWA_CLOAK = 0x0000000D;
		private static readonly UInt32 SW_HIDE = 0;
		private static readonly UInt32 SW_SHOWDEFAULT = 10;
		#endregion

		#region helper functions
		private static Win32Api.RECT getMonitorRect(IntPtr handle)
		{
			// A null window with MONITOR_DEFAULTTOPRIMARY yields the primary monitor.
			IntPtr hMonitor = MonitorFromWindow(IntPtr.Zero, MONITOR_DEFAULTTOPRIMARY);
			MonitorInfoEx monitorInfo = new MonitorInfoEx();
			monitorInfo.Init();
			GetMonitorInfo(hMonitor, ref monitorInfo);

			Win32Api.POINT topLeft = new Win32Api.POINT() { x = monitorInfo.WorkArea.left, y = monitorInfo.WorkArea.top };
			Win32Api.POINT bottomRight = new Win32Api.POINT() { x = monitorInfo.WorkArea.right, y = monitorInfo.WorkArea.bottom };
			
			//on windows 10, values should be transformed due to different display zoom, see: https://msdn.microsoft.com/en-us/library/dn469266(v=vs.85).aspx#perMonitoring
			LogicalToPhysicalPointForPerMonitorDPI(IntPtr.Zero, ref topLeft);
			LogicalToPhysicalPointForPerMonitorDPI(IntPtr.Zero, ref bottomRight);

			// The rectangle is rebuilt from the converted corners, so it holds physical pixels
			// rather than the logical coordinates GetMonitorInfo returned.
			Win32Api.RECT workArea = new Win32Api.RECT() { left = topLeft.x, top = topLeft.y, right = bottomRight.x, bottom = bottomRight.y };
			return workArea;
		}

		/// <summary>
		/// The attribute value is a 32-bit flag, hence the size of 4; 1 cloaks the window and 0
		/// uncloaks it.
		/// </summary>
		private static void cloakWindow(IntPtr handle, uint cloak)
		{
			//hides window if used with damned non-designed-for-public api windows 10
			DwmSetWindowAttribute(handle, DWMWA_CLOAK, ref cloak, 4);
		}

		#endregion
		internal static void showWindow(System.IntPtr handle)
		{
			Win32Api.RECT workArea = getMonitorRect(handle);
			cloakWindow(handle, 1);//hide window, or transition service will draw it immediately
			ShowWindow(handle, SW_SHOWDEFAULT);//actually draw it in layout with cloak = 1.
			// Begin and end of this transition take the same value, and the transition call
			// between them animates the window into the work area rectangle.
			DwmBeginTransitionRequest(82);
			DwmTransitionWindowWithRects(
				handle,
				DWMTARGET_CHARMPANEL | (0x22u << 24),
				IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero,
				ref workArea);
			cloakWindow(handle, 0);//show window
			DwmEndTransitionRequest(82);
		}

		internal static void hideWindow(System.IntPtr handle)
		{
			Win32Api.RECT workArea = getMonitorRect(handle);
			DwmBeginTransitionRequest(83);
			DwmTransitionWindowWithRects(
				handle,
				DWMTARGET_CHARMPANEL | (0x22u << 24),
				IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero,
				ref workArea);
			cloakWindow(handle, 1);//hide window
			DwmEndTransitionRequest(83);
			// The window is hidden only after it has been cloaked and the transition request has
			// ended.
			ShowWindow(handle, SW_HIDE);
		}
	}
}
