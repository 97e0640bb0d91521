/*
 * Downloads a file over HTTP in sequential byte ranges and writes each range at its own offset in
 * the target file, so a download can resume from a saved position. DownloadFileTaskAsync resets
 * state, starts a watchdog timer and runs startDownload on the pool; startDownload opens the file,
 * starts the first ChunkReader and blocks. Reader_Finished writes each finished chunk and starts
 * the next range, until the server answers that a range lies past the end. Errors go through
 * Reader_OnError and cancellation through CancelAsync. Reader events arrive on pool threads, so
 * shared state is handled under _guard.
 */
using System;
using System.Threading;
using System.Net;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using ToolboxCommon;
using DownloaderCommon;

namespace DownloadVideo
{
    internal class HttpDownloader : IDownloader
    {
        /// <summary>
        /// Watchdog period and stall limit: after 30 seconds with no chunk progress, the download
        /// is flagged as hung.
        /// </summary>
        private static readonly TimeSpan _progressIntervalSecs = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Number of readers started at once. With 1, ranges are fetched strictly one after
        /// another, each started from the previous one's Finished event.
        /// </summary>
        private static readonly int MAX_THREADS = 1;
        private static readonly long CHUNK_SIZE = 1048576;//1MB

        private Timer _progressTimer = null;
        private bool _isNetworkHungs = false;
        /// <summary>
        /// Start of the next range to request. It stays one chunk ahead of the bytes already
        /// written.
        /// </summary>
        private long _maxPosition = 0;
        /// <summary>
        /// Bytes accounted for so far: the resume offset plus the Downloaded count of every
        /// finished chunk. Chunks still in flight are not counted.
        /// </summary>
        public long _fullSize;
        private string _url;

        private Task _downloadTask = null;
        private const int MB = 1048576;
        private bool _isVideo = false;
        private MediaInfo _info = null;

        private DateTime _lastProgressTime = DateTime.Now;
        public long _chunkSize;

        /// <summary>
        /// Readers in flight. CancelAsync sets this to null, and the handlers treat null as
        /// cancelled.
        /// </summary>
        private List<ChunkReader> _readers = new List<ChunkReader>();
        /// <summary>
        /// Set once a reader reports a range past the end; after that, no new chunk is started.
        /// </summary>
        private bool _readCompleted = false;
        private System.IO.FileStream MediaStream;
        /// <summary>
        /// Signalled when the download is done or has failed, which releases the wait in
        /// startDownload.
        /// </summary>
        AutoResetEvent _finished = new AutoResetEvent(false);
        private string _filePath = string.Empty;
        /// <summary>
        /// Lock for the fields shared between the caller, the timer and the reader threads.
        /// </summary>
        private object _guard = new object();

        internal HttpDownloader(MediaInfo info, string url, bool isVideo, long chunkSize)
        {
            _url = url;
            _isVideo = isVideo;
            _info = info;
            _chunkSize = chunkSize;
        }

        private void webClientDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            isCanceled = e.Cancelled;
            if (_progressTimer != null)
            {
                _progressTimer.Dispose();
                _progressTimer = null;
            }
        }

        private void progressTimer_Tick(object state)
        {
            lock (_guard)
            {
                if (DateTime.Now - _lastProgressTime >= _progressIntervalSecs)
                {
                    _isNetworkHungs = true;
                    if (_progressTimer != null)
                    {
                        _progressTimer.Dispose();
                        _progressTimer = null;
                    }
                }
            }
        }

        /// <summary>
        /// Each call makes a new CancellationTokenSource that all readers of this run share.
        /// Cancelling one reader, or calling CompleteCancellation, therefore cancels them all and
        /// also ends the wait in startDownload. An OperationCanceledException is only logged, and
        /// the task completes normally.
        /// </summary>
        internal override Task DownloadFileTaskAsync(long currentPos, string url, string fmt, string filename, bool isVerbose)
        {
            _filePath = filename;
            this.isCanceled = false;
            _lastProgressTime = DateTime.Now;
            _isNetworkHungs = false;
            // A due time of 0 runs the first check at once. The timer trips only after 30 seconds
            // pass with no progress, and then it disposes itself.
            _progressTimer = new Timer(progressTimer_Tick, null, 0, (int)_progressIntervalSecs.TotalMilliseconds);
            _url = url;
            cancelToken = new CancellationTokenSource();
            CancellationToken ct = cancelToken.Token;
            _downloadTask = Task.Run(() =>
            {
                try
                {
                    ct.ThrowIfCancellationRequested();
                    startDownload(currentPos, cancelToken);
                }
                catch (OperationCanceledException ex)
                {
                    Logging.PTLogExt("Task has been cancelled - {0}", ex);
                }
            }, cancelToken.Token);
            return _downloadTask;
        }

        private ChunkReader createReader()
        {
            ChunkReader reader = new ChunkReader();
            reader.Progress += Reader_Progress;
            reader.Finished += Reader_Finished;
            reader.OnError += Reader_OnError;
            return reader;
        }

        /// <summary>
        /// Blocks until _finished is signalled by the last chunk or an error, or the download is
        /// cancelled, then closes the file.
        /// </summary>
        public void startDownload(long currentPos, CancellationTokenSource cancelToken)
        {
            _maxPosition = currentPos == 0 ? 0 : currentPos;

            // A chunk size of 0 falls back to 1 MiB (1048576 bytes).
            var chunkSize = _chunkSize == 0 ? CHUNK_SIZE : _chunkSize;
            _finished.Reset();
            lock (_guard)
            {
                // After a CancelAsync the list stays null, so a run on this instance returns here
                // without opening the file.
                if (_readers == null)
                    return;
                // OpenOrCreate keeps the existing bytes, so a resumed download writes its ranges
                // into the file without truncating what is already on disk.
                MediaStream = new FileStream(_filePath, FileMode.OpenOrCreate);
                _fullSize = _maxPosition;

                // With currentPos 3145728 and 1 MiB chunks, the first reader asks for bytes
                // 3145728 to 4194303, and _maxPosition moves to 4194304.
                for (int s = 0; s < MAX_THREADS; ++s)
                {
                    if (cancelToken.IsCancellationRequested)
                        break;

                    var reader = createReader();
                    reader.start(_url, _maxPosition, chunkSize, cancelToken);
                    _maxPosition += chunkSize;
                    _readers?.Add(reader);
                }
            }
            // A cancelled chunk raises no event, so the cancellation also ends the wait.
            WaitHandle.WaitAny(new WaitHandle[] { _finished, cancelToken.Token.WaitHandle });
            // Flushing and closing under the lock keeps this from overlapping a write in
            // Reader_Finished.
            lock (_guard)
            {
                MediaStream.Flush();
                MediaStream.Close();
            }
            Logging.PTLogExt("Downloaded: {0}", _fullSize);
        }

        /// <summary>
        /// Any chunk failure ends the whole download. The readers are cancelled,
        /// raiseIncompleteDownload marks the item Pending, the watchdog stops and the waiting
        /// startDownload is released.
        /// </summary>
        private void Reader_OnError(ChunkReader reader, Exception error)
        {
            lock (_guard)
            {
                Logging.PTLogExt("Error occured: {0}", error);
                CancelAsync();
                raiseIncompleteDownload(_info);
                _readers?.Clear();
                if (_progressTimer != null)
                {
                    _progressTimer.Dispose();
                    _progressTimer = null;
                }
                _finished.Set();
            }
        }

        private void Reader_Finished(ChunkReader reader, bool readAll, CancellationTokenSource cancelToken)
        {
            lock (_guard)
            {
                // Events that arrive after a cancel are dropped, data included.
                if (_readers == null || cancelToken.IsCancellationRequested)
                    return;

                _fullSize += reader.Downloaded;
                Logging.PTLogExt("ID:{0} Read Batch:{1}, startfrom: {2}, total: {3}, finished: {4}",
                    _info.ID,
                    reader.Downloaded == reader.RequestedSize,
                    reader.StartFrom,
                    _fullSize,
                    readAll
                );

                try
                {
                    // Data is written at the chunk's own StartFrom, so it lands in place whatever
                    // order chunks arrive in. A file shorter than that offset is first extended to
                    // it.
                    if (reader.Downloaded > 0 && MediaStream != null)
                    {
                        if (MediaStream.Length < reader.StartFrom)
                            MediaStream.SetLength(reader.StartFrom);

                        MediaStream.Position = reader.StartFrom;
                        MediaStream.Write(reader.Data, 0, reader.Data.Length);
                    }
                }
                catch (Exception e)
                {
                    Logging.PTLogExt("Can not write file {0}: {1}", _filePath, e);
                    // A failed write is reported as incomplete, but the chain of chunks carries
                    // on.
                    raiseIncompleteDownload(_info);
                }

                this._readers?.Remove(reader);
                // readAll comes only from a range the server rejected as past the end. A short
                // final chunk arrives with readAll false, so one more range is requested. That
                // range's rejection ends the download: the reader is removed, the count drops to 0
                // and _finished is set.
                if (readAll)
                    this._readCompleted = true;

                if (this._readCompleted)
                {
                    if (this._readers?.Count == 0)
                    {
                        this._finished.Set();
                        return;
                    }
                }
                else
                {
                    if (_readers == null)
                        return;

                    ChunkReader chunk = createReader();
                    this._readers.Add(chunk);

                    var chunkSize = _chunkSize == 0 ? CHUNK_SIZE : _chunkSize;
                    chunk.start(_url, this._maxPosition, chunkSize, cancelToken);

                    // The saved position is the start of the chunk in flight: all before it is
                    // written, so a resume fetches that chunk again.
                    if (_isVideo)
                        _info.currentPosition = this._maxPosition;
                    else
                        _info.audioCurrentPosition = this._maxPosition;
                    // Continuing the example, once the first chunk is written, _fullSize is
                    // 4194304. The next range starts at 4194304, the saved position becomes
                    // 4194304 and _maxPosition moves to 5242880.
                    this._maxPosition += chunkSize;
                }

            }
        }

        /// <summary>
        /// Progress is reported per chunk. The received value is _fullSize, which grows only when a
        /// chunk finishes, against the total in _info.fullSize. Each call also resets the hang
        /// watchdog.
        /// </summary>
        private void Reader_Progress(ChunkReader reader, long size, CancellationTokenSource cancelToken)
        {
            lock (_guard)
            {
                if (cancelToken.IsCancellationRequested)
                    return;

                this._lastProgressTime = DateTime.Now;
                raiseProgressChanged(_fullSize, _info.fullSize);
            }
        }

        /// <summary>
        /// Detaches the reader list under the lock and cancels the readers on a pool thread, so the
        /// caller never blocks on them. With _readers null, later calls to startDownload,
        /// Reader_Finished and CancelAsync itself return early.
        /// </summary>
        internal override void CancelAsync()
        {
            lock (_guard)
            {
                if (_readers == null)
                    return;

                var oldReaders = this._readers;
                System.Threading.ThreadPool.QueueUserWorkItem((o) => { cancelReaders(oldReaders); });
                this._readers = null;
            }
        }

        public void cancelReaders(List<ChunkReader> readers)
        {
            foreach (var reader in readers)
            {
                reader.cancel();
            }
        }

        private void webClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            lock (_guard)
            {
                _lastProgressTime = DateTime.Now;
                raiseProgressChanged(e.BytesReceived, e.TotalBytesToReceive);
            }
        }

        public override void Dispose()
        {
            _progressTimer?.Dispose();
            _progressTimer = null;

            _downloadTask?.Dispose();
        }

        /// <summary>
        /// Becomes true only from the watchdog tick and is reset at the start of each download.
        /// </summary>
        internal override bool isNetworkHungs()
        {
            return _isNetworkHungs;
        }

        internal override Task StartDownloadSubtitles(string url, string outputPath)
        {
            return null;
        }
    }
}
