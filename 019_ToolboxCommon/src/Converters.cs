/*
 * WPF converters. FoldersConverter turns a bound folder string into a path through
 * CommonPreferences.prepareFolderPath, using the converter parameter as the folder kind and asking
 * for no check. The DelayValues classes reuse the generic enum-to-string converter and markup
 * extension.
 */
using System;

namespace ToolboxCommon
{
    public sealed class FoldersConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing needs a PreferencesOutputFolders parameter; a null or other type throws.
            return CommonPreferences.prepareFolderPath(value as string, (PreferencesOutputFolders)parameter, FolderCheckAction.None);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("FoldersConverter can only be used for one way conversion.");
        }
    }

    public sealed class DelayToStringConverter : EnumToStringConverter<DelayValues> { }
    public sealed class DelayEnumExtension : EnumToStringExtension<DelayValues> { }
}
