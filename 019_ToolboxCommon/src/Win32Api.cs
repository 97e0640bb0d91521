/*
 * Declares native calls into user32, kernel32, advapi32, shell32, dwmapi and shlwapi, along with
 * the structs and flag enums they marshal and a few managed helpers built on top of them. The
 * helpers pick the 32- or 64-bit window-long entry point from the pointer size and turn WPF
 * modifier and key values into hotkey arguments. Others return a folder's shell name and small
 * icon as a frozen ImageSource, open one of two folder pickers, detect a launch from a taskbar
 * pin, and query file associations with a size call followed by a fill call. Native icon handles
 * and item lists are released inside the helpers that receive them, so callers get back only
 * managed values.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32.SafeHandles;

namespace ToolboxCommon
{
    /// <summary>
    /// Native Win32 declarations shared by the tools and the agent, with a few helpers built on them.
    /// </summary>
    public static class Win32Api
    {
        /// <summary>
        /// Message and key codes for PostMessage and SendMessage; MK_LBUTTON is the wParam bit
        /// through which WM_MOUSEMOVE reports the left button as held down.
        /// </summary>
        public const int WM_MOUSEMOVE = 0x0200;
        public const int WM_LBUTTONUP = 0x0202;
        public const int WM_KEYDOWN = 0x0100;
        public const int MK_LBUTTON = 0x0001;
        public const int VK_ESCAPE = 0x1B;
        /// <summary>
        /// Passed as modeNum to EnumDisplaySettings to read the mode now in use, rather than one of
        /// the listed modes, which are numbered from 0.
        /// </summary>
        public const int ENUM_CURRENT_SETTINGS = -1;
        public const uint PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;
        /// <summary>
        /// Both values are -1 as a pointer: INVALID_HANDLE_VALUE is the failure result of some
        /// kernel32 handle calls, and HWND_TOPMOST, given as SetWindowPos's insert-after window,
        /// places the window above all non-topmost windows.
        /// </summary>
        public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
        public static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
            /// <summary>
            /// A zero or inverted width or height counts as empty; for example, left 10 and right
            /// 10 give width 0, so the rectangle is empty.
            /// </summary>
            public bool isEmpty() { return right <= left || bottom <= top; }
            /// <summary>
            /// Pixel values carry over unchanged with no DPI scaling, and right and bottom become a
            /// size: left 10, top 20, right 110, bottom 70 gives Rect(10, 20, 100, 50).
            /// </summary>
            public Rect toWpfRect() { return new Rect(left, top, right - left, bottom - top); }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int x;
            public int y;
            /// <summary>
            /// Carries the pixel coordinates over as they are; no DPI conversion to
            /// device-independent units is done.
            /// </summary>
            public Point toWpfPoint() { return new Point(x, y); }
        }

        [Flags]
        public enum DisplayDeviceStates : int
        {
            DISPLAY_DEVICE_ACTIVE = 0x1,
            DISPLAY_DEVICE_MIRRORING_DRIVER = 0x8,
            DISPLAY_DEVICE_MULTI_DRIVER = 0x2,
            DISPLAY_DEVICE_PRIMARY_DEVICE = 0x4
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DISPLAY_DEVICE
        {
            public int cb;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceString;
            public DisplayDeviceStates StateFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceKey;

            public static DISPLAY_DEVICE create()
            {
                var d = new DISPLAY_DEVICE();
                // EnumDisplayDevices reads cb to learn which struct size the caller passes, so cb
                // must be set before the call; a plain new DISPLAY_DEVICE() leaves it 0.
                d.cb = Marshal.SizeOf(typeof(DISPLAY_DEVICE));
                return d;
            }
        }

        /// <summary>
        /// DEVMODEW with the display variant of its union (position, orientation, fixed output).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            /// <summary>
            /// These four ints sit in the native union where the printer variant keeps its paper
            /// fields; with Sequential layout every later field is found by offset, so resizing or
            /// reordering any field here shifts dmPelsWidth and everything after it.
            /// </summary>
            public int dmPositionX;
            public int dmPositionY;
            public int dmDisplayOrientation;
            public int dmDisplayFixedOutput;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;
            public int dmPanningWidth;
            public int dmPanningHeight;

            public static DEVMODE create()
            {
                var d = new DEVMODE();
                // The native calls use dmSize to tell which DEVMODE version they were given;
                // dmDriverExtra stays 0, so no private driver data is expected after the struct.
                d.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));
                return d;
            }
        }

        [Flags]
        public enum WindowStyles : uint
        {
            WS_EX_TOPMOST = 0x00000008,
            WS_EX_TOOLWINDOW = 0x00000080,
            WS_EX_LAYERED = 0x00080000
        }

        public enum SWL_Index : int
        {
            /// <summary>
            /// Negative offsets select system data rather than the window's extra bytes; the
            /// WindowStyles bits are read and written through GWL_EXSTYLE.
            /// </summary>
            GWL_STYLE = -16,
            GWL_EXSTYLE = -20
        }

        public enum SpecialWindowHandles : int
        {
            HWND_TOPMOST = -1
        }

        [Flags]
        public enum SetWindowPosFlags : uint
        {
            SWP_NOSIZE = 0x0001,
            SWP_NOMOVE = 0x0002,
            SWP_SHOWWINDOW = 0x0040,
            /// <summary>
            /// These aliases have the same bit values as the SWP_ names, so both spellings combine
            /// into the same flags.
            /// </summary>
            IgnoreResize = SWP_NOSIZE,
            IgnoreMove = SWP_NOMOVE,
            ShowWindow = SWP_SHOWWINDOW,
            SWP_NOACTIVATE = 0x0010
        }

        public enum DwmWindowAttribute : int
        {
            /// <summary>
            /// Cloak is written with DwmSetWindowAttribute to hide a window from view while it
            /// stays in its current state; Cloaked is read back and is nonzero when the window is
            /// cloaked for any reason.
            /// </summary>
            Cloak = 13,
            Cloaked = 14
        }

        [Flags]
        public enum RegNotifyFlags : uint
        {
            REG_NOTIFY_CHANGE_LAST_SET = 0x4
        }

        [Flags]
        public enum MoveFile : uint
        {
            /// <summary>
            /// The move is recorded and carried out at the next boot; a null new name schedules the
            /// file for deletion instead.
            /// </summary>
            DelayUntilReboot = 0x4
        }

        /// <summary>
        /// What the shell shows for a folder: its display name, its path and its small icon.
        /// </summary>
        public class ShellFolderInfo
        {
            public string DisplayName { get; set; }
            public string Path { get; set; }
            public ImageSource Icon { get; set; }
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetCursorPos(out POINT lpPoint);

        /// <summary>
        /// The rectangle is in screen coordinates and includes the frame.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, SetWindowPosFlags uFlags);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool BringWindowToTop(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr SetActiveWindow(IntPtr hWnd);

        /// <summary>
        /// While capture is held, mouse messages go to this window even when the pointer is outside
        /// it, until ReleaseCapture is called.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SetCapture(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ReleaseCapture();

        /// <summary>
        /// A null class or title matches any window; a zero hwndChildAfter starts the search at the
        /// first child.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool MoveFileExW(string lpExistingFileName, string lpNewFileName, MoveFile dwFlags);

        /// <summary>
        /// Blocks until the target window has handled the message, whereas PostMessage only queues
        /// it and returns.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, int wParam, IntPtr lParam);

        /// <summary>
        /// 32-bit user32 exports only GetWindowLong and SetWindowLong, while 64-bit user32 also
        /// exports the Ptr forms, so the public wrappers pick one of these imports at run time.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        static extern IntPtr GetWindowLong32(IntPtr hWnd, SWL_Index nIndex);

        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtr")]
        static extern IntPtr GetWindowLongPtr64(IntPtr hWnd, SWL_Index nIndex);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        static extern IntPtr SetWindowLong32(IntPtr hWnd, SWL_Index nIndex, IntPtr dwNewLong);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr")]
        static extern IntPtr SetWindowLongPtr64(IntPtr hWnd, SWL_Index nIndex, IntPtr dwNewLong);

        /// <summary>
        /// GetWindowLong exists only in 32-bit user32; a 64-bit process calls GetWindowLongPtr.
        /// </summary>
        public static IntPtr GetWindowLong(IntPtr hWnd, SWL_Index nIndex)
        {
            // IntPtr.Size is 8 only in a 64-bit process, so the choice depends on the running
            // process, not on the OS underneath it.
            return IntPtr.Size == 8 ? GetWindowLongPtr64(hWnd, nIndex) : GetWindowLong32(hWnd, nIndex);
        }

        public static IntPtr SetWindowLong(IntPtr hWnd, SWL_Index nIndex, IntPtr dwNewLong)
        {
            // Uses the same pointer-size dispatch as GetWindowLong; the result is the slot's
            // previous value.
            return IntPtr.Size == 8 ? SetWindowLongPtr64(hWnd, nIndex, dwNewLong) : SetWindowLong32(hWnd, nIndex, dwNewLong);
        }

        /// <summary>
        /// Called with a null lpDevice and iDevNum set to 0, 1, 2 and so on, it lists the adapters,
        /// and it returns false once iDevNum goes past the last one.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumDisplayDevices(string lpDevice, uint iDevNum, ref DISPLAY_DEVICE lpDisplayDevice, uint dwFlags);

        /// <summary>
        /// modeNum is either ENUM_CURRENT_SETTINGS or an index from 0 into the supported modes; the
        /// result is false after the last mode.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE devMode);

        [DllImport("user32.dll")]
        internal static extern int GetSystemMetrics(int nIndex);

        /// <summary>
        /// Number of display monitors on the desktop (SM_CMONITORS).
        /// </summary>
        public static int GetSystemMetricsForMonitors()
        {
            return GetSystemMetrics(80);
        }

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        /// <summary>
        /// WPF ModifierKeys (Alt 1, Control 2, Shift 4, Windows 8) have the values of the MOD_* flags.
        /// </summary>
        public static bool RegisterKeyShortcut(IntPtr hWnd, int id, ModifierKeys modifier, Key key)
        {
            // KeyInterop maps the WPF Key to a virtual-key code; for example, Control+Shift with
            // Key.D gives modifiers 6 and vk 0x44. The call fails when the combination is already
            // registered, and the window receives WM_HOTKEY with id in wParam when the key is
            // pressed.
            return RegisterHotKey(hWnd, id, (uint)modifier, (uint)KeyInterop.VirtualKeyFromKey(key));
        }

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool AddClipboardFormatListener(IntPtr hwnd);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool RemoveClipboardFormatListener(IntPtr hwnd);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CloseClipboard();

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr OpenProcess(uint dwDesiredAccess, bool bInheritHandle, int dwProcessId);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool QueryFullProcessImageName(IntPtr hProcess, int dwFlags, StringBuilder lpExeName, ref int lpdwSize);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport("dwmapi.dll")]
        public static extern int DwmGetWindowAttribute(IntPtr hwnd, DwmWindowAttribute dwAttribute, out int pvAttribute, int cbAttribute);

        [DllImport("dwmapi.dll")]
        public static extern int DwmSetWindowAttribute(IntPtr hwnd, DwmWindowAttribute dwAttribute, ref int pvAttribute, int cbAttribute);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern int RegNotifyChangeKeyValue(SafeRegistryHandle hKey, bool watchSubtree, RegNotifyFlags notifyFilter, SafeWaitHandle hEvent, bool asynchronous);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern int RegNotifyChangeKeyValue(IntPtr hKey, bool watchSubtree, RegNotifyFlags notifyFilter, IntPtr hEvent, bool asynchronous);

        [DllImport("shell32.dll")]
        public static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr pszPath);

        public static RECT toWin32Rect(Rect rect)
        {
            // Each cast truncates toward zero without DPI scaling: Rect(10.7, 20.2, 5.5, 4) has
            // Right 16.2 and Bottom 24.2, so it becomes left 10, top 20, right 16, bottom 24.
            return new RECT() { left = (int)rect.Left, top = (int)rect.Top, right = (int)rect.Right, bottom = (int)rect.Bottom };
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        internal const uint SHGFI_ICON = 0x100;
        internal const uint SHGFI_DISPLAYNAME = 0x200;
        internal const uint SHGFI_LARGEICON = 0x0;
        internal const uint SHGFI_SMALLICON = 0x1;

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        internal static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// Turns an icon handle into a frozen ImageSource and destroys the handle.
        /// </summary>
        internal static ImageSource iconToImageSource(IntPtr hIcon)
        {
            // A zero handle yields null, so an SHFILEINFO without an icon can be passed straight
            // in.
            if (hIcon == IntPtr.Zero)
                return null;
            try
            {
                // Int32Rect.Empty takes the whole icon, and the pixels are copied into the bitmap,
                // which is why the handle can be destroyed afterwards.
                var img = Imaging.CreateBitmapSourceFromHIcon(hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                // A frozen bitmap is read-only and can be used from threads other than the one
                // that created it.
                img.Freeze();
                return img;
            }
            finally
            {
                // The handle is destroyed even when the conversion throws; callers must not use
                // hIcon after this call.
                DestroyIcon(hIcon);
            }
        }

        /// <summary>
        /// Returns null for an empty or missing path, or when the shell gives nothing for it.
        /// </summary>
        public static ShellFolderInfo getFolderInfo(string path)
        {
            // Directory.Exists also returns false for a file path or an unreadable location, and
            // both cases give null.
            if (string.IsNullOrEmpty(path) || !System.IO.Directory.Exists(path))
                return null;
            var info = new SHFILEINFO();
            // SHGetFileInfo returns zero on failure; on success with SHGFI_ICON it fills hIcon
            // with a handle the caller must destroy.
            if (SHGetFileInfo(path, 0, ref info, (uint)Marshal.SizeOf(info), SHGFI_DISPLAYNAME | SHGFI_ICON | SHGFI_SMALLICON) == IntPtr.Zero)
                return null;
            // Icon is null when the shell gave no icon handle, while DisplayName and Path are
            // still set.
            return new ShellFolderInfo() { DisplayName = info.szDisplayName, Path = path, Icon = iconToImageSource(info.hIcon) };
        }

        class OwnerWindow : System.Windows.Forms.IWin32Window
        {
            /// <summary>
            /// Carries a WPF window's HWND into the WinForms ShowDialog overload that takes an
            /// IWin32Window.
            /// </summary>
            public IntPtr Handle { get; set; }
        }

        /// <summary>
        /// Shows the folder picker owned by the given window. Returns the chosen folder, or null when
        /// the user cancels.
        /// </summary>
        public static string browseForFolder(string initialPath, string title, Window owner)
        {
            using (var dlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                dlg.Description = title;
                dlg.SelectedPath = initialPath;
                // WindowInteropHelper gives a zero handle for a window that hasn't been shown yet,
                // and the dialog then opens without an owner.
                var ownerWnd = new OwnerWindow() { Handle = owner == null ? IntPtr.Zero : new WindowInteropHelper(owner).Handle };
                // SelectedPath is read only when the result is OK; any other result gives null.
                return dlg.ShowDialog(ownerWnd) == System.Windows.Forms.DialogResult.OK ? dlg.SelectedPath : null;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct STARTUPINFO
        {
            public int cb;
            public IntPtr lpReserved;
            public IntPtr lpDesktop;
            public IntPtr lpTitle;
            public int dwX;
            public int dwY;
            public int dwXSize;
            public int dwYSize;
            public int dwXCountChars;
            public int dwYCountChars;
            public int dwFillAttribute;
            public int dwFlags;
            public short wShowWindow;
            public short cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern void GetStartupInfo(out STARTUPINFO lpStartupInfo);

        /// <summary>
        /// A process started from a shortcut gets the link's path as its startup title
        /// (STARTF_TITLEISLINKNAME); taskbar pins live under "User Pinned\TaskBar".
        /// </summary>
        public static bool isRunFromTaskbarPin()
        {
            try
            {
                STARTUPINFO si;
                GetStartupInfo(out si);
                // lpTitle holds a link path only when STARTF_TITLEISLINKNAME (0x800) is set;
                // otherwise it may be a console title, so it is not read.
                if ((si.dwFlags & 0x800) == 0 || si.lpTitle == IntPtr.Zero)
                    return false;
                string title = Marshal.PtrToStringUni(si.lpTitle);
                // The match is a case-insensitive substring test: a link path containing "\User
                // Pinned\TaskBar\Tool.lnk" gives true, while a shortcut on the desktop gives
                // false.
                return title != null && title.IndexOf(@"\User Pinned\TaskBar\", StringComparison.OrdinalIgnoreCase) >= 0;
            }
            catch (Exception ex)
            {
                // Any failure is logged and treated as an ordinary launch.
                Logging.PTLog("Can't read startup info: {0}", ex.Message);
                return false;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct PROCESS_INFORMATION
        {
            /// <summary>
            /// CreateProcessWithTokenW fills in both handles, and each one must be closed with
            /// CloseHandle.
            /// </summary>
            public IntPtr hProcess;
            public IntPtr hThread;
            public int dwProcessId;
            public int dwThreadId;
        }

        [DllImport("user32.dll")]
        internal static extern IntPtr GetShellWindow();

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern uint GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool DuplicateTokenEx(IntPtr hExistingToken, uint dwDesiredAccess, IntPtr lpTokenAttributes, int impersonationLevel, int tokenType, out IntPtr phNewToken);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool CreateProcessWithTokenW(IntPtr hToken, int dwLogonFlags, string lpApplicationName, StringBuilder lpCommandLine, int dwCreationFlags, IntPtr lpEnvironment, string lpCurrentDirectory, ref STARTUPINFO lpStartupInfo, out PROCESS_INFORMATION lpProcessInformation);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct BROWSEINFO
        {
            public IntPtr hwndOwner;
            public IntPtr pidlRoot;
            public string pszDisplayName;
            public string lpszTitle;
            public uint ulFlags;
            /// <summary>
            /// The delegate is marshalled to a native function pointer that the dialog calls while
            /// it is open.
            /// </summary>
            public BrowseCallbackProc lpfn;
            public IntPtr lParam;
            public int iImage;
        }

        delegate int BrowseCallbackProc(IntPtr hwnd, uint msg, IntPtr lParam, IntPtr lpData);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr SHBrowseForFolder(ref BROWSEINFO bi);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern bool SHGetPathFromIDList(IntPtr pidl, StringBuilder path);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, string lParam);

        /// <summary>
        /// The shell's folder picker with the given BIF_ flags (BIF_BROWSEINCLUDEFILES lets a file
        /// be picked too), opened at initialPath. Returns the chosen path, or null when the user cancels.
        /// </summary>
        public static string browseForFolder(string initialPath, string title, Window owner, uint flags)
        {
            // BIF_NEWDIALOGSTYLE gives the resizable dialog and needs a thread with OLE
            // initialized (STA).
            const uint BIF_NEWDIALOGSTYLE = 0x40, BFFM_INITIALIZED = 1, BFFM_SETSELECTIONW = 0x467;
            BrowseCallbackProc callback = (hwnd, msg, lParam, data) =>
            {
                // wParam 1 tells the dialog that lParam is a path string rather than an item ID
                // list; an empty initialPath leaves the dialog's default selection.
                if (msg == BFFM_INITIALIZED && !string.IsNullOrEmpty(initialPath))
                    SendMessage(hwnd, BFFM_SETSELECTIONW, new IntPtr(1), initialPath);
                return 0;
            };
            var bi = new BROWSEINFO
            {
                hwndOwner = owner == null ? IntPtr.Zero : new WindowInteropHelper(owner).Handle,
                pszDisplayName = new string('\0', 260),
                lpszTitle = title,
                ulFlags = flags | BIF_NEWDIALOGSTYLE,
                lpfn = callback
            };
            IntPtr pidl = SHBrowseForFolder(ref bi);
            // The delegate stays reachable until SHBrowseForFolder returns, so the collector can't
            // free it while the dialog still holds its function pointer.
            GC.KeepAlive(callback);
            // Cancelling the dialog returns a zero item list.
            if (pidl == IntPtr.Zero)
                return null;
            try
            {
                var path = new StringBuilder(260);
                // SHGetPathFromIDList fails for virtual items that have no file-system path, such
                // as Control Panel, and the result is then null.
                return SHGetPathFromIDList(pidl, path) ? path.ToString() : null;
            }
            finally
            {
                // The shell allocates the item list with the COM allocator, so it is freed here
                // whether or not the path could be read.
                Marshal.FreeCoTaskMem(pidl);
            }
        }


        /// <summary>
        /// ChangeDisplaySettingsEx returns this value on success; other results mean a restart is
        /// needed or the change failed.
        /// </summary>
        public const int DISP_CHANGE_SUCCESSFUL = 0;

        /// <summary>
        /// DEVMODE.dmDisplayFixedOutput: how a lower resolution is shown on a fixed-resolution display.
        /// </summary>
        public enum DeviceOutputType : int
        {
            Normal = 0,
            Stretch = 1,
            Center = 2
        }

        /// <summary>
        /// DEVMODE.dmDisplayOrientation, in quarter turns counterclockwise.
        /// </summary>
        public enum DisplayOrientationType : int
        {
            Default = 0,
            Portrait = 1,
            Landscape_Flipped = 2,
            Portrait_Flipped = 3
        }

        /// <summary>
        /// DEVMODE.dmFields bits.
        /// </summary>
        public static class DM
        {
            /// <summary>
            /// This bit must be set in dmFields for ChangeDisplaySettingsEx to read
            /// dmDisplayOrientation; turning between portrait and landscape also means swapping
            /// dmPelsWidth and dmPelsHeight.
            /// </summary>
            public const int DM_DISPLAYORIENTATION = 0x00000080;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int ChangeDisplaySettingsEx(string lpszDeviceName, ref DEVMODE lpDevMode, IntPtr hwnd, uint dwflags, IntPtr lParam);

        /// <summary>
        /// Declared as uint because the value sets the sign bit.
        /// </summary>
        public const uint WS_POPUP = 0x80000000;
        public const int SW_SHOW = 5;
        public const int SW_SHOWDEFAULT = 10;

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// The ASSOCSTR values that the tools ask for.
        /// </summary>
        public enum AssocStr
        {
            Command = 1,
            ExecutableName = 2,
            AppID = 21
        }

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        static extern uint AssocQueryString(uint flags, AssocStr str, string pszAssoc, string pszExtra, StringBuilder pszOut, ref uint pcchOut);

        /// <summary>
        /// What the shell associates with an extension such as ".mp3"; null when nothing is.
        /// </summary>
        public static string AssocQueryString(AssocStr association, string extension)
        {
            // ASSOCF_NOTRUNCATE makes the call fail rather than cut off text that doesn't fit the
            // buffer.
            const uint ASSOCF_NOTRUNCATE = 0x20;
            uint length = 0;
            // With a null buffer, success is S_FALSE (1), and length receives the needed size in
            // characters including the terminator, e.g. 24 for a 23-character command; any other
            // result, such as no association, gives null.
            if (AssocQueryString(ASSOCF_NOTRUNCATE, association, extension, null, null, ref length) != 1)
                return null;
            var sb = new StringBuilder((int)length);
            // The second call must return S_OK (0), given a buffer with the capacity reported by
            // the first call.
            if (AssocQueryString(ASSOCF_NOTRUNCATE, association, extension, null, sb, ref length) != 0)
                return null;
            return sb.ToString();
        }
    }
}
