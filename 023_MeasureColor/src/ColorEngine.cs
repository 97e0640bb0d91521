/*
 * Turns a WPF Color into text in one of four ColorFormat notations and puts text on the clipboard.
 * The hex and RGB forms read the channels directly. HSL and CMYK values come from HSL.hslFromRGB
 * and CMYK.cmykFromRGB and are shown as whole-number percentages. Alpha is ignored in every
 * format.
 */
using System;
using System.Windows;
using System.Windows.Media;
using ToolboxCommon;

namespace MeasureColor
{
    internal class ColorEngine
    {
        public static void copyToClipboard(string color)
        {
            try
            {
                // The clipboard is closed through Win32Api before SetText is called. Any failure
                // is logged and swallowed, so the caller never sees an exception.
                Win32Api.CloseClipboard();
                Clipboard.SetText(color);
            }
            catch (Exception ex)
            {
                Logging.PTLog("Failed to copy string {0} to clipboard: {1}", color, ex);
            }
        }

        public static string colorTransformer(Color color, ColorFormat format = ColorFormat.HEX)
        {
            try
            {
                switch (format)
                {
                    case ColorFormat.HEX:
                        // Each channel is written as two uppercase hex digits, so R=255, G=128,
                        // B=0 gives "#FF8000".
                        return string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
                    case ColorFormat.RGB:
                        return string.Format("({0}, {1}, {2})", color.R, color.G, color.B);
                    case ColorFormat.HSL:
                        var hsl = HSL.hslFromRGB(color);
                        return string.Format("({0}, {1}%, {2}%)", hsl.Hue, hsl.Saturation, hsl.Luminosity);
                    case ColorFormat.CMYK:
                        var cmyk = CMYK.cmykFromRGB(color);
                        return string.Format("({0}%, {1}%, {2}%, {3}%)", cmyk.Cyan, cmyk.Magenta, cmyk.Yellow, cmyk.Key);
                    // An unrecognised format falls back to the same hex string as HEX.
                    default:
                        return string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
                }
            }
            catch (Exception ex)
            {
                Logging.PTLog("Failed to convert color to {0}: {1}", format, ex.Message);
                // On failure the caller gets an empty string instead of an exception.
                return "";
            }
        }
    }
}
