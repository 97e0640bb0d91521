/*
 * Represents one file on disk by its path. Its name, extension and UTC last-write time are read
 * once at construction. It also has two flags that raise PropertyChanged only when their value
 * actually changes, and DuplicatesEntity listens for IsSelected to keep its selected count.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;

namespace FindDuplicates {
    public class FileInfo: INotifyPropertyChanged {

        public event PropertyChangedEventHandler PropertyChanged;

        public string Title { get; }

        public string Filename { get; }

        public string FileExt { get; }

        public DateTime LastModified { get; }

        bool _selected;
        bool _hasRemoveError;
        public ICommand SearchCommand => SearchFileCommand.Instance;

        public bool IsSelected {
            get => _selected;
            set {
                if (_selected != value) {
                    _selected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                }
            }
        }
        public bool HasRemoveError {
            get => _hasRemoveError;
            set {
                if (_hasRemoveError != value) {
                    _hasRemoveError = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasRemoveError)));
                }
            }
        }

        internal FileInfo(string filename) {
            Filename = filename;
            Title = Path.GetFileName(Filename);
            FileExt = Path.GetExtension(Filename);
            // Read only here, so later changes on disk are not seen; selectFiles orders files by
            // this value.
            LastModified = File.GetLastWriteTimeUtc(filename);
        }

        internal FileInfo createCopy() => ToolboxCommon.Utils.createClone(this);
    }
}
