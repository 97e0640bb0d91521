/*
 * Places the picking preview next to the cursor on whichever monitor holds it. Each monitor's
 * bounds and DPI scale are cached by handle. The main window hides while a pick runs and comes
 * back when PickWindow closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using ToolboxCommon;

namespace MeasureColor
{
    public static class CursorHelper
    {
        internal class Monitor
        {
            internal IntPtr handle;
            internal Rect rect;
            internal DpiScale dpi;
        }

        /// <summary>
        /// This is the pixel gap kept between the cursor and the preview, and between the preview
        /// and the monitor edges.
        /// </summary>
        internal const int CURSOR_SHIFT = 14;

        [DllImport("Shcore.dll", SetLastError = true)]
        static extern uint GetDpiForMonitor(IntPtr hmonitor, int dpiType, out int dpiX, out int dpiY);

        // help functions to get monitor
        [DllImport("User32.dll", CharSet = CharSet.Unicode)]
        public static extern bool GetMonitorInfo(IntPtr hmonitor, [In, Out] MONITORINFOEX info);

        [DllImport("User32.dll")]
        public static extern IntPtr MonitorFromPoint([In] Win32Api.POINT pt, [In] int flags);
        private const int MONITOR_DEFAULTTONEAREST = 2;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 4)]
        public class MONITORINFOEX
        {
            /// <summary>
            /// cbSize must hold the struct size before GetMonitorInfo is called.
            /// </summary>
            public int cbSize = Marshal.SizeOf(typeof(MONITORINFOEX));
            public Win32Api.RECT rcMonitor = new Win32Api.RECT();
            public Win32Api.RECT rcWork = new Win32Api.RECT();
            public int dwFlags = 0;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public char[] szDevice = new char[32];
        }

        /// <summary>
        /// Cached monitors are matched by handle, and entries are never removed.
        /// </summary>
        static List<Monitor> _monitors = new List<Monitor>();

        /// <summary>
        /// Sizes are converted to pixels with the monitor's DPI. The preview goes above and to the
        /// right of the cursor, or below it when space above is short. For example, at scale 1.5 a
        /// 60-tall control is 90 px, and a cursor at y=50 on a monitor with top 0 gives 50 &lt;
        /// 104, so y becomes 64. Offsets remove the window's margin around PreviewControl.
        /// </summary>
        internal static void setCursor(PickWindow wnd, Win32Api.POINT win32pt)
        {
            var monitor = getMonitorForPoint(win32pt);
            if (monitor == null)
                return;

            // window sizes
            double wndWidth = monitor.dpi.DpiScaleX * wnd.PreviewControl.ActualWidth;
            double wndHeight = monitor.dpi.DpiScaleY * wnd.PreviewControl.ActualHeight;

            // window empty rects
            double wndOffsetX = monitor.dpi.DpiScaleX * (wnd.ActualWidth - wnd.PreviewControl.ActualWidth) / 2;
            double wndOffsetY = monitor.dpi.DpiScaleY * (wnd.ActualHeight - wnd.PreviewControl.ActualHeight) / 2;

            // The cursor point is clamped inside the monitor's rectangle before any offsets are
            // applied.
            var pt = win32pt.toWpfPoint();
            pt.X = Math.Max(pt.X, monitor.rect.Left);
            pt.X = Math.Min(pt.X, monitor.rect.Right);
            pt.Y = Math.Max(pt.Y, monitor.rect.Top);
            pt.Y = Math.Min(pt.Y, monitor.rect.Bottom);

            double x = pt.X + CURSOR_SHIFT;
            double y = pt.Y - CURSOR_SHIFT - wndHeight;

            // we don't have enough space on the top edge for the preview window
            if (pt.Y < (monitor.rect.Top + CURSOR_SHIFT + wndHeight))
                y = pt.Y + CURSOR_SHIFT;

            // Horizontally the preview is clamped so it stays 14 px inside both monitor edges.
            x = Math.Max(x, monitor.rect.Left + CURSOR_SHIFT);
            x = Math.Min(x, monitor.rect.Right - CURSOR_SHIFT - wndWidth);

            // Only the position changes. IgnoreResize keeps the window's current size.
            Win32Api.SetWindowPos(wnd.Handle, Win32Api.HWND_TOPMOST, (int)(x - wndOffsetX), (int)(y - wndOffsetY), 0, 0, Win32Api.SetWindowPosFlags.IgnoreResize);
        }

        /// <summary>
        /// Returns the monitor nearest to the point. It returns null if there is no handle or
        /// GetMonitorInfo fails, in which case nothing is cached.
        /// </summary>
        private static Monitor getMonitorForPoint(Win32Api.POINT pt)
        {
            IntPtr hMonitor = MonitorFromPoint(pt, MONITOR_DEFAULTTONEAREST);
            if (hMonitor == IntPtr.Zero)
                return null;

            Monitor monitor = _monitors.FirstOrDefault(x => x.handle == hMonitor);
            if (monitor == null)
            {
                MONITORINFOEX info = new MONITORINFOEX();
                if (GetMonitorInfo(hMonitor, info))
                {
                    monitor = new Monitor() { handle = hMonitor, rect = info.rcMonitor.toWpfRect() };

                    GetDpiForMonitor(hMonitor, 0 /*MDT_EFFECTIVE_DPI*/, out int dpiX, out int dpiY);
                    // Effective DPI is divided by 96 to get a scale factor, so 144 DPI gives 1.5.
                    monitor.dpi = new DpiScale((double)dpiX / 96, (double)dpiY / 96);

                    _monitors.Add(monitor);
                }
            }

            return monitor;
        }
    }
}

namespace MeasureColor
{
    /// <summary>
    /// Main window: the colour panel and About. It hides while a colour is picked.
    /// </summary>
    public partial class MeasureColorWindow : ToolMainWindow
    {
        private PickWindow _pickWindow;

        public MeasureColorWindow() : base(PanelTypes.Drop)
        {
            InitializeComponent();
        }

        protected override void preparePanels(ToolPanelCollection panels)
        {
            var panel = new ColorPanel();
            panel.PickClicked += startPicking;
            panels.add(PanelTypes.Drop, panel);
            panels.add(PanelTypes.About, new AboutPanel());
        }

        /// <summary>
        /// Only one pick session runs at a time. When PickWindow closes, the field is cleared and
        /// this window is shown and activated again.
        /// </summary>
        private void startPicking()
        {
            if (_pickWindow != null)
                return;
            Hide();
            _pickWindow = new PickWindow();
            _pickWindow.Closed += (s, e) =>
            {
                _pickWindow = null;
                Show();
                restoreAndActivate();
            };
            _pickWindow.start();
        }
    }
}
