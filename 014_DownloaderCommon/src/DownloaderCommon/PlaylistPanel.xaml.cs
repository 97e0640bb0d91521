/*
 * Shows the entries of a parsed playlist as PlaylistItem controls, lets the user tick which ones
 * to fetch, and passes their events on to outside listeners. addNewItem fills the panel and
 * subscribes to each entry, and showListInfo then sets the title and count and records the
 * playlist's grabber. A tri-state whole-list box and the per-entry boxes keep each other in step
 * through _inCheckChange, and the count text is rebuilt from the valid entries. downloadClick
 * hands the ticked entries to LoadPlaylistStarted and clears the stored grabber, which changes how
 * a later cancel treats the entries.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DownloaderCommon
{
    public partial class PlaylistPanel : UserControl
    {
        /// <summary>
        /// Set while wholeListCheckedChanged ticks entries one by one, so Item_CheckedChanged does
        /// not recount and reset the whole-list box partway through.
        /// </summary>
        private bool _inCheckChange;
        /// <summary>
        /// Set by showListInfo and nulled by downloadClick; while it is non-null, the playlist is
        /// shown but no download has been started from it.
        /// </summary>
        private MediaGrabber _playListGrabber;

        public event Action<IDisplayItem> OnItemRemoved;
        /// <summary>
        /// Re-raised from every entry's grabber through Grabber_DLStateChanged, so listeners need
        /// not subscribe to each entry.
        /// </summary>
        public event Action<MediaInfo, IDisplayItem, DownloadState, long> DLStateChanged;
        public event Action<PlaylistItem, bool> ItemCheckedChanged;
        public event Action PlaylistCancelled;
        public event Action SwitchToPreviousPanel;
        public event Action<MediaGrabber, List<MediaInfo>> LoadPlaylistStarted;

        public PlaylistPanel()
        {
            InitializeComponent();
        }

        public void Item_CheckedChanged(PlaylistItem sender, bool isChecked)
        {
            if (_inCheckChange) return;

            // Only valid entries are counted. With three valid entries of which two are ticked,
            // res is 2, cnt is 3 and anyUnchecked is true, so the whole-list box becomes
            // indeterminate (null) and the text gets 2 and 3.
            int res = 0, cnt = 0;
            bool anyUnchecked = false;
            if (null != _videosPanel && _videosPanel.Children.Count > 0)
            {
                // The video or track wording follows the grabber of the first entry.
                var isVideo = (_videosPanel.Children[0] as PlaylistItem).grabber.IsVideo;

                foreach (PlaylistItem item in _videosPanel.Children)
                {
                    if (item.IsInvalid) continue;
                    cnt++;
                    if (item.IsChecked) res++;
                    anyUnchecked |= !item.IsChecked;
                }
                if(res > 0) { 
                    if(anyUnchecked) _wholeList.IsChecked = null;
                    else _wholeList.IsChecked = true;
                    _downloadBtn.IsEnabled = true;
                }
                else _wholeList.IsChecked = false;
                _videoCount.Text = string.Format(isVideo ? Properties.Strings.videosCount : Properties.Strings.totalTracksCnt, res, cnt);
            }
        }

        public void initFocus()
        {
        }

        private void wholeListCheckedChanged(object sender, RoutedEventArgs e)
        {
            var cnt = 0;
            // An indeterminate state leaves the entries untouched; only true or false is pushed to
            // every valid entry.
            if (_wholeList.IsChecked.HasValue)
            {
                _inCheckChange = true;
                var val = _wholeList.IsChecked.Value;
                foreach (PlaylistItem item in _videosPanel.Children)
                {
                    if (item.IsInvalid) continue;
                    item.IsChecked = val;
                    cnt++;
                }
                _inCheckChange = false;
                if (null != _playListGrabber)
                {
                    // With four valid entries and the box cleared, the text gets 0 and 4; with the
                    // box ticked, it gets 4 and 4.
                    _videoCount.Text = string.Format(_playListGrabber.IsVideo ? Properties.Strings.videosCount : Properties.Strings.totalTracksCnt, val ? cnt : 0, cnt);
                }
            }
            _downloadBtn.IsEnabled = cnt > 0 && (!_wholeList.IsChecked.HasValue || _wholeList.IsChecked.Value);
        }

        internal void clear()
        {
            // Entries are removed without being cancelled, unlike in cancel.
            _videosPanel.Children.Clear();
        }

        public void addNewItem(bool isVideo, bool downloadSubtitles, MediaGrabber grabber)
        {
            PlaylistItem n = PlaylistItem.create(isVideo, downloadSubtitles, grabber);

            // The tick events and download-state events of each entry are routed through this
            // panel's handlers.
            n.ItemCheckedChanged += Item_ItemCheckedChanged;
            n.grabber.DLStateChanged += Grabber_DLStateChanged;
            n.CheckedChanged += Item_CheckedChanged;

            _videosPanel.Children.Add(n);
        }

        private void Item_ItemCheckedChanged(PlaylistItem sender, bool isChecked)
        {
            if (null != ItemCheckedChanged) ItemCheckedChanged(sender, isChecked);
        }

        private void Grabber_DLStateChanged(MediaInfo Info, IDisplayItem uiItem, DownloadState value, long totalBytes)
        {
            if (null != DLStateChanged) DLStateChanged(Info, uiItem, value, totalBytes);
        }

        public void showListInfo(MediaInfo pl)
        {
            _playlistBlock.Text = string.Format(Properties.Strings.playlistText, pl.title);
            // The count starts at 1 of the playlist's total items, which matches ticking only the
            // first entry below.
            _videoCount.Text = string.Format(pl.grabber.IsVideo ? Properties.Strings.videosCount : Properties.Strings.totalTracksCnt, 1, pl.items.Count);
            
            if (_videosPanel.Children.Count > 0)
            {
                scrollVwr.ScrollToTop();
                (_videosPanel.Children[0] as PlaylistItem).IsChecked = true;
            }
            _playListGrabber = pl.grabber;
            // Hands the playlist grabber's own display item to the OnItemRemoved listeners.
            if (null != OnItemRemoved) OnItemRemoved(_playListGrabber.uiItem);
        }

        public void cancel()
        {
            if (null != _playListGrabber)
            {
                // Before any download has started, a playlist grabber that has not finished
                // parsing is stopped, and the previous panel is restored.
                if (!_playListGrabber.Info.isParsed) _playListGrabber.Cancel();
                if (null != SwitchToPreviousPanel) SwitchToPreviousPanel();
            }
            if (null != PlaylistCancelled) PlaylistCancelled();
            // Ticked entries are kept only once their download has started; all other entries
            // are cancelled before the panel is emptied.
            foreach (PlaylistItem item in _videosPanel.Children)
            {
                if (item.IsChecked && null == _playListGrabber) continue;
                item.Cancel();
            }
            _videosPanel.Children.Clear();
        }

        private void cancelClick(object sender, RoutedEventArgs e)
        {
            cancel();
        }

        private void downloadClick(object sender, RoutedEventArgs e)
        {
            var pl = _playListGrabber;
            // Clearing the grabber before raising LoadPlaylistStarted marks the download as
            // started. A later cancel then keeps the ticked entries and neither stops the playlist
            // grabber nor switches panels.
            _playListGrabber = null;
            var list = new List<MediaInfo>();
            foreach (PlaylistItem item in _videosPanel.Children)
            {
                if (!item.IsChecked) continue;
                list.Add(item.grabber.Info);
            }
            if (null != LoadPlaylistStarted) LoadPlaylistStarted(pl, list);

            // Unticked entries are cancelled only after the listeners have received the list of
            // ticked ones.
            foreach (PlaylistItem item in _videosPanel.Children)
            {
                if (item.IsChecked) continue;
                item.Cancel();
            }
        }
    }
}
