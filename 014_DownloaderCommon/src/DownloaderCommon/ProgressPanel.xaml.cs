/*
 * Manages a panel that shows active and past downloads. A URL is checked, turned into a grabber
 * through GrabbersManager, and wrapped in a SingleDownloadItem row that is returned to the caller.
 * The completion, failure and incomplete-download handlers then do one of three things: keep the
 * row showing Pending, move it to the top of the past-downloads stack, or record it as a partial
 * entry in the pending scheduler. The contents of spDownloads and spPastDownloads decide whether
 * pastDownloadsHeader is visible and whether the panel signals a switch to the drop view.
 */
using MediaParser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ToolboxCommon;
using ToolboxCommon.Controls;
using DownloaderCommon.Properties;
using System.IO;

namespace DownloaderCommon
{
    public partial class ProgressPanel : UserControl
    {
        #region Properties
        public StackPanel SpDownloads
        {
            get { return spDownloads; }
            set { spDownloads = value; }
        }

        public StackPanel SpPastDownloads
        {
            get { return spPastDownloads; }
            set { spPastDownloads = value; }
        }
        #endregion

        #region Events
        public event Action<IDisplayItem> RemoveItemFromProgress;

        public event Action<MediaGrabber> DownloadFinished;

        public event Action<DownloadFile> AddDownloadToRegistry;

        public event Action DownloadsCleared;

        public event Action PlaylistCancelled;
        #endregion

        public event Action OnPanelSwitchedToDrop;



        #region Methods
        /// <summary>
        /// When load is true, the past-downloads header is shown at once rather than waiting for
        /// the first completed row.
        /// </summary>
        public ProgressPanel(bool load)
        {
            InitializeComponent();
            if (load)
            {
                pastDownloadsHeader.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Add a new download to list
        /// </summary>
        /// <param name="url"></param>
        /// <param name="quality"></param>
        public SingleDownloadItem addDownload(GrabbersManager grabbers, string url, VideoQuality quality, FormatOutput soundFormat = FormatOutput.Original)
        {
            CEP.log(CEP.ACTION_START, new CEPDictionary { { "VideoQuality", quality.ToString() } });
            // Building a Uri is used only as a validity check. Any exception, for example from a
            // null or relative string, ends the call with an error dialog and a null result.
            try
            {
                new Uri(url);
            }
            catch
            {
                CEP.log(CEP.ACTION_STOP, null, new CEPDictionary { { "Status", "InvalidLink" } });
                MsgBox.showModal(StringSubsitution.ReplaceParams(Strings.errInvalidLinkLong), Strings.errInvalidLinkShort, MsgBoxButton.OK, MsgBoxImage.Error);
                return null;
            }

            MediaInfo info = new MediaInfo { url = url };
            var mediaGrabber = grabbers.addGrabber(info, grabbers.DownloadSubtitles, soundFormat);
            // A null grabber means the manager did not create one. The user only hears a beep, and
            // the caller gets null.
            if (mediaGrabber == null)
            {
                CEP.log(CEP.ACTION_STOP, null, new CEPDictionary { { "Status", "GrabberNotCreated" } });
                System.Media.SystemSounds.Beep.Play();
                return null;
            }
            // The info gets the grabber's ID so that Grabber_OnInCompleteDownload can match it
            // against row IDs.
            info.ID = mediaGrabber.ID;
            mediaGrabber.OnInCompleteDownload += Grabber_OnInCompleteDownload;
            return new SingleDownloadItem(mediaGrabber);
        }
        /// <summary>
        /// Runs on the dispatcher because it walks spDownloads. It finds the row owned by the info
        /// itself or, for a playlist entry, by its parent, and records the download as a partial
        /// DownloadFile in the scheduler's pending list. The loop stops after the first matching
        /// row.
        /// </summary>
        public void Grabber_OnInCompleteDownload(MediaInfo info)
        {
            Utils.execInDispatcher(() =>
              {
                  foreach (var child in spDownloads.Children)
                  {
                      var current = child as SingleDownloadItem;
                      if ((info.parent != null && current.ID == info.parent.ID) || (current.ID == info.ID))
                      {
                          info.grabber.State = DownloadState.Pending;
                          var tmp = PendingDLScheduler.instance.PendingDownloads.FirstOrDefault(x => x.ID == info.ID);

                          // An existing entry with the same ID is reused. Its stored positions
                          // therefore accumulate across interruptions: a stored video position of
                          // 1000 plus an info.currentPosition of 500 gives 1500.
                          DownloadFile pendingEntity = tmp ?? Helpers.getDownloadFile(current, info.targetPath);
                          pendingEntity.ID = info.grabber.ID;
                          pendingEntity.ParentID = info.parent == null ? null : info.parent.grabber.ID;

                          pendingEntity.IsPartial = true;
                          pendingEntity.CurrentAudioPosition += info.audioCurrentPosition;
                          pendingEntity.CurrentVideoPosition += info.currentPosition;
                          pendingEntity.PlaylistUrl = info.parent != null ? info.parent.url : null;

                          // The stored paths are the partial files, not the final targetPath,
                          // together with the grabber's URL and total size.
                          pendingEntity.TargetPath = info.partialFile;
                          pendingEntity.AudioPath = info.audioPartialFile;
                          pendingEntity.DownloadURL = info.grabber.Url;
                          pendingEntity.FileSize = info.grabber.TotalBytes;
                          pendingEntity.IsInvalid = false;

                          // State was set to Pending just above, so the stored state here always
                          // comes out as Pending.
                          pendingEntity.State = (DownloadState)(info.grabber.State == DownloadState.Analyzing ? info.grabber.State : DownloadState.Pending);
                          // A standalone download keeps the row's file name. A playlist child uses
                          // its own grabber's target name, because the matched row belongs to the
                          // parent.
                          pendingEntity.VideoName = pendingEntity.ParentID == null ? current.VideoFileName : info.grabber.targetFileName;

                          // Removing and re-adding replaces any earlier entry with this updated
                          // one.
                          PendingDLScheduler.instance.PendingDownloads.Remove(tmp);
                          PendingDLScheduler.instance.PendingDownloads.Add(pendingEntity);

                          break;
                      }
                  }
              });
        }

        /// <summary>
        /// Stops a download and remove from list
        /// </summary>
        /// <param name="sdi">Download row</param>
        public void сloseDownloadAction(GrabbersManager grabbers, SingleDownloadItem sdi)
        {
            // A row without a grabber is simply removed from the panel.
            if (sdi.Grabber != null)
            {
                grabbers.removeGrabber(sdi.Grabber);
            }
            removeDownloadItem(sdi);
        }

        public void removeDownloadItem(SingleDownloadItem sdi)
        {
            // Only removing a row from the past stack raises RemoveItemFromProgress, so
            // subscribers hear about dropped completed rows, not active ones.
            if (spDownloads.Children.Contains(sdi))
            {
                spDownloads.Children.Remove(sdi);
            }
            if (spPastDownloads.Children.Contains(sdi))
            {
                spPastDownloads.Children.Remove(sdi);

                if (RemoveItemFromProgress != null) RemoveItemFromProgress(sdi);
            }
        }

        /// <summary>
        /// Downloading task finished successfully
        /// </summary>
        /// <param name="grabber"></param>
        public void downloadCompleted(MediaGrabber grabber)
        {
            CEP.log(CEP.ACTION_STOP);
            // A grabber that ends in Pending was interrupted, so its row stays in the active list
            // and shows Pending. Any other state moves the row to the past list. DownloadFinished
            // is raised in both cases.
            if (grabber.State == DownloadState.Pending)
            {
                setAsPending(grabber);
            }
            else
            {
                moveToCompleted(grabber);
            }

            if (DownloadFinished != null) DownloadFinished(grabber);
        }

        public void downloadFailed(MediaGrabber grabber, Exception error)
        {
            // Without an exception the status is logged as a network problem; otherwise the
            // exception's HResult is logged.
            if (error == null)
            {
                CEP.log(CEP.ACTION_STOP, null, new CEPDictionary { { "Status", Strings.errNetworkProblem } });
            }
            else
            {
                CEP.log(CEP.ACTION_STOP, null, new CEPDictionary { { "Status", error.HResult } });
            }

            if (grabber.State == DownloadState.Pending)
            {
                setAsPending(grabber);
            }
            else
            {
                moveToCompleted(grabber, true);
            }

            if (DownloadFinished != null) DownloadFinished(grabber);

        }

        /// <summary>
        /// A cancellation only notifies subscribers. The row is not moved or restyled here.
        /// </summary>
        internal void downloadCancelled(MediaGrabber grabber)
        {
            if (DownloadFinished != null) DownloadFinished(grabber);
        }

        internal void setAsPending(MediaGrabber grabber)
        {
            var row = grabber.uiItem as SingleDownloadItem;
            if (row != null)
            {
                // The row is given the grabber's total bytes and a count of 0.
                row.stateChanged(DownloadState.Pending, grabber.TotalBytes, 0);
            }
        }

        internal void moveToCompleted(MediaGrabber grabber, bool showError = false)
        {
            // Guards callers other than downloadCompleted and downloadFailed, so a Pending grabber
            // never reaches the past list.
            if (grabber.State == DownloadState.Pending)
            {
                return;
            }
            var row = grabber.uiItem as SingleDownloadItem;
            if (row != null)
            {
                // Any final state other than Finished marks the row invalid, and an invalid row
                // gets a red name.
                row.IsInvalid = grabber.State != DownloadState.Finished;
                showError = row.IsInvalid;
                removeFromCurrentDownloads(row);
                if (showError)
                {
                    row.txtVideoName.Foreground = Brushes.Red;
                }

                // A playlist passes its item count to the row; a single video passes 0.
                row.stateChanged(grabber.State, grabber.TotalBytes, grabber.Info.isPlaylist ? grabber.Info.items.Count : 0);
                addCompletedDownload(row, grabber.targetPath);
            }
        }

        /// <summary>
        /// Adds a completed video to the list
        /// </summary>
        /// <param name="sdi">Download row to be added</param>
        /// <param name="targetPath"></param>
        public void addCompletedDownload(SingleDownloadItem sdi, string targetPath)
        {
            // Adding the same row twice is ignored, so this path raises AddDownloadToRegistry at
            // most once per row.
            if (spPastDownloads.Children.Contains(sdi)) return;

            sdi.Height = 60;
            sdi.ToolTip = targetPath;
            sdi.VideoFileName = Path.GetFileName(targetPath);
            addDownloadToRegistry(sdi, targetPath);
            // Inserting at index 0 keeps the newest completed download at the top.
            spPastDownloads.Children.Insert(0, sdi);
            pastDownloadsHeader.Visibility = Visibility.Visible;
            sdi.MenuRemoveFromlist.Header = ToolboxCommon.Properties.Strings.removeFromList;
        }

        public void removeFromCurrentDownloads(SingleDownloadItem sdi)
        {
            pastDownloadsHeader.Visibility = Visibility.Visible;
            spDownloads.Children.Remove(sdi);
        }

        /// <summary>
        /// Builds the registry record from the row and its final path, then hands it to
        /// AddDownloadToRegistry subscribers.
        /// </summary>
        private void addDownloadToRegistry(SingleDownloadItem sdi, string targetPath)
        {
            DownloadFile downloadFile = Helpers.getDownloadFile(sdi, targetPath);

            if (AddDownloadToRegistry != null) AddDownloadToRegistry(downloadFile);
        }

        /// <summary>
        /// Clears the list of past downloads
        /// </summary>

        public void clearAll()
        {
            // DownloadsCleared fires while spPastDownloads still holds its rows. Only past rows
            // are cleared; active downloads stay.
            if (DownloadsCleared != null)
            {
                DownloadsCleared();
            }

            spPastDownloads.Children.Clear();
              pastDownloadsHeader.Visibility = Visibility.Collapsed;
        }

        public void addClearAllAction(RoutedEventHandler onclearAll)
        {
            // The panel is stored as the button's CommandParameter, so the attached handler can
            // reach this panel from the clicked button.
            clearAllBtn.CommandParameter = this;
            clearAllBtn.Click += onclearAll;
        }

        public SingleDownloadItem doPaste(GrabbersManager grabbers, bool onPlaylist, bool isVideo, string defaultPath, VideoQuality quality, ConvertOptions convertOpt, FormatOutput audioOption = FormatOutput.Original)
        {
            // Returns null without any message while a playlist is in progress or when no default
            // folder is set.
            if (onPlaylist || defaultPath == null) return null;
            try
            {
                if (!System.Windows.Clipboard.ContainsText())
                {
                    CEP.log(CEP.ACTION_STOP, null, new CEPDictionary { { "Status", "InvalidLink" } });
                    MsgBox.showModal(StringSubsitution.ReplaceParams(Strings.errInvalidLinkLong), Strings.errInvalidLinkShort, MsgBoxButton.OK, MsgBoxImage.Error);
                    return null;
                }
                // Any playlist handling is cancelled before the pasted link is added.
                if (PlaylistCancelled != null) PlaylistCancelled();
                var newItem = addDownload(grabbers, (string)System.Windows.Clipboard.GetData(DataFormats.Text), quality, audioOption);
                if (newItem != null)
                {
                    // A pasted link starts downloading at once into defaultPath with the given
                    // options.
                    newItem.Grabber.start(defaultPath, quality, convertOpt, audioOption, false);
                }
                return newItem;
            }
            catch (Exception ex)
            {
                Logging.PTLog("Can't get data from clipboard: {0}", ex);
                MsgBox.showModal(StringSubsitution.ReplaceParams(Strings.errInvalidLinkLong), Strings.errInvalidLinkShort, MsgBoxButton.OK, MsgBoxImage.Error);
            }

            return null;
        }
        #endregion

        /// <summary>
        /// After the row is closed, the header collapses once no past rows remain. If the active
        /// list is also empty, OnPanelSwitchedToDrop is raised.
        /// </summary>
        public void removeDownloadItemFromStack(GrabbersManager grabbers, SingleDownloadItem sdi)
        {
            сloseDownloadAction(grabbers, sdi);
            if (spPastDownloads.Children.Count == 0)
            {
                pastDownloadsHeader.Visibility = Visibility.Collapsed;
                if (spDownloads.Children.Count == 0)
                {
                    OnPanelSwitchedToDrop();
                }
            }
        }

        /// <summary>
        /// Click handler that clears the past-downloads list through clearAll.
        /// </summary>
        void clearAllClick(object sender, System.Windows.RoutedEventArgs e)
        {
            clearAll();
        }
    }
}
