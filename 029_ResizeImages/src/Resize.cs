/*
 * Runs a batch resize over every bitmap in InputBitmaps on a worker task and reports progress,
 * cancellation, failure and completion through events. Start times the run and hands ThreadProc to
 * Task.Run. ThreadProc chooses target dimensions for each bitmap, has ResizeEngine apply them and
 * convert the image, then calls FinalizeResize, which logs CEP metrics and clears the input list.
 * Cancel trips the token source that ThreadProc checks between steps. The timer and the percentage
 * are static, so all instances share them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Windows;
using ToolboxCommon;

namespace ResizeImages
{
    public class Resize
    {
        private bool _aspectRatio;
        private ResizeImageFormat _resizeImageFrmt;
        private int _width;
        private int _height;
        private bool _keepImageMetadata;
        private ResizingMode _resizingMode;
        private int _desiredSize;
        /// <summary>
        /// Static, so it holds the last progress value reported by any instance and is exposed
        /// through percent.
        /// </summary>
        private static int _percent;
        private static Stopwatch _resizeTimer;
        private CancellationToken _cancelToken;

        public event Action<int> OnConversionProgress;
        public event Action OnConversionCancelled;
        public event Action OnConversionFailed;
        public event Action ResizeCompleted;


        public static int percent
        {
            get
            {
                return _percent;
            }
        }

        private bool isSuccessful = true;
        /// <summary>
        /// Created once per instance; after Cancel its token stays cancelled, so a later Start on
        /// the same object goes down the cancellation path.
        /// </summary>
        private CancellationTokenSource _tokenSource = new CancellationTokenSource();

        public Resize(bool aspectRatio, ResizeImageFormat resizeImageFrmt, int width, int height, bool keepImageMetadata, ResizingMode resizingMode, int desiredSize)
        {
            _aspectRatio = aspectRatio;
            _resizeImageFrmt = resizeImageFrmt;
            _width = width;
            _height = height;
            _keepImageMetadata = keepImageMetadata;
            _resizingMode = resizingMode;
            _desiredSize = desiredSize;
            _cancelToken = _tokenSource.Token;
        }

        /// <summary>
        /// async void, so callers cannot await it and learn the outcome only through the events.
        /// Cancellation surfaces here as OperationCanceledException; any other exception is logged
        /// and also raises OnConversionCancelled.
        /// </summary>
        public async void Start()
        {

            try
            {
                _resizeTimer = new Stopwatch();
                _resizeTimer.Start();

                await Task.Run(() => ThreadProc(), _tokenSource.Token);
            }
            catch (OperationCanceledException e)
            {
                OnConversionCancelled?.Invoke();
                Logging.PTLogExt($"ResizeWorker: OperationCanceledException thrown with message: {e.Message}");
            }
            catch (Exception ex)
            {
                OnConversionCancelled?.Invoke();
                Logging.PTLog("Error occurred on resizing/converting  size of images", ex.Message);
            }
        }

        public void ThreadProc()
        {
            _cancelToken.ThrowIfCancellationRequested();
            int newWidth = 0, newHeight = 0;

            // With a single bitmap, listeners receive -1 before any percentage is sent.
            if (InputBitmaps.Count == 1)
            {
                OnConversionProgress?.Invoke(-1);
            }
            int failedCounter = 0;

            foreach (InputBitmap inputBitmap in InputBitmaps.List)
            {             
                if (_cancelToken.IsCancellationRequested)
                {
                    _cancelToken.ThrowIfCancellationRequested();
                }

                if (!inputBitmap.IsValid)
                {
                    failedCounter++;
                    continue;
                }

                // With both requested sides 0 the bitmap keeps its own size. With proportions
                // kept, ResizeEngine computes whichever side is 0 from the file. Otherwise a 0
                // side takes the image's own value. Example: width 800, height 0, no aspect ratio
                // and a 1024x600 image give 800x600.
                if (_width == 0 && _height == 0)
                {
                    newWidth = inputBitmap.ImageWidth;
                    newHeight = inputBitmap.ImageHeight;
                }
                else if (_aspectRatio)
                {
                    if (_width == 0)
                    {
                        newWidth = ResizeEngine.CalculateAspectRatioWidthHeight(inputBitmap.Filename, _width, _height);
                    }
                    if (_height == 0)
                    {
                        newHeight = ResizeEngine.CalculateAspectRatioWidthHeight(inputBitmap.Filename, _width, _height);
                    }
                }
                else
                {
                    if(_width == 0)
                    {
                        newWidth = inputBitmap.ImageWidth;
                    }
                    if (_height == 0)
                    {
                        newHeight = inputBitmap.ImageHeight;
                    }
                }

                // A side still 0 here falls back to the requested value. newWidth and newHeight
                // are declared outside the loop, so their values carry over from one bitmap to the
                // next.
                if (newHeight == 0)
                {
                    newHeight = _height;
                }

                if (newWidth == 0)
                {
                    newWidth = _width;
                }

                if (_cancelToken.IsCancellationRequested)
                {
                    _cancelToken.ThrowIfCancellationRequested();
                }

                ResizeEngine.SetNewHeightAndWidthToBitmap(inputBitmap.Filename, newWidth, newHeight);

                if (_cancelToken.IsCancellationRequested)
                {
                    _cancelToken.ThrowIfCancellationRequested();
                }

                // A false result counts as a failure and skips the progress update for that
                // bitmap.
                if (!ResizeEngine.ConvertImgFormatAndResize(inputBitmap, _resizeImageFrmt, _keepImageMetadata, _resizingMode, _desiredSize))
                {
                    failedCounter++;
                    continue;
                }

                _percent = InputBitmaps.GetRemainingPercentagLeft(inputBitmap);
                OnConversionProgress?.Invoke(_percent);

            }

            // The run is marked unsuccessful only when every bitmap failed; an empty list also
            // matches, because 0 equals 0.
            if (failedCounter == InputBitmaps.Count)
            {
                isSuccessful = false;
                OnConversionFailed?.Invoke();
            }

            FinalizeResize();
        }

        /// <summary>
        /// Marks the run unsuccessful so FinalizeResize skips logging, then cancels the token.
        /// ThreadProc throws at its next check, and Start then raises OnConversionCancelled again.
        /// </summary>
        public void Cancel()
        {
            try
            {
                isSuccessful = false;
                _tokenSource.Cancel();
                _resizeTimer.Stop();
                OnConversionCancelled?.Invoke();
            }
            catch (Exception exCancel)
            {
                Logging.PTLogExt("Resize worker could not be cancelled", exCancel.Message);
            }
        }

        /// <summary>
        /// Stops the timer. When the run is unsuccessful it only clears the inputs. Otherwise it
        /// logs elapsed seconds (2345 ms gives 2.35), the total new size and the mode, then raises
        /// ResizeCompleted while the bitmaps are still present and clears them afterwards.
        /// </summary>
        public void FinalizeResize()
        {
            try
            {
                _resizeTimer.Stop();

                if (!isSuccessful)
                {
                    ResizeEngine.RemoveAllInputBitmaps();
                    return;
                }

                // CEP Logging

                string CEPType = CEP.ACTION_STOP;
                CEPDictionary CEPFields = new CEPDictionary()
                {
                    {"ResizeTime", $"{_resizeTimer.ElapsedMilliseconds / 1000d:0.00}"},
                    {"TotalKbSizeAfter", ResizeEngine.GetTotalNewBitmapSize()},
                    {"ResizeMode", _resizingMode}
                };

                CEP.log(CEPType, CEPFields);


                ResizeCompleted?.Invoke();
                ResizeEngine.RemoveAllInputBitmaps();
            }
            catch (Exception ex)
            {
                Logging.PTLogExt("Error when showing calculation result " + ex.Message);
            }
        }

    }
}
