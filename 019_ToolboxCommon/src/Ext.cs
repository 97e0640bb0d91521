/*
 * Small extension helpers: typed get and set over string-keyed object dictionaries, and a
 * predicate search over lists.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace ToolboxCommon {
    public static class Ext {
        public static void set<T>( this IDictionary<string, Object> dct, string key, T value ) {
            dct[key] = value;
        }

        public static T get<T>( this IDictionary<string, Object> dct, string key, T defVal = default( T ) ) {
            try {
                Object val;
                if( dct.TryGetValue( key, out val ) )
                    return (T)Convert.ChangeType( val, typeof( T ) );
            }
            catch { }

            return defVal;
        }

        public static int findIndex<T>( this IList<T> lst, Func<T, bool> predicate, int startIndex = 0 ) {
            // A startIndex at or past Count returns -1 without calling the predicate.
            for( int i = startIndex; i < lst.Count; i++ ) {
                if( predicate( lst[i] ) )
                    return i;
            }

            return -1;
        }
    }
}
