using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shell;
using DownloadVideo.Properties;
using ToolboxCommon;
using System.Media;

namespace DownloadVideo
{
    /// <summary>
    /// Interaction logic for ProgressPanel.xaml
    /// </summary>
    public partial class ProgressPanel : UserControl
    {

        public MediaGrabberManager downloads = new MediaGrabberManager();

        /// <summary>
        /// Sets up a ProgressPanel object to view the download progresses and past downloads
        /// </summary>
        /// <param name="load">Determines whether to load the past downloads stored in the registry</param>
        public ProgressPanel(bool load)
        {
            InitializeComponent();

            if (load == true)
            {
                pastDownloadsHeader.Visibility = Visibility.Visible;
                // Saved downloads are oldest first; each goes on top, as AddCompletedDownload does.
                foreach (DownloadFile dlFile in App.Prefs.PastDownloads)
                {
                    spPastDownloads.Children.Insert(0, new SingleDownloadItem(dlFile) { Height = 60 });
                }
            }

            // The handler is attached after InitializeComponent so the taskbar update can be
            // applied to the loaded window.
            downloads.OverallProgressChanged += new MediaGrabberManager.OverallProgressEventHandler(downloads_OverallProgressChanged);
        }

        /// <summary>
        /// Handles the changing of the progress bar that represents actual downloading progress 
        /// </summary>
        /// <param name="sender">Object that is calling the event</param>
        /// <param name="progress">Double representing the progress (0.0 to 1.0)</param>
        /// <param name="state">State</param>
        private void downloads_OverallProgressChanged(object sender, double progress, MediaGrabberManager.OverallState state)
        {
                // States with no mapping, including None, leave the taskbar in the None state.
                TaskbarItemProgressState pgState = TaskbarItemProgressState.None;

                switch (state)
                {
                    case MediaGrabberManager.OverallState.Analyzing:
                        pgState = TaskbarItemProgressState.Indeterminate;
                        break;
                    case MediaGrabberManager.OverallState.Downloading:
                    // A cancelled download shows as a normal bar rather than an error.
                    case MediaGrabberManager.OverallState.Cancelled:
                        pgState = TaskbarItemProgressState.Normal;
                        break;
                    case MediaGrabberManager.OverallState.Failed:
                        pgState = TaskbarItemProgressState.Error;
                        break;
                }

                TaskbarItemInfo info = new TaskbarItemInfo()
                {
                    ProgressState = pgState,
                    ProgressValue = progress
                };

                // MainWindow can be null during startup or shutdown, so the taskbar is only set
                // when it exists; the agent is still sent the progress either way.
                if(System.Windows.Application.Current.MainWindow != null)
                System.Windows.Window.GetWindow(System.Windows.Application.Current.MainWindow).TaskbarItemInfo = info;

            ((App)System.Windows.Application.Current).sendProgressToAgent(progress);
        }

        /// <summary>
        /// Creates a new MediaGrabber object with the specified url and quality settings
        /// </summary>
        /// <param name="url">Video URL</param>
        /// <returns>SingleDownloadItem object holding the download of the video</returns>
        public SingleDownloadItem AddDownload(string url)
        {
            CEP.log(CEP.ACTION_START, new CEPDictionary
            {
                {"VideoQuality", App.Prefs.Quality.ToString()}
            });
            try
            {
                // Constructing a Uri throws on text that is not an absolute link; this is only
                // used as a validity check and the result is discarded.
                new Uri(url);
            }
            catch
            {
                CEP.log(CEP.ACTION_STOP, additionalInfo: new CEPDictionary
                {
                    {"Status", "InvalidLink"}
                });

                string message = StringSubsitution.ReplaceParams(Strings.errInvalidLinkLong);
                MessageBox.Show(message, Strings.errInvalidLinkShort, MessageBoxButton.OK, MessageBoxImage.Information);
                return null;
            }

            // The grabber is registered with the manager before the completion handlers are
            // attached.
            MediaGrabber mg = downloads.AddGrabber(App.Prefs.Quality, url);

            // On a null grabber the user only hears a beep; no message box is shown.
            if (mg == null)
            {
                CEP.log(CEP.ACTION_STOP, additionalInfo: new CEPDictionary
                {
                    {"Status", "GrabberNotCreated"}
                });
                SystemSounds.Beep.Play();
                return null;
            }

            mg.DownloadCompleted += new MediaGrabber.DownloadCompletedEventHandler(Grabber_DownloadCompleted);
            mg.DownloadFailed += new MediaGrabber.DownloadFailedEventHandler(Grabber_DownloadFailed);
            return new SingleDownloadItem(mg);
        }

        /// <summary>
        /// Removes the specified download from the list of current downloads
        /// </summary>
        /// <param name="closeDlBtn">Button that called the action</param>
        public void CloseDownloadAction(System.Windows.Controls.Button closeDlBtn)
        {
            // The grabber is cancelled and dropped before the item leaves the panels, and
            // RemoveDownloadItem also clears it from past downloads and saved settings if it is
            // there.
            downloads.RemoveGrabber(((SingleDownloadItem)closeDlBtn.CommandParameter).Grabber);
            spDownloads.Children.Remove((SingleDownloadItem)closeDlBtn.CommandParameter);

            SingleDownloadItem sdi = (SingleDownloadItem)closeDlBtn.CommandParameter;
            RemoveDownloadItem(sdi);
        }

        /// <summary>
        /// Removes the specified download from the list of current downloads
        /// </summary>
        /// <param name="menuItem">Menu item that called the action</param>
        public void CloseDownloadAction(MenuItem menuItem)
        {
            downloads.RemoveGrabber(((SingleDownloadItem)menuItem.CommandParameter).Grabber);
            spDownloads.Children.Remove((SingleDownloadItem)menuItem.CommandParameter);

            SingleDownloadItem sdi = (SingleDownloadItem)menuItem.CommandParameter;
            RemoveDownloadItem(sdi);
        }

        /// <summary>
        /// Removes the specified download from both current and completed downloads
        /// </summary>
        /// <param name="sdi">SingleDownloadItem object holding the download to be removed</param>
        private void RemoveDownloadItem(SingleDownloadItem sdi)
        {
            if (spDownloads.Children.Contains(sdi))
            {
                spDownloads.Children.Remove((SingleDownloadItem)sdi);
            }

            if (spPastDownloads.Children.Contains(sdi))
            {
                spPastDownloads.Children.Remove((SingleDownloadItem)sdi);
                // Saved entries are matched by URL, so every stored download with the same link is
                // removed, not only this item's.
                App.Prefs.PastDownloads.RemoveAll(x => x.DownloadURL == sdi.VideoUrl);
            }
        }

        /// <summary>
        /// Removes from the current downloads list if completed successfully
        /// </summary>
        /// <param name="grabber">Grabber that finished</param>
        private void Grabber_DownloadCompleted(MediaGrabber grabber)
        {
            CEP.log(CEP.ACTION_STOP);

            // The item must be moved while the grabber still has its final state and target path.
            MoveToCompleted(grabber);
                downloads.RemoveGrabber(grabber);
        }

        /// <summary>
        /// Removes from the current downloads list if failed
        /// </summary>
        /// <param name="grabber">Grabber that failed to download</param>
        /// <param name="error">Error that occurred, if applicable</param>
        private void Grabber_DownloadFailed(MediaGrabber grabber, Exception error)
        {
                // error is dereferenced here, so the failed event must pass a non-null exception.
                CEP.log(CEP.ACTION_STOP, additionalInfo: new CEPDictionary
                {
                    {"Status", error.HResult}
                });

                MoveToCompleted(grabber, true);
                downloads.RemoveGrabber(grabber);

        }

        /// <summary>
        /// Removes a download from the grabber manager when it's canceled
        /// </summary>
        /// <param name="grabber">Grabber that failed to download</param>
        private void Grabber_DownloadCancelled(MediaGrabber grabber)
        {
                downloads.RemoveGrabber(grabber);
        }

        /// <summary>
        /// Moves the download from the current downloads list to the completed downloads list, adds marker if failed
        /// </summary>
        /// <param name="grabber">Grabber that was downloading the video</param>
        /// <param name="showError">Determines whether to show the download as failed</param>
        public void MoveToCompleted(MediaGrabber grabber, bool showError = false)
        {
            // Only items still in the current list are moved; a grabber whose item was already
            // closed is skipped.
            SingleDownloadItem sdItem = FindItemByGrabber(grabber, spDownloads.Children);

            if (sdItem != null)
            {
                // Any state other than finished marks the item invalid, so failed or cancelled
                // downloads are stored as invalid.
                sdItem.IsInvalid = grabber.state != MediaGrabber.State.StateFinished;
                RemoveFromCurrentDownloads(sdItem);
                if (showError)
                {
                    sdItem.txtVideoName.Foreground = Brushes.Red;
                }
                AddCompletedDownload(sdItem, grabber.targetPath);
            }
        }

        /// <summary>
        /// Finds a download based off passed in grabber
        /// </summary>
        /// <param name="grabber">Grabber that was downloading the video</param>
        /// <param name="collection">Current or past downloads</param>
        /// <returns>SingleDownloadItem matching the same grabber</returns>
        private SingleDownloadItem FindItemByGrabber(MediaGrabber grabber, UIElementCollection collection)
        {
            // Items are matched by Id, not by reference; every child of the collection is cast to
            // SingleDownloadItem, so the panel must hold only those.
            foreach (SingleDownloadItem eachItem in collection)
            {
                if (eachItem.Id == grabber.id)
                {
                    return eachItem;
                }
            }

            return null;
        }

        /// <summary>
        /// Adds a completed download to the past downloads panel and adds to the registry
        /// </summary>
        /// <param name="sdi">SingleDownloadItem that was completed</param>
        /// <param name="targetPath">Video path on local user computer</param>
        public void AddCompletedDownload(SingleDownloadItem sdi, string targetPath)
        {
            // The download is written to the saved settings before it is shown, and newest items
            // go to the top.
            AddDownloadFromRegistry(sdi, targetPath);
            sdi.Height = 60;
            // Inserting at 0 keeps past downloads in newest-first order.
            spPastDownloads.Children.Insert(0, sdi);

            pastDownloadsHeader.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Removes a download from the current downloads panel
        /// </summary>
        /// <param name="sdi"> SingleDownloadItem that is currently downloading</param>
        public void RemoveFromCurrentDownloads(SingleDownloadItem sdi)
        {
            // The past-downloads header becomes visible as soon as anything leaves the current
            // list.
            pastDownloadsHeader.Visibility = System.Windows.Visibility.Visible;
            spDownloads.Children.Remove(sdi);
        }

        /// <summary>
        /// Adds a download that is completed to the registry
        /// </summary>
        /// <param name="sdi">SingleDownloadItem holding the finished download</param>
        /// <param name="targetPath">Local path to video</param>
        private void AddDownloadFromRegistry(SingleDownloadItem sdi, string targetPath)
        {
            DownloadFile downloadFile = GetDownloadFile(sdi, targetPath);
            App.Prefs.PastDownloads.Add(downloadFile);
        }

        /// <summary>
        /// Removes a completed download from the Settings file
        /// </summary>
        /// <param name="sdi">SingleDownloadItem holding the finished download</param>
        private void RemoveDownloadFromRegistry(SingleDownloadItem sdi)
        {
            App.Prefs.PastDownloads.RemoveAll(x => x.DownloadURL == sdi.VideoUrl);
        }

        /// <summary>
        /// Gets the download file from the SingleDownloadItem
        /// </summary>
        /// <param name="sdi">SingleDownloadItem holding the finished download</param>
        /// <param name="targetPath">Local path to video</param>
        private DownloadFile GetDownloadFile(SingleDownloadItem sdi, string targetPath)
        {
            return new DownloadFile()
            {
                VideoName = sdi.VideoName,
                TargetPath = targetPath,
                DownloadURL = sdi.VideoUrl,
                VideoDomain = sdi.VideoDomain,
                DownloadStatus = sdi.PercentValue,
                IsInvalid = sdi.IsInvalid
            };
        }


        public void ClearAllAction(object sender, RoutedEventArgs e)
        {
            // Saved entries are removed by URL for each shown item before the panel is emptied.
            foreach (SingleDownloadItem child in spPastDownloads.Children)
            {
                App.Prefs.PastDownloads.RemoveAll(x => x.DownloadURL == child.VideoUrl);
            }

            spPastDownloads.Children.Clear();

            pastDownloadsHeader.Visibility = System.Windows.Visibility.Collapsed;
        }

        public void AddClearAllAction(RoutedEventHandler onclearAll)
        {
            // The panel is passed as the command parameter so the added handler can find which
            // panel was cleared.
            clearAllBtn.CommandParameter = this;
            clearAllBtn.Click += onclearAll;
        }


        public SingleDownloadItem DoPaste()
        {
            // Without text on the clipboard the same invalid-link message as a bad URL is shown.
            if (!Clipboard.ContainsText())
            {
                CEP.log(CEP.ACTION_STOP, additionalInfo: new CEPDictionary
                {
                    {"Status", "InvalidLink"}
                });

                string message = StringSubsitution.ReplaceParams(Strings.errInvalidLinkLong);
                MessageBox.Show(message, Strings.errInvalidLinkShort, MessageBoxButton.OK, MessageBoxImage.Information);
                return null;
            }

            // Clipboard text goes through AddDownload, which checks whether it is a valid link.
            SingleDownloadItem sdi = AddDownload((string)Clipboard.GetData(DataFormats.Text));
            return sdi;
        }
    }
}
