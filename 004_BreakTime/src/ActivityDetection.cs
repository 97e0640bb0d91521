/*
 * Measures how long the user has been idle. It asks Windows for the tick count of the last mouse
 * or keyboard input and subtracts that from the current tick count.
 */
using System;
using System.Runtime.InteropServices;

namespace BreakTime
{
    public class ActivityDetection
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct LASTINPUTINFO
        {
            public static readonly int SizeOf = Marshal.SizeOf(typeof(LASTINPUTINFO));
            [MarshalAs(UnmanagedType.U4)]
            public uint cbSize;
            [MarshalAs(UnmanagedType.U4)]
            public uint dwTime;
        }

        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        /// <summary>
        /// Number of seconds since the last user input.
        /// </summary>
        public static double LastMouseOrKeyboardActivitySeconds()
        {
            var lastInPut = (uint)Marshal.SizeOf(typeof(LASTINPUTINFO));
            var idleTime = 0;

            var systemUptimeMls = Environment.TickCount;

            var lastInputInfo = new LASTINPUTINFO
            {
                cbSize = lastInPut,
                dwTime = 0
            };


            // GetLastInputInfo needs cbSize set to the struct size. If the call fails, idleTime
            // stays 0 and the method reports no idle time.
            if (GetLastInputInfo(ref lastInputInfo))
            {
                var lastInputTick = (int)lastInputInfo.dwTime;

                // Both values are milliseconds since system start. For example, 120000 - 117500
                // gives 2500 ms idle.
                idleTime = systemUptimeMls - lastInputTick;
            }

            // Integer division truncates, so 4999 ms gives 4 seconds. A zero or negative
            // difference is returned as is.
            return idleTime > 0 ? (idleTime / 1000) : idleTime;
        }
    }
}
