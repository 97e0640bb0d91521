/*
 * Shows the duplicate sets from a search or a restore and runs the delete and re-check jobs on
 * them. showSearchResults or showRestoredResult sets _duplicates, and prepareViews hooks its
 * PropertyChanged and fills the list view. Selecting a set sends it to the files view and calls
 * checkFiles, which may start a re-check that ends in finalizeCheck. deleteSelectedFiles asks for
 * confirmation, locks the UI and hands a clone to a Remover. removeFinished can loop through
 * tryRemoveAgain and combineResult before showFinalResults applies the outcome, while _inChecking
 * and _inRemove keep the two kinds of job from overlapping.
 */
using System;
using System.IO;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using FindDuplicates.Properties;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Linq;
using ToolboxCommon;
using ToolboxCommon.Controls;
using ToolboxCommon.Notifications;
using System.Reflection;

namespace FindDuplicates {
	//-----------------------------------------------------------
	public partial class SearchResultsView: UserControl {
		/// <summary>
		/// The current job, replaced by each delete, retry or re-check; terminate and finalizeCheck
		/// set it back to null.
		/// </summary>
		private Remover _remover;
		/// <summary>
		/// Set while a re-check runs and, like _inRemove, makes checkFiles return at once;
		/// IsInProcess reports either flag.
		/// </summary>
		private bool _inChecking;
		private bool _inRemove;
		/// <summary>
		/// Stored by showLastSelectedWarnigPopup and called once, with true on confirm or false on
		/// close, then cleared.
		/// </summary>
		private Action<bool> _lastSectedWarningConfirm;
		private DuplicatesStorage _duplicates;		//results from search engine wrapped to interface
		
    //-----------------------------------------------------------
    public SearchResultsView() {
      InitializeComponent();
    }

		//-----------------------------------------------------------
		internal void showSearchResults(List<DuplicatesEntityBase> items) {
			_duplicates = new DuplicatesStorage(items);
			_duplicates.sort();
			// Sets are sorted first, then files are preselected by the saved SelectionType
			// preference.
			_duplicates.selectFiles(App.Prefs.SelectionType, true);
			prepareViews();
		}

		//-----------------------------------------------------------
		internal void showRestoredResult(RestorationPoint restoration) {
			// A restored storage is reused as is, with no new sort or preselection.
			_duplicates = restoration.OriginDups;
	  	prepareViews();
		}

		//-----------------------------------------------------------
		internal void prepareViews() {
			// Each call adds a handler, but onDupsPropertyChanged ignores any sender that is no
			// longer _duplicates, so storages replaced in finalizeCheck no longer drive the views.
			_duplicates.PropertyChanged += onDupsPropertyChanged;
			// The files view is cleared before the list is rebuilt, and setActionState(false) then
			// unlocks the UI.
			_filesView.SelectedSet = null;
			_dupsView.setupView(_duplicates);
			setActionState(false);
		}		

		//-----------------------------------------------------------
		private void onDupsPropertyChanged(object sender, PropertyChangedEventArgs e) {
			if (_duplicates != sender)
				return;

			if (e.PropertyName == "SelectedItem")
				onDupsSelectedItemChanged();
		}

		//-----------------------------------------------------------
		private void onDupsSelectedItemChanged() {
			// Choosing a set shows its files and checks them against the disk.
			_filesView.SelectedSet = _duplicates.SelectedItem;
			checkFiles();
		}

		//-----------------------------------------------------------
		internal bool IsInProcess {
			get {
				return _inChecking || _inRemove;
			}
		}

		//-----------------------------------------------------------
		internal void terminate() {
			// Flags are cleared before the job is stopped, so IsInProcess reads false at once.
			_inChecking = _inRemove = false;
			if (_remover != null) {
				_remover.terminate();
				_remover = null;
			}
		}

    ////-----------------------------------------------------------
    private void logoMouseDown(object sender, MouseButtonEventArgs e) {
      if (e.LeftButton == MouseButtonState.Pressed) {
				System.Diagnostics.Process.Start(Links.ElratixLogoUrl);
				e.Handled = true;
			}
		}

		//-----------------------------------------------------------
		internal void abortDeletion() {
			if (_remover != null) {
				_inRemove = false;
				// The pending confirmation closes before the stop, and removeFinished later sees
				// IsAborted.
				TerminateConfirm.cancel();
				_remover.stop();
			}
		}

		//-----------------------------------------------------------
		internal void deleteSelectedFiles() {
			// For example, 5 selected files spread over 2 of 4 sets give selSets 2 and selFiles 5
			// for the message.
			int selSets = _duplicates.Items.Count(x => x.SelectedCount > 0);
			int selFiles = _duplicates.SelectedCount;
			string msg = Pluralize.Format("confirmDeleteMsg", selSets, selFiles);
			if (!TerminateConfirm.show(msg, Strings.removeDups, ToolboxCommon.Properties.Strings.btnCancel))
				return;
				
			setActionState(true);
			_remover = new Remover();
			_remover.RemoveFinished += removeFinished;
			_inRemove = true;
			// The Remover works on a clone, so _duplicates changes only when showFinalResults
			// applies the results.
			var toRemove = Utils.createClone(_duplicates);
			_remover.startRemove(toRemove);
		}

		//-----------------------------------------------------------
		private void restoreButtonClick(object sender, RoutedEventArgs e) {
		}

		//-----------------------------------------------------------
		internal void Restore (object obj) {
		}

		//-----------------------------------------------------------
		private void setActionState(bool inAction, string stateText = null) {
			// The top panel stays disabled for as long as a job runs.
			App.MainWnd.TopPanel.IsEnabled = !inAction;
			_dupsView.setPanelsState(inAction, stateText);
		}

		//-----------------------------------------------------------
		private void removeFinished(RemoveResultsList removeResult) {
			_inRemove = false;
			
			TerminateConfirm.cancel();

			// An aborted run skips the notification and the error prompt and applies whatever was
			// removed.
			if (_remover.IsAborted) {
				showFinalResults(removeResult, true);
				return;	
			}

			showRemoveFinishedNotify();

			var errors = 0;
			// Counts failed files across all sets. For example, 2 sets with 1 and 3 failures give
			// 4. A retry replaces each set's errors with its own.
			foreach (var res in removeResult)
				errors += res.Error.Count;

			if (errors > 0 ) {
				var window = new RemoveErrorWnd { Owner = App.MainWnd };
				// When the user agrees to retry, the UI stays locked and only the failed files go
				// to a new Remover.
				if (window.show(errors))
					tryRemoveAgain(removeResult);
				else {
					setActionState(false);
					showFinalResults(removeResult);
				}
			}
			else {
				setActionState(false);
				showFinalResults(removeResult);
			}
		}

		//-----------------------------------------------------------
		private void showRemoveFinishedNotify() {
			App.MainWnd.flashInTaskBar();
			// Clicking the toast starts the entry assembly by its file name with the
			// "--notification" argument.
			var notification = new Notification(Strings.toolName, "pack://application:,,,/Images/appIcon.ico") {
				Title = Strings.removeComplete,
				ToastAction = new ExecuteAction(Path.GetFileName(Assembly.GetEntryAssembly().Location), "--notification")
			};
			notification.show();
		}
		//-----------------------------------------------------------
		private void tryRemoveAgain(RemoveResultsList removeResult) {
			List<DuplicatesEntityBase> errList = new List<DuplicatesEntityBase>();
			foreach (var r in removeResult) {
				if (r.Error.Count > 0) {
					// Each rebuilt set keeps the original Id and Size, so combineResult can match
					// it back by Id.
					DuplicatesEntityBase ent = new DuplicatesEntityBase(r.Dups.Id, r.Dups.Size);
					foreach(var fi in r.Error)
						ent.addFile(fi.Filename);
					errList.Add(ent);
				}
			}
			_remover = new Remover();
			// The retry result is merged into the full list, then removeFinished runs again on
			// that list, so the error prompt repeats until no failures remain or the user
			// declines.
			_remover.RemoveFinished += r => combineResult(removeResult, r);
			_inRemove = true;
			// The rebuilt files are all to be moved again.
			var retry = new DuplicatesStorage(errList);
			foreach (var set in retry.Items)
				foreach (var file in set.Files)
					file.IsSelected = true;
			_remover.startRemove(retry);
		} 

		//-----------------------------------------------------------
		private void combineResult(RemoveResultsList fullResult, RemoveResultsList newResult) {
			foreach (var res in fullResult) {
				// Sets that were not retried keep the result they already had.
				var newRes = newResult.FirstOrDefault(x => x.Dups.Id == res.Dups.Id);
				if (newRes != null)
					res.combine(newRes);
			}
			removeFinished(fullResult);
		}

		//-----------------------------------------------------------
		private void showFinalResults(RemoveResultsList removeResult, bool aborted = false) {
			// The restoration data returned here is what FinalResults shows once no sets remain.
			var restore = _duplicates.applyRemoveResults(removeResult);

			setActionState(false);

			if (_duplicates.Items.Count == 0)
				App.MainWnd.getPanel<FinalResults>(MainWindow.States.FinalResults).showResult(restore);
			else {
				// Some sets remain, so the selection is cleared and the list is rebuilt in place.
				_duplicates.SelectedItem = null;
				_dupsView.setupView(_duplicates);
			}
		}

		//-----------------------------------------------------------
		internal void onRestoreFinished(RestorationPoint restoration, bool allRestored) {
			showRestoredResult(restoration);
			App.MainWnd.State = MainWindow.States.SearchResults;
			showRestoreNotify(allRestored);
		}

		//-----------------------------------------------------------
		internal void checkFiles() {
			if (_inChecking || _inRemove || _duplicates.SelectedItem == null)
				return;

			bool refreshNeeded = false;
			try {
				foreach (FileInfo f in _duplicates.SelectedItem.Files) {
					// A missing file or a UTC write time that differs from the recorded one is
					// enough; the first mismatch ends the loop.
					if (!File.Exists(f.Filename) || f.LastModified != File.GetLastWriteTimeUtc(f.Filename)) {
						refreshNeeded = true;
						break;	
					}
				}
			}
			catch {
				// Any exception while reading file data is treated as a change that needs a
				// re-check.
				refreshNeeded = true;
			}
			
			if (refreshNeeded) {
				_inChecking = true;
				setActionState(true, Strings.refreshText);
				_remover = new Remover();
				DuplicatesEntity toCheck = _duplicates.SelectedItem;
				// finalizeCheck is the callback that clears _inChecking and unlocks the UI.
				_remover.checkFiles(toCheck, finalizeCheck);
			}
		}

		//-----------------------------------------------------------
		/// <summary>
		/// Ends a re-check. When it found changes, the files that are no longer copies leave the set,
		/// and the sets found among the checked files take the place of what they overlap.
		/// </summary>
		internal void finalizeCheck(DuplicatesEntity dups, List<DuplicatesEntityBase> newItems, List<string> checkedFiles) {
			_inChecking = false;
			_remover = null;
			// Changes apply only when the check returned a list that holds new sets or checked
			// files, and the set is still in the storage; otherwise the UI is just unlocked.
			if (newItems != null && (newItems.Count > 0 || checkedFiles.Count > 0) && _duplicates.Items.Contains(dups)) {
				checkedFiles.ForEach(x => dups.removeFile(x));
				dups.refresh();
				var fresh = newItems.Select(x => new DuplicatesEntity(x)).ToList();
				fresh.ForEach(x => x.selectFiles(App.Prefs.SelectionType, true));
				var items = _duplicates.Items.Where(x => x != dups).ToList();
				// The trimmed set is kept only with two or more files and none of them in a fresh
				// set; e.g. {a,b,c} with c checked becomes {a,b}, kept beside a fresh {c,x} but
				// dropped if a fresh set holds a.
				if (dups.Files.Count > 1 && !fresh.Any(x => x.Files.Any(f => dups.Files.Any(d => d.Filename == f.Filename))))
					items.Add(dups);
				// A new storage replaces the old one and is sorted, and prepareViews subscribes to
				// it and unlocks the UI.
				_duplicates = new DuplicatesStorage(items.Concat(fresh).ToList());
				_duplicates.sort();
				prepareViews();
				return;
			}
			setActionState(false);
		}

		//-----------------------------------------------------------
		private void showRestoreNotify(bool allRestored) {
			// The message depends on whether every file was restored.
			MsgBox.showModal(allRestored ? Strings.restoreComplete : Strings.someRestoreMessage, "FindDuplicates");
		}

		//-----------------------------------------------------------
		internal void initFocus() {
			Keyboard.Focus(_dupsView);
		}

		//-----------------------------------------------------------
		internal void showLastSelectedWarnigPopup(string filename, Action<bool> onConfim) {
			// The file name is placed into the localized alert text before the popup opens.
			_lastSelectedAlertText.Text = String.Format(Strings.lastSelAlert, filename);
			_lastSelectedAlert.IsOpen = true;
			_lastSectedWarningConfirm = onConfim;
		}

		//-----------------------------------------------------------
		private void onSplitterMoveCompleted(object sender, DragCompletedEventArgs e) {
		}

		//-----------------------------------------------------------
		private void lastSelectedAlertConfirmedClick(object sender, RoutedEventArgs e) {
			// The callback is cleared before IsOpen becomes false, so lastSelectedAlertClosed
			// finds null and does not also report false.
			_lastSectedWarningConfirm?.Invoke(true);
			_lastSectedWarningConfirm = null;
			_lastSelectedAlert.IsOpen = false;
		}

		//-----------------------------------------------------------
		private void lastSelectedAlertClosed(object sender, EventArgs e) {
			// Closing the popup without confirming reports false.
			_lastSectedWarningConfirm?.Invoke(false);
			_lastSectedWarningConfirm = null;
		}

  }

}
