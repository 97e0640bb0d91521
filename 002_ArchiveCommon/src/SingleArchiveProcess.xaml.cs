using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ArchiveCommon
{
    /// <summary>
    /// One row of <see cref="ProgressPanel"/>: a running 7-Zip job with its progress, or a finished
    /// one from the history. Its button cancels a running job or removes a finished one; the
    /// button's CommandParameter is the row.
    /// </summary>
    public partial class SingleArchiveProcess : UserControl
    {
        public static readonly DependencyProperty ArchiveNameProperty = DependencyProperty.Register("ArchiveName", typeof(string), typeof(SingleArchiveProcess));
        public static readonly DependencyProperty StatusTextProperty = DependencyProperty.Register("StatusText", typeof(string), typeof(SingleArchiveProcess));
        public static readonly DependencyProperty PercentProperty = DependencyProperty.Register("Percent", typeof(int), typeof(SingleArchiveProcess));

        private readonly SevenZWrapper _archiver;
        private readonly StringsKeeper _strings;
        private readonly string _resultPath;

        public string ArchiveName { get => (string)GetValue(ArchiveNameProperty); set => SetValue(ArchiveNameProperty, value); }
        public string StatusText { get => (string)GetValue(StatusTextProperty); set => SetValue(StatusTextProperty, value); }
        public int Percent { get => (int)GetValue(PercentProperty); set => SetValue(PercentProperty, value); }

        public SingleArchiveProcess(SevenZWrapper archiver, string name, StringsKeeper strings)
        {
            InitializeComponent();
            _archiver = archiver;
            _strings = strings;
            _resultPath = archiver.TargetPath;
            ArchiveName = name;
            StatusText = string.Format(strings.getByEnum(CommonStrings.archiveInProgress), 0);

            archiver.ProgressChanged += p =>
            {
                Percent = p.progress;
                StatusText = string.Format(_strings.getByEnum(CommonStrings.archiveInProgress), p.progress);
            };
            archiver.Finished += args =>
            {
                progressBar.Visibility = Visibility.Collapsed;
                StatusText = args.getStatusText(_archiver.TargetPath, _strings);
                showErrorDetails(string.Join(string.Empty, _archiver.WarningMessages));
            };
        }

        public SingleArchiveProcess(CompletedItem item)
        {
            InitializeComponent();
            _resultPath = item.fullResultPath;
            ArchiveName = item.name;
            StatusText = item.statusString;
            Percent = 100;
            progressBar.Visibility = Visibility.Collapsed;
            showErrorDetails(item.errorDetails);
        }

        private void showErrorDetails(string details)
        {
            if (!string.IsNullOrEmpty(details))
                statusText.ToolTip = _strings == null ? details : _strings.getByEnum(CommonStrings.failedToProcess) + "\r\n" + details;
        }

        public void AddOnCancelAction(RoutedEventHandler onCancel)
        {
            cancelBtn.Click += onCancel;
        }

        public bool IsSameArchiver(SevenZWrapper archiver)
        {
            return _archiver != null && _archiver == archiver;
        }

        public bool IsRunning()
        {
            return _archiver != null && _archiver.IsRunning();
        }

        /// <summary>
        /// Stops a running job and removes its partial output; a finished job's result stays.
        /// </summary>
        public void Cancel()
        {
            if (IsRunning())
                _archiver.Cancel();
        }

        /// <summary>
        /// The history without this row's entry.
        /// </summary>
        public List<CompletedItem> deleteFromCompleted(List<CompletedItem> completed)
        {
            completed.RemoveAll(x => x.fullResultPath == _resultPath);
            return completed;
        }
    }
}
