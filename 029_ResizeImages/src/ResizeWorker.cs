/*
 * Resizes and converts every valid input bitmap on a worker thread. For each item it picks a
 * target width and height from the requested size, the aspect-ratio flag and the image's own
 * dimensions. It passes them to SetNewHeightAndWidthToBitmap, converts with
 * ConvertImgFormatAndResize, and reports progress through OnConversionProgress and the static
 * percent. An abort raises OnConversionCancelled and is reset, so the completion callback still
 * runs.
 */
using System.Threading;

namespace ResizeImages
{
    public class ResizeWorker
    {
        #region private data

        private bool _aspectRatio;
        private int _resizeImageFrmt;
        private int _width;
        private int _height;
        ResizeCompletedCallback callBack;
        public delegate void ConversionChangedEventHandler(int progressValue);
        public delegate void ConversionCancelledHandler();

        public event ConversionChangedEventHandler OnConversionProgress;
        public event ConversionCancelledHandler OnConversionCancelled;
        /// <summary>
        /// Static, so it is shared by all instances and readable through percent while a run is in
        /// progress.
        /// </summary>
        private static int _percent;

        public static int percent
        {
            get { return _percent; }
        }

        #endregion

        public ResizeWorker(bool aspectRatio,int resizeImageFrmt, int width, int height, ResizeCompletedCallback callbackDelegate)
        {
            _aspectRatio = aspectRatio;
            _resizeImageFrmt = resizeImageFrmt;
            _width = width;
            _height = height;
            callBack = callbackDelegate;
        }

        public void ThreadProc()
        {
            try
            {
                // Declared outside the loop, so values carry over between items; a side filled by
                // the zero fallbacks below stays filled for later items.
                int maxOriginalHeight = 0;
                int maxOriginalWidth = 0;

                // A single image gets a -1 progress value before any work starts.
                if (InputBitmaps.Count == 1 && OnConversionProgress != null)
                    OnConversionProgress(-1);

                foreach (var item in InputBitmaps.List)
                {
                    if (item.IsValid)
                    {
                        // Both requested sides zero: the image keeps its own width and height.
                        if (_width == 0 && _height == 0)
                        {
                            maxOriginalWidth = item.ImageWidth;
                            maxOriginalHeight = item.ImageHeight;
                        }
                        else if (_aspectRatio)
                        {
                            // Only a zero side is computed from the file and the requested values,
                            // and the same helper serves both sides. With _width=0 and
                            // _height=200, the width comes from the helper and the height later
                            // comes from the fallback.
                            if (_width == 0)
                            {
                                maxOriginalWidth = ResizeEngine.CalculateAspectRatioWidthHeight(item.Filename, _width, _height);
                            }
                            if (_height == 0)
                            {
                                maxOriginalHeight = ResizeEngine.CalculateAspectRatioWidthHeight(item.Filename, _width, _height);
                            }
                        }
                        else
                        {
                            // A zero side keeps the image's own size, so _width=0 and _height=200
                            // on an 800x600 image gives 800x200.
                            if (_width == 0)
                            {
                                maxOriginalWidth = item.ImageWidth;
                            }
                            if (_height == 0)
                            {
                                maxOriginalHeight = item.ImageHeight;
                            }
                        }

                        // Fills any still-zero side with the requested value; this is where a
                        // nonzero request takes effect.
                        if (maxOriginalHeight == 0)
                        {
                            maxOriginalHeight = _height;
                        }
                        if (maxOriginalWidth == 0)
                        {
                            maxOriginalWidth = _width;
                        }

                        ResizeEngine.SetNewHeightAndWidthToBitmap(item.Filename, maxOriginalWidth, maxOriginalHeight);
                        ResizeEngine.ConvertImgFormatAndResize(item, (ToolboxCommon.ResizeImageFormat)_resizeImageFrmt);
                        // Updated only after the item is converted.
                        _percent = InputBitmaps.GetRemainingPercentagLeft(item);
                        if (OnConversionProgress != null)
                            OnConversionProgress(_percent);
                    }
                }
            }
            catch (ThreadAbortException)
            {
                if (OnConversionCancelled != null)
                    OnConversionCancelled();
                // Resetting the abort lets execution continue to the completion callback.
                Thread.ResetAbort();
            }

            // Reached after completion or a reset abort, but skipped if another exception escapes.
            if (callBack != null)
            {
                callBack();
            }
        }

    }
}
