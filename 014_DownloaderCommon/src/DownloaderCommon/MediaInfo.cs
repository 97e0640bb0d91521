/*
 * Describes one download, or a playlist of child downloads, with its target and partial file
 * paths, byte positions, thumbnail and parsed info. An entry counts as a playlist only when its
 * items list is non-null, and as a playlist child only when parent is non-null. The item callbacks
 * pass progress, failure, merge and completion on to the owning grabber's updateItemsProperties,
 * and pass state changes to its itemStateChanged. So grabber must be set before any callback runs.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Windows;
using System.Windows.Media;
using ToolboxCommon;
using Ext = ToolboxCommon.Utils;




namespace DownloaderCommon
{
	public class MediaInfo
	{
		public string url;
		public string title;
		public AudioMetadata metadata { get; set; }
		public string targetPath;
		public bool IsPartial { get; set; }
		public string partialFile;
		public string audioPartialFile;

		public string subtitlePath;

		internal string targetFileName;

		internal string thumbnailUrl;
		public string thumbnailFile;
		internal ImageSource thumbnail;
		internal int thumbnailImgCount;

		public long fullSize;
		public long currentPosition;
		public long audioCurrentPosition;

		public TimeSpan duration;

		public string language;

		/// <summary>
		/// Each instance gets a fresh GUID string as its ID when it is constructed.
		/// </summary>
		public string ID = Guid.NewGuid().ToString();
		public MediaGrabber grabber;
		internal IDictionary<string, object> info;
		public MediaInfo parent;
		public List<MediaInfo> items;
		public int analizedCount;
		public int finishedCount;

		public bool isParsed;

		public bool isPlaylist
		{
			get { return items != null; }
		}

		internal bool isItemInPlaylist
		{
			get { return parent != null; }
		}


		public void itemDownloadFailed(MediaInfo info, Exception ex)
		{
			grabber.updateItemsProperties();
		}

		public void itemDownloadProgress(MediaInfo info)
		{
			grabber.updateItemsProperties();
		}

		public void itemMergeProgress(int percent, MediaGrabber videoGrabber)
		{
			grabber.updateItemsProperties();
		}

		public void itemDownloadCompleted(MediaInfo info)
		{
			grabber.updateItemsProperties();
		}

		public void itemStateChanged(DownloadState value)
		{
			grabber.itemStateChanged(value);
		}
	}
}
