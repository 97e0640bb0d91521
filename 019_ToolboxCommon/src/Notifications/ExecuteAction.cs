/*
 * Two notification actions built on OpenFileAction. One launches a program with stored arguments
 * relative to the install folder; the other shows a file in Explorer. Each catches and logs its
 * own exceptions, so a failing action does not reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace ToolboxCommon.Notifications {
    /// <summary>
    /// Runs a program with arguments; a bare file name is taken from the install folder.
    /// </summary>
    public class ExecuteAction : OpenFileAction {
        protected string _args;

        /// <summary>
        /// Leaves _args null until deserialize fills it.
        /// </summary>
        public ExecuteAction() {
        }

        public ExecuteAction(string fileName, string args = null) : base(fileName) {
            _args = args;
        }

        public override IDictionary<string, object> serialize() {
            var dct = base.serialize();
            // The key "a" must match the one read in deserialize, or the arguments are lost on a
            // round trip.
            dct.set( "a", _args );
            return dct;
        }

        public override void deserialize( IDictionary<string, object> vals ) {
            base.deserialize( vals );
            // A missing key gives null, which execute turns into an empty argument string.
            _args = vals.get<string>( "a", null );
        }

        public override void execute() {
            try {
                // Path.Combine returns _fileName unchanged when it is rooted: "tool.exe" becomes
                // the install folder plus "tool.exe", but "C:\x\a.exe" stays as it is.
                var path = Path.Combine( Utils.getInstallLocation(), _fileName );
                Process.Start( new ProcessStartInfo( path, _args ?? "" ) { UseShellExecute = true } );
            }
            catch( Exception ex ) {
                Logging.LOG( $"ExecuteAction error: {ex}" );
            }
        }
    }

    /// <summary>
    /// Opens Explorer with the file selected.
    /// </summary>
    public class OpenInFolderAction : OpenFileAction {
        public OpenInFolderAction() {
        }

        public OpenInFolderAction(string fileName) : base(fileName) {
        }

        public override void execute() {
            try {
                // Unlike ExecuteAction, the file name is passed as stored, not combined with the
                // install folder.
                Utils.showFileInExplorer( _fileName );
            }
            catch( Exception ex ) {
                Logging.LOG( $"OpenInFolderAction error: {ex}" );
            }
        }
    }
}
