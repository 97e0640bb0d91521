/*
 * Holds the ResizeImages tool's saved settings as WPF dependency properties on ToolPreferences,
 * with typed CLR wrappers over GetValue and SetValue. Defaults are the original format, MB
 * measurement, proportions preserved and metadata kept. The window size is stored as a string and
 * parsed back into a Size when read.
 */
using System;
using System.Windows;
using System.Globalization;
using ToolboxCommon;

namespace ResizeImages
{
    [ToolNameAttribute("ResizeImages")]
    public class ResizeImagePreferences : ToolPreferences
    {
        /// <summary>
        /// Declared before WindowSizeStrProp because static initializers run in textual order, so
        /// the default string is built from a 600x450 size that is already set.
        /// </summary>
        private static Size _defaultWindowSize = new Size(600, 450);

        public ResizeImageFormat ImgFormat
        {
            get { return (ResizeImageFormat)GetValue(ImgFormatProp); }
            set { SetValue(ImgFormatProp, value); }
        }

        public ResizeMeasure ResizeMeasurement
        {
            get { return (ResizeMeasure)GetValue(ResizeMeasurementProp); }
            set { SetValue(ResizeMeasurementProp, value); }
        }
        public bool PreserveProportions
        {
            get { return (bool)GetValue(PreserveProportionsProp); }
            set { SetValue(PreserveProportionsProp, value); }
        }
        public bool KeepImageMetadata
        {
            get { return (bool)GetValue(KeepImageMetadataProp); }
            set { SetValue(KeepImageMetadataProp, value); }
        }

        public string WindowSizeStr
        {
            get { return GetValue(WindowSizeStrProp) as String; }
            set { SetValue(WindowSizeStrProp, value); }
        }

        /// <summary>
        /// Reading parses the stored string and falls back to 600x450 on any exception, such as a
        /// missing or malformed value. Writing formats with invariant culture, so the separator
        /// does not depend on the current locale.
        /// </summary>
        public Size WindowSize
        {
            get
            {
                try
                {
                    return Size.Parse(WindowSizeStr);
                }
                catch { }
                return _defaultWindowSize;
            }
            set { WindowSizeStr = value.ToString(CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Each registration's PropertyMetadata supplies the value returned before anything has
        /// been set.
        /// </summary>
        public static readonly DependencyProperty ImgFormatProp = DependencyProperty.Register("ImgFormat", typeof(ResizeImageFormat), typeof(ResizeImagePreferences), new PropertyMetadata(ResizeImageFormat.Original));
        public static readonly DependencyProperty ResizeMeasurementProp = DependencyProperty.Register("ResizeMeasurement", typeof(ResizeMeasure), typeof(ResizeImagePreferences), new PropertyMetadata(ResizeMeasure.MB));
        public static readonly DependencyProperty PreserveProportionsProp = DependencyProperty.Register("PreserveProportions", typeof(bool), typeof(ResizeImagePreferences), new PropertyMetadata(true));
        public static readonly DependencyProperty KeepImageMetadataProp = DependencyProperty.Register("KeepImageMetadata", typeof(bool), typeof(ResizeImagePreferences), new PropertyMetadata(true));

        public static readonly DependencyProperty WindowSizeStrProp = DependencyProperty.Register("WindowSizeStr", typeof(string), typeof(ResizeImagePreferences), new PropertyMetadata(_defaultWindowSize.ToString()));
    }
}
