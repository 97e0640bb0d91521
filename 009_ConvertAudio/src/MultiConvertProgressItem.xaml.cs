/*
 * A list row for one batch of audio conversions, shown live or restored from history. The
 * constructor that takes engines creates a dated output folder, wraps the engines in a
 * MultiConversionsInfo, subscribes to their events and starts parsing each file. When parsing
 * completes the conversion starts; progress and state events refresh the text properties, and each
 * completion marks its engine ready. Once every non-failed engine is ready, the outputs are moved
 * into the folder, the row switches to its completed look, OnCompletion is raised and a
 * notification is shown. The ConversionFile constructor only rebuilds a finished row, and most
 * handlers move their work onto the UI thread.
 */
using ConvertCommon;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ToolboxCommon;
using ToolboxCommon.Controls;
using ToolboxCommon.Notifications;
using Strings = ConvertCommon.Properties.Strings;

namespace ConvertAudio
{
    /// <summary>
    /// Interaction logic for MultiConvertProgressItem.xaml
    /// </summary>
    public partial class MultiConvertProgressItem : UserControl, INotifyPropertyChanged
    {
        #region Events
        /// <summary>
        /// Raised when the batch has finished, or when every conversion has failed and IsInvalid is
        /// set; it is called with the null-forgiving operator, so a handler must be attached by
        /// then.
        /// </summary>
        public event Action<MultiConvertProgressItem>? OnCompletion;
        /// <summary>
        /// Passes the menu that was opened on to the listener.
        /// </summary>
        public event Action<object>? OnContextMenuOpened;
        #endregion

        #region Properties
        public MultiConversionsInfo MultiConversionsInfo { get; set; }

        /// <summary>
        /// For a live batch this is the dated folder created in the constructor; for a restored row
        /// it is the stored AudioPath.
        /// </summary>
        public string FolderPath;
        public string Id { get; set; }
        /// <summary>
        /// Set when every conversion in the batch failed, or copied from the stored entry.
        /// </summary>
        public bool IsInvalid { get; set; } = false;
        #endregion



        #region Dependency Properties
        /// <summary>
        /// Shows the count of files while converting; once finished it shows the output folder's
        /// name.
        /// </summary>
        public static readonly DependencyProperty TotalFilesTitleProperty =
            DependencyProperty.Register("TotalFilesTitle", typeof(string), typeof(MultiConvertProgressItem));
        public string? TotalFilesTitle
        {
            get => (string)GetValue(TotalFilesTitleProperty);
            set => SetValue(TotalFilesTitleProperty, value);
        }

        public static readonly DependencyProperty TimerProperty =
            DependencyProperty.Register("TimerValue", typeof(string), typeof(MultiConvertProgressItem));
        public string TimerValue
        {
            get => (string)GetValue(TimerProperty);
            set => SetValue(TimerProperty, value);
        }

        /// <summary>
        /// Shows current and total size with the time left, or the calculating or completed text.
        /// </summary>
        public static readonly DependencyProperty SizeProgressProperty =
            DependencyProperty.Register("SizeProgress", typeof(string), typeof(MultiConvertProgressItem));

        public string SizeProgress
        {
            get => (string)GetValue(SizeProgressProperty);
            set => SetValue(SizeProgressProperty, value);
        }

        /// <summary>
        /// Shows ready/total counts while converting; on completion it takes over the previous
        /// title text.
        /// </summary>
        public static readonly DependencyProperty TotalFileProgressProperty =
            DependencyProperty.Register("TotalFileProgress", typeof(string), typeof(MultiConvertProgressItem));
        public string? TotalFileProgress
        {
            get => (string)GetValue(TotalFileProgressProperty);
            set => SetValue(TotalFileProgressProperty, value);
        }

        #endregion 

        #region INotify
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Only Percent raises this; the other display values are dependency properties and notify
        /// on their own.
        /// </summary>
        protected void NotifyPropertyChange(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        int percent;
        #endregion

        public int Percent
        {
            get => percent;
            set { percent = value; NotifyPropertyChange("Percent"); }
        }

        /// <summary>
        /// Replaced with a fresh start time whenever a file finishes parsing, so the time left is
        /// measured from the latest start.
        /// </summary>
        EstimateTime EstimateTime = new(DateTime.Now);

        /// <summary>
        /// Reads conversions[0], so the list must hold at least one engine.
        /// </summary>
        public MultiConvertProgressItem(List<ConvertEngine> conversions)
        {
            InitializeComponent();
            Id = Guid.NewGuid().ToString();
            SizeProgress = Strings.calculatingText;
            MultiConversionsInfo = new(Id, conversions);
            TotalFilesTitle = string.Format(Properties.Strings.totalFilesTitle, MultiConversionsInfo.Conversions);

            string audioOutputPath = Path.GetDirectoryName(conversions[0].VideoFile)!;
            // With Original (or iTunes, which has no folder) the output goes next to the first
            // source file; otherwise it goes to the configured folder. Either way a dated
            // subfolder is added.
            if (App.Prefs.Location != KnownFolders.Original && App.Prefs.Location != KnownFolders.ITunes)
                audioOutputPath = ConvertAudioPrefs.FolderPrefs.getFolderPath(FolderCheckAction.CheckSilent);
            // The subfolder name comes from a date format string filled with the current time;
            // CreateDirectory does nothing if the folder already exists.
            FolderPath = Path.Combine(audioOutputPath,
                    Utils.defaultFormatDateTime(Properties.Strings.filePathConvertedAudioFiles, DateTime.Now));

            Directory.CreateDirectory(FolderPath);

            thumbnail.Source = Utils.extractIcon(FolderPath, true);
            // Handlers are attached before ParseVideoParams is called, so events raised during or
            // after parsing reach this row.
            foreach (var conversion in conversions)
            {
                conversion.OnParsingCompleted += Conversion_OnParsingComplete;
                conversion.OnStateChanged += Conversion_OnStateChanged;
                conversion.OnConversionFailed += Conversion_OnConversionFailed;
                conversion.OnConversionProgress += Conversion_OnConversionProgress;
                conversion.OnConversionCompleted += Conversion_OnConversionCompleted;
                conversion.ParseVideoParams(conversion.VideoFile);
            }

        }

        /// <summary>
        /// Watches IsMouseOver so the close button shows only while the pointer is over the row.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == IsMouseOverProperty)
                onMouseOverChanged();
        }

        #region Event Handlers
        void onMouseOverChanged()
        {
            closeConversionBtn.Visibility = IsMouseOver ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Detaches state, failure, progress and completion handlers; the parsing handler stays
        /// attached.
        /// </summary>
        void deactivateEvents(ConvertEngine conversion)
        {
            conversion.OnStateChanged -= Conversion_OnStateChanged;
            conversion.OnConversionFailed -= Conversion_OnConversionFailed;
            conversion.OnConversionProgress -= Conversion_OnConversionProgress;
            conversion.OnConversionCompleted -= Conversion_OnConversionCompleted;
        }
        /// <summary>
        /// Moves each output that is ready, not running and not failed into FolderPath under its
        /// own file name, then deletes the source. An error is shown for that file and the loop
        /// goes on with the next one.
        /// </summary>
        private void MultiConversionsInfo_OnTotalSizeReached()
        {
            MultiConversionsInfo.FinalPath = FolderPath;
            foreach (string path in MultiConversionsInfo.conversions.Where(x => x.IsReady && !x.IsRunning && !x.IsFailed).Select(x => x.DestVideoPath))
            {
                try
                {
                    // File.Copy does not overwrite, so a name that already exists in the folder
                    // throws; the source is then not deleted, because safeDelete comes after the
                    // copy.
                    File.Copy(path, Path.Combine(FolderPath, Path.GetFileName(path)));
                    FileUtils.safeDelete(path);
                }
                catch (Exception ex)
                {
                    MsgBox.showModal(ex.Message, Properties.Strings.toolName, MsgBoxButton.OK, MsgBoxImage.Warning);
                }
            }

            TotalFileProgress = TotalFilesTitle;
            SizeProgress = Properties.Strings.completeConversion;
            TotalFilesTitle = Path.GetFileName(MultiConversionsInfo.FinalPath);
            this.ToolTip = txtAudioName.Text;
            changeItemToCompleted();
            // Listeners are told before the notification is shown; the notification text is the
            // output folder's last path segment.
            OnCompletion!(this);

            string text = new DirectoryInfo(MultiConversionsInfo.FinalPath).Name;

            showNotification(text);

        }

        /// <summary>
        /// Cancels the failed engine. If every engine failed and none is ready, the row is marked
        /// invalid and completed at once. Otherwise the failure goes through the completion path,
        /// so the ready check is made again: with 3 engines and 1 failed, Conversions drops to 2
        /// and the batch finishes once the other two are ready.
        /// </summary>
        private void Conversion_OnConversionFailed(object sender, ConvertEngine.ConversionState newState)
        {
            Utils.execInDispatcher(() =>
            {
                ((ConvertEngine)sender).Cancel();
                if (MultiConversionsInfo.TotalConversions == MultiConversionsInfo.FailedConversions && MultiConversionsInfo.ReadyConversions == 0)
                {
                    IsInvalid = true;
                    OnCompletion!(this);
                    return;
                }
                Conversion_OnConversionCompleted(sender);
            });
        }


        /// <summary>
        /// Rebuilds a finished row from a stored entry with no engines: AudioName becomes the title
        /// and AudioPath the folder.
        /// </summary>
        public MultiConvertProgressItem(ConversionFile conversionFile)
        {
            InitializeComponent();

            TotalFilesTitle = conversionFile.AudioName;
            FolderPath = conversionFile.AudioPath!;
            IsInvalid = conversionFile.IsInvalid;
            thumbnail.Source = Utils.extractIcon(FolderPath, true);

            // An invalid entry shows its name in red and keeps the menu visibility set in XAML; a
            // valid one shows the Open and Show in Explorer items.
            if (conversionFile.IsInvalid)
            {
                txtAudioName.Foreground = Brushes.Red;
            }
            else
            {
                menuOpen.Visibility = Visibility.Visible;
                menuShowItemExplorer.Visibility = Visibility.Visible;
            }
            changeItemToCompleted();
        }

        /// <summary>
        /// Converting and Converted refresh the same texts; any other state changes nothing here.
        /// </summary>
        private void Conversion_OnStateChanged(object sender, ConvertEngine.ConversionState newState)
        {
            Utils.execInDispatcher(() =>
            {
                switch (newState)
                {
                    case ConvertEngine.ConversionState.Converting:
                        SizeProgress = getSizeProgressText();
                        TotalFilesTitle = string.Format(Properties.Strings.totalFilesTitle, MultiConversionsInfo.Conversions);
                        TotalFileProgress = string.Format(Properties.Strings.totalFilesProgress, MultiConversionsInfo.ReadyConversions, MultiConversionsInfo.Conversions);
                        this.ToolTip = txtAudioName.Text;
                        break;
                    case ConvertEngine.ConversionState.Converted:
                        SizeProgress = getSizeProgressText();
                        TotalFilesTitle = string.Format(Properties.Strings.totalFilesTitle, MultiConversionsInfo.Conversions);
                        TotalFileProgress = string.Format(Properties.Strings.totalFilesProgress, MultiConversionsInfo.ReadyConversions, MultiConversionsInfo.Conversions);
                        this.ToolTip = txtAudioName.Text;
                        break;
                }
            });
        }

        /// <summary>
        /// Each progress event recomputes Percent from the ready count. A positive progress value
        /// feeds the time estimate; zero or less shows the calculating text and resets the counts.
        /// </summary>
        private void Conversion_OnConversionProgress(ConvertEngine cve, int progressValue, long Size)
        {
            Utils.execInDispatcher(() =>
            {
                EstimateTime?.Stop();
                SetProgress();
                if (progressValue > 0)
                {
                    EstimateTime.setEstimate(progressValue);
                    SizeProgress = getSizeProgressText();
                }
                else
                {
                    SizeProgress = Strings.calculatingText;
                    TotalFilesTitle = string.Format(Properties.Strings.totalFilesTitle, MultiConversionsInfo.Conversions);
                    TotalFileProgress = string.Format(Properties.Strings.totalFilesProgress, MultiConversionsInfo.ReadyConversions, MultiConversionsInfo.Conversions);
                }
            });
        }

        /// <summary>
        /// IsIndeterminate is decided from Percent before it is updated, so the bar turns
        /// determinate only on the call after Percent first goes above zero. With 1 of 4
        /// conversions ready, 1 / 4.0 = 0.25 gives Percent 25.
        /// </summary>
        void SetProgress()
        {
            progressBar.IsIndeterminate = Percent == 0;

            double percentage = MultiConversionsInfo.ReadyConversions / (double)MultiConversionsInfo.Conversions;
            Percent = (int)(percentage * 100);
        }
        /// <summary>
        /// Tabs and line breaks are stripped from the formatted text so it fits on one line; until
        /// some bytes have been written, the calculating text is shown.
        /// </summary>
        string getSizeProgressText()
        {
            if (MultiConversionsInfo.TotalCurrentSize > 0)
            {
                var str = string.Format(Properties.Strings.sizeProgress, Utils.getSizeString(MultiConversionsInfo.TotalCurrentSize), Utils.getSizeString(MultiConversionsInfo.TotalSize), EstimateTime.getTimeLeft());
                return Regex.Replace(str, @"\t|\n|\r", "");

            }
            else
                return Strings.calculatingText;
        }
        /// <summary>
        /// Queued with BeginInvoke, so the engine's thread does not wait. The conversion starts
        /// with the current location, a container taken from the file extension and the default
        /// output folder, and the time estimate is restarted.
        /// </summary>
        private void Conversion_OnParsingComplete(ConvertEngine conversion, ConvertEngine.ConversionState newState)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                TotalFileProgress = Strings.parsed;
                var currLoaction = App.Prefs.Location;
                var container = conversion.AudioContainerFromExt;
                var defaultOutputFolder = ConvertAudioPrefs.FolderPrefs.getFolderPath(FolderCheckAction.CheckSilent);
                conversion.Start(new ConvertAudioPrefParams(currLoaction, container, defaultOutputFolder));
                EstimateTime = new(DateTime.Now);
                SizeProgress = EstimateTime.getTimeLeft();
                updateProgressPanel(conversion, newState);
            }));
        }

        /// <summary>
        /// Marks the engine ready, then finishes the batch once the ready count equals the count of
        /// non-failed engines; with 3 engines and none failed, the third completion makes 3 == 3.
        /// Before that, only the texts are refreshed.
        /// </summary>
        void Conversion_OnConversionCompleted(object sender)
        {
            Utils.execInDispatcher(() =>
            {
                ConvertEngine curConversion = (ConvertEngine)sender;
                curConversion.IsReady = true;
                if (MultiConversionsInfo.ReadyConversions == MultiConversionsInfo.Conversions)
                {
                    deactivateEvents(curConversion);
                    MultiConversionsInfo_OnTotalSizeReached();
                }
                else
                    updateProgressPanel(curConversion, ConvertEngine.ConversionState.Converted);
            });
        }
        #endregion

        #region Misc Methods

        void hideProgress()
        {
            progressBar.Visibility = Visibility.Collapsed;
        }

        // Row change to make it look good for a past conversion :)
        void changeItemToCompleted()
        {
            // Moves the name to grid row 0 and the size text to row 1, shows the thumbnail, hides
            // the sub-progress text and aligns the close button right.
            hideProgress();
            SizeProgress = Properties.Strings.completeConversion;
            Grid.SetRow(txtAudioName, 0);
            Grid.SetRow(sizeProgress, 1);
            thumbnail.Visibility = Visibility.Visible;
            subProgressText.Visibility = Visibility.Collapsed;
            closeConversionBtn.HorizontalAlignment = HorizontalAlignment.Right;

        }

        /// <summary>
        /// The time left is passed as an extra format argument after the ready and total counts.
        /// </summary>
        void updateProgressPanel(ConvertEngine conversion, ConvertEngine.ConversionState newState)
        {
            Utils.execInDispatcher(() =>
            {
                SizeProgress = getSizeProgressText();
                TotalFilesTitle = string.Format(Properties.Strings.totalFilesTitle, MultiConversionsInfo.Conversions);
                TotalFileProgress = string.Format(Properties.Strings.totalFilesProgress, MultiConversionsInfo.ReadyConversions, MultiConversionsInfo.Conversions, EstimateTime.getTimeLeft());
            });
        }

        #endregion

        /// <summary>
        /// Does nothing if the folder has been removed since the conversion.
        /// </summary>
        private void menuShowItemExplorer_Click(object sender, RoutedEventArgs e)
        {
            if (Directory.Exists(FolderPath))
                Utils.showFileInExplorer(FolderPath);
        }

        private void menuOpen_Click(object sender, RoutedEventArgs e)
        {
            if (!Directory.Exists(FolderPath))
                return;

            // UseShellExecute lets the shell open the folder path with its default handler.
            new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = FolderPath,
                    UseShellExecute = true,
                }
            }.Start();
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            OnContextMenuOpened?.Invoke(sender);
        }
        #region Notifications

        /// <summary>
        /// With an error, only the failure title and text are set. Otherwise a completion toast
        /// points at FinalPath: for iTunes its actions run the entry assembly again with
        /// notification flags and the quoted path; for other locations they open the folder and the
        /// file.
        /// </summary>
        public void showNotification(string? text = null, Exception? error = null, bool iTunes = false)
        {
            Notification notification = new(Properties.Strings.toolName, "pack://application:,,,/Images/appIcon.ico");
            if (error != null)
            {
                notification.Title = Properties.Strings.errFailed;
                notification.InformativeText = text;
            }
            else
            {
                notification.Title = Properties.Strings.completeConversion;
                notification.Argument = MultiConversionsInfo.FinalPath;
                notification.ActionButtonTitle = ToolboxCommon.Properties.Strings.openWithDots;
                notification.OtherButtonTitle = ConvertCommon.Properties.Strings.close;
                notification.Subtitle = text;

                if (iTunes)
                {
                    notification.InformativeText = ConvertCommon.Properties.Strings.notifyTextiTunes;
                    notification.ButtonAction = new ExecuteAction(Path.GetFileName(Assembly.GetEntryAssembly()!.Location), $"--notification-action \"{MultiConversionsInfo.FinalPath}\"");
                    notification.ToastAction = new ExecuteAction(Path.GetFileName(Assembly.GetEntryAssembly()!.Location), $"--notification-toast \"{MultiConversionsInfo.FinalPath}\"");
                }
                else
                {
                    notification.InformativeText = ConvertCommon.Properties.Strings.notifyText;
                    notification.ToastAction = new OpenInFolderAction(MultiConversionsInfo.FinalPath);
                    notification.ButtonAction = new OpenFileAction(MultiConversionsInfo.FinalPath);
                }
            };
            notification.show();
        }
        #endregion

        /// <summary>
        /// Empties the engine list, so the counts and totals above then read zero.
        /// </summary>
        public void clearAllConversions()
        {
            MultiConversionsInfo.conversions.Clear();
        }
    }
}
