using System;
using System.Windows.Media;

namespace MeasureColor
{
    /// <summary>
    /// Class representing Hue/Saturation/Luminosity values.
    /// </summary>
    public class HSL
    {
        /// <summary>
        /// Hue value [0, 360]
        /// </summary>
        public int Hue;

        /// <summary>
        /// Saturation value [0, 100]
        /// </summary>
        public byte Saturation;

        /// <summary>
        /// Luminosity value [0, 100]
        /// </summary>
        public byte Luminosity;

        public HSL(int h, byte s, byte l)
        {
            Hue = h;
            Saturation = s;
            Luminosity = l;
        }

        /// <summary>
        /// Calculates HSL values from RGB information in range [0; 255].
        /// </summary>
        /// <param name="color">RGB color information</param>
        /// <returns>HSL object</returns>
        public static HSL hslFromRGB(Color color)
        {
            // Channels are normalized to [0, 1] before the HSL formulas.
            var red = (float)color.R / 255.0f;
            var green = (float)color.G / 255.0f;
            var blue = (float)color.B / 255.0f;

            var min = Math.Min(Math.Min(red, green), blue);
            var max = Math.Max(Math.Max(red, green), blue);
            var delta = max - min;

            const float flt_epsilon = 0.000001f;
            var hue = 0.0f;
            var saturation = 0.0f;
            // Luminosity is the midpoint of the extremes, e.g. max 1.0 and min 0.2 give 0.6.
            float luminosity = (max + min) / 2;

            // A gray (max equals min) keeps hue and saturation at 0, which also avoids dividing by
            // a zero delta.
            if (Math.Abs(delta) > flt_epsilon)
            {
                // The denominator switches at half luminosity so saturation stays in [0, 1]; for
                // max 1.0, min 0.2, luminosity 0.6 gives 0.8 / 0.8 = 1.
                saturation = luminosity <= 0.5f ?
                    (float)(delta / (max + min)) :
                    (float)(delta / (2 - max - min));

                // Hue sector depends on which channel is the maximum; red is tested first, so ties
                // resolve to red, then green.
                if (Math.Abs(red - max) < flt_epsilon)
                {
                    hue = (green - blue) / delta;
                }
                else if (Math.Abs(green - max) < flt_epsilon)
                {
                    hue = 2 + (blue - red) / delta;
                }
                else if (Math.Abs(blue - max) < flt_epsilon)
                {
                    hue = 4 + (red - green) / delta;
                }
            }

            // Sector units become degrees; a negative result (red max with blue above green) wraps
            // by adding 360, e.g. -0.5 * 60 = -30 becomes 330.
            hue *= 60;
            if (hue < 0.0f)
                hue += 360;

            // this is intentionally to have the correct rounding values. casting directly to int leads to wrong results
            return new HSL((int)Math.Round(hue, 0),
                           (byte)Math.Round(saturation * 100, 0),
                           (byte)Math.Round(luminosity * 100, 0));
        }
    }

    /// <summary>
    /// Class representing cyan/magenta/yellow/key values in range [0, 100].
    /// </summary>
    public class CMYK
    {
        public byte Cyan;
        public byte Magenta;
        public byte Yellow;
        public byte Key;

        public CMYK(byte c, byte m, byte y, byte k)
        {
            Cyan = c;
            Magenta = m;
            Yellow = y;
            Key = k;
        }

        /// <summary>
        /// Calculates CMYK values from RGB information in range [0; 255].
        /// </summary>
        /// <param name="color">RGB color information</param>
        /// <returns>CMYK object</returns>
        public static CMYK cmykFromRGB(Color color)
        {
            var red = (float)color.R / 255.0f;
            var green = (float)color.G / 255.0f;
            var blue = (float)color.B / 255.0f;

            // Key is one minus the brightest channel, so pure black gives key 1.
            var key = checkIfValue(1.0f - Math.Max(Math.Max(red, green), blue));

            // For black, 1 - key is zero and these divisions yield NaN; checkIfValue turns that
            // into 0, giving (0, 0, 0, 100).
            var cyanF = checkIfValue((1.0f - red - key) / (1.0f - key));
            var magentaF = checkIfValue((1.0f - green - key) / (1.0f - key));
            var yellowF = checkIfValue((1.0f - blue - key) / (1.0f - key));

            // this is intentionally to have the correct rounding values. casting directly to int leads to wrong results
            return new CMYK((byte)Math.Round(cyanF * 100, 0),
                            (byte)Math.Round(magentaF * 100, 0),
                            (byte)Math.Round(yellowF * 100, 0),
                            (byte)Math.Round(key * 100, 0));
        }

        /// <summary>
        /// Maps NaN and negative rounding noise to 0; values above 1 pass through unchanged.
        /// </summary>
        private static float checkIfValue(float value)
        {
            if (float.IsNaN(value) || value < 0.0f)
                value = 0.0f;

            return value;
        }
    }
}
