/*
 * Wraps desktop window manager and user32 calls that cloak a window, turn on blur-behind for a WPF
 * window and run system show or hide transitions. Blur is applied once per window, tracked by the
 * IsBlurEnabled dependency property set on that window. The animated show and hide methods pair
 * cloaking with a transition request, so the window's visibility changes while the transition is
 * in progress.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace ToolboxCommon
{
    public static class WindowTweaks
    {
        /// <summary>
        /// Used as a per-window flag: enableWindowBlur reads and sets it on the Window itself, and
        /// it stays false until a blur call succeeds.
        /// </summary>
        public static System.Windows.DependencyProperty IsBlurEnabledProp = System.Windows.DependencyProperty.Register(
            "IsBlurEnabled",
            typeof(bool),
            typeof(WindowTweaks));

        enum TransitionAimations : uint
        {
            /// <summary>
            /// Passed to the begin and end transition calls; LauncherDismiss takes the next value,
            /// 0x39.
            /// </summary>
            LauncherLaunch = 0x38, LauncherDismiss
        }

        public enum AnimationTargets : uint
        {
            /// <summary>
            /// Later members take consecutive values, so ToRight is 0x4E and FullScreen is 0x52.
            /// </summary>
            ToLeft = 0x4D,
            ToRight,
            ToTop,
            ToBottom,
            FlyOut,
            FullScreen,
        }

        enum WindowCompositionAttribute
        {
            WCA_ACCENT_POLICY = 19
        }

        /// <summary>
        /// The field order mirrors the native structure passed to SetWindowCompositionAttribute;
        /// Data points to an unmanaged AccentPolicy of SizeOfData bytes.
        /// </summary>
        struct WindowCompositionAttributeData
        {
            public WindowCompositionAttribute Attribute;
            public IntPtr Data;
            public int SizeOfData;
        }

        enum AccentState
        {
            ACCENT_DISABLED = 0,
            ACCENT_ENABLE_GRADIENT = 1,
            ACCENT_ENABLE_TRANSPARENTGRADIENT = 2,
            ACCENT_ENABLE_BLURBEHIND = 3,
            ACCENT_ENABLE_ACRYLICBLURBEHIND = 4,
            ACCENT_ENABLE_HOSTBACKDROP = 5,
            ACCENT_INVALID_STATE = 6
        }

        /// <summary>
        /// Sequential layout keeps the fields in native order. Only AccentState is set, so the
        /// flags, colour and animation id stay 0.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct AccentPolicy
        {
            public AccentState AccentState;
            public uint AccentFlags;
            public uint GradientColor;
            public int AnimationId;
        }

        [Flags]
        enum DWM_BB
        {
            Enable = 1,
            BlurRegion = 2,
            TransitionMaximized = 4
        }

        [StructLayout(LayoutKind.Sequential)]
        struct DWM_BLURBEHIND
        {
            public DWM_BB dwFlags;
            public int fEnable;
            public IntPtr hRgnBlur;
            public int fTransitiononMaximized;
        }

        [DllImport("dwmapi.dll", EntryPoint = "#140")]
        static extern uint DwmEndTransitionRequest( TransitionAimations val );

        [DllImport("dwmapi.dll", EntryPoint = "#138")]
        static extern uint DwmBeginTransitionRequest( TransitionAimations val );

        [DllImport("dwmapi.dll", EntryPoint = "#141")]
        static extern uint DwmTransitionWindowWithRects(IntPtr hwnd, AnimationTargets flags, IntPtr BeginSource, IntPtr BeginDestination, IntPtr EndSource, IntPtr EndDestination, ref Win32Api.RECT clip);

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool SetWindowCompositionAttribute(IntPtr hwnd, ref WindowCompositionAttributeData data);

        public static bool isCloakedWindow( IntPtr handle )
        {
            int isCloak;
            // The call's return value is ignored; any non-zero cloaked value is reported as
            // cloaked.
            Win32Api.DwmGetWindowAttribute(handle, Win32Api.DwmWindowAttribute.Cloaked, out isCloak, Marshal.SizeOf<int>());
            return isCloak!=0;
        }

        public static void cloakWindow(IntPtr handle)
        {
            int val = 1; // enable cloaking
            // 4 is the byte size of the int being passed.
            Win32Api.DwmSetWindowAttribute(handle, Win32Api.DwmWindowAttribute.Cloak, ref val, 4);
        }

        public static void uncloakWindow( IntPtr handle )
        {
            int val = 0; // disable cloaking
            Win32Api.DwmSetWindowAttribute(handle, Win32Api.DwmWindowAttribute.Cloak, ref val, 4);
        }

        public static void enableWindowBlur( Window wnd )
        {
            // Returns early when blur has already been applied, or when the window has no handle
            // yet. A failed native call leaves the flag false, so a later call tries again.
            if ( (bool)wnd.GetValue(IsBlurEnabledProp) )
                return;

            var windowHelper = new WindowInteropHelper(wnd);
            if ( windowHelper.Handle == IntPtr.Zero )
                return;

            var accent = new AccentPolicy();
            accent.AccentState = AccentState.ACCENT_ENABLE_BLURBEHIND;

            var accentStructSize = Marshal.SizeOf(accent);
            // The accent structure is copied into unmanaged memory because the native call reads
            // it through a pointer; that memory is freed after the call whether or not the call
            // succeeded.
            var accentPtr = Marshal.AllocHGlobal(accentStructSize);
            Marshal.StructureToPtr(accent, accentPtr, false);
          
            var data = new WindowCompositionAttributeData();
            data.Attribute = WindowCompositionAttribute.WCA_ACCENT_POLICY;
            data.SizeOfData = accentStructSize;
            data.Data = accentPtr;

            if ( SetWindowCompositionAttribute(windowHelper.Handle, ref data) )
                wnd.SetValue(IsBlurEnabledProp, true);

            Marshal.FreeHGlobal(accentPtr);
        }

        public static void showWindowAnimated(IntPtr handle, AnimationTargets target, Win32Api.RECT clipRect)
        {
            // The window is cloaked before the launch transition begins and uncloaked between the
            // transition call and the end request; none of the return values are checked.
            cloakWindow(handle);
            DwmBeginTransitionRequest(WindowTweaks.TransitionAimations.LauncherLaunch);
            DwmTransitionWindowWithRects(handle, target, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref clipRect);
            uncloakWindow(handle);
            DwmEndTransitionRequest(WindowTweaks.TransitionAimations.LauncherLaunch);
        }

        public static void hideWindowAnimated(IntPtr handle, AnimationTargets target, Win32Api.RECT clipRect)
        {
            // Unlike the show path, the window is cloaked after the transition call and stays
            // cloaked; showWindowAnimated or uncloakWindow brings it back.
            DwmBeginTransitionRequest( WindowTweaks.TransitionAimations.LauncherDismiss );
            DwmTransitionWindowWithRects( handle, target, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref clipRect );
            cloakWindow(handle);
            DwmEndTransitionRequest( WindowTweaks.TransitionAimations.LauncherDismiss );
        }
    }
}
