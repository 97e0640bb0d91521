/*
 * Runs a screen-wide picking session. It installs global low-level keyboard and mouse hooks and
 * shows a small crosshair popup centred on the pointer. Each mouse move recentres the popup and
 * asks the owning PickWindow to sample the color under the pointer. A left or right click samples
 * and saves. Escape cancels through Owner.finalize(false). The popup is created only after both
 * hooks are in place. close() removes the hooks and destroys the popup, and the finalizer calls it
 * as well.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using ToolboxCommon;

namespace MeasureColor
{
    // just render loupe preview window on current cursor location. Hide uninformative cursor
    internal class CursorWindow
    {
        /// <summary>
        /// This is the popup's side length in pixels. Positions subtract half of it (40) to centre
        /// the popup on a point.
        /// </summary>
        private const int WND_SIZE = 80;
        private const uint WS_EX_NOREDIRECTIONBITMAP = 0x00200000;

        // window
        private IntPtr _handle;
        /// <summary>
        /// The window class is registered once and shared by every instance. A value of 0 means it
        /// is not registered yet.
        /// </summary>
        static private ushort _wndClassAtom;
        /// <summary>
        /// The struct is static, so the WndProc delegate it holds stays referenced for as long as
        /// native code may call through the class.
        /// </summary>
        static private WNDCLASSEX _wndClass;

        private static ushort WndClassAtom
        {
            get
            {
                // Registration is lazy. If RegisterClassEx fails it returns 0, and the next access
                // tries again.
                if (_wndClassAtom == 0)
                {
                    _wndClass = WNDCLASSEX.create();
                    _wndClass.lpszClassName = "CursorWindowClass";
                    _wndClass.lpfnWndProc = new WndProc(WP);
                    // The class cursor is the system crosshair, so the pointer shows a cross over
                    // the popup.
                    _wndClass.hCursor = LoadCursor(IntPtr.Zero, IDC_CROSS);

                    _wndClassAtom = RegisterClassEx(ref _wndClass);
                }
                return _wndClassAtom;
            }
        }
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr SetWindowsHookEx(int hookType, HookProc lpfn, IntPtr hMod, uint dwThreadId);
        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);
        [DllImport("User32.dll", SetLastError = true)]
        private static extern IntPtr DefWindowProc([In] IntPtr hWnd, uint uMsg, IntPtr wParam, IntPtr lParam);
        [DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CreateWindowEx(UInt32 dwExStyle, Int32 classAtom, string lpWindowName, UInt32 dwStyle,
                                                    Int32 x, Int32 y, Int32 nWidth, Int32 nHeight, IntPtr hWndParent,
                                                    IntPtr hMenu, IntPtr hInstance, IntPtr pvParam);

        [DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U2)]
        private static extern ushort RegisterClassEx([In] ref WNDCLASSEX cls);

        [DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadCursor(IntPtr hInstance, int lpCursorName);

        [DllImport("User32.dll", SetLastError = true)]
        private static extern bool DestroyWindow(IntPtr hWnd);

        const int IDC_CROSS = 32515;

        private IntPtr _keyboardHook;
        private IntPtr _mouseHook;
        /// <summary>
        /// The hook delegates are kept in fields so the garbage collector cannot reclaim them while
        /// native hooks still point at them.
        /// </summary>
        HookProc _keyboardHandler;
        HookProc _mouseHandler;

        const int WH_KEYBOARD_LL = 13;
        [StructLayout(LayoutKind.Sequential)]
        public class KBDLLHOOKSTRUCT
        {
            public uint vkCode;
            public uint scanCode;
            public uint flags;
            public uint time;
            public UIntPtr dwExtraInfo;
        };

        const int WH_MOUSE_LL = 14;
        /// <summary>
        /// Only these three mouse messages are acted on. Every other message is passed on
        /// untouched.
        /// </summary>
        public enum MouseMessages
        {
            WM_MOUSEMOVE = 0x0200,
            WM_LBUTTONDOWN = 0x0201,
            WM_RBUTTONDOWN = 0x0204,
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MSLLHOOKSTRUCT
        {
            public Win32Api.POINT pt;
            public uint mouseData;
            public uint flags;
            public uint time;
            public IntPtr dwExtraInfo;
        }


        private delegate IntPtr WndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
        private delegate IntPtr HookProc(int code, IntPtr wParam, IntPtr lParam);

        /////////////////////////////////////////////

        private static IntPtr WP(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            return DefWindowProc(hWnd, msg, wParam, lParam);
        }

        /// <summary>
        /// Hooks come first. If either fails, no window is created and IsValid stays false. The
        /// popup's top-left is the pointer minus 40, so a pointer at (500, 300) gives (460, 260).
        /// </summary>
        internal CursorWindow(PickWindow owner)
        {
            Owner = owner;

            if (setupHooks())
            {
                Win32Api.GetCursorPos(out Win32Api.POINT win32pt);
                _handle = CreateWindowEx(WS_EX_NOREDIRECTIONBITMAP, WndClassAtom, "", Win32Api.WS_POPUP,
                                         win32pt.x - WND_SIZE / 2, win32pt.y - WND_SIZE / 2, WND_SIZE, WND_SIZE,
                                         IntPtr.Zero, IntPtr.Zero, Process.GetCurrentProcess().Handle, IntPtr.Zero);
                Win32Api.ShowWindow(_handle, (int)Win32Api.SW_SHOW);
            }
        }

        /// <summary>
        /// A thread id of 0 makes both low-level hooks global. If the mouse hook fails, the
        /// keyboard hook is released too, so no single hook stays installed.
        /// </summary>
        private bool setupHooks()
        {
            _keyboardHandler = new HookProc(keyboardHookHandler);
            _mouseHandler = new HookProc(mouseHookHandler);

            var processHandle = Process.GetCurrentProcess().Handle;
            processHandle = Process.GetCurrentProcess().MainModule.BaseAddress;
            _keyboardHook = SetWindowsHookEx(WH_KEYBOARD_LL, _keyboardHandler, processHandle, 0);
            if (_keyboardHook == IntPtr.Zero)
                return false;

            _mouseHook = SetWindowsHookEx(WH_MOUSE_LL, _mouseHandler, processHandle, 0);
            if (_mouseHook == IntPtr.Zero)
            {
                releaseHooks();
                return false;
            }
            return true;
        }

        ~CursorWindow()
        {
            close();
        }

        /// <summary>
        /// This is false when hook setup failed or after close() has run.
        /// </summary>
        internal bool IsValid => _handle != IntPtr.Zero;
        internal PickWindow Owner { get; private set; }

        /// <summary>
        /// Handles are zeroed after release, so calling this again (for example from the finalizer)
        /// does nothing more.
        /// </summary>
        internal void close()
        {
            releaseHooks();

            if (_handle != IntPtr.Zero)
            {
                DestroyWindow(_handle);
                _handle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// The first value passed is the horizontal position and the second the vertical, both
        /// shifted by 40 to centre the popup. The window is also kept topmost.
        /// </summary>
        internal void moveWindow(Win32Api.POINT center)
        {
            int top = center.x - WND_SIZE / 2;
            int left = center.y - WND_SIZE / 2;
            Win32Api.SetWindowPos(_handle, Win32Api.HWND_TOPMOST, top, left, WND_SIZE, WND_SIZE, 0);
        }

        ///////////////////////////////////////////
        // keybourd hook actions
        private IntPtr keyboardHookHandler(int code, IntPtr wParam, IntPtr lParam)
        {
            // Code 0 means the message carries an action. Only key-down events are inspected.
            if (code == 0 && wParam.ToInt32() == Win32Api.WM_KEYDOWN)
            {
                try
                {
                    var hook = Marshal.PtrToStructure<KBDLLHOOKSTRUCT>(lParam);
                    if (hook.vkCode == 27) // escape was pressed ==> finish
                    {
                        cancelCapture();
                    }
                }
                catch (Exception ex)
                {
                    // After a failure the hooks are removed, which stops further tracking for this
                    // session.
                    Logging.PTLog(string.Format("Failed to process keybourd hook message: {0}", ex));
                    releaseHooks();
                }
            }
            // The key is always passed to the next hook, so other applications still receive it.
            return CallNextHookEx(_keyboardHook, code, wParam, lParam);
        }

        /// <summary>
        /// Closing the session goes through Utils.execInDispatcher, so finalize runs via the
        /// dispatcher and not directly inside the hook callback.
        /// </summary>
        private void cancelCapture()
        {
            Utils.execInDispatcher(() =>
            {
                Owner.finalize(false);
            });
        }

        private IntPtr mouseHookHandler(int nCode, IntPtr wParam, IntPtr lParam)
        {
            // Negative codes must be passed to CallNextHookEx without processing.
            if (nCode >= 0)
            {
                try
                {
                    var mouseMessage = (MSLLHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(MSLLHOOKSTRUCT));

                    // For low-level mouse hooks, wParam holds the message id. The point is read
                    // from the struct in lParam.
                    var msg = (MouseMessages)((int)wParam);
                    switch (msg)
                    {
                        case MouseMessages.WM_MOUSEMOVE:
                            processMousePosition(mouseMessage.pt, false);
                            break;
                        // Both buttons pick and save, so either click completes a sample.
                        case MouseMessages.WM_LBUTTONDOWN:
                        case MouseMessages.WM_RBUTTONDOWN:
                            processMousePosition(mouseMessage.pt, true);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Logging.PTLog(string.Format("Failed to process keybourd hook message: {0}", ex));
                    releaseHooks();
                }
            }

            // Clicks and moves are passed on, not swallowed.
            return CallNextHookEx(_mouseHook, nCode, wParam, lParam);
        }

        /// <summary>
        /// The popup follows the pointer first, then the owner samples at the same screen point.
        /// </summary>
        private void processMousePosition(Win32Api.POINT pt, bool save)
        {
            moveWindow(pt);

            if (save)
                Owner.pickAndSaveColor(pt);
            else
                Owner.pickColor(pt);
        }

        /// <summary>
        /// Fields are cleared before unhooking, so a second or nested call finds zero handles and
        /// skips them. Each hook sits in its own try, so a failure with one still lets the other be
        /// removed. A failed unhook is logged and the application shuts down.
        /// </summary>
        internal void releaseHooks()
        {
            var mouseHook = _mouseHook; _mouseHook = IntPtr.Zero;
            var keyboardHook = _keyboardHook; _keyboardHook = IntPtr.Zero;

            try
            {
                if (mouseHook != IntPtr.Zero)
                {
                    if (!UnhookWindowsHookEx(mouseHook))
                    {
                        Logging.PTLog(string.Format("Failed to unhook mouseHook. Error={0}", Marshal.GetLastWin32Error()));
                        Application.Current.Shutdown();
                    }
                    mouseHook = IntPtr.Zero;
                }
            }
            catch { }

            try
            {
                if (keyboardHook != IntPtr.Zero)
                {
                    if (!UnhookWindowsHookEx(keyboardHook))
                    {
                        Logging.PTLog(string.Format("Failed to unhook keyboardHook. Error={0}", Marshal.GetLastWin32Error()));
                        Application.Current.Shutdown();
                    }
                    keyboardHook = IntPtr.Zero;
                }
            }
            catch { }
        }
        /// <summary>
        /// Sequential Unicode layout matching the native WNDCLASSEX. The delegate is marshalled as
        /// a function pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct WNDCLASSEX
        {
            internal int cbSize;
            internal uint style;
            [MarshalAs(UnmanagedType.FunctionPtr)]
            internal WndProc lpfnWndProc;
            internal int cbClsExtra;
            internal int cbWndExtra;
            internal IntPtr hInstance;
            internal IntPtr hIcon;
            internal IntPtr hCursor;
            internal IntPtr hbrBackground;
            internal string lpszMenuName;
            internal string lpszClassName;
            internal IntPtr hIconSm;

            internal static WNDCLASSEX create()
            {
                WNDCLASSEX result = new WNDCLASSEX();
                // RegisterClassEx requires cbSize to equal the struct size.
                result.cbSize = Marshal.SizeOf<WNDCLASSEX>();
                result.hInstance = Process.GetCurrentProcess().Handle;
                return result;
            }
        }
    }
}
