/*
 * Builds the preference controls. The format combo lists EnumToStringConverter's table and writes
 * the choice straight back to App.Prefs.SoundFormat through a two-way binding. The folder combo is
 * given App.FolderPrefs before it is prepared.
 */
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using DownloaderCommon;
using ToolboxCommon;

namespace DownloadAudio
{
    /// <summary>
    /// Preferences: the audio format and the download folder, bound to App.Prefs.
    /// </summary>
    public partial class PrefPanel : ToolPrefsPanel
    {
        public PrefPanel()
        {
            InitializeComponent();
            cmbFormat.ItemsSource = EnumToStringConverter<FormatOutput>.enumTable;
            cmbFormat.SetBinding(Selector.SelectedValueProperty, new Binding(nameof(DownloadAudioPrefs.SoundFormat)) { Source = App.Prefs, Mode = BindingMode.TwoWay });
            saveComboPanel.FolderPrefs = App.FolderPrefs;
            saveComboPanel.prepareComboBox();
        }
    }
}
