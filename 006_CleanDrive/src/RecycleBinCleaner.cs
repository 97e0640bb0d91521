/*
 * Measures and empties the Recycle Bin of the system drive through shell calls. calculateInternal
 * queries the bin on the worker thread and pads the run out to the random delay. cleanInternal
 * marks the UI item busy, empties the bin without prompts, progress window or sound, and queries
 * again to work out how much was removed. Both finish through the base methods, which clear the
 * worker thread and post the finish event to the UI thread.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using ToolboxCommon;
using System.Threading;
using System.Windows;

namespace CleanDrive
{
    // http://pinvoke.net/default.aspx/shell32.sherquerybininfo
    // http://pinvoke.net/default.aspx/shell32.SHEmptyRecycleBin

    class RecycleBinCleaner : CleanerBase
    {
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        struct SHQUERYRBINFO
        {
            internal long cbSize;
            internal long i64Size;
            internal long i64NumItems;

            /// <summary>
            /// cbSize is set to the marshaled size of the struct before the query fills in the
            /// other fields.
            /// </summary>
            internal static SHQUERYRBINFO create()
            {
                return new SHQUERYRBINFO()
                {
                    cbSize = (int)Marshal.SizeOf(typeof(SHQUERYRBINFO)) 
                };
            }
        }

        // SHERB_NOCONFIRMATION - без запроса подтверждения на удаление
        // SHERB_NOPROGRESSUI - без окна и прогресс-бара
        // SHERB_NOSOUND - без звука после удаления
        // SHERB_ALL - все вместе взятое
        [Flags]
        private enum SHERB : int
        {
            SHERB_NOCONFIRMATION = 0x00000001,
            SHERB_NOPROGRESSUI = 0x00000002,
            SHERB_NOSOUND = 0x00000004,
            SHERB_ALL = SHERB_NOCONFIRMATION | SHERB_NOPROGRESSUI | SHERB_NOSOUND
        }

        // последний параметр - указатель на структуру со статистикой
        [DllImport("Shell32.dll", EntryPoint = "SHQueryRecycleBinW", CharSet = CharSet.Unicode)]
        static extern int SHQueryRecycleBin([MarshalAs(UnmanagedType.LPWStr)] string pszRootPath, ref SHQUERYRBINFO pSHQueryRBInfo);

        [DllImport("Shell32.dll", CharSet = CharSet.Unicode)]
        static extern int SHEmptyRecycleBin(IntPtr hwnd, [MarshalAs(UnmanagedType.LPWStr)] string pszRootPath, SHERB dwFlags);

        protected override void calculateInternal()
        {
            // The end time is fixed before the query, so the query's running time counts toward
            // the delay. With a 2400 ms delay, a 300 ms query leaves about 2100 ms of sleep; a
            // 2350 ms query leaves 50 ms, which is below 100 ms, so there is no sleep.
            var endTime = DateTime.Now + generateDelay();


            queryRecycleBin();
            
            var actualEndTime = DateTime.Now;

            var waitTime = endTime - actualEndTime;
            if (waitTime.TotalMilliseconds > 100)
            {
                Thread.Sleep(waitTime);
            }
            


            onCalculationFinished();

            
        }

        void queryRecycleBin()
        {
            // Zeroed first, so a failed query leaves no old value behind.
            Size = CleanedSize = 0;

            var sh = SHQUERYRBINFO.create();
            // Only the system drive's bin is queried and emptied.
            string drive = System.Environment.ExpandEnvironmentVariables("%SystemDrive%");
            int hr = SHQueryRecycleBin(drive, ref sh);

            // Zero is S_OK.
            if (hr == 0)
            {
                Size = sh.i64Size;
                // A bin that holds items but reports 0 bytes gets size 1, so it still counts as
                // non-empty; getTextForSize then shows 0.01.
                if (sh.i64Size == 0 && sh.i64NumItems > 0)
                {
                    Size = 1;
                }
            }
            else
            {
                Logging.PTLog("Query RecycleBin failure: {0}", Marshal.GetExceptionForHR(hr));
                Size = 0;
            }
        }

        /// <summary>
        /// Runs the cleaning synchronously on the caller's thread instead of on a new worker
        /// thread.
        /// </summary>
        internal void forceClean()
        {
            cleanInternal();
        }

        protected override void cleanInternal()
        {
            CleanInfo info = CleanLogic.getInfo(CleanItemsType.RecycleBin);
            // The UI item may only be changed on the UI thread, so setting its size to -1 is
            // posted to the dispatcher.
            Application.Current.Dispatcher.BeginInvoke(
                new Action(() =>
                    {
                        info.UIItem.Size = -1;
                    }));
            

            string drive = System.Environment.ExpandEnvironmentVariables("%SystemDrive%");
            int hr = SHEmptyRecycleBin(IntPtr.Zero, drive, 
                SHERB.SHERB_ALL);
            // игнорируем ошибки, обычно куда то таки удаляет 0х80070010, значит просто учтем, что все прошло

            if (hr != 0)
            {
                Logging.PTLog("Query RecycleBin failure: {0}", Marshal.GetExceptionForHR(hr));
            }
            

            // Success is measured by querying again. With 800 MB before and 100 MB left,
            // CleanedSize becomes 700 MB.
            var oldSize = Size;
            queryRecycleBin();
            CleanedSize = Math.Max(0, oldSize - Size);
            // queryRecycleBin overwrote Size, so the earlier total is restored; in the example
            // Size is back to 800 MB and RemainedSize is 100 MB.
            Size = oldSize;
            onCleanFinished();

        }

        internal override CleanItemsType ItemType
        {
            get
            {
                return CleanItemsType.RecycleBin;
            }
        }
    }
}
