using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using ToolboxCommon;

namespace FindDuplicates
{
    /// <summary>
    /// The search engine: finds the files under the given paths (files, and folders with all their
    /// subfolders) that have the same size and the same content. It works on its own thread; the
    /// events come through the synchronization context of the thread that called startFind (the UI
    /// thread's dispatcher), or on the worker thread when there is none.
    /// </summary>
    class Listener : IDisposable
    {
        private const int BUFFER_SIZE = 1024 * 1024;

        /// <summary>
        /// Share of the files hashed so far by size, 0..1.
        /// </summary>
        internal event Action<double> ProgressChanged;
        internal event Action<List<DuplicatesEntityBase>> Finished;
        internal event Action Terminated;

        private Thread _thread;
        private SynchronizationContext _context;
        private volatile bool _stop;
        private int _percent;

        internal void startFind(List<string> paths)
        {
            terminate();
            _stop = false;
            _percent = -1;
            _context = SynchronizationContext.Current;
            var toFind = new List<string>(paths);
            _thread = new Thread(() => find(toFind)) { IsBackground = true };
            _thread.Start();
        }

        /// <summary>
        /// Asks the search to end; Terminated follows once the worker has stopped.
        /// </summary>
        internal void stop()
        {
            _stop = true;
        }

        /// <summary>
        /// Stops the search and waits for the worker to end.
        /// </summary>
        internal void terminate()
        {
            _stop = true;
            var thread = _thread;
            if (thread != null && thread != Thread.CurrentThread)
                thread.Join();
        }

        public void Dispose()
        {
            terminate();
        }

        private void raise(Action action)
        {
            if (_context != null)
                _context.Post(x => action(), null);
            else
                action();
        }

        private void find(List<string> paths)
        {
            try
            {
                var bySize = collectFiles(paths).Where(x => x.Value > 0).GroupBy(x => x.Value).Where(g => g.Count() > 1).ToList();
                double total = bySize.Sum(g => (double)g.Key * g.Count());
                double done = 0;
                var result = new List<DuplicatesEntityBase>();
                foreach (var group in bySize)
                {
                    var byContent = new Dictionary<string, List<string>>();
                    foreach (var file in group)
                    {
                        string hash = hashFile(file.Key, ref done, total);
                        if (_stop)
                            break;
                        if (hash == null)
                            continue;
                        if (!byContent.TryGetValue(hash, out var names))
                            byContent[hash] = names = new List<string>();
                        names.Add(file.Key);
                    }
                    if (_stop)
                        break;
                    foreach (var names in byContent.Values.Where(x => x.Count > 1))
                    {
                        var set = new DuplicatesEntityBase(result.Count, group.Key);
                        names.ForEach(set.addFile);
                        result.Add(set);
                    }
                }
                if (_stop)
                    raise(() => Terminated?.Invoke());
                else
                    raise(() => Finished?.Invoke(result));
            }
            catch (Exception ex)
            {
                Logging.LOG($"Duplicates search failed: {ex}");
                raise(() => Terminated?.Invoke());
            }
        }

        /// <summary>
        /// The files under the paths with their sizes, each file once whatever case or form its path
        /// was given in. Folders that can't be read are skipped, as are linked folders.
        /// </summary>
        private Dictionary<string, long> collectFiles(List<string> paths)
        {
            var files = new Dictionary<string, long>();
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var dirs = new Stack<string>();
            foreach (var path in paths)
            {
                if (File.Exists(path))
                    addFile(path, files, seen);
                else if (Directory.Exists(path))
                    dirs.Push(path);
            }
            while (dirs.Count > 0 && !_stop)
            {
                var dir = dirs.Pop();
                try
                {
                    foreach (var file in Directory.GetFiles(dir))
                        addFile(file, files, seen);
                    foreach (var sub in Directory.GetDirectories(dir))
                        if (!File.GetAttributes(sub).HasFlag(FileAttributes.ReparsePoint))
                            dirs.Push(sub);
                }
                catch (Exception ex)
                {
                    Logging.LOG($"Duplicates search skips {dir}: {ex.Message}");
                }
            }
            return files;
        }

        private static void addFile(string file, Dictionary<string, long> files, HashSet<string> seen)
        {
            try
            {
                if (seen.Add(Path.GetFullPath(file)))
                    files[file] = new System.IO.FileInfo(file).Length;
            }
            catch (Exception ex)
            {
                Logging.LOG($"Duplicates search skips {file}: {ex.Message}");
            }
        }

        /// <summary>
        /// The content hash of a file, reporting progress as it reads; null when it can't be read.
        /// </summary>
        private string hashFile(string file, ref double done, double total)
        {
            try
            {
                using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (var sha = SHA256.Create())
                {
                    var buffer = new byte[BUFFER_SIZE];
                    int read;
                    while (!_stop && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        sha.TransformBlock(buffer, 0, read, null, 0);
                        done += read;
                        double progress = done / total;
                        // Reported once a percent, so a tree of small files doesn't flood the UI.
                        if ((int)(progress * 100) != _percent)
                        {
                            _percent = (int)(progress * 100);
                            raise(() => ProgressChanged?.Invoke(progress));
                        }
                    }
                    sha.TransformFinalBlock(buffer, 0, 0);
                    return Convert.ToBase64String(sha.Hash);
                }
            }
            catch (Exception ex)
            {
                Logging.LOG($"Duplicates search can't read {file}: {ex.Message}");
                return null;
            }
        }
    }
}
