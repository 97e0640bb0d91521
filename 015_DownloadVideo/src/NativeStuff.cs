/*
 * Resolves the Downloads output folder through the application's folder preferences.
 * CreateIfMissing asks them to create the folder when it does not exist yet, so callers get a path
 * they can write into.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using ToolboxCommon;
using System.Windows.Shell;

namespace DownloadVideo
{
    internal static class NativeStuff
    {
        static readonly Guid DownloadsGuid = new Guid("374DE290-123F-4565-9164-39C4925E467B");

        [DllImport("Shell32.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppszPath);

        /// <summary>
        /// Gets the user Downloads folder from the folder preferences
        /// </summary>
        /// <returns>Download folder path</returns>
        public static string GetDownloadsFolder()
        {
                var folder = App.FolderPrefs.getFolderPath(PreferencesOutputFolders.Downloads, FolderCheckAction.CreateIfMissing);
                return folder;
        }

    }
}
