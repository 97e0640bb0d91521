/*
 * Loads each path in the list through ResizeEngine.AddBitmap on a worker thread. After each load
 * it raises OnImagedLoaded with the path and the resulting InputBitmap. The completion callback
 * runs once at the end, whether the loop finishes, is aborted or throws.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ResizeImages
{
    public class LoadImageWorker
    {
        private List<string> _allFiles;
        LoadImageCompletedCallback callBack;
        public delegate void LoadImageHandler(
            string itemPath, InputBitmap inputBitmap);

        public event LoadImageHandler OnImagedLoaded;

        public LoadImageWorker(List<string> allFiles, 
            LoadImageCompletedCallback callbackDelegate)
        {
            _allFiles = allFiles;
            callBack = callbackDelegate;
        }

        public void ThreadProc()
        {
            try
            {
                InputBitmap inputBitmap;

                // ToList copies the list first, so changes to the caller's list during the run do
                // not break this foreach.
                foreach (var item in _allFiles.ToList())
                {
                    inputBitmap = ResizeEngine.AddBitmap(item);
                    if (OnImagedLoaded != null)
                    {
                        OnImagedLoaded(item, inputBitmap);
                    }
                }
            }
            catch (ThreadAbortException) 
            {
            }
            finally
            {
                // Because this is in finally, the callback runs before a swallowed abort is
                // re-raised and before any other exception propagates.
                if (callBack != null)
                {
                    callBack();
                }
            }
        }
    }
}
