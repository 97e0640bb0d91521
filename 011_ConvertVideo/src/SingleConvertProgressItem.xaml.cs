/*
 * Shows one video's conversion in the progress list, either rebuilt as finished from a saved
 * ConversionFile or driven live by a ConvertEngine. For a live row the engine first parses the
 * file, and the parsing callback starts the conversion. Progress and state callbacks then update
 * the percent text, the time estimate and the progress bar on the UI thread. Every ending, success
 * or failure, goes through changeItemToCompleted, which swaps the progress bar for the thumbnail.
 * FilePath starts as the source and is switched to the output once the engine reports it done, so
 * the context menu acts on the current file.
 */
using ConvertCommon;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ToolboxCommon;
using ToolboxCommon.Notifications;
using Strings = ConvertCommon.Properties.Strings;

namespace ConvertVideo
{
	/// <summary>
	/// One row of the progress panel, as 009_ConvertAudio's: a running conversion, or a finished
	/// one rebuilt from the history.
	/// </summary>
	public partial class SingleConvertProgressItem : UserControl, INotifyPropertyChanged
	{
		public static readonly DependencyProperty VideoNameProperty = DependencyProperty.Register("VideoName", typeof(string), typeof(SingleConvertProgressItem));
		public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register("PercentValue", typeof(string), typeof(SingleConvertProgressItem));
		public static readonly DependencyProperty TimerProperty = DependencyProperty.Register("TimerValue", typeof(string), typeof(SingleConvertProgressItem));

		public string FilePath { get; set; }
		public bool IsInvalid { get; set; }
		/// <summary>
		/// Set only by the engine constructor; a row rebuilt from history leaves it null.
		/// </summary>
		public ConvertEngine cve;
		/// <summary>
		/// Created once parsing succeeds, so the null-conditional calls skip it before then.
		/// </summary>
		private EstimateTime EstTime;

		public event Action<object> OnContextMenuOpened;
		public event PropertyChangedEventHandler PropertyChanged;

		public SingleConvertProgressItem(ConversionFile conversionFile)
		{
			InitializeComponent();
			VideoName = conversionFile.VideoName;
			FilePath = conversionFile.VideoPath;
			PercentValue = conversionFile.ConvertStatus;
			IsInvalid = conversionFile.IsInvalid;
			thumbnail.Source = Utils.extractIcon(FilePath, true);
			// A failed history entry is drawn red and keeps Open and Show in Explorer hidden; only
			// a valid one shows them.
			if (IsInvalid)
			{
				txtVideoName.Foreground = System.Windows.Media.Brushes.Red;
			}
			else
			{
				menuOpen.Visibility = Visibility.Visible;
				menuShowItemExplorer.Visibility = Visibility.Visible;
			}
			changeItemToCompleted();
		}

		/// <summary>
		/// Parses the file; once parsed, the conversion starts with the saved quality, location and
		/// output folder and the engine's container.
		/// </summary>
		public SingleConvertProgressItem(ConvertEngine cve)
		{
			VideoName = new FileInfo(cve.VideoFile).Name;
			PercentValue = Strings.initialPercentDesc;
			FilePath = cve.VideoFile;
			InitializeComponent();
			progressBar.IsIndeterminate = true;
			this.cve = cve;
			thumbnail.Source = Utils.extractIcon(FilePath, true);
			// The handlers are attached before parsing starts, so an event raised during parsing
			// reaches them.
			cve.OnParsingCompleted += Cve_OnParsingCompleted;
			cve.OnConversionProgress += UpdateProgress;
			cve.OnStateChanged += Cve_OnStateChanged;
			cve.OnVideoAddedToITunes += o => Cve_OnVideoAddedToITunes();
			cve.ParseVideoParams(FilePath);
		}

		public string VideoName
		{
			get => (string)GetValue(VideoNameProperty);
			set => SetValue(VideoNameProperty, value);
		}

		public string PercentValue
		{
			get => (string)GetValue(ProgressProperty);
			set => SetValue(ProgressProperty, value);
		}

		public string TimerValue
		{
			get => (string)GetValue(TimerProperty);
			set => SetValue(TimerProperty, value);
		}

		private int percent;
		public int Percent
		{
			get => percent;
			set
			{
				percent = value;
				// Raised because Percent is a plain field, not a dependency property, so bindings
				// on it only see changes through this event.
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Percent)));
			}
		}

		public bool IsRunning()
		{
			return cve.IsRunning;
		}

		public void AddOnCancelAction(RoutedEventHandler onCancel)
		{
			// The row itself rides on the button, so one shared cancel handler can tell which row
			// was clicked.
			closeConversionBtn.CommandParameter = this;
			closeConversionBtn.Click += onCancel;
		}

		private void Cve_OnParsingCompleted(ConvertEngine cve, ConvertEngine.ConversionState newState)
		{
			// BeginInvoke queues the work on the UI thread without waiting, so the engine's thread
			// is not held up.
			Dispatcher.BeginInvoke(new Action(() =>
			{
				switch (newState)
				{
					case ConvertEngine.ConversionState.Parsed:
						PercentValue = Strings.parsed;
						// The estimate's clock starts right after Start, and the first time-left
						// text is shown at once.
						cve.Start(new ConvertVideoPrefParams(App.Prefs.Quality, App.Prefs.Location, cve.VideoContainerFromExt, ConvertVideoPrefs.FolderPrefs.getFolderPath()));
						EstTime = new EstimateTime(DateTime.Now);
						TimerValue = EstTime.getTimeLeft();
						break;
					case ConvertEngine.ConversionState.Failed:
						IsInvalid = true;
						PercentValue = Strings.errNotVideo;
						changeItemToCompleted();
						break;
					case ConvertEngine.ConversionState.Corrupted:
						IsInvalid = true;
						PercentValue = string.Format(Strings.errCorruptedVideo, cve.VideoFile);
						changeItemToCompleted();
						break;
				}
			}));
		}

		private void Cve_OnStateChanged(object sender, ConvertEngine.ConversionState newState)
		{
			Utils.execInDispatcher(() =>
			{
				switch (newState)
				{
					case ConvertEngine.ConversionState.Converting:
						// Converting shows the last percent received, e.g. 0 until UpdateProgress
						// first runs.
						PercentValue = string.Format(Strings.conversionPercentMsg, Percent);
						break;
					case ConvertEngine.ConversionState.Converted:
						PercentValue = Strings.completeConversion;
						changeItemToCompleted();
						break;
					case ConvertEngine.ConversionState.AddedToiTunes:
						PercentValue = Strings.addtoiTunes;
						break;
					case ConvertEngine.ConversionState.Failed:
						IsInvalid = true;
						PercentValue = Strings.errFailed;
						TimerValue = null;
						changeItemToCompleted();
						break;
					case ConvertEngine.ConversionState.Cancelled:
						IsInvalid = true;
						PercentValue = Strings.errCancelled;
						changeItemToCompleted();
						break;
				}
			});
		}

		private void UpdateProgress(ConvertEngine cve, int progressValue, long size)
		{
			Utils.execInDispatcher(() =>
			{
				EstTime?.Stop();
				Percent = progressValue;
				progressBar.IsIndeterminate = false;
				// Zero means no measured progress yet, so the row says it is calculating instead
				// of giving an estimate; e.g. 40 updates the estimate from 40 percent.
				if (progressValue > 0)
				{
					EstTime?.setEstimate(progressValue);
				}
				else
				{
					TimerValue = Strings.calculatingText;
				}
			});
		}

		private void progressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// Runs on every bar value change and refreshes the time left and the percent text; the
			// tooltip shows the error text for an invalid row and the file name otherwise.
			TimerValue = EstTime?.getTimeLeft();
			PercentValue = string.Format(Strings.conversionPercentMsg, Percent);
			ToolTip = IsInvalid ? PercentValue : VideoName;
		}

		/// <summary>
		/// FilePath becomes the output, so Open and Show in Explorer act on the converted file.
		/// </summary>
		public void Cve_OnConversionCompleted(object sender)
		{
			// FilePath is set before the dispatch, so the menu handlers see the output path even
			// before the UI update runs.
			FilePath = cve.DestVideoPath;
			Utils.execInDispatcher(() =>
			{
				EstTime?.Stop();
				TimerValue = null;
				PercentValue = Strings.completeConversion;
				VideoName = new FileInfo(cve.DestVideoPath).Name;
				IsInvalid = false;
				showNotification(VideoName);
			});
		}

		public void Cve_OnVideoAddedToITunes()
		{
			FilePath = cve.DestVideoPath;
			Utils.execInDispatcher(() =>
			{
				VideoName = new FileInfo(cve.DestVideoPath).Name;
				showNotification(VideoName, true);
			});
		}

		/// <summary>
		/// The toast opens the folder and the button the file; once the file is in iTunes, the
		/// text says so.
		/// </summary>
		private void showNotification(string text, bool iTunes = false)
		{
			var n = new Notification(Properties.Strings.toolName, "pack://application:,,,/Images/appIcon.ico")
			{
				Title = Strings.completeConversion,
				Subtitle = text,
				Argument = cve.DestVideoPath,
				InformativeText = iTunes ? Strings.notifyTextiTunes : Strings.notifyText,
				ActionButtonTitle = ToolboxCommon.Properties.Strings.openWithDots,
				OtherButtonTitle = Strings.close,
				ToastAction = new OpenInFolderAction(cve.DestVideoPath),
				ButtonAction = new OpenFileAction(cve.DestVideoPath)
			};
			n.show();
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (e.Property == IsMouseOverProperty)
			{
				// Hidden rather than Collapsed, so the row's layout does not shift as the mouse
				// comes and goes.
				closeConversionBtn.Visibility = IsMouseOver ? Visibility.Visible : Visibility.Hidden;
			}
		}

		private void changeItemToCompleted()
		{
			progressBar.Visibility = Visibility.Collapsed;
			thumbnail.Visibility = Visibility.Visible;
			// A completed row takes a fixed height of 50 once the bar is collapsed.
			Height = 50;
		}

		private void menuShowItemExplorer_Click(object sender, RoutedEventArgs e)
		{
			// Nothing happens when the file no longer exists on disk.
			if (File.Exists(FilePath))
			{
				Utils.showFileInExplorer(FilePath);
			}
		}

		private void menuOpen_Click(object sender, RoutedEventArgs e)
		{
			if (File.Exists(FilePath))
			{
				// UseShellExecute opens the file with the program Windows associates with its
				// type.
				new System.Diagnostics.Process { StartInfo = new System.Diagnostics.ProcessStartInfo(FilePath) { UseShellExecute = true } }.Start();
			}
		}

		private void ContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			OnContextMenuOpened?.Invoke(sender);
		}

		private void closeConversionBtn_ToolTipOpening(object sender, ToolTipEventArgs e)
		{
			// The progress bar is visible only until changeItemToCompleted, so the same button
			// reads as cancel while converting and as remove afterwards.
			closeConversionBtn.ToolTip = progressBar.IsVisible ? Strings.cancelConversion : ToolboxCommon.Properties.Strings.removeFromList;
		}
	}
}
