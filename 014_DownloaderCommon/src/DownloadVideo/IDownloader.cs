/*
 * Base for the downloaders: subclasses start, cancel and dispose downloads and report through two
 * events raised by the protected helpers.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DownloaderCommon;
using ToolboxCommon;

namespace DownloadVideo
{
    internal abstract class IDownloader : IDisposable
    {
        internal event Action<long, long> DownloadProgressChanged;

        internal abstract Task StartDownloadSubtitles(string url, string outputPath);

        internal abstract Task DownloadFileTaskAsync(long currentPos, string url, string fmt, string filePath, bool isVerbose);
        internal abstract void CancelAsync();
        public CancellationTokenSource cancelToken;

        public event Action<MediaInfo> OnIncompleteDownload;

        protected void raiseProgressChanged(long received, long total)
        {
            if (this.DownloadProgressChanged != null)
                this.DownloadProgressChanged(received, total);
        }

        /// <summary>
        /// The state is set to Pending before the event fires, so handlers already see it.
        /// DLDownloader also checks Pending so that it does not throw after an incomplete download
        /// has been reported.
        /// </summary>
        protected void raiseIncompleteDownload(MediaInfo info)
        {
            info.grabber.State = DownloadState.Pending;
            if (this.OnIncompleteDownload != null)
                this.OnIncompleteDownload(info);
        }

        internal virtual bool isNetworkHungs()
        {
            return false;
        }

        public virtual bool isCanceled { get; protected set; }

        /// <summary>
        /// Only cancels a token source that a subclass created; when there is none, this does
        /// nothing.
        /// </summary>
        public void CompleteCancellation()
        {
            if (cancelToken != null)
                cancelToken.Cancel();
        }

        public abstract void Dispose();
    }
}
