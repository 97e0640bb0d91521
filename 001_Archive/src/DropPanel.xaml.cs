/*
 * Panel where the user gathers files to archive before starting a run. Files arrive by Ctrl+V
 * paste, by drag and drop or through the open button. Every path goes through
 * App.MainWnd.addSingleItem, which rejects duplicates and switches between the empty drop canvas
 * and the file list. The archive button hands the listed paths to App.MainWnd.runArchivation.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using ToolboxCommon;

namespace Archive
{
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    public partial class DropPanel
    {
        public DropPanel()
        {
            InitializeComponent();
        }

        public void MainPanel_KeyDown(object sender, KeyEventArgs e)
        {
            // Either Ctrl key counts. Only file lists on the clipboard are pasted, and other
            // clipboard content is ignored.
            if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.V)
                {
                    if (Clipboard.ContainsFileDropList())
                    {
                        string[] path = (string[])Clipboard.GetData(System.Windows.DataFormats.FileDrop);

                        foreach (string file in path)
                        {
                            addSingleFileItems(file);
                        }
                    }
                }                
            }
        }

        internal void pasteCanvasDrop(IDataObject dataObj)
        {
            if (dataObj.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                // The animation is stopped after the loop in every case, including when the data
                // holds no file drop.
                dropFileCanvas.startDragAnimation();
                foreach (string file in (string[])dataObj.GetData(System.Windows.DataFormats.FileDrop))
                    addSingleFileItems(file);
            }
            this.dropFileCanvas.stopDragAnimation();
        }


        public void clearPanel()
        {
            // Restores the empty state, with the list hidden and the drop canvas shown. It is
            // called after a run has been started.
            this.droplist.FilesPanel.Children.Clear();
            this.droplist.Visibility =  Visibility.Collapsed;
            this.dropFileCanvasGrid.Visibility = Visibility.Visible;
        }

        private void addSingleFileItems(string file)
        {
            // Add as child
            App.MainWnd.addSingleItem(file);
        }

        private void onDragLeave(object sender, DragEventArgs e)
        {
            dropFileCanvas.stopDragAnimation();
        }

        private void onOpenButtonClick()
        {
            App.MainWnd.onOpenButtonClick();
        }

        // start archiving
        private void btnArchiveClick()
        {
            // An empty list starts nothing. Paths are read in panel order, and since new items are
            // inserted at index 0, the most recently added file comes first.
            if (droplist.FilesPanel.Children.Count == 0)
                return;

            string[] filePaths = new string[droplist.FilesPanel.Children.Count];

            int i = 0;
            foreach (SingleFileItem val in droplist.FilesPanel.Children)
            {
                filePaths[i++] = val.FullFilePath;
            }

            App.MainWnd.runArchivation(filePaths);
        }

        private void clearAllClick()
        {
            droplist.FilesPanel.Children.Clear();
            dropFileCanvasGrid.Visibility = Visibility.Visible;
            droplist.Visibility = Visibility.Collapsed;
        }

        private void onAddNewItemClicked()
        {
            App.MainWnd.onOpenButtonClick();
        }
    }
}
