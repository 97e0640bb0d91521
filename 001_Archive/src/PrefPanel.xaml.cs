/*
 * Preferences panel for the output folder and the optional archive password. The folder combo box
 * uses ArchivePreferences.FolderPrefs, and a hint is shown only when the chosen folder is not a
 * known folder. Each password change is written straight to App.Prefs.Password. Only passwords
 * made of ASCII characters are kept; anything else clears the box and shows a warning.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ToolboxCommon;

namespace Archive
{
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    public partial class PrefPanel
    {
        public PrefPanel()
        {
            InitializeComponent();

            saveComboPanel.FolderPrefs = ArchivePreferences.FolderPrefs;
            saveComboPanel?.prepareComboBox();
            selection_changed(); //update path label
            saveComboPanel.SelectionChanged += new Action(this.selection_changed);

            //display saved password
            txtAdvPasswordbox.Password = App.Prefs.Password;
        }

        private void selection_changed()
        {            
            if (ArchivePreferences.FolderPrefs.getKnownFolderId(FolderCheckAction.None) == KnownFolders.Other)
                selectFolderDescription.Visibility = Visibility.Visible;
            else 
                selectFolderDescription.Visibility = Visibility.Collapsed;

            return;
        }

        //---------------
        private bool IsASCII(string pass)
        {
            // Each ASCII character takes one UTF-8 byte and every other character takes more, so
            // the counts match only for ASCII. For example, "abc" gives 3 bytes for 3 chars, while
            // "é" gives 2 bytes for 1 char.
            return Encoding.UTF8.GetByteCount(pass) == pass.Length;
        }

        private void onPasswordChanged()
        {
            if (!IsASCII(txtAdvPasswordbox.Password))
            {
                warningLocale.Visibility = Visibility.Visible;
                txtAdvPasswordbox.Password = "";
            }
            else if (txtAdvPasswordbox.Password.Length != 0)
                warningLocale.Visibility = Visibility.Collapsed;

            // After a rejected password this stores the emptied box, so no non-ASCII password is
            // ever saved.
            App.Prefs.Password = txtAdvPasswordbox.Password;
        }

        private void withPasswordChk_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking the option empties the password box.
            txtAdvPasswordbox.Password = "";
        }

        private void withPasswordChk_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                withPasswordChk.IsChecked = !withPasswordChk.IsChecked;
        }
    }
}
