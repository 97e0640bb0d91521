/*
 * Code-behind for a panel that lists the files of one duplicate group, previews the first file and
 * shows how many copies are selected out of the total. Assigning SelectedSet moves the
 * FileSelected subscription from the old group to the new one, rebinds the list and refreshes the
 * counts. Each selection notification can raise a warning when every copy ends up selected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using ToolboxCommon;

namespace FindDuplicates {
    public partial class FilesPanel: UserControl {
        DuplicatesEntity _selectedSet;

        internal IReadOnlyList<FileInfo> Files {
            // Null when ItemsSource is unset or is not an IReadOnlyList of FileInfo.
            get => _filesList.ItemsSource as IReadOnlyList<FileInfo>;
            private set {
                _filesList.ItemsSource = value;
                // Every rebinding resets the preview to the new list's first file.
                updatePreview();
            }
        }

        public FilesPanel() {
            InitializeComponent();
        }

        internal void updatePreview() {
            // Null when there is no list or the list is empty.
            _preview.Filename = Files?.FirstOrDefault()?.Filename;
        }

        public DuplicatesEntity SelectedSet {
            get => _selectedSet;
            internal set {
                // Reassigning the same group does nothing, which also avoids subscribing to it
                // twice.
                if (_selectedSet == value) return;
                if (_selectedSet != null) {
                    _selectedSet.FileSelected -= onFileSelected;
                }

                _selectedSet = value;
                if (_selectedSet != null) {
                    _selectedSet.FileSelected += onFileSelected;
                    Files = _selectedSet.Files;
                } else {
                    Files = null;
                }
                updateSelectedInfo();
            }
        }

        void onFileSelected(FileInfo file) {
            // In some cases we have to warn about all files selection
            if (file != null && _selectedSet.SelectedCount > 0 && _selectedSet.SelectedCount == _selectedSet.Total) {
                App.MainWnd.ResultPanel.showLastSelectedWarnigPopup(file.Title, confirmed => {
                    if (!confirmed) {
                        // Declining deselects the file, and the group's file handler counts
                        // SelectedCount back down before the texts are refreshed.
                        file.IsSelected = false;
                        updateSelectedInfo();
                    }
                });
            }
            updateSelectedInfo();
        }

        void updateSelectedInfo() {
            if (_selectedSet != null) {
                updateSelectedAmount();
            } else {
                // Hidden rather than collapsed, so the texts keep their layout space.
                _selectionTexts.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        void updateSelectedAmount() {
            _selectionTexts.Visibility = System.Windows.Visibility.Visible;
            _selectedTxt.Text = string.Format(Properties.Strings.selectedNum, _selectedSet.SelectedCount);
            _copiesTxt.Text = string.Format(Properties.Strings.copiesNum, _selectedSet.Total);
        }

    }
}
