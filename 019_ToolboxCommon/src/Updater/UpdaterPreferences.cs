/*
 * Holds the updater's string settings as dependency properties in a preferences object that passes
 * "Updater" to its base class. These settings cover details of the last available update, the
 * update URL key and the update descriptions. Each CLR property reads and writes through
 * GetValueAsync and SetValueAsync of AsyncToolPreferences, with its dependency property as the
 * key.
 */
using System.Windows;

namespace ToolboxCommon.Updater {
    class UpdaterPreferences : AsyncToolPreferences {
        /// <summary>
        /// A value that is not a string reads as null; so does an unset property, whose metadata
        /// default is null.
        /// </summary>
        public string LastAvailableUpdateVersion { get => GetValueAsync( LastAvailableUpdateVersionProp ) as string; set => SetValueAsync( LastAvailableUpdateVersionProp, value ); }
        public string LastAvailableUpdateFileName { get => GetValueAsync( LastAvailableUpdateFileNameProp ) as string; set => SetValueAsync( LastAvailableUpdateFileNameProp, value ); }
        public string LastAvailableUpdateChecksum { get => GetValueAsync( LastAvailableUpdateChecksumProp ) as string; set => SetValueAsync( LastAvailableUpdateChecksumProp, value ); }

        public string UpdateUrlKey { get => GetValueAsync( UpdateUrlKeyProp ) as string; set => SetValueAsync( UpdateUrlKeyProp, value ); }
        public string UpdateDescriptions { get => GetValueAsync( UpdateDescriptionsProp ) as string; set => SetValueAsync( UpdateDescriptionsProp, value ); }


        /// <summary>
        /// Each key is registered with AsyncPropertyMetadata and a null default, under the same
        /// name as its CLR property.
        /// </summary>
        public static readonly DependencyProperty LastAvailableUpdateVersionProp = DependencyProperty.Register( "LastAvailableUpdateVersion", typeof( string ), typeof( UpdaterPreferences ), new AsyncPropertyMetadata( null ) );
        public static readonly DependencyProperty LastAvailableUpdateFileNameProp = DependencyProperty.Register( "LastAvailableUpdateFileName", typeof( string ), typeof( UpdaterPreferences ), new AsyncPropertyMetadata( null ) );
        public static readonly DependencyProperty LastAvailableUpdateChecksumProp = DependencyProperty.Register( "LastAvailableUpdateChecksum", typeof( string ), typeof( UpdaterPreferences ), new AsyncPropertyMetadata( null ) );
        public static readonly DependencyProperty UpdateUrlKeyProp = DependencyProperty.Register( "UpdateUrlKey", typeof( string ), typeof( UpdaterPreferences ), new AsyncPropertyMetadata( null ) );
        public static readonly DependencyProperty UpdateDescriptionsProp = DependencyProperty.Register( "UpdateDescriptions", typeof( string ), typeof( CommonPreferences ), new AsyncPropertyMetadata( null ) );

        public UpdaterPreferences() : base("Updater") {
        }
    }
}
