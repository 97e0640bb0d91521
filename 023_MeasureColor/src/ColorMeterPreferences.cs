/*
 * Holds the measure-color tool's settings as WPF dependency properties on a ToolPreferences
 * subclass: the output format and the chosen color, so they can be bound and stored through the
 * base class.
 */
using System.Windows;
using System.Windows.Media;
using ToolboxCommon;

namespace MeasureColor
{
    [ToolName("MeasureColor")]
    public class ColorMeterPreferences : ToolPreferences
    {
        /// <summary>
        /// The registered name "Format" matches the CLR wrapper below. HEX is the value returned
        /// until something sets it.
        /// </summary>
        public readonly static DependencyProperty FormatProp = DependencyProperty.Register("Format",
                                                                                           typeof(ColorFormat),
                                                                                           typeof(ColorMeterPreferences),
                                                                                           new UIPropertyMetadata(ColorFormat.HEX));
        /// <summary>
        /// Until a color is set, ChosenColor reads as white.
        /// </summary>
        public readonly static DependencyProperty ChosenColorProp = DependencyProperty.Register("ChosenColor",
                                                                                           typeof(Color),
                                                                                           typeof(ColorMeterPreferences),
                                                                                           new UIPropertyMetadata(Colors.White));

        /// <summary>
        /// Gets or sets the color format (hex, rgb, hsl, cmyk) used in measure color tool.
        /// </summary>
        public ColorFormat Format
        {
            get { return (ColorFormat)GetValue(FormatProp); }
            set { SetValue(FormatProp, value); }
        }

        /// <summary>
        /// This is a typed wrapper over ChosenColorProp, so bindings and code read the same stored
        /// value.
        /// </summary>
        public Color ChosenColor
        {
            get { return (Color)GetValue(ChosenColorProp); }
            set { SetValue(ChosenColorProp, value); }
        }
    }
}
