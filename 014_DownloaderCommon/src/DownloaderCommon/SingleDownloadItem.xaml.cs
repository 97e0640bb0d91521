/*
 * Shows one download as a WPF list entry, with its thumbnail, name, status text, size text and
 * progress bar, and hands its menu items and events to the hosting list. It is built either from a
 * live MediaGrabber, which it links back to itself through uiItem, or from a stored DownloadFile
 * record. The grabber side drives it by calling stateChanged on state changes and updateItemInfo,
 * updatePlayListInfo or mergeProgress for progress; these read the grabber's counters and Info and
 * write the visible text, Percent and the indeterminate flag. downloadCompleted and downloadFailed
 * set TargetPath and pop up a toast Notification. The menu and double-click handlers open
 * TargetPath with the shell, and only when it exists on disk.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Net;
using System.Windows.Threading;
using ToolboxCommon;
using ToolboxCommon.Notifications;

namespace DownloaderCommon
{	
	/// <summary>
	/// Interaction logic for SingleDownloadItem.xaml
	/// </summary>
	public partial class SingleDownloadItem : UserControl, IDisplayItem
	{
		/// <summary>
		/// Created by startDownloadPlaylistSelection to refresh the size text every 300 ms;
		/// updatePlayListInfo stops it and sets it to null once every playlist item is analyzed.
		/// </summary>
		DispatcherTimer _updateTimer;
		/// <summary>
		/// Set only by the grabber constructor, so entries restored from a DownloadFile have no
		/// grabber, which is why several handlers check for null.
		/// </summary>
		public MediaGrabber Grabber { get; private set; }	
		/// <summary>
		/// Path opened by the menu and double-click handlers; it comes from the DownloadFile, or
		/// from the grabber's targetPath on completion or failure.
		/// </summary>
		public String TargetPath {get; private set;}
		
		/// <summary>
		/// True when the stored record is flagged invalid, or when a finished restored entry has
		/// nothing at TargetPath; the constructor then shows error text and skips progress setup.
		/// </summary>
		public bool IsInvalid {get; set;}
		
		public event Action<IDisplayItem> OnmenuRemoveAllClick;
		
		/// <summary>
		/// Picks the video or audio placeholder icon and size, and changes the Finished status text
		/// and the timer tick for playlists.
		/// </summary>
		bool isVideo {get;set;}
		
		//When button close is clicked
		public event Action<IDisplayItem> CloseDownloadClicked;
		
		public event Action<IDisplayItem> ContextMenuOpened;

		//Image - Thumbnail
		public Image Thumbnail
		{
			get{
				return thumbnail;
			}
		}
		
		public MenuItem MenuRemoveFromlist
		{
			get{
				return menuRemoveFromlist;
			}
		}

		public MenuItem MenuOpen
		{
			get{
				return menuOpen;
			}
		}

		public MenuItem MenuRemoveAll
		{
			get{
				return menuRemoveAll;
			}
		}

		//File ID
		public string ID {get; private set;}
		/// <summary>
		/// Pack URIs of the placeholder icons used when no thumbnail image is available.
		/// </summary>
		const string videoThumb = "pack://application:,,,/DownloaderCommon;component/Images/emptyVideo.ico";
		const string videoAudio = "pack://application:,,,/DownloaderCommon;component/Images/emptyAudio.ico";
		
		/// <summary>
		/// The thumbnail falls back to a placeholder icon extracted at 64 px; video thumbnails are
		/// sized 64x36 and audio ones 36x36. Setting uiItem lets the grabber reach this control.
		/// With no title yet the name shows the newDownload placeholder, which
		/// stateChanged(Downloading) later replaces with the target file name.
		/// </summary>
		public SingleDownloadItem(MediaGrabber grabber)
		{
			this.InitializeComponent();
			ID = grabber.ID;
					
			isVideo=grabber.IsVideo;
			thumbnail.Source = grabber.prepareThumbnail();
			
			if (thumbnail.Source == null)
			{
				string uri = grabber.IsVideo ? videoThumb : videoAudio;
				thumbnail.Source = Utils.extractIconFromUri(uri,64);
			}
			
			thumbnail.Width = grabber.IsVideo ? 64 : 36;
			thumbnail.Height = 36;			
			
			this.Grabber = grabber;
			this.Grabber.uiItem = this;
			
			VideoFileName = string.IsNullOrEmpty(grabber.Info.title) ? DownloaderCommon.Properties.Strings.newDownload : grabber.Info.title;
			VideoUrl = grabber.Url;
			this.ToolTip = VideoFileName;
		}
		
		/// <summary>
		/// Non-pending entries switch to the compact completed layout first. The checks then run in
		/// order: a record flagged invalid gets red text and a not-found message and stops; a
		/// finished entry with no file or directory at its target gets the error colour and a
		/// fileNotFound message and stops; otherwise the stored state is replayed and the Open and
		/// Show-in-Explorer menu items are revealed.
		/// </summary>
		public SingleDownloadItem(DownloadFile dlFile, bool isVideo, bool isPending)
		{
			this.InitializeComponent();
			
			ID = dlFile.ID;
			
			VideoFileName = dlFile.VideoName;
			this.ToolTip = dlFile.IsInvalid ? dlFile.DownloadStatus : dlFile.VideoName;
			VideoUrl = dlFile.DownloadURL;
			IsInvalid = dlFile.IsInvalid;
			TargetPath = dlFile.TargetPath;
			if(!isPending)
				this.changeItemToCompleted();
				
			progressBar.IsIndeterminate = false;
			if (dlFile.Thumbnail != null && dlFile.Thumbnail.Thumbnail != null)
			{
				thumbnail.Source = dlFile.Thumbnail.Thumbnail;
				thumbnail.Width = isVideo ? 64 : 36;
				thumbnail.Height = 36;						
			}
			else
			{
				string uri = isVideo ? videoThumb : videoAudio;
				// This fallback icon uses the thumbnail's existing Width rather than the fixed
				// 64/36 sizing used in the branch above.
				thumbnail.Source = Utils.extractIconFromUri(uri,(int)thumbnail.Width);
			}
			
			if (IsInvalid)
			{
				txtVideoName.Foreground = Brushes.Red;
				_statusText.Text = isVideo ? DownloaderCommon.Properties.Strings.videoNotFound : 
									DownloaderCommon.Properties.Strings.audioNotFound;
				return;
			}
			
			// Pending entries are skipped because their output is not expected yet; either a file
			// or a directory at the path counts as present.
			if (!isPending && !File.Exists(dlFile.TargetPath) && !Directory.Exists(dlFile.TargetPath)) {
				IsInvalid = true;
			}

			if (IsInvalid)
			{
				this.txtVideoName.Foreground = Theme.Current.BottomErrorBorder;
				this._statusText.Text = Properties.Strings.fileNotFoundError;
				return;
			}

			// The stored state is replayed only when a duration or a child count is recorded; with
			// both zero the status text keeps its XAML value.
			if (dlFile.Duration > 0 || dlFile.ChildCount > 0)
				stateChanged(dlFile.State,dlFile.FileSize, dlFile.ChildCount);

			menuShowItemExplorer.Visibility = System.Windows.Visibility.Visible;
			menuOpen.Visibility = System.Windows.Visibility.Visible;
		}
		
	    //Called to change the item's state to completed
	    public void changeItemToCompleted()
		{
	        //Make the layout more compact without progress bar
			this.Height = 69;
			// Hidden keeps the space reserved, and closeDownloadBtn_ToolTipOpening reads
			// progressBar.IsVisible to choose between the remove and cancel tooltips.
			progressBar.Visibility = Visibility.Hidden;
			_sizeText.Visibility = Visibility.Hidden;
		}

        //Merging Progress
        public void mergeProgress(int percent,long size)
		{
			// The percent is formatted into the mergingPercent text and also copied to the Percent
			// dependency property.
			progressBar.IsIndeterminate = false;
			
			_statusText.Text = string.Format(Properties.Strings.mergingPercent,percent);
			_sizeText.Text = Utils.getSizeString(size);
			Percent = percent; 
		}

        /// <summary>
        /// When a record is passed, it fills in only the grabber counters that are still zero:
        /// received bytes become the video plus audio positions and the total becomes FileSize.
        /// Nothing on screen changes until some bytes have been received.
        /// </summary>
        public void updateDownloadProgress(DownloadFile dlfile = null)
		{
			if (dlfile != null && Grabber.BytesReceived == 0)
				Grabber.BytesReceived = dlfile.CurrentVideoPosition + dlfile.CurrentAudioPosition;

			if (dlfile != null && Grabber.TotalBytes == 0)
				Grabber.TotalBytes = dlfile.FileSize;

			this.ToolTip = IsInvalid ? this._statusText.Text : VideoFileName;
			if (Grabber.BytesReceived != 0L)
			{
				progressBar.IsIndeterminate = false;

				// Items inside a playlist show only the received size. Standalone items show
				// "received of total" when TotalBytes is zero or more, and only the received size
				// when it is negative.
				if (!Grabber.Info.isItemInPlaylist)
				{
					if (Grabber.TotalBytes >= 0L)
						_sizeText.Text = string.Format(Properties.Strings.videoSize,
							Utils.getSizeString(Grabber.BytesReceived),
							Utils.getSizeString(Grabber.TotalBytes));
					else
						_sizeText.Text = Utils.getSizeString(Grabber.BytesReceived);

					// With sub-items, the percent counts finished items, so 3 of 8 gives (int)37.5
					// = 37; otherwise it is the byte ratio, so 25 MB of 100 MB gives 25.
					if (Grabber.Info.items != null && Grabber.Info.items.Count > 0)
						Percent = (int)(100.0 * Grabber.Info.finishedCount / Grabber.Info.items.Count); 
					else
						Percent = (int)(100.0 *  Grabber.BytesReceived/ Grabber.TotalBytes);

					progressBar.IsIndeterminate = false;
				}
				else
				{
					_sizeText.Text = Utils.getSizeString(Grabber.BytesReceived);
				}
			}
		}
		
        //Show a notification if the download failed.
        public void downloadFailed(MediaGrabber grabber, Exception error)
		{			
			// The target path is recorded even on failure, so the open actions can still reach any
			// partial output.
			this.TargetPath = this.Grabber.targetPath;
			
            // Only a WebException maps to fixed messages: a cancelled request shows no toast, a
            // protocol error (an HTTP error response) shows service unavailable, and any other
            // status shows network problem. Any other exception shows its own Message.
            WebException e = error as WebException;
            if (e != null)
            {         
            //when downlad is canceled.
                if (e.Status == WebExceptionStatus.RequestCanceled)
                {
                	return;
                }

                if (e.Status == WebExceptionStatus.ProtocolError)
                {
                    showNotification(Properties.Strings.errServiceUnavailable, grabber);
                }
                else
                {
					showNotification(Properties.Strings.errNetworkProblem, grabber);
				}
            }
            else
            {
            	showNotification(error.Message, grabber);
            }
        }
        
		//Called when the Grabber stream is downloaded
        public void downloadCompleted()
		{
			this.TargetPath = this.Grabber.targetPath;
			menuOpen.Visibility = System.Windows.Visibility.Visible;
			menuShowItemExplorer.Visibility = System.Windows.Visibility.Visible;
			// A null message selects the success layout in showNotification.
			showNotification(null, null);
		}

        //Popup the download complete window(toast)
        private void showNotification(string errmessage = null, MediaGrabber grabber=null)
        {
           // On success the toast shows the file name and thumbnail; its button opens the file and
           // clicking the toast opens the containing folder. On failure it uses the grabber
           // argument's thumbnail file, or caches the app icon when there is none. That branch
           // dereferences grabber, which downloadFailed supplies from its own argument.
           Notification text = new Notification(Properties.Strings.toolName, "pack://application:,,,/Images/appIcon.ico");
        	if (errmessage == null)
			{
				text.Title = Properties.Strings.downloadComplete;
				text.Subtitle = this.Grabber.targetFileName;
				text.InformativeText = Properties.Strings.notifyText;
				text.ActionButtonTitle = ToolboxCommon.Properties.Strings.openWithDots;
				text.OtherButtonTitle = Properties.Strings.close;
				text.LogoImagePath = Grabber.getThumbnailPath();
				text.ButtonAction =  new OpenFileAction(this.Grabber.targetPath);
				text.ToastAction = new OpenInFolderAction(this.Grabber.targetPath);
        	}
        	else
			{
				text.Title = Properties.Strings.downloadFailed;
				text.InformativeText = errmessage;
				text.LogoImagePath = string.IsNullOrEmpty(grabber.Info.thumbnailFile) ? text.saveIconCache("pack://application:,,,/Images/appIcon.ico") : grabber.Info.thumbnailFile;
			}
        	text.show();
        }
		
		//Update the download progress
		public void stateChanged(DownloadState newState, long totalBytes,int childCount)
        {
				
			// Each failure state writes its error to both the tooltip and the status text and
			// switches to the completed layout. Downloading and Merging return early when there is
			// no live grabber. DownloadFinished, Cancelled and unlisted states leave the display
			// unchanged, and totalBytes is read only in Finished.
			switch (newState)
			{
				case DownloadState.Analyzing:
					this._statusText.Text = Properties.Strings.analyzing;
					this.Percent = 0;
					break;
				
				case DownloadState.AnalyzingFailed:
					this.ToolTip = this._statusText.Text = isVideo ? DownloaderCommon.Properties.Strings.videoNotFound : 
									DownloaderCommon.Properties.Strings.audioNotFound;
					this.changeItemToCompleted();
					break;
					
				case DownloadState.Downloading:
					if (this.Grabber == null)
						return;

					updateItemInfo();
					// The placeholder name is replaced by the target file name without its
					// extension, so a path ending in clip.mp4 gives clip; playlists wrap it with
					// the playlistText format.
					if (VideoFileName == DownloaderCommon.Properties.Strings.newDownload)
					{
						var tmp = System.IO.Path.GetFileNameWithoutExtension(Grabber.targetPath);
						VideoFileName = Grabber.Info.isPlaylist ? string.Format(DownloaderCommon.Properties.Strings.playlistText,tmp) : tmp;
					}
					this.ToolTip = VideoFileName;
					break;
					
				case DownloadState.Converting :
					this._statusText.Text=Properties.Strings.converting;
					break;
				
				case DownloadState.Analyzed:
					updateItemThumnail();
					break;
					
				case DownloadState.ServerConnectionUnavailable:
					this.ToolTip = this._statusText.Text = DownloaderCommon.Properties.Strings.errServiceUnavailable;
					this.changeItemToCompleted();
					break;
				
				case DownloadState.ConnectionFailed:
				case DownloadState.DownloadFailed:
					this.ToolTip = this._statusText.Text = DownloaderCommon.Properties.Strings.errNetworkProblem;
					this.changeItemToCompleted();
					break;
					
				case DownloadState.DownloadDlFailed:
					this.ToolTip = this._statusText.Text = DownloaderCommon.Properties.Strings.errDlDownloaderError;
					this.changeItemToCompleted();
					break;
					
				case DownloadState.Merging:
					if (this.Grabber == null)
						return;
					// Merging always renames from targetPath, unlike Downloading, and then
					// replaces the name tooltip with the merging message.
					var tmpValue = System.IO.Path.GetFileNameWithoutExtension(Grabber.targetPath);
					VideoFileName = Grabber.Info.isPlaylist ? string.Format(DownloaderCommon.Properties.Strings.playlistText,tmpValue) : tmpValue;
					this.ToolTip = VideoFileName;
					
					updateItemThumnail();
					this.ToolTip = this._statusText.Text = DownloaderCommon.Properties.Strings.mergingAudioVideo;
					this._sizeText.Text = Utils.getSizeString(Grabber.TotalBytes);
					this.progressBar.IsIndeterminate = true;
					break;
					
				case DownloadState.MergeFailed:
					this.ToolTip = this._statusText.Text = DownloaderCommon.Properties.Strings.errVideoAudioMergeFailed;	
					this.changeItemToCompleted();
					break;
				
				case DownloadState.Finished:
					// Audio playlists report the finished track count; every other item reports
					// the totalBytes size.
					if (Grabber != null && Grabber.Info.isPlaylist && !isVideo)
						this._statusText.Text = string.Format("{0} - {1}",DownloaderCommon.Properties.Strings.downloadComplete,Pluralize.Format("totalTracks",Grabber.Info.finishedCount));
					else
						this._statusText.Text = string.Format("{0} - {1}",DownloaderCommon.Properties.Strings.downloadComplete,Utils.getSizeString(totalBytes));
					this.ToolTip = VideoFileName;
					this.changeItemToCompleted();
					break;
					
				case DownloadState.DownloadFinished:
				case DownloadState.Cancelled:
					break;
					
				default:
					break;
				
			}
        }
		
		public string VideoUrl { get; set; }
		public string VideoFileName
		{
			get { return (string)GetValue(VideoFileNameProperty); }
			set { SetValue(VideoFileNameProperty, value); }
		}
		
		/// <summary>
		/// Registered as a dependency property with an empty-string default, so WPF property
		/// notifications fire when the name changes.
		/// </summary>
		public static readonly DependencyProperty VideoFileNameProperty =  DependencyProperty.Register("VideoFileName", typeof(string), typeof(SingleDownloadItem), new UIPropertyMetadata(string.Empty));

		public int Percent
		{
			get { return (int)GetValue(PercentProperty); }
			set { SetValue(PercentProperty, value); }
		}
		
		/// <summary>
		/// Dependency property with a default of 0, set from item counts or byte ratios, which
		/// normally gives 0 to 100.
		/// </summary>
		public static readonly DependencyProperty PercentProperty =  DependencyProperty.Register("Percent", typeof(int), typeof(SingleDownloadItem), new UIPropertyMetadata(0));

		//Open the folder containing file.
		void menuOpen_Click(object sender, RoutedEventArgs e)
		{
			// Opens the target with its shell-associated program; launch errors are logged rather
			// than thrown, and a missing path does nothing.
			if (File.Exists(TargetPath) || Directory.Exists(TargetPath))
			{
				try
				{
					var proc = new Process();
	    			proc.StartInfo = new ProcessStartInfo(TargetPath);
					proc.StartInfo.UseShellExecute = true;
	    			proc.Start();
				}
				catch (Exception ex)
				{
					Logging.PTLog("Cannot launch {0}: {1}",TargetPath,ex);
				}
			}
		}	
		
		//Show the file in windows explorer
		void menuShowItemExplorerClick(object sender, RoutedEventArgs e)
		{
			if (File.Exists(TargetPath) || Directory.Exists(TargetPath))
				Utils.showFileInExplorer(TargetPath);
		}
		
		//Raise ContextMenuOpened when the context menu is opened
		void ContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			if (ContextMenuOpened != null)
				ContextMenuOpened(this);
		}
		
		/// <summary>
		/// Chosen when the tooltip opens: a hidden progress bar means the entry is finished or
		/// failed, so the button removes it; otherwise the button cancels the download.
		/// </summary>
		void closeDownloadBtn_ToolTipOpening(object sender, ToolTipEventArgs e)
		{
			closeDownloadBtn.ToolTip = !this.progressBar.IsVisible ? ToolboxCommon.Properties.Strings.removeFromList
				: DownloaderCommon.Properties.Strings.cancelDownload;
		}
		
		//Fires an event when the close(X) button is clicked
		void closeDownloadBtnClick(object sender, RoutedEventArgs e)
		{
			// The grabber is cancelled before listeners are notified; restored entries without a
			// grabber only raise the event.
			if(Grabber != null)
				Grabber.Cancel();
			if (CloseDownloadClicked != null)
				CloseDownloadClicked(this);
		}

		void mouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if(TargetPath != null)
			{
				if (File.Exists(TargetPath) || Directory.Exists(TargetPath))
				{
					try
					{
						var proc= new Process();
	    				proc.StartInfo = new ProcessStartInfo(TargetPath);
						proc.StartInfo.UseShellExecute = true;
	    				proc.Start();
					}
					catch (Exception ex)
					{
						Logging.PTLog("Cannot launch {0}: {1}",TargetPath,ex);
					}
				}
			}
		}

		void menuRemoveAllClick(object sender, RoutedEventArgs e)
		{
			if (OnmenuRemoveAllClick != null)
				OnmenuRemoveAllClick(this);
		}

		public void startDownloadPlaylistSelection()
		{
			// The tick handler reads Grabber, so this is only meaningful on grabber-built items.
			_updateTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(300) };
			_updateTimer.Tick += updatePlayListTexts;
			_updateTimer.Start();
		}

		private void updatePlayListTexts(object sender, EventArgs e)
		{
			// Shows the received size for non-playlists once bytes arrive, and always for video
			// items, even at zero.
			if ((Grabber.BytesReceived != 0L && !Grabber.Info.isPlaylist) || isVideo)
				this._sizeText.Text = Utils.getSizeString(Grabber.BytesReceived);
		}

		//Update the text on the playlist item.
		public void updatePlayListInfo()
		{
			// Once the analyzed count equals the item count, it stops the timer, refreshes
			// progress, hides the size grid's second column and, for non-playlists or video, shows
			// "received of total" when the total is known, or else the received size with an
			// indeterminate bar. Before that point it only shows the received bytes once any
			// arrive. Status text from updateStatusText is applied unless the grabber is Finished.
			if (Grabber.Info.items != null)
			{
				if (Grabber.Info.items.Count == Grabber.Info.analizedCount)
				{
					if (_updateTimer != null)
					{
						_updateTimer.Stop();
						_updateTimer = null;
					}

					this.updateDownloadProgress();
					this._sizeGrid.ColumnDefinitions[1].Width = new GridLength(0);
					if (!Grabber.Info.isPlaylist || Grabber.IsVideo)
					{
						if (Grabber.TotalBytes > 0)
						{
							this._sizeText.Text = string.Format(Properties.Strings.videoSize,
								Utils.getSizeString(Grabber.BytesReceived),
								Utils.getSizeString(Grabber.TotalBytes));
							this.progressBar.IsIndeterminate = false;
						}
						else
						{
							this._sizeText.Text = Utils.getSizeString(Grabber.BytesReceived);
							this.progressBar.IsIndeterminate = true;
						}
					}
				}
				else if (Grabber.BytesReceived > 0)
				{
					this._sizeText.Text = Utils.getSizeString(Grabber.BytesReceived);
					this.progressBar.IsIndeterminate = false;
				}
			
				string tmpStatus = this.updateStatusText();
				if(tmpStatus!=null && Grabber.State != DownloadState.Finished)
					this._statusText.Text = tmpStatus;
			}
		}

		private string updateStatusText()
		{
			if (Grabber == null)
				return null;

			var timeLeftText = Grabber.estimatedTime != null ? Helpers.getTimeLeftString(Grabber.estimatedTime.Value) : DownloaderCommon.Properties.Strings.calculatingText;
			// The bar stays indeterminate while no time estimate exists. timeLeftString differs
			// from timeLeftText by being empty then, so the playlist video text drops its ", time"
			// suffix.
			this.progressBar.IsIndeterminate = timeLeftText == DownloaderCommon.Properties.Strings.calculatingText;
			var timeLeftString = Grabber.estimatedTime != null ? Helpers.getTimeLeftString(Grabber.estimatedTime.Value) : string.Empty;

			// While a playlist is downloading or merging, this writes the count text itself and
			// returns null so callers keep it; 2 of 5 finished gives Percent 40, and the bar stays
			// indeterminate until the first item finishes. Other playlist states return the
			// calculating text only while there is no estimate, and non-playlists always return
			// the time-left or calculating text.
			if (Grabber.Info.isPlaylist)
			{
				if (Grabber.State == DownloadState.Downloading || Grabber.State == DownloadState.Merging)
				{
					if (Grabber.Info.items != null && Grabber.Info.items.Count > 0)
						if (Grabber.IsVideo)
							this._statusText.Text = string.Format(Properties.Strings.videosCountFull,
								Grabber.Info.finishedCount, Grabber.Info.items.Count,
															  timeLeftString != string.Empty ? ", " + timeLeftString : string.Empty);
						else
							this._statusText.Text = string.Format(Properties.Strings.totalTracksCnt,
								Grabber.Info.finishedCount, Grabber.Info.items.Count);

					this.progressBar.IsIndeterminate = Grabber.Info.finishedCount == 0;
					if (Grabber.Info.items != null && Grabber.Info.items.Count > 0)
						this.Percent = (int)(100.0 * Grabber.Info.finishedCount / Grabber.Info.items.Count);
					return null;
				}
			    else
			    {
					if (Grabber.estimatedTime == null)
						return timeLeftText;
					else
						return null;
			    }
			}
			return timeLeftText;
		}
		
		/// <summary>
		/// Sets the status first, then refreshes progress without a record, then overrides the size
		/// text with "received of total" except for audio playlists whose total is negative.
		/// </summary>
		public void updateItemInfo()
		{
			var tmp = this.updateStatusText();
			if(tmp != null)
				this._statusText.Text = tmp;

			this.updateDownloadProgress();

			if (Grabber.BytesReceived != 0)
			{
				if (!Grabber.Info.isPlaylist || Grabber.IsVideo || Grabber.TotalBytes >= 0)
				{
					this._sizeText.Text = string.Format(Properties.Strings.videoSize,
						Utils.getSizeString(Grabber.BytesReceived),
						Utils.getSizeString(Grabber.TotalBytes));
					this.progressBar.IsIndeterminate = false;
				}
				else
				{
					this._sizeText.Text = Utils.getSizeString(Grabber.BytesReceived);
				}
			}
		}

		/// <summary>
		/// Uses the grabber's thumbnail when one is ready, otherwise a placeholder at 64 px for
		/// video or 36 px for audio; without a grabber nothing changes.
		/// </summary>
		public void updateItemThumnail()
		{
			if(Grabber == null)
				return;
			ImageSource value = Grabber.prepareThumbnail();
			if (value != null)
			{
				thumbnail.Source = value;
				return;
			}

			thumbnail.Source = Utils.extractIconFromUri(isVideo ? videoThumb : videoAudio,isVideo ? 64 : 36);
		}
	}
}
