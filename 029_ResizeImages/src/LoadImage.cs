/*
 * Runs a background pass that turns each given file path into an InputBitmap through
 * ResizeEngine.AddBitmap, raising OnImagedLoaded for each file and OnAllImagesLoadCompleted once
 * at the end. Start hands ThreadProc to the thread pool, so both events fire on a worker thread,
 * and any exception, cancellation included, is logged and does not escape. Cancel signals the
 * shared token, which ThreadProc checks before each file, and this stops the pass without raising
 * the completion event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ToolboxCommon;

namespace ResizeImages
{
    public class LoadImage
    {
        private CancellationTokenSource _tokenSource = new CancellationTokenSource();
        private CancellationToken _cancelToken;
        private List<string> _allFiles;

        public event Action OnAllImagesLoadCompleted;

        public event Action<string, InputBitmap> OnImagedLoaded;

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="allFiles"></param>
        public LoadImage(List<string> allFiles)
        {
            _cancelToken = _tokenSource.Token;
            _allFiles = allFiles;
        }

        /// <summary>
        ///     Starts the Worker
        /// </summary>
        public async void Start()
        {
            try
            {
                // Because the token is passed to Task.Run, a cancel issued before the task starts
                // makes the await throw OperationCanceledException without ever running
                // ThreadProc.
                await Task.Run(
                () =>
                {
                    ThreadProc();
                }, _tokenSource.Token);
            }
            catch (OperationCanceledException e)
            {
                Logging.PTLogExt("Load Image Worker: OperationCanceledException thrown with message: " + e.Message);
            }
            catch (Exception ex)
            {
                Logging.PTLog("Error occurred on loading of images", ex.Message);
            }
        }

        /// <summary>
        ///     Procedures that the worker will execute, will load all the images as a processing task.
        /// </summary>
        public void ThreadProc()
        {
            _cancelToken.ThrowIfCancellationRequested();

            // Process images one by one in the loop
            foreach (string itemPath in _allFiles.ToList())
            {
                if (_cancelToken.IsCancellationRequested)
                {
                    _cancelToken.ThrowIfCancellationRequested();
                }

                InputBitmap inputBitmap = ResizeEngine.AddBitmap(itemPath);

                OnImagedLoaded?.Invoke(itemPath, inputBitmap);
            }

            OnAllImagesLoadCompleted?.Invoke();
        }

        private void Lsw_OnImagedLoaded(string itemPath, InputBitmap inputBitmap)
        {
            OnImagedLoaded?.Invoke(itemPath, inputBitmap);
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
                Logging.PTLogExt("Load Image worker could not be cancelled", ex.Message);
            }
        }
    }
}
