/*
 * Keeps one process-wide list of InputBitmap entries and guards every access with a single lock
 * object. Entries are matched by Filename using ordinal, case-insensitive comparison, and
 * AddInputBitmap skips a name already present, so each file appears at most once. The List
 * property returns a snapshot copy, so callers can iterate while other threads add or remove
 * entries. The InputBitmap objects themselves are shared, not copied, and callers such as LoadSize
 * change their flags outside the lock.
 */
using System.Collections.Generic;
using System.Linq;

namespace ResizeImages
{
    public static class InputBitmaps
    {
        private static List<InputBitmap> _list = new List<InputBitmap>();
        private static object resource_lock = new object();

        public static List<InputBitmap> List
        {
            get
            {
                lock (resource_lock)
                {
                    // ToList copies the list while the lock is held, so the returned snapshot can
                    // be enumerated without the lock, and changes to it do not reach the stored
                    // list.
                    return _list.ToList();
                }
            }
        }

        public static int Count
        {
            get
            {
                lock (resource_lock)
                {
                    return _list.Count;
                }
            }
        }

        public static int ValidCount
        {
            get
            {
                lock (resource_lock)
                {
                    return _list.Count(x => x.IsValid);
                }
            }
        }

        public static int InvalidCount
        {
            get
            {
                lock (resource_lock)
                {
                    return _list.Count(x => !x.IsValid);
                }
            }
        }

        public static void Clear()
        {
            lock (resource_lock)
            {
                _list.Clear();
            }
        }

        public static InputBitmap GetInputBitmap(string FileName)
        {
            lock (resource_lock)
            {
                return _list.FirstOrDefault(x => string.Equals(x.Filename, FileName, System.StringComparison.OrdinalIgnoreCase));
            }
        }

        public static bool AlreadyAddedInUI(string FileName)
        {
            lock (resource_lock)
            {
                // This reads the List property, which takes the same lock again; C# lock is
                // reentrant, so the same thread does not block here.
                return InputBitmaps.List.Any(x => string.Equals(x.Filename, FileName, System.StringComparison.OrdinalIgnoreCase) && x.AddedToUI);
            }
        }

        public static void AddInputBitmap(InputBitmap inputBitmap)
        {
            // A null argument is ignored without error.
            if (inputBitmap == null)
            {
                return;
            }

            lock (resource_lock)
            {
                // A second bitmap with the same file name, even one differing only in letter case,
                // is dropped and does not replace the existing entry.
                if (_list.FirstOrDefault(x => string.Equals(x.Filename, inputBitmap.Filename, System.StringComparison.OrdinalIgnoreCase)) == null && inputBitmap != null)
                {
                    _list.Add(inputBitmap);
                }
            }
        }

        public static void RemoveInputBitmap(string FileName)
        {
            lock (resource_lock)
            {
                // Every match is removed, ignoring case, and a name that is not present leaves the
                // list unchanged.
                _list.RemoveAll(x => string.Equals(x.Filename, FileName, System.StringComparison.OrdinalIgnoreCase));
            }
        }

        public static void ClearAll()
        {
            lock (resource_lock)
            {
                _list.Clear();
            }
        }

        public static double GetTotalSize()
        {
            lock (resource_lock)
            {
                // This sums SizeInKB over all entries, valid or not, and gives 0 for an empty
                // list.
                return _list.Sum(x => x.SizeInKB);
            }
        }

        public static double GetNewTotalSize()
        {
            lock (resource_lock)
            {
                return _list.Sum(x => x.NewSizeInKB);
            }
        }

        public static int GetRemainingPercentagLeft(InputBitmap inputBitmap)
        {
            lock (resource_lock)
            {
                // The given entry is marked before counting, so it counts toward the result. With
                // 3 of 8 entries completed, 3 / 8 * 100 = 37.5, which rounds down to 37.
                inputBitmap.IsCompleted = true;

                return (int)System.Math.Floor((double)_list.Where(x => x.IsCompleted).ToList().Count / (double)_list.Count * 100);
            }
        }

        public static List<InputBitmap> GetUnprocessedInputBitmaps()
        {
            lock (resource_lock)
            {
                // This returns a new list of entries whose IsProcessed is still false.
                return _list.Where(x =>
                {
                    return !x.IsProcessed;
                }).ToList();
            }
        }
    }
}
