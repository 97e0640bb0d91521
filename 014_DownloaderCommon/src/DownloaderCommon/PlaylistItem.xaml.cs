/*
 * Shows one playlist entry as a checkbox, thumbnail, title and status line. The create method
 * links a grabber and this control in both directions and sets the grabber's video and subtitle
 * flags. Until analysis ends, a 500 ms timer animates the status text with zero to three dots.
 * When stateChanged receives Analyzed, it stops the timer and fills in the thumbnail, duration,
 * size and title. When it receives AnalyzingFailed, it shows an unavailable message in red,
 * disables and unchecks the box, and raises ItemCheckedChanged with false.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;

using Ext = ToolboxCommon.Utils;

namespace DownloaderCommon
{
	using PTLogExt = ToolboxCommon.Logging;

	public partial class PlaylistItem : UserControl, IDisplayItem
	{
		public static readonly DependencyProperty TitleTextProperty
			= DependencyProperty.Register("TitleText", typeof(string), typeof(PlaylistItem), new UIPropertyMetadata(string.Empty));

		public bool IsInvalid { get; set; }

		public event Action<PlaylistItem, bool>
			CheckedChanged, ItemCheckedChanged;

		public MediaGrabber grabber { get; private set; }
		public string TitleText
		{
			get { return (string)GetValue(TitleTextProperty); }
			set { SetValue(TitleTextProperty, value); }
		}

		/// <summary>
		/// The grabber's flags are set before the control is returned, and the grabber receives
		/// this control as its uiItem.
		/// </summary>
		public static PlaylistItem create(bool isVideo, bool downloadSubtitles, MediaGrabber grabber)
		{
			var res = new PlaylistItem(isVideo);
			grabber.DownloadSubtitles = downloadSubtitles;
			grabber.IsVideo = isVideo;
			res.grabber = grabber;
			grabber.uiItem = res;
			return res;
		}

		DispatcherTimer _timer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(500), };

		public PlaylistItem(bool isVideo)
		{
			InitializeComponent();

			TitleText = isVideo ? Properties.Strings.processingVideo : Properties.Strings.processingAudio;

			_timer.Tick += timerTick;
			_timer.Start();

			var imageUri = isVideo ? "pack://application:,,,/DownloaderCommon;component/Images/emptyVideo.ico" : "pack://application:,,,/DownloaderCommon;component/Images/emptyAudio.ico";
			_thumb.Source = Ext.extractIconFromUri(imageUri, (int)MediaGrabber.preferedThumbWidth);
			// Video thumbnails are shown 64 wide and audio ones 36 wide, regardless of the width
			// the icon was extracted at.
			_thumb.Width = isVideo ? 64 : 36;
		}


		public void Cancel()
		{
			_timer?.Stop();
		}

		int _dotCount = 0;
		void timerTick(object sender, EventArgs e)
		{
			string msg = grabber.State == DownloadState.Analyzing ? Properties.Strings.waitingText : Properties.Strings.processingText;
			for (int q = 0; q < _dotCount; q++)
			{
				msg += ".";
			}
			// The dot count cycles 0, 1, 2, 3, 0, so the text gains one more dot per tick and the
			// cycle repeats every two seconds.
			_dotCount = (_dotCount + 1) % 4;
			_stateText.Text = msg;
		}

		void checkCheckedChanged(object sender, RoutedEventArgs e)
		{
			if (CheckedChanged != null) CheckedChanged(this, _check.IsChecked.GetValueOrDefault());
		}

		public void mergeProgress(int percent, long size) { }
		public void updateDownloadProgress() { }
		public void downloadFailed(MediaGrabber grabber, Exception error) { }
		public void downloadCompleted() { }

		public void stateChanged(DownloadState newState, long totalBytes, int childCount)
		{
			switch (newState)
			{
				case DownloadState.Analyzed:
					
					_timer.Stop();
					
					_thumb.Source = grabber.prepareThumbnail();

					var size = Ext.getSizeString(grabber.Info.fullSize);
					var duration = Helpers.getVideoDurationString(grabber.Info.duration);

					// An empty size string leaves only the duration, so no dangling separator
					// appears.
					if (!string.IsNullOrEmpty(size))
					{
						_stateText.Text = $"{duration} - {size}";
					}
					else
					{
						_stateText.Text = duration;
					}
					_title.Text = grabber.Info.title;
					updateDownloadProgress();
					break;

				case DownloadState.AnalyzingFailed:
					_timer.Stop();
					_title.Text = grabber.IsVideo ? Properties.Strings.videoUnavailable : Properties.Strings.audioUnavailable;
					_stateText.Text = grabber.IsVideo ? Properties.Strings.theVideoUnavailable : Properties.Strings.theAudioUnavailable;
					_stateText.Foreground = Brushes.Red;
					// IsInvalid stays set afterward, since nothing in this control clears it.
					IsInvalid = true;
					_check.IsEnabled = false;
					_check.IsChecked = false;
					if (ItemCheckedChanged != null) ItemCheckedChanged(this, false);
					break;
			}
		}

		public void startDownloadPlaylistSelection()
		{
		}

		public void updateItemThumnail()
		{
		}

		public void updatePlayListInfo()
		{
		}

		public void updateItemInfo()
		{
		}

		public bool IsChecked
		{
			get { return _check.IsChecked.GetValueOrDefault(); }
			set { _check.IsChecked = value; }
		}
	}
}
