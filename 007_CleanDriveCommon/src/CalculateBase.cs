/*
 * Base class for size calculators that do their work on a background thread. calculate resets Size
 * and raises CalculationStarted, then waits 500 ms on a DispatcherTimer before starting a thread
 * that runs the subclass's calculateInternal. onCalculationFinished clears the thread record and
 * then raises both finish events; terminate aborts whichever thread is recorded. Size and
 * StoredDisks are locked by _guard, and the thread reference by _workGuard, so each can be read
 * from other threads.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace CleanDriveCommon
{
    public abstract class CalculateBase
    {
        protected object _guard = new object();

        protected Thread _workingThread = null;
        protected object _workGuard = new object();

        public event Action CalculationStarted;
        public event Action CalculationFinished;
        public event Action CalculationProgress;
        public event Action<CalculatedFolder,CalculateBase> CalculationDetailsFinished;


        long _size = 0;
        /// <summary>
        /// True while Size is below ten times SizeNomination.MB_NUMERIC.
        /// </summary>
        public bool MinimumSizeValue
        {
            get { return Size < 10 * ToolboxCommon.SizeNomination.MB_NUMERIC; }
        }
        public long Size
        {
            get
            {
                lock (_guard) { return _size; }
            }
            set
            {
                lock (_guard) { _size = value; }
            }
        }

        Dictionary<string, double> _storedDisks;
        public Dictionary<string, double> StoredDisks
        {
            get
            {
                lock (_guard) { return _storedDisks; }
            }
            set
            {
                lock (_guard) { _storedDisks = value; }
            }
        }

        protected virtual void onCalculationStarted()
        {
            // Size is zeroed before the event, so listeners never see a total left over from a
            // previous run.
            Size = 0;
            if (CalculationStarted != null)
                CalculationStarted();
        }

        protected virtual void onCalculationFinished()
        {
            // The thread record is cleared first, so IsWorking already reads false inside the
            // finish handlers.
            finishWork();
            if (CalculationFinished != null)
                CalculationFinished();
            if (CalculationDetailsFinished != null)
                CalculationDetailsFinished(null,this);
        }

        protected virtual void onCalculationProgress()
        {
            if (CalculationProgress != null)
                CalculationProgress();
        }

        protected virtual void finishWork()
        {
            lock (_workGuard)
            {
                _workingThread = null;
            }
        }

        public virtual void calculate()
        {
            onCalculationStarted();

            // The timer belongs to the calling thread's Dispatcher, so its Tick, and therefore the
            // thread start, runs on that thread.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(500);
            timer.Tick += (o, e) =>
            {
                // Stopping on the first tick means each calculate call starts exactly one worker
                // thread.
                timer.Stop();
                lock (_workGuard)
                {
                    try
                    {
                        _workingThread = new Thread(new ParameterizedThreadStart(x => calculateInternal()));
                        _workingThread.Start();
                    }
                    catch { }
                }
            };
            timer.Start();
        }

        public abstract void calculateInternal();

        public virtual bool terminate()
        {
            lock (_workGuard)
            {
                // Returns true only when a thread is recorded, and clears the record so a second
                // call returns false.
                if (_workingThread != null)
                {
                    try
                    {
                        _workingThread.Abort();
                    }
                    catch { }
                    _workingThread = null;
                    return true;
                }//end _workingThread
            }//end lock
            return false;
        }//end terminate

        /// <summary>
        /// False during the 500 ms wait before the thread starts, and false again after finishWork.
        /// </summary>
        internal virtual bool IsWorking
        {
            get
            {
                lock (_workGuard)
                {
                    return (_workingThread != null);
                }//end lock
            }
        }//end IsWorking
    }
}
