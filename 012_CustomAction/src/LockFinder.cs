/*
 * Asks the Windows Restart Manager which processes hold one file open and turns them into
 * executable paths for an installer custom action. Find opens a session, registers the single path
 * and reads the process list. It then resolves each process ID to its main module's file name. The
 * session is ended on every exit path after it was started. A Restart Manager failure is written
 * to the installer log and returns an empty list; a process that cannot be resolved is logged and
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Deployment.WindowsInstaller;

namespace CustomAction
{
    /// <summary>
    /// Finds the processes that hold a file open, through the Restart Manager.
    /// </summary>
    public static class LockFinder
    {
        private const int ERROR_MORE_DATA = 234;
        /// <summary>
        /// Character counts from the Restart Manager headers; each buffer gets one more for the
        /// terminating null, e.g. 256 for an application name.
        /// </summary>
        private const int CCH_RM_SESSION_KEY = 32;
        private const int CCH_RM_MAX_APP_NAME = 255;
        private const int CCH_RM_MAX_SVC_NAME = 63;

        [StructLayout(LayoutKind.Sequential)]
        private struct RM_UNIQUE_PROCESS
        {
            public int dwProcessId;
            public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
        }

        /// <summary>
        /// Unicode marshalling matches the wide-character struct the API fills in.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct RM_PROCESS_INFO
        {
            public RM_UNIQUE_PROCESS Process;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCH_RM_MAX_APP_NAME + 1)]
            public string strAppName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCH_RM_MAX_SVC_NAME + 1)]
            public string strServiceShortName;
            public int ApplicationType;
            public uint AppStatus;
            public uint TSSessionId;
            [MarshalAs(UnmanagedType.Bool)]
            public bool bRestartable;
        }

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmStartSession(out uint pSessionHandle, int dwSessionFlags, StringBuilder strSessionKey);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmEndSession(uint pSessionHandle);

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmRegisterResources(uint pSessionHandle, uint nFiles, string[] rgsFilenames,
            uint nApplications, RM_UNIQUE_PROCESS[] rgApplications, uint nServices, string[] rgsServiceNames);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmGetList(uint dwSessionHandle, out uint pnProcInfoNeeded, ref uint pnProcInfo,
            [In, Out] RM_PROCESS_INFO[] rgAffectedApps, ref uint lpdwRebootReasons);

        /// <summary>
        /// Returns the executable paths of the processes that lock path (empty when none or on failure).
        /// </summary>
        public static List<string> Find(Session session, string path)
        {
            List<string> result = new List<string>();
            uint handle;
            // The session key buffer holds 33 characters: the 32-character key plus its null.
            int res = RmStartSession(out handle, 0, new StringBuilder(CCH_RM_SESSION_KEY + 1));
            if (res != 0)
            {
                session.Log("LockFinder: RmStartSession failed, {0}", res);
                return result;
            }

            try
            {
                res = RmRegisterResources(handle, 1, new string[] { path }, 0, null, 0, null);
                if (res != 0)
                {
                    session.Log("LockFinder: RmRegisterResources failed, {0}", res);
                    return result;
                }

                // The first call passes no buffer and a count of zero. With nothing locking the
                // file it returns success, and the loop below runs zero times; otherwise it
                // reports ERROR_MORE_DATA along with needed.
                uint needed, count = 0, reasons = 0;
                RM_PROCESS_INFO[] infos = null;
                // The list may grow between the two calls, so it is asked again while it does not fit.
                while ((res = RmGetList(handle, out needed, ref count, infos, ref reasons)) == ERROR_MORE_DATA)
                {
                    infos = new RM_PROCESS_INFO[needed];
                    count = needed;
                }
                if (res != 0)
                {
                    session.Log("LockFinder: RmGetList failed, {0}", res);
                    return result;
                }

                // After success, count holds how many entries were written, e.g. 2 for two locking
                // processes.
                for (int i = 0; i < count; i++)
                {
                    try
                    {
                        // Any exception here, such as for a process that has exited or whose
                        // module cannot be read, is logged and the process skipped instead of
                        // ending the search.
                        using (Process p = Process.GetProcessById(infos[i].Process.dwProcessId))
                            result.Add(p.MainModule.FileName);
                    }
                    catch (Exception e)
                    {
                        session.Log("LockFinder: no path for process {0}, {1}", infos[i].Process.dwProcessId, e.Message);
                    }
                }
            }
            finally
            {
                // Runs on every return after the session opened, including the early failure
                // returns.
                RmEndSession(handle);
            }

            return result;
        }
    }
}
