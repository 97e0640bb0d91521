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
        public static Bitmap ConvertToBitmap(BitmapSource bitmapSource)
        {
            int width = bitmapSource.PixelWidth;
            int height = bitmapSource.PixelHeight;
            // Bytes per row, with bits per pixel rounded up to whole bytes. For example, 100 px at
            // 32 bpp gives 100 * 4 = 400.
            int stride = width * ((bitmapSource.Format.BitsPerPixel + 7) / 8);
            IntPtr ptr = Marshal.AllocHGlobal(height * stride);
            bitmapSource.CopyPixels(new Int32Rect(0, 0, width, height), ptr, height * stride, stride);
            // This Bitmap constructor wraps ptr without copying, so the unmanaged block must
            // outlive the Bitmap.
            return new Bitmap(width, height, stride, System.Drawing.Imaging.PixelFormat.Format32bppArgb, ptr);
        }

        public static BitmapSource BitmapToImageSource(Bitmap bitmap)
        {
            return Imaging.CreateBitmapSourceFromHBitmap(bitmap.GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
    }
}
