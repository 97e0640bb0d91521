using System.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using ToolboxCommon;

using Ext = ToolboxCommon.Utils;

namespace DownloaderCommon
{
    public class PendingDLScheduler
    {
		const int START_INTERVAL = 1; // sec.
        const int INTERVAL = 60; // sec.

        public event Action<DownloadFile> DownloadLoaded;

        public event Action<List<DownloadFile>> PlaylistLoaded;
        public static PendingDLScheduler instance = new PendingDLScheduler();

        public DispatcherTimer schedulerTimer = new DispatcherTimer();
        public List<DownloadFile> PendingDownloads = new List<DownloadFile>();
        public List<Playlist> PendingPlaylists = new List<Playlist>();

        public void start()
        {
            schedulerTimer.Tick += SchedulerTimer_Tick;
            schedulerTimer.Interval = TimeSpan.FromSeconds(START_INTERVAL);
            schedulerTimer.Start();
        }

        /// <summary>
        /// The first tick fires after one second, then the interval is raised to sixty seconds for
        /// every later tick.
        /// </summary>
        private void SchedulerTimer_Tick(object sender, EventArgs e)
        {
            schedulerTimer.Interval = TimeSpan.FromSeconds(INTERVAL);
			// Downloads that carry a ParentID are grouped per playlist so each playlist is checked
			// and raised as one batch.
			var playlists = PendingDownloads.Where(y => y.ParentID != null).GroupBy(x => x.ParentID).ToList();
            playlists.ForEach(x => CheckPlaylistDownloadPositions(x.ToList()));

			// Iterates over a copy because CheckDownloadPosition removes entries from
			// PendingDownloads during the loop.
			PendingDownloads.ToList().ForEach(x =>
			{
				// Entries with no ParentID are handled one by one and raised through
				// DownloadLoaded.
				if (x.ParentID == null) // take videos that are not in playlists
				{
					CheckDownloadPosition(x);
					DownloadLoaded?.Invoke(x);
				}
			});
		}

        public void turnOffCheckPendingDownloads()
        {
            schedulerTimer.Stop();
        }

        public void CheckPlaylistDownloadPositions(List<DownloadFile> dlFiles)
        {
            dlFiles.ForEach(x => CheckDownloadPosition(x));
            PlaylistLoaded?.Invoke(dlFiles);
        }
        /// <summary>
        /// When the target file (an audio download has only its audio file) no longer exists both
        /// video and audio positions drop to zero so the download restarts from the start; the
        /// entry then leaves the pending list. Any exception is only logged, and the entry stays
        /// pending for the next tick.
        /// </summary>
        public void CheckDownloadPosition(DownloadFile x)
        {
            try
            {
                var exist = File.Exists(x.TargetPath ?? x.AudioPath);
                x.CurrentVideoPosition = exist ? x.CurrentVideoPosition : 0;
                x.CurrentAudioPosition = exist ? x.CurrentAudioPosition : 0;
                PendingDownloads.Remove(x);

            }
            catch (Exception ex)
            {
                Logging.PTLogExt(string.Format("Checking validity of file unsuccessful due to : {0}", ex));
            }
        }
    }
}
