/*
 * Runs the main window of an audio downloader. It builds the drop, progress, playlist, about and
 * preferences panels, turns pasted or dropped links into download rows, and keeps unfinished work
 * between sessions. On construction it drops invalid past downloads, shows the rest, then hands
 * the saved pending downloads to the scheduler. The scheduler's load events come back here, where
 * each one either restarts a grabber that already exists or rebuilds one from saved byte
 * positions. Work raised on background threads goes through App.execInDispatcher before it touches
 * the UI. On closing, grabbers that have visible rows are turned into pending records and saved:
 * playlists first, then their children, then standalone downloads.
 */
using DownloaderCommon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ToolboxCommon;
using ToolboxCommon.Controls;
using ToolboxCommon.License;
using static DownloaderCommon.MediaGrabber;
using static DownloaderCommon.DownloadState;
using System.Windows.Interop;
using DownloaderCommon.Properties;
using ToolboxCommon.Properties;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;

namespace DownloadAudio
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : ToolMainWindow
    {
        /// <summary>
        /// Panel id for the playlist panel. preparePanels registers the panel under this id, and
        /// the switch and sizing code compares against it together with panel id 1.
        /// </summary>
        internal static readonly int PLAYLIST_PANEL = 5;

        /// <summary>
        /// Set only by showPlaylist. While it is true, drag-enter, drag-over and drop are refused,
        /// and paste passes it on to doPaste.
        /// </summary>
        internal bool OnPlaylist { get; private set; }

        /// <summary>
        /// Reads the panel through _playlistPanel, so it only works after preparePanels has run.
        /// </summary>
        internal PlaylistPanel PlayList
        {
            get
            {
                return _playlistPanel.Panel as PlaylistPanel;
            }
        }

        ToolPanel _progressPanel;
        ToolPanel _playlistPanel;
        /// <summary>
        /// Height applied when the window leaves the playlist panel or panel id 1 for a fixed-size
        /// panel.
        /// </summary>
        private double _defaultHeight = 400;

        PlaylistPanel _playlist;
        /// <summary>
        /// Holds a panel id, not an index. beforeSwitchAnimation records it on every switch and
        /// switchToPreviousPanel reads it.
        /// </summary>
        int _prevPanel;

        public MainWindow() : this(PanelTypes.Undefined)
        {
            InitializeComponent();
        }

        public MainWindow(PanelTypes panel) : base(panel)
        {
            InitializeComponent();

            // Any exception in the restore ends it silently, so later past rows and all pending
            // downloads may not load.
            try
            {
                // Invalid records are removed and the list is reassigned before the loop, so
                // ShowPastDownload only sees the records that remain.
                var toRemove = App.Prefs.PastDownloads.Where(x => x.IsInvalid).ToList();
                App.Prefs.PastDownloads = App.Prefs.PastDownloads.Except(toRemove).ToList();

                // Walks the list backwards while ShowPastDownload appends, so the rows appear in
                // reverse of the stored order. For example, stored [A, B, C] becomes rows C, B, A.
                for (int i = App.Prefs.PastDownloads.Count - 1; i >= 0; i--)
                {
                    ShowPastDownload(App.Prefs.PastDownloads[i]);
                }

                LoadPendingInstances();
            }
            catch (Exception)
            {

            }
        }

        public void LoadPendingInstances()
        {
            try
            {
                // Handlers are attached before the saved list is copied in and the scheduler is
                // started, so loads raised after start reach this window. Failures are swallowed.
                PendingDLScheduler.instance.DownloadLoaded += PendingDLScheduler_DownloadLoaded;
                PendingDLScheduler.instance.PlaylistLoaded += PendingDLScheduler_PlaylistLoaded;
                PendingDLScheduler.instance.PendingDownloads.AddRange(App.Prefs.PendingDownloads);
                PendingDLScheduler.instance.start();
            }
            catch { }
        }

        private void PendingDLScheduler_DownloadLoaded(DownloadFile pendingFile)
        {
            ShowPendingDownload(pendingFile);
        }

        private void PendingDLScheduler_PlaylistLoaded(List<DownloadFile> pendingDownloadsForPlaylist)
        {
            // Playlist restore is queued to the thread pool. ShowPendingPlaylist then sends its UI
            // work back through the dispatcher.
            System.Threading.ThreadPool.QueueUserWorkItem(ShowPendingPlaylist, pendingDownloadsForPlaylist);
        }

        internal void ShowPendingDownload(DownloadFile dlFile)
        {
            // Reuses an existing grabber with the same ID if there is one. Otherwise it rebuilds a
            // grabber from the saved record, adds a row at the top and starts it.
            bool parentFound = false;


            var grabber = App.downloads.Grabbers.FirstOrDefault(x => x.ID == dlFile.ID);
            Exception ex = null;
            if (grabber != null)
            {
                parentFound = true;

                foreach (var uiItem in App.MainWnd.progressPanel.SpDownloads.Children)
                {
                    var currentSDI = uiItem as SingleDownloadItem;
                    if (currentSDI.ID == dlFile.ID)
                    {
                        // getMediaInfo is only called for a cancelled grabber. If that grabber is
                        // not Analyzed, a fresh pending record built from its info goes back to
                        // the scheduler and the row is left as it is.
                        if (currentSDI.Grabber.State == Cancelled && currentSDI.Grabber.getMediaInfo(out ex) != Analyzed)
                        {
                            PendingDLScheduler.instance.PendingDownloads.Add(Helpers.getDownloadFile(grabber.Info, grabber.Info.targetPath));
                        }
                        else
                        {
                            parentFound = true;
                            var sdi = currentSDI;
                            sdi.updateDownloadProgress(dlFile);

                            // A row that became invalid after the progress update has its saved
                            // pending record removed, and nothing is restarted.
                            if (sdi.IsInvalid)
                            {
                                App.Prefs.PendingDownloads.Remove(dlFile);
                                return;
                            }

                            sdi.updateItemThumnail();

                            // The running grabber is cancelled before start. Every start call in
                            // this window uses the same settings: default path, maximum quality,
                            // no conversion and the preferred sound format.
                            sdi.Grabber.Cancel();

                            sdi.Grabber.start(App.getDefaultDownloadPath(), VideoQuality.VideoQualityMax, ConvertOptions.WithoutConversion, App.Prefs.SoundFormat);
                            break;
                        }
                    }
                }
            }

            if (!parentFound)
            {
                // The grabber is rebuilt as partial, carrying the saved video and audio byte
                // positions and the paths of both partial files.
                var info = new MediaInfo()
                {
                    ID = dlFile.ID,
                    IsPartial = true,
                    url = dlFile.DownloadURL,
                    currentPosition = dlFile.CurrentVideoPosition,
                    audioCurrentPosition = dlFile.CurrentAudioPosition,
                    partialFile = dlFile.TargetPath,
                    audioPartialFile = dlFile.AudioPath,
                };
                // addGrabber puts the grabber into App.downloads.Grabbers, so later lookups by ID,
                // such as the one at the top of this method, find it.
                grabber = App.downloads.addGrabber(info, App.downloads.DownloadSubtitles);
                grabber.prepareThumbnail();
                grabber.OnInCompleteDownload += Grabber_OnInCompleteDownload;

                var sdi = new SingleDownloadItem(grabber);
                sdi.updateDownloadProgress(dlFile);

                // An invalid rebuilt row is not shown, and its record leaves the saved pending
                // list.
                if (sdi.IsInvalid)
                {
                    App.Prefs.PendingDownloads.Remove(dlFile);
                    return;
                }

                sdi.CloseDownloadClicked += Sdi_CloseDownloadClicked;
                sdi.OnmenuRemoveAllClick += Sdi_OnmenuRemoveAllClick;
                sdi.ContextMenuOpened += Sdi_ContextMenuOpened;

                // prepareDownloadItem inserts the row at index 0 and switches to the progress
                // panel. The grabber starts after that.
                prepareDownloadItem(sdi);
                sdi.Grabber.start(App.getDefaultDownloadPath(), VideoQuality.VideoQualityMax, ConvertOptions.WithoutConversion, App.Prefs.SoundFormat);
                sdi.updateItemInfo();
            }
        }

        private void Grabber_OnInCompleteDownload(MediaInfo info)
        {
            App.MainWnd.progressPanel.Grabber_OnInCompleteDownload(info);
        }

        private void ShowPendingPlaylist(object listPending)
        {
            // Runs on a thread-pool thread. All items come from one playlist, so the first item's
            // ParentID stands for all of them. An empty list ends at once.
            var pendingDownloadsForPlaylist = listPending as List<DownloadFile>;
            if (pendingDownloadsForPlaylist.Count == 0)
            {
                return;
            }
            bool parentFound = false;
            var playlistID = pendingDownloadsForPlaylist[0].ParentID;

            var childGrabbers = App.downloads.Grabbers.ToList();
            var grabber = App.downloads.Grabbers.FirstOrDefault(x => x.ID == playlistID);
            Exception ex = null;
            if (grabber != null)
            {
                foreach (var p in pendingDownloadsForPlaylist)
                {
                    // Children are matched by ID within the existing playlist. Unmatched IDs are
                    // skipped, but parentFound still becomes true, so no rebuild happens. For
                    // example, if 2 saved IDs are given and only 1 is found, only that 1 is
                    // restarted.
                    var childInfo = grabber.Info.items.FirstOrDefault(x => x.ID == p.ID);
                    if (childInfo != null)
                    {
                        if (childInfo.grabber.State == Cancelled && childInfo.grabber.getMediaInfo(out ex) != Analyzed)
                        {
                            // The scheduler's list is walked on the UI thread.
                            App.execInDispatcher(() => PendingDLScheduler.instance.PendingDownloads.Add(Helpers.getDownloadFile(childInfo, childInfo.targetPath)));
                            continue;
                        }

                        // Cancel runs on the worker thread, while the restart is posted to the
                        // dispatcher.
                        childInfo.grabber.Cancel();
                        App.execInDispatcher(() =>
                        {
                            childInfo.grabber.start(App.getDefaultDownloadPath(), VideoQuality.VideoQualityMax, ConvertOptions.WithoutConversion, App.Prefs.SoundFormat);
                        });
                    }

                    parentFound = true;
                }
            }

            if (!parentFound)
            {
                App.execInDispatcher(() =>
                {
                    // A rebuild needs a saved playlist record with the same ID. Without one,
                    // nothing is shown for these children.
                    if (App.Prefs.PendingPlaylists == null)
                        return;
                    var pendingPlaylist = App.Prefs.PendingPlaylists.FirstOrDefault(x => x.PlaylistID == playlistID);
                    if (pendingPlaylist == null)
                        return;

                    // The playlist info takes its name, URL, totals, target path and finished
                    // count from the saved record. Its items are filled from the pending children
                    // below.
                    var info = new MediaInfo()
                    {
                        ID = pendingPlaylist.PlaylistID,
                        title = pendingPlaylist.PlaylistName,
                        IsPartial = true,
                        url = pendingPlaylist.PlaylistUrl,
                        fullSize = pendingPlaylist.TotalSize,
                        targetPath = pendingPlaylist.TargetPath,
                        items = new List<MediaInfo>(),
                        isParsed = true,
                        finishedCount = pendingPlaylist.FinishedCount
                    };

                    pendingDownloadsForPlaylist.ForEach(x =>
                    {
                        var mInfo = new MediaInfo()
                        {
                            IsPartial = true,
                            parent = info,
                            url = x.DownloadURL,
                            ID = x.ID,
                            currentPosition = x.CurrentVideoPosition,
                            audioCurrentPosition = x.CurrentAudioPosition,
                            audioPartialFile = x.AudioPath,
                            partialFile = x.TargetPath
                        };
                        info.items.Add(mInfo);
                        // Incremented once per restored child, alongside the items list.
                        info.analizedCount++;

                        var childGrabber = App.downloads.addGrabber(mInfo, App.downloads.DownloadSubtitles);

                        // The saved state is copied onto the child. A Finished child only gets a
                        // log line here.
                        childGrabber.State = x.State;
                        if (childGrabber.State == DownloadState.Finished)
                        {
                            Logging.PTLogExt("Video {0} is already finished..........", mInfo.ID);
                        }
                            
                        // Progress is the sum of the saved positions. For example, video 3,000,000
                        // plus audio 500,000 gives 3,500,000 bytes received out of FileSize.
                        childGrabber.BytesReceived = x.CurrentAudioPosition + x.CurrentVideoPosition;
                        childGrabber.TotalBytes = x.FileSize;
                        childGrabber.OnInCompleteDownload += Grabber_OnInCompleteDownload;
                        childGrabber.ItemPropertiesUpdated += ChildGrabber_ItemPropertiesUpdated;
                        // This back-link from info to grabber is what Sdi_CloseDownloadClicked and
                        // ExtractUnfinishedDownloadsAndSaveForLater follow to reach the child
                        // grabbers.
                        mInfo.grabber = childGrabber;
                    
                    });

                    // The playlist grabber is added after all its children are registered. Its
                    // progress comes from the saved playlist total, not from the children.
                    grabber = App.downloads.addGrabber(info, App.downloads.DownloadSubtitles);
                    grabber.BytesReceived = pendingPlaylist.CurrentSize;

                    grabber.OnInCompleteDownload += Grabber_OnInCompleteDownload;
                    grabber.ItemPropertiesUpdated += Grabber_ItemPropertiesUpdated;


                    var sdi = new SingleDownloadItem(grabber);
                    // Passes null because a playlist row has no single saved file behind it.
                    sdi.updateDownloadProgress(null);

                    sdi.CloseDownloadClicked += Sdi_CloseDownloadClicked;
                    sdi.OnmenuRemoveAllClick += Sdi_OnmenuRemoveAllClick;
                    sdi.ContextMenuOpened += Sdi_ContextMenuOpened;

                    prepareDownloadItem(sdi);
                    sdi.Grabber.start(App.getDefaultDownloadPath(), VideoQuality.VideoQualityMax, ConvertOptions.WithoutConversion, App.Prefs.SoundFormat);
                });
            }
        }

        private void Grabber_ItemPropertiesUpdated(IDisplayItem uiItem)
        {
            // Raised off the UI thread, so the row update is marshalled. A null row is ignored.
            App.execInDispatcher(() =>
            {
                uiItem?.updatePlayListInfo();
            });
        }

        private void ChildGrabber_ItemPropertiesUpdated(IDisplayItem uiItem)
        {
            // Does the same as Grabber_ItemPropertiesUpdated, for child grabbers.
            App.execInDispatcher(() =>
            {
                uiItem?.updatePlayListInfo();
            });
        }
        protected override void preparePanels(ToolPanelCollection panels)
        {
            // Registers five panels: Drop, Progress, the playlist under PLAYLIST_PANEL, About and
            // Preferences. The progress panel's events feed the save and cleanup handlers below.
            var panel = new MainPanel();
            panel.dropFileCanvas.ButtonClick += onDropFileCanvasButtonClick;
            panels.add(PanelTypes.Drop, panel, DownloadAudio.Properties.Strings.tabDropTooltip);
            panels.setPanelMaxHeight(panel, 300);

            // The flag passed in tells the panel whether past downloads exist when it is built.
            var progressPanel = new ProgressPanel(App.Prefs.PastDownloads.Count != 0);
            progressPanel.RemoveItemFromProgress += ProgressPanel_RemoveItemFromProgress;
            progressPanel.DownloadFinished += ProgressPanel_DownloadFinished;
            progressPanel.AddDownloadToRegistry += ProgressPanel_AddDownloadToRegistry;
            progressPanel.DownloadsCleared += ProgressPanel_DownloadsCleared;
            progressPanel.PlaylistCancelled += ProgressPanel_PlaylistCancelled;
            progressPanel.OnPanelSwitchedToDrop += ProgressPanel_OnPanelSwitchedToDrop;
            _progressPanel = panels.add(PanelTypes.Progress, progressPanel, DownloadAudio.Properties.Strings.tabProgressTooltip);


            _playlist = new PlaylistPanel();

            _playlist.DLStateChanged += _playlist_DLStateChanged;
            _playlist.ItemCheckedChanged += _playlist_ItemCheckedChanged;
            _playlist.OnItemRemoved += _playlist_OnItemRemoved;
            _playlist.PlaylistCancelled += _playlist_PlaylistCancelled;
            _playlist.SwitchToPreviousPanel += _playlist_SwitchToPreviousPanel;
            _playlist.LoadPlaylistStarted += _playlist_LoadPlaylistStarted;

            // The playlist tab button starts hidden and only replaces the progress button while
            // showPlaylist(true) is in effect.
            _playlistPanel = panels.add(PLAYLIST_PANEL, _playlist, CommonResources["MainButtonImg"], CommonResources["MainButtonPressedImg"], DownloadAudio.Properties.Strings.playlistTooltip);

            _progressPanel.Button.Visibility = Visibility.Visible;
            _playlistPanel.Button.Visibility = Visibility.Hidden;

            AllowDrop = true;

            var about = new AboutPanel();
            panels.add(PanelTypes.About, about);
            panels.setPanelMaxHeight(about, 400);

            var pref = new PrefPanel();
            panels.add(PanelTypes.Preferences, pref);

            // The progress tab is enabled only when there are past downloads to show.
            enableTopPanelButton(PanelTypes.Progress, App.Prefs.PastDownloads.Count != 0);

            _progressPanel.Button.Visibility = Visibility.Visible;
            _playlistPanel.Button.Visibility = Visibility.Hidden;

            // With an invalid license, switchTopPanel(false) is called.
            if (!LicenseManager.License.IsValid())
            {
                switchTopPanel(false);
            }
        }

        internal MainPanel mainPanel
        {
            get
            {
                return getPanel<MainPanel>(PanelTypes.Drop);
            }
        }

        private void _playlist_LoadPlaylistStarted(MediaGrabber grabber, List<MediaInfo> selected)
        {
            App.downloads.startLoadPlaylist(grabber, selected, App.getDefaultDownloadPath(), VideoQuality.VideoQualityMax, ConvertOptions.WithoutConversion, App.Prefs.SoundFormat);
        }

        private void _playlist_SwitchToPreviousPanel()
        {
            App.MainWnd.switchToPreviousPanel();
        }

        internal void switchToPreviousPanel()
        {
            // If the previous panel was Progress and both lists are empty, hideIfEmpty has already
            // moved to the Drop panel, so no second switch is made.
            if (_prevPanel == (int)PanelTypes.Progress && hideIfEmpty())
            {
                return;
            }
            showPanel(_prevPanel);
        }

        private void _playlist_PlaylistCancelled()
        {
            // The parser is cancelled before the window leaves playlist mode.
            App.downloads.cancelParser();
            App.MainWnd.showPlaylist(false);
        }

        private void _playlist_OnItemRemoved(IDisplayItem uiItem)
        {
            var prog = App.MainWnd.getPanel<ProgressPanel>(PanelTypes.Progress);
            // The removed row is taken off the progress panel as well.
            prog.removeDownloadItem(uiItem as SingleDownloadItem);
        }

        private void _playlist_ItemCheckedChanged(PlaylistItem uiItem, bool isChecked)
        {
            App.MainWnd.PlayList.Item_CheckedChanged(uiItem, isChecked);
        }

        /// <summary>
        /// Raised from download threads, so all work is marshalled to the dispatcher. Finished,
        /// Cancelled and both failure states count as end states that finish the row in the progress
        /// panel.
        /// </summary>
        private void _playlist_DLStateChanged(MediaInfo Info, IDisplayItem uiItem, DownloadState value, long totalBytes)
        {
            App.execInDispatcher(() =>
            {
                // The parent playlist hears about the state change before the row does. The row
                // gets the child count for playlists and 0 for single items.
                Info.parent?.itemStateChanged(value);
                uiItem?.stateChanged(value, totalBytes, Info.isPlaylist ? Info.items.Count : 0);

                switch (value)
                {
                    case DownloadState.Finished:
                    case DownloadState.Cancelled:
                    case DownloadState.DownloadFailed:
                    case DownloadState.DownloadDlFailed:
                        App.MainWnd.getPanel<ProgressPanel>(PanelTypes.Progress).downloadCompleted(Info.grabber);
                        break;
                    default:

                        break;
                }
            });
        }

        internal ProgressPanel progressPanel
        {
            get
            {
                return getPanel<ProgressPanel>(PanelTypes.Progress);
            }
        }

        internal void prepareDownloadItem(SingleDownloadItem sdi)
        {
            // A null row is ignored. New rows go to index 0, so the newest download sits on top,
            // and the progress tab is enabled and shown.
            if (sdi != null)
            {
                sdi.MenuRemoveFromlist.Header = DownloadAudio.Properties.Strings.cancelDownload;
                progressPanel.SpDownloads.Children.Insert(0, sdi);
                enableTopPanelButton(PanelTypes.Progress, true);
                showPanel(PanelTypes.Progress);
            }
        }

        internal void ShowPastDownload(DownloadFile dlFile)
        {
            // Builds a row from a saved past record and appends it to the past list.
            var urlItem = new SingleDownloadItem(dlFile, false, false);

            if (urlItem.IsInvalid)
            {
                // An invalid row removes every past record with the same URL, compared
                // case-insensitively in the current culture, and no row is added.
                App.Prefs.PastDownloads.RemoveAll(x => x.DownloadURL.Equals(urlItem.VideoUrl, StringComparison.CurrentCultureIgnoreCase));
                return;
            }

            // A playlist record (not a video, with children) gets its state, size and child count
            // applied so the row can show the playlist totals.
            if (!dlFile.IsVideo && dlFile.ChildCount > 0)
            {
                urlItem.stateChanged(dlFile.State, dlFile.FileSize, dlFile.ChildCount);
            }

            urlItem.ContextMenuOpened += Sdi_ContextMenuOpened;
            urlItem.OnmenuRemoveAllClick += Sdi_OnmenuRemoveAllClick;
            urlItem.CloseDownloadClicked += Sdi_CloseDownloadClicked;
            urlItem.MenuRemoveFromlist.Header = ToolboxCommon.Properties.Strings.removeFromList;
            progressPanel.SpPastDownloads.Children.Add(urlItem);
        }

        private void Sdi_CloseDownloadClicked(IDisplayItem obj)
        {
            // Removes the row first. For a playlist, it then removes each child grabber and
            // finally the playlist grabber. A row without a grabber only leaves the list.
            var sdi = obj as SingleDownloadItem;

            App.MainWnd.progressPanel.removeDownloadItemFromStack(App.downloads, obj as SingleDownloadItem);

            if (sdi.Grabber != null)
            {
                if (sdi.Grabber.Info.items != null)
                {
                    foreach (var item in sdi.Grabber.Info.items)
                    {
                        App.downloads.removeGrabber(item.grabber);
                    }                    
                }

                App.downloads.removeGrabber(sdi.Grabber);
            }
            
        }

        internal void Sdi_OnmenuRemoveAllClick(IDisplayItem obj)
        {
            // The list the row sits in decides the action: a row among active downloads cancels
            // everything, a past row clears everything.
            if (App.MainWnd.progressPanel.SpDownloads.Children.Contains(obj as SingleDownloadItem))
            {
                App.MainWnd.cancelAllAction();
            }
            else
            {
                App.MainWnd.clearAll();
            }
        }

        internal void clearAll()
        {
            // After clearing, the window goes back to the Drop panel only when no active rows
            // remain.
            progressPanel.clearAll();
            if (progressPanel.SpDownloads.Children.Count == 0)
            {
                EnableDropPanelAndDisableProgress();
            }
        }

        internal void cancelAllAction()
        {
            // Cancels every download and removes the active rows. The Drop panel is shown only if
            // there are no past rows either. The in-memory pending list is emptied but not saved
            // here.
            App.downloads.cancelAll();
            progressPanel.SpDownloads.Children.Clear();

            if (progressPanel.SpPastDownloads.Children.Count == 0)
            {
                EnableDropPanelAndDisableProgress();
            }

            App.Prefs.PendingDownloads.Clear();
        }
        void MainWindow_Closed(object sender, EventArgs e)
        {
            // Cancels any running downloads, then writes the past list.
            if (App.downloads != null)
            {
                App.downloads.cancelAll();
            }

            App.Prefs.SavePastDownloads();
        }

        private void Sdi_ContextMenuOpened(IDisplayItem obj)
        {
            // Active rows get cancel labels, while past rows get the remove-from-list label.
            SingleDownloadItem uiDl = (SingleDownloadItem)obj;
            
            var progressPanel = App.MainWnd.progressPanel;
            if (progressPanel.SpDownloads.Children.Contains(uiDl))
            {
                // Cancel-all is offered only with more than one active row. With exactly 1 row the
                // item is collapsed.
                if (progressPanel.SpDownloads.Children.Count > 1)
                {
                    uiDl.MenuRemoveAll.Visibility = Visibility.Visible;
                    uiDl.MenuRemoveAll.Header = DownloaderCommon.Properties.Strings.cancelDownloads;
                }
                else
                {
                    uiDl.MenuRemoveAll.Visibility = Visibility.Collapsed;
                }

                uiDl.MenuRemoveFromlist.Header = DownloadAudio.Properties.Strings.cancelDownload;
            }
            else if (progressPanel.SpPastDownloads.Children.Contains(uiDl))
            {
                uiDl.MenuRemoveFromlist.Header = ToolboxCommon.Properties.Strings.removeFromList;
            }
        }

        protected override bool beforeSwitchAnimation(int prevIdx, int nextIdx)
        {
            // Panel ids 1 and PLAYLIST_PANEL are resizable with a stored size, and the rest size
            // to their content. Moving between the two groups sets the size at once and returns
            // false. A switch between two fixed panels returns true.
            var prevID = getPanelIdByIndex(prevIdx);
            var nextID = getPanelIdByIndex(nextIdx);
            _prevPanel = prevID;

            // Going to panel id 1 always leaves playlist mode first.
            if (nextID == 1)
            {
                showPlaylist(false);
            }

            // The size is saved before leaving a resizable panel, so it can be restored on the
            // next visit.
            if (prevID == PLAYLIST_PANEL || prevID == 1)
            {
                storeWindowSize();
            }

            // Example: from 5 to Drop takes this branch and gives 300 by _defaultHeight. From 5 to
            // 1, or from 1 to 5, goes to the next branch and restores the stored size.
            if ((prevID == PLAYLIST_PANEL && nextID != 1) || (prevID == 1 && nextID != PLAYLIST_PANEL))
            {
                MinWidth = MinHeight = 0;
                _content.Child = null;
                Width = 300;
                Height = _defaultHeight;
                
            }
            else if (nextID == PLAYLIST_PANEL || nextID == 1)
            {
                SizeToContent = SizeToContent.Manual;
                Width = App.Prefs.WindowSize.Width;
                Height = App.Prefs.WindowSize.Height;
            }
            else
            {
                return true;
            }
            // On these paths the current index is set and the completion handler runs directly.
            _currentPanel = nextIdx;
            heightAnimationCompleted();
            return false;
        }

        protected override void heightAnimationCompleted()
        {
            base.heightAnimationCompleted();
            // Uses _currentPanel, so the index must be updated before this runs, as
            // beforeSwitchAnimation does.
            var activeID = getPanelIdByIndex(_currentPanel);
            if (activeID == 1 || activeID == PLAYLIST_PANEL)
            {
                var source = PresentationSource.FromVisual(this);
                SizeToContent = SizeToContent.Manual;
                ResizeMode = ResizeMode.CanResize;
                // Resizable panels get a minimum of 450 by 468 and the stored size. The playlist
                // panel is set to auto width and height and then takes focus.
                MinWidth = 450;
                MinHeight = 468;
                PlaylistPanel playlist = null;
                if (activeID == PLAYLIST_PANEL)
                {
                    playlist = getPanel<PlaylistPanel>(PLAYLIST_PANEL);
                    playlist.Width = playlist.Height = double.NaN;
                }
                Width = App.Prefs.WindowSize.Width;
                Height = App.Prefs.WindowSize.Height;

                if (playlist != null)
                {
                    playlist.initFocus();
                }
            }
            else if (activeID == (int)PanelTypes.About)
            {
                ResizeMode = ResizeMode.CanResize;
                SizeToContent = SizeToContent.Height;
                ResizeMode = ResizeMode.CanMinimize;
            }
            else
            {
                // Fixed panels size to their content height, can only be minimized, and lose the
                // minimum size.
                ResizeMode = ResizeMode.CanMinimize;
                SizeToContent = SizeToContent.Height;
                MinWidth = MinHeight = 0;
            }
        }

        protected override void makeSizeToContentAfterSwitch(int panelIndex)
        {
            var panelID = getPanelIdByIndex(panelIndex);
            // Resizable panels skip the base size-to-content so that the stored size stays in
            // place.
            if (panelID != 1 && panelID != PLAYLIST_PANEL)
                base.makeSizeToContentAfterSwitch(panelIndex);
        }

        internal void showPlaylist(bool show)
        {
            // Showing the playlist hides the progress button, shows the playlist button, disables
            // the Drop tab and refuses drops. Hiding reverses all of that, then may fall back to
            // Drop when both lists are empty.
            OnPlaylist = show;
            if (show)
            {
                _progressPanel.Button.Visibility = Visibility.Hidden;
                _playlistPanel.Button.Visibility = Visibility.Visible;
                showPanel(PLAYLIST_PANEL);
                enableTopPanelButton(PanelTypes.Drop, false);
                AllowDrop = false;
            }
            else
            {
                enableTopPanelButton(PanelTypes.Drop, true);
                _progressPanel.Button.Visibility = Visibility.Visible;
                _playlistPanel.Button.Visibility = Visibility.Hidden;
                AllowDrop = true;
                hideIfEmpty();
            }
        }

        internal bool hideIfEmpty()
        {
            // Returns true, after switching to the Drop panel, only when both the active and the
            // past lists are empty.
            if (progressPanel.SpDownloads.Children.Count == 0 && progressPanel.SpPastDownloads.Children.Count == 0)
            {
                EnableDropPanelAndDisableProgress();
                return true;
            }
            return false;
        }

        void storeWindowSize()
        {
            var panelId = getCurrentPanelID();
            // Only the two resizable panels write the stored size, so fixed-panel sizes never
            // overwrite it.
            if (panelId == PLAYLIST_PANEL || panelId == 1)
            {
                App.Prefs.WindowSize = new Size(ActualWidth, ActualHeight);
            }
        }

        private void ProgressPanel_OnPanelSwitchedToDrop()
        {
            enableTopPanelButton(PanelTypes.Progress, false);
            showPanel(PanelTypes.Drop);
        }

        private void ProgressPanel_PlaylistCancelled()
        {
            PlayList.cancel();
        }

        private void ProgressPanel_DownloadsCleared()
        {
            // Empties the past list, returns to Drop if no active rows remain, then saves both the
            // pending and the past lists.
            App.Prefs.PastDownloads.Clear();

            if (progressPanel.SpDownloads.Children.Count == 0)
            {
                ProgressPanel_OnPanelSwitchedToDrop();
            }

            App.Prefs.SavePendingDownloads();
            App.Prefs.SavePastDownloads();
        }

        private void ProgressPanel_AddDownloadToRegistry(DownloadFile dlFile)
        {
            // Each finished download is appended to the past list and saved right away.
            App.Prefs.PastDownloads.Add(dlFile);
            App.Prefs.SavePastDownloads();
        }

        private void ProgressPanel_DownloadFinished(MediaGrabber grabber)
        {
            // Only top-level grabbers leave the manager here. Playlist children stay reachable
            // through their parent's items.
            if (grabber.Info.parent == null)
            {
                App.downloads.removeGrabber(grabber);
            }
            // Removes any pending download and pending playlist record with this ID, then saves.
            // When there is no match, Remove gets null and nothing changes.
            var pendingDl = App.Prefs.PendingDownloads.FirstOrDefault(x => x.ID == grabber.ID);
            App.Prefs.PendingDownloads.Remove(pendingDl);
            var pendingPl = App.Prefs.PendingPlaylists.FirstOrDefault(x => x.PlaylistID == grabber.ID);
            App.Prefs.PendingPlaylists.Remove(pendingPl);
            App.Prefs.SavePendingDownloads();
        }

        private void ProgressPanel_RemoveItemFromProgress(IDisplayItem obj)
        {
            var sdi = obj as SingleDownloadItem;
            // Every past record with the row's URL, compared case-insensitively, is removed and
            // the list is saved.
            App.Prefs.PastDownloads.RemoveAll(x => x.DownloadURL.Equals(sdi.VideoUrl, StringComparison.CurrentCultureIgnoreCase));
            App.Prefs.SavePastDownloads();
        }

        private void EnableDropPanelAndDisableProgress()
        {
            enableTopPanelButton(PanelTypes.Progress, false);
            showPanel(PanelTypes.Drop);
        }

        void MainWindow_DragOver(object sender, DragEventArgs e)
        {
            if (OnPlaylist)
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            // When the only allowed effect is Link, the drop is refused and the cursor is set to
            // none.
            if (e.AllowedEffects == DragDropEffects.Link)
            {
                e.Effects = System.Windows.DragDropEffects.None;
                Mouse.SetCursor(Cursors.None);
            }
        }

        /// <summary>
        /// Guards Closing against running twice. The flag is reset only when the user cancels the
        /// close.
        /// </summary>
        bool _isClosing = false;
        void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {         
            if (_isClosing)
                return;

            _isClosing = true;
            // There are three paths. During shutdown, downloads are cancelled without saving
            // pending work. With active downloads, a Cancel answer aborts the close. Otherwise
            // unfinished work is saved, which also happens when nothing is active.
            if (Utils.inShutdownStarted())
            {
                if (App.downloads != null)
                {
                    App.downloads.cancelAll();
                }
            }
            else if (App.downloads.hasActiveDownloads() && MsgBox.showModal(StringSubsitution.ReplaceParams(DownloadAudio.Properties.Strings.quitWarningLong), DownloaderCommon.Properties.Strings.quitWarningShort, MsgBoxButton.YesCancel) == MsgBoxResult.Cancel)
            {
                e.Cancel = true;
                _isClosing = false;
            }
            else 
            {
                ExtractUnfinishedDownloadsAndSaveForLater();
            }

            if (getCurrentPanelID() == (int)PanelTypes.Progress)
            {
                storeWindowSize();
            }
        }

        private void ExtractUnfinishedDownloadsAndSaveForLater()
        {
            // Both saved lists are rebuilt from scratch, so what is saved reflects only the
            // current grabbers.
            App.Prefs.PendingDownloads.Clear();
            App.Prefs.PendingPlaylists.Clear();

            var playlists = App.downloads.Grabbers.Where(x => x.Info.isPlaylist);
            var toStore = playlists.ToList();
            foreach (var playlist in toStore)
            {
                // A null ID means the playlist was already recorded or has no visible row, and
                // then its children are not saved.
                var playlistID = AddPendingPlaylist(playlist);
                if (playlistID != null)
                {
                    playlist.Info.items.ForEach(x =>
                    {
                        AddPendingDownload(x.grabber, playlistID);
                    });
                }
            }


            // parent == null leaves out playlist children, which were saved above under their
            // playlist ID.
            App.downloads.Grabbers.Where(x => x.Info.parent == null && !x.Info.isPlaylist).ToList().ForEach(x => {
                AddPendingDownload(x);
            });

            App.Prefs.SavePendingDownloads();
        }

        /// <summary>
        /// A grabber whose received bytes equal its nonzero total is marked Finished. Any other
        /// state is saved as Pending. A standalone download with no visible row is not saved. A
        /// playlist child is saved even without a row, and takes its name from the grabber instead
        /// of the row.
        /// </summary>
        public static void AddPendingDownload(MediaGrabber grabber, String playlistID = null)
        {
            // Example: 4,000,000 bytes received of 4,000,000 marks the grabber Finished, while 0
            // of 0 does not.
            if (grabber.BytesReceived == grabber.TotalBytes && grabber.BytesReceived != 0)
            {
                grabber.State = Finished;
            }

            var childSDI = getCurrentSDIElement(grabber);
            if (playlistID == null && childSDI == null)
                return;

            // The saved positions and partial paths are what ShowPendingDownload and
            // ShowPendingPlaylist read back into MediaInfo and BytesReceived.
            var pDownload = new DownloadFile
            {
                ID = grabber.ID,
                PlaylistUrl = grabber.Info.parent == null ? null : grabber.Info.parent.url,
                IsPartial = true,
                ParentID = playlistID,
                TargetPath = grabber.Info.partialFile,
                AudioPath = grabber.Info.audioPartialFile,
                DownloadURL = grabber.Url,
                CurrentVideoPosition = grabber.Info.currentPosition,
                CurrentAudioPosition = grabber.Info.audioCurrentPosition,
                State = grabber.State != Finished ? Pending : grabber.State,
                FileSize = grabber.TotalBytes,
                IsInvalid = false,
                VideoName = playlistID == null ? childSDI.VideoFileName : grabber.targetFileName,
            };

            App.Prefs.PendingDownloads.Add(pDownload);
        }

        public static String AddPendingPlaylist(MediaGrabber grabber)
        {
            // Returns null for a playlist that is already recorded or has no active row. Otherwise
            // it returns the grabber ID, which the children then store as their ParentID.
            if (App.Prefs.PendingPlaylists.Any(x => x.PlaylistID == grabber.ID))
                return null;

            var playlistSDI = getCurrentSDIElement(grabber);
            if (playlistSDI == null)
                return null;

            var pPlaylist = new Playlist
            {
                PlaylistID = grabber.ID,
                ChildCount = grabber.Info.items.Count,
                PlaylistName = grabber.Info.title,
                PlaylistUrl = grabber.Url,
                TotalSize = grabber.TotalBytes,
                CurrentSize = grabber.BytesReceived,
                IsPartial = true,
                TargetPath = grabber.targetPath,
                FinishedCount = grabber.Info.finishedCount
            };
            App.Prefs.PendingPlaylists.Add(pPlaylist);
            return pPlaylist.PlaylistID;
        }

        void MainWindowStateChanged(object sender, EventArgs e)
        {
            // Maximizing is undone at once, so the window only stays normal or minimized.
            if (this.WindowState == WindowState.Maximized)
                this.WindowState = WindowState.Normal;
        }

        internal void ForceClose()
        {
            this.Close();
        }

        bool checkDragType(IDataObject data)
        {
            if (!data.GetDataPresent(DataFormats.Text))
            {
                return false;
            }

            var url = data.GetData(DataFormats.Text) as String;
            return url.StartsWith("http");
        }

        private void onDropFileCanvasButtonClick()
        {
            // The drag animation runs around the paste. A returned row is wired to the close,
            // remove-all and context-menu handlers, inserted on top, and the progress panel is
            // shown.
            mainPanel.dropFileCanvas.startDragAnimation();
            var dl = progressPanel.doPaste(App.downloads, OnPlaylist, true, App.getDefaultDownloadPath(), VideoQuality.VideoQualityMax, ConvertOptions.WithoutConversion, App.Prefs.SoundFormat);
            if (dl != null)
            {
                enableTopPanelButton(PanelTypes.Progress, true);
                dl.MenuRemoveFromlist.Header = DownloadAudio.Properties.Strings.cancelDownload;

                dl.CloseDownloadClicked += Sdi_CloseDownloadClicked;
                dl.OnmenuRemoveAllClick += Sdi_OnmenuRemoveAllClick;
                dl.ContextMenuOpened += Sdi_ContextMenuOpened;

                progressPanel.SpDownloads.Children.Insert(0, dl);
                showPanel(PanelTypes.Progress);
            }

            mainPanel.dropFileCanvas.stopDragAnimation();
        }

        void MainWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            mainPanel.dropFileCanvas.startDragAnimation();
            // The animation starts on every key press, but only Ctrl+V with either Ctrl key pastes
            // a link.
            if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.V)
                {
                    var dl = progressPanel.doPaste(App.downloads, OnPlaylist, false, App.getDefaultDownloadPath(), VideoQuality.VideoQualityMax, ConvertOptions.WithoutConversion, App.Prefs.SoundFormat);
                    if (dl != null)
                    {
                        dl.MenuRemoveFromlist.Header = DownloadAudio.Properties.Strings.cancelDownload;
                        dl.CloseDownloadClicked += Sdi_CloseDownloadClicked;
                        dl.OnmenuRemoveAllClick += Sdi_OnmenuRemoveAllClick;
                        dl.ContextMenuOpened += Sdi_ContextMenuOpened;

                        enableTopPanelButton(PanelTypes.Progress, true);

                        progressPanel.SpDownloads.Children.Insert(0, dl);
                        showPanel(PanelTypes.Progress);
                    }                    
                }
            }
            mainPanel.dropFileCanvas.stopDragAnimation();
        }

        public static SingleDownloadItem getCurrentSDIElement(MediaGrabber grabber)
        {
            // Scans only the active rows, in order, and returns the first row whose URL equals the
            // grabber's URL exactly. It returns null when none match.
            foreach (var child in App.MainWnd.progressPanel.SpDownloads.Children)
            {
                var sdi = child as SingleDownloadItem;
                if (sdi.VideoUrl == grabber.Url)
                {
                    return sdi;
                }
            }

            return null;
        }

        void MainWindow_Drop(object sender, DragEventArgs e)
        {
            // Drops are ignored in playlist mode. A valid link cancels the open playlist, adds a
            // row and starts its grabber.
            if (!OnPlaylist)
            {
                mainPanel.dropFileCanvas.startDragAnimation();
                if (checkDragType(e.Data))
                {
                    PlayList.cancel();

                    var dl = progressPanel.addDownload(App.downloads, e.Data.GetData(DataFormats.Text) as String, VideoQuality.VideoQualityMax, App.Prefs.SoundFormat);
                    // No row for an invalid link or when no grabber was made.
                    if (dl != null)
                    {
                        dl.CloseDownloadClicked += Sdi_CloseDownloadClicked;
                        dl.OnmenuRemoveAllClick += Sdi_OnmenuRemoveAllClick;
                        dl.ContextMenuOpened += Sdi_ContextMenuOpened;
                        prepareDownloadItem(dl);

                        dl.Grabber.start(App.getDefaultDownloadPath(), VideoQuality.VideoQualityMax, ConvertOptions.WithoutConversion, App.Prefs.SoundFormat);
                    }
                }
            }
            // Called on every drop, so the border and the animation are always reset.
            MainWindow_DragLeave(sender, e);
        }

        void MainWindow_DragLeave(object sender, DragEventArgs e)
        {
            Window.GetWindow(this).BorderBrush = SystemColors.ActiveBorderBrush;
            mainPanel.dropFileCanvas.stopDragAnimation();
        }

        void MainWindow_DragEnter(object sender, DragEventArgs e)
        {
            if (OnPlaylist)
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            // The border is highlighted for any drag outside playlist mode. Only http text gets
            // the Link effect and the animation.
            this.BorderBrush = FindResource("HighlightWindowBorder") as System.Windows.Media.SolidColorBrush;
            if (checkDragType(e.Data))
            {
                mainPanel.dropFileCanvas.startDragAnimation();

                e.Effects = DragDropEffects.Link;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }
    }
}
