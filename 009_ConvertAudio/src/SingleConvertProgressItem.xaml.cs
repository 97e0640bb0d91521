/*
 * One row of the conversion list, built either from a saved ConversionFile or from a live
 * ConvertEngine that the row drives. A saved row is shown at once in its completed state. For a
 * live row, the constructor subscribes to the engine and starts parsing, and the parse handler
 * starts the conversion once the file is Parsed. UpdateProgress and progressBar_ValueChanged then
 * refresh the percent and time-left texts, and the state, iTunes and completion handlers end the
 * row with final text and a notification. Handlers switch to the UI thread before touching
 * controls.
 */
using ConvertCommon;
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using ToolboxCommon;
using ToolboxCommon.Controls;
using ToolboxCommon.Notifications;
using ToolboxCommon.Properties;

namespace ConvertAudio
{
	public partial class SingleConvertProgressItem : UserControl, INotifyPropertyChanged
	{
		private const string AUDIO_FILENAME = "AudioName";
		/// <summary>
		/// The name, status and time-left texts are string dependency properties so the XAML can
		/// bind to them. Percent, by contrast, is a plain field that reports changes through
		/// PropertyChanged.
		/// </summary>
		public static readonly DependencyProperty AudioNameProperty = DependencyProperty.Register("AudioName", typeof(string), typeof(SingleConvertProgressItem));

		private const string PERCENT_VALUE = "PercentValue";
		public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register(PERCENT_VALUE, typeof(string), typeof(SingleConvertProgressItem));

		public string FilePath { get; set; }
		/// <summary>
		/// Set for failed, corrupted, cancelled and audio-less files. An invalid row gets a red
		/// name when loaded from a saved file, and its tooltip shows the status text instead of the
		/// name.
		/// </summary>
		public bool IsInvalid { get; set; }
		public string Id { get; set; }
		public StringBuilder OutputData { get; set; }

		public event System.Action<object> OnContextMenuOpened;

		private const string TIMER_VALUE = "TimerValue";
		public static readonly DependencyProperty TimerProperty = DependencyProperty.Register(TIMER_VALUE, typeof(string), typeof(SingleConvertProgressItem));
		/// <summary>
		/// Created only in the Parsed case, when the conversion starts, and null until then.
		/// </summary>
		private EstimateTime EstTime;
		/// <summary>
		/// Engine behind a live row; rows built from a ConversionFile leave it null.
		/// </summary>
		public ConvertEngine cve;

		public SingleConvertProgressItem(ConversionFile conversionFile)
		{
			InitializeComponent();
			AudioName = conversionFile.AudioName;
			this.FilePath = conversionFile.AudioPath;
			PercentValue = conversionFile.ConvertStatus;
			this.IsInvalid = conversionFile.IsInvalid;

			// A saved row shows the file's icon and goes straight to the completed layout. Invalid
			// saved rows keep their Open and Show in Explorer menus hidden.
			thumbnail.Source = Utils.extractIcon(conversionFile.AudioPath, true);

			if (conversionFile.IsInvalid)
			{
				txtAudioName.Foreground = System.Windows.Media.Brushes.Red;
			}
			else
			{
				menuOpen.Visibility = Visibility.Visible;
				menuShowItemExplorer.Visibility = Visibility.Visible;
			}
			changeItemToCompleted();
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			DependencyProperty dp = e.Property;
			// Only IsMouseOver changes are acted on; every other change just goes to the base
			// handler.
			if (dp == IsMouseOverProperty)
			{
				onMouseOverChanged();
			}
		}

		private void onMouseOverChanged()
		{
			// Hidden, rather than Collapsed, keeps the button's space so the row does not shift on
			// hover.
			closeConversionBtn.Visibility = IsMouseOver ? Visibility.Visible : Visibility.Hidden;
		}

		private void changeItemToCompleted()
		{
			hideProgress();
			thumbnail.Visibility = Visibility.Visible;
			// Finished rows get a fixed height of 50, the same height
			// ProgressPanel.AddToCompletedConversion sets.
			Height = 50;
		}

		public SingleConvertProgressItem(ConvertEngine cve)
		{
			FileInfo fi = new FileInfo(cve.VideoFile);
			AudioName = fi.Name;
			PercentValue = ConvertCommon.Properties.Strings.initialPercentDesc;
			FilePath = cve.VideoFile;
			InitializeComponent();
			// The bar runs without a value until SetProgress reports the first real percent.
			progressBar.IsIndeterminate = true;

			{
				this.cve = cve;
				Id = cve.Id;
				thumbnail.Source = Utils.extractIcon(FilePath, true);
				// Handlers are attached before ParseVideoParams so that none raised during the
				// parse are missed.
				cve.OnParsingCompleted += Cve_OnParsingCompleted;
				cve.OnConversionProgress += UpdateProgress;
				cve.OnStateChanged += Cve_OnStateChanged;
				cve.OnVideoAddedToITunes += o => Cve_OnVideoAddedToITunes();
				cve.ParseVideoParams(FilePath);
			}
		}

		public void showNotification(string text = null, System.Exception error = null, bool iTunes = false)
		{
			// On error, the title reports failure and the text becomes the body. Otherwise, the
			// title reports completion, the text becomes a subtitle, and open and close buttons
			// are offered.
			Notification n = new Notification(Properties.Strings.toolName, "pack://application:,,,/Images/appIcon.ico");

			{
				if (error != null)
				{
					n.Title = Properties.Strings.errFailed;
					n.InformativeText = text;
				}
				else
				{

					n.Title = Properties.Strings.completeConversion;
					n.Argument = cve.DestVideoPath;
					n.ActionButtonTitle = ToolboxCommon.Properties.Strings.openWithDots;
					n.OtherButtonTitle = ConvertCommon.Properties.Strings.close;
					n.Subtitle = text;
					if (iTunes == true)
					{
						n.InformativeText = ConvertCommon.Properties.Strings.notifyTextiTunes;
						// For iTunes, both actions relaunch this tool's executable with
						// --notification-action or --notification-toast plus the output path,
						// which App.performAction reads. The quotes keep a path that contains
						// spaces as one argument.
						n.ButtonAction = new ExecuteAction($"{Path.GetFileName(Assembly.GetEntryAssembly().Location)}", $"--notification-action \"{cve.DestVideoPath}\"");
						n.ToastAction = new ExecuteAction($"{Path.GetFileName(Assembly.GetEntryAssembly().Location)}", $"--notification-toast \"{cve.DestVideoPath}\"");
					}
					else
					{
						n.InformativeText = ConvertCommon.Properties.Strings.notifyText;
						// Without iTunes, the toast opens the output's folder and the button opens
						// the file itself.
						n.ToastAction = new OpenInFolderAction(cve.DestVideoPath);
						n.ButtonAction = new OpenFileAction(cve.DestVideoPath);
					}
				}
			}
			n.show();
		}

		public void Cve_OnVideoAddedToITunes()
		{
			// FilePath is switched to the output before dispatching, so the menu actions open the
			// converted file.
			this.FilePath = cve.DestVideoPath;
			Utils.execInDispatcher(() =>
			{
				FileInfo fi = new FileInfo(cve.DestVideoPath);
				string name = fi.Name;
				AudioName = name;
				showNotification(name, null, true);
			});
		}

		private void Cve_OnParsingCompleted(ConvertEngine cve, ConvertEngine.ConversionState newState)
		{
			Dispatcher.BeginInvoke(new System.Action(() =>
			{
				// Converting is ignored here. Parsed starts the conversion, while Failed,
				// Corrupted and NoAudioFound end the row as invalid with only a status text.
				switch (newState)
				{
					case ConvertEngine.ConversionState.Analyzing:
						PercentValue = ConvertCommon.Properties.Strings.initialPercentDesc;
						break;
					case ConvertEngine.ConversionState.Converting:
						break;
					case ConvertEngine.ConversionState.Parsed:
						PercentValue = ConvertCommon.Properties.Strings.parsed;
						// The output follows the saved Location preference, keeps the container
						// the engine derives from the extension, and goes to the FolderPrefs
						// folder fetched with FolderCheckAction.Create.
						KnownFolders location = (KnownFolders)App.Prefs.Location;
						AudioOutputContainer type = cve.AudioContainerFromExt;
						string folderPath = ConvertAudioPrefs.FolderPrefs.getFolderPath(FolderCheckAction.Create);
						cve.Start(new ConvertAudioPrefParams(location, type, folderPath));
						// The time-left estimate counts from the moment the conversion is started.
						EstTime = new EstimateTime(DateTime.Now);
						TimerValue = EstTime.getTimeLeft();
						break;
					case ConvertEngine.ConversionState.Failed:
						IsInvalid = true;
						PercentValue = ConvertCommon.Properties.Strings.errNotVideo;
						changeItemToCompleted();
						break;
					case ConvertEngine.ConversionState.Corrupted:
						IsInvalid = true;
						PercentValue = ConvertCommon.Properties.Strings.errCorruptedVideo;
						changeItemToCompleted();
						break;
					case ConvertEngine.ConversionState.NoAudioFound:
						IsInvalid = true;
						PercentValue = Properties.Strings.errNoAudio;
						// Unlike the other failures, NoAudioFound also clears the time-left text.
						TimerValue = null;
						changeItemToCompleted();
						break;
				}
			}));
		}

		/// <summary>
		/// Failures set IsInvalid, which keeps Open and Show in Explorer hidden when the item moves
		/// to the past list. Here Corrupted blocks with a modal box (the window reports a Failed
		/// run), whereas the parse handler only sets text.
		/// </summary>
		private void Cve_OnStateChanged(object sender, ConvertEngine.ConversionState newState)
		{
			Utils.execInDispatcher(() =>
			{
				ConvertEngine cve = (ConvertEngine)sender;
				switch (newState)
				{
					case ConvertEngine.ConversionState.AddedToiTunes:
						PercentValue = ConvertCommon.Properties.Strings.addtoiTunes;
						changeItemToCompleted();
						break;
					case ConvertEngine.ConversionState.Converting:
						// Shows the last Percent stored by SetProgress.
						PercentValue = string.Format(Properties.Strings.conversionPercentMsg, Percent);
						break;
					case ConvertEngine.ConversionState.Corrupted:
						IsInvalid = true;
						MsgBox.showModal(string.Format(Properties.Strings.errFailConversion, cve.VideoFile), Properties.Strings.errFailConversionDesc, MsgBoxButton.OK, MsgBoxImage.Info);
						changeItemToCompleted();
						break;
					case ConvertEngine.ConversionState.NoAudioFound:
						IsInvalid = true;
						MsgBox.showModal(string.Format(Properties.Strings.errNoAudio, cve.VideoFile), Properties.Strings.toolName, MsgBoxButton.OK, MsgBoxImage.Info);
						changeItemToCompleted();
						break;
					case ConvertEngine.ConversionState.Converted:
						PercentValue = Properties.Strings.completeConversion;
						changeItemToCompleted();
						break;
					case ConvertEngine.ConversionState.Analyzing:
						PercentValue = ConvertCommon.Properties.Strings.initialPercentDesc;
						this.ToolTip = AudioName;
						break;
					case ConvertEngine.ConversionState.Cancelled:
						IsInvalid = true;
						PercentValue = ConvertCommon.Properties.Strings.errCancelled;
						changeItemToCompleted();
						break;
				}
			});
		}

		public void Cve_OnConversionCompleted(object sender)
		{
			// As in the iTunes handler, the row now points at the output file.
			FilePath = cve.DestVideoPath;
			Utils.execInDispatcher(() =>
			{
				FileInfo fi = new FileInfo(cve.DestVideoPath);
				string name = fi.Name;
				PercentValue = Properties.Strings.completeConversion;
				// Stops the estimate and clears the time-left text. The row is also marked valid,
				// so its menus show once it reaches the past list.
				EstTime?.Stop();
				TimerValue = null;
				AudioName = name;
				IsInvalid = false;
				showNotification(name);
			});
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChange(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private const string PERCENT = "Percent";
		private int percent;

		public int Percent
		{
			get
			{
				return percent;
			}

			set
			{
				this.percent = value;
				// PropertyChanged is raised on every set, even when the value is unchanged.
				NotifyPropertyChange(PERCENT);
			}
		}

		public string AudioName
		{
			get
			{
				return (string)GetValue(AudioNameProperty);
			}

			set
			{
				SetValue(AudioNameProperty, value);
			}
		}

		public string PercentValue
		{
			get
			{
				return (string)GetValue(ProgressProperty);
			}

			set
			{
				SetValue(ProgressProperty, value);
			}
		}

		public string TimerValue
		{
			get
			{
				return (string)GetValue(TimerProperty);
			}

			set
			{
				SetValue(TimerProperty, value);
			}
		}

		private void hideProgress()
		{
			progressBar.Visibility = Visibility.Collapsed;
		}

		private void UpdateProgress(ConvertEngine cve, int progressValue, long size)
		{
			Utils.execInDispatcher(() =>
			{
				// The estimate is stopped, then the progress is stored. A positive value refreshes
				// the estimate, while 0 shows the calculating text instead: for example, 0 shows
				// calculating and 25 updates the time left.
				EstTime?.Stop();
				SetProgress(progressValue);
				if (progressValue > 0)
				{
					EstTime.setEstimate(progressValue);
				}
				else
				{
					TimerValue = ConvertCommon.Properties.Strings.calculatingText;
				}
			});
		}

		private void SetProgress(int progressValue)
		{
			Percent = progressValue;
			// Leaves the indeterminate mode set by the engine constructor once a real value
			// arrives.
			progressBar.IsIndeterminate = false;

			Percent = (progressValue);
		}

		private void progressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			EstTime?.Stop();
			// Rebuilds the time-left and percent texts whenever the bar's value changes. The
			// tooltip shows the status for invalid rows and the name otherwise.
			TimerValue = EstTime.getTimeLeft();
			PercentValue = string.Format(Properties.Strings.conversionPercentMsg, Percent);
			ToolTip = IsInvalid ? PercentValue : AudioName;
		}

		public bool IsRunning()
		{
			// ProgressPanel.TotalProgress reads this to decide which rows count toward its
			// average.
			return cve.IsRunning;
		}

		public void AddOnCancelAction(RoutedEventHandler onCancel)
		{
			// The row itself is passed as CommandParameter so one shared handler can tell which
			// row was closed. Each call adds another Click handler.
			closeConversionBtn.CommandParameter = this;
			closeConversionBtn.Click += onCancel;
		}

		private void menuShowItemExplorer_Click(object sender, RoutedEventArgs e)
		{
			// Nothing happens when the file no longer exists.
			if (File.Exists(this.FilePath))
			{
				Utils.showFileInExplorer(this.FilePath);
			}
		}

		private void menuOpen_Click(object sender, RoutedEventArgs e)
		{
			if (File.Exists(this.FilePath))
			{
				new System.Diagnostics.Process
				{
					// UseShellExecute opens the file with the program associated with its type
					// rather than trying to run it.
					StartInfo = new System.Diagnostics.ProcessStartInfo(this.FilePath)
					{
						UseShellExecute = true
					}
				}.Start();
			}
		}

		private void ContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			// Passes the opened menu on to subscribers.
			OnContextMenuOpened?.Invoke(sender);
		}

		private void closeConversionBtn_ToolTipOpening(object sender, System.Windows.Controls.ToolTipEventArgs e)
		{
			// The text is chosen when the tooltip opens. While the bar is visible the button
			// cancels the conversion, and after that it removes the row from the list.
			closeConversionBtn.ToolTip = progressBar.IsVisible ? ConvertCommon.Properties.Strings.cancelConversion : ToolboxCommon.Properties.Strings.removeFromList;
		}
	}
}
