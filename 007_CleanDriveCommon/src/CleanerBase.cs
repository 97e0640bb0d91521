/*
 * Estimates, then frees, disk space for several kinds of junk: the Windows Recycle Bin and a set
 * of fixed user and system folders. A cleaner first runs calculateInternal, which fills Size and a
 * per-drive StoredDisks map keyed by lowercased drive root. For folder-based cleaners it also
 * fills the _files and _directories lists. cleanInternal later walks those same lists, so
 * calculation has to come before cleaning. clean() runs cleanInternal on a new thread, and both
 * cleanInternal implementations here end with onCleanFinished, which clears CleaningInProgress and
 * raises CleanFinished. Both phases are paced by a random delay from generateDelay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.IO;
using ToolboxCommon;
using static ToolboxCommon.Utils;

namespace CleanDriveCommon
{
    /// <summary>
    /// Base for the cleaners: adds cleaning state, a thread-safe count of cleaned bytes and the
    /// progress and finish events on top of the calculation base, while subclasses supply ItemType
    /// and cleanInternal.
    /// </summary>
    public abstract class CleanerBase : CalculateBase
    {
        #region Private fileds
        /// <summary>
        /// Lower bound, in milliseconds, of the pause produced by generateDelay.
        /// </summary>
        internal const double MIN_DELAY = 2000d;
        /// <summary>
        /// generateDelay adds just under 1000 ms at most to MIN_DELAY, so its result stays below
        /// this value.
        /// </summary>
        internal const double MAX_DELAY = 3000d;//3 seconds

        /// <summary>
        /// Shared by every cleaner instance; a single generator avoids separately created instances
        /// yielding the same sequence.
        /// </summary>
        private static Random _random = new Random();

        /// <summary>
        /// Backing store for CleanedSize; it is read and written only under _guard.
        /// </summary>
        private long _cleanedSize;
        #endregion

        #region Public fields

        /// <summary>
        /// Filled by FoldersCleaner.calculateInternal and consumed by its cleanInternal. The
        /// RecycleBinCleaner here never fills them, so for it they stay null. Files and Directories
        /// return these same lists, not copies.
        /// </summary>
        public List<FileDetails> _files, _directories;

        #endregion

        #region Public event
        /// <summary>
        /// Each concrete cleaner returns one fixed CleanItemsType value naming its category.
        /// </summary>
        public abstract CleanItemsType ItemType
        {
            get;
        }
        /// <summary>
        /// Raised from onCleanFinished at the end of cleanInternal, so after clean() the handlers
        /// run on the worker thread it started.
        /// </summary>
        public event Action CleanFinished;
        /// <summary>
        /// Raised after each file deletion that did not throw in FoldersCleaner.cleanInternal;
        /// handlers can read CleanedSize for the running total.
        /// </summary>
        public event Action CleanProgress;
        #endregion
        /// <summary>
        /// Gets whether _files or _directories has a file with positive size
        ///</summary>
        public bool ContainsFiles
        {
            get
            {
                // Entries added by retrieveDirectories carry size 0, so they never make this true
                // on their own. Two null lists give false.
                bool fileContains = false, dirContains = false;
                if (Files == null && Directories == null)
                    return false;
                if (Files != null)
                    fileContains = Files.Any(x => x.Size > 0);
                if (Directories != null)
                    dirContains = Directories.Any(x => x.Size > 0);
                return fileContains || dirContains;
            }
        }
        /// <summary>
        /// Gets or sets how much disk space is cleaned in bytes
        /// </summary>
        public long CleanedSize
        {
            get
            {
                // The lock pairs with the setter so a 64-bit value written on the worker thread is
                // never read half-updated on a 32-bit runtime.
                lock (_guard)
                    return _cleanedSize;
            }
            protected set
            {
                lock (_guard)
                    _cleanedSize = value;
            }
        }

        /// <summary>
        /// Gets how much disk space is remained in bytes
        /// </summary>
        public long RemainedSize
        {
            // Clamped at zero: Size 1000 with CleanedSize 1200 gives 0 rather than -200.
            get { return Math.Max(0, Size - CleanedSize); }
        }

        /// <summary>
        /// Gets or sets whether calculate item is enabled. It means, whether this item must be cleaned or not.
        /// </summary>
        internal bool IsEnabled { get; set; }
        /// <summary>
        /// Gets all the directories which could be cleaned
        /// </summary>
        public List<FileDetails> Directories
        {
            get
            {
                // Returns the live list, so callers see entries the cleaner adds or clears later.
                return _directories;
            }
        }
        /// <summary>
        /// Gets all the files which could be cleaned
        /// </summary>
        public List<FileDetails> Files
        {
            get
            {
                return _files;
            }
        }

        /// <summary>
        /// Does the removal synchronously and must end with onCleanFinished so the flag is cleared
        /// and CleanFinished raised. clean() runs it on a new thread; forceClean calls it directly.
        /// </summary>
        public abstract void cleanInternal();
        /// <summary>
        /// Default false means "not empty"; FoldersCleaner reports true only when none of its
        /// folders exist.
        /// </summary>
        public virtual bool IsFolderListEmpty() { return false; }
        /// <summary>
        /// Default false; FoldersCleaner overrides it to check that each folder lies on the drive
        /// holding the Windows system directory.
        /// </summary>
        public virtual bool IsFolderListOnSystemDisk() { return false; }
        protected virtual void onCleanFinished()
        {
            // Base-class cleanup runs first, then the flag goes false, then handlers run, so a
            // CleanFinished handler already sees CleaningInProgress as false.
            finishWork();
            CleaningInProgress = false;
            if (CleanFinished != null)
                CleanFinished();
        }
        protected virtual void onCleanProgress()
        {
            if (CleanProgress != null)
                CleanProgress();
        }
        /// <summary>
        /// True from clean() until onCleanFinished; forceClean never sets it to true.
        /// </summary>
        public bool CleaningInProgress { get; protected set; }
        public virtual void clean()
        {
            // The lock covers only creating and starting the worker thread, not the cleaning
            // itself.
            lock (_workGuard)
            {
                try
                {
                    CleaningInProgress = true;
                    // The lambda ignores its state argument; cleanInternal runs wholly on this
                    // thread and clean() returns right after Start.
                    _workingThread = new Thread((o) =>
                    {
                        cleanInternal();
                    });
                    _workingThread.Start();
                }
                catch
                {
                    // Only creating or starting the thread can throw here; resetting the flag
                    // keeps it from staying true when no worker runs.
                    CleaningInProgress = false;
                }
            }
        }

        /// <summary>
        /// NextDouble is in [0, 1), so the result is 2000 ms plus under 1000 ms; a draw of 0.25
        /// gives 2250 ms. Subclasses may override it to change the pacing.
        /// </summary>
        protected virtual TimeSpan generateDelay()
        {
            return TimeSpan.FromMilliseconds(_random.NextDouble() * 1000 + MIN_DELAY);
        }

        #region SubClasses
        /// <summary>
        /// Reads the Recycle Bin size per drive through Shell32 and empties every bin in one call;
        /// calculation sets Size and StoredDisks but never fills the file lists.
        /// </summary>
        public class RecycleBinCleaner : CleanerBase
        {
            /// <summary>
            /// Flag values passed to SHEmptyRecycleBin; only SHERB_ALL is used, which in this enum
            /// is the OR of the progress-UI and sound bits.
            /// </summary>
            [Flags]
            enum SHERB : int { SHERB_NOCONFIRMATION = 0, SHERB_NOPROGRESSUI = 1, SHERB_NOSOUND = 2, SHERB_ALL = 3 };

            /// <summary>
            /// Mirrors the structure SHQueryRecycleBin fills; field order and packing must stay as
            /// they are so the native call writes the right offsets.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 4)]
            struct SHQUERYRBINFO
            {
                internal IntPtr cbSize;
                internal long i64Size;
                internal long i64NumItems;

                /// <summary>
                /// cbSize must hold the marshaled size of the structure before the call, and each
                /// instance in this class is built through this factory.
                /// </summary>
                internal static SHQUERYRBINFO create()
                {
                    return new SHQUERYRBINFO {cbSize = new IntPtr(Marshal.SizeOf(typeof(SHQUERYRBINFO)))};
                }
            };

            /// <summary>
            /// A null pszRootPath targets the bins of every drive.
            /// </summary>
            [DllImport("Shell32.dll", EntryPoint = "SHEmptyRecycleBin", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
            static extern int SHEmptyRecycleBin(IntPtr hwnd, [MarshalAs(UnmanagedType.LPWStr)]string pszRootPath, SHERB dwFlags);

            /// <summary>
            /// Fills lpBuffer with drive roots such as "C:\", each ending in '\0', followed by one
            /// more '\0'. It returns the character count without that final terminator, and 0 on
            /// failure.
            /// </summary>
            [DllImport("kernel32.dll", EntryPoint = "GetLogicalDriveStringsW", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Winapi)]
            static extern int GetLogicalDriveStrings(uint nBufferLength, [Out] char[] lpBuffer);

            /// <summary>
            /// Returns an HRESULT, 0 on success; a root path queries that drive's bin, and null
            /// queries all bins together.
            /// </summary>
            [DllImport("Shell32.dll", EntryPoint = "SHQueryRecycleBinW", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
            static extern int SHQueryRecycleBin([MarshalAs(UnmanagedType.LPWStr)] string pszRootPath, ref SHQUERYRBINFO pSHQueryRBInfo);

            public override void calculateInternal()
            {
                // A fresh per-drive map for each calculation; queryRecycleBin writes into it.
                StoredDisks = new Dictionary<string, double>();
                var maxDelay = generateDelay();
                // The deadline is fixed before the query, so query time uses up part of the delay
                // instead of adding to it. A 2400 ms delay and a 900 ms query leave a 1500 ms
                // sleep.
                var curTime = DateTime.Now + maxDelay;

                queryRecycleBin();
                var curTime1 = DateTime.Now;
                var sleepTime = curTime - curTime1;///Let the thread sleep for random time
                
                // Remaining waits of 100 ms or less, and negative ones when the query overran, are
                // skipped.
                if (sleepTime.TotalMilliseconds > 100)
                    Thread.Sleep(sleepTime);
                onCalculationFinished();
            }

            /// <summary>
            /// Prefers per-drive queries. Only when the drive list cannot be read does it query all
            /// bins at once and book the whole size to the system drive. Errors are logged, not
            /// rethrown. The per-drive path adds into Size, which is why cleanInternal zeroes Size
            /// first.
            /// </summary>
            private void queryRecycleBin()
            {
                try
                {
                    const int maxLimit = 1024;
                    char[] buff = new char[maxLimit];
                    var resultSize = GetLogicalDriveStrings(maxLimit, buff);
                    if (resultSize > 0)
                        querySizeOfEveryDiskInRecycleBin(resultSize, buff);
                    else
                    {
                        SHQUERYRBINFO info = SHQUERYRBINFO.create();
                        int result = SHQueryRecycleBin(null, ref info);

                        if (result == 0)
                        {
                            // Assigned, not added, because this single result already covers all
                            // drives.
                            Size = info.i64Size;
                            if (info.i64Size == 0 && info.i64NumItems > 0)
                                Size = 1; // The Recycle Bin only contains corrupt files

                            var driveInfo = ToolboxCommon.Utils.retrieveSystemDiskInfo();
                            if (driveInfo != null)
                            {
                                // Keys use the lowercased root name, e.g. "c:\", matching the keys
                                // written by the per-drive path.
                                var lowerCasedName = driveInfo.RootDirectory.Name.ToLower();
                                StoredDisks[lowerCasedName] = (double) info.i64Size;
                            }
                        }
                        else
                        {
                            // The failed HRESULT is logged and Size keeps its previous value.
                            Logging.PTLogExt("Query RecycleBin for all drives failure: {0}", Marshal.GetExceptionForHR(result));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.PTLog("Query RecycleBin failed: {0}", ex.Message);
                }
            }
            /// <summary>
            /// This method retrieves the size of the recycle bin so that to make a statistics about the cleanable items.
            /// </summary>
            private void queryTotalRecycleBinAmount()
            {
                // Same logic as the fallback branch in queryRecycleBin, without its exception
                // handling; it runs only after the per-drive pass left Size at 0.
                SHQUERYRBINFO info = SHQUERYRBINFO.create();
                int result = SHQueryRecycleBin(null, ref info);

                if (result == 0)
                {
                    Size = info.i64Size;
                    if (info.i64Size == 0 && info.i64NumItems > 0)
                        Size = 1; // The Recycle Bin only contains corrupt files

                    var driveInfo = ToolboxCommon.Utils.retrieveSystemDiskInfo();
                    if (driveInfo != null)
                    {
                        var lowerCasedName = driveInfo.RootDirectory.Name.ToLower();
                        StoredDisks[lowerCasedName] = (double) info.i64Size;
                    }
                }
            }
            /// <summary>
            /// Walks the double-null-terminated drive list. For "C:\", '\0', "D:\", '\0', '\0' the
            /// size is 8. The first pass finds '\0' at 3 and queries "C:\". The next starts at 4,
            /// finds '\0' at 7 and queries "D:\". Then the start is 8, equal to size, and the loop
            /// ends.
            /// </summary>
            private void querySizeOfEveryDiskInRecycleBin(int size, char[] buffer)
            {
                int index = 0, currentIndexStart = 0;
                // The '\0' test also stops at the empty string that closes the list.
                while (currentIndexStart < size && buffer[currentIndexStart] != '\0')
                {
                    index = Array.IndexOf(buffer, '\0', currentIndexStart);

                    string name = new string(buffer, currentIndexStart, index - currentIndexStart);
                    SHQUERYRBINFO info = SHQUERYRBINFO.create();

                    int result = SHQueryRecycleBin(name, ref info);
                    if (result == 0)
                    {
                        // Added, so each drive's bin contributes to one running total.
                        Size += info.i64Size;
                        if (info.i64Size == 0 && info.i64NumItems > 0)
                            Size += 1; // The Recycle Bin only contains corrupt files

                        if (!String.IsNullOrEmpty(name))
                        {
                            name = name.ToLower();
                            // Drive names that lowercase to the same key are merged by adding
                            // their sizes.
                            if (!StoredDisks.ContainsKey(name))
                                StoredDisks.Add(name.ToLower(), info.i64Size);
                            else
                                StoredDisks[name] += info.i64Size;
                        }
                    }
                    else
                    {
                        Logging.PTLogExt("Query RecycleBin for {0} failure: {1}", name, Marshal.GetExceptionForHR(result));
                    }
                    currentIndexStart = index + 1;
                }

                // When every drive reported 0 bytes or failed, one all-drives query is tried; it
                // overwrites Size rather than adding to it.
                if (Size == 0)
                    queryTotalRecycleBinAmount();
            }
            /// <summary>
            /// Runs cleanInternal synchronously on the caller's thread, bypassing clean().
            /// CleaningInProgress is not set to true first, but onCleanFinished still clears it and
            /// raises CleanFinished.
            /// </summary>
            internal void forceClean()
            {
                cleanInternal();
            }
            public override void cleanInternal()
            {
                // A null root with SHERB_ALL empties every drive's bin. A failure is only logged,
                // and the re-query below still measures what is left.
                int hresult = SHEmptyRecycleBin(IntPtr.Zero, null, SHERB.SHERB_ALL);

                if (hresult != 0)
                    Logging.PTLog("Empty RecycleBin failure: {0}", Marshal.GetExceptionForHR(hresult));
                // The bin is queried again after emptying: freed = old size - new size.
                var oldSize = Size;
                // Zeroed because the per-drive query adds into Size instead of assigning it.
                Size = 0;
                queryRecycleBin();
                // Freed bytes: 5000 bytes before and 200 left after gives 4800. Math.Max keeps the
                // result at 0 if the bin grew in the meantime.
                CleanedSize = Math.Max(0, oldSize - Size);
                onCleanFinished();
            }

            public override CleanItemsType ItemType
            {
                get { return CleanItemsType.RecycleBin; }
            }
        }

        /// <summary>
        /// Gathers every file under the folders from getFoldersList, totals their sizes per drive,
        /// and when cleaning deletes those files and the folders' immediate subdirectories.
        /// Subclasses supply the folder list and may add, skip or protect files.
        /// </summary>
        public abstract class FoldersCleaner : CleanerBase
        {
            /// <summary>
            /// Paths left out of _files; recreated on each calculation and filled by getSkipFiles.
            /// </summary>
            public List<string> _skippedFiles;
            /// <summary>
            /// When overridden returns the full path of folders to clean(enumerate); otherwise returns NULL.
            /// </summary>
            /// <returns>The full path of folders to clean(enumerate);otherwise returns NULL</returns>
            public abstract string[] getFoldersList();
            public override bool IsFolderListOnSystemDisk()
            {
                // Roots are compared lowercased, such as "c:\". A folder on another drive, or one
                // whose root cannot be found, gives false; an empty list gives true.
                var systemRootDir = Path.GetPathRoot(Environment.SystemDirectory).ToLower();
                foreach (var s in getFoldersList())
                {
                    try
                    {
                        string curDir = Directory.GetDirectoryRoot(s).ToLower();

                        if (curDir != systemRootDir)
                            return false;
                    }
                    catch
                    {
                        return false;
                    }
                }
                return true;
            }
            public override void calculateInternal()
            {
                // The lists and the drive map are recreated on each calculation.
                StoredDisks = new Dictionary<string, double>();
                _skippedFiles = new List<string>();
                List<string> files = new List<string>();
                _files = new List<FileDetails>();
                _directories = new List<FileDetails>();
                try
                {
                    // Missing folders are skipped, and an exception inside one folder skips just
                    // that folder.
                    foreach (var folder in getFoldersList())
                    {
                        try
                        {
                            if (Directory.Exists(folder))
                            {
                                // Runs before file enumeration and has no guard of its own. If
                                // listing the subdirectories throws, the catch below also skips
                                // that folder's files.
                                retrieveDirectories(folder);
                                enumerateFilesInFolder(folder, files);
                            }
                        }
                        catch
                        {
                        }
                    }
                    // Special files are added before skips are collected, so the Except below can
                    // filter them too.
                    addSpecialFiles(files);
                    getSkipFiles();
                    var maxDelay = generateDelay();
                    var curTime = DateTime.Now+maxDelay;
                    if (files.Count > 0)
                    {
                        // Spreads the delay over the files: 2500 ms over 50 files is 50 ms each.
                        // The count is taken before skipped paths are removed.
                        var sleepTime = TimeSpan.FromMilliseconds(maxDelay.TotalMilliseconds / files.Count);
                        // Except removes skipped paths and also collapses duplicate paths, since
                        // it yields distinct elements.
                        files = files.Except(_skippedFiles)?.ToList();
                        foreach (var file in files)
                        {
                            try
                            {
                                // FileInfo.Length throws for a path that does not exist, such as a
                                // dump file that was never written, and the catch drops that path.
                                FileInfo fileInfo = new FileInfo(file);
                                var rootName = Directory.GetDirectoryRoot(fileInfo.FullName);
                                var fileDetailsItem = new FileDetails(fileInfo.DirectoryName, fileInfo.FullName,
                                    fileInfo.Length, false);

                                // Size and the drive's entry in StoredDisks grow by the same
                                // amount, keyed by lowercased root.
                                Size += fileDetailsItem.Size;
                                if (!String.IsNullOrEmpty(rootName))
                                {
                                    rootName = rootName.ToLower();
                                    if (!StoredDisks.ContainsKey(rootName))
                                        StoredDisks.Add(rootName, fileDetailsItem.Size);
                                    else
                                        StoredDisks[rootName] += fileDetailsItem.Size;
                                }

                                onCalculationProgress();

                                _files.Add(fileDetailsItem);
                                // Per-file pauses stop once the deadline passes, so a large folder
                                // is not slowed beyond the delay.
                                if (curTime > DateTime.Now)
                                    Thread.Sleep(sleepTime);
                            }
                            catch
                            {
                            }
                        }
                        sleepTime = curTime - DateTime.Now;///Let the thread sleep for random time

                        // Whatever remains of the delay is slept only when it is over 100 ms.
                        if (sleepTime.TotalMilliseconds > 100)
                            Thread.Sleep(sleepTime);
                    }
                    else
                        Thread.Sleep(maxDelay);
                    onCalculationFinished();
                }
                catch (Exception ex)
                {
                    // Errors from outside the per-folder and per-file catches end up here and are
                    // logged.
                    Logging.PTLog("An error has occurred when attempting to clean folder {0}", ex);
                }
            }

            /// <summary>
            /// True when none of the folders exists, including when the list is empty.
            /// </summary>
            public override bool IsFolderListEmpty()
            {
                foreach (var s in this.getFoldersList())
                {
                    if (Directory.Exists(s))
                        return false;
                }
                return true;
            }
            /// <summary>
            /// When overriden adds special files to files list
            /// </summary>
            public virtual void addSpecialFiles(List<string> files)
            { }

            /// <summary>
            /// Recursive and depth-first: a folder's files are added before its subfolders are
            /// visited. The two try blocks are separate, so a folder whose files cannot be listed
            /// is still descended into, and an unreadable subfolder drops only its own subtree.
            /// </summary>
            public void enumerateFilesInFolder(string folder, List<string> files)
            {
                try
                {
                    files.AddRange(Directory.GetFiles(folder));
                }
                catch
                {
                }
                try
                {
                    var directories = Directory.GetDirectories(folder);
                    foreach (var dir in directories)
                        enumerateFilesInFolder(dir, files);
                }
                catch
                {
                }
            }

            /// <summary>
            /// Records only the folder's immediate children, with size 0. cleanInternal deletes
            /// each one recursively, which removes deeper levels while the listed folder itself
            /// stays. It does nothing until calculateInternal has created the list.
            /// </summary>
            public void retrieveDirectories(string folder)
            {
                if (_directories == null)
                    return;
                var directories = Directory.GetDirectories(folder);
                foreach (var dir in directories)
                    _directories.Add(new FileDetails(null, dir, 0, true));
            }

            /// <summary>
            /// Collects files matching "Parallels*.log.*" from the top level of each folder only.
            /// It creates the list if it is called before calculation.
            /// </summary>
            public virtual void getSkipFiles()
            {
                if (_skippedFiles == null)
                    _skippedFiles = new List<string>();
                foreach (var folder in getFoldersList())
                {
                    var filtered = FilterParallelLogsFromDir(folder);
                    if (filtered != null)
                        _skippedFiles.AddRange(filtered);
                }
            }

            /// <summary>
            /// Returns null when the folder is missing or cannot be read, so callers check for null
            /// before using the result.
            /// </summary>
            private static List<string> FilterParallelLogsFromDir(string parent)
            {
                try
                {
                    if (Directory.Exists(parent))
                    {
                        return Directory.EnumerateFiles(parent, "Parallels*.log.*")
                            .ToList();
                    }
                }
                catch
                {
                }

                return null;
            }

            public override void cleanInternal()
            {
                var maxDelay = generateDelay();
                var curTime = DateTime.Now + maxDelay;
                // With no recorded files, the whole delay is slept instead.
                if (_files != null && _files.Count > 0)
                {
                    // 2500 ms over 500 files gives 5 ms per file.
                    var sleepTime = TimeSpan.FromMilliseconds(maxDelay.TotalMilliseconds / _files.Count);
                    for (int i = 0; i < _files.Count; i++)
                    {
                        try
                        {
                            // Subclasses can veto single files here, at delete time rather than
                            // during calculation.
                            if (canRemoveFile(_files[i].Name))
                            {
                                File.Delete(_files[i].Name);

                                // Counted only after File.Delete returns without throwing; a file
                                // whose deletion throws adds nothing.
                                CleanedSize += _files[i].Size;
                                onCleanProgress();
                            }
                        }
                        catch
                        {
                        }
                        // Pauses only while the per-file share is under 10 ms and the deadline has
                        // not passed. With 5 ms for each of 500 files it pauses; with 50 ms for
                        // each of 50 files it does not.
                        if (sleepTime.TotalMilliseconds < 10 && DateTime.Now < curTime)
                            Thread.Sleep(sleepTime);
                    }
                }
                else
                    Thread.Sleep(maxDelay);
                if (_directories != null)
                {
                    for (int i = 0; i < _directories.Count; i++)
                    {
                        try
                        {
                            // true deletes each directory with all its contents; a directory that
                            // cannot be removed is left and the error ignored.
                            Directory.Delete(_directories[i].Name, true);
                        }
                        catch
                        {
                        }
                    }
                    // Cleared after the pass, so a second clean without recalculation does not
                    // retry them; _files is kept.
                    _directories.Clear();
                }
                onCleanFinished();
            }

            /// <summary>
            /// The default allows every file; overrides protect chosen files.
            /// </summary>
            public virtual bool canRemoveFile(string file)
            {
                return true;
            }
        }

        /// <summary>
        /// Cleans the current user's temp folder, as returned by Path.GetTempPath.
        /// </summary>
        public class UserTempCleaner : FoldersCleaner
        {
            public override string[] getFoldersList()
            {
                return new[] {Path.GetTempPath()};
            }

            /// <summary>
            /// Overridden empty, so _skippedFiles stays the empty list created in
            /// calculateInternal.
            /// </summary>
            public override void getSkipFiles()
            {
                //Temp file may be used when cleaning
            }

            public override CleanItemsType ItemType
            {
                get { return CleanItemsType.UserTemp; }
            }
        }

        /// <summary>
        /// Targets the default Chrome profile cache, the cache2\entries folder of each Firefox
        /// profile and an IE subfolder of the Internet cache, all for the current user.
        /// </summary>
        public class BrowsersCacheCleaner : FoldersCleaner
        {
            public override string[] getFoldersList()
            {
                try
                {

                    string userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                    List<string> folders = new List<string>();
                    // Chrome cache
                    folders.Add(userProfile + @"\AppData\Local\Google\Chrome\User Data\Default\Cache");
                    // FireFox cache
                    try
                    {
                        // A missing Firefox profiles folder throws here and is ignored, keeping
                        // the other entries.
                        var firefoxProfiles = Directory.GetDirectories(userProfile + @"\AppData\Local\Mozilla\Firefox\Profiles");
                        foreach (var firefoxProfile in firefoxProfiles)
                        {
                            folders.Add(firefoxProfile + @"\cache2\entries");
                        }
                    }
                    catch
                    {
                    }
                    // Internet Explorer cache
                    folders.Add(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache) + @"\IE");
                    return folders.ToArray();
                }
                catch (Exception)
                {
                    // Any error while building the paths yields an empty list. calculateInternal
                    // then finds nothing, and IsFolderListEmpty reports true.
                    return new string[0];
                }
            }

            public override CleanItemsType ItemType
            {
                get { return CleanItemsType.BrowsersCaches; }
            }
        }

        /// <summary>
        /// Three Office-related subfolders of the Internet cache folder.
        /// </summary>
        public class OfficeCacheCleaner : FoldersCleaner
        {
            public override string[] getFoldersList()
            {
                string baseFolder = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);
                return new[]
                {
                    baseFolder + @"\Content.MSO", baseFolder + @"\Content.Outlook",
                    baseFolder + @"\Content.Word",
                };
            }

            public override CleanItemsType ItemType
            {
                get { return CleanItemsType.OfficeCaches; }
            }
        }

        /// <summary>
        /// Skype media cache folders found anywhere under Roaming\Skype, plus the ViberDownloads
        /// folder in Documents.
        /// </summary>
        public class MessengerCacheCleaner : FoldersCleaner
        {
            public override string[] getFoldersList()
            {
                try
                {
                    List<string> folders = new List<string>();
                    try
                    {
                        // The pattern is matched against directory names at every depth; a missing
                        // Skype folder throws and is ignored.
                        folders.AddRange(Directory.GetDirectories(
                            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + @"\AppData\Roaming\Skype",
                            "media_cache_v3.", SearchOption.AllDirectories));
                    }
                    catch
                    {
                    }
                    folders.Add(Environment.GetFolderPath(Environment.SpecialFolder.Personal)+"\\ViberDownloads");
                    return folders.ToArray();
                }
                catch (Exception)
                {
                    return new string[0];
                }
            }

            public override CleanItemsType ItemType
            {
                get { return CleanItemsType.MessengersCaches; }
            }
        }

        /// <summary>
        /// Windows temp, minidump, Explorer and error-report folders, plus three dump files
        /// directly in the Windows folder.
        /// </summary>
        public class SystemTempCleaner : FoldersCleaner
        {
            public override string[] getFoldersList()
            {
                try
                {
                    string systemDisk = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
                    return new[]
                    {
                        systemDisk + @"\Temp",
                        systemDisk + @"\Minidump",
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                        @"\Microsoft\Windows\Explorer",
                        systemDisk + @"\Downloaded Program Files",
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                        @"\Microsoft\Windows\WER\ReportArchive",
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                        @"\Microsoft\Windows\WER\ReportQueue",
                    };
                }
                catch (Exception)
                {
                    return new string[0];
                }
            }

            public override void addSpecialFiles(List<string> files)
            {
                base.addSpecialFiles(files);
                // Dump files are added by path whether or not they exist; calculateInternal drops
                // the missing ones when it reads their length.
                addDumpFile("Minidump.dat", files);
                addDumpFile("Memorydump.dat", files);
                addDumpFile("Memory.DMP", files);
            }

            public override void calculateInternal()
            {
                base.calculateInternal();
            }
            /// <summary>
            /// Builds the path as the Windows folder, a backslash and the given name.
            /// </summary>
            void addDumpFile(string dmp, List<string> files)
            {
                string systemDisk = Environment.GetFolderPath(Environment.SpecialFolder.Windows);

                files.Add(systemDisk + @"\" + dmp);
            }

            public override CleanItemsType ItemType
            {
                get { return CleanItemsType.SystemTemp; }
            }
        }

        /// <summary>
        /// The Windows Logs and Panther folders, with one file name protected at delete time.
        /// </summary>
        public class SystemLogsCleaner : FoldersCleaner
        {
            public override string[] getFoldersList()
            {
                try
                {
                    string systemDisk = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
                    return new[]
                    {
                        systemDisk + @"\Logs",
                        systemDisk + @"\Panther",
                    };
                }
                catch (Exception)
                {
                    return new string[0];
                }
            }

            public override bool canRemoveFile(string file)
            {
                var name = Path.GetFileName(file);
                // Only the file name is compared, ignoring case, so a file named "parallels.log"
                // in any subfolder is kept while the other files are deleted.
                if (name.Equals("parallels.log", StringComparison.InvariantCultureIgnoreCase))
                    return false;

                return base.canRemoveFile(file);
            }

            public override CleanItemsType ItemType
            {
                get { return CleanItemsType.SystemLogs; }
            }
        }
        /// <summary>
        /// Fixed iTunes cache, log, cookie and old-library folders under Music, Roaming and Local
        /// AppData.
        /// </summary>
        public class ITunesTempFilesCleaner : FoldersCleaner
        {
            public override CleanItemsType ItemType
            {
                get { return CleanItemsType.iTunesTempFiles; }
            }

            public override string[] getFoldersList()
            {
                try
                {
                    return new[]
                    {
                        Environment.GetFolderPath(Environment.SpecialFolder.MyMusic) + @"\iTunes\Album Artwork\Cache",
                        Environment.GetFolderPath(Environment.SpecialFolder.MyMusic) + @"\iTunes\Previous iTunes Libraries",
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Apple Computer\iTunes\iPhone Updater Logs",
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Apple Computer\iTunes\Cookies",
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Apple Computer\Logs",
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Apple Computer\iTunes\SubscriptionPlayCache",
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Apple Computer\iTunes\fsCachedData"
                    };
                }
                catch (Exception)
                {
                    return new string[0];
                }
            }
        }
        /// <summary>
        /// The iTunes Mobile Applications folder under Music.
        /// </summary>
        public class MobileApplicationCleaner : FoldersCleaner
        {
            public override CleanItemsType ItemType
            {
                get { return CleanItemsType.MobileApplications; }
            }
            public override string[] getFoldersList()
            {
                try
                {
                    return new[]
                    {
                        Environment.GetFolderPath(Environment.SpecialFolder.MyMusic) + @"\iTunes\iTunes Media\Mobile Applications"
                    };
                }
                catch (Exception)
                {
                    return new string[0];
                }
            }
        }
        /// <summary>
        /// The MobileSync backup folder under Roaming AppData.
        /// </summary>
        public class iOSDeviceBackupsCleaner : FoldersCleaner
        {
            public override CleanItemsType ItemType
            {
                get { return CleanItemsType.iOSDeviceBackups; }
            }

            public override string[] getFoldersList()
            {
                try
                {
                    return new[]
                    {
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Apple Computer\MobileSync\Backup",
                    };
                }
                catch (Exception)
                {
                    return new string[0];
                }
            }
        }
        /// <summary>
        /// The iPhone, iPad and iPod software update folders under Roaming AppData.
        /// </summary>
        public class OldiOSsoftwareUpdatesCleaner : FoldersCleaner
        {
            public override CleanItemsType ItemType
            {
                get { return CleanItemsType.OldiOSsoftwareUpdates; }
            }
            public override string[] getFoldersList()
            {
                try
                {
                    return new[]
                    {
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Apple Computer\iTunes\iPhone Software Updates",
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Apple Computer\iTunes\iPad Software Updates",
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Apple Computer\iTunes\iPod Software Updates",
                    };
                }
                catch (Exception)
                {
                    return new string[0];
                }
            }
        }

        /// <summary>
        /// User related static directory with auto-downloaded files
        /// </summary>
        public class DownloadsFolderCleaner : FoldersCleaner
        {
            public override string[] getFoldersList()
            {
                // The Downloads folder under the user profile, joined with Path.Combine.
                return new [] { Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads")};
            }

            /// <summary>
            /// Overridden empty so nothing is excluded, not even files matching the Parallels log
            /// pattern.
            /// </summary>
            public override void getSkipFiles()
            {
                //Skip nothing
            }

            public override CleanItemsType ItemType
            {
                get { return CleanItemsType.DownloadsFolder; }
            }
        }


        #endregion
    }
}
