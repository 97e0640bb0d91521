using System;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Interop;
using System.Drawing;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace ToolboxCommon
{
    public static class ImageEncoding
    {
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public static Bitmap ConvertToBitmap(BitmapSource bitmapSource)
        {
            // The pixels are read as 32bppArgb, whose bytes are Bgra32; other formats are
            // converted first.
            if (bitmapSource.Format != PixelFormats.Bgra32)
                bitmapSource = new FormatConvertedBitmap(bitmapSource, PixelFormats.Bgra32, null, 0);
            int width = bitmapSource.PixelWidth;
            int height = bitmapSource.PixelHeight;
            // Bytes per row, with bits per pixel rounded up to whole bytes. For example, 100 px at
            // 32 bpp gives 100 * 4 = 400.
            int stride = width * ((bitmapSource.Format.BitsPerPixel + 7) / 8);
            IntPtr ptr = Marshal.AllocHGlobal(height * stride);
            try
            {
                bitmapSource.CopyPixels(new Int32Rect(0, 0, width, height), ptr, height * stride, stride);
                // This Bitmap constructor wraps ptr without copying, so a copy that owns its
                // pixels is returned and the unmanaged block is freed.
                using (var wrapped = new Bitmap(width, height, stride, System.Drawing.Imaging.PixelFormat.Format32bppArgb, ptr))
                    return new Bitmap(wrapped);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        public static BitmapSource BitmapToImageSource(Bitmap bitmap)
        {
            IntPtr hBitmap = bitmap.GetHbitmap();
            try
            {
                return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(hBitmap);
            }
        }
    }
}
