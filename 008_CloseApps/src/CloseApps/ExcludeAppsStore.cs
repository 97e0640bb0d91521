/*
 * Keeps app icons as PNG files in a per-user folder under local application data. saveImageToStore
 * writes a bitmap under a fresh GUID file name and returns that path, LoadStoredImage turns such a
 * path back into an image, and RemoveStoredImage deletes the file. Each method catches its own
 * failures: saving and loading return null instead of throwing, and deleting only logs.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ToolboxCommon;

namespace CloseApps
{
    public static class ExcludeAppsStore
    {
        private static readonly string CLOSEAPPS_CACHE_PATH = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            @"VendorToolbox\CloseApps");

        public static string saveImageToStore(BitmapSource image)
        {
            try
            {
                try
                {
                    // CreateDirectory does nothing when the folder already exists, so calling it
                    // on every save is harmless.
                    Directory.CreateDirectory(CLOSEAPPS_CACHE_PATH);
                }
                catch (Exception e)
                {
                    Logging.PTLog("Can't create directory for close apps cache: {0}", e);
                    return null;
                }

                // A new GUID name on each call keeps one save from overwriting another icon, so
                // callers must keep the returned path to load or delete the file later.
                var outputPath = Path.Combine(CLOSEAPPS_CACHE_PATH, Guid.NewGuid().ToString() + ".png");
                using (var fs = new FileStream(outputPath, FileMode.Create))
                {
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(image));
                    encoder.Save(fs);
                }
                return outputPath;
            }
            catch (Exception e)
            {
                Logging.PTLog("Can't save image to file storage: {0}", e);
            }
            return null;
        }

        internal static ImageSource LoadStoredImage(string iconPath)
        {
            try
            {
                // A null, relative or malformed path makes the Uri constructor throw, and that
                // lands in the null return below.
                return new BitmapImage(new Uri(iconPath));
            }
            catch
            {
            }
            return null;
        }

        internal static void RemoveStoredImage(string iconPath)
        {
            try
            {
                File.Delete(iconPath);
            }
            catch (Exception e)
            {
                Logging.PTLogExt("Icon image could not be deleted", e);
            }
        }
    }
}
