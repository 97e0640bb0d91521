/*
 * Lets the user pick an .exe in the standard open-file dialog, starting in Program Files. The pick
 * becomes an ExceptionApp with the file name, full path and extracted icon, and no app ID. The
 * method returns OK on a pick and Abort otherwise.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using ToolboxCommon;
using DialogResult = System.Windows.Forms.DialogResult;

namespace CloseApps
{
    public static class TraditionalFileDialog
    {
        public static DialogResult ShowDialog(out ExceptionApp exceptionApp)
        {
            exceptionApp = null;

            var dlg = new OpenFileDialog
            {
                Filter = "EXE files (*.exe)|*.exe",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
            };

            var result = dlg.ShowDialog();
            // ShowDialog returns a nullable bool, so both false and null count as no pick and
            // leave exceptionApp null.
            if (result != true)
            {
                return DialogResult.Abort;
            }

            exceptionApp = new ExceptionApp();

            // Process open file dialog box results
            var filename = dlg.FileName;

            var exeName = Path.GetFileName(filename);
            // Get app icon
            var iconSource = Utils.extractIcon(filename, true);
            exceptionApp.AddExceptionApp(null, exeName, filename, (BitmapSource)iconSource);

            return DialogResult.OK;
        }
    }
}
