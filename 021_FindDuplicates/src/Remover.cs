/*
 * Deletes the user's selected duplicate files and re-verifies duplicate groups, each on its own
 * background thread held in _thread. Before removal, removeFiles compares each selected file's
 * stored write time with the disk. Files whose time has moved are compared again against a
 * reference copy through a Listener, and only files that still match are passed to
 * FileOperation.moveToRecycleBin. checkFilesLoop uses the same scheme to rebuild a single group.
 * stop and terminate raise _abort and reach the running Listener through ActiveChecker, and
 * results go back by RemoveFinished or a CheckFinishedDelegate, both handed to
 * Utils.execInDispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Threading;
using ToolboxCommon;

namespace FindDuplicates
{
    class Remover
    {
        /// <summary>
        /// Of these states, only CheckFiles and Canceled are assigned in this class, and only
        /// Canceled is ever tested.
        /// </summary>
        internal enum Actions
        {
            None, Remove, CheckFiles, Canceled
        }

        /// <summary>
        /// Receives the verified group, the regrouped duplicates (null when nothing needed checking
        /// or the thread was aborted), and the filenames still left in the check list.
        /// </summary>
        internal delegate void CheckFinishedDelegate(DuplicatesEntity source, List<DuplicatesEntityBase> newDups, List<string> checkedFiles);
        internal event Action<RemoveResultsList> RemoveFinished;

        private                  Thread     _thread;
        /// <summary>
        /// The Listener currently comparing files; it is read and written only through
        /// ActiveChecker, so callers of stop and terminate on another thread see it under _guard.
        /// </summary>
        private                  Listener   _checker;
        private                  bool       _abort;
        private                  Actions    _currentAction;
        private                  object     _guard = new object();

        /// <summary>
        /// Binary size units: MB_DENOMINATOR is 1,048,576 and GB_DENOMINATOR is 1,073,741,824.
        /// </summary>
        internal static readonly double     KB_DENOMINATOR = 1024.0;
        internal static readonly double     MB_DENOMINATOR = 1024.0 * KB_DENOMINATOR;
        internal static readonly double     GB_DENOMINATOR = 1024.0 * MB_DENOMINATOR;

        #region static functions
        /// <summary>
        /// Returns true for every input; neither argument is read.
        /// </summary>
        internal static bool isFileModified(List<DuplicatesEntity> group, DuplicatesEntity file)
        {
            return true;
        }                                    
        #endregion

        /// <summary>
        /// Logs the start with the selected count and size, aborts any worker still running, clears
        /// each group's error flags, then starts removeLoop on a new thread; _abort is cleared
        /// before Start so the new loop does not exit at once.
        /// </summary>
        internal void startRemove(DuplicatesStorage toRemove)
        {
            CEP.log(CEP.ACTION_START, new CEPDictionary() { { "Action", "Remove" } }, new CEPDictionary() { { "Files", toRemove.SelectedCount }, { "Size", toRemove.SelectedSize } });
            if (_thread != null)
            {
                _thread.Abort();
            }
            foreach (var group in toRemove.Items)
            {
                group.resetErrorState();
            }
            _thread = new Thread(() => removeLoop(toRemove.Items));
            _abort = false;
            _thread.Start();
        }

        /// <summary>
        /// Only requests a stop: the worker notices _abort between files or groups, and terminating
        /// the active Listener releases a worker blocked in WaitOne.
        /// </summary>
        internal void stop()
        {
            _abort = true;
            ActiveChecker?.terminate();
        }
      
        internal bool IsAborted { get => _abort; }

        /// <summary>
        /// Processes groups in order, skips those with nothing selected, and stops after the group
        /// during which an abort was seen. A ThreadAbortException is swallowed so partial results
        /// are still logged and delivered.
        /// </summary>
        void removeLoop(IReadOnlyList<DuplicatesEntity> toRemove)
        {
            RemoveResultsList result = new RemoveResultsList();

            try
            {
                foreach (DuplicatesEntity entity in toRemove)
                {
                    if (entity.SelectedCount > 0)
                    {
                        result.Add(removeFiles(entity));
                    }
                    if (IsAborted)
                    {
                        break;
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            _thread = null;

            CEP.log(CEP.ACTION_STOP, new CEPDictionary() { { "Action", "Remove" } }, null);
            // The handler is copied first so a subscriber leaving between the null check and the
            // call cannot cause a null invoke.
            var finished = RemoveFinished;
            if (finished != null)
            {
                Utils.execInDispatcher(() => finished(result));
            }
        }

        /// <summary>
        /// Splits the selected files three ways: files missing from disk count as already removed,
        /// files with an unchanged write time are queued for removal, and files whose write time
        /// moved are compared against a reference copy before anything is decided.
        /// </summary>
        internal RemoveResults removeFiles(DuplicatesEntityBase dups)
        {
            var              files      = new List<FileInfo>();  // files to change
            var              unchanged  = new List<FileInfo>();  // files to remove
            RemoveResults    result     = new RemoveResults(dups);

            foreach (var entry in dups.Files)
            {
                if (_abort) break;
                if (entry.IsSelected)
                {
                    if (File.Exists(entry.Filename))
                    {
                        if (entry.LastModified == File.GetLastWriteTimeUtc(entry.Filename))
                        {
                            unchanged.Add(entry);
                        }
                        else
                        {
                            files.Add(entry);
                        }
                    }
                    else
                    {
                        result.Removed.Add(entry);
                    }
                }
            }

            if (files.Count > 0)
            {
                // When findPattern finds no reference, every changed file is reported as Changed
                // without comparison.
                FileInfo        pattern  = findPattern(dups);

                if (pattern != null)
                {
                    AutoResetEvent       evn    = null;
                    List<DuplicatesEntityBase> checkResult = null;
                    // The Listener runs asynchronously; the AutoResetEvent blocks this worker
                    // until it either finishes or is terminated, and the Terminated path leaves
                    // checkResult null.
                    using (Listener checker = new Listener())
                    {
                        evn = new AutoResetEvent(false);
                        checker.Finished   += (List<DuplicatesEntityBase> d) => { checkResult = d; evn.Set(); };
                        checker.Terminated += () => evn.Set();
                        ActiveChecker       = checker;
                        var toCheck         = new List<string>() { pattern.Filename };
                        toCheck.AddRange(files.Select(f => f.Filename));
                        checker.startFind(toCheck);
                        evn.WaitOne();
                    }
                    ActiveChecker = null;
                    // An abort or a terminated check returns before the removal loop, so even the
                    // files already in unchanged stay on disk.
                    if (IsAborted || checkResult == null) return result;

                    // The group holding the reference file lists every changed file that is still
                    // identical to it.
                    DuplicatesEntityBase checkItem = checkResult.FirstOrDefault(x => x.Files.Any(y => y.Filename == pattern.Filename));
                    if (checkItem != null)
                    {
                        for (int i = 0; i < checkItem.Files.Count; ++i)
                        {
                            FileInfo info = checkItem.Files[i];
                            if (info.Filename == pattern.Filename)
                            {
                                // The reference entry is skipped when the user did not select it,
                                // so a copy the user chose to keep is not queued.
                                if (!pattern.IsSelected || unchanged.Contains(pattern))
                                {
                                    continue;
                                }
                            }
                            // Each changed file found in that group moves from files to unchanged;
                            // for example, with files {b, c} and a group {a, b}, b is removed and
                            // c is reported as Changed.
                            FileInfo fInfo = files.FirstOrDefault(x => x.Filename == info.Filename);
                            if (fInfo != null)
                            {
                                unchanged.Add(info);
                                files.Remove(fInfo);
                            }
                        }
                    }
                }
                result.Changed.AddRange(files);
            }

            // Each successful move clears HasRemoveError and lands in both Removed and
            // RemovedByTool; files that were already missing appear only in Removed, and failures
            // go to Error with the flag set.
            foreach (var entry in unchanged)
            {
                if (_abort) break;
                if (FileOperation.moveToRecycleBin(entry.Filename))
                {
                    entry.HasRemoveError = false;
                    result.Removed.Add(entry);
                    result.RemovedByTool.Add(entry);
                }
                else
                {
                    entry.HasRemoveError = true;
                    result.Error.Add(entry);
                }
            }
            return result;
        }

        /// <summary>
        /// Locked access so the worker thread and callers of stop or terminate exchange the
        /// Listener reference under _guard.
        /// </summary>
        private Listener ActiveChecker 
        {
            get { lock (_guard) { return _checker; } }
            set { lock (_guard) { _checker = value; } }
        }

        /// <summary>
        /// Picks a reference entry in three passes: the first entry whose stored write time still
        /// matches the disk (read errors skip it), else the first entry that exists, else the first
        /// one not selected; returns null when no entry qualifies.
        /// </summary>
        internal static FileInfo findPattern(DuplicatesEntityBase entity)
        {
            foreach (var entry in entity.Files)
            {
                try
                {
                    var modified = File.GetLastWriteTimeUtc(entry.Filename);
                    if (entry.LastModified == modified) return entry;
                }
                catch{}
            }
            foreach (var entry in entity.Files)
            {
                if (File.Exists(entry.Filename)) return entry;
            }
            foreach (var entry in entity.Files)
            {
                if (!entry.IsSelected) return entry;
            }
            return null;
        }

        /// <summary>
        /// Starts checkFilesLoop on a new thread; unlike startRemove, it does not abort a worker
        /// already stored in _thread.
        /// </summary>
        internal void checkFiles(DuplicatesEntity dups, CheckFinishedDelegate finalizeCheck)
        {
            _currentAction = Actions.CheckFiles;
            _thread = new Thread(() => checkFilesLoop(dups, finalizeCheck));
            _abort = false;
            _thread.Start();
        }

        /// <summary>
        /// Raises _abort and stops the active Listener, then waits up to 3000 ms for the worker to
        /// end before aborting it; errors from the abort are ignored.
        /// </summary>
        internal void terminate()
        {
            _abort = true;         
            ActiveChecker?.terminate();
            
            Thread thread = _thread;
            _thread = null;
            if (thread != null)
            {
                if (!thread.Join(3000))
                {
                    try
                    {
                        thread.Abort();
                    }
                    catch{}
                }
            }
        }

        /// <summary>
        /// Files whose write time still matches go to unchanged; all others, including files whose
        /// time cannot be read, go to toCheck. When toCheck is empty, the callback gets null groups
        /// at once.
        /// </summary>
        private void checkFilesLoop(DuplicatesEntity dups, CheckFinishedDelegate checkFinished)
        {
            List<string>              toCheck    = new List<string>();
            List<DuplicatesEntityBase>newDups    = null;
            try
            {
                var unchanged = new List<FileInfo>();
                foreach (var entityInfo in dups.Files)
                {
                    try
                    {
                        var modified = File.GetLastWriteTimeUtc(entityInfo.Filename);
                        if (entityInfo.LastModified == modified)
                        {
                            unchanged.Add(entityInfo);
                            continue;
                        }
                    }
                    catch {}
                    toCheck.Add(entityInfo.Filename);
                }
                if (toCheck.Count == 0)
                {
                    Utils.execInDispatcher(() => checkFinished(dups, null, toCheck));
                    return;
                }

                using (var checker = new Listener())
                {
                    // The first unchanged file stands in for the whole unchanged set during the
                    // comparison.
                    FileInfo pattern = unchanged.Count > 0 ? unchanged[0] : null;
                    if (pattern != null)
                    {
                        toCheck.Add(pattern.Filename);
                    }
                    AutoResetEvent evn = new AutoResetEvent(false);
                    checker.Finished   += (List<DuplicatesEntityBase> d) => { newDups = d; evn.Set(); };
                    checker.Terminated += () => evn.Set();
                    ActiveChecker = checker;
                    checker.startFind(toCheck);
                    evn.WaitOne();
                    ActiveChecker = null;

                    // Skipped when aborted, when every file changed (no reference), or when the
                    // Listener was terminated.
                    if (!IsAborted && pattern != null && newDups != null)
                    {
                        foreach (DuplicatesEntityBase entity in newDups)
                        {
                            // In the group that contains the reference, the reference is replaced
                            // by all unchanged files, so the rebuilt group lists the unchanged
                            // files plus the changed files that still match them.
                            FileInfo lookfor = entity.Files.FirstOrDefault(x => x.Filename == pattern.Filename);
                            if (lookfor != null)
                            {
                                entity.removeFile(pattern.Filename);
                                foreach (FileInfo info in unchanged)
                                {
                                    entity.addFile(info.Filename);
                                }
                                // remove checked filenames that were part of new duplicates
                                for (int i = 0; i < toCheck.Count; )
                                {
                                    lookfor = entity.Files.FirstOrDefault(x => x.Filename == toCheck[i]);
                                    if (lookfor != null)
                                    {
                                        toCheck.RemoveAt(i);
                                    }
                                    else ++i;
                                }
                                break;
                            }
                        }
                        // The reference was added only for the comparison, so it never counts as a
                        // checked file.
                        toCheck.Remove(pattern.Filename);

                        // A candidate with the same size and file count whose every file is in the
                        // original group only repeats that group and is dropped; for dups {a, b,
                        // c}, candidate {a, b, c} is removed while {a, b, d} stays.
                        for (int i = 0; i < newDups.Count; ++i)
                        {
                            DuplicatesEntityBase candidate = newDups[i];
                            if (candidate.Size == dups.Size && candidate.Files.Count == dups.Files.Count)
                            {
                                bool isOk = false;
                                foreach (var oldFile in dups.Files)
                                {
                                    if (candidate.Files.FirstOrDefault(x => x.Filename == oldFile.Filename) == null)
                                    {
                                        isOk = true;
                                        break;
                                    }
                                }
                                if (!isOk)
                                {
                                    // Decrementing i keeps the loop on the element that shifted
                                    // into this slot.
                                    newDups.RemoveAt(i);
                                    --i;
                                }
                            }
                        }
                    }

                }
            }
            catch (ThreadAbortException)
            {
                // Marks the check canceled so the callback receives null instead of partial
                // groups; other exceptions are ignored and whatever newDups holds is delivered.
                _currentAction = Actions.Canceled;
            }
            catch { }
            _thread = null;
            if (_currentAction == Actions.Canceled)
            {
                newDups = null;
            }
            Utils.execInDispatcher(() => checkFinished(dups, newDups, toCheck));
        }
    }
}
