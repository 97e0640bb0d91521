/*
 * Shows a combo box of save folders bound to a FolderPreferences object and writes the user's pick
 * back into it. prepareComboBox rebuilds the items from the preferences. When the current choice
 * is Other, a custom-folder entry comes first, followed by the special folders and a trailing
 * Other entry that opens a folder browser. comboSelectionChanged turns the picked entry into a
 * path or folder id, checks and stores it, rebuilds the list, restores focus and raises
 * SelectionChanged. Both methods share the _changing flag so that selection changes caused by
 * rebuilding are not handled as user picks. FolderPrefs must be set before either method runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ToolboxCommon.Controls;
using ToolboxCommon.Properties;



namespace ToolboxCommon
{
    /// <summary>
    /// Interaction logic for SaveComboPanel.xaml
    /// </summary>
    public partial class SaveComboPanel : UserControl
    {
        /// <summary>
        /// Backs SaveLocationToolTip; prepareComboBox sets it to the custom path or to the selected
        /// known folder's tooltip.
        /// </summary>
        public static readonly DependencyProperty SaveLocationPathProp = DependencyProperty.Register("SaveLocationToolTip", typeof(string), typeof(SaveComboPanel));
        public static readonly DependencyProperty FolderPrefsProp = DependencyProperty.Register("FolderPrefs", typeof(FolderPreferences), typeof(SaveComboPanel));
        /// <summary>
        /// Falls back to Strings.saveTo when the host sets no label.
        /// </summary>
        public static readonly DependencyProperty SaveToLabelProp = DependencyProperty.Register("SaveToLabel", typeof(string), typeof(SaveComboPanel), new PropertyMetadata(Strings.saveTo));
        /// <summary>
        /// Title of the folder browser that opens when the trailing Other entry is picked.
        /// </summary>
        public static readonly DependencyProperty OtherCaptionProp = DependencyProperty.Register("OtherDialogTitle", typeof(string), typeof(SaveComboPanel));

        /// <summary>
        /// True while the list is rebuilt or a pick is handled; comboSelectionChanged returns at
        /// once while it is set, so Items.Clear and SelectedIndex changes inside prepareComboBox do
        /// not re-enter it.
        /// </summary>
        private bool _changing = false;

        /// <summary>
        /// Raised after each handled pick, once the list has been rebuilt and focus restored.
        /// </summary>
        public event Action SelectionChanged = null;

        public SaveComboPanel()
        {
            this.InitializeComponent();
            // Binding against itself lets the XAML reach SaveToLabel and SaveLocationToolTip
            // directly.
            this.DataContext = this;
            this.Visibility = Visibility.Visible;
        }

        public string SaveLocationToolTip { get { return (string)GetValue(SaveLocationPathProp); } set { SetValue(SaveLocationPathProp, value); } }
        public FolderPreferences FolderPrefs { get { return (FolderPreferences)GetValue(FolderPrefsProp); } set { SetValue(FolderPrefsProp, value); } }
        public string SaveToLabel { get { return (string)GetValue(SaveToLabelProp); } set { SetValue(SaveToLabelProp, value); } }
        public string OtherDialogTitle { get { return (string)GetValue(OtherCaptionProp); } set { SetValue(OtherCaptionProp, value); } }

        /// <summary>
        /// The browser starts at the stored path, read with a silent check. comboSelectionChanged
        /// treats a null result as nothing to store and an empty one as an access error.
        /// </summary>
        private string browseForFolderPrefs()
        {
            return Win32Api.browseForFolder(FolderPrefs.getFolderPath(FolderCheckAction.CheckSilent), OtherDialogTitle, Application.Current.MainWindow);

        }

        public void prepareComboBox()
        {

            _changing = true;
            pathCombo.Items.Clear();

            // Fills FolderPreferences.folders, which the loop below reads by KnownFolders key.
            FolderPreferences.InitFoldersDict();

            KnownFolders defaultPathId = FolderPrefs.getKnownFolderId(FolderCheckAction.CheckSilent);

            // A new list, so the Insert below does not touch the preferences' own collection.
            List<KnownFolders> specialFolders = new List<KnownFolders>(FolderPrefs.getSpecialFolders());

            // A custom path gets its own first entry whose Tag is the path string, which
            // comboSelectionChanged uses as the path as-is.
            if (defaultPathId == KnownFolders.Other)
            {
                string folderPath = FolderPrefs.getFolderPath(FolderCheckAction.None);

                var fInfo = Win32Api.getFolderInfo(folderPath);
                FolderItemViewer folder = null;

                // Without shell info, the entry shows the raw path with no icon.
                if (fInfo == null)
                {
                    folder = new FolderItemViewer(null, folderPath);
                }
                else
                {
                    folder = new FolderItemViewer(fInfo.Icon, fInfo.DisplayName);
                }
                folder.Tag = folderPath;
                SaveLocationToolTip = folderPath;
                pathCombo.Items.Add(folder);
                pathCombo.SelectedIndex = 0;
            }
            else if (defaultPathId == KnownFolders.ITunes
                && (!FolderPrefs.ITunesAllowed || !Utils.IsApplicationInstalled(FolderPreferences.ITunesExeName)))
            {
                // An iTunes choice that is not allowed or not installed is replaced by the default
                // folder id, which is also stored.
                defaultPathId = FolderPrefs.getDefaultFolderId();
                FolderPrefs.setFolderPath(defaultPathId);
            }
            else
            {
                // Keeps the current known folder visible even when it is not a special folder. For
                // example, with three special folders and a current id outside them, the list
                // grows to four with the current id first.
                if (specialFolders.IndexOf(defaultPathId) < 0)
                {
                    specialFolders.Insert(0, defaultPathId);
                }
            }

            for (int i = 0; i < specialFolders.Count; ++i)
            {
                if (specialFolders[i] == KnownFolders.ITunes && !FolderPrefs.ITunesAllowed)
                {
                    continue;
                }
                // folders must hold an entry for every id listed here, or the indexer throws.
                FolderInfo folderInfo = FolderPreferences.folders[specialFolders[i]];

                FolderItemViewer folder = new FolderItemViewer(folderInfo.icon, folderInfo.displayName);
                folder.Tag = specialFolders[i];

                pathCombo.Items.Add(folder);
                // The index is the entry just added, so it counts a leading custom entry when
                // there is one.
                if (specialFolders[i] == defaultPathId)
                {
                    pathCombo.SelectedIndex = pathCombo.Items.Count - 1;
                    SaveLocationToolTip = folderInfo.toolTip;

                }

            }

            //end of list button. Always the last one (new target folder).
            var otherdir = new FolderItemViewer(null, Strings.prefsLocOthers);
            // The Other entry has no icon; its image slot is fixed at 16 by 16.
            otherdir.Image.Width = otherdir.Image.Height = 16;
            // The Other tag makes comboSelectionChanged open the folder browser instead of
            // resolving a known path.
            otherdir.Tag = KnownFolders.Other;
            pathCombo.Items.Add(otherdir);

            _changing = false;

        }

        private void showErrorMsg(string error, string title)
        {
            MsgBox.showModal(error, title,
                        MsgBoxButton.OK, MsgBoxImage.Error, "");
        }

        /// <summary>
        /// Activates, focuses and un-minimises the main window only when it is a ToolMainWindow;
        /// otherwise it does nothing.
        /// </summary>
        internal void BringBackToFocus()
        {
            //  BringBackToFocus to our window. It may lost focus here by file dialog
            var mainWindow = Application.Current.MainWindow as ToolMainWindow;
            if (mainWindow != null)
            {
                mainWindow.Activate();
                mainWindow.Focus();
                mainWindow.WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// If the path does not exist, it is replaced by the most recently written subfolder of its
        /// parent. For example, a missing C:\Out\New whose parent C:\Out holds A (written last) and
        /// B becomes C:\Out\A. If the parent is also missing, the path is left unchanged and true
        /// is returned. False comes back only when a step throws, such as no subfolders for First
        /// or no parent for a root, after an error message is shown.
        /// </summary>
        private bool patchFolderDialogIssue(ref string path)
        {
            // For some reason Microsoft API may sometimes return not existing path.
            // In this case open encompassing folder
            if (!Directory.Exists(path))
            {
                try
                {
                    // Go one level up
                    var folder = Directory.GetParent(path);
                    if (Directory.Exists(folder.FullName))
                    {
                        // Take the last changed folder
                        var last = new DirectoryInfo(folder.FullName);
                        var newest = last.GetDirectories()
                            .OrderByDescending(d => d.LastWriteTimeUtc)
                            .First();

                        path = newest.FullName;
                    }
                }
                catch
                {
                    showErrorMsg(Strings.prefsFolderNotFound, Strings.prefsAccessErrorTitle);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A string Tag is a ready path. A KnownFolders tag either opens the browser (Other) or
        /// resolves to the folder's path.
        /// </summary>
        private void comboSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_changing) return;
            _changing = true;
            FolderItemViewer folder = e.AddedItems[0] as FolderItemViewer;

            KnownFolders? newFolder = null;

            string path = folder.Tag as string;

            if (folder.Tag is KnownFolders)
            {
                newFolder = (KnownFolders)folder.Tag;

                if ((int)KnownFolders.Other == (int)newFolder)
                {
                    path = browseForFolderPrefs();
                }
                else
                {
                    path = FolderPreferences.getKnownFolderPath((KnownFolders)newFolder);
                    // A known folder with no resolvable path is stored by its id, and path stays
                    // null, so the path checks below are skipped.
                    if (path == null)
                    {
                        FolderPrefs.setFolderPath((KnownFolders)newFolder);
                    }
                }

            }

            if (path != null)
            {
                // An empty path shows an access error and stores nothing.
                if (path == string.Empty)
                {
                    showErrorMsg(Strings.prefsAccessError, Strings.prefsAccessErrorTitle);
                }
                else
                {
                    // Stores the path only if it survives the missing-folder patch and the
                    // access-rights check.
                    if (patchFolderDialogIssue(ref path))
                    {
                        if (FolderPreferences.checkAccessRights(path))
                        {
                            FolderPrefs.setFolderPath(path);
                        }
                        else
                        {
                            showErrorMsg(Strings.prefsAccessError, Strings.prefsAccessErrorTitle);
                        }
                    }
                }
            }

            // The list is rebuilt whatever happened, so the selection snaps back to what the
            // preferences now hold, even when nothing was stored.
            prepareComboBox();
            // prepareComboBox already clears the flag at its end; clearing it here keeps the
            // handler reusable either way.
            _changing = false;
            BringBackToFocus();

            SelectionChanged?.Invoke();
        }

        /// <summary>
        /// Enter or Space opens the list from the keyboard.
        /// </summary>
        private void pathCombo_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                pathCombo.IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// A mouse release anywhere on the combo opens the list.
        /// </summary>
        private void onComboLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            pathCombo.IsDropDownOpen = true;
        }

    }
}
