using System.Drawing;
using Xunit;
using ZXing;
using ZXing.Client.Result;

namespace Toolbox.Tests
{
    public class BarcodeReaderTests
    {
        private static Bitmap make(BarcodeFormat format, string text) =>
            new BarcodeWriter { Format = format, Options = { Width = 300, Height = 300, Margin = 2 } }.Write(text);

        // ResultsPanel.ReadContent reads a file's image with the reader and options below and parses
        // the text with ResultParser; the panel itself needs WPF.
        [Theory]
        [InlineData(BarcodeFormat.QR_CODE, "https://example.org/a?b=1", ParsedResultType.URI)]
        [InlineData(BarcodeFormat.CODE_128, "TOOLBOX-128", ParsedResultType.TEXT)]
        public void DecodesCodeFromPicture(BarcodeFormat format, string text, ParsedResultType parsed)
        {
            IBarcodeReader reader = new ZXing.BarcodeReader();
            reader.Options.TryHarder = true;
            Result result = reader.Decode(make(format, text));
            Assert.Equal(format, result.BarcodeFormat);
            Assert.Equal(text, ResultParser.parseResult(result).ToString());
            Assert.Equal(parsed, ResultParser.parseResult(result).Type);
        }
    }
}
