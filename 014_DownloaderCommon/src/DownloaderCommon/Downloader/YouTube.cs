/*
 * Locates the dl.exe downloader under the resource directory that ResourceManager returns for this
 * assembly's version, then stores the directory, the full executable path and its file version in
 * public static fields. setDownloaderLibPath must run before those fields are read, since they
 * hold null until then.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using ToolboxCommon;
using ToolboxCommon.Updater;

namespace DownloaderCommon.Downloader
{
    public static class YouTube
    {
        public static string YouTubeDir; 
        public static string YouTubeDLExePath;

        public static string ProductVersion;
        static readonly string _dlName = "dl.exe"; 

        public static void setDownloaderLibPath()
        {
            Version ver = Assembly.GetExecutingAssembly().GetName().Version;
            YouTubeDir = ResourceManager.getMostActualResourcePath(_dlName,"DownloaderCommon", ver);

            YouTubeDLExePath = Path.Combine(YouTubeDir, _dlName);
            
            var productInfo = FileVersionInfo.GetVersionInfo(YouTubeDLExePath);
            // The version is logged only when it differs from the last recorded one, so the first
            // successful call logs unless the file reports no version.
            if  (ProductVersion != productInfo.FileVersion)
            {
                Logging.PTLog("Using youtube-version " + productInfo.FileVersion + "......");
            }
            ProductVersion = productInfo.FileVersion;
            
        }
    }
}
