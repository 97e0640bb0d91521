using System;
using System.IO;
using System.Windows;
using RecordCommon;
using ToolboxCommon;

namespace RecordAudio
{
    public class EntryPoint : EntryPointBase<EntryPoint, App>
    {
        private const string Images = "pack://application:,,,/RecordAudio;component/Images/";

        [STAThread]
        public static void Main(string[] args)
        {
            EntryPointBase<EntryPoint, App>.Start(ToolsGuids.RecordAudio, Properties.Strings.toolName, args);
        }

        /// <summary>RecordApplication needs its tool's names and icons before Run.</summary>
        public override void initializeApp(Application app)
        {
            ((App)app).initialize(Properties.Strings.toolName, ToolsIDs.RecordAudio, RecordType.Audio, Images + "appIcon.ico", Images + "blank.png", Images + "blank.png");
        }
    }

    public partial class App : RecordApplication
    {
        internal static RecordAudioPreferences AudioPrefs { get; } = new RecordAudioPreferences();

        private RecordPanel _panel;

        public void SendBlinkToAgent(bool blink)
        {
            sendBlinkToAgent(blink);
        }

        /// <summary>
        /// The panel's button starts or stops a recording, as a launch of the tool does; its lists
        /// choose the saved format and quality.
        /// </summary>
        protected internal override FrameworkElement createMainPanel()
        {
            _panel = new RecordPanel() { DataContext = AudioPrefs };
            _panel._formatCombo.ItemsSource = Enum.GetValues(typeof(FormatOutput));
            _panel._qualityCombo.ItemsSource = Enum.GetValues(typeof(SoundQuality));
            _panel._recordBtn.Click += (s, e) => mainLogic(new string[0]);
            return _panel;
        }

        /// <summary>
        /// Records the chosen sound into the file named by the recorder, with the extension and the
        /// bitrate of the saved format and quality.
        /// </summary>
        protected internal override IRecordSession startRecordSession(CapturEndPoint audioSource, string filePath)
        {
            if (audioSource == null || audioSource.DevType == AudioSourceType.NoAudio)
                return null;
            var path = Path.ChangeExtension(filePath, "." + AudioPrefs.SoundFormat.ToString().ToLowerInvariant());
            return new AudioRecording(audioSource, path, (int)AudioPrefs.Size, AudioPrefs.SoundFormat, _panel);
        }
    }
}
