/*
 * Tracks a shared list of conversion engines and folds their progress and states into one overall
 * fraction and state. AddGrabber hooks each engine's progress and state events, so every change
 * reruns calcTotalProgress, which raises OverallProgressChanged. RemoveGrabber,
 * hasActiveConversion and cancelAll work on the same list.
 */
using System.Collections.Generic;
using System.Linq;

namespace ConvertVideo
{
    public class ConversionsManager
    {
        public delegate void OverallProgressEventHandler(object sender, double progress, OverallState state);
        public event OverallProgressEventHandler OverallProgressChanged;

        public enum OverallState
        {
            None,
            Converting,
            Analyzing,
            Failed
        }

        /// <summary>
        /// Static, so every ConversionsManager instance sees and changes the same engines.
        /// </summary>
        private static List<ConvertVideoEngine> _grabbers = new List<ConvertVideoEngine>();

        public ConvertVideoEngine AddGrabber(VideoQuality qual, string videoFile, SaveLocation location)
        {
            ConvertVideoEngine grab = new ConvertVideoEngine(qual, videoFile, location);
            if (grab == null) return null;

            // Both handlers ignore their arguments and recompute the whole aggregate from each
            // engine's current fields.
            grab.OnConversionProgress += (o, p) => calcTotalProgress();
            grab.OnStateChanged += (o, s) => calcTotalProgress();

            _grabbers.Add(grab);
            return grab;
        }

        public void RemoveGrabber(ConvertVideoEngine grabber)
        {
            // Only a running engine is cancelled before it leaves the list.
            if(grabber.IsRunning)
                grabber.Cancel();

            _grabbers.Remove(grabber);
        }

        /// <summary>
        /// Between Analyzing and Failed, the later engine in the list wins, and any converting
        /// engine forces Converting. Progress is the sum of percents over 100 per converting
        /// engine: 40 and 60 give 100 / 200 = 0.5. With none converting it reports 0.0.
        /// </summary>
        public void calcTotalProgress()
        {
            int activeCount = 0;
            int totalProgress = 0;
            OverallState overallState = OverallState.None;

            // Loops over a copy, so changes to the shared list during the loop cannot invalidate
            // the enumeration.
            List<ConvertVideoEngine> grabbers = _grabbers.ToList();
            foreach (ConvertVideoEngine grabber in grabbers)
            {
                if (grabber._state == ConvertVideoEngine.ConversionState.Converting)
                {
                    if (grabber.percent == 0)
                        overallState = OverallState.Analyzing;

                    activeCount++;
                    totalProgress += grabber.percent;
                }
                else if (grabber._state == ConvertVideoEngine.ConversionState.Analyzing
                    || grabber._state == ConvertVideoEngine.ConversionState.Parsed)
                    overallState = OverallState.Analyzing;
                else if (grabber._state == ConvertVideoEngine.ConversionState.Failed)
                    overallState = OverallState.Failed;
            }

            if (activeCount > 0)
                overallState = OverallState.Converting;

            if (OverallProgressChanged != null)
                OverallProgressChanged(this, activeCount > 0 ? (double)totalProgress / (double)(100 * activeCount) : 0.0, overallState);
        }

        public bool hasActiveConversion()
        {
            // Analyzing and Parsed count as active here, alongside Converting.
            foreach (ConvertVideoEngine grabber in _grabbers)
                if (grabber._state == ConvertVideoEngine.ConversionState.Converting
                    || grabber._state == ConvertVideoEngine.ConversionState.Analyzing
                    || grabber._state == ConvertVideoEngine.ConversionState.Parsed)
                    return true;

            return false;
        }

        public void cancelAll()
        {
            // Every engine is cancelled, whatever its state, and none is removed.
            foreach (ConvertVideoEngine grabber in _grabbers)
                grabber.Cancel();
        }
    }
}
