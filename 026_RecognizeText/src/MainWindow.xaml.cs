/*
 * The main window of RecognizeText, built from two stacked panels of which only one is visible at
 * a time. An image can come from the open dialog, a drag and drop, or Ctrl+V. loadImage reads a
 * file and showImage then swaps to the recognize panel with its selection view. The preferences
 * panel stores the language quality and passes it straight to the recognize panel. Key handling
 * lets Esc go back from the result to the image, or sends Esc and Delete to the image selector.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using ToolboxCommon;
using RecognizeText.Properties;

namespace RecognizeText
{
    /// <summary>
    /// Main window: the drop area until an image is loaded, then the image with its selection, the
    /// language and the result; preferences and about.
    /// </summary>
    public partial class MainWindow : ToolMainWindow
    {
        private readonly MainPanel _mainPanel = new MainPanel();
        private readonly RecognizePanel _recognizePanel = new RecognizePanel { Visibility = Visibility.Collapsed };

        public MainWindow() : base(PanelTypes.Drop)
        {
            InitializeComponent();
            // Only the width is applied here; the stored height sizes the drop grid in
            // preparePanels.
            Width = App.Prefs.WindowSize.Width;
        }

        protected override void preparePanels(ToolPanelCollection panels)
        {
            _mainPanel.dropFileCanvas.CanvasDescription = Strings.dropImage;
            _mainPanel.dropFileCanvas.CanvasAction = Strings.openImage;
            _mainPanel.dropFileCanvas.ButtonClick += openImage;
            // The window's chrome (title bar and top panel) takes 72 of the stored height.
            var main = new Grid { Height = App.Prefs.WindowSize.Height - 72 };
            // Both panels share the grid's single cell, and their Visibility decides which one
            // shows; with a stored height of 600 the grid is 528 high.
            main.Children.Add(_mainPanel);
            main.Children.Add(_recognizePanel);
            panels.add(PanelTypes.Drop, main);

            var prefs = new PrefPanel();
            prefs.chkUseHighQualityLang.IsChecked = App.Prefs.UseHighQualityLanguage;
            // A change is saved at once and applied to the recognize panel without waiting for the
            // next recognition.
            prefs.OnUseHighQualityChanged += high =>
            {
                App.Prefs.UseHighQualityLanguage = high;
                _recognizePanel.changeQuality(high);
            };
            panels.add(PanelTypes.Preferences, prefs);
            panels.add(PanelTypes.About, new AboutPanel());
        }

        private void openImage()
        {
            // The second filter entry, *.*, lets any file be chosen; loadImage then decides
            // whether it can be read.
            var dlg = new OpenFileDialog { Filter = "Images|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff|*.*|*.*" };
            if (dlg.ShowDialog().GetValueOrDefault())
                loadImage(dlg.FileName);
        }

        /// <summary>
        /// Shows the image for a new selection; the drop area stays when it cannot be read.
        /// </summary>
        private void loadImage(string fileName)
        {
            // Switching to the drop panel first makes a new image show even when preferences or
            // about was open.
            showPanel(PanelTypes.Drop);
            // When LoadImage returns false, the main panel is left as it was.
            if (_recognizePanel.LoadImage(fileName))
                showImage();
        }

        private void showImage()
        {
            _mainPanel.Visibility = Visibility.Collapsed;
            _recognizePanel.Visibility = Visibility.Visible;
            // Any earlier result is hidden so the new image opens in selection mode.
            _recognizePanel.resultPanel.Visibility = Visibility.Collapsed;
            _recognizePanel.extractTextPanel.Visibility = Visibility.Visible;
        }

        private void MainWindow_DragOver(object sender, DragEventArgs e)
        {
            // Only file drops are accepted, and they are shown as a copy.
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        }

        private void MainWindow_Drop(object sender, DragEventArgs e)
        {
            // The main panel handles the drop first; then only the first dropped path is loaded,
            // and only if it names an existing file.
            _mainPanel.dropAction(sender, e);
            var files = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (files != null && files.Length > 0 && File.Exists(files[0]))
                loadImage(files[0]);
        }

        private void MainWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape && _recognizePanel.resultPanel.IsVisible)
            {
                // Back from the text to the image, for another selection.
                showImage();
                e.Handled = true;
            }
            else if ((e.Key == Key.Escape || e.Key == Key.Delete) && _recognizePanel.IsVisible && !(e.OriginalSource is TextBox))
            {
                // Esc or Delete goes to the selector only when no result is shown and focus is not
                // in a TextBox, so editing keys in the result text still work.
                _recognizePanel.extractTextPanel.ImageSelector.OnEscDelPressed();
                e.Handled = true;
            }
            else if (e.Key == Key.V && Keyboard.Modifiers == ModifierKeys.Control && !(e.OriginalSource is TextBox))
            {
                // A copied image, or a copied image file.
                if (Clipboard.ContainsImage())
                {
                    // A clipboard bitmap is set on the extract panel directly, with no file and no
                    // LoadImage check.
                    showPanel(PanelTypes.Drop);
                    _recognizePanel.extractTextPanel.ImageText = Clipboard.GetImage();
                    showImage();
                }
                else if (Clipboard.ContainsFileDropList() && Clipboard.GetFileDropList().Count > 0)
                {
                    // Only the first file of the copied list is used.
                    loadImage(Clipboard.GetFileDropList()[0]);
                }
                // Ctrl+V is marked handled even when the clipboard has neither an image nor files.
                e.Handled = true;
            }
        }
    }
}
