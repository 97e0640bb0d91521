/*
 * A WPF list row that shows one video download and reacts to its MediaGrabber. One constructor
 * wraps a live grabber, subscribes to its state, progress, merge, completion and failure events,
 * and then starts it. The other constructor rebuilds a row from a stored DownloadFile without
 * starting anything, and goes straight to the compact completed layout. Grabber events write the
 * dependency properties (VideoName, VideoSize, PercentValue, Percent), and
 * progressBar_ValueChanged turns Percent into status text. Completion and failure raise a
 * ToolboxCommon notification, and the context menu opens the file or shows it in Explorer once
 * TargetPath points to an existing file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DownloadVideo
{
    /// <summary>
    /// Interaction logic for SingleDownloadItem.xaml
    /// </summary>
    public partial class SingleDownloadItem : UserControl
    {
        /// <summary>
        /// Both constructors assign this, so it is never null after construction. For stored items
        /// it is a fresh grabber that is never started.
        /// </summary>
        public MediaGrabber _grabber;
        public MediaGrabber Grabber { get { return _grabber; } }

        const string VIDEO_DOMAIN = "VideoDomain";
        const string VIDEO_FILENAME = "VideoName";
        const string VIDEO_SIZE = "VideoSize";
        const string PERCENT_VALUE = "PercentValue";
        const string PERCENT = "Percent";

        /// <summary>
        /// Comes from the stored record, or from the grabber's targetPath on completion or failure.
        /// The menu handlers check File.Exists on it first, so a null or missing path makes them do
        /// nothing.
        /// </summary>
        public string TargetPath { get; set; }
        public bool IsInvalid { get; set; }
        /// <summary>
        /// Copied from grabber.id in both constructors.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Initializes a download item.
        /// </summary>
        /// <param name="grabber">The grabber used for the download.</param>
        public SingleDownloadItem(MediaGrabber grabber)
        {
            // Must run before any named element such as progressBar is touched below.
            InitializeComponent();
            _grabber = grabber;

            VideoName = DownloadVideo.Properties.Strings.newDownload;
            // Uri throws if pageURL is null or not an absolute URI, so construction fails before
            // any event is subscribed.
            VideoDomain = new Uri(grabber.pageURL).Host;
            VideoUrl = grabber.pageURL;
            ToolTip = VideoName;

            // Subscribe to grabber's events.
            grabber.StateChanged += Grabber_StateChanged;
            grabber.DownloadCompleted += Grabber_DownloadCompleted;
            grabber.DownloadFailed += Grabber_DownloadFailed;
            grabber.DownloadProgress += Grabber_DownloadProgress;
            grabber.MergeProgress += grabber_MergeProgress;
            // Stays indeterminate until the first download or merge progress report switches it
            // off.
            progressBar.IsIndeterminate = true;
            Id = grabber.id;
            grabber.Start();
        }

        /// <summary>
        /// Initializes a download item to represent an already downloaded item.
        /// </summary>
        /// <param name="dlFile">The stored information about the downloaded video.</param>
        public SingleDownloadItem(DownloadFile dlFile)
        {
            InitializeComponent();

            VideoName = dlFile.VideoName;
            // Invalid records show their stored status text instead of the name.
            ToolTip = dlFile.IsInvalid ? dlFile.DownloadStatus : dlFile.VideoName;
            VideoDomain = dlFile.VideoDomain;
            VideoUrl = dlFile.DownloadURL;
            TargetPath = dlFile.TargetPath;
            PercentValue = dlFile.DownloadStatus;
            IsInvalid = dlFile.IsInvalid;
            // This grabber uses the current App.Prefs.Quality, supplies Id, and is read by
            // progressBar_ValueChanged for its state.
            _grabber = new MediaGrabber(App.Prefs.Quality, dlFile.TargetPath);
            Id = _grabber.id;
            // A missing file marks the row invalid and paints the name red. The early return skips
            // changeItemToCompleted, so the progress bar and domain stay visible.
            if (!File.Exists(dlFile.TargetPath))
            {
                IsInvalid = true;
                txtVideoName.Foreground = Brushes.Red;
                return;
            }
            else
            {
                // Open and Show-in-Explorer become visible only when the file exists and the
                // stored record was not invalid.
                if (!IsInvalid)
                {
                    menuShowItemExplorer.Visibility = Visibility.Visible;
                    menuOpen.Visibility = Visibility.Visible;
                }
            }
            changeItemToCompleted();
        }

        /// <summary>
        /// Collapses the progress bar and domain, then shrinks the row to height 50 with the grid
        /// spanning three rows. It is used for finished items, every failure state and restored
        /// items.
        /// </summary>
        public void changeItemToCompleted()
        {
            HideProgress();
            HideDomain();
            Height = 50;
            DownloadItemGrid.Margin = new Thickness(20, 6, 11, 4);
            Grid.SetRowSpan(DownloadItemGrid, 3);
        }

        /// <summary>
        /// size is in bytes and is divided by 1024² for the mbString format; for example, 52428800
        /// becomes 50. The tooltip shows only the percent number.
        /// </summary>
        void grabber_MergeProgress(int percent, long size)
        {
            progressBar.IsIndeterminate = false;
            ToolTip = percent.ToString();
            VideoSize = string.Format(DownloadVideo.Properties.Strings.mbString, size / Math.Pow(1024, 2));
            Percent = percent;
        }

        /// <summary>
        /// The size comes from the grabber's totalBytesToReceive, not from a parameter; for
        /// example, 10485760 bytes gives 10.
        /// </summary>
        void Grabber_DownloadProgress(int percent)
        {
            progressBar.IsIndeterminate = false;
            ToolTip = (IsInvalid ? PercentValue : VideoName);
            VideoSize = string.Format(DownloadVideo.Properties.Strings.mbString, Grabber.totalBytesToReceive / Math.Pow(1024, 2));
            Percent = percent;

        }

        /// <summary>
        /// TargetPath is recorded before any branch, so it is set even when a cancel returns
        /// silently.
        /// </summary>
        void Grabber_DownloadFailed(MediaGrabber grabber, Exception error)
        {
            TargetPath = Grabber.targetPath;
            var notify = new ToolboxCommon.Notification();
            var webExcep = error as WebException;
            if (webExcep != null)
            {
                // An HTTP protocol error is reported as service unavailable. Other web statuses,
                // except a cancelled request, are reported as a network problem.
                if (webExcep.Status == WebExceptionStatus.ProtocolError)
                {
                    notify.InformativeText = DownloadVideo.Properties.Strings.errServiceUnavailable;
                }
                else if (webExcep.Status != WebExceptionStatus.RequestCanceled)
                {
                    notify.InformativeText = DownloadVideo.Properties.Strings.errNetworkProblem;
                }
                else
                {
                    // A cancelled request shows no notification.
                    return;
                }
            }
            else
            {
                // Exceptions that are not web errors show their own message.
                notify.InformativeText = error.Message;
            }
            notify.LogoImagePath = "pack://application:,,,/DownloadVideo;component/Images/appIcon.ico";
            notify.AppName = DownloadVideo.Properties.Strings.toolName;
            notify.Title = DownloadVideo.Properties.Strings.downloadFailed;
            notify.Show();
        }

        /// <summary>
        /// The menus become usable right away. The notification is shown only after the thumbnail
        /// path has been awaited, and the thumbnail is used as its logo.
        /// </summary>
        async void Grabber_DownloadCompleted(MediaGrabber grabber)
        {
            TargetPath = Grabber.targetPath;
            menuOpen.Visibility = Visibility.Visible;
            menuShowItemExplorer.Visibility = Visibility.Visible;
            ToolboxCommon.Notification notify = new ToolboxCommon.Notification();
            notify.AppName = DownloadVideo.Properties.Strings.toolName;
            notify.Title = DownloadVideo.Properties.Strings.downloadComplete;
            notify.Subtitle = Grabber.targetName;
            notify.InformativeText = DownloadVideo.Properties.Strings.notifyText;
            notify.ActionButtonTitle = ToolboxCommon.Properties.Strings.openWithDots;
            notify.OtherButtonTitle = DownloadVideo.Properties.Strings.close;

            var thumbnail = await Grabber.GetThumbnailPath();
            notify.LogoImagePath = thumbnail;
            notify.Clicked += notify_Clicked;
            notify.Show();
        }

        /// <summary>
        /// Action opens the file with its shell-associated program, and Content reveals it in
        /// Explorer. Any other click type is ignored.
        /// </summary>
        void notify_Clicked(object sender, ToolboxCommon.Notifications.ClickType clickType)
        {
            switch (clickType)
            {
                case ToolboxCommon.Notifications.ClickType.Action:
                    var process = new System.Diagnostics.Process();
                    process.StartInfo = new System.Diagnostics.ProcessStartInfo(Grabber.targetPath);
                    process.StartInfo.UseShellExecute = true;
                    process.Start();
                    break;
                case ToolboxCommon.Notifications.ClickType.Content:
                    ToolboxCommon.Utils.ShowFileInExplorer(Grabber.targetPath);
                    break;
            }
        }

        /// <summary>
        /// Failure states and the finished state collapse the row through changeItemToCompleted.
        /// The failure states and the merging state also copy their status text into the tooltip.
        /// </summary>
        private void Grabber_StateChanged(MediaGrabber.State newState)
        {
            switch (newState)
            {
                case MediaGrabber.State.StateAnalyzing:
                    PercentValue = DownloadVideo.Properties.Strings.analyzing;
                    break;
                case MediaGrabber.State.StateAnalyzingFailed:
                    PercentValue = DownloadVideo.Properties.Strings.videoNotFound;
                    ToolTip = PercentValue;
                    changeItemToCompleted();
                    break;
                case MediaGrabber.State.StateDownloading:
                    // The real target name replaces the placeholder "new download" name once
                    // downloading begins.
                    VideoName = Grabber.targetName;
                    PercentValue = DownloadVideo.Properties.Strings.pending;
                    ToolTip = VideoName;
                    break;
                case MediaGrabber.State.StateServerConnectionUnavailable:
                    PercentValue = DownloadVideo.Properties.Strings.errServiceUnavailable;
                    ToolTip = PercentValue;
                    changeItemToCompleted();
                    break;
                case MediaGrabber.State.StateConnectionFailed:
                    PercentValue = DownloadVideo.Properties.Strings.errNetworkProblem;
                    ToolTip = PercentValue;
                    changeItemToCompleted();
                    break;
                case MediaGrabber.State.StateVideoAudioMerging:
                    PercentValue = DownloadVideo.Properties.Strings.mergingAudioVideo;
                    // Indeterminate until grabber_MergeProgress reports a percentage.
                    progressBar.IsIndeterminate = true;
                    ToolTip = PercentValue;
                    break;
                case MediaGrabber.State.StateVideoAudioMergeFailed:
                    PercentValue = DownloadVideo.Properties.Strings.errVideoAudioMergeFailed;
                    ToolTip = PercentValue;
                    changeItemToCompleted();
                    break;
                case MediaGrabber.State.StateFinished:
                    PercentValue = DownloadVideo.Properties.Strings.downloadComplete;
                    changeItemToCompleted();
                    break;
            }

        }

        private void HideProgress()
        {
            this.progressBar.Visibility = Visibility.Collapsed;
        }

        private void HideDomain()
        {
            this.txtDomainName.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// A plain CLR property. The properties below are backed by dependency properties, so they
        /// can be data-bound and styled.
        /// </summary>
        public string VideoUrl { get; set; }
        public string VideoDomain { get { return (string)GetValue(VideoDomainProperty); } set { SetValue(VideoDomainProperty, value); } }
        public string VideoName { get { return (string)GetValue(VideoNameProperty); } set { SetValue(VideoNameProperty, value); } }
        public string VideoSize { get { return (string)GetValue(VideoSizeProperty); } set { SetValue(VideoSizeProperty, value); } }
        public string PercentValue { get { return (string)GetValue(ProgressProperty); } set { SetValue(ProgressProperty, value); } }
        public int Percent { get { return (int)GetValue(PercentProperty); } set { SetValue(PercentProperty, value); } }

        public static readonly DependencyProperty VideoDomainProperty = DependencyProperty.Register("VideoDomain", typeof(string), typeof(SingleDownloadItem), new UIPropertyMetadata(string.Empty));
        public static readonly DependencyProperty VideoNameProperty = DependencyProperty.Register("VideoName", typeof(string), typeof(SingleDownloadItem), new UIPropertyMetadata(string.Empty));
        public static readonly DependencyProperty VideoSizeProperty = DependencyProperty.Register("VideoSize", typeof(string), typeof(SingleDownloadItem), new UIPropertyMetadata(string.Empty));
        /// <summary>
        /// Registered under the name "PercentValue", although the field is named ProgressProperty.
        /// </summary>
        public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register("PercentValue", typeof(string), typeof(SingleDownloadItem), new UIPropertyMetadata(string.Empty));
        /// <summary>
        /// The default is 0, so Percent reads 0 before any progress report.
        /// </summary>
        public static readonly DependencyProperty PercentProperty = DependencyProperty.Register("Percent", typeof(int), typeof(SingleDownloadItem), new UIPropertyMetadata(0));



        /// <summary>
        /// Uses Percent, not e.NewValue, and picks the message template by grabber state; for
        /// example, Percent 42 while downloading is formatted with downloadingPercentMsg.
        /// </summary>
        private void progressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_grabber.state == MediaGrabber.State.StateVideoAudioMerging)
            {
                PercentValue = string.Format(DownloadVideo.Properties.Strings.mergingPercent, Percent);
            }
            else
            {
                PercentValue = string.Format(DownloadVideo.Properties.Strings.downloadingPercentMsg, Percent);
            }
        }

        private void menuOpen_Click(object sender, RoutedEventArgs e)
        {
            if (File.Exists(TargetPath))
            {
                var process = new System.Diagnostics.Process();
                process.StartInfo = new System.Diagnostics.ProcessStartInfo(TargetPath);
                process.StartInfo.UseShellExecute = true;
                process.Start();
            }
        }

        private void menuShowItemExplorer_Click(object sender, RoutedEventArgs e)
        {
            if (File.Exists(TargetPath))
            {
                ToolboxCommon.Utils.ShowFileInExplorer(TargetPath);
            }
        }

        /// <summary>
        /// Relays the context menu's Opened event to listeners, passing the menu as sender.
        /// </summary>
        public delegate void ContextMenuOpenedEventHandler(object sender);
        public event ContextMenuOpenedEventHandler OnContextMenuOpened;

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Raised only when someone has subscribed.
            if (OnContextMenuOpened != null)
            {
                OnContextMenuOpened(sender);
            }
        }

        /// <summary>
        /// Decided each time the tooltip opens: a visible progress bar means cancel, otherwise
        /// remove from list. changeItemToCompleted collapses the bar, so finished and failed rows
        /// show remove.
        /// </summary>
        private void closeDownloadBtn_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            closeDownloadBtn.ToolTip = progressBar.IsVisible ? DownloadVideo.Properties.Strings.cancelDownload : ToolboxCommon.Properties.Strings.removeFromList;
        }
    }
}
