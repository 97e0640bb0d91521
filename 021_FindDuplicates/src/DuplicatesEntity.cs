/*
 * Wraps one group of duplicate files for display, keeping a running count of selected copies and
 * an error flag that WPF bindings observe through PropertyChanged. Each file added through addFile
 * is subscribed to, so toggling a file's IsSelected calls selectionChanged, which adjusts
 * SelectedCount and raises FileSelected. refresh recounts everything from scratch, while
 * selectFiles applies a keep-one rule to the whole list. Both can set _suppressEvents so that
 * counts change without property notifications, and both clear it again in a finally block.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Media;
using ToolboxCommon;

namespace FindDuplicates {
    public class DuplicatesEntity: DuplicatesEntityBase, INotifyPropertyChanged {

        public event PropertyChangedEventHandler PropertyChanged;
        public event Action<FileInfo> FileSelected;

        /// <summary>
        /// Filled lazily from App.Icons on first read, keyed by the first file's name; it stays
        /// null while the list is empty.
        /// </summary>
        ImageSource _icon;
        int _prevSelected;
        int _selected;
        bool _hasErrors;
        /// <summary>
        /// While true, SelectedCount and HasErrors change silently; FileSelected is still raised by
        /// selectionChanged.
        /// </summary>
        bool _suppressEvents;

        public string SizeString { get; }

        public string Name { get; }

        public string Ext { get; }

        public ImageSource Icon {
            get {
                if (_icon == null && Files.Count > 0) {
                    _icon = App.Icons[Files[0].Filename];
                }
                return _icon;
            }
        }

        public int Total => Files.Count;

        public int SelectedCount {
            get => _selected;
            set {
                if (_selected != value) {
                    // The old value is kept for PrevSelected, so going from 2 to 3 leaves
                    // PrevSelected at 2.
                    _prevSelected = _selected;
                    _selected = value;
                    if (!_suppressEvents) {
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedCount)));
                    }
                }
            }
        }

        internal int PrevSelected => _prevSelected;

        public bool HasErrors {
            get => _hasErrors;
            set {
                if (_hasErrors != value) {
                    _hasErrors = value;
                    if (!_suppressEvents) {
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasErrors)));
                    }
                }
            }
        }

        internal DuplicatesEntity(DuplicatesEntityBase entity): base(entity) {
            SizeString = SizeNomination.makeString(Size);
            // With no files, Name and Ext stay null and only a log line records the case.
            if (Files.Count > 0) {
                string filename = Files[0].Filename;
                Name = Path.GetFileName(filename);
                Ext = Path.GetExtension(filename);
            } else {
                Logging.LOG("Abnormal situation: duplicates entity with empty duplicated files list");
            }
        }

        protected override void addFile(FileInfo file) {
            base.addFile(file);
            // Subscribing here lets every added file, including the copies added by createCopy,
            // drive the selection count.
            file.PropertyChanged += onFilePropertyChanged;
        }

        void onFilePropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == nameof(FileInfo.IsSelected)) {
                selectionChanged(sender as FileInfo);
            }
        }

        internal void refresh() {
            try {
                // Set inside try so the finally block clears the flag even if reading a file
                // property throws.
                _suppressEvents = true;
                int selected = 0;
                bool hasErrors = false;
                foreach (var file in Files) {
                    // A remove error on any single file marks the whole group.
                    hasErrors |= file.HasRemoveError;
                    if (file.IsSelected) {
                        ++selected;
                    }
                }
                // Assigning through the setters also moves the old count into PrevSelected, but no
                // PropertyChanged is raised here.
                SelectedCount = selected;
                HasErrors = hasErrors;
            } finally {
                _suppressEvents = false;
            }
        }

        /// <summary>
        /// Sorts _files in place; any other characteristic leaves the order unchanged.
        /// </summary>
        internal void sortFiles(SortCharacteristics sortChar, SortDirections sortDir) {
            switch (sortChar) {
                case SortCharacteristics.Name:
                    if (sortDir == SortDirections.Ascenting) {
                        _files.Sort((x, y) => x.Filename.CompareTo(y.Filename));
                    } else {
                        // Descending order comes from negating the ascending comparison.
                        _files.Sort((x, y) => -x.Filename.CompareTo(y.Filename));
                    }
                    break;
                case SortCharacteristics.FileType:
                    if (sortDir == SortDirections.Ascenting) {
                        _files.Sort((x, y) => x.FileExt.CompareTo(y.FileExt));
                    } else {
                        _files.Sort((x, y) => -x.FileExt.CompareTo(y.FileExt));
                    }
                    break;
            }
        }

        internal void selectionChanged(FileInfo fileInfo) {
            if (fileInfo.IsSelected) {
                // Going through the setter keeps PrevSelected and PropertyChanged in step;
                // FileSelected carries the newly selected file, or null after a deselection.
                ++SelectedCount;
                FileSelected?.Invoke(fileInfo);
            } else {
                --SelectedCount;
                FileSelected?.Invoke(null);
            }
        }

        internal void resetErrorState() {
            _files.ForEach(x => x.HasRemoveError = false);
        }

        internal DuplicatesEntity createCopy() {
            DuplicatesEntity entity = Utils.createClone(this);
            // The clone gets its own list, filled with copied files through addFile so each copy
            // reports its selection to the clone.
            entity._files = new System.Collections.Generic.List<FileInfo>();
            foreach (var file in Files) {
                entity.addFile(file.createCopy());
            }
            // The clone starts with notifications enabled, whatever this entity's flag was.
            entity._suppressEvents = false;
            return entity;
        }

        internal void selectFiles(SelectionCriteria criterion, bool suppressEvents) {
            try {
                _suppressEvents = suppressEvents;
                // Find the "best" file
                FileInfo bestFile = null;
                switch (criterion) {
                    case SelectionCriteria.SelectOldest:
                        // On ties OrderBy keeps list order, so the earliest-listed file wins; an
                        // empty list yields null.
                        bestFile = _files.OrderBy(x => x.LastModified).FirstOrDefault();
                        break;
                    case SelectionCriteria.SelectNewest:
                        bestFile = _files.OrderByDescending(x => x.LastModified).FirstOrDefault();
                        break;
                }
                // Apply the "best" file to whole list
                foreach (var file in _files) {
                    // Every file but the best one is selected, so one copy stays; SelectUnset
                    // clears all, and a criterion the switch does not handle leaves bestFile null,
                    // so all are selected. Example: three files modified at times 1, 2 and 3 under
                    // SelectOldest leave the time-1 file unselected and two selected.
                    file.IsSelected = criterion != SelectionCriteria.SelectUnset && file != bestFile;
                }

                if (suppressEvents) {
                    // With notifications suppressed, the count is recomputed directly and
                    // PrevSelected is made equal to it, so the pair shows no change.
                    _prevSelected = _selected = _files.Count(x => x.IsSelected);
                }
            } finally {
                _suppressEvents = false;
            }
        }
    }
}
