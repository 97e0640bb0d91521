/*
 * Creates and tracks download grabbers and relays their events to the host's panels on the UI
 * thread. addGrabber wires every event: an item belonging to a playlist reports to its parent,
 * while a standalone one updates its own row and the progress panel. A playlist is handled in two
 * steps. First, playlistProcessed fills the selection panel and analyses the items in the
 * background. Then startLoadPlaylist keeps the chosen items and starts the download, or
 * cancelParser drops the lot. The grabber list is only touched under its lock, and readers get a
 * copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DownloaderCommon;
using ToolboxCommon;

namespace MediaParser
{
    /// <summary>
    /// Keeps the tool's grabbers and joins their events to the rows of the progress panel, the
    /// playlist selection and the window. The host hands in how to reach its panels.
    /// </summary>
    public class GrabbersManager
    {
        private readonly List<MediaGrabber> _grabbers = new List<MediaGrabber>();
        private readonly bool _isVideo;
        /// <summary>
        /// The panels are fetched through these delegates at each use, so a window that is replaced
        /// or gone is followed, and a null result skips the update.
        /// </summary>
        private readonly Func<ProgressPanel> _progressPanel;
        private readonly Func<PlaylistPanel> _playlistPanel;
        private readonly Action<bool> _showPlaylist;
        private readonly Action<SingleDownloadItem> _showDownloadItem;
        /// <summary>
        /// The playlist whose items are on the selection panel.
        /// </summary>
        private MediaGrabber _parsedPlaylist;

        public bool DownloadSubtitles { get; set; }

        public IEnumerable<MediaGrabber> Grabbers
        {
            get
            {
                lock (_grabbers)
                    return _grabbers.ToList();
            }
        }

        public GrabbersManager(bool isVideo, Func<ProgressPanel> progressPanel, Func<PlaylistPanel> playlistPanel,
            Action<bool> showPlaylist, Action<SingleDownloadItem> showDownloadItem)
        {
            _isVideo = isVideo;
            _progressPanel = progressPanel;
            _playlistPanel = playlistPanel;
            _showPlaylist = showPlaylist;
            _showDownloadItem = showDownloadItem;
        }

        public MediaGrabber addGrabber(MediaInfo info, bool downloadSubtitles, FormatOutput soundFormat = FormatOutput.Original)
        {
            var grabber = new MediaGrabber(info, _isVideo, downloadSubtitles, soundFormat);
            grabber.DLStateChanged += grabberStateChanged;
            // Each handler runs through Utils.execInDispatcher, so these handlers touch rows and
            // panels on the UI thread.
            grabber.DownloadInProgress += (i, ui) => Utils.execInDispatcher(() =>
            {
                if (i.parent != null) i.parent.itemDownloadProgress(i);
                else ui?.updateItemInfo();
            });
            grabber.MergeInProgress += (g, i, ui, percent, size) => Utils.execInDispatcher(() =>
            {
                if (i.parent != null) i.parent.itemMergeProgress((int)percent, g);
                else ui?.mergeProgress((int)percent, size);
            });
            grabber.DownloadCompleted += (i, ui, g) => Utils.execInDispatcher(() =>
            {
                if (i.parent != null)
                {
                    i.parent.itemDownloadCompleted(i);
                    return;
                }
                ui?.downloadCompleted();
                _progressPanel()?.downloadCompleted(g);
            });
            grabber.DownloadFailed += (i, g, ui, ex) => Utils.execInDispatcher(() =>
            {
                if (i.parent != null)
                {
                    i.parent.itemDownloadFailed(i, ex);
                    return;
                }
                // The row hears of a failure only when an exception comes with it; the progress
                // panel is told in every case.
                if (ex != null) ui?.downloadFailed(g, ex);
                _progressPanel()?.downloadFailed(g, ex);
            });
            grabber.ItemPropertiesUpdated += ui => Utils.execInDispatcher(() => ui?.updatePlayListInfo());
            grabber.DownloadAnalysed += ui => Utils.execInDispatcher(() => ui?.updateItemThumnail());
            grabber.ItemThumbnailReset += ui => Utils.execInDispatcher(() => ui?.updateItemThumnail());
            grabber.DownloadPlaylistStarted += ui => Utils.execInDispatcher(() => ui?.startDownloadPlaylistSelection());
            grabber.PlaylistProcessed += playlistProcessed;
            lock (_grabbers)
                _grabbers.Add(grabber);
            return grabber;
        }

        /// <summary>
        /// A playlist item shown on the selection panel gets its state there; one with no row of
        /// its own (resumed) reports to its playlist here.
        /// </summary>
        private void grabberStateChanged(MediaInfo info, IDisplayItem uiItem, DownloadState state, long totalBytes)
        {
            Utils.execInDispatcher(() =>
            {
                // A top-level grabber updates its row, passing the item count for a playlist (e.g.
                // 12 for a twelve-item list) and 0 otherwise.
                if (info.parent == null)
                    uiItem?.stateChanged(state, totalBytes, info.isPlaylist ? info.items.Count : 0);
                else if (uiItem == null)
                    info.parent.itemStateChanged(state);
            });
        }

        /// <summary>
        /// The page is a playlist: its items go to the selection panel and are analysed there, at
        /// most five at once, for targets in the playlist's folder.
        /// </summary>
        private void playlistProcessed(MediaGrabber grabber, VideoQuality quality, ConvertOptions convertOptions, FormatOutput soundFormat)
        {
            var panel = _playlistPanel();
            if (panel == null)
                return;
            // Any playlist already on the selection panel is cancelled with its items before this
            // one replaces it.
            cancelParser();
            _parsedPlaylist = grabber;
            foreach (var item in grabber.Info.items)
            {
                var child = addGrabber(item, DownloadSubtitles, soundFormat);
                panel.addNewItem(_isVideo, DownloadSubtitles, child);
            }
            panel.showListInfo(grabber.Info);
            _showPlaylist(true);
            // The child grabbers are collected before the thread starts, so the thread works on a
            // fixed list.
            var items = grabber.Info.items.Select(i => i.grabber).ToList();
            new Thread(() =>
            {
                var analysing = new List<WaitHandle>();
                foreach (var item in items)
                {
                    // With five analyses outstanding, WaitAny blocks until one parseWaiter is
                    // signalled, and that one is dropped; e.g. with twelve items the sixth start
                    // waits for the first to finish.
                    if (analysing.Count >= 5)
                        analysing.RemoveAt(WaitHandle.WaitAny(analysing.ToArray()));
                    // Checked before each start: once the playlist is cancelled, started or
                    // replaced, no further item is started.
                    if (_parsedPlaylist != grabber)
                        return;
                    item.start(grabber.targetPath, quality, convertOptions, soundFormat, true);
                    analysing.Add(item.parseWaiter);
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The user chose the playlist items to download: the others are dropped, the playlist's
        /// row comes back to the progress panel and the download starts.
        /// </summary>
        public void startLoadPlaylist(MediaGrabber grabber, List<MediaInfo> selected, string path, VideoQuality quality, ConvertOptions convertOptions, FormatOutput soundFormat)
        {
            if (grabber == null)
                return;
            // Cleared first, so the analysis thread starts no more items and a later cancelParser
            // leaves this playlist alone.
            _parsedPlaylist = null;
            // ToList snapshots the unselected items before removal; each one is cancelled and
            // dropped from the list.
            foreach (var item in grabber.Info.items.Except(selected).ToList())
                removeGrabber(item.grabber);
            grabber.Info.items = selected;
            grabber.Info.isParsed = true;
            _playlistPanel()?.clear();
            _showDownloadItem(grabber.uiItem as SingleDownloadItem);
            grabber.start(path, quality, convertOptions, soundFormat);
        }

        /// <summary>
        /// Stops the playlist on the selection panel and its items.
        /// </summary>
        public void cancelParser()
        {
            var grabber = _parsedPlaylist;
            // The field is swapped out before anything else, so a repeated call finds null and
            // does nothing.
            _parsedPlaylist = null;
            if (grabber == null)
                return;
            foreach (var item in grabber.Info.items ?? new List<MediaInfo>())
                removeGrabber(item.grabber);
            removeGrabber(grabber);
        }

        public void removeGrabber(MediaGrabber grabber)
        {
            if (grabber == null)
                return;
            grabber.Cancel();
            lock (_grabbers)
                _grabbers.Remove(grabber);
        }

        public void cancelAll()
        {
            // Cancels every grabber from a snapshot but leaves them all in the list.
            foreach (var grabber in Grabbers)
                grabber.Cancel();
        }

        public bool hasActiveDownloads()
        {
            // DownloadFinished counts as active alongside the working states; any other state does
            // not.
            return Grabbers.Any(g => g.State == DownloadState.Analyzing || g.State == DownloadState.Downloading
                || g.State == DownloadState.DownloadFinished || g.State == DownloadState.Merging || g.State == DownloadState.Converting);
        }
    }
}
