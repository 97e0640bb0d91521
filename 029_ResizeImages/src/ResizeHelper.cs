/*
 * Supports the resize tool by expanding dropped files and folders into image paths, choosing a WPF
 * encoder for an output format, reading a file's size in KB, taking the first decoded frame, and
 * naming the output folder. Folder expansion walks subfolders breadth-first and keeps only files
 * with known image extensions, while files passed in directly are kept as given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using ToolboxCommon;

namespace ResizeImages
{
    public static class ResizeHelper
    {
        /// <summary>
        /// Folders contribute every matching image beneath them, and files are added unchecked. A
        /// null or empty entry cancels the whole list and returns null. File.GetAttributes throws
        /// for a path that doesn't exist, and that exception is not caught here.
        /// </summary>
        public static List<string> ExtractImagesFromFolderRecursively(List<string> folderAndFileNames)
        {
            List<string> resultFiles = new List<string>();

            foreach (var item in folderAndFileNames)
            {
                if (string.IsNullOrEmpty(item))
                    return null; // Cancel drag

                if ((File.GetAttributes(item) & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    resultFiles.AddRange(GetFiles(item));
                }
                else
                {
                    resultFiles.Add(item);
                }
            }

            return resultFiles;
        }

        /// <summary>
        /// Walks the folders breadth-first with a queue. A folder whose subfolders can't be listed
        /// is still scanned for files, and a failed file listing is logged and skipped. As an
        /// iterator it runs only while the result is enumerated, which AddRange does at once.
        /// </summary>
        private static IEnumerable<string> GetFiles(string path)
        {
            Queue<string> fileQ = new Queue<string>();
            fileQ.Enqueue(path);
            while (fileQ.Count > 0)
            {
                path = fileQ.Dequeue();
                try
                {
                    foreach (string subDir in Directory.GetDirectories(path))
                    {
                        fileQ.Enqueue(subDir);
                    }
                }
                catch (System.Exception)
                { 
                }
                string[] files = null;

                try
                {
                    files = FilterExtensionsFromDir(path, files);
                }
                catch (System.Exception e1)
                {
                    Logging.PTLog($"Could not retrieve files for {path} - Error: {e1.Message} ");
                }

                if (files != null)
                {
                    for (int i = 0; i < files.Length; i++)
                    {
                        yield return files[i];
                    }
                }
                files = null;
            }
        }
     
        /// <summary>
        /// Matches nine image extensions by suffix, ignoring case. The incoming files argument is
        /// replaced, not extended.
        /// </summary>
        private static string[] FilterExtensionsFromDir(string parent, string[] files)
        {
            files = Directory.EnumerateFiles(parent).Where(file =>
                                    file.ToLower().EndsWith(".png") ||
                                    file.ToLower().EndsWith(".jpg") ||
                                    file.ToLower().EndsWith(".jpeg") ||
                                    file.ToLower().EndsWith(".jpe") ||
                                    file.ToLower().EndsWith(".jfif") ||
                                    file.ToLower().EndsWith(".tiff") ||
                                    file.ToLower().EndsWith(".tif") ||
                                    file.ToLower().EndsWith(".bmp") ||
                                    file.ToLower().EndsWith(".dib")
                            ).ToArray();
            return files;
        }

        /// <summary>
        /// Original keeps the source file's format, chosen by its extension; other values force one
        /// format. JPEG is saved at quality 80, and any unmatched case falls back to PNG. Each call
        /// returns a new encoder.
        /// </summary>
        public static BitmapEncoder GetAppropriateEncoder(string filename, ResizeImageFormat imageFormat)
        {
            if (imageFormat == ResizeImageFormat.Original)
            {
                switch (Path.GetExtension(filename).ToLower())
                {
                    case ".jpg":
                    case ".jpeg":
                    case ".jpe":
                    case ".jfif":
                        return new JpegBitmapEncoder() { QualityLevel = 80 };
                    case ".tiff":
                    case ".tif":
                        return new TiffBitmapEncoder();
                    case ".bmp":
                    case ".dib":
                        return new BmpBitmapEncoder();
                    case ".wdp":
                        return new WmpBitmapEncoder();
                    case ".png":
                    default:
                        return new PngBitmapEncoder();
                }
            }
            else
            {
                switch (imageFormat)
                {
                    case ResizeImageFormat.JPEG:
                        return new JpegBitmapEncoder() { QualityLevel = 80 };
                    case ResizeImageFormat.TIFF:
                        return new TiffBitmapEncoder();
                    case ResizeImageFormat.PNG:
                    default:
                        return new PngBitmapEncoder();
                }
            }
        }



        /// <summary>
        /// Integer division gives whole KB rounded down, e.g. 1500 bytes becomes 1. Any failure,
        /// such as a missing file, gives 0.
        /// </summary>
        public static double LoadOriginalImageSize(string filename)
        {
            try
            {
                FileInfo f = new FileInfo(filename);
                return f.Length / 1024; // KB
            }
            catch
            {
                return 0.0;
            }
        }

        /// <summary>
        /// Decodes with BitmapCacheOption.None, so the stream must stay open while the returned
        /// frame is in use. Only the first frame is taken.
        /// </summary>
        public static BitmapFrame GetFirstBitmapFrame(Stream imageStream)
        {
            BitmapDecoder bmpDecoder = BitmapDecoder.Create(imageStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
            return bmpDecoder.Frames[0];
        }

        /// <summary>
        /// Builds the folder name from the localized convertedImgs string and the current time,
        /// through Utils.defaultFormatDateTime.
        /// </summary>
        public static string GetConvertedImagesFolder(string fileNameWithoutExt)
        {
            return Utils.defaultFormatDateTime(Properties.Strings.convertedImgs, DateTime.Now, null);
        }
    }
}
