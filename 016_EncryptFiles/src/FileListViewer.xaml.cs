using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace EncryptFiles
{
    /// <summary>
    /// FileSize is display text and is passed on to each entry unchanged.
    /// </summary>
    public class FileView
    {
        public string Path { get; set; }
        public string FileSize { get; set; }
    }

    /// <summary>
    /// Interaction logic for FileListViewer.xaml
    /// </summary>
    public partial class FileListViewer : UserControl
    {
        /// <summary>
        /// this event is called whenever continuing processing could be unsafe (as (e)  a file was removed)
        /// </summary>
        public event Action OnFilesChanged;

        public FileListViewer()
        {
            InitializeComponent();
        }

        public void AddFiles(List<FileView> files)
        {
            InitializeComponent();
            // Each call replaces the whole list rather than appending to it, so an empty list
            // leaves the panel empty.
            filesList.Items.Clear();
            foreach (var f in files)
            {
                var file = new FileViewer(f.Path, f.FileSize);
                file.OnRemoveFromList += FileViewer_OnRemoveFromList;
                filesList.Items.Add(file);
            }
        }

        private void FileViewer_OnRemoveFromList(FileViewer fileView)
        {
            // The entry is removed before the event fires, so handlers already see the shortened
            // list.
            filesList.Items.Remove(fileView);
            OnFilesChanged?.Invoke();
        }
    }
}
