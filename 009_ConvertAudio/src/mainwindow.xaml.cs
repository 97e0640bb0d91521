/*
 * Main window of an audio conversion tool. It takes media files from a file dialog, a clipboard
 * paste or drag-and-drop and hands each path to a shared ConversionsManager, which creates a
 * ConvertEngine for it. One loaded file gets a SingleConvertProgressItem, and several files loaded
 * together share one MultiConvertProgressItem; both go into the Progress panel's converting list.
 * Engine completion and failure events run on the dispatcher and move items from the converting
 * list into the past-conversions list, appending a ConversionFile to App.Prefs.PastConversions.
 * That history is rebuilt on startup and saved when the window closes. Whenever both lists end up
 * empty, the Progress tab is disabled and the Drop panel is shown again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using System.Media;
using System.IO;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Shell;
using ToolboxCommon;
using ToolboxCommon.Controls;
using ToolboxCommon.License;
using ConvertCommon;
using System.Windows.Media;

namespace ConvertAudio
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : ToolMainWindow
	{
        /// <summary>
        /// Static list of entries for items still converting. Single items add the engine's
        /// VideoFile and multi items add TotalFilesTitle, while RemoveConversion removes by the
        /// item's FilePath or FolderPath.
        /// </summary>
        public static List<string> videosToConvert = new List<string>();
        /// <summary>
        /// The manager whose overall progress drives the taskbar and whose cancelAll is used by
        /// Cancel All and on closing. Every engine created by the load methods comes from this
        /// instance.
        /// </summary>
        private ConversionsManager conversions = new ConversionsManager();

        public MainWindow()
            : this(PanelTypes.Undefined)
        {
            InitializeComponent();
        }

        public MainWindow(PanelTypes type)
            : base(type)
        {
            InitializeComponent();
            // Saved history enables the Progress tab at startup and rebuilds one item per stored
            // entry.
            if (App.Prefs.PastConversions.Count > 0)
            {
                enableTopPanelButton(PanelTypes.Progress, true);
                AddToPastConversionList();
            }
            conversions.OverallProgressChanged += Conversions_OverallProgressChanged;
        }
        /// <summary>
        /// Maps the manager's overall state to a taskbar state: Analyzing gives Indeterminate,
        /// Converting gives Normal, Failed gives Error, and any other state leaves None. The update
        /// is marshalled through Utils.execInDispatcher because WPF window objects may only be
        /// touched on the UI thread.
        /// </summary>
        private void Conversions_OverallProgressChanged(object sender, double progress, ConversionsManager.OverallState state)
        {
            TaskbarItemProgressState taskState = TaskbarItemProgressState.None;
            switch (state)
            {
                case ConversionsManager.OverallState.Analyzing: taskState = TaskbarItemProgressState.Indeterminate; break;
                case ConversionsManager.OverallState.Converting: taskState = TaskbarItemProgressState.Normal; break;
                case ConversionsManager.OverallState.Failed: taskState = TaskbarItemProgressState.Error; break;
            }
            Utils.execInDispatcher(() =>
            {
                // A fresh TaskbarItemInfo replaces the previous one on each event. The same
                // progress value is also forwarded to the agent, and both steps are skipped while
                // there is no main window.
                var tii = new TaskbarItemInfo() { ProgressState = taskState, ProgressValue = progress };
                if (Application.Current.MainWindow != null)
                {
                    Window.GetWindow(Application.Current.MainWindow).TaskbarItemInfo = tii;
                    ((App)Application.Current).sendProgressToAgent(progress);
                }
            });
        }

        public void AddToPastConversionList()
        {
            List<ConversionFile> list = App.Prefs.PastConversions;
            
            // Walks the stored list backwards, so the last saved entry is added to the panel
            // first. For example, a stored list [A, B, C] produces items in the order C, B, A.
            // Entries whose AudioPath no longer exists are kept but marked invalid.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                ConversionFile file = list[i];
                if (!FileUtils.FileOrDirectoryExists(file.AudioPath))
                {
                    file.IsInvalid = true;
                }

                onFileLoadFromRegistry(file);
            }
        }

        /// <summary>
        /// Registers the four panels. Progress starts disabled here; it is enabled when stored
        /// history is loaded in the constructor or when a file is loaded.
        /// </summary>
        protected override void preparePanels(ToolPanelCollection panels)
        {
            DropPanel dp = new DropPanel();
            
            // Register to the button of the panel
            dp.dropFileCanvas.ButtonClick += onDropFileCanvasButtonClick;
            
            // Add the panel, specify which types it support, add some appropriate information
            panels.add(PanelTypes.Drop, dp, Properties.Strings.tabDropTooltip);
            // Caps the Drop panel's height at 385.
            panels.setPanelMaxHeight(dp, 385);

            // The flag tells the panel whether stored history exists at construction time.
            ProgressPanel pp = new ProgressPanel(App.Prefs.PastConversions.Count > 0);
            pp.OnClickAllClicked += onProgressPanelClickAllClicked;
            // Clear All on this panel calls back into clearAll, which only switches the view.
            panels.add(PanelTypes.Progress, pp);
            // Make it initially disabled, since we do not have anything to display there
			enableTopPanelButton(PanelTypes.Progress, false);
            // About and Preferences panels need no event wiring here.
            panels.add(PanelTypes.About, new AboutPanel());
            panels.add(PanelTypes.Preferences, new PrefPanel());

            // If conversions are not registered we want to make sure the application
            // will show the Pref Panel and not the tabs.
            if (!LicenseManager.License.IsValid())
            {
                switchTopPanel(false);
            }
        }

        /// <summary>
        /// Rebuilds one history item from a stored ConversionFile, with isMultiFiles choosing the
        /// item type. Each item gets itself as CommandParameter on its close button and remove
        /// menu, so the shared handlers can tell which item was clicked. Remove-all on a history
        /// item goes to the panel's ClearAllAction.
        /// </summary>
        private void onFileLoadFromRegistry(ConversionFile file)
        {
            bool isMulti = file.isMultiFiles;
            if (!isMulti)
            {
                SingleConvertProgressItem sci = new SingleConvertProgressItem(file);
                sci.OnContextMenuOpened += Sci_OnContextMenuOpened;
                
                if (sci != null)
                {
                    sci.IsInvalid = file.IsInvalid;
                    // The stored ConvertStatus is restored as the item's percentage, and its
                    // invalid flag comes from the existence check done by AddToPastConversionList.
                    sci.PercentValue = file.ConvertStatus;
                    sci.AddOnCancelAction(CloseConversionBtn_Click);
                    sci.closeConversionBtn.CommandParameter = sci;
                    sci.MouseDoubleClick += Sci_MouseDoubleClick;
                    sci.menuRemoveFromlist.CommandParameter = sci;
                    sci.menuRemoveFromlist.Click += MenuRemoveFromlist_Click;
                    sci.menuRemoveAll.Click += clearAllBtnClick;
                    progressPanel.spPastConversions.Children.Add(sci);
                }
            }
            else
            {
                MultiConvertProgressItem mcp = new MultiConvertProgressItem(file);
                mcp.OnContextMenuOpened += Sci_OnContextMenuOpened;
                
                if (mcp != null)
                {
                    mcp.IsInvalid = file.IsInvalid;
                    // For multi items the stored status is restored as total progress, and the
                    // close button is wired through Click rather than AddOnCancelAction.
                    mcp.TotalFileProgress = file.ConvertStatus;
                    mcp.closeConversionBtn.CommandParameter = mcp;
                    mcp.closeConversionBtn.Click += CloseConversionBtn_Click;
                    mcp.MouseDoubleClick += Sci_MouseDoubleClick;
                    mcp.menuRemoveFromlist.CommandParameter = mcp;
                    mcp.menuRemoveFromlist.Click += MenuRemoveFromlist_Click;
                    mcp.menuRemoveAll.Click += clearAllBtnClick;
                    progressPanel.spPastConversions.Children.Add(mcp);
                }             
            }
        }

        private void clearAllBtnClick(object sender, RoutedEventArgs e)
        {
            progressPanel.ClearAllAction(sender, e);
        }

        private void onProgressPanelClickAllClicked()
        {
            clearAll();
        }

        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Either Ctrl key together with V pastes files from the clipboard.
            if ((e.KeyboardDevice.IsKeyDown(Key.LeftCtrl)
                || e.KeyboardDevice.IsKeyDown(Key.RightCtrl)))
            {
                if (e.Key == Key.V)
                {
                    DoPaste();
                }
            }
        }

        /// <summary>
        /// The Browse button opens a multi-select file dialog. Its filter is built from
        /// ConvertEngine.VIDEO_AUDIO_FORMATS; for example, entries ".mp4" and ".mp3" give "Media
        /// Files |*.mp4;*.mp3;".
        /// </summary>
        private void onDropFileCanvasButtonClick()
        {
            // The drop animation runs while the dialog is open and is stopped on both the OK and
            // the cancel path.
            dropPanel.dropFileCanvas.startDragAnimation();
            var dlg = new OpenFileDialog();
            string filter = "Media Files |";
            foreach (var v in ConvertEngine.VIDEO_AUDIO_FORMATS)
            {                
                filter += "*"+v+";";                
            }
            dlg.Filter = filter;
            dlg.Multiselect = true;
            if (dlg.ShowDialog().GetValueOrDefault())
            {
               // Several selected files become one multi item without per-file checks. A single
               // file goes through LoadFile, which validates it first.
               if (dlg.FileNames.Length > 1)
                {
                    LoadFiles(dlg.FileNames);
                }
                else
                {
                    LoadFile(dlg.FileNames[0]);
                }
            }

            dropPanel.dropFileCanvas.stopDragAnimation();
        }

        public void DoPaste()
        {
            dropPanel.dropFileCanvas.startDragAnimation();
            // Only file-drop data is read. A null or empty result stops the animation and returns
            // without loading anything.
            string[] files = (string[])Clipboard.GetData(DataFormats.FileDrop);
            if (files == null || files.Length == 0)
            {
                dropPanel.dropFileCanvas.stopDragAnimation();
                return;
            }
            if (files.Length == 1)
            {
                LoadFile(files[0]);
            }
            else
            {
                LoadFiles(files);
            }
            dropPanel.dropFileCanvas.stopDragAnimation();
        }

        #region Convenient properties
        /// <summary>
        /// Looked up from the panel collection on every access rather than cached.
        /// </summary>
        private DropPanel dropPanel
        {
            get { return getPanel<DropPanel>(PanelTypes.Drop); }
        }

        public ProgressPanel progressPanel
        {
            get { return getPanel<ProgressPanel>(PanelTypes.Progress); }
        }
        #endregion

        #region Drag and Drop

        #region Dragging Methods
        /// <summary>
        /// Only file-drop payloads are accepted; anything else is rejected on DragEnter and ignored
        /// on Drop.
        /// </summary>
        private bool checkDragType(IDataObject data)
        {
            if (!data.GetDataPresent(DataFormats.FileDrop))
            {
                return false;
            }
            
            return true;
        }

        private void MainWindow_DragOver(object sender, System.Windows.DragEventArgs e)
        {
            // When the source offers exactly the Link effect, the effect is overridden to None and
            // the cursor is hidden while dragging over the window.
            if (e.AllowedEffects == DragDropEffects.Link)
            {
                e.Effects = DragDropEffects.None;
                Mouse.SetCursor(Cursors.None);
            }
        }

        private void MainWindow_DragEnter(object sender, System.Windows.DragEventArgs e)
        {
            // Highlights the window border for any drag. DragLeave, which Drop also calls,
            // restores the system border brush.
            BorderBrush = FindResource("HighlightWindowBorder") as SolidColorBrush;
            if (checkDragType(e.Data))
            {
                dropPanel.dropFileCanvas.startDragAnimation();
                // Link is the effect offered for accepted file drops.
                e.Effects = DragDropEffects.Link;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        private void MainWindow_DragLeave(object sender, DragEventArgs e)
        {
            Window.GetWindow(this).BorderBrush = SystemColors.ActiveBorderBrush;
            dropPanel.dropFileCanvas.stopDragAnimation();
        }

        private void MainWindow_Drop(object sender, System.Windows.DragEventArgs e)
        {
            // Calling DragLeave first restores the border and stops the animation before the files
            // are loaded.
            MainWindow_DragLeave(sender, e);
            if (checkDragType(e.Data))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                // Mirrors the dialog path: several files share one multi item, and a single file
                // goes through LoadFile.
                if (files.Length > 1)
                {
                    LoadFiles(files);
                }
                else
                {
                    LoadFile(files[0]);
                }
            }
        }
        #endregion

        /// <summary>
        /// Creates one engine per path with the preferred container cast to int, then shows them
        /// all in one multi item. Unlike LoadFile, it runs no size or extension check and attaches
        /// no per-engine handlers; moving the item to history relies on the multi item's
        /// OnCompletion.
        /// </summary>
        public void LoadFiles(string[] files)
        {
            List<ConvertEngine> engines = new List<ConvertEngine>();
            foreach (var v in files)
            {
                ConvertEngine ngin = conversions.AddGrabber(v, (int)App.Prefs.Container, false);
                engines.Add(ngin);
            }
            onFileLoadToGrabber(engines);
        }

        /// <summary>
        /// Validates a single file in order: engine creation, empty file, then an extension missing
        /// from VIDEO_AUDIO_FORMATS. Each failure logs a status and returns before any handler or
        /// progress item is added. A null engine only beeps, while the other failures show the
        /// conversion-failed message.
        /// </summary>
        public void LoadFile(string fileName)
        {
            ConvertEngine ce = conversions.AddGrabber(fileName, (int)App.Prefs.Container, false);
            if (ce == null)
            {
                CEP.log(CEP.ACTION_STOP, null, new CEPDictionary() { { "Status", "Failed" } });
                SystemSounds.Beep.Play();
                return;
            }
            try
            {
                FileInfo srcFile = new FileInfo(fileName);
                // A zero-length file is logged as CorruptedVideo.
                if (srcFile.Length == 0)
                {
                    CEP.log(CEP.ACTION_STOP, null, new CEPDictionary() { { "Status", "CorruptedVideo" } });
                    MsgBox.showModal(String.Format(Properties.Strings.errFailConversion, fileName),
                        Properties.Strings.errFailConversionDesc, MsgBoxButton.OK, MsgBoxImage.Warning);
                    return;
                }
                else
                    // checking if the file is supported
                    if (!ConvertEngine.VIDEO_AUDIO_FORMATS.Contains(srcFile.Extension.ToLower()))
                    {
                        CEP.log(CEP.ACTION_STOP, null, new CEPDictionary() { { "Status", "UnknownFormat" } });
                        MsgBox.showModal(String.Format(Properties.Strings.errFailConversion, fileName),
                            Properties.Strings.errFailConversionDesc, MsgBoxButton.OK, MsgBoxImage.Warning);
                        return;
                    }
            }
            catch (Exception ex)
            {
                // Any exception while reading the file's info, such as an invalid path, is logged
                // as ErrorUnknown.
                CEP.log(CEP.ACTION_STOP, null, new CEPDictionary() { { "Status", "ErrorUnknown" } });
                MsgBox.showModal(String.Format(Properties.Strings.errFailConversion, fileName),
                    Properties.Strings.errFailConversionDesc, MsgBoxButton.OK, MsgBoxImage.Warning);
                return;
            }
            // Reached only when every check passed; the Progress tab is enabled and brought to the
            // front.
            enableTopPanelButton(PanelTypes.Progress, true);
            showPanel(PanelTypes.Progress);

            // Handlers are attached before the item is built, so completion and failure events for
            // this engine reach the window's move and failure logic.
            ce.OnConversionFailed += Grabber_OnSingleConversionFailed;
            ce.OnConversionCompleted += Grabber_OnConversionCompleted;
            onFileLoadToGrabber(new List<ConvertEngine>() { ce });
        }

        private void onFileLoadToGrabber(List<ConvertEngine> cve)
        {
            // A one-element list becomes a single item; any other count becomes a multi item.
            if (cve.Count == 1)
            {
                loadSinglePanel(cve[0]);
            }
            else
            {
                loadMultiPanel(cve);
            }
        }

        /// <summary>
        /// Builds the active multi item. Its remove menu is labelled as a cancel, and remove-all is
        /// routed to MenuRemoveAll_Click, which cancels all running conversions.
        /// </summary>
        private void loadMultiPanel(List<ConvertEngine> multiFileGrabbers)
        {
            var mcp = new MultiConvertProgressItem(multiFileGrabbers);

            enableTopPanelButton(PanelTypes.Progress, true);
            showPanel(PanelTypes.Progress);

            mcp.menuRemoveFromlist.Header = ConvertCommon.Properties.Strings.cancelConversion;
            mcp.menuRemoveFromlist.CommandParameter = mcp;
            mcp.menuRemoveFromlist.Click += MenuRemoveFromlist_Click;
            mcp.closeConversionBtn.CommandParameter = mcp;
            mcp.closeConversionBtn.Click += CloseConversionBtn_Click;
            mcp.MouseDoubleClick += Sci_MouseDoubleClick;
            mcp.menuRemoveAll.CommandParameter = mcp;
            mcp.menuRemoveAll.Click += MenuRemoveAll_Click;
            // The item reports its own completion; Mcp_OnCompletion then moves it into history.
            mcp.OnCompletion += Mcp_OnCompletion;
            MainWindow.videosToConvert.Add(mcp.TotalFilesTitle);
            progressPanel.spConvertingVideoItems.Children.Add(mcp);
        }

        private void Mcp_OnCompletion(MultiConvertProgressItem mcp)
        {
            // The stop action is logged before the null check, so it is logged even when no item
            // is passed.
            CEP.log(CEP.ACTION_STOP, null, null);

            if (mcp == null)
            {
                return;
            }
            MoveMultiPanelToCompleted(mcp);
        }

        /// <summary>
        /// Builds the active single item. Its context-menu handler relabels the menu entries
        /// depending on which list the item currently sits in.
        /// </summary>
        private void loadSinglePanel(ConvertEngine cve)
		{
            var sci = new SingleConvertProgressItem(cve);
            sci.OnContextMenuOpened += Sci_OnContextMenuOpened;
            
            sci.menuRemoveFromlist.Header = ConvertCommon.Properties.Strings.cancelConversion;
            sci.menuRemoveFromlist.CommandParameter = sci;
            sci.menuRemoveFromlist.Click += MenuRemoveFromlist_Click;
            sci.AddOnCancelAction(CloseConversionBtn_Click);
            sci.closeConversionBtn.CommandParameter = sci;
            sci.MouseDoubleClick += Sci_MouseDoubleClick;
            sci.menuRemoveAll.CommandParameter = sci;
            sci.menuRemoveAll.Click += MenuRemoveAll_Click;
            // Records the engine's source path, matching the FilePath that RemoveConversion later
            // removes.
            MainWindow.videosToConvert.Add(cve.VideoFile);
            progressPanel.spConvertingVideoItems.Children.Add(sci);
        }

        /// <summary>
        /// Opens the finished output with the shell: a single item opens its file and a multi item
        /// opens its folder. The method returns quietly when the path no longer exists.
        /// </summary>
        private void Sci_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            string AudioSource = string.Empty;

            // Better double command; to automatically detect source type.

            if (sender is SingleConvertProgressItem)
            {
                AudioSource = ((SingleConvertProgressItem)sender).FilePath;

                if (!File.Exists(AudioSource))
                {
                    return;
                }
            }
            else
            {
                AudioSource = ((MultiConvertProgressItem)sender).FolderPath;

                if (!Directory.Exists(AudioSource))
                {
                    return;
                }
            }

            string extension = System.IO.Path.GetExtension(AudioSource);
            // Launches only when Windows has an executable or shell command for the extension, so
            // Process.Start does not fail on an unassociated type. A folder has no extension, so
            // the lookup is made only for single files.
            if (sender is SingleConvertProgressItem
                && string.IsNullOrEmpty(Win32Api.AssocQueryString(Win32Api.AssocStr.ExecutableName, extension))
                && string.IsNullOrEmpty(Win32Api.AssocQueryString(Win32Api.AssocStr.Command, extension)))
            {
                // No executable/shell assoc command
                return;
            }

            // UseShellExecute makes Windows open the path with its associated program, or as a
            // folder for a directory.
            var process = new Process
            {
                StartInfo = new ProcessStartInfo 
                { 
                    FileName = AudioSource,
                    UseShellExecute = true
                }
            };
            process.Start();
        }

        /// <summary>
        /// Choosing the remove-all entry on an active item cancels every running conversion. On a
        /// past item it clears the history as the panel's Clear All does.
        /// </summary>
        private void MenuRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            // Only a MenuItem sender is handled. Its CommandParameter is checked as both item
            // types because either kind can carry this menu.
            var mnu = sender as MenuItem;
            if (mnu == null)
            {
                return;
            }
            var s = mnu.CommandParameter as SingleConvertProgressItem;
            var m = mnu.CommandParameter as MultiConvertProgressItem;
            // Whether the item is still in the converting list decides the action: active items
            // cancel everything, and history items clear the history.
            if ((s != null && progressPanel.spConvertingVideoItems.Children.Contains(s))
                || (m != null && progressPanel.spConvertingVideoItems.Children.Contains(m)))
            {
                CancelAllAction();
            }
            else
            {
                progressPanel.ClearAllAction(sender, e);
            }
            // A multi item also clears its own conversions, whichever branch ran.
            if (m != null)
            {
                m.clearAllConversions();
            }
        }

        /// <summary>
        /// Runs after the progress panel's Clear All. It only returns to the Drop panel when
        /// nothing is converting, so active conversions keep the Progress tab visible.
        /// </summary>
        private void clearAll()
        {
            var progressPanel = getPanel<ProgressPanel>(PanelTypes.Progress);
            if (progressPanel.spConvertingVideoItems.Children.Count == 0)
            {
                // switch back the panel to download panel
                EnableDropPanelAndDisableProgress();
            }
        }
        /// <summary>
        /// Cancels every engine in the manager and removes all active items, leaving history in
        /// place. The Drop panel is shown only when history is empty as well.
        /// </summary>
        public void CancelAllAction()
        {
            conversions.cancelAll();
            progressPanel.spConvertingVideoItems.Children.Clear();
            if (progressPanel.spPastConversions.Children.Count == 0)
            {
                // switch back the panel to download panel
                EnableDropPanelAndDisableProgress();
            }
        }

        private void EnableDropPanelAndDisableProgress()
        {
            enableTopPanelButton(PanelTypes.Progress, false);
            showPanel(PanelTypes.Drop);
        }
        
        /// <summary>
        /// The sender is cast directly to Button; the item to remove travels in its
        /// CommandParameter.
        /// </summary>
        private void CloseConversionBtn_Click(object sender, RoutedEventArgs e)
        {
            var closeCvBtn = (Button)sender;
            RemoveConversionFromPanel(closeCvBtn);
        }

        private void MenuRemoveFromlist_Click(object sender, RoutedEventArgs e)
        {
            RemoveConversionFromPanel(sender as MenuItem);
        }

        // Removing implementation
        private void RemoveConversionFromPanel(MenuItem menuItem)
        {
            // Any CommandParameter that is not a single item is treated as a multi item.
            if (menuItem.CommandParameter is SingleConvertProgressItem)
            {
                var singleItem = (SingleConvertProgressItem)menuItem.CommandParameter;
                RemoveConversion(singleItem);
            }
            else
            {
                var multiItem = (MultiConvertProgressItem)menuItem.CommandParameter;
                RemoveConversion(multiItem);
            }
        }
        
        private void RemoveConversionFromPanel(Button closeDlBtn)
        {
            // Same dispatch as the menu overload, for the close button.
            if (closeDlBtn.CommandParameter is SingleConvertProgressItem)
            {
                var singleItem = (SingleConvertProgressItem)closeDlBtn.CommandParameter;
                RemoveConversion(singleItem);
            }
            else
            {
                var multiItem = (MultiConvertProgressItem)closeDlBtn.CommandParameter;
                RemoveConversion(multiItem);
            }
        }

        /// <summary>
        /// Removes one item from whichever lists hold it and cancels its engines. Removal from the
        /// converting list logs Cancelled and drops the path from videosToConvert. Removal from
        /// history also deletes the stored entries. Afterwards the header and tab are updated, and
        /// the taskbar agent gets the recomputed total.
        /// </summary>
        private void RemoveConversion(UIElement progressItem)
        {
            var progressPanel = getPanel<ProgressPanel>(PanelTypes.Progress);
            var conversionManager = new ConversionsManager();
            // The path used to match both videosToConvert and stored history: FilePath for single
            // items and FolderPath for multi items.
            string finalPath = progressItem is SingleConvertProgressItem ?
                                ((SingleConvertProgressItem)progressItem).FilePath :
                                ((MultiConvertProgressItem)progressItem).FolderPath;

            if (progressPanel.spConvertingVideoItems.Children.Contains(progressItem))
            {
                CEP.log(CEP.ACTION_STOP, null, new CEPDictionary() { { "Status", "Cancelled" } });
                videosToConvert.Remove(finalPath);
                progressPanel.spConvertingVideoItems.Children.Remove(progressItem);
            }

            if (progressPanel.spPastConversions.Children.Contains(progressItem))
            {
                progressPanel.spPastConversions.Children.Remove(progressItem);
                // Removes every stored entry with the same AudioPath, so two history rows for one
                // output file are both deleted from the saved list.
                App.Prefs.PastConversions.RemoveAll(x => x.AudioPath == finalPath);
            }
            
            // Engines are cancelled even for history items, so this path runs for both active and
            // past items.
            if (progressItem is SingleConvertProgressItem)
            {
                conversionManager.RemoveGrabber(((SingleConvertProgressItem)progressItem).cve);
                ((SingleConvertProgressItem)progressItem).cve.Cancel();
            }
            else
            {
                var mcp = (MultiConvertProgressItem)progressItem;
                if (mcp.MultiConversionsInfo != null)
                {
                    foreach (var engine in mcp.MultiConversionsInfo.conversions)
                    {
                        // Marks each engine as not running before removing and cancelling it.
                        engine.IsRunning = false;
                        conversionManager.RemoveGrabber(engine);
                        engine.Cancel();
                    }
                }
            }
            
            // The past-conversions header collapses when history is empty. When nothing is
            // converting either, the Progress tab is disabled and Drop is shown.
            if (progressPanel.spPastConversions.Children.Count == 0)
            {
                progressPanel.pastConversionsHeader.Visibility = Visibility.Collapsed;
                if (progressPanel.spConvertingVideoItems.Children.Count == 0)
                {
                    enableTopPanelButton(PanelTypes.Progress, false);
                    showPanel(PanelTypes.Drop);
                }
            }
            // Forcing to rebuild Taskbar progress
            ((App)Application.Current).sendProgressToAgent(progressPanel.TotalProgress());
        }

        /// <summary>
        /// Relabels a single item's context menu on opening. Remove-all shows only when the item's
        /// list has more than one entry. For example, two active items give a visible "cancel
        /// conversions" entry, while one active item hides it. History items get "clear all" and
        /// "remove from list" labels instead.
        /// </summary>
        private void Sci_OnContextMenuOpened(object sender)
        {
            var c = sender as ContextMenu;
            if (c == null)
            {
                return;
            }
            var sci = c.PlacementTarget as SingleConvertProgressItem;
            if (sci == null)
            {
                return;
            }
            if (progressPanel.spConvertingVideoItems.Children.Contains(sci))
            {
                
                if (progressPanel.spConvertingVideoItems.Children.Count > 1)
                {
                    sci.menuRemoveAll.Visibility = Visibility.Visible;
                    sci.menuRemoveAll.Header = ConvertCommon.Properties.Strings.cancelConversions;
                }
                else
                {
                    sci.menuRemoveAll.Visibility = Visibility.Collapsed;
                }
                sci.menuRemoveFromlist.Header = ConvertCommon.Properties.Strings.cancelConversion;
            }
            else if (progressPanel.spPastConversions.Children.Contains(sci))
            {
                if (progressPanel.spPastConversions.Children.Count > 1)
                {
                    sci.menuRemoveAll.Visibility = Visibility.Visible;
                    sci.menuRemoveAll.Header = ToolboxCommon.Properties.Strings.clearAll;
                }
                else
                {
                    sci.menuRemoveAll.Visibility = Visibility.Collapsed;
                }
                sci.menuRemoveFromlist.Header = ToolboxCommon.Properties.Strings.removeFromList;
            }
            else
            {
                // An item found in neither list gets no remove-all entry.
                sci.menuRemoveAll.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Handles engine completion on the UI thread. A cancelled engine is ignored, so a cancel
        /// does not put the item into history.
        /// </summary>
        private void Grabber_OnConversionCompleted(object sender)
        {
            Utils.execInDispatcher(() =>
            {
                var cvEngine = sender as ConvertEngine;
                if (cvEngine._state == ConvertEngine.ConversionState.Cancelled)
                {
                    return;
                }
                CEP.log(CEP.ACTION_STOP, null, null);
                // Looks up the active item whose path equals the engine's VideoFile, which may be
                // a single or a multi item.
                var itemToMove = FindItemByGrabber(cvEngine, progressPanel.spConvertingVideoItems.Children);
				
                // With iTunes as the output location, the finished file is also handed to iTunes.
                if (App.Prefs.Location == KnownFolders.ITunes)
                {                  
                    iTunes.Instance.addFileToiTunes(cvEngine);
                }

                if (cvEngine == null)
                { return; }

                if (itemToMove is SingleConvertProgressItem)
                {
                    var singleToMove = (SingleConvertProgressItem)itemToMove;
                    // The single item is told about completion before it is moved, so it can
                    // update its own display first.
                    singleToMove.Cve_OnConversionCompleted(sender);
                    MoveToCompleted(singleToMove, cvEngine);
                }
                else
                {
                    var multiToMove = (MultiConvertProgressItem)itemToMove;
                    MoveMultiPanelToCompleted(multiToMove);
                }
            });
        }

        /// <summary>
        /// Returns the first element whose FilePath (single item) or FolderPath (multi item) equals
        /// the engine's VideoFile, or null when none matches. Any element that is not a single item
        /// is cast to a multi item.
        /// </summary>
        private UIElement FindItemByGrabber(ConvertEngine grabber, UIElementCollection collection)
        {
            foreach (UIElement p in collection)
            {
                if (p is SingleConvertProgressItem)
                {
                    if (((SingleConvertProgressItem)p).FilePath != grabber.VideoFile)
                    {
                        continue;
                    }
                    else
                    {
                        return p;
                    }
                }
                else if (((MultiConvertProgressItem)p).FolderPath == grabber.VideoFile)
                {
                    return p;
                }
            }
            return null;
        }

		/// <summary>
		/// Moves a finished single item. Items marked invalid leave the converting list without
		/// entering history, and the view falls back to Drop when both lists are empty. Valid items
		/// get the output file name and are added to both the completed list and the stored
		/// history. Exceptions are logged and not rethrown.
		/// </summary>
		public void MoveToCompleted(SingleConvertProgressItem itemToMove, ConvertEngine grabber)
		{
            // The output name is taken from DestVideoPath before the item is checked.
            string audioName = new FileInfo(grabber.DestVideoPath).Name;
			if (itemToMove != null)
			{
                try
                {
                    if (itemToMove.IsInvalid)
                    {
                        RemoveFromCurrentDownloads(itemToMove);

                        if (progressPanel.spPastConversions.Children.Count == 0)
                        {
                            progressPanel.pastConversionsHeader.Visibility = Visibility.Collapsed;
                            if (progressPanel.spConvertingVideoItems.Children.Count == 0)
                            {
                                MainWindow mw = App.MainWnd;
                                mw.EnableDropPanelAndDisableProgress();
                            }
                        }
                        return;
                    }
                    RemoveFromCurrentDownloads(itemToMove);
                    itemToMove.AudioName = audioName;
                    itemToMove.ToolTip = itemToMove.IsInvalid ? itemToMove.PercentValue : audioName;
                    progressPanel.AddToCompletedConversion(itemToMove);
                    AddConvertedFileToRegistry(itemToMove);
                }
                catch (Exception ex)
                {
                    Logging.PTLogExt("Could not move to completed. {0}", ex.Message);
                }
			}

		}

        /// <summary>
        /// Moves a finished multi item. A valid one goes to the completed list and stored history,
        /// while an invalid one is only removed, with the same empty-list fallback to Drop.
        /// Failures are logged.
        /// </summary>
        public void MoveMultiPanelToCompleted(MultiConvertProgressItem itemToMove)
		{
			if (itemToMove != null)
			{
                try
                {
                    RemoveFromCurrentDownloads(itemToMove);
                    if (!itemToMove.IsInvalid)
                    {
                        progressPanel.AddToCompletedConversion(itemToMove);
                        AddConvertedFileToRegistry(itemToMove);
                    }
                    else
                    {
                        RemoveFromCurrentDownloads(itemToMove);

                        if (progressPanel.spPastConversions.Children.Count == 0)
                        {
                            progressPanel.pastConversionsHeader.Visibility = Visibility.Collapsed;
                            if (progressPanel.spConvertingVideoItems.Children.Count == 0)
                            {
                                MainWindow mw = App.MainWnd;
                                mw.EnableDropPanelAndDisableProgress();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.PTLogExt("Could not move to completed. {0}", ex.Message);
                }
			}

		}

		/// <summary>
		/// Makes the past header visible whenever an item leaves the converting list. Callers
		/// collapse it again when history turns out to be empty.
		/// </summary>
		public void RemoveFromCurrentDownloads(UIElement sdi)
		{
			progressPanel.pastConversionsHeader.Visibility = Visibility.Visible;
			progressPanel.spConvertingVideoItems.Children.Remove(sdi);
		}

		/// <summary>
		/// Appends to the in-memory preference list; it is written out by SaveAll when the window
		/// closes.
		/// </summary>
		private void AddConvertedFileToRegistry(UIElement sdi)
		{
			ConversionFile fle = GetDownloadFile(sdi);

			App.Prefs.PastConversions.Add(fle);
		}

        /// <summary>
        /// Builds the stored record. A single item stores FilePath and PercentValue, while a multi
        /// item stores its FinalPath and SizeProgress. AudioPath is the field that the startup
        /// existence check and RemoveConversion match on.
        /// </summary>
        private ConversionFile GetDownloadFile(UIElement element)
        {
            if (element is SingleConvertProgressItem)
            {
                var item = (SingleConvertProgressItem)element;
                return new ConversionFile()
                {
                    AudioName = item.AudioName,
                    AudioPath = item.FilePath,
                    ConvertStatus = item.PercentValue,
                    isMultiFiles = false
                };
            }

            var m = (MultiConvertProgressItem)element;
            return new ConversionFile()
            {
                AudioName = System.IO.Path.GetFileName(m.MultiConversionsInfo.FinalPath),
                AudioPath = m.MultiConversionsInfo.FinalPath,
                ConvertStatus = m.SizeProgress,
                isMultiFiles = true 
            };
        }

        /// <summary>
        /// Handles engine failure on the UI thread. Cancelled engines are ignored, and any other
        /// failure cancels the engine and logs a stop. Failed and Corrupted show the
        /// conversion-failed message, and NoAudioFound shows the no-audio message. In these cases
        /// the item is marked invalid before MoveToCompleted, so it is dropped rather than kept in
        /// history. Other states change nothing further.
        /// </summary>
        private void Grabber_OnSingleConversionFailed(object sender, ConvertEngine.ConversionState state)
        {
            Utils.execInDispatcher(() =>
            {
                var cvEngine = sender as ConvertEngine;
                if (cvEngine._state == ConvertEngine.ConversionState.Cancelled)
                {
                    return;
                }
                cvEngine.Cancel();
                CEP.log(CEP.ACTION_STOP, null, null);
                // Only active items are searched, and the result is cast to a single item.
                var itemToMove = (SingleConvertProgressItem)FindItemByGrabber(cvEngine, progressPanel.spConvertingVideoItems.Children);
                if (itemToMove == null)
                {
                    return;
                }
                switch (state)
                {
                    case ConvertEngine.ConversionState.Failed:
                    case ConvertEngine.ConversionState.Corrupted:
                        itemToMove.IsInvalid = true;
                        MsgBox.showModal(String.Format(Properties.Strings.errFailConversion, cvEngine.VideoFile),
                            Properties.Strings.errFailConversionDesc, MsgBoxButton.OK, MsgBoxImage.Warning);
                        MoveToCompleted(itemToMove, cvEngine);
                        break;
                    case ConvertEngine.ConversionState.NoAudioFound:
                        itemToMove.IsInvalid = true;
                        MsgBox.showModal(String.Format(Properties.Strings.errNoAudio, cvEngine.VideoFile),
                            Properties.Strings.toolName, MsgBoxButton.OK, MsgBoxImage.Warning);
                        MoveToCompleted(itemToMove, cvEngine);
                        break;
                }
            });
        }

        private void ToolMainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // With a conversion still running, the user is asked before quitting. The default
            // action cancels everything and lets the window close; otherwise setting e.Cancel
            // keeps it open.
            if (conversions.hasActiveConversion())
            {
                if (MsgBox.showModal(StringSubsitution.ReplaceParams(ConvertCommon.Properties.Strings.quitWarningLong),
                    ConvertCommon.Properties.Strings.quitWarningShort,
                    MsgBoxButton.OKCancel,
                    ToolboxCommon.Controls.MsgBoxImage.Question) == MsgBoxResult.DefaultAction)
                {
                    conversions.cancelAll();
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Closes without asking, cancelling any active conversions first.
        /// </summary>
        public void ForceClose()
        {
            if (conversions != null && conversions.hasActiveConversion())
            {
                conversions.cancelAll();
            }
            base.Close();
        }

        /// <summary>
        /// Saves all preferences after closing, which persists every history change made during the
        /// session.
        /// </summary>
        private void ToolMainWindow_Closed(object sender, EventArgs e)
        {
            App.Prefs.SaveAll();
        }
        #endregion
    }
}
