/*
 * Describes a toast notification and hands it to a separate notification manager process. show
 * serializes the fields to JSON with short keys and writes that JSON into a new volatile registry
 * subkey named by a fresh GUID under the manager's registry path. It then starts the manager
 * unelevated, passing the --reg argument and that GUID. The public constructor fills in the app ID
 * from the entry assembly's location and copies the logo into a per-user icon cache; the
 * parameterless constructor leaves every property unset. Each of the three button actions is
 * serialized to a dictionary so that BaseButtonAction.fromDictionary can rebuild it.
 */
using System;
using System.IO;
using System.Web.Script.Serialization;
using System.Windows;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Reflection;

namespace ToolboxCommon.Notifications {
    public class Notification {    
        public string AppID { get; set; }
        public string AppName { get; set; }
        public string Argument { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string InformativeText { get; set; }
        public string ActionButtonTitle { get; set; }
        public string OtherButtonTitle { get; set; }
        public string ContentImagePath { get; set; }
        public string LogoImagePath { get; set; }
        public string Group { get; set; }
        public Audio Sound { get; set; }
        public string Tag { get; set; }

        public virtual bool HasUserActions {
            // A null action counts as not a user action.
            get => isUserAction( ToastAction ) || isUserAction( ButtonAction ) || isUserAction( OtherButtonAction );
        }

        /// <summary>
        /// The defaults are plain base actions, which are not user actions, so HasUserActions stays
        /// false until one is replaced.
        /// </summary>
        public BaseButtonAction ButtonAction { get; set; } = new BaseButtonAction();
        public BaseButtonAction OtherButtonAction { get; set; } = new BaseButtonAction();
        public BaseButtonAction ToastAction { get; set; } = new BaseButtonAction();

        /// <summary>
        /// The default logo path is a WPF pack URI into the application's resources.
        /// </summary>
        public Notification(string appName, string logoImagePath = "pack://application:,,,/Images/appIcon.ico") {
            AppName = appName;
            AppID = ShellApi.GetCurrentAppID( Assembly.GetEntryAssembly().Location );
            // The logo argument is used only to fill the cache; the stored LogoImagePath is the
            // path of the cached file.
            LogoImagePath = saveIconCache( logoImagePath );
        }

        public Notification() { }

        public virtual void show() {
            var path = putToRegistry();
            var npath = NotificationDefines.getNotificationManagerPath();
            // If writing the registry key failed, putToRegistry returns null and the manager is
            // not started.
            if( !string.IsNullOrEmpty( path ) ) {
                Utils.executeProcessUnelevated( npath, NotificationDefines.CmdLineArgs.FromReg, path );
            }
        }

        public string serialize() {
            try {
                var ser = new JavaScriptSerializer();


                // The short keys are the ones the notification manager reads back.
                var data = new 
                {
                    id = AppID,
                    a = Argument,
                    an = AppName,
                    t = Title,
                    s = Subtitle,
                    i = InformativeText,
                    abt = ActionButtonTitle,
                    obt = OtherButtonTitle,
                    ci = ContentImagePath,
                    lip = LogoImagePath,
                    aba = ButtonAction?.serialize(),
                    oba = OtherButtonAction?.serialize(),
                    ta = ToastAction?.serialize(),
                    sd = Sound.ToString(),
                    g = Group,
                    tag = Tag
                };
                // Any exception while building or serializing the data makes this method return an
                // empty string, and putToRegistry stores that string as is.
                return ser.Serialize( data );
            }
            catch {
            }

            return "";
        }

        /// <summary>
        /// Reads a pack resource or a file and returns its bytes as Base64. Null input gives null;
        /// any error is logged and gives an empty string.
        /// </summary>
        internal string imageToString( string uri ) {
            if( uri == null )
                return null;

            try {
                Stream stream;
                if( uri.StartsWith( "pack://" ) )
                    stream = Application.GetResourceStream( new Uri( uri, UriKind.RelativeOrAbsolute ) ).Stream;
                else 
                    stream = File.OpenRead( uri );

                // The length is cast to int, so the stream must report its Length and be under 2
                // GB.
                int len = (int)stream.Length;
                byte[] data = new byte[len];

                stream.Read( data, 0, len );
                return Convert.ToBase64String( data );
            }
            catch( Exception ex ) {
                Logging.PTLog( "Failed to save image to base64: {0}", ex );
            }

            return "";
        }

        internal string putToRegistry() {
            try {
                using( var regKey = Registry.CurrentUser.CreateSubKey( NotificationDefines.RegistryPath ) ) {
                    // A fresh GUID per call keeps notifications shown in a row from overwriting
                    // each other's entry; this GUID is the value show passes to the manager.
                    string keyId = Guid.NewGuid().ToString();
                    // RegistryOptions.Volatile keeps the subkey in memory only, so it does not
                    // survive a restart.
                    using( var key = regKey.CreateSubKey( keyId, RegistryKeyPermissionCheck.Default, RegistryOptions.Volatile ) ) {
                        key.SetValue( "Notification", serialize() );
                        return keyId;
                    }
                }
            }
            catch( Exception ex ) {
                Logging.PTLog( "Can't put NotificationInfo to registry: {0}", ex );
            }

            return null;
        }

        public string saveIconCache(string iconPath) {
            return prepareIconInCache( iconPath );
        }

        /// <summary>
        /// The icon is cached per entry assembly as the exe name plus ".ico" under the local
        /// application data folder. It is written only when that file does not exist yet, so later
        /// calls return the existing path whatever iconPath is.
        /// </summary>
        public static string prepareIconInCache( string iconPath ) {
            string iconCacheFolder = Path.Combine(
                                    Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ),
                                    @"ContosoToolbox\NotificationIconCache"
                                    );
            string iconName = Path.GetFileNameWithoutExtension( Assembly.GetEntryAssembly().Location ) + ".ico";
            
            if( !Directory.Exists( iconCacheFolder ) )
                Directory.CreateDirectory( iconCacheFolder );

            if( !File.Exists( Path.Combine( iconCacheFolder, iconName ) ) ) {
                File.Delete( Path.Combine( iconCacheFolder, iconName ) );

                Uri.TryCreate( iconPath, UriKind.RelativeOrAbsolute, out var uri );
                
                string pnIcoPath = Path.Combine( iconCacheFolder, iconName );
                using( var s = new FileStream( pnIcoPath, FileMode.CreateNew ) ) {
                    // The source is read with Application.GetResourceStream, so iconPath has to
                    // resolve to an application resource such as the default pack URI.
                    Application.GetResourceStream( uri ).Stream.CopyTo( s );
                }
                return pnIcoPath;
            }
            return Path.Combine( iconCacheFolder, iconName );
        }

        private bool isUserAction( BaseButtonAction action ) {
            if( action == null )
                return false;

            return action.IsUserAction;
        }
    }
}
