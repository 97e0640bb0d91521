/*
 * Keeps the tool's preferences as WPF dependency properties: the output container, the tray icon
 * pin state and a byte array that holds the XML-serialized history of past conversions.
 * PastConversions turns that byte array into a list the first time it is read and keeps the list
 * in a static field shared by every instance. SaveAll writes the cached list back into the byte
 * array, so changes to the list are stored only after SaveAll runs.
 */
using ConvertCommon;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using ToolboxCommon;

namespace ConvertAudio
{
    [ToolNameAttribute("ConvertAudio")]
    public class ConvertAudioPrefs : ToolPreferences
    {
        /// <summary>
        /// When no value has been set, Container reads as WAV from the registration metadata.
        /// </summary>
        public static readonly DependencyProperty ContainerProp = DependencyProperty.Register("Container",
            typeof(AudioOutputContainer), typeof(ConvertAudioPrefs),
            new UIPropertyMetadata(AudioOutputContainer.WAV));

        public static readonly DependencyProperty TrayIconPinnedProp = DependencyProperty.Register("TrayIconPinned",
            typeof(bool), typeof(ConvertAudioPrefs));

        /// <summary>
        /// Registered under the name "convertFileData"; it holds the raw XML bytes, not objects.
        /// </summary>
        public static readonly DependencyProperty convertFilesProp = DependencyProperty.Register("convertFileData",
           typeof(byte[]), typeof(ConvertAudioPrefs));

        /// <summary>
        /// Static, so every instance reads and writes the same output-folder settings.
        /// </summary>
        private static FolderPreferences _folderPrefs =
            new(PreferencesOutputFolders.ConvertedAudios, Utils.getCurrentToolName());


        public static FolderPreferences FolderPrefs => _folderPrefs;

        public AudioOutputContainer Container
        {
            get => (AudioOutputContainer)GetValue(ContainerProp);
            set => SetValue(ContainerProp, value);
        }

        /// <summary>
        /// Reads the folder id with CheckSilent each time it is accessed; nothing is cached here.
        /// </summary>
        public KnownFolders Location => FolderPrefs.getKnownFolderId(FolderCheckAction.CheckSilent);
        public bool TrayIconPinned
        {
            get => (bool)GetValue(TrayIconPinnedProp);
            set => SetValue(TrayIconPinnedProp, value);
        }

        public byte[] convertFileData
        {
            get => (byte[])GetValue(convertFilesProp);
            set => SetValue(convertFilesProp, value);
        }
        /// <summary>
        /// Once _pastConversions is set, later changes to convertFileData are not read again; the
        /// cached list is returned until it is replaced through the setter.
        /// </summary>
        public List<ConversionFile> PastConversions
        {
            get
            {

                // not used before: one list, kept until the first save stores it
                if (convertFileData == null)
                    return _pastConversions ??= new List<ConversionFile>();
                if (_pastConversions == null)
                {

                    using (var memStream = new System.IO.MemoryStream(convertFileData!))
                    using (var reader = XmlReader.Create(memStream))
                    {
                        var serializer = new XmlSerializer(typeof(List<ConversionFile>));
                        try
                        {
                            // XmlSerializer reports malformed or mismatched XML as
                            // InvalidOperationException, which the catch below turns into an empty
                            // history.
                            return _pastConversions = (List<ConversionFile>)serializer.Deserialize(reader);
                        }
                        catch (InvalidOperationException)
                        {
                            return _pastConversions = new List<ConversionFile>();
                        }
                    }
                }

                return _pastConversions;

            }
            set => _pastConversions = value;
        }

        /// <summary>
        /// Reading PastConversions here loads the list first if it has not been loaded, so the
        /// stored history is written back rather than lost. The work runs through the dispatcher
        /// because a dependency property must be set on the thread that owns the object.
        /// </summary>
        public void SaveAll()
        {
            Utils.execInDispatcher(() =>
            {
                using (var memStream = new System.IO.MemoryStream())
                {
                    var serializer = new XmlSerializer(typeof(List<ConversionFile>));
                    serializer.Serialize(memStream, PastConversions);
                    convertFileData = memStream.ToArray();
                }
            });
        }

        /// <summary>
        /// Static, so the same list is shared by every instance of the class.
        /// </summary>
        private static List<ConversionFile>? _pastConversions;
    }
}
