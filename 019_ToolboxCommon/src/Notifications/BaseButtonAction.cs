/*
 * Defines notification button actions that can be turned into a dictionary and rebuilt from one.
 * serialize stores the concrete type's full name under "bat", and subclasses add their own keys.
 * fromDictionary looks that name up among the BaseButtonAction types found when the class first
 * initializes, creates the type through its parameterless constructor and lets deserialize read
 * back its keys. OpenFileAction carries a file name and opens it through the shell when executed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ToolboxCommon.Notifications {
    public class BaseButtonAction {
        /// <summary>
        /// Shared instance; because it is a public non-readonly field, any caller can replace it.
        /// </summary>
        public static BaseButtonAction Empty = new BaseButtonAction();

        /// <summary>
        /// Marks actions that do something for the user; Notification.HasUserActions is computed
        /// from this flag.
        /// </summary>
        public virtual bool IsUserAction => false;

        public virtual IDictionary<string, object> serialize() {
            string bat = GetType().FullName;

            var dct = new Dictionary<string, object>() {
                { "bat", bat }
            };

            return dct;
        }

        public virtual void deserialize( IDictionary<string, object> vals ) {

        }

        public virtual void execute() {

        }

        public static BaseButtonAction fromDictionary( IDictionary<string, object> vals ) {
            // A null dictionary gives a plain base action without calling deserialize.
            if( vals == null )
                return new BaseButtonAction();

            BaseButtonAction res = null;
            try {
                string bat = vals.get<string>( "bat", null );
                // Matches on the full type name: a dictionary holding
                // "ToolboxCommon.Notifications.OpenFileAction" rebuilds an OpenFileAction. An
                // unknown or missing name falls back to the base type.
                var tp = _btnActionsTypes.FirstOrDefault( x => x.FullName == bat );
                if( tp != null )
                    res = tp.GetConstructor( new Type[0] ).Invoke( new object[0] ) as BaseButtonAction;
            }
            catch { }

            if( res == null )
                res = new BaseButtonAction();

            // deserialize runs even on the fallback, and it receives the whole dictionary.
            res.deserialize( vals );
            return res;
        }

        /// <summary>
        /// The type list is captured once, so only assemblies loaded by that point can be rebuilt.
        /// Types that cannot be loaded (a dependency missing) are skipped.
        /// </summary>
        private static Type[] _btnActionsTypes = prepareButtonActionsTypes();
        private static Type[] prepareButtonActionsTypes() {
            var baseType = typeof( BaseButtonAction );
            return AppDomain.CurrentDomain.GetAssemblies().SelectMany( asm => {
                try { return asm.GetTypes(); }
                catch( System.Reflection.ReflectionTypeLoadException e ) { return e.Types.Where( tp => tp != null ).ToArray(); }
            } ).Where( tp => { try { return baseType.IsAssignableFrom( tp ); } catch { return false; } } ).ToArray();
        }
    }

    public class CloseAction : BaseButtonAction {
        
    }

    public class OpenFileAction : BaseButtonAction {
        protected string _fileName;


        public override bool IsUserAction => true;

        /// <summary>
        /// fromDictionary uses only this parameterless constructor; the file name is then filled in
        /// by deserialize.
        /// </summary>
        public OpenFileAction() { 
        
        }

        public OpenFileAction(string fileName) {
            _fileName = fileName;
        }

        public override IDictionary<string, object> serialize() {
            var dct = base.serialize();
            // Stored under "f", the same key deserialize reads; a missing key leaves the name
            // null.
            dct.set( "f", _fileName );

            return dct;
        }

        public override void deserialize( IDictionary<string, object> vals ) {
            base.deserialize( vals );
            this._fileName = vals.get<string>( "f", null );
        }

        public override void execute() {
            try {
                Process p = new Process();
                // UseShellExecute lets the name be a document or URL opened by its associated
                // program, not only an executable. Failures are logged, not thrown.
                p.StartInfo = new ProcessStartInfo( _fileName ) { UseShellExecute = true  } ;
                p.Start();
            }
            catch( Exception ex ) {
                Logging.LOG( $"OpenFileAction error: {ex}" );
            }
        }
    }

}
