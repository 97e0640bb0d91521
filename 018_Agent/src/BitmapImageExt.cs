/*
 * Adds an extension that fills a BitmapImage from an encoded byte array and freezes it, ignoring
 * null or undecodable input.
 */
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using ToolboxCommon;

namespace Agent
{
    public static class BitmapImageExt
    {
        public static void fromBinary(this BitmapImage img, byte[] data)
        {
            // On null data or any decoding exception, the image is left without a source and no
            // error reaches the caller.
            if (data != null)
            {
                try
                {
                    using (var stream = new MemoryStream(data))
                    {
                        img.BeginInit();
                        // OnLoad decodes the whole stream during EndInit, so disposing the
                        // MemoryStream right afterwards does not lose the pixels.
                        img.CacheOption = BitmapCacheOption.OnLoad;
                        img.StreamSource = stream;
                        img.EndInit();
                        // Freezing makes the image immutable and usable from threads other than
                        // the one that created it.
                        img.Freeze();
                    }
                }
                catch { }
            }
        }
    }
}
