/*
 * Runs a background pass that loads sizes for every InputBitmap not yet marked processed, using
 * the format, load type, resizing mode, metadata and desired-size settings fixed at construction.
 * Start hands ThreadProc to the thread pool and logs any exception, cancellation included, so none
 * escapes. ThreadProc takes a snapshot of the unprocessed entries and calls
 * ResizeEngine.AddSizesOnLoad on each one, marking it processed. It then raises
 * LoadSizeCompletedCallback on the worker thread. A cancel through Cancel stops the pass between
 * entries and skips the callback.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ToolboxCommon;

namespace ResizeImages
{
    public class LoadSize
    {
        private ResizeImageFormat _imgFormat;
        private LoadType _loadType;
        private ResizingMode _resizingMode;
        private bool _keepImageMetadata;
        private int _desiredSize;
        private CancellationTokenSource _tokenSource = new CancellationTokenSource();
        private CancellationToken _cancelToken;

        /// <summary>
        ///     Occurs when image is resized completely.
        /// </summary>
        public event Action LoadSizeCompletedCallback;

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="imgFormat"></param>
        public LoadSize(ResizeImageFormat imgFormat, LoadType loadType, ResizingMode resizingMode, bool keepImageMetadata, int desiredSize)
        {
            _cancelToken = _tokenSource.Token;
            _imgFormat = imgFormat;
            _loadType = loadType;
            _resizingMode = resizingMode;
            _keepImageMetadata = keepImageMetadata;
            _desiredSize = desiredSize;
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
                Logging.PTLogExt("OperationCanceledException thrown with message: " + e.Message);
            }
            catch (Exception ex)
            {
                Logging.PTLog("Error occurred on loading size of images", ex.Message);
            }
        }

        /// <summary>
        ///     Procedures that the worker will execute, will load the sizes of all unprocessed images.
        /// </summary>
        public void ThreadProc()
        {
            _cancelToken.ThrowIfCancellationRequested();

            // The snapshot is taken once, so entries added to InputBitmaps after this point wait
            // for a later run.
            System.Collections.Generic.List<InputBitmap> unprocessedInputBitmaps = InputBitmaps.GetUnprocessedInputBitmaps();

            if (_cancelToken.IsCancellationRequested)
            {
                _cancelToken.ThrowIfCancellationRequested();
            }

            foreach (InputBitmap inputBitmap in unprocessedInputBitmaps)
            {
                if (_cancelToken.IsCancellationRequested)
                {
                    _cancelToken.ThrowIfCancellationRequested();
                }

                ResizeEngine.AddSizesOnLoad(inputBitmap, (int)_imgFormat, _loadType, _resizingMode, _keepImageMetadata, _desiredSize);
                // The flag is set only after AddSizesOnLoad returns. An entry whose call throws
                // therefore stays unprocessed and is returned again by the next run, while the
                // exception ends this pass.
                inputBitmap.IsProcessed = true;
            }

            // This is not raised when the pass is cancelled or an entry throws, because the
            // exception leaves ThreadProc first.
            LoadSizeCompletedCallback?.Invoke();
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
                Logging.PTLogExt("Load Size worker could not be cancelled", ex.Message);
            }
        }
    }
}
