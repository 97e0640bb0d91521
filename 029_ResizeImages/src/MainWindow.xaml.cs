/*
 * The main window builds three panels: Drop, Preferences with the output-folder combo, and About.
 * It sends file drags and Ctrl+V to the drop panel and keeps the drop panel's size in App.Prefs.
 * The constructor applies the stored width, and the stored height is applied each time the Drop
 * panel is switched in, while the other panels fit their content. Dragging, dropping and pasting
 * are refused while a resize is in progress. On closing, the size is saved under set conditions
 * and then the drop panel is force-closed.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ToolboxCommon;
using ResizeImages.Properties;

namespace ResizeImages
{
    /// <summary>
    /// Main window: hosts <see cref="DropPanel"/> at the stored size, takes dropped and pasted
    /// images; the output folder in the preferences; about.
    /// </summary>
    public partial class MainWindow : ToolMainWindow
    {
        private readonly DropPanel _dropPanel = new DropPanel();

        public MainWindow() : base(PanelTypes.Drop)
        {
            InitializeComponent();
            // The user can size the window around the drop panel, and OnClosing stores that size.
            ResizeMode = ResizeMode.CanResize;
            Width = App.Prefs.WindowSize.Width;
        }

        protected override void preparePanels(ToolPanelCollection panels)
        {
            _dropPanel.dropFileCanvas.CanvasDescription = Strings.dropImages;
            _dropPanel.dropFileCanvas.CanvasAction = Strings.addImages;
            // Newly added files switch the drop panel from its drop area to the file list and
            // settings.
            _dropPanel.NewFilesAdded += _dropPanel.showDropListAndSettings;
            _dropPanel.ReturnedToDropPanel += () => { };
            _dropPanel.showDropPanel();
            panels.add(PanelTypes.Drop, _dropPanel);
            var folder = new SaveComboPanel { FolderPrefs = App.FolderPrefs, Margin = new Thickness(12) };
            folder.prepareComboBox();
            panels.add(PanelTypes.Preferences, folder);
            panels.add(PanelTypes.About, new AboutPanel());
        }

        /// <summary>
        /// The drop panel keeps the size the user gave the window; the other panels fit their content.
        /// </summary>
        protected override void makeSizeToContentAfterSwitch(int panelIndex)
        {
            if (getPanelIdByIndex(panelIndex) != (int)PanelTypes.Drop)
            {
                base.makeSizeToContentAfterSwitch(panelIndex);
                return;
            }
            // Manual sizing stops WPF from fitting the window to the drop panel's content, so the
            // stored height stays.
            SizeToContent = SizeToContent.Manual;
            Height = App.Prefs.WindowSize.Height;
        }

        private void MainWindow_DragOver(object sender, DragEventArgs e)
        {
            // Only file drops get the Copy effect, and only when no resize is running. Anything
            // else shows the no-drop cursor.
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) && !_dropPanel.IsResizeInProgress ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        }

        private void MainWindow_Drop(object sender, DragEventArgs e)
        {
            if (_dropPanel.IsResizeInProgress)
                return;
            // The Drop panel is shown first, so files dropped while Preferences or About is open
            // still reach the list.
            showPanel(PanelTypes.Drop);
            _dropPanel.dropAction(sender, e);
        }

        private void MainWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The modifiers must be exactly Ctrl, so Ctrl+Shift+V is not taken. Keys coming from a
            // TextBox are left alone so normal pasting into text fields keeps working.
            if (e.Key == Key.V && Keyboard.Modifiers == ModifierKeys.Control && !(e.OriginalSource is TextBox) && !_dropPanel.IsResizeInProgress)
            {
                showPanel(PanelTypes.Drop);
                _dropPanel.DoPaste();
                e.Handled = true;
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The size is saved only from the Drop panel in the Normal state, so a maximised size
            // or a panel fitted to content never replaces the user's size.
            if (getCurrentPanelID() == (int)PanelTypes.Drop && WindowState == WindowState.Normal)
                App.Prefs.WindowSize = new Size(ActualWidth, ActualHeight);
            _dropPanel.ForceClose();
            base.OnClosing(e);
        }
    }
}
