/*
 * Runs a background pass that recomputes old and new image sizes for every entry in InputBitmaps.
 * It uses the format, proportion, width, height, desired size, metadata and resizing mode fixed at
 * construction. ThreadProc first passes the proportion flag and target dimensions to
 * ResizeEngine.ProcessNewWidthHeight, then calls ResizeEngine.LoadOldAndNewImageSizes on each
 * entry with LoadType.Recalculation. OnRecalculatedImage fires after each entry and
 * OnRecalculationComplete once at the end, both on the worker thread. Start logs any exception,
 * and Cancel signals the token checked before each step.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ToolboxCommon;

namespace ResizeImages
{
    public class Recalculation
    {
        private CancellationTokenSource _tokenSource = new CancellationTokenSource();
        private CancellationToken _cancelToken;
        private ResizeImageFormat _imageFormat;
        private bool _preserveProportion;
        private int _height;
        private int _width;
        private ResizingMode _resizeMode;
        private int _desiredSize;
        private bool _keepImageMetadata;

        public event Action OnRecalculatedImage;

        public event Action OnRecalculationComplete;

        public Recalculation(ResizeImageFormat imageFormat, bool preserveProportion, int height, int width, int desiredSize, bool keepImageMetadata, ResizingMode resizeMode)
        {
            _cancelToken = _tokenSource.Token;
            _imageFormat = imageFormat;
            _preserveProportion = preserveProportion;
            _height = height;
            _width = width;
            _desiredSize = desiredSize;
            _keepImageMetadata = keepImageMetadata;
            _resizeMode = resizeMode;
        }

        /// <summary>
        ///     Starts the Worker
        /// </summary>
        public async void Start()
        {
            try
            {
                await Task.Run(
                () =>
                {
                    ThreadProc();
                }, _tokenSource.Token);
            }
            catch (OperationCanceledException e)
            {
                Logging.PTLogExt("RecalculationWorker: OperationCanceledException thrown with message: " + e.Message);
            }
            catch (Exception ex)
            {
                Logging.PTLog("Error occurred on recalculating size of images", ex.Message);
            }
        }

        /// <summary>
        ///     Procedures that the worker will execute, will recalculate the sizes of all the images.
        /// </summary>
        public void ThreadProc()
        {
            _cancelToken.ThrowIfCancellationRequested();

            // This runs once before the loop, so it completes before any per-image
            // LoadOldAndNewImageSizes call.
            ResizeEngine.ProcessNewWidthHeight(_preserveProportion, _width, _height);

            if (_cancelToken.IsCancellationRequested)
            {
                _cancelToken.ThrowIfCancellationRequested();
            }

            // Process images one by one in the loop
            foreach (InputBitmap inputBitmap in InputBitmaps.List)
            {
                if (_cancelToken.IsCancellationRequested)
                {
                    _cancelToken.ThrowIfCancellationRequested();
                }

                ResizeEngine.LoadOldAndNewImageSizes(inputBitmap, _imageFormat, _resizeMode, LoadType.Recalculation, _keepImageMetadata, _desiredSize, _width, _height);
                // The event carries no data, so progress can only be tracked by counting how many
                // times it fires.
                OnRecalculatedImage?.Invoke();
            }

            OnRecalculationComplete?.Invoke();
        }

        /// <summary>
        ///     Cancel Worker Thread
        /// </summary>
        public void Cancel()
        {
            try
            {
                _tokenSource.Cancel();
            }
            catch (Exception ex)
            {
                Logging.PTLogExt("Recalculation worker could not be cancelled", ex.Message);
            }
        }
    }
}
