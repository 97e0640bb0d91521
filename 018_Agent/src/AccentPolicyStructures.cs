/*
 * Declares the sequential-layout structure and enums that describe a window accent state, and a
 * wrapper that pairs an attribute id with a pointer and byte size. This lets the accent policy be
 * handed to native code.
 */
using System;
using System.Runtime.InteropServices;

namespace Agent
{
    /// <summary>
    /// Sequential layout keeps the fields in declaration order, which native code reading this
    /// block relies on.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct AccentPolicy
    {
        public AccentState AccentState;
        public Int32 AccentFlags;
        public Int32 GradientColor;
        public Int32 AnimationId;
    }

    internal enum AccentState : int
    {
        ACCENT_DISABLED = 0,
        ACCENT_ENABLE_GRADIENT = 1,
        ACCENT_ENABLE_TRANSPARENTGRADIENT = 2,
        ACCENT_ENABLE_BLURBEHIND = 3,
        ACCENT_INVALID_STATE = 4,
    }

    internal enum WindowCompositionAttribute : int
    {
        // Undocumented
        WCA_ACCENT_POLICY = 19,
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct WindowCompositionAttributeData
    {
        public WindowCompositionAttribute Attribute;
        /// <summary>
        /// Points at the unmanaged payload for Attribute, and SizeOfData gives that payload's
        /// length in bytes.
        /// </summary>
        public IntPtr Data;
        public Int32 SizeOfData;
    }
}
