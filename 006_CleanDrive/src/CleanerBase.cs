/*
 * Base class for a cleanup category's cleaner. Its two size fields are accessed under _guard, and
 * its single worker thread reference is held under _workGuard. calculate waits 500 ms on a
 * DispatcherTimer and then runs calculateInternal on a new thread, while clean starts
 * cleanInternal on a new thread at once. Subclasses end their work by calling
 * onCalculationFinished or onCleanFinished, which clear the thread reference and post the matching
 * event to the UI dispatcher. terminate aborts any recorded thread.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using ToolboxCommon;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Runtime.Remoting.Messaging;
using System.Threading;

namespace CleanDrive
{
    // минимальная задерка при обработке
    // 2 секунды
    // задерка при обработке генерируется случайно, минимум MIN_DELAY, максимум MAX_DELAY

    abstract class CleanerBase
    {
        /// <summary>
        /// Values are in milliseconds.
        /// </summary>
        internal const double MIN_DELAY = 2000;
        internal const double MAX_DELAY = 3000;

        internal event Action CalculationStarted;
        internal event Action CalculationFinished;
        internal event Action CalculationProgress;
        internal event Action CleanFinished;
        internal event Action CleanProgress;
        /// <summary>
        /// _guard protects the two size fields; _workGuard protects _workingThread.
        /// </summary>
        protected object _guard = new object();
        protected object _workGuard = new object();

        long _size;
        long _cleanedSize;
        protected Thread _workingThread;

        /// <summary>
        /// One generator shared by every cleaner instance.
        /// </summary>
        static Random _random = new Random();

        protected CleanerBase()
        {
        }

        /// <summary>
        /// Each getter and setter locks on its own, so RemainedSize reads Size and CleanedSize
        /// under two separate locks.
        /// </summary>
        protected long Size
        {
            get
            {
                lock (_guard)
                {
                    return _size;
                }
            }
            set
            {
                lock (_guard)
                {
                    _size = value;
                }
            }
        }

        public long CleanedSize
        {
            get
            {
                lock (_guard)
                {
                    return _cleanedSize;
                }
            }
            protected set
            {
                lock (_guard)
                {
                    _cleanedSize = value;
                }
            }
        }

        /// <summary>
        /// Example: Size 500 and CleanedSize 200 give 300; if CleanedSize exceeds Size the result
        /// is 0.
        /// </summary>
        internal long RemainedSize
        {
            get
            {
                return Math.Max(0, Size - CleanedSize);
            }
        }

        internal bool IsEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// CleanLogic changes checkbox visibility only for items whose cleaner returns false here.
        /// </summary>
        public virtual bool IsFolderListEmpty()
        {
            return false;
        }

        protected virtual void onCalculationStarted()
        {
            // Both sizes are zeroed at once on the calling thread; only the event is posted to the
            // dispatcher.
            Size = CleanedSize = 0;

            if (CalculationStarted != null)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    CalculationStarted();
                }), DispatcherPriority.Normal);
            }
        }

        protected virtual void onCalculationFinished()
        {
            // The thread reference is cleared before the event is posted, so IsWorking is already
            // false when handlers run.
            finishWork();

            if (Application.Current != null && CalculationFinished != null)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    CalculationFinished();
                }), DispatcherPriority.Normal);
            } 
        }

        protected virtual void onCalculationProgress()
        {
            if (Application.Current != null && CalculationProgress != null)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    CalculationProgress();
                }), DispatcherPriority.Normal);
            } 
        }

        protected virtual void onCleanFinished()
        {
            finishWork();

            if (Application.Current != null && CleanFinished != null)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    CleanFinished();
                }), DispatcherPriority.Normal);
            } 
        }

        protected virtual void onCleanProgress()
        {
            if (Application.Current != null && CleanProgress != null)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    CleanProgress();
                }), DispatcherPriority.Normal);
            }
        }

        internal virtual void calculate()
        {
            onCalculationStarted();

            // Must be called on a thread with a dispatcher, since the timer ticks there; the timer
            // fires once and then stops itself.
            var timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(500.0);
            timer.Tick += (o, e) =>
            {
                timer.Stop();

                bool acquiredLock = false;
                try
                {
                    // Monitor.Enter with a ref flag sets acquiredLock only once the lock is held,
                    // so the finally block releases only a lock that was taken.
                    Monitor.Enter(_workGuard, ref acquiredLock);
                    try
                    {
                        // The thread ignores its argument, because Start() without one passes
                        // null. Exceptions from creating or starting the thread are caught and
                        // ignored.
                        _workingThread = new Thread(new ParameterizedThreadStart(
                            (tmp) =>
                            {
                                calculateInternal();
                            }));
                        _workingThread.Start();
                    }
                    catch (Exception)
                    {
                    }

                }
                finally
                {
                    if (acquiredLock)
                    {
                        Monitor.Exit(_workGuard);
                    }
                }
            };
            timer.Start();
        }

        protected abstract void calculateInternal();

        /// <summary>
        /// Starts cleanInternal on a new thread immediately, with no timer delay, replacing the
        /// recorded thread reference.
        /// </summary>
        internal virtual void clean()
        {
            bool acquiredLock = false;
            try
            {
                Monitor.Enter(_workGuard, ref acquiredLock);

                try
                {
                    _workingThread = new Thread(new ParameterizedThreadStart(
                        (o) =>
                        {
                            cleanInternal();
                        }));
                    _workingThread.Start();
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                if (acquiredLock)
                {
                    Monitor.Exit(_workGuard);
                }
            }
        }

        protected abstract void cleanInternal();

        /// <summary>
        /// Returns true when a worker thread was recorded; that thread is aborted, any exception
        /// from Abort is ignored, and the reference is cleared.
        /// </summary>
        internal virtual bool terminate()
        {
            bool acquiredLock = false;
            try
            {
                Monitor.Enter(_workGuard, ref acquiredLock);
                if (_workingThread != null)
                {
                    try
                    {
                        _workingThread.Abort();
                    }
                    catch(Exception) {}

                    _workingThread = null;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            finally
            {
                if (acquiredLock)
                {
                    Monitor.Exit(_workGuard);
                }
            }
        }

        /// <summary>
        /// Called from the finish path, usually on the worker thread itself, to mark the cleaner
        /// idle.
        /// </summary>
        protected virtual void finishWork()
        {
            bool acquiredLock = false;
            try
            {
                Monitor.Enter(_workGuard, ref acquiredLock);
                _workingThread = null;
                
            }
            finally
            {
                if (acquiredLock)
                {
                    Monitor.Exit(_workGuard);
                }
            }
        }

        /// <summary>
        /// True from the start of a worker thread until finishWork or terminate clears the
        /// reference.
        /// </summary>
        internal virtual bool IsWorking
        {
            get
            {
                bool acquiredLock = false;
                try
                {
                    Monitor.Enter(_workGuard, ref acquiredLock);
                    return _workingThread != null;
                }
                finally
                {
                    if (acquiredLock)
                    {
                        Monitor.Exit(_workGuard);
                    }
                }
            }
        }

        protected virtual TimeSpan generateDelay()
        {
            // Gives 2000 to 3000 ms: NextDouble in [0, 1) times 1000, plus MIN_DELAY. For example,
            // 0.25 gives 2250 ms.
            return TimeSpan.FromMilliseconds(_random.NextDouble() * 1000.0 + MIN_DELAY);
        }

        /// <summary>
        /// CleanLogic compares this with the recently cleaned items stored in the preferences.
        /// </summary>
        internal abstract CleanItemsType ItemType
        {
            get;
        }
    }
}
