using System;
using MeasureColor;
using Xunit;
using Strings = MeasureColor.Properties.Strings;

namespace Toolbox.Tests
{
    // The colour rules (ColorEngine, HSL, CMYK) take a WPF Color, which Mono lacks; the format
    // combo's texts are looked up here.
    public class MeasureColorTests
    {
        [Fact]
        public void EachFormatHasItsText()
        {
            foreach (ColorFormat format in Enum.GetValues(typeof(ColorFormat)))
                Assert.False(string.IsNullOrEmpty(Strings.ResourceManager.GetString(format.ToString())), format.ToString());
        }
    }
}
