/*
 * Holds the DownloadVideo tool's preferences as WPF dependency properties on a ToolPreferences
 * subclass: quality, conversion, subtitle, tray and window settings, plus three saved queues.
 * Pending playlists and pending downloads are stored as JSON strings, and past downloads as UTF-8
 * JSON bytes. Each queue is deserialized on first read into a static list cache, which callers
 * then change in place. SavePendingDownloads and SavePastDownloads write the caches back into the
 * stored properties on the dispatcher. Every property change is passed on through the internal
 * PropertyChanged event, and the window size is kept as text and parsed back, with 300x400 as the
 * fallback.
 */
using DownloaderCommon;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows;
using ToolboxCommon;

namespace DownloadVideo
{
    [ToolNameAttribute("DownloadVideo")]
    public class DownloadVideoPrefs : ToolPreferences
    {
        /// <summary>
        /// The list caches are static, so every instance of this class shares them; null means the
        /// list has not yet been loaded from its stored data this session.
        /// </summary>
        private static List<Playlist> _pendingPlaylists;
        private static List<DownloadFile> _pendingDownloads;
        private static List<DownloadFile> _pastDownloads;
        /// <summary>
        /// Used both as the default for WindowSizeStr and as the fallback when parsing fails; it is
        /// declared above WindowSizeStrProp because static initializers run in textual order and
        /// that registration reads it.
        /// </summary>
        private static Size _defaultWindowSize = new Size(300, 400);

        /// <summary>
        /// Raised after the base handling for every dependency property change on this object,
        /// passing the same change arguments.
        /// </summary>
        internal event Action<DependencyPropertyChangedEventArgs> PropertyChanged;

        /// <summary>
        /// Registered with VideoQualityHigh as its default, so an unset preference reads as high
        /// quality.
        /// </summary>
        public static readonly DependencyProperty QualityProp = DependencyProperty.Register(nameof(Quality), typeof(VideoQuality), typeof(DownloadVideoPrefs), new UIPropertyMetadata(VideoQuality.VideoQualityHigh));
        /// <summary>
        /// Gets or sets the download option to use by default:
        /// 1080p, 720p, etc.
        /// </summary>
        public VideoQuality Quality
        {
            get { return (VideoQuality)GetValue(QualityProp); }
            set { SetValue(QualityProp, value); }
        }

        public static readonly DependencyProperty ConvertOptionsProp = DependencyProperty.Register(nameof(ConvertOptions), typeof(ConvertOptions), typeof(DownloadVideoPrefs), new UIPropertyMetadata(ConvertOptions.ConvertToMp4));
        public ConvertOptions ConvertOptions
        {
            get { return (ConvertOptions)GetValue(ConvertOptionsProp); }
            set { SetValue(ConvertOptionsProp, value); }
        }

        /// <summary>
        /// Registered without metadata, so like TrayIconPinned it defaults to false.
        /// </summary>
        public static readonly DependencyProperty NotFirstMaxProp = DependencyProperty.Register(nameof(NotFirstMax), typeof(bool), typeof(DownloadVideoPrefs));
        public bool NotFirstMax
        {
            get { return (bool)GetValue(NotFirstMaxProp); }
            set { SetValue(NotFirstMaxProp, value); }
        }

        public static readonly DependencyProperty TrayIconPinnedProp = DependencyProperty.Register(nameof(TrayIconPinned), typeof(bool), typeof(DownloadVideoPrefs));
        public bool TrayIconPinned
        {
            get { return (bool)GetValue(TrayIconPinnedProp); }
            set { SetValue(TrayIconPinnedProp, value); }
        }

        public static readonly DependencyProperty DownloadSubtitlesProp = DependencyProperty.Register(nameof(DownloadSubtitles), typeof(bool), typeof(DownloadVideoPrefs), new PropertyMetadata(false));
        public bool DownloadSubtitles
        {
            get { return (bool)GetValue(DownloadSubtitlesProp); }
            set { SetValue(DownloadSubtitlesProp, value); }
        }

        /// <summary>
        /// Holds the pending playlists as JSON text; the list form lives in the static cache until
        /// SavePendingDownloads writes it back.
        /// </summary>
        public static readonly DependencyProperty PlaylistsPendingProp = DependencyProperty.Register("PlaylistsPendingData", typeof(string), typeof(DownloadVideoPrefs));
        public string PlaylistsPendingData
        {
            get { return (string)GetValue(PlaylistsPendingProp); }
            set { SetValue(PlaylistsPendingProp, value); }
        }
        public List<Playlist> PendingPlaylists
        {
            get 
            {
                // With nothing stored and nothing cached, an empty list is cached and returned, so
                // later additions reach the save step; a cached list is returned even if the
                // stored text is null.
                if (PlaylistsPendingData == null && _pendingPlaylists == null)
                    return _pendingPlaylists = new List<Playlist>();
                
                if (_pendingPlaylists == null)
                {
                    var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                    // If the stored string does not hold a list, an empty list is cached, so items
                    // added to it are saved.
                    _pendingPlaylists = serializer.Deserialize(PlaylistsPendingData, typeof(List<Playlist>)) as List<Playlist> ?? new List<Playlist>();
                    return _pendingPlaylists;
                }

                return _pendingPlaylists;
            }
            // Replaces only the cache; the stored text keeps its old value until
            // SavePendingDownloads runs.
            set { _pendingPlaylists = value; }
        }

        public static readonly DependencyProperty PendingDownloadsProp = DependencyProperty.Register("PendingDownloadsData", typeof(string), typeof(DownloadVideoPrefs));
        public string PendingDownloadsData
        {
            get { return (string)GetValue(PendingDownloadsProp); }
            set { SetValue(PendingDownloadsProp, value); }
        }
        public List<DownloadFile> PendingDownloads
        {
            get 
            { 
                if (PendingDownloadsData == null && _pendingDownloads == null)
                    return _pendingDownloads = new List<DownloadFile>();

                // The loaded list, or an empty one, ends up in the cache.
                if (_pendingDownloads == null)
                    GetPendingDownloads();

                return _pendingDownloads;
            }
            set { _pendingDownloads = value; }
        }
        /// <summary>
        /// Re-parses the stored text on every call and overwrites the cache, so changes made to the
        /// cached list since the last save are dropped.
        /// </summary>
        public List<DownloadFile> GetPendingDownloads()
        { 
            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            _pendingDownloads = serializer.Deserialize(PendingDownloadsData, typeof(List<DownloadFile>)) as List<DownloadFile> ?? new List<DownloadFile>();
            return _pendingDownloads;
        }
        /// <summary>
        /// Works like GetPendingDownloads: re-reads PlaylistsPendingData and replaces the playlist
        /// cache, with an empty list if the result is not a list.
        /// </summary>
        public List<Playlist> GetPendingPlaylists()
        {
            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            _pendingPlaylists = serializer.Deserialize(PlaylistsPendingData, typeof(List<Playlist>)) as List<Playlist> ?? new List<Playlist>();
            return _pendingPlaylists;
        }
        /// <summary>
        /// Called when closing the app in order to serialize the data for
        /// start on next opening.
        /// </summary>
        public void SavePendingDownloads()
        {
            // The writes go through App.execInDispatcher because a DependencyObject's properties
            // must be set on the thread that owns it.
            App.execInDispatcher(() =>
            {
                var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                // A null cache keeps the stored data, so a list that was never touched this session
                // is saved as it was before.
                PendingDownloadsData = _pendingDownloads == null ? PendingDownloadsData : serializer.Serialize(_pendingDownloads);
                PlaylistsPendingData = _pendingPlaylists == null ? PlaylistsPendingData : serializer.Serialize(_pendingPlaylists);
            }, false);
        }

        /// <summary>
        /// Unlike the two pending queues, past downloads are stored as UTF-8 bytes of JSON text
        /// rather than as a string.
        /// </summary>
        public static readonly DependencyProperty downloadFilesProp = DependencyProperty.Register("dlFileData", typeof(byte[]), typeof(DownloadVideoPrefs));
        public byte[] dlFileData
        {
            get { return (byte[])GetValue(downloadFilesProp); }
            set { SetValue(downloadFilesProp, value); }
        }
        public List<DownloadFile> PastDownloads
        {
            get 
            {
                if (dlFileData == null && _pastDownloads == null)
                    return _pastDownloads = new List<DownloadFile>();
                
                if (_pastDownloads == null)
                {
                    var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                    // Any failure while decoding or deserializing the stored bytes leaves an empty
                    // history instead of an exception from the getter.
                    try
                    {
                        _pastDownloads = serializer.Deserialize(Encoding.UTF8.GetString(dlFileData), typeof(List<DownloadFile>)) as List<DownloadFile>
                            ?? new List<DownloadFile>();
                    }
                    catch 
                    {
                        _pastDownloads = new List<DownloadFile>();
                    }
                    return _pastDownloads;
                }

                return _pastDownloads; 
            }
            // As with the other lists, this setter changes only the cache; dlFileData is refreshed
            // only by SavePastDownloads.
            set { _pastDownloads = value; }
        }
        /// <summary>
        /// Called when closing the app in order to save past downloads
        /// so they can be displayed when the user starts it
        /// (until they clear them.)
        /// </summary>
        public void SavePastDownloads()
        {
            App.execInDispatcher(() =>
            {
                var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                // Reads through the PastDownloads getter, so an untouched history is loaded and
                // re-serialized, and with nothing stored an empty list is written.
                dlFileData = Encoding.UTF8.GetBytes(serializer.Serialize(PastDownloads));
            }, false);
        }

        /// <summary>
        /// The base handler runs first, so ToolPreferences has processed the change before the
        /// event's listeners see it.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (PropertyChanged != null)
                PropertyChanged(e);
        }

        /// <summary>
        /// The default text comes from the 300x400 fallback size, so a new preferences object
        /// reports that size.
        /// </summary>
        public static readonly DependencyProperty WindowSizeStrProp = DependencyProperty.Register("WindowSizeStr", typeof(string), typeof(DownloadVideoPrefs), 
            new PropertyMetadata(_defaultWindowSize.ToString()));
        public string WindowSizeStr 
        {
            get { return GetValue(WindowSizeStrProp) as string; }
            set { SetValue(WindowSizeStrProp, value); }
        }
        public Size WindowSize
        {
            get
            {
                try
                {
                    // A null or malformed string makes Size.Parse throw; the exception is
                    // swallowed and the fallback size is returned instead.
                    return Size.Parse(WindowSizeStr);
                }
                // Ignore
                catch { }

                return _defaultWindowSize;
            }
            set
            {
                // Written with the invariant culture so Size.Parse can read it back under any
                // locale; for example, a 640 by 480 size is stored as "640,480".
                WindowSizeStr = value.ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
