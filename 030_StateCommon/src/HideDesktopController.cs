/*
 * HideDesktopController finds the desktop's shell view window and its icon list, shows or hides
 * the icons by posting a command to the shell view, and reports changes through events. The shell
 * view may sit under Progman or under one of the top-level WorkerW windows, so the constructor
 * searches them in turn. While icons should be hidden, a two-second watchdog checks whether the
 * icon list has become visible again; if it has, it marks the icons visible, stops, and raises
 * IconsAppeared. updateState only adds or removes the login task and does not touch any window.
 */
using System;
using System.Windows.Threading;
using ToolboxCommon;

namespace StateCommon {
    // the delegate
    public delegate void IconsVisibilityEventHandler(Object sender, IconsVisibilityEventArgs e);

    // Main class
    public class HideDesktopController {

        // Class fields and properties
        private IntPtr _defView;
        /// <summary>
        /// Stays IntPtr.Zero when either window is not found, and isDesktopIconsHidden then reports
        /// the icons as visible.
        /// </summary>
        private IntPtr _folderView;
        private DispatcherTimer _watchDog;
        private bool _iconsVisible;
        private static readonly long WATCHDOG_INTERVAL_MS = 2000; // How often the watchdog will verify the visibility of the desktop icons
        private static readonly uint WM_COMMAND           = 0x0111;
        private static readonly IntPtr subCommand         = new IntPtr(0x7402);
        private const string HD_TOOL_SCHEDULE_NAME = "HideDesktop.exe";

        // Class events and delegates
        public event IconsVisibilityEventHandler IconsAppeared;
        public event IconsVisibilityEventHandler IconsVisibilityChanged;

        // Class methods
        private IconsVisibilityEventArgs CreateVisibilityEventArgs(bool vis)
        {
            return new IconsVisibilityEventArgs(){ iconsVisible = vis };
        }
        private void onIconsAppeared() {
            if (IconsAppeared != null) {
                IconsAppeared(this, CreateVisibilityEventArgs(true));
            }
        }
        private void onIconsVisibilityChanged(bool iconsVisibility)
        {
            if (IconsVisibilityChanged != null)
            {
                IconsVisibilityChanged(this, CreateVisibilityEventArgs(iconsVisibility));
            }
        }

        // Class constructors
        public HideDesktopController() {
            // Start value only: the loop below overwrites it with the result of searching each
            // candidate parent.
            _defView = Win32Api.FindWindowEx(IntPtr.Zero, IntPtr.Zero, "Progman", null);
            IntPtr tmpWin = IntPtr.Zero;
            IntPtr nextWin = Win32Api.FindWindowEx(IntPtr.Zero, IntPtr.Zero, "Progman", null);

            // The first pass searches Progman itself; later passes search each WorkerW window in
            // turn, because tmpWin is passed as the child-after argument to continue the
            // enumeration. The loop ends at the first parent that holds a SHELLDLL_DefView, or
            // when none are left, with _defView zero.
            while (nextWin != IntPtr.Zero)
            {
                _defView = Win32Api.FindWindowEx(nextWin, IntPtr.Zero, "SHELLDLL_DefView", null);
                if (_defView != IntPtr.Zero)
                    break;

                nextWin = Win32Api.FindWindowEx(IntPtr.Zero, tmpWin, "WorkerW", null);
                tmpWin = nextWin;
            }

            if (_defView != IntPtr.Zero) {
                _folderView = Win32Api.FindWindowEx(_defView, IntPtr.Zero, "SysListView32", "FolderView");
            }

            // The start state comes from the real window, so a controller created while the icons
            // are hidden reads false.
            _iconsVisible = !isDesktopIconsHidden;
        }

        // Class propeties
        public bool iconsVisible {
            get {
                return _iconsVisible;
            }
            set {
                // Assigning the current value posts nothing and raises no event, but still starts
                // or stops the watchdog to match the value.
                bool visibilityChanged = _iconsVisible != value;

                if (visibilityChanged)
                {
                    _iconsVisible = value;
                    // The same message is posted to both show and hide, so it is sent only when
                    // the value actually changes.
                    Win32Api.PostMessage(_defView, WM_COMMAND, subCommand, IntPtr.Zero);
                }

                if (!_iconsVisible)
                {
                    initWatchDog();
                }
                else
                {
                    stopWatchDog();
                }

                if (visibilityChanged) {
                    onIconsVisibilityChanged(_iconsVisible);
                }

            }
        }

        // Class methods
        private void initWatchDog() {
            // Ensures that only one watchdog timer runs at a time.
            if (_watchDog != null)
                return;

            _watchDog = new DispatcherTimer(DispatcherPriority.Normal);
            _watchDog.Interval = TimeSpan.FromMilliseconds(WATCHDOG_INTERVAL_MS);
            _watchDog.Tick += new EventHandler(onTimer);
            _watchDog.Start();
        }
        private void stopWatchDog()
        {
            if (_watchDog != null) {
                _watchDog.Stop();
                _watchDog = null;
            }
        }
        private void onTimer(object sender, EventArgs e)
        {
            // The field is set directly rather than through the setter, so no message is posted
            // and only IconsAppeared is raised, not IconsVisibilityChanged.
            if (!isDesktopIconsHidden)
            {
                _iconsVisible = true;
                stopWatchDog();
                onIconsAppeared();
            }
        }

        public void updateState(bool iconsVisible) {
            // Hidden icons (false) register the tool to run at login; visible icons remove that
            // registration.
            ToolScheduler.scheduleAtLogin(HD_TOOL_SCHEDULE_NAME, !iconsVisible);
        }

        // Class properties
        private bool isDesktopIconsHidden {
            get {
                // Icons count as hidden only when the list window was found and is not visible.
                return _folderView != IntPtr.Zero && !Win32Api.IsWindowVisible(_folderView);
            }
        }

        public bool watchInProgress {
            get {
                // True only while the icons are still hidden and the watchdog is running.
                return isDesktopIconsHidden && _watchDog != null;
            }
        }
    }
}
