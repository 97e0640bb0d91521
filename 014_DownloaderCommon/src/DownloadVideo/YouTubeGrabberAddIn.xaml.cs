/*
 * Exception type that a downloader throws when a download fails for good.
 */
using System;
namespace DownloadVideo
{
    public class DownloaderException : Exception
    {
        public DownloaderException(string message) : base(message) { }
    }
}
