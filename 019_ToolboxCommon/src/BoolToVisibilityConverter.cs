/*
 * Maps bool or nullable bool binding values to WPF Visibility and back, with the visibility chosen
 * for true, false and null set through three properties. The markup extension lets XAML create a
 * configured converter inline: each ProvideValue call copies its three properties into a new
 * converter instance.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace ToolboxCommon {
    public class BoolToVisibilityConverter : IValueConverter {
        /// <summary>
        /// Defaults to Visible, the enum's zero value, since no initializer is given.
        /// </summary>
        public Visibility VisibilityOnTrue { get; set; }
        public Visibility VisibilityOnFalse { get; set; } = Visibility.Collapsed;
        public Visibility VisibilityOnNull { get; set; } = Visibility.Collapsed;

        public object Convert( object value, Type targetType, object parameter, CultureInfo culture ) {
            // Null yields VisibilityOnNull; any other value that is not a bool, such as a string, counts as false.
            if( value == null )
                return VisibilityOnNull;
            bool istrue = false;
            if( value is bool ) {
                istrue = (bool)value;
            }
            else if( value is bool? ) {
                var boolVal = (bool?)value;
                if( !boolVal.HasValue )
                    return VisibilityOnNull;

                istrue = boolVal.Value;
            }

            return istrue ? VisibilityOnTrue : VisibilityOnFalse;
        }

        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture ) {
            // When VisibilityOnTrue and VisibilityOnFalse are equal, the true check runs first, so
            // true wins. A Visibility matching neither setting gives null, for example Hidden with
            // the default settings.
            if( value is Visibility ) {
                Visibility val = (Visibility)value;
                if( val == VisibilityOnTrue ) return true;
                if( val == VisibilityOnFalse ) return false;
            }

            return null;
        }
    }

    public class BoolToVisibilityConverterExtension : MarkupExtension {
        public Visibility VisibilityOnTrue { get; set; }
        public Visibility VisibilityOnFalse { get; set; } = Visibility.Collapsed;
        public Visibility VisibilityOnNull { get; set; } = Visibility.Collapsed;

        public override object ProvideValue( IServiceProvider serviceProvider ) {
            return new BoolToVisibilityConverter() { VisibilityOnTrue = VisibilityOnTrue, VisibilityOnFalse = VisibilityOnFalse, VisibilityOnNull = VisibilityOnNull };
        }
    }
}
