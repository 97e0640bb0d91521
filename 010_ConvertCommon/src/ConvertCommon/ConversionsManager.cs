/*
 * Keeps conversion engines in one list that every manager instance shares, and combines their
 * states into a single overall progress and state. AddGrabber subscribes to each engine's progress
 * and state events, so any change calls calcTotalProgress, which scans the whole list and raises
 * OverallProgressChanged. Removing an engine cancels it first if it is still running.
 */
using System.Collections.Generic;

namespace ConvertCommon
{
    public class ConversionsManager
    {
        /// <summary>
        /// Static, so every ConversionsManager reads and changes the same list, and totals cover
        /// engines added through any instance.
        /// </summary>
        static List<ConvertEngine> _grabbers = new List<ConvertEngine>();

        public delegate void OverallProgressEventHandler(object sender, double progress, OverallState state);
        public event OverallProgressEventHandler OverallProgressChanged;

        public ConvertEngine AddGrabber(string videoFile, int container, bool isVideo = true)
        {
            var grabber = new ConvertEngine(videoFile, container, isVideo);
            if(grabber == null) { return null;  }
            // Both lambdas capture this manager, so this engine's changes are reported through
            // this instance's event, even though the totals cover the whole shared list.
            grabber.OnConversionProgress += (o, p, s) => calcTotalProgress();
            grabber.OnStateChanged       += (o, s)    => calcTotalProgress();
            _grabbers.Add(grabber);
            return grabber;
        }

        /// <summary>
        /// Removes a grabber form the overall list. 
        /// If its conversion is ongoing, it cancel it
        /// </summary>
        /// <param name="grabber"></param>
        public void RemoveGrabber(ConvertEngine grabber)
        {
            if(grabber.IsRunning)
            {
                grabber.Cancel();
            }
            _grabbers.Remove(grabber);
        }

        /// <summary>
        /// Same steps as RemoveGrabber for each item; the passed list is only read, so the shared
        /// list itself may be passed.
        /// </summary>
        public void RemoveGrabbers(List<ConvertEngine> grabbers)
        {
            foreach(var grabber in grabbers)
            {
                if(grabber.IsRunning)
                {
                    grabber.Cancel();
                }
                _grabbers.Remove(grabber);
            }
            
        }

        /// <summary>
        /// Progress is the mean of the percents of converting jobs, scaled to 0..1: jobs at 40 and
        /// 80 give 120 / 200 = 0.6. With no converting job, count is 0 and progress is reported as 0.
        /// </summary>
        public void calcTotalProgress()
        {
            int count = 0; int totalPercent = 0;
            // Outside the converting case, later engines in list order overwrite state: a Failed
            // engine followed by an Analyzing one gives Analyzing, and the reverse order gives
            // Failed.
            var state = OverallState.None;
            foreach (var grabber in _grabbers)
            {
                if( grabber._state == ConvertEngine.ConversionState.Converting )
                {
                    if(grabber.Percent == 0) { state = OverallState.Analyzing; }
                    count++;
                    totalPercent += grabber.Percent;
                }
                else if(grabber._state == ConvertEngine.ConversionState.Analyzing || grabber._state == ConvertEngine.ConversionState.Parsed)
                {
                    state = OverallState.Analyzing;
                }
                else if(grabber._state == ConvertEngine.ConversionState.Failed)
                {
                    state = OverallState.Failed;
                }
            }
            // Any converting engine makes the overall state Converting, whatever failed or
            // analyzing engines were seen.
            if(count > 0) { state = OverallState.Converting; }
            OverallProgressChanged?.Invoke(this, count > 0 ? ((double)totalPercent) / (100 * count) : 0, state);
        }

        public bool hasActiveConversion()
        {
            foreach(var grabber in _grabbers)
            {
                // The range test below depends on the declared order of ConversionState members.
                var state = grabber._state;
                // Only Analyzing, Parsed and Converting count as active.
                if(state > ConvertEngine.ConversionState.NotStarted && state < ConvertEngine.ConversionState.Corrupted)
                {
                    return true;
                }
            }
            return false;
        }

        public void cancelAll()
        {
            // Calls Cancel on every engine without checking IsRunning, and leaves the list
            // unchanged.
            _grabbers.ForEach(g => g.Cancel());
        }
        public enum OverallState
        {
            None,
            Converting,
            Analyzing,
            Failed
        }
    }
}
