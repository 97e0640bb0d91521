/*
 * Defines the states a download passes through and the callbacks a displayed item implements to
 * receive progress, failure, completion and state changes.
 */
using System;
using System.Collections.Concurrent;

namespace DownloaderCommon
{
    /// <summary>
    /// Members carry implicit values in declaration order, from 0 for NotStarted to 15 for Pending.
    /// </summary>
    public enum DownloadState
    {
        NotStarted,
        Analyzing,
        Analyzed,
        AnalyzingFailed,
        ServerConnectionUnavailable,
        ConnectionFailed,
        Downloading,
        DownloadFinished,
        DownloadFailed,
        DownloadDlFailed,
        Merging,
        MergeFailed,
        Finished,
        Cancelled,
        Converting,
        Pending
    }

    public interface IDisplayItem
    {
        void mergeProgress(int percent, long size);
        void downloadFailed(MediaGrabber grabber, Exception error);
        void downloadCompleted();
        /// <summary>
        /// A state change also passes the byte total and a child count.
        /// </summary>
        void stateChanged(DownloadState newState, long totalBytes, int childCount);
        bool IsInvalid { get; set; }
        void updatePlayListInfo();
        void startDownloadPlaylistSelection();
        void updateItemThumnail();
        void updateItemInfo();
    }
}
