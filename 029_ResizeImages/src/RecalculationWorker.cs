/*
 * Recomputes image sizes on a worker thread. It first calls ProcessNewWidthHeight once with the
 * proportion flag and requested size. It then calls LoadOldAndNewImageSizes with
 * LoadType.Recalculation for every input bitmap, raising OnRecalculatedImage after each. The
 * completion callback runs in finally.
 */
using System.Threading;
using ToolboxCommon;

namespace ResizeImages
{
    public class RecalculationWorker
    {
        private ResizeImageFormat _imageFormat;
        private bool _preserveProportion;
        private int _height;
        private int _width;
        RecalculationCompletedCallback callBack;
        public delegate void RecalculatedImageHandler();

        public event RecalculatedImageHandler OnRecalculatedImage;

        public RecalculationWorker(
            ResizeImageFormat imageFormat, bool preserveProportion,
            int height, int width, RecalculationCompletedCallback callbackDelegate)
        {
            _imageFormat = imageFormat;
            _preserveProportion = preserveProportion;
            _height = height;
            _width = width;
            callBack = callbackDelegate;
        }

        public void ThreadProc()
        {
            try
            {
                // Runs before the per-item loop, so every LoadOldAndNewImageSizes call follows it;
                // width is passed first here although the constructor takes height first.
                ResizeEngine.ProcessNewWidthHeight(_preserveProportion, _width, _height);

                foreach (var item in InputBitmaps.List)
                {
                    ResizeEngine.LoadOldAndNewImageSizes(item, _imageFormat, LoadType.Recalculation, _width, _height);
                    // Raised once per item, with no arguments, after that item's sizes are loaded.
                    if (OnRecalculatedImage != null)
                        OnRecalculatedImage();
                }
            }
            catch (ThreadAbortException)
            {
            }
            finally
            {
                // Runs after completion, abort or any other exception; the abort is not reset, so
                // it is re-raised after this block.
                if (callBack != null)
                {
                    callBack();
                }
            }
        }

    }
}
