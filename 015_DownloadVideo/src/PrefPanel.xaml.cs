/*
 * Binds the preference controls two-way to App.Prefs, so each change goes straight into the shared
 * preferences. It raises SubtitlesPropChanged when the subtitles box is clicked, so the owner can
 * pass the new value on.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using DownloaderCommon;
using ToolboxCommon;

namespace DownloadVideo
{
    /// <summary>
    /// Preferences: quality, mp4 conversion, subtitles and the download folder, bound to App.Prefs.
    /// </summary>
    public partial class PrefPanel : ToolPrefsPanel
    {
        /// <summary>
        /// The subtitles choice changed; the window hands it to the grabbers.
        /// </summary>
        public event Action SubtitlesPropChanged;

        public PrefPanel()
        {
            InitializeComponent();
            cmbQuality.ItemsSource = EnumToStringConverter<VideoQuality>.enumTable;
            cmbQuality.SetBinding(Selector.SelectedValueProperty, new Binding(nameof(DownloadVideoPrefs.Quality)) { Source = App.Prefs, Mode = BindingMode.TwoWay });
            cmbConvert.ItemsSource = EnumToStringConverter<ConvertOptions>.enumTable;
            cmbConvert.SetBinding(Selector.SelectedValueProperty, new Binding(nameof(DownloadVideoPrefs.ConvertOptions)) { Source = App.Prefs, Mode = BindingMode.TwoWay });
            chkSubtitles.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(DownloadVideoPrefs.DownloadSubtitles)) { Source = App.Prefs, Mode = BindingMode.TwoWay });
            saveComboPanel.FolderPrefs = App.FolderPrefs;
            // FolderPrefs is assigned first, so prepareComboBox works on the download folder
            // settings.
            saveComboPanel.prepareComboBox();
        }

        /// <summary>
        /// The event comes from the click handler, so only clicks raise it.
        /// </summary>
        private void subtitlesClick(object sender, System.Windows.RoutedEventArgs e)
        {
            SubtitlesPropChanged?.Invoke();
        }
    }
}
