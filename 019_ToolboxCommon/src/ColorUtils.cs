/*
 * Converts WPF colors to packed integers and blends one color over another with the source-over
 * alpha formula.
 */
using System.Windows.Media;

namespace ToolboxCommon {
    public static class ColorUtils {
        public static uint toARGB( this Color color ) {
            // Packs the channels as 0xAARRGGBB: A=255, R=16, G=32, B=48 gives 0xFF102030.
            return ( (uint)color.A << 24 ) + ( (uint)color.R << 16 ) + ( (uint)color.G << 8 ) + ( (uint)color.B );
        }

        public static uint toBGR( this Color color ) {
            // Zero alpha counts as fully opaque. Otherwise each channel is multiplied by alpha/255
            // and packed with red in the low byte and blue in the high byte: R=200 at A=128
            // becomes 200*128/255 = 100.
            uint alpha = (uint)( color.A == 0 ? 255 : color.A );
            uint r = (uint)color.R * alpha / 255;
            uint g = (uint)color.G * alpha / 255;
            return ( ( color.B * alpha / 255 ) << 16 ) | ( g << 8 ) | r;
        }

        public static Color combine( this Color color, Color other ) {
            double alpha1 = color.A / 255.0;
            double alpha2 = other.A / 255.0;

            // The first color is the top layer. With alpha1=0.5 and alpha2=0.5 the result alpha is
            // 0.75, and each channel weights color by 0.5 and other by 0.25 before dividing by
            // 0.75.
            double alpha = alpha1 + alpha2 - ( alpha1 * alpha2 );

            double tmp = alpha2 * ( 1.0d - alpha1 );
            double dstR = ( alpha1 * color.R + tmp * other.R ) / alpha;
            double dstG = ( alpha1 * color.G + tmp * other.G ) / alpha;
            double dstB = ( alpha1 * color.B + tmp * other.B ) / alpha;

            return Color.FromArgb( (byte)( alpha * 255.0 ), (byte)dstR, (byte)dstG, (byte)dstB );
        }
    }

}
