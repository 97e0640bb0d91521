/*
 * Holds the audio tool's saved settings as dependency properties of a ToolPreferences, with the
 * download and playlist lists kept as serialized strings or bytes. Each list is read lazily: the
 * first get deserializes the stored data into a static cache, and later gets return that cache.
 * Nothing is written back until SavePendingDownloads or SavePastDownloads serializes the cache
 * into its property on the UI thread. The window size is stored as an invariant-culture string in
 * the same way.
 */
using DownloaderCommon;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows;
using ToolboxCommon;

namespace DownloadAudio
{
    /// <summary>
    /// The audio tool's settings: the output format, the window size, the history and the pending
    /// downloads and playlists, the lists kept as JSON as DownloadVideoPrefs keeps them.
    /// </summary>
    [ToolName("DownloadAudio")]
    public class DownloadAudioPrefs : ToolPreferences
    {
        /// <summary>
        /// Static, so every DownloadAudioPrefs instance shares one cache per list; a setter
        /// replaces the cache but does not store it.
        /// </summary>
        private static List<Playlist> _pendingPlaylists;
        private static List<DownloadFile> _pendingDownloads;
        private static List<DownloadFile> _pastDownloads;
        private static Size _defaultWindowSize = new Size(300, 400);

        public static readonly DependencyProperty SoundFormatProp = DependencyProperty.Register(nameof(SoundFormat), typeof(FormatOutput), typeof(DownloadAudioPrefs), new UIPropertyMetadata(FormatOutput.Original));
        public FormatOutput SoundFormat
        {
            get { return (FormatOutput)GetValue(SoundFormatProp); }
            set { SetValue(SoundFormatProp, value); }
        }

        public static readonly DependencyProperty PlaylistsPendingProp = DependencyProperty.Register("PlaylistsPendingData", typeof(string), typeof(DownloadAudioPrefs));
        public string PlaylistsPendingData
        {
            get { return (string)GetValue(PlaylistsPendingProp); }
            set { SetValue(PlaylistsPendingProp, value); }
        }

        public List<Playlist> PendingPlaylists
        {
            get { return _pendingPlaylists ?? (_pendingPlaylists = load<Playlist>(PlaylistsPendingData)); }
            set { _pendingPlaylists = value; }
        }

        public static readonly DependencyProperty PendingDownloadsProp = DependencyProperty.Register("PendingDownloadsData", typeof(string), typeof(DownloadAudioPrefs));
        public string PendingDownloadsData
        {
            get { return (string)GetValue(PendingDownloadsProp); }
            set { SetValue(PendingDownloadsProp, value); }
        }

        public List<DownloadFile> PendingDownloads
        {
            get { return _pendingDownloads ?? (_pendingDownloads = load<DownloadFile>(PendingDownloadsData)); }
            set { _pendingDownloads = value; }
        }

        /// <summary>
        /// Past downloads are stored as the UTF-8 bytes of the JSON rather than as a string.
        /// </summary>
        public static readonly DependencyProperty downloadFilesProp = DependencyProperty.Register("dlFileData", typeof(byte[]), typeof(DownloadAudioPrefs));
        public byte[] dlFileData
        {
            get { return (byte[])GetValue(downloadFilesProp); }
            set { SetValue(downloadFilesProp, value); }
        }

        public List<DownloadFile> PastDownloads
        {
            get { return _pastDownloads ?? (_pastDownloads = load<DownloadFile>(dlFileData == null ? null : Encoding.UTF8.GetString(dlFileData))); }
            set { _pastDownloads = value; }
        }

        /// <summary>
        /// A stored list; empty when nothing or no list is stored.
        /// </summary>
        private static List<T> load<T>(string data)
        {
            try
            {
                // A null input and a JSON literal null both give an empty list; malformed JSON is
                // caught below with the same result.
                return (data == null ? null : new JavaScriptSerializer().Deserialize<List<T>>(data)) ?? new List<T>();
            }
            catch
            {
                return new List<T>();
            }
        }

        public void SavePendingDownloads()
        {
            // Passing false makes the call wait, so the data is set on the dependency object's
            // thread before the method returns.
            App.execInDispatcher(() =>
            {
                var serializer = new JavaScriptSerializer();
                PendingDownloadsData = serializer.Serialize(PendingDownloads);
                PlaylistsPendingData = serializer.Serialize(PendingPlaylists);
            }, false);
        }

        public void SavePastDownloads()
        {
            // Same as above for the history: JSON, then UTF-8 bytes, written synchronously on the
            // UI thread.
            App.execInDispatcher(() => dlFileData = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(PastDownloads)), false);
        }

        /// <summary>
        /// The default is 300 by 400, written in invariant form as "300,400".
        /// </summary>
        public static readonly DependencyProperty WindowSizeStrProp = DependencyProperty.Register("WindowSizeStr", typeof(string), typeof(DownloadAudioPrefs),
            new PropertyMetadata(_defaultWindowSize.ToString(CultureInfo.InvariantCulture)));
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
                    // Size.Parse reads the invariant form, e.g. "640,480" gives 640 by 480; a null
                    // or unreadable string falls through to the default.
                    return Size.Parse(WindowSizeStr);
                }
                catch { }
                return _defaultWindowSize;
            }
            // Invariant culture keeps a comma separator whatever the user's locale, so Parse above
            // can read the value back.
            set { WindowSizeStr = value.ToString(CultureInfo.InvariantCulture); }
        }
    }
}
