/*
 * Fetches one byte range of a URL with an HTTP Range request on a thread-pool thread and reports
 * the outcome through events. start records the range and the shared cancellation source, then
 * queues startDownloadAsync. That method reads the body into a buffer, raises Progress as it goes
 * and ends with one of Finished or OnError, or with no event when cancelled. A 416 reply raises
 * Finished with readAll set, which tells the caller that the range starts past the end of the
 * file.
 */
using System.IO;
using System.Net;
using System.Threading;

namespace DownloaderCommon
{
    public class ChunkReader
    {
        private long _downloaded;
        private object _guard = new object();
        private CancellationTokenSource _cancelToken;

        public event System.Action<ChunkReader> Started;
        public event System.Action<ChunkReader, bool, CancellationTokenSource> Finished;
        public event System.Action<ChunkReader, System.Exception> OnError;
        public event System.Action<ChunkReader, long, CancellationTokenSource> Progress;

        public long StartFrom { get; protected set; }
        public long RequestedSize { get; protected set; }

        /// <summary>
        /// Locked because the reader thread writes this value while handlers on other threads read
        /// it.
        /// </summary>
        public long Downloaded
        {
            get
            {
                lock (this._guard)
                    return this._downloaded;
            }
            set
            {
                lock (this._guard)
                    this._downloaded = value;
            }
        }

        public byte[] Data { get; protected set; }

        public void start(string url, long position, long size, CancellationTokenSource cancelToken)
        {
            StartFrom = position;
            RequestedSize = size;
            _cancelToken = cancelToken;
            ThreadPool.QueueUserWorkItem(startDownloadAsync, url);
        }

        private void startDownloadAsync(object state)
        {
            try
            {
                HttpWebRequest httpRequest = WebRequest.Create(state as string) as HttpWebRequest;
                // HTTP ranges are inclusive, so StartFrom 0 with size 1048576 requests bytes 0 to
                // 1048575.
                httpRequest.AddRange(StartFrom, StartFrom + RequestedSize - 1);
                // ReadWriteTimeout is in milliseconds, so a stalled read fails after 60 seconds
                // and ends in OnError.
                httpRequest.ReadWriteTimeout = 60000;

                // The buffer holds the whole requested range at once, so RequestedSize must fit in
                // an int.
                byte[] buffer = new byte[RequestedSize];
                using (WebResponse response = httpRequest.GetResponse())
                {
                    if (Started != null)
                        Started(this);

                    Downloaded = 0;
                    long readed;
                    // Reads at most 8192 bytes per call and never past RequestedSize. A read that
                    // returns 0 means the server sent fewer bytes than asked, which ends the loop
                    // with a short chunk.
                    while (0 < (readed = System.Math.Min(8192, RequestedSize - Downloaded)))
                    {
                        if (_cancelToken.IsCancellationRequested)
                            return;

                        readed = response.GetResponseStream().Read(buffer, (int)Downloaded, (int)readed);
                        if (readed == 0)
                            break;

                        if (Progress != null)
                            Progress(this, Downloaded + readed, _cancelToken);

                        Downloaded += readed;
                    }
                }

                // The buffer is trimmed to the bytes that arrived, so Data.Length equals
                // Downloaded for the writer.
                System.Array.Resize(ref buffer, (int)Downloaded);
                Data = buffer;
                if (Finished != null)
                    Finished(this, false, _cancelToken);
            }
            catch (System.Exception e)
            {
                WebException we = e as WebException;
                if (we != null)
                {
                    HttpWebResponse hwr = we.Response as HttpWebResponse;
                    // 416 Requested Range Not Satisfiable means StartFrom lies at or beyond the
                    // end of the file. This is the normal end of a chunk sequence, not an error.
                    bool pastEnd = hwr != null && hwr.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable;
                    if (we.Response != null)
                        we.Response.Close();
                    if (pastEnd)
                    {
                        if (Finished != null)
                            Finished(this, true, _cancelToken);
                        return;
                    }
                }

                if (OnError != null)
                    OnError(this, e);
            }
        }

        /// <summary>
        /// Cancels the whole shared source, not only this reader. The read loop checks it before
        /// each read.
        /// </summary>
        public void cancel()
        {
            if (_cancelToken != null)
                _cancelToken.Cancel();
        }
    }
}
