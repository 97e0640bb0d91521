/*
 * Every property calls into Win32 with the stored handle on each read, so the values follow the
 * window as it moves or hides; nothing is cached between reads.
 */
using System;
using System.Runtime.InteropServices;
using ToolboxCommon;

namespace CloseApps
{
    /// <summary>
    /// One top-level window: whether it is visible, its screen rectangle and the process that owns it.
    /// </summary>
    public class AppWindow
    {
        private readonly IntPtr _hwnd;

        public AppWindow(IntPtr hwnd)
        {
            _hwnd = hwnd;
        }

        public bool IsVisible => Win32Api.IsWindowVisible(_hwnd);

        public Win32Api.RECT WindowRect
        {
            get
            {
                Win32Api.GetWindowRect(_hwnd, out Win32Api.RECT rect);
                return rect;
            }
        }

        public int ProcessId
        {
            get
            {
                // GetWindowThreadProcessId returns the owning thread's id, which is dropped here;
                // only the process id written to the out parameter is kept.
                GetWindowThreadProcessId(_hwnd, out int processId);
                return processId;
            }
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);
    }
}
