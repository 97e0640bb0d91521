/*
 * Runs the duplicate search screens of a WPF window: BeforeSearchPanel starts a search on the
 * shared App.Listener, shows its progress and routes the results or a cancellation to the next
 * panel. FinalResults shows the outcome of a removal and can restore the removed files on a worker
 * thread, then returns to the UI thread to finish. DupsSetsPanel shows a DuplicatesStorage through
 * a read-only dependency property and unbinds and rebinds it around sorting and reselection.
 * SearchFileCommand is one shared command that opens a file's location in the explorer.
 */
using Microsoft.Win32;
using ToolboxCommon;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

using Prop = FindDuplicates.Properties;

namespace FindDuplicates {
	// ============================================================================

	public partial class BeforeSearchPanel: UserControl {
		public BeforeSearchPanel() {
			this.InitializeComponent();

			// These listener events drive this panel through every search, so their handlers run
			// for each run started by startSearch.
			App.Listener.ProgressChanged += this.Listener_ProgressChanged;
			App.Listener.Finished += this.onSearchFinished;
			App.Listener.Terminated += this.Listener_Terminated;
		}

		private double _progress = 0;
		private bool _terminating = false;
		internal List<string> Locations { get; set; }

		internal void startSearch() {
			// Clears the flag so that Terminated only returns to the drop panel after a cancel
			// confirmed during this run.
			_terminating = false;
			this.searchTxt.Visibility = Visibility.Hidden;
			this.progressPanel.Visibility = Visibility.Visible;
			this.searchProgress.IsIndeterminate = true;
			this.searchPercent.Text = Prop.Strings.analyzing;
			this.InvalidateVisual();
			// The timer stops itself on its first tick, so startFind runs once, about 200 ms
			// later, giving the dispatcher time to show the analyzing state first.
			DispatcherTimer timer = new DispatcherTimer() {
				Interval = TimeSpan.FromMilliseconds(200), IsEnabled = true,
			};
			timer.Tick += (s, e) => {
				timer.Stop();
				App.Listener.startFind(this.Locations);
			};
		}

		private void onSearchFinished(List<DuplicatesEntityBase> items) {
			// Closes any cancel confirmation still open, since the search finished before the user
			// answered.
			TerminateConfirm.cancel();
			App.MainWnd.DropPanel.reset();
			this.progressPanel.Visibility = Visibility.Hidden;
			this.searchTxt.Visibility = Visibility.Visible;
			App.MainWnd.flashInTaskBar();
			// An empty result skips the results view and shows the no-duplicates message on
			// FinalResults instead.
			if (items.Count == 0) {
				App.MainWnd.getPanel<FinalResults>(MainWindow.Panels.DuplicatesFoundLabel).showNoDups();
				App.MainWnd.State = MainWindow.States.RemoveResult;
			} else {
				App.MainWnd.getPanel<SearchResultsView>(MainWindow.Panels.SearchResults).showSearchResults(items);
				App.MainWnd.State = MainWindow.States.SearchResults;
			}
		}

		private void Listener_ProgressChanged(double progress) {
			// The bar stays indeterminate until the first progress report arrives.
			this.searchProgress.IsIndeterminate = false;
			this.Progress = progress;
		}

		/// <summary>
		/// The value is a fraction of the whole; for example 0.437 sets the bar to 43.7 and the
		/// text to 43, because the int cast truncates.
		/// </summary>
		internal double Progress {
			get { return _progress; }
			set {
				_progress = value;
				this.searchProgress.Value = _progress * 100;
				this.searchPercent.Text = String.Format(Prop.Strings.percentFmt, (int) (_progress * 100));
			}
		}

		private void cancelClick(object sender, RoutedEventArgs e) {
			// Nothing changes unless the user confirms; the bar then stays indeterminate until the
			// listener raises Terminated.
			if (TerminateConfirm.show()) {
				_terminating = true;
				App.Listener.stop();
				this.searchPercent.Text = Prop.Strings.cancelLastItem;
				this.searchProgress.IsIndeterminate = true;
			}
		}

		private void Listener_Terminated() {
			TerminateConfirm.cancel();
			// A Terminated event that follows no confirmed cancel leaves the panel as it is.
			if (_terminating) {
				_terminating = false;
				this.progressPanel.Visibility = Visibility.Hidden;
				this.searchTxt.Visibility = Visibility.Visible;
				App.MainWnd.showPanel(PanelTypes.Drop);
				App.MainWnd.DropPanel.enableLocationsPanel();
				App.MainWnd.State = MainWindow.States.BeforeSearchWithLocations;
			}
		}
	}

	// ============================================================================

	public partial class FinalResults: Grid {
		public FinalResults() {
			this.InitializeComponent();
		}

		private void newScanClick(object sender, RoutedEventArgs e) {
			App.MainWnd.State = MainWindow.States.BeforeSearch;
		}

		private void restoreClick(object sender, RoutedEventArgs e) {
			this.restoreButton.Content = Prop.Strings.restoring;
			this.restoreButton.IsEnabled = false;
			this.newScanButton.Visibility = Visibility.Hidden;
			this.throbber.Visibility = Visibility.Visible;
			this.resultPanel.Visibility = Visibility.Collapsed;
			// The file names are copied on the UI thread, so the worker thread reads only this
			// list and not the restoration point.
			List<string> files = this._restorationPoint.FilesToRestore.Select(x => x.Filename).ToList();
			Thread t = new Thread(() => this.restore(files));
			t.Start();
		}

		/// <summary>
		/// Runs on the worker thread; a null or empty list gives a count of 0 and leads
		/// finalizeRestore to its error path.
		/// </summary>
		internal void restore(List<string> toRestore) {
			bool allRestored = true;
			int restoreCount = 0;
			if ((toRestore != null) && (toRestore.Count > 0)) {
				restoreCount = Undelete.Restore(toRestore, out allRestored);
			}
			Utils.execInDispatcher(() => finalizeRestore(restoreCount, allRestored));
		}

		private void finalizeRestore(int restoreCount, bool allRestored) {
			this.throbber.Visibility = Visibility.Hidden;
			// At least one restored file hands the restoration point back to the results view;
			// zero shows an error and returns to a new search.
			if (restoreCount > 0) {
				App.MainWnd.getPanel<SearchResultsView>(MainWindow.Panels.SearchResults).onRestoreFinished(this._restorationPoint, allRestored);
			} else {
				TerminateConfirm.showWithoutActions(Prop.Strings.errNoneFilesRestore);
				App.MainWnd.State = MainWindow.States.BeforeSearch;
			}
		}

		internal void showNoDups() {
			this.titleText.Text = Prop.Strings.noDupsText;
			this.resultPanel.Visibility = Visibility.Collapsed;
			this.restoreButton.Visibility = Visibility.Hidden;
			this.newScanButton.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Set by showResult and read by restoreClick, so showResult has to run before a restore
		/// can start.
		/// </summary>
		private RestorationPoint _restorationPoint;

		internal void showResult(RestorationPoint restorationPoint) {
			this._restorationPoint = restorationPoint;
			this.titleText.Text = Prop.Strings.allDuplicatesText;
			this.resultPanel.Visibility = Visibility.Visible;
			this.resultText.Text = SizeNomination.makeString(restorationPoint.RemovedSize);
			this.restoreButton.Visibility = Visibility.Visible;
			this.newScanButton.Visibility = Visibility.Visible;
			this.restoreButton.IsEnabled = true;
			this.restoreButton.Content = Prop.Strings.restore;
			App.MainWnd.State = MainWindow.States.RemoveResult;
		}
	}

	// ============================================================================

	public partial class DupsSetsPanel: UserControl {
		/// <summary>
		/// Registered read-only, so only this panel's private setter can swap the storage.
		/// </summary>
		static private DependencyPropertyKey DupsPropKey = DependencyProperty.RegisterReadOnly(
			nameof(Dups), typeof(DuplicatesStorage), typeof(DupsSetsPanel), new PropertyMetadata(null));

		public DuplicatesStorage Dups
			{ get { return this.GetValue(DupsPropKey.DependencyProperty) as DuplicatesStorage; } private set { this.SetValue(DupsPropKey, value); } }

		public DupsSetsPanel() {
			this.InitializeComponent();

			SelectionsProvider.CriterionChanged += this.onSelectionCriterionChanged;
			SortingProvider.SortingChanged += this.onSortingChanged;
		}

		private void onSortingChanged() {
			if (this.Dups != null) {
				DuplicatesStorage dups = this.Dups;

				// drop SelectedItem before sorting to avoid recursive event chain
				this.Dups = null;

				dups.sort();

				// restore SelectedItem
				this.Dups = dups;

				// Rebinding can leave the selected set off screen, so it is scrolled back into
				// view.
				this._dupsList.ScrollIntoView(this._dupsList.SelectedItem);
			}
		}

		private void onSelectionCriterionChanged() {
			if ( this.Dups != null) {
				// The selected set is kept aside, cleared while files are reselected by the new
				// criterion, and then put back.
				DuplicatesEntity item = this.Dups.SelectedItem;

				this.Dups.SelectedItem = null;
				this.Dups.selectFiles(SelectionsProvider.Criterion, true);
				this.Dups.SelectedItem = item;
			}
		}

		internal void setupView(DuplicatesStorage dups) {
			// Unhooks the previous storage so its later changes no longer update these labels.
			if (this.Dups != null)
				this.Dups.PropertyChanged -= this.onDupsPropertyChanged;
			// Set anew, so the list shows the sets as they are now, also for the same storage.
			this.Dups = null;
			this.Dups = dups;
			if (this.Dups != null)
				this.Dups.PropertyChanged += this.onDupsPropertyChanged;
			this.updateSelectedCount();
			this.updateSelectedSize();
		}

		private void onSortPopupOpened(object sender, EventArgs e) {
			// drop selection each time the popup is opened, to remove background from item previously selected
			this._sortItemsList.SelectedItem = null;
		}

		private void sortItemSelectionChanged(object sender, SelectionChangedEventArgs e) {
			if (this._sortItemsList.SelectedItem == null)
				return;
			this._sortPopup.IsOpen = false;

			if (this._sortItemsList.SelectedItem is SortPopupItemBase item)
				SortingProvider.processItemSelection(item);
		}

		private void onDupsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			// Only changes to the selected count or size refresh the labels; other properties are
			// ignored.
			switch (e.PropertyName) {
				case nameof(Dups.SelectedCount):
					this.updateSelectedCount();
					break;
				case nameof(Dups.SelectedSize):
					this.updateSelectedSize();
					break;
			}
		}

		private void updateSelectedSize() {
			this._selSizeTxt.Text = SizeNomination.makeString(this.Dups.SelectedSize);
		}

		private void updateSelectedCount() {
			this._selCountTxt.Text = Pluralize.Format("amountFmt", this.Dups.SelectedCount);
		}

		private void moveToBinClicked(object sender, RoutedEventArgs e) {
			App.MainWnd.ResultPanel.deleteSelectedFiles();
		}

		/// <summary>
		/// Sets UI to busy or idle state.<br/>
		/// Busy is used before loading full set of properties to re-use all stuff coming with <see cref="DuplicatesStorage"/>
		/// let it work through this border events.
		/// </summary>
		internal void setPanelsState(bool inAction, string text = null) {
			// While busy the list is disabled and the remove button is swapped for the progress
			// panel; a null text falls back to the removing message.
			this._dupsList.IsEnabled = !inAction;
			this._processPanel.Visibility = inAction ? Visibility.Visible : Visibility.Hidden;
			this._removeButton.Visibility = inAction ? Visibility.Hidden : Visibility.Visible;
			this._progressText.Text = (text != null) ? text : Prop.Strings.removingText;
		}

		private void abortButtonClick(object sender, RoutedEventArgs e) {
			App.MainWnd.ResultPanel.abortDeletion();
		}
	}

	// ============================================================================

	/// <summary>
	/// Provides an MVVM command to open a file browser with the given file preselected.
	/// </summary>
	class SearchFileCommand: ICommand {

		/// <summary>
		/// CanExecute always returns true, so the event is never raised and its accessors do
		/// nothing.
		/// </summary>
		public event EventHandler CanExecuteChanged { add { } remove { } }

		public bool CanExecute(object prm) {
			return true;
		}

		public void Execute(object prm) {
			// Parameters that are not strings are ignored.
			if (prm is string fullName)
				Utils.showFileInExplorer(fullName);
		}

		/// <summary>
		/// One shared instance serves every binding, since the command holds no state.
		/// </summary>
		static internal SearchFileCommand Instance = new SearchFileCommand();
	}

	// ============================================================================
}
