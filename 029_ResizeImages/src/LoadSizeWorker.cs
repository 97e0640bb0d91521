/*
 * Adds sizes to every input bitmap not yet processed, using the format as an int and the load
 * type, and marks each one processed. An abort is caught and reset, so the completion callback
 * still runs afterwards.
 */
using System.Collections.Generic;
using System.Threading;
using ToolboxCommon;

namespace ResizeImages
{
    public class LoadSizeWorker
    {
        private ResizeImageFormat _imgFormat;
        private LoadType _loadType;
        LoadSizeCompletedCallback callBack;

        public LoadSizeWorker(ResizeImageFormat imgFormat, LoadType loadType,
            LoadSizeCompletedCallback callbackDelegate)
        {
            _imgFormat = imgFormat;
            _loadType = loadType;
            callBack = callbackDelegate;
        }

        public void ThreadProc()
        {
            try
            {
                List<InputBitmap> list = InputBitmaps.GetUnprocessedInputBitmaps();
                foreach (var item in list)
                {
                    ResizeEngine.AddSizesOnLoad(item, (int)_imgFormat, _loadType);
                    // Set only after AddSizesOnLoad returns, so an item whose call threw or was
                    // aborted keeps IsProcessed false.
                    item.IsProcessed = true;
                }
            }
            catch (ThreadAbortException)
            {
                // ResetAbort cancels the automatic rethrow, so execution continues to the
                // callback.
                Thread.ResetAbort();
            }

            // Outside any finally: reached after completion or a reset abort, but skipped if
            // another exception escapes.
            if (callBack != null)
            {
                callBack();
            }
        }
    }
}
