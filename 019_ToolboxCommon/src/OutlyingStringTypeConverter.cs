/*
 * Lets XAML set OutlyingString properties from plain strings. Strings are accepted, wrapped in an
 * object from createObject and initialised with the text. Subclasses override createObject to
 * produce a derived type through the same conversion.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace ToolboxCommon
{
    /// <summary>
    /// Turns a resource key (as written in XAML) into an OutlyingString made by createObject.
    /// </summary>
    public class OutlyingStringTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string content)
            {
                var result = createObject();
                result.initFromContent(content);
                return result;
            }
            // Non-string values go to the base TypeConverter, which throws NotSupportedException
            // for types it cannot convert.
            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// A subclass returns its own OutlyingString type here, and ConvertFrom initialises it the
        /// same way.
        /// </summary>
        protected virtual OutlyingString createObject()
        {
            return new OutlyingString();
        }
    }
}
