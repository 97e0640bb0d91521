/*
 * Holds the RecordAudio tool's three settings as WPF dependency properties on a ToolPreferences
 * subclass, so they can be bound and take registered defaults. Each CLR property only forwards to
 * GetValue or SetValue on its matching registered field. Until set, Size reads as
 * SoundQuality.Large, SoundFormat as FormatOutput.MP3, and AudioSource as null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using ToolboxCommon;

namespace RecordAudio
{
    [ToolName( "RecordAudio" )]
    [SuppressMessage( "Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces" )]
    [SuppressMessage( "Microsoft.Interoperability", "CA1405:ComVisibleTypeBaseTypesShouldBeComVisible" )]
    public class RecordAudioPreferences : ToolPreferences
    {
        #region Properties

        #region Dependency Properties

        /// <summary>
        /// AudioSource is registered without metadata, so its default is null, the default for
        /// string, and readers must allow for that.
        /// </summary>
        public static readonly DependencyProperty AudioSourceProp =
             DependencyProperty.Register( "AudioSource", typeof( string ), typeof( RecordAudioPreferences ) );

        public static readonly DependencyProperty SizeProp =
             DependencyProperty.Register( "Size", typeof( SoundQuality ), typeof( RecordAudioPreferences ), new UIPropertyMetadata( SoundQuality.Large ) );

        public static readonly DependencyProperty SoundFormatProp =
             DependencyProperty.Register( "SoundFormat", typeof( FormatOutput ), typeof( RecordAudioPreferences ), new UIPropertyMetadata( FormatOutput.MP3 ) );

        #endregion

        /// <summary>
        /// WPF bindings and XAML set the value through the registered property, not through this
        /// wrapper, so logic added to these accessors would be skipped there.
        /// </summary>
        public string AudioSource
        {
            get
            {
                return ( string )GetValue( AudioSourceProp );
            }

            set
            {
                SetValue( AudioSourceProp, value );
            }
        }

        public SoundQuality Size
        {
            get
            {
                return ( SoundQuality )GetValue( SizeProp );
            }
            set
            {
                SetValue( SizeProp, value );
            }
        }

        public FormatOutput SoundFormat
        {
            get
            {
                return ( FormatOutput )GetValue( SoundFormatProp );
            }
            set
            {
                SetValue( SoundFormatProp, value );
            }
        }

        #endregion
    }
}
