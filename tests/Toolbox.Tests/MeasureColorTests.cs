using System;
using MeasureColor;
using Xunit;
using Strings = MeasureColor.Properties.Strings;

namespace Toolbox.Tests
{
    // The colour rules (ColorEngine, HSL, CMYK) take a WPF Color: under Mono it is the stand-in
    // below (PresentationCore resolves to this assembly, see DownloaderTests), made and handed on
    // by reflection.
    public class MeasureColorTests
    {
        private static string text(byte r, byte g, byte b, ColorFormat format)
        {
            var color = Activator.CreateInstance(typeof(HSL).GetMethod(nameof(HSL.hslFromRGB)).GetParameters()[0].ParameterType);
            color.GetType().GetProperty("R").SetValue(color, r);
            color.GetType().GetProperty("G").SetValue(color, g);
            color.GetType().GetProperty("B").SetValue(color, b);
            return (string)typeof(ColorEngine).GetMethod(nameof(ColorEngine.colorTransformer)).Invoke(null, new[] { color, format });
        }

        [Fact]
        public void ColourTextsInEachFormat()
        {
            Assert.Equal("#0AFF00", text(10, 255, 0, ColorFormat.HEX));
            Assert.Equal("(10, 255, 0)", text(10, 255, 0, ColorFormat.RGB));
            Assert.Equal("(118, 100%, 50%)", text(10, 255, 0, ColorFormat.HSL));
            Assert.Equal("(96%, 0%, 100%, 0%)", text(10, 255, 0, ColorFormat.CMYK));
            // A red hue with more blue than green wraps past 360; black's CMYK has no NaN.
            Assert.Equal("(330, 100%, 50%)", text(255, 0, 128, ColorFormat.HSL));
            Assert.Equal("(0%, 0%, 0%, 100%)", text(0, 0, 0, ColorFormat.CMYK));
        }

        [Fact]
        public void EachFormatHasItsText()
        {
            foreach (ColorFormat format in Enum.GetValues(typeof(ColorFormat)))
                Assert.False(string.IsNullOrEmpty(Strings.ResourceManager.GetString(format.ToString())), format.ToString());
        }
    }
}

namespace System.Windows.Media
{
    /// <summary>Stands in for PresentationCore's Color under Mono (see MeasureColorTests).</summary>
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
    }
}
