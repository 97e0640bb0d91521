using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;
using ArchiveCommon;

namespace EncryptFiles {
	/// <summary>
	/// The progress of the one encryption or decryption that runs, with its cancel button. On the
	/// end, OnCompleted gets the error text, empty when the job went well.
	/// </summary>
	public partial class ProgressPanel : UserControl {
		public event Action<SevenZWrapper, string> OnCompleted;
		public event Action<SevenZWrapper> OnCancelled;

		private readonly SevenZWrapper _wrapper;
		private readonly StringsKeeper _strings;
		private readonly string _resultPath;

		public ProgressPanel(SevenZWrapper wrapper, string resultPath, StringsKeeper strings) {
			InitializeComponent();
			_wrapper = wrapper;
			_strings = strings;
			_resultPath = resultPath;
			txtFileName.Text = Path.GetFileName(resultPath);
			showProgress(0);
			wrapper.ProgressChanged += p => showProgress(p.progress);
			wrapper.Finished += onFinished;
		}

		private void showProgress(int percent) {
			progressBar.Value = percent;
			txtPercent.Text = string.Format(_strings.getByEnum(CommonStrings.archiveInProgress), percent);
			App.MainWnd?.reportProgress(TaskbarItemProgressState.Normal, percent / 100.0);
		}

		private void onFinished(SevenZWrapper.FinishedEventArgs args) {
			// A cancelled job was reported by Cancel.
			if (args.Status == SevenZWrapper.FinishStatus.Canceled)
				return;
			App.MainWnd?.reportProgress(TaskbarItemProgressState.None, 0);
			OnCompleted?.Invoke(_wrapper, errorText(args));
		}

		/// <summary>
		/// Empty on success; otherwise why the job failed, followed by the files 7-Zip warned about.
		/// </summary>
		internal string errorText(SevenZWrapper.FinishedEventArgs args) {
			string text = args.Status == SevenZWrapper.FinishStatus.NoAccess ? _strings.getByEnum(CommonStrings.fileCannotAccess) : "";
			if (text == "" && (args.ExitCode != 0 || args.Status == SevenZWrapper.FinishStatus.WrongPass || args.Status == SevenZWrapper.FinishStatus.NotAnArchive))
				text = args.getStatusText(_resultPath, _strings);
			return text == "" ? "" : text + "\r\n" + string.Join(string.Empty, _wrapper.WarningMessages);
		}

		internal void Cancel() {
			// A job that has ended keeps its result (the window may close in the second before the
			// result panel shows); SevenZWrapper.Cancel would delete it.
			if (_wrapper.IsRunning())
				_wrapper.Cancel();
			OnCancelled?.Invoke(_wrapper);
		}

		private void onCancelClick(object sender, RoutedEventArgs e) {
			Cancel();
		}
	}
}
