/*
 * Maps enum values of T to localized display strings for XAML binding, using a table that the
 * static constructor builds once per T. The converter looks values up in that table, and
 * ConvertBack scans the table for a matching string. The markup extension exposes the table and
 * hands out the list of names, for example to serve as an ItemsSource.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Markup;

namespace ToolboxCommon {
    public class EnumToStringConverter<T> : IValueConverter where T: struct,IConvertible {
        static EnumToStringConverter() {
            // T's own assembly is searched first; the entry assembly is tried only if that search
            // yields no entries.
            _names = Utils.getEnumStringsFromAssembly<T>( typeof( T ).Assembly );
            if( _names.Count == 0 )
                _names = Utils.getEnumStringsFromAssembly<T>( Assembly.GetEntryAssembly() );
        }

        static Dictionary<T, string> _names;

        public static string[] enumLocalizedNames => _names.Values.ToArray();
        public static Dictionary<T, string> enumTable => _names;

        public object Convert( object value, Type targetType, object parameter, CultureInfo culture ) {
            if( value != null ) {
                // A non-null value must already be a T; any other type makes the unboxing cast
                // throw.
                T val = (T)value;
                string str;
                if( _names.TryGetValue( val, out str ) )
                    return str;
            }

            return null;
        }

        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture ) {
            // Linear scan using Equals on the stored strings. If two enum values share a string,
            // the first in dictionary enumeration order is returned; an unmatched value gives
            // null.
            foreach( var val in _names ) {
                if( val.Value.Equals( value ) )
                    return val.Key;
            }

            return null;
        }
    }

    public class EnumToStringExtension<T> : MarkupExtension where T : struct,IConvertible {
        public Dictionary<T, string> EnumTable = EnumToStringConverter<T>.enumTable;
        public EnumToStringExtension() {

        }

        public override object ProvideValue( IServiceProvider serviceProvider ) {
            // Returns the names array rather than a converter, in the table's enumeration order.
            return EnumToStringConverter<T>.enumLocalizedNames;
        }
    }


}
