/*
 * Keeps every grabber in one list and subscribes to each grabber's progress and state events. On
 * any such event it recomputes one combined progress figure and state and raises
 * OverallProgressChanged with them.
 */
using System;
using System.Collections.Generic;

namespace DownloadVideo
{
    /// <summary>
    /// Object that ties all up
    /// </summary>
    public class MediaGrabberManager
    {
        /// <summary>
        /// Static, so every manager instance shares one list, and hasActiveDownloads and cancelAll
        /// see grabbers added through any instance.
        /// </summary>
        private static List<MediaGrabber> _grabbers = new List<MediaGrabber>();

        public delegate void OverallProgressEventHandler(object sender, double progress, OverallState state);

        public enum OverallState
        {
            None,
            Downloading,
            Analyzing,
            Failed,
            Cancelled
        }

        /// <summary>
        /// Occurs when the total progress is changed
        /// </summary>
        public event MediaGrabberManager.OverallProgressEventHandler OverallProgressChanged;

        /// <summary>
        /// Both handlers recompute over the whole list rather than updating one grabber's share.
        /// </summary>
        public MediaGrabber AddGrabber(VideoQuality qual, string pageURL)
        {
            MediaGrabber grabber = new MediaGrabber(qual, pageURL);

            grabber.DownloadProgress += (p) =>
            {
                calcTotalProgress();
            };
            grabber.StateChanged += (MediaGrabber.State s) =>
            {
                calcTotalProgress();
            };

            _grabbers.Add(grabber);

            return grabber;
        }

        public void RemoveGrabber(MediaGrabber grabber)
        {
            grabber.Cancel();
            _grabbers.Remove(grabber);
        }

        /// <summary>
        /// Progress is the mean percent of the downloading grabbers, scaled to 0–1: at 40 and 80
        /// percent it is 120 / 200 = 0.6. Any download makes the state Downloading. Otherwise the
        /// last Analyzing, Failed or Cancelled grabber in list order decides the state, and other
        /// states leave it at None.
        /// </summary>
        public void calcTotalProgress()
        {
            int active = 0;
            int progress = 0;
            OverallState state = OverallState.None;

            foreach (MediaGrabber mg in _grabbers)
            {
                if (mg.state == MediaGrabber.State.StateDownloading)
                {
                    active++;
                    progress += mg.percent;
                }
                else if (mg.state == MediaGrabber.State.StateAnalyzing)
                {
                    state = OverallState.Analyzing;
                }
                else if (mg.state == MediaGrabber.State.StateAnalyzingFailed)
                {
                    state = OverallState.Failed;
                }
                else if (mg.state == MediaGrabber.State.StateCancelled)
                {
                    state = OverallState.Cancelled;
                }

            }

            if (active > 0)
                state = OverallState.Downloading;

            // With no active grabber there is no figure to divide, so 0 is reported.
            if (OverallProgressChanged != null)
                OverallProgressChanged(this, active > 0 ? (double)progress / (double)(100 * active) : 0.0, state);
        }

        public bool hasActiveDownloads()
        {
            foreach (MediaGrabber mg in _grabbers)
            {
                if (mg.state == MediaGrabber.State.StateDownloading)
                    return true;
            }
            return false;
        }

        public void cancelAll()
        {
            foreach (MediaGrabber mg in _grabbers)
            {
                mg.Cancel();
            }
        }
    }
}
