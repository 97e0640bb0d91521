/*
 * Code-behind for the preferences panel: a confirmed reset of today's data, a CSV export to a
 * chosen file, and usage logging when a preference control changes. Reset and export only post
 * commands to Observer's background worker, which does the work later; this code does not wait for
 * it.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using ToolboxCommon;
using ToolboxCommon.Controls;

namespace NetworkUsage
{
    public partial class PrefsPanel : ToolPrefsPanel
    {
        public PrefsPanel()
        {
            InitializeComponent();
        }
        private void btnResetClick(object sender, RoutedEventArgs e)
        {
            var dlg = new MsgBox
            {
                Title = Properties.Strings.toolName,
                MessageTitle = Properties.Strings.prefs_resetButton,
                Message = Properties.Strings.prefs_msgReset,
                MainImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/NetworkUsage;component/Images/appIcon.ico")),
                ActionName = Properties.Strings.prefs_resetButton,
                CancellationActionName = ToolboxCommon.Properties.Strings.btnCancel,
                Owner = NUApp.MainWindow
            };
            dlg.ShowDialog();
            // Only the confirm action resets; closing or cancelling the dialog leaves data
            // untouched.
            if (dlg.Result == MsgBoxResult.DefaultAction)
            {
                Observer.resetTodayData();
                // The title and panel change right away, although the worker performs the reset
                // after this handler returns.
                NUApp.MainWindow.updateGeneralTitle(true);
                NUApp.MainWindow.showPanel(MainWindow.NETWORKS_PANEL_ID);
            }
        }
        private void btnExportClick(object sender, RoutedEventArgs e)
        {
            var dlg = new SaveFileDialog();
            // Suggested name is the tool name plus a timestamp, so repeated exports do not suggest
            // the same file.
            dlg.FileName = generateFileName();
            dlg.AddExtension = true;
            dlg.DefaultExt = "csv";
            dlg.Filter = "CSV files (*.csv)|*.csv";
            var result = dlg.ShowDialog();
            // ShowDialog returns a nullable bool; only an explicit true counts as confirmation.
            if (result == true)
            {
                Observer.exportData(dlg.FileName);
            }
        }
        private string generateFileName()
        {
            DateTime today = DateTime.Now;
            string sToday = today.ToString("yyyy-MM-dd-HHmmss");
            return Properties.Strings.toolName + " " + sToday;
        }

        private void onDisplayValueChanged(object sender, SelectionChangedEventArgs e) => reportCep(CEPDefines.Actions.ChangeType);
        private void onSpeedUnitChanged(object sender, SelectionChangedEventArgs e) => reportCep(CEPDefines.Actions.ChangeUnits);
        private void onOpenOnStartChanged(object sender, RoutedEventArgs e) => reportCep(CEPDefines.Actions.ChangeStartOnLogin);
        private void reportCep(CEPDefines.ActionDetails details)
        {
            // Skipped until the panel has loaded, so values set while controls are first bound are
            // not logged as user changes.
            if (IsLoaded == false) return;
            CEP.log(CEP.ACTION_STATUS,
                    new CEPDefines.ActionPrefs(),
                    details);
        }
    }
}
