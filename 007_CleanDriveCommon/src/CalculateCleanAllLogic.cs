/*
 * Runs every cleaner's size calculation at once and reports when all of them have finished.
 * StartAll hooks each calculator's CalculationDetailsFinished event and calls calculate on it. The
 * handler copies that calculator's StoredDisks into its CalculatedFolder and marks the folder
 * served. The completion that leaves no folder unserved raises AllCompleted with the whole list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CleanDriveCommon
{
    public class CalculateCleanAllLogic
    {
        /// <summary>
        /// Twelve entries, one per cleaner, built in the constructor; their served flags mark which
        /// calculations have finished.
        /// </summary>
        List<CalculatedFolder> itemsToClean = new List<CalculatedFolder>();
        int count = 0;
        readonly object servedLock = new object();
        public event Action<List<CalculatedFolder>> AllCompleted;
        public CalculateCleanAllLogic()
        {
            count = itemsToClean.Count;
            itemsToClean.Add(new CalculatedFolder(new CleanerBase.ITunesTempFilesCleaner()));
            itemsToClean.Add(new CalculatedFolder(new CleanerBase.iOSDeviceBackupsCleaner()));
            itemsToClean.Add(new CalculatedFolder(new CleanerBase.BrowsersCacheCleaner()));
            itemsToClean.Add(new CalculatedFolder(new CleanerBase.MessengerCacheCleaner()));
            itemsToClean.Add(new CalculatedFolder(new CleanerBase.MobileApplicationCleaner()));
            itemsToClean.Add(new CalculatedFolder(new CleanerBase.OfficeCacheCleaner()));
            itemsToClean.Add(new CalculatedFolder(new CleanerBase.OldiOSsoftwareUpdatesCleaner()));
            itemsToClean.Add(new CalculatedFolder(new CleanerBase.RecycleBinCleaner()));
            itemsToClean.Add(new CalculatedFolder(new CleanerBase.SystemLogsCleaner()));
            itemsToClean.Add(new CalculatedFolder(new CleanerBase.SystemTempCleaner()));
            itemsToClean.Add(new CalculatedFolder(new CleanerBase.UserTempCleaner()));
            itemsToClean.Add(new CalculatedFolder(new CleanerBase.DownloadsFolderCleaner()));

        }

        public void StartAll()
        {
            foreach (var x in itemsToClean)
            {
                // The loop variable is copied to a local so each lambda keeps its own folder.
                CalculatedFolder tmp = x;
                x._cleanerBase.CalculationDetailsFinished += (a, b) => _cleanerBase_CalculationFinished(tmp, b);
                x._cleanerBase.calculate();
            }
        }

        /// <summary>
        /// Runs on each calculator's worker thread; the served flags are read and written under
        /// servedLock.
        /// </summary>
        void _cleanerBase_CalculationFinished(CalculatedFolder item, CalculateBase calcBase)
        {
            // Finds the folder that owns the calculator raising the event, so the stored disks
            // come from that calculator.
            CalculatedFolder tmp = itemsToClean.Where(x => x._cleanerBase == calcBase).FirstOrDefault();
            item.disksStoredOn = tmp._cleanerBase.StoredDisks;
            bool allServed;
            lock (servedLock)
            {
                item.served  = true;

                // Counting inside the lock means only one completion can find zero unserved
                // folders. With twelve items, only the last of the twelve to take the lock sees
                // zero.
                int exec = itemsToClean.Count(x => !x.served);
                allServed = exec <= 0;
            }
            if (allServed)
            {
                // AllCompleted is raised outside the lock, on the thread of the last calculator to
                // finish.
                if (AllCompleted != null)
                    AllCompleted(itemsToClean);
            }
        }
    }
}
