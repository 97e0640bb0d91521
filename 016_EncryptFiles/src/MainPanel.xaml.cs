/*
 * Shows one view at a time as Content and moves it through the flow: input panel, then progress
 * panel, then the result panel about a second after completion. It goes back to the drop panel on
 * cancel or error instead. Each run builds a SevenZWrapper for 7z.exe, points it at an output path
 * in the preferred folder and hands it to a ProgressPanel, whose events drive the next step. A
 * shared Stopwatch times each run between a start log and a stop log. _encryptMode picks the
 * strings and log keys, and LoadFiles also uses it to choose a panel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;
using System.Windows.Threading;
using ArchiveCommon;
using ToolboxCommon;
using EncryptFiles.Properties;

namespace EncryptFiles {
	public partial class MainPanel : UserControl {

		private ProgressPanel _progressPanel;
		private ResultPanel _resultPanel;
		private EncryptMode _encryptMode;
		/// <summary>
		/// Set to true when a progress panel is shown, and back to false when the result is shown
		/// or the run is cancelled.
		/// </summary>
		internal bool CurrentlyInProgress { get; private set; }
		public EncryptMode CurrentMode { get { return _encryptMode; } }
		private DecryptPanel _decryptPanel;
		private EncryptPanel _encryptPanel;
		internal EncryptPanel EncryptPanel { get { return _encryptPanel; } }
		private SevenZWrapper _encryptor;
		private string _errorMsg;
		/// <summary>
		/// Started when work begins, then stopped and reset in SendCEPLogsAfterCompletion, so each
		/// stop log reports only that run's time.
		/// </summary>
		Stopwatch _stopWatch = new Stopwatch();
		/// <summary>
		/// Works as a one-shot timer: it stops itself on its first tick, so each completion builds
		/// the result panel once.
		/// </summary>
		DispatcherTimer delayTimer = new DispatcherTimer();

		public MainPanel() {
			InitializeComponent();

			delayTimer.Interval = System.TimeSpan.FromMilliseconds(1000);
			delayTimer.Tick += DelayTimer_Tick;
		}

		/// <summary>
		/// Runs about a second after completion, using the wrapper and error text stored by
		/// onProgressPanelCompleted.
		/// </summary>
		private void DelayTimer_Tick(object sender, System.EventArgs e) {
			delayTimer.Stop();

			SendCEPLogsAfterCompletion(_encryptor);

			_resultPanel = new ResultPanel(_encryptor, _errorMsg);
			_resultPanel.OnErrorOccurred += _resultPanel_OnErrorOccurred;
			CurrentlyInProgress = false;
			Content = _resultPanel;
			this._encryptMode = EncryptMode.None;
		}

		/// <summary>
		/// The encrypt panel is created once and reused, so later calls add files to its existing
		/// list; showNew is passed on to addItems.
		/// </summary>
		public void ShowEncryptPanel(string[] files, bool showNew = true) {
			this._encryptMode = EncryptMode.Encrypt;
			if (_encryptPanel == null) {
				_encryptPanel = new EncryptPanel();
				_encryptPanel.EncryptButtonClicked += onEncryptButtonClicked;
			}
			_encryptPanel.addItems(files, showNew);
			Content = _encryptPanel;
		}

		private void onEncryptButtonClicked(IEnumerable<FileItemInfo> files, string password) {
			sendLogsBeforeStart(files.Count());
			showEncryptProgressPanel(files, password);
		}

		/// <summary>
		/// Unlike the encrypt panel, a new decrypt panel is built for every file, so no typed
		/// password or error message carries over.
		/// </summary>
		public void showDecryptPanel(string file) {
			this._encryptMode = EncryptMode.Decrypt;
			_decryptPanel = new DecryptPanel(file);
			_decryptPanel.DecryptButtonClicked += _decryptPanel_DecryptButtonClicked;
			Content = _decryptPanel;
		}

		/// <summary>
		/// Puts focus in the password box of whichever input panel is the current Content, and
		/// leaves any other view alone.
		/// </summary>
		internal void switchCompleted() {
			if (Content == _decryptPanel) {
				_decryptPanel.focusPasswordBox();
			}
			else if (Content == _encryptPanel) {
				_encryptPanel.focusPasswordBox();
			}
		}

		private void _decryptPanel_DecryptButtonClicked(string pboxPath, string password) {
			sendLogsBeforeStart();
			showDecryptProgressPanel(pboxPath, password);
		}

		/// <summary>
		/// The output path is derived from all input paths inside the preferred folder. Handlers
		/// are attached and the panel is shown before Encrypt starts, so the panel is in place for
		/// the first progress report.
		/// </summary>
		public void showEncryptProgressPanel(IEnumerable<FileItemInfo> files, string password) {
			var arr = files.Select(x => x.FullPath).ToArray();
			var wrapper = new SevenZWrapper(Path.Combine(ToolboxCommon.Utils.getInstallLocation(), "7z.exe"));
			string outFolder = EncryptPrefs.FolderPrefs.getFolderPath(FolderCheckAction.Create);
			var resultPath = SevenZWrapper.GenerateOutputPathForEncrypt(arr, outFolder);
			wrapper.SetResultPath(resultPath);
			_progressPanel = new ProgressPanel(wrapper, resultPath, new EncryptStringsKeeper());
			CurrentlyInProgress = true;
			_progressPanel.OnCompleted += onProgressPanelCompleted;
			_progressPanel.OnCancelled += onProgressPanelCancelled;
			Content = _progressPanel;

			_stopWatch.Start();
			wrapper.Encrypt(arr, password);
		}

		/// <summary>
		/// Logs the stop, clears the taskbar progress and returns to the drop panel without showing
		/// a result.
		/// </summary>
		private void onProgressPanelCancelled(SevenZWrapper obj) {
			SendCEPLogsAfterCompletion(obj);

			App.MainWnd.reportProgress(TaskbarItemProgressState.None, 0);
			this.CurrentlyInProgress = false;
			App.MainWnd.returnToDropPanel();
		}

		public void showDecryptProgressPanel(string pboxzpath, string password) {
			var wrapper = new SevenZWrapper(Path.Combine(ToolboxCommon.Utils.getInstallLocation(), "7z.exe"));
			string outFolder = EncryptPrefs.FolderPrefs.getFolderPath(FolderCheckAction.Create);
			var resultPath = SevenZWrapper.GenerateOutputPathForDecrypt(pboxzpath, outFolder);
			wrapper.SetResultPath(resultPath);
			_progressPanel = new ProgressPanel(wrapper, resultPath, new DecryptStringsKeeper());
			CurrentlyInProgress = true;
			_progressPanel.OnCompleted += onProgressPanelCompleted;
			_progressPanel.OnCancelled += onProgressPanelCancelled;
			Content = _progressPanel;

			_stopWatch.Start();
			wrapper.Decrypt(pboxzpath, password, false);
		}

		/// <summary>
		/// Example: decrypting after a trial that expired 3 days ago logs the decrypt action,
		/// TrialExpired true and TrialExpiredDays "3". FILE_COUNT is added only for a positive
		/// count, so decrypt start logs, which pass 0, never carry it.
		/// </summary>
		private CEPDictionary prepareCepValues(int filesCount) {
			CEPDictionary cepValues = new CEPDictionary {
				{ CEP.EncryptFiles.ENCRYPTMODE, _encryptMode == EncryptMode.Decrypt ? CEP.EncryptFiles.ACTION_DECRYPT : CEP.EncryptFiles.ACTION_ENCRYPT },
				{ "TrialExpired", ToolboxCommon.License.LicenseManager.License.IsTrialExpired() }
			};

			if (ToolboxCommon.License.LicenseManager.License.IsTrialExpired()) {
				TimeSpan diff = DateTime.Today - ToolboxCommon.License.LicenseManager.License.GetExpirationDate().GetValueOrDefault().Date;
				cepValues.Add("TrialExpiredDays", diff.TotalDays.ToString());
			}

			if (filesCount > 0) {
				cepValues.Add(CEP.EncryptFiles.FILE_COUNT, filesCount);
			}

			return cepValues;
		}

		private void sendLogsBeforeStart(int filesCount = 0) {
			CEP.log(CEP.ACTION_START, prepareCepValues(filesCount), null);
		}

		/// <summary>
		/// The elapsed time is written in seconds with at most two decimals, so 1500 ms gives
		/// "1.5". The key depends on _encryptMode, so this has to run before DelayTimer_Tick resets
		/// the mode to None; otherwise a decrypt would be logged under the encrypt key.
		/// </summary>
		private void SendCEPLogsAfterCompletion(SevenZWrapper obj) {
			_stopWatch.Stop();

			var cepAction = CEP.ACTION_STOP;
			var cepVals1 = new CEPDictionary {
				{ _encryptMode == EncryptMode.Decrypt ? CEP.EncryptFiles.DECRYPT_TIME_VALUE : CEP.EncryptFiles.ENCRYPT_TIME_VALUE, string.Format("{0:0.##}", _stopWatch.ElapsedMilliseconds / 1000.0) }
			};

			var cepVals2 = new CEPDictionary { { CEP.EncryptFiles.FINISH_STATUS, obj.GetFinishStatus() } };
			CEP.log(cepAction, cepVals1, cepVals2);
			_stopWatch.Reset();
		}

		/// <summary>
		/// Stores the wrapper and error text for DelayTimer_Tick to read.
		/// </summary>
		void onProgressPanelCompleted(SevenZWrapper encryptor, string errorMsg) {
			//let timer create ResultPanel after about 1 second
			delayTimer.Start();

			this._encryptor = encryptor;
			this._errorMsg = errorMsg;
		}

		private void _resultPanel_OnErrorOccurred(SevenZWrapper encryptor) {
			//if error occured while reporting progress after archieving, return & do as user does want
			//basically display drop area again
			App.MainWnd.reportProgress(TaskbarItemProgressState.None, 0);
			SendCEPLogsAfterCompletion(encryptor);
			App.MainWnd.returnToDropPanel();
		}

		/// <summary>
		/// In encrypt mode the files go to the encrypt panel. In any other mode, None included,
		/// only the first path is opened for decryption, so at least one path is expected.
		/// </summary>
		public void LoadFiles(string[] files) {
			if (_encryptMode == EncryptMode.Encrypt)
				ShowEncryptPanel(files);
			else
				showDecryptPanel(files[0]);
		}

		/// <summary>
		/// Does nothing if no progress panel has been created yet.
		/// </summary>
		internal void Cancel() {
			_progressPanel?.Cancel();
		}

		/// <summary>
		/// Gives the shared ProgressPanel its encryption wording; keys without a case map to an
		/// empty string.
		/// </summary>
		internal class EncryptStringsKeeper : StringsKeeper {
			public string getByEnum(CommonStrings str) {
				switch (str) {
					case CommonStrings.completed:
						return Strings.resultEncryptMsg;
					case CommonStrings.failed:
						return Strings.encryptionFailed;
					case CommonStrings.failedToProcess:
						return Strings.failedtoEncrypt;
					case CommonStrings.fileCannotAccess:
						return Strings.errFileCannotAccess;
					case CommonStrings.finishedWithErrors:
						return Strings.encryptionFinishedWithErrors;
					case CommonStrings.archiveInProgress:
						return Strings.encryptPercentMsg;
					case CommonStrings.appIcon:
						return "pack://application:,,,/Images/appIcon.ico";
					case CommonStrings.toolName:
						return Strings.toolName;
					default:
						return "";
				}
			}
		}

		/// <summary>
		/// The same mapping for decryption, except that fileCannotAccess has no case here and so
		/// maps to an empty string.
		/// </summary>
		internal class DecryptStringsKeeper : StringsKeeper {
			public string getByEnum(CommonStrings str) {
				switch (str) {
					case CommonStrings.completed:
						return Strings.resultDecryptMsg;
					case CommonStrings.failed:
						return Strings.decryptionFailed;
					case CommonStrings.failedToProcess:
						return Strings.failedtoDecrypt;
					case CommonStrings.finishedWithErrors:
						return Strings.decryptionFinishedWithErrors;
					case CommonStrings.archiveInProgress:
						return Strings.decryptPercentMsg;
					case CommonStrings.appIcon:
						return "pack://application:,,,/Images/appIcon.ico";
					case CommonStrings.toolName:
						return Strings.toolName;
					default:
						return "";
				}
			}
		}
	}
}
