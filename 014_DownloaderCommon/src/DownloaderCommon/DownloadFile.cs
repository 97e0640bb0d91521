/*
 * Serializable data holders for one download item and for a playlist, with no behaviour of their
 * own. The Serializable attribute lets the runtime formatter store them, and the thumbnail goes
 * through ThumbnailWrap's own serialization.
 */
using System;

namespace DownloaderCommon
{
    [Serializable]
    public class Playlist
    {
        public string PlaylistID { get; set; }
        public bool IsPartial { get; set; }
        public string PlaylistName { get; set; }
        public string PlaylistUrl { get; set; }
        public int ChildCount { get; set; }
        public string Thumbnail { get; set; }
        public long TotalSize { get; set; }
        public long CurrentSize { get; set; }
        public string TargetPath { get; set; }
        public int FinishedCount { get; set; }
    }

    [Serializable]
    public class DownloadFile
    {
        public string ID { get; set; }

        public bool IsPartial { get; set; }

        public string VideoName { get; set; }

        public string DownloadURL { get; set; }

        public bool IsInvalid { get; set; }

        public string TargetPath { get; set; }

        public string AudioPath { get; set; }

        public string VideoDomain { get; set; }

        public string DownloadStatus { get; set; }

        /// <summary>
        /// Wrapped so that the image is stored as PNG bytes rather than as a raw bitmap object.
        /// </summary>
        public ThumbnailWrap Thumbnail { get; set; }

        public long FileSize { get; set; }

        public int Duration { get; set; }

        public DownloadState State { get; set; }

        public bool IsVideo { get; set; }

        public string ParentID { get; set; }

        public string PlaylistUrl { get; set; }

        public int ChildCount { get; set; }

        public long CurrentVideoPosition { get; set; }

        public long CurrentAudioPosition { get; set; }
    }
}
