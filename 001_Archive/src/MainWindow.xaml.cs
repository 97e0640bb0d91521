/*
 * Hosts the tool's main window. It builds the drop, progress, about and preferences panels,
 * collects dropped, pasted or chosen files into the drop panel and starts a separate 7z.exe
 * wrapper for each archive request. Each run is wrapped in a SingleArchiveProcess shown on the
 * progress panel. When a run finishes, a CompletedItem is appended to the stored completed list in
 * App.Prefs, which is read, changed and written back as a whole. Progress goes to the taskbar and
 * the agent through reportProgress, and closing cancels running work only after confirmation or
 * during system shutdown.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using ToolboxCommon;
using System.Collections.Generic;
using System.IO;
using System.Windows.Shell;
using Microsoft.Win32;
using ArchiveCommon;
using Archive.Properties;
using System.Media;

namespace Archive
{
    [SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces")]
    public partial class MainWindow : ToolMainWindow
    {
        //registered panels `object pointers
        private DropPanel _dropPanel; 

        // for handling OnClosing() - if the progress/exctraction is running, сlosing confirmation dialog is shown
        private bool _isClosing = false; 

        /// <summary>
        /// Set on activation. A run started with wasToolOpened false closes the window after
        /// finishing only if the window was never activated.
        /// </summary>
        private bool _wasActivated = false;

        //-----------------------------------------------

        //empty constructor
        public MainWindow() : this(PanelTypes.Undefined) { }

        /// <summary>
        /// The handlers attached here cover the closing confirmation, the password check on panel
        /// switches and activation tracking.
        /// </summary>
        public MainWindow(PanelTypes panel)
            : base(panel)
        {
            InitializeComponent();
            Closing += OnWindowClosing;
            PanelSwitch += OnPanelSwitch;
            Activated += (s, e) => _wasActivated = true;
        }
        //-------------------------------

        private bool checkDragType(IDataObject data)
        {
            // True when the dragged data offers the file-drop format. Other drags do not start the
            // animation.
            foreach (string val in data.GetFormats())
            {
                if (val == System.Windows.DataFormats.FileDrop)
                    return true;
            }
            return false;
        }

        /*******Event handlers********/
        private void MainWindow_DragEnter(object sender, DragEventArgs e)
        {
            if (!checkDragType(e.Data)) return;

            _dropPanel.dropFileCanvas.startDragAnimation();   
        }

        public void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // A close that was already let through is not asked about again. One example is the
            // Close call made from a finished run.
            if (_isClosing) return;
            
            _isClosing = true;
            var progPanel = getPanel<ProgressPanel>(PanelTypes.Progress);

            // With nothing running, the window closes without a question and _isClosing stays
            // true.
            if (!progPanel.IsAnyRunning()) return;
            
            string subDescription = StringSubsitution.ReplaceParams(Strings.quitQuestionDesc,  Array.Empty<string>());
            string subTitle = StringSubsitution.ReplaceParams(Strings.quitQuestion, Array.Empty<string>());
            bool shutdownStarted = Utils.inShutdownStarted();

            // During system shutdown no dialog is shown. Otherwise only the dialog's default
            // action confirms closing, and running processes are cancelled before the window goes
            // away.
            if (shutdownStarted || ToolboxCommon.Controls.MsgBox.showModal(subDescription, subTitle, 
                                                                           ToolboxCommon.Controls.MsgBoxButton.YesNo, 
                                                                           ToolboxCommon.Controls.MsgBoxImage.Warning) == ToolboxCommon.Controls.MsgBoxResult.DefaultAction)
            {
                progPanel.CancelAllRunningProcesses();
                return;
            }

            // If the user declines, the close is cancelled and the flag is reset so the next close
            // attempt asks again.
            e.Cancel = true;
            _isClosing = false;
        }
        
        /// <summary>
        /// Unlike a normal close, which asks first, this cancels all running work and then closes.
        /// </summary>
        public void ForceClose()
        {
            var progPanel = getPanel<ProgressPanel>(PanelTypes.Progress);
            
            progPanel.CancelAllRunningProcesses();
            Close();
        }

        /// <summary>
        /// Tells whether the window may close without interrupting an archive run.
        /// </summary>
        public bool CanShutdown()
        {
            var progPanel = getPanel<ProgressPanel>(PanelTypes.Progress);

            if (progPanel.IsAnyRunning()) return false;
            return true;
        }

        #region Progress Panel events

        //bind to event in constructor
        public void OnPanelSwitch(object sender, PanelSwitchArgs args)
        {
            // IsChecked is a nullable bool, hence the "is true" test. Leaving or entering
            // Preferences with the password option checked but the box empty turns the option off
            // and hides the warning.
            if (args.Previous == PanelTypes.Preferences || args.Next == PanelTypes.Preferences)
            {
                var prefPanel = getPanel<PrefPanel>(PanelTypes.Preferences);
                if (prefPanel.withPasswordChk.IsChecked is true && prefPanel.txtAdvPasswordbox.Password.Length == 0)
                {
                    prefPanel.withPasswordChk.IsChecked = false;
                    prefPanel.warningLocale.Visibility = Visibility.Collapsed;
                }
            }
        }
        #endregion
        
        //------------------------------------------------------------------

        //required implementation of abstract parent method for inserting registered windows (app content)
        protected override void preparePanels(ToolPanelCollection panels)
        {
            _dropPanel = new DropPanel();

            panels.add(PanelTypes.Drop, _dropPanel, Strings.tabDropTooltip);
            // The drop panel is capped at 360 units high.
            panels.setPanelMaxHeight(_dropPanel, 360);

            ProgressPanel progPanel = new ProgressPanel();

            // The progress panel is limited to the window's height at the time the panels are
            // built.
            progPanel.MaxHeight = Height;

            progPanel.DropPanelText = Strings.dropDescription;

            //clear completed items panel
            progPanel.OnClearAllButtonPressed += (s, e) =>
            {
                // Clear all empties the stored completed list. The Progress tab is disabled and
                // the drop panel shown only when no items remain on the panel.
                App.Prefs.CompletedItemsList = new List<CompletedItem>();
                

                if (progPanel.ItemsCount() == 0)
                {
                    enableTopPanelButton(PanelTypes.Progress, false);
                    showPanel(PanelTypes.Drop);
                }

            };

            // The stored completed items are shown on the progress panel with OnCancelArchiving as
            // their cancel handler. The same list is then stored back, so any change made to it
            // there is kept.
            List<CompletedItem> list = App.Prefs.CompletedItemsList;
            progPanel.AddCompletedList(list, OnCancelArchiving);
            App.Prefs.CompletedItemsList = list;

            panels.add(PanelTypes.Progress, progPanel, Strings.tabProgressTooltip);
            panels.add(PanelTypes.About, new AboutPanel());
            panels.add(PanelTypes.Preferences, new PrefPanel());

            // The Progress tab starts enabled only when restored items exist.
            if (progPanel.ItemsCount() != 0)
                enableTopPanelButton(PanelTypes.Progress, true);
            else
                enableTopPanelButton(PanelTypes.Progress, false);
        }
        
        #region Archive Logic

        internal int runArchivation(string[] filePaths)
        {
            // CheckSilent looks up the configured output folder. A null result makes the archive
            // path come from the overload that takes no folder.
            string extractionFolderPath = ArchivePreferences.FolderPrefs.getFolderPath(FolderCheckAction.CheckSilent);
            string resultPath = ((extractionFolderPath == null) ? SevenZWrapper.GenerateFullResultArchivePath(filePaths) 
                                                                : SevenZWrapper.GenerateFullResultArchivePath(filePaths, extractionFolderPath));

            return runArchivation(filePaths, resultPath);
        }
        
        internal int runArchivationToFolder(string[] filePaths, string targetFolder)
        {
            // Same as the overload above, but with an explicit target folder instead of the
            // preference.
            return runArchivation(filePaths, 
                                  SevenZWrapper.GenerateFullResultArchivePath(filePaths, targetFolder));
        }
        
        // returns 0 once archiving has started
        internal int runArchivation(string[] filePaths, string resultPath, bool wasToolOpened = true)
        {
            // One strings keeper is shared by the process entry and the status text built in the
            // finished handler.
            var stringsKeeper = new ArchiveStringsKeeper();
            // Logs the start with the password flag and the number of files.
            CEP.log(CEP.ACTION_START, new CEPDictionary { { "UsePassword", App.Prefs.UsePassword} },
                                      new CEPDictionary { { "FileCount", filePaths.Length} });
            // Each run gets its own wrapper around 7z.exe from the install location, so several
            // runs can be listed on the progress panel at once.
            var archiver = new SevenZWrapper(Path.Combine(Utils.getInstallLocation(), "7z.exe"));

            archiver.SetResultPath(resultPath);

            // Each progress event refreshes the taskbar. At 100 the state goes back to None,
            // otherwise it is Normal.
            archiver.ProgressChanged += 
                (SevenZWrapper.ProgressEventArgs p) =>
                    reportProgress(p.progress == 100 ? TaskbarItemProgressState.None : TaskbarItemProgressState.Normal);

            archiver.Finished +=
                (SevenZWrapper.FinishedEventArgs args) =>
                {
                    CEP.log(CEP.ACTION_STOP, new CEPDictionary { { "Status", args.Status.ToString() } }, null);
                    var progPanel = getPanel<ProgressPanel>(PanelTypes.Progress);
                    
                    // The finished run moves to the completed section. A CompletedItem with its
                    // name, status text, result path and joined warnings is appended to the stored
                    // list, which is then written back.
                    progPanel.MoveToCompleted(archiver);

                    List<CompletedItem> list = App.Prefs.CompletedItemsList;
                    list.Add(new CompletedItem { 
                        name = archiver.TargetName, 
                        statusString = args.getStatusText(archiver.TargetPath, stringsKeeper),
                        fullResultPath = archiver.TargetPath, errorDetails = string.Join(string.Empty, archiver.WarningMessages)
                    });
                    App.Prefs.CompletedItemsList = list;
                    // A run started with wasToolOpened false closes the window once nothing is
                    // running, but only if the user never activated it.
                    if (CanShutdown() && !wasToolOpened && !_wasActivated)
                        Close();
                };

            SingleArchiveProcess proc = new SingleArchiveProcess(archiver, archiver.TargetName, stringsKeeper);
            // Cancelling this process from the panel goes to OnCancelArchiving.
            proc.AddOnCancelAction(OnCancelArchiving);
                    
            // The stored password is decrypted and passed only when UsePassword is set; otherwise
            // an empty string is passed.
            archiver.Archive(filePaths, App.Prefs.UsePassword ? App.Prefs.Password : "");
            // After starting, the process is listed, the Progress tab is enabled and shown, and
            // the drop list is emptied.
            getPanel<ProgressPanel>(PanelTypes.Progress).AddItem(proc);
            enableTopPanelButton(PanelTypes.Progress, true);
            showPanel(PanelTypes.Progress);
            //---------------------------------

            //clear filepanel
            getPanel<DropPanel>(PanelTypes.Drop).clearPanel();
            // The taskbar state is reset to None, and later progress events set it back to Normal.
            reportProgress(TaskbarItemProgressState.None);
            return 0; //success
        }

        private void reportProgress(TaskbarItemProgressState taskState)
        {
            var progPanel = getPanel<ProgressPanel>(PanelTypes.Progress);
   
            // Overall progress comes from all processes on the progress panel. The same value goes
            // to the taskbar and to the agent, and the agent receives it even when App.MainWnd is
            // null.
            var totalProgress = progPanel.TotalProgress();
            if (App.MainWnd != null)
            {
                var tb = App.MainWnd.TaskbarItemInfo;
                // TaskbarItemInfo is created on first use.
                if (tb == null)
                    tb = App.MainWnd.TaskbarItemInfo = new TaskbarItemInfo();

                tb.ProgressState = taskState;

                tb.ProgressValue = totalProgress;
            }

            //send to agent
            App.sendProgressToAgent(totalProgress);
        }
        #endregion

        #region additional methods for shells and open button

        internal int addSingleItem(string file)
        {
            var dropPanel = getPanel<DropPanel>(PanelTypes.Drop);
            
            // A path already in the list is rejected with a beep and a return value of 1, and the
            // list stays unchanged.
            foreach (SingleFileItem item in dropPanel.droplist.FilesPanel.Children)  {
                if (file == item.FullFilePath) {
                    SystemSounds.Beep.Play();
                    return 1;
                }
            }

            SingleFileItem newItem = new SingleFileItem(file);
            // The remove button carries its own item as CommandParameter, so the handler knows
            // which item to drop. Removing the last item brings back the empty drop canvas.
            newItem.removeFileBtn.CommandParameter = newItem;
            newItem.removeFileBtn.Click += (object sender, RoutedEventArgs e) =>
            {
                var sndr = (System.Windows.Controls.Button)sender;

                dropPanel.droplist.FilesPanel.Children.Remove((SingleFileItem)sndr.CommandParameter);

                if (dropPanel.droplist.FilesPanel.Children.Count == 0)
                {
                    dropPanel.droplist.Visibility = Visibility.Collapsed;
                    dropPanel.dropFileCanvasGrid.Visibility = Visibility.Visible;
                }
            };

            // New items go to the top, and the list replaces the drop canvas.
            dropPanel.droplist.FilesPanel.Children.Insert(0, newItem);
            dropPanel.droplist.Visibility = Visibility.Visible;
            dropPanel.droplist.LaunchGrid.Visibility = Visibility.Visible;
            dropPanel.droplist.FilesPanel.Visibility = Visibility.Visible;
            dropPanel.dropFileCanvasGrid.Visibility = Visibility.Collapsed;
            
            return 0;
        }

        internal bool onOpenButtonClick()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = true;
           
            // ShowDialog returns a nullable bool, so only an explicit true counts. On cancel
            // nothing is added and false is returned.
            var result = dialog.ShowDialog();
            
            if (result == true) {
                foreach (string file in dialog.FileNames)
                    addSingleItem(file);
                
                showPanel(PanelTypes.Drop);
                return true;
            }
            
            return false;
        }

        #endregion

        //---------------------
        #region Event Handlers
        private void OnCancelArchiving(object sender, RoutedEventArgs e)
        {
            // The sender is the cancel button, and its CommandParameter holds the
            // SingleArchiveProcess to stop.
            var proc = (SingleArchiveProcess)((System.Windows.Controls.Button)sender).CommandParameter;

            proc.Cancel();
            var progPanel = getPanel<ProgressPanel>(PanelTypes.Progress);
            // The process is cancelled and taken off the panel. Its entry is then removed from the
            // stored completed list through deleteFromCompleted, and taskbar progress is
            // recomputed.
            progPanel.RemoveItem(proc);
            
            //refresh completed item list after deleting
            App.Prefs.CompletedItemsList = proc.deleteFromCompleted(App.Prefs.CompletedItemsList);

            reportProgress(TaskbarItemProgressState.None);
            
            //switch to dropPanel if progPanel is empty
            if (progPanel.ItemsCount() == 0)
            {
                // When the panel is empty, the drop panel is shown and the Progress tab is
                // disabled.
                showPanel(PanelTypes.Drop);
                enableTopPanelButton(PanelTypes.Progress, false);
            }             
        }

        private void MainWindow_Drop(object sender, DragEventArgs e)
        {
            // The border is reset and the drop panel brought forward before the dropped files are
            // added.
            BorderBrush = SystemColors.ActiveBorderBrush;

            DropPanel dropPanel = getPanel<DropPanel>(PanelTypes.Drop);
            
            showPanel(PanelTypes.Drop);

            if (dropPanel.Visibility != Visibility.Visible)
                showPanel(PanelTypes.Drop);

            dropPanel.pasteCanvasDrop(e.Data);

            // Ending with the drag-leave handler stops the animation that the drag started.
            MainWindow_DragLeave(sender, e);
        }

        private void MainWindow_DragOver(object sender, DragEventArgs e)
        {
            BorderBrush = FindResource("HighlightWindowBorder") as System.Windows.Media.SolidColorBrush;
            // Drags that allow only linking are refused, with no drop effect and no cursor.
            if (e.AllowedEffects == DragDropEffects.Link) //link-only drags are not allowed to drop
            {
                e.Effects = DragDropEffects.None;
                System.Windows.Input.Mouse.SetCursor(System.Windows.Input.Cursors.None);
            }
        }

        private void MainWindow_DragLeave(object sender, DragEventArgs e)
        {
            BorderBrush = SystemColors.ActiveBorderBrush;
            getPanel<DropPanel>(PanelTypes.Drop).dropFileCanvas.stopDragAnimation();
        }

        private void ToolMainWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Key presses are forwarded to the drop panel, which handles Ctrl+V paste.
            getPanel<DropPanel>(PanelTypes.Drop).MainPanel_KeyDown(sender, e);
        }
        #endregion
    }
}
