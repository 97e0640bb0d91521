/*
 * Resizes and re-encodes the images registered in InputBitmaps, either to requested pixel
 * dimensions or to a target file size in KB, and estimates the resulting sizes for display before
 * anything is written. The estimating paths (LoadOldAndNewImageSizes, SetNewSize) encode into
 * memory streams and store the results on each InputBitmap. The ConvertImgFormatAndResize paths
 * encode the same way, then write through WriteToFinalImageFile into a converted-images folder
 * cached in a static field. File-size mode runs a search that rescales the pixel area by a ratio,
 * measures the encoded KB, and narrows the ratio when a step passes the target, with the static
 * pass counter shared across its recursive calls. Image-size conversion reads NewImageWidth and
 * NewImageHeight, so those must be set first through ProcessNewWidthHeight or
 * SetNewHeightAndWidthToBitmap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ToolboxCommon;

namespace ResizeImages
{
    public class ResizeEngine
    {
        public static ResizeImageFormat _ImgFormat = ResizeImageFormat.Original;
        public static object resource_lock = new Object();

        /// <summary>
        /// Target area factor per reduction step: each side is multiplied by Math.Sqrt(0.5) ≈
        /// 0.707, so a 2000×1000 frame becomes 1414×707, about half the pixels.
        /// </summary>
        private const double REDUCTION_RATIO = 0.5;
        /// <summary>
        /// Target area factor per growth step: each side is multiplied by Math.Sqrt(2) ≈ 1.414,
        /// roughly doubling the pixel count.
        /// </summary>
        private const double INCREASE_RATIO = 2;
        /// <summary>
        /// Acceptance window for the file-size search: a result is taken only when it is below the
        /// target and within 5% of it, e.g. from 475 up to just under 500 KB for a 500 KB target.
        /// </summary>
        private const double STOPPING_CONDITION_RATIO = 0.05;


        /// <summary>
        /// Output folder cached by GetConvertedImagesFolder; it stays fixed until
        /// ResetCurrentConvertFolder clears it, so all images of one run land in the same folder.
        /// </summary>
        private static string _currentConvertFolder;
        /// <summary>
        /// Serializes the decoding and measuring done in reduceResolutionOfImageWithWidthAndHeight
        /// and LoadOldAndNewImageSizes; ConvertImgFormatAndResizeWithFileSize runs its search
        /// without it.
        /// </summary>
        private static object lockfile = new object();
        /// <summary>
        /// Shared depth counter for the file-size search. It is set back to 0 when a search starts
        /// and when it ends, so each image starts with the full step and all its retries.
        /// </summary>
        private static int pass = 1;

        /// <summary>
        /// Combines the user's selected folder with a name from ResizeHelper and creates the
        /// directory if it is missing. Only the first call after a reset builds the path; later
        /// calls return the cached one even if the selected folder has changed since.
        /// </summary>
        public static string GetConvertedImagesFolder()
        {
            var selectedFolder = App.FolderPrefs.getFolderPath(FolderCheckAction.CheckSilent);

            var convertedImgFolder = ResizeHelper.GetConvertedImagesFolder(selectedFolder);
            if (_currentConvertFolder == null)
            {
                _currentConvertFolder = Path.Combine(selectedFolder, convertedImgFolder);

                if (!Directory.Exists(_currentConvertFolder))
                    Directory.CreateDirectory(_currentConvertFolder);
            }

            return _currentConvertFolder;
        }

        public static void ResetCurrentConvertFolder()
        {
            _currentConvertFolder = null;
        }

        /// <summary>
        /// Fills NewImageWidth/NewImageHeight for every valid bitmap from one requested width and
        /// height, where 0 means the side was not given. If both are 0, each image keeps its own
        /// size. With aspectRatio the missing side is derived from the given one, e.g. height 300
        /// on an 800×600 image gives width 300/600*800 = 400. Without aspectRatio the missing side
        /// keeps the image's own value.
        /// </summary>
        public static void ProcessNewWidthHeight(bool aspectRatio, int width = 0, int height = 0)
        {
            int newWidth = 0;
            int newHeight = 0;

            foreach (InputBitmap ip in InputBitmaps.List)
            {
                if (!ip.IsValid)
                    continue;

                if (width == 0 && height == 0)
                {
                    newWidth = ip.ImageWidth;
                    newHeight = ip.ImageHeight;
                }
                else
                {
                    if (aspectRatio)
                    {
                        if (width == 0)
                            newWidth = CalculateAspectRatioWidthHeight(ip.Filename, width, height);
                        if (height == 0)
                            newHeight = CalculateAspectRatioWidthHeight(ip.Filename, width, height);
                    }
                    else
                    {
                        if (width == 0)
                            newWidth = ip.ImageWidth;
                        if (height == 0)
                            newHeight = ip.ImageHeight;
                    }
                }

                // A side still 0 here is one the caller supplied, so the requested value is used
                // as is.
                if (newHeight == 0)
                    newHeight = height;
                if (newWidth == 0)
                    newWidth = width;

                SetNewHeightAndWidthToBitmap(ip.Filename, newWidth, newHeight);
            }
        }

        public static double GetTotalBitmapsSize()
        {
            return InputBitmaps.GetTotalSize();
        }

        public static double GetTotalNewBitmapSize()
        {
            return InputBitmaps.GetNewTotalSize();
        }

        /// <summary>
        /// Takes the dimensions from Utils.ExtractWidthHeightFromImgPath. The entry is valid only
        /// when a size was read and both sides exceed 1 pixel. Invalid entries are still added, but
        /// ProcessNewWidthHeight, SetNewSizeOfBitmap and LoadWidthAndHeightFromImage skip them.
        /// </summary>
        public static InputBitmap AddBitmap(string imgFileName)
        {
            var newInputBitmap = new InputBitmap();

            var size = Utils.ExtractWidthHeightFromImgPath(imgFileName);
            newInputBitmap.ImageWidth = (int)size.Width;
            newInputBitmap.ImageHeight = (int)size.Height;
            newInputBitmap.IsValid = size != System.Windows.Size.Empty && size.Height > 1 && size.Width > 1;

            newInputBitmap.Filename = imgFileName;

            InputBitmaps.AddInputBitmap(newInputBitmap);
            return newInputBitmap;
        }
        /// <summary>
        /// Casts the int format to ResizeImageFormat and forwards with height and width left at 0,
        /// so a Recalculation from here counts as no dimensions requested.
        /// </summary>
        public static void AddSizesOnLoad(InputBitmap ip, int imgFormat, LoadType loadType, ResizingMode resizingMode, 
            bool keepImageMetadata, int desiredSize)
        {
            LoadOldAndNewImageSizes(ip, (ResizeImageFormat)imgFormat, resizingMode, loadType, keepImageMetadata, desiredSize);
        }
        public static int BitmapCount()
        {
            return InputBitmaps.ValidCount;
        }
         
        /// <summary>
        /// Unknown filenames are ignored. A side set to 0 is later read as "keep original" by
        /// SetNewSizeOfBitmap.
        /// </summary>
        public static void SetNewHeightAndWidthToBitmap(string filename, int width, int height)
        {
            InputBitmap inputBitmap = InputBitmaps.GetInputBitmap(filename);
            if (inputBitmap == null)
                return;

            inputBitmap.NewImageWidth = width;
            inputBitmap.NewImageHeight = height;
        }

        public static bool InputBitmapExists(string filename)
        {
            return GetInputBitmap(filename) != null;
        }

        public static bool ImageAlreadyInUI(string filename)
        {
            return InputBitmaps.AlreadyAddedInUI(filename);
        }

        /// <summary>
        /// Has no effect for a file that was never added.
        /// </summary>
        public static void MarkImageInUI(string filename)
        {
            InputBitmap ip = GetInputBitmap(filename);
            if (ip == null) return;
            ip.AddedToUI = true;
        }


        public static InputBitmap GetInputBitmap(string filename)
        {
            return InputBitmaps.GetInputBitmap(filename);
        }

        public static void RemoveInputBitmap(string filename)
        {
            InputBitmaps.RemoveInputBitmap(filename);
        }

        public static void RemoveAllInputBitmaps()
        {
            InputBitmaps.ClearAll();
        }

        /// <summary>
        /// Flattens a metadata tree into query-path keys mapped to leaf values, which
        /// GetBitmapMetadata then replays onto a clone.
        /// </summary>
        public static Dictionary<string, object> getMetadataValues(BitmapMetadata bmpMeta)
        {
            Dictionary<string, object> metaValues = new Dictionary<string, object>();
            readValuesFromMetadata(metaValues, 0, bmpMeta, "");
            return metaValues;
        }

        /// <summary>
        /// Walks each query name of bmpMeta. Nested BitmapMetadata blocks are descended with their
        /// name appended to the prefix. Leaves are stored under prefix plus name with all
        /// whitespace removed. Dictionary.Add throws on a repeated key, and GetBitmapMetadata's
        /// outer catch turns that into a null result.
        /// </summary>
        private static void readValuesFromMetadata(Dictionary<string, object> result, int indent, BitmapMetadata bmpMeta, string initialStr)
        {
            foreach (string item in bmpMeta)
            {
                var value = bmpMeta.GetQuery(item); // transform path to query

                BitmapMetadata innerBmp = value as BitmapMetadata; // we do this as there can be more metadatas inside metadata obj

                if (innerBmp != null)
                {
                    // The prefix variable is reassigned rather than copied, so items read after
                    // this block in the same loop also carry the block's name.
                    initialStr = initialStr + item;
                    readValuesFromMetadata(result, indent + 1, innerBmp, initialStr); // recursive call for new metadata obj

                }
                else
                {
                    var tempStr = initialStr + item;
                    string finalStr = System.Text.RegularExpressions.Regex.Replace(tempStr, @"\s+", ""); // remove additional spaces

                    result.Add(finalStr, value);
                }
            }
        }

        /// <summary>
        /// Reads the metadata of the stream's first frame and returns a writable clone, with every
        /// flattened value set back onto it wherever the clone already has that query. A single
        /// failing SetQuery is logged and skipped. Returns null when the frame has no
        /// BitmapMetadata, or when decoding or flattening throws.
        /// </summary>
        public static BitmapMetadata GetBitmapMetadata(FileStream fs)
        {
            try
            {
                BitmapFrame bmpFrame = BitmapFrame.Create(fs);
                var bitmapOldMetaData = bmpFrame.Metadata as BitmapMetadata;
                if (bitmapOldMetaData != null)
                {
                    var bitmapMetadata = bitmapOldMetaData.Clone();
                    var metaValues = getMetadataValues(bitmapOldMetaData);
                    foreach (KeyValuePair<string, object> metaData in metaValues)
                    {
                        try
                        {
                            if (bitmapMetadata.ContainsQuery(metaData.Key))
                                bitmapMetadata.SetQuery(metaData.Key, metaData.Value);
                        }
                        catch (Exception exc)
                        {
                            Logging.PTLogExt(string.Format("FAIL FOR SetQuery for {0} value {1} + {2}", metaData.Key, metaData.Value,exc.Message));
                        }
                    }
                    return bitmapMetadata;
                }
                else
                {
                    return bitmapOldMetaData;
                }
            }
            catch (Exception exc)
            {
                Logging.PTLogExt("Image has no metadata present.", exc.Message);
                return null;
            }
        }

        /// <summary>
        /// A desiredSize of 0 means the original size in KB. Success means the search returned a
        /// positive size; it yields 0 on an exception and -1 when the baseline already equals the
        /// target.
        /// </summary>
        public static bool ConvertImgFormatAndResizeWithFileSize(InputBitmap inputBitmap, ResizeImageFormat imageFormat, int desiredSize, bool keepImageMetadata)
        {
            desiredSize = desiredSize == 0 ? (int)inputBitmap.SizeInKB : desiredSize;
            double resizedAndChangedFileSize = reduceOrIncreaseSizeUntilDesiredSizeReached(inputBitmap, desiredSize, imageFormat, keepImageMetadata);
            return resizedAndChangedFileSize > 0;
        }

        public static bool ConvertImgFormatAndResizeWithImageSize(InputBitmap inputBitmap, ResizeImageFormat imageFormat, bool keepImageMetadata)
        {
            return reduceResolutionOfImageWithWidthAndHeight(inputBitmap, imageFormat, keepImageMetadata);
        }

        /// <summary>
        /// Resizes to the bitmap's NewImageWidth/NewImageHeight while holding lockfile, then writes
        /// the result. With keepImageMetadata the file is opened again to copy its metadata into
        /// the new frame. Returns false when decoding gives null or when any exception other than a
        /// thread abort occurs; a thread abort is rethrown.
        /// </summary>
        private static bool reduceResolutionOfImageWithWidthAndHeight(InputBitmap inputBitmap, ResizeImageFormat imageFormat, bool keepImageMetadata)
        {
            try
            {
                var encoder = ResizeHelper.GetAppropriateEncoder(inputBitmap.Filename, imageFormat);
                lock (lockfile)
                {
                    var bitmapDecoder = Utils.FileToBitmapImage(inputBitmap.Filename);

                    if (bitmapDecoder == null)
                        return false;

                    var bitmapFrame = BitmapFrame.Create(bitmapDecoder);

                    BitmapFrame outputFrame;

                    if (!keepImageMetadata)
                    {
                        outputFrame = ResizeImage(bitmapFrame, inputBitmap.NewImageWidth, inputBitmap.NewImageHeight);
                        return WriteToFinalImageFile(encoder, outputFrame, inputBitmap);
                    }
                    else
                    {
                        using (FileStream fileStream = File.OpenRead(inputBitmap.Filename))
                        {
                            var bitmapMetadata = GetBitmapMetadata(fileStream);
                            outputFrame = ResizeImage(bitmapFrame, inputBitmap.NewImageWidth, inputBitmap.NewImageHeight, bitmapMetadata);
                            return WriteToFinalImageFile(encoder, outputFrame, inputBitmap);
                        }
                    }

                }
            }
            catch (ThreadAbortException tae)
            {
                throw tae;
            }
            catch (Exception e)
            {
                Logging.PTLog("Problem occurred when converting and resizing image", e.Message);
                return false;
            }
        }

        /// <summary>
        /// FileSize mode uses the size search; every other mode uses the stored pixel dimensions.
        /// </summary>
        public static bool ConvertImgFormatAndResize(InputBitmap inputBitmap, ResizeImageFormat imageFormat, bool keepImageMetadata, 
            ResizingMode resizingMode, int desiredSize)
        {
            bool result = false;
            if (resizingMode == ResizingMode.FileSize)
                result = ConvertImgFormatAndResizeWithFileSize(inputBitmap, imageFormat, desiredSize, keepImageMetadata);
            else
                result = ConvertImgFormatAndResizeWithImageSize(inputBitmap, imageFormat, keepImageMetadata);

            return result;
        }

        /// <summary>
        /// Adds the frame to the encoder and saves it to a new file in the output folder. The name
        /// is chosen on the UI thread through Application.Current.Dispatcher.Invoke, which also
        /// makes sure the folder exists. The extension follows App.Prefs.ImgFormat, not the encoder
        /// argument. FileMode.Create would overwrite, but CreateOutputFile returns only names that
        /// did not exist.
        /// </summary>
        private static bool WriteToFinalImageFile(BitmapEncoder encoder, BitmapFrame resizedBmp, InputBitmap inputBitmap)
        {
            if (resizedBmp == null)
                return false;

            if (encoder != null)
                encoder.Frames.Add(resizedBmp);

            string finalFileName = null;

            Application.Current.Dispatcher.Invoke(() =>
            {
                GetConvertedImagesFolder();
                finalFileName = CreateOutputFile(inputBitmap.Filename, App.Prefs.ImgFormat);
            });

            if (String.IsNullOrEmpty(finalFileName))
                return false;

            using (FileStream resizedFileStream = new FileStream(finalFileName, FileMode.Create))
            {
                encoder.Save(resizedFileStream);
                resizedFileStream.Flush();
            }

            return true;
        }
        /// <summary>
        /// Returns -1 for both sides when the bitmap is invalid.
        /// </summary>
        public static void LoadWidthAndHeightFromImage(InputBitmap inputBitmap, out int width, out int height)
        {
            width = -1;
            height = -1;

            if (inputBitmap.IsValid)
            {
                width = inputBitmap.ImageWidth;
                height = inputBitmap.ImageHeight;
            }

        }

        /// <summary>
        /// Builds a free path in the output folder from the source name, using either its original
        /// extension or the one for the chosen format. On a clash a counter is added, e.g.
        /// photo.jpg, then photo(1).jpg, then photo(2).jpg, until File.Exists is false.
        /// </summary>
        private static string CreateOutputFile(string fileName, ResizeImageFormat imgFormat)
        {
         
            string file = Path.GetFileNameWithoutExtension(fileName);
            string extension = string.Empty;
            if (imgFormat == ResizeImageFormat.Original)
                extension = Path.GetExtension(fileName); // original
            else
                extension = addExtensionToFile(imgFormat);

            var convertedFolder = GetConvertedImagesFolder();
            int count = 0;

            string outputPath = string.Empty;

            do
            {
                outputPath = Path.Combine(convertedFolder, file + (count > 0 ? "(" + count.ToString() + ")" : string.Empty) + extension);
                count++;
            } while (File.Exists(outputPath));

            return outputPath;
        }

        /// <summary>
        /// PNG and any other value, Original included, map to .png; CreateOutputFile deals with
        /// Original before calling this.
        /// </summary>
        public static string addExtensionToFile(ResizeImageFormat imgFormat)
        {
            switch (imgFormat)
            {
                case ResizeImageFormat.JPEG:
                    return ".jpg";
                case ResizeImageFormat.TIFF:
                    return ".tiff";
                case ResizeImageFormat.PNG:
                default:
                    return ".png";
            }
        }

        /// <summary>
        /// Matching ignores case. Any extension not listed, including .jpe and .jfif, gives PNG.
        /// </summary>
        internal static ResizeImageFormat getImageFormatFromFileExtension(string ext)
        {
            switch (ext.ToLower())
            {
                case ".jpg":
                case ".jpeg":
                    return ResizeImageFormat.JPEG;
                case ".tiff":
                case ".tif":
                    return ResizeImageFormat.TIFF;
                case ".png":
                    return ResizeImageFormat.PNG;
                default:
                    return ResizeImageFormat.PNG;
            }
        }

        internal static ResizeImageFormat getImageFormatFromFilename(string fn)
        {
            return getImageFormatFromFileExtension(Path.GetExtension(fn)); 
        }

        /// <summary>
        /// Passing a null filename makes the full overload return the scaled frame right after
        /// building it, without encoding it to measure its size.
        /// </summary>
        private static BitmapFrame ResizeImage(BitmapFrame bitmapFrame, double width, double height
            , BitmapMetadata metadata = null)
        {
            double foo;
            return ResizeImage(null, ResizeImageFormat.Original, 0.0, bitmapFrame, width, height, out foo, metadata);
        }

        /// <summary>
        /// Scales the frame by width/PixelWidth and height/PixelHeight, e.g. 4000 to 2828 pixels is
        /// a factor of 0.707, and keeps the thumbnail, the color contexts and the given metadata.
        /// With a filename it also encodes the result in memory with the matching encoder and
        /// reports the encoded size in KB through changedSize. ArithmeticException is rethrown for
        /// IncreaseImageSize to catch. Other errors are logged and give null with changedSize 0.
        /// </summary>
        private static BitmapFrame ResizeImage(string filename, ResizeImageFormat imageFormat, double oldLength, BitmapFrame bitmapFrame, double width, double height,
            out double changedSize, BitmapMetadata metadata = null)
        {
            try
            {
                changedSize = 0.0;
                double scaleX = (double)width / bitmapFrame.PixelWidth;
                double scaleY = (double)height / bitmapFrame.PixelHeight;
                ScaleTransform sc = new ScaleTransform(scaleX, scaleY, 0, 0);
                TransformedBitmap tb = new TransformedBitmap(bitmapFrame, sc);
                BitmapFrame outputFrame = BitmapFrame.Create(tb, bitmapFrame.Thumbnail
                    , metadata, bitmapFrame.ColorContexts);
                if (filename == null)
                {
                    return outputFrame;
                }

                if (outputFrame == null)
                {
                    changedSize = 0.0;
                    return null;
                }

                BitmapEncoder encoder = ResizeHelper.GetAppropriateEncoder(filename, imageFormat);

                if (encoder != null)
                    encoder.Frames.Add(outputFrame);

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    encoder.Save(memoryStream);
                    changedSize = memoryStream.Length / 1024.0;
                    return outputFrame;
                }
            }
            catch (Exception e)
            {
                if (e is System.ArithmeticException)
                {
                    throw e;
                }
                else
                {
                    Logging.PTLogExt("Error has occurred while resizing images: {0}", e);
                    changedSize = 0.0;
                    return null;
                }

            }
        }


        /// <summary>
        /// Derives the missing side from the given one and the stored image proportions, truncated
        /// to int. For example, width 1000 on a 4000×3000 image gives height 1000/4000*3000 = 750.
        /// Returns 0 when both sides are 0 or both are set. itemPath must already be registered.
        /// </summary>
        public static int CalculateAspectRatioWidthHeight(string itemPath, int width, int height)
        {
            var ip = GetInputBitmap(itemPath);

            if (height == 0)
                return (int)((double)width / (double)ip.ImageWidth * (double)ip.ImageHeight);
            if (width == 0)
                return (int)((double)height / (double)ip.ImageHeight * (double)ip.ImageWidth);

            return 0;
        }

        /// <summary>
        /// Fills SizeInKB and NewSizeInKB for display according to loadType, while holding
        /// lockfile. Other exceptions are swallowed, leaving the sizes as far as they were set.
        /// </summary>
        public static void LoadOldAndNewImageSizes(InputBitmap inputBitmap, ResizeImageFormat resizeImageFormat, ResizingMode resizingMode,
            LoadType loadType, bool keepImageMetadata, int desiredSize = 0, int height = 0, int width = 0)
        {
            try
            {
                lock (lockfile)
                {
                    BitmapImage image = Utils.FileToBitmapImage(inputBitmap.Filename);

                    switch (loadType)
                    {
                        case LoadType.Recalculation:
                            // && binds tighter than ||. There is nothing to compute either when
                            // Original format, ImageSize mode and no requested height or width all
                            // hold, or when FileSize mode has no target; the new size is then just
                            // the old one.
                            if (resizeImageFormat == ResizeImageFormat.Original && resizingMode == ResizingMode.ImageSize && height == 0 && width == 0
                                || (resizingMode == ResizingMode.FileSize && desiredSize == 0))
                            {
                                inputBitmap.NewSizeInKB = inputBitmap.SizeInKB;
                                break;
                            }
                            SetNewSize(image, inputBitmap, resizeImageFormat, resizingMode, desiredSize, keepImageMetadata);
                            break;
                        // On an original load, the file's size on disk is also shown as the new
                        // size.
                        case LoadType.LoadWithOriginal:
                            LoadImageSize(inputBitmap);
                            inputBitmap.NewSizeInKB = inputBitmap.SizeInKB;
                            break;
                        // SizeInKB must be loaded first, because SetNewSize reads it as the
                        // default target.
                        case LoadType.LoadWithNewFormat:
                            LoadImageSize(inputBitmap);
                            SetNewSize(image, inputBitmap, resizeImageFormat, resizingMode, desiredSize, keepImageMetadata);
                            break;
                    }
                }
            }
            catch (ThreadAbortException) { // its a thread abort
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// ImageSize mode measures the resize to the stored dimensions. Any other mode runs the
        /// file-size search without writing a file.
        /// </summary>
        private static void SetNewSize(BitmapImage image, InputBitmap inputBitmap, ResizeImageFormat resizeImageFormat, ResizingMode resizeMode,
            int desiredSize, bool keepImageMetadata)
        {
            if (resizeMode == ResizingMode.ImageSize)
                SetNewSizeOfBitmap(image, inputBitmap, resizeImageFormat, (int)inputBitmap.SizeInKB * 1024);
            else
                SetNewSizeOfBitmapWithFileSize(inputBitmap, resizeImageFormat, desiredSize, keepImageMetadata);
        }

        /// <summary>
        /// Stores whole kilobytes from the file length, or 0 if the file can't be read.
        /// </summary>
        private static void LoadImageSize(InputBitmap inputBitmap)
        {
            inputBitmap.SizeInKB = ResizeHelper.LoadOriginalImageSize(inputBitmap.Filename);
        }

        /// <summary>
        /// Estimates NewSizeInKB by resizing to the stored new dimensions and encoding into memory.
        /// Metadata from the file is always included here. Invalid bitmaps, a null frame or any
        /// failure leave NewSizeInKB unchanged; thread aborts are rethrown.
        /// </summary>
        private static void SetNewSizeOfBitmap(BitmapImage image, InputBitmap inputBitmap, ResizeImageFormat imageFormat,
            int originalFileLength)
        {
            if (!inputBitmap.IsValid)
                return;
            try
            {
                BitmapEncoder encoder = ResizeHelper.GetAppropriateEncoder(inputBitmap.Filename, imageFormat);
                BitmapFrame bitmapFrame = BitmapFrame.Create(image);

                // The defaults are written back onto the bitmap, so a later image-size conversion
                // uses the original size for any side left at 0.
                if (inputBitmap.NewImageWidth == 0)
                    inputBitmap.NewImageWidth = inputBitmap.ImageWidth;

                if (inputBitmap.NewImageHeight == 0)
                    inputBitmap.NewImageHeight = inputBitmap.ImageHeight;

                using (FileStream fileStream = File.OpenRead(inputBitmap.Filename))
                {
                    var bitmapMetadata = GetBitmapMetadata(fileStream);
                    BitmapFrame outputFrame = ResizeImage(bitmapFrame, inputBitmap.NewImageWidth, inputBitmap.NewImageHeight, bitmapMetadata);

                    if (outputFrame == null)
                        return;

                    if (encoder != null)
                        encoder.Frames.Add(outputFrame);

                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        encoder.Save(memoryStream);
                        inputBitmap.NewSizeInKB = memoryStream.Length / 1024.0;
                    }
                }
            }
            catch (ThreadAbortException tae)
            {
                throw tae;
            }
            catch (Exception)
            { 
            }
        }

        /// <summary>
        /// Estimate only: the search result becomes NewSizeInKB and no file is written. A target of
        /// 0 means the current size in KB.
        /// </summary>
        private static void SetNewSizeOfBitmapWithFileSize(InputBitmap inputBitmap, ResizeImageFormat imageFormat, int desiredSize, bool keepImageMetadata)
        {
            desiredSize = desiredSize == 0 ? (int)inputBitmap.SizeInKB : desiredSize;
            inputBitmap.NewSizeInKB = reduceOrIncreaseSizeUntilDesiredSizeReached(inputBitmap, desiredSize, imageFormat, keepImageMetadata, false );
        }

        /// <summary>
        /// Measures a baseline by encoding the unresized frame with the target encoder, then runs
        /// ReduceIncreaseImageSize toward desiredSize and, when writeToFile is set, saves the
        /// chosen frame. The two branches differ only in whether file metadata is passed to the
        /// search. Returns the size the search reached, -1 if there was nothing to do, or 0 on an
        /// exception.
        /// </summary>
        private static double reduceOrIncreaseSizeUntilDesiredSizeReached(InputBitmap inputBitmap, int desiredSize, ResizeImageFormat resizeImageFormat, bool keepImageMetadata, bool writeToFile=true)
        {
            try
            {
                double newSizeInKB = -1;
                BitmapFrame frameResized;

                if (!keepImageMetadata)
                {
                   
                    var encoder = ResizeHelper.GetAppropriateEncoder(inputBitmap.Filename, resizeImageFormat);
                    var ip = Utils.FileToBitmapImage(inputBitmap.Filename);
                    var frame = BitmapFrame.Create(ip);

                    // Encode hiding metadata
                    double oldLength = 0.0;

                    if (encoder != null)
                        encoder.Frames.Add(frame);

                    using (MemoryStream memoryStr = new MemoryStream())
                    {
                        encoder.Save(memoryStr);
                        // The baseline is the re-encoded size in KB, not the size on disk, so a
                        // change of format is already counted before any scaling.
                        oldLength = memoryStr.Length / 1024.0;
                    }

                    Logging.PTLogExt($"Current Size is {oldLength:0.##} KB");

                    // The baseline is truncated to whole KB before it is compared with the target,
                    // e.g. 512.7 becomes 512.
                    frameResized = ReduceIncreaseImageSize(inputBitmap, resizeImageFormat, (long)oldLength, desiredSize, null, frame, ref newSizeInKB);
                    if (writeToFile)
                    {
                        // A fresh encoder is needed here, because the first one already holds the
                        // unresized frame.
                        encoder = ResizeHelper.GetAppropriateEncoder(inputBitmap.Filename, resizeImageFormat);
                        WriteToFinalImageFile(encoder, frameResized, inputBitmap);
                    }

                }
                else
                {
                    var encoder = ResizeHelper.GetAppropriateEncoder(inputBitmap.Filename, resizeImageFormat);

                    var ip = Utils.FileToBitmapImage(inputBitmap.Filename);
                    var frame = BitmapFrame.Create(ip); // keep this method

                    // Encode hiding metadata
                    double oldLength = 0.0;

                    if (encoder != null)
                        encoder.Frames.Add(frame);
                    using (MemoryStream memoryStr = new MemoryStream())
                    {
                        encoder.Save(memoryStr);
                        oldLength = memoryStr.Length / 1024.0;
                    }

                    Logging.PTLogExt($"Current Size is {oldLength:0.##} KB");

                    // The file is reopened only to read its metadata, which is then applied at
                    // every step of the search.
                    using (FileStream stream = File.OpenRead(inputBitmap.Filename))
                    {
                        var bitmapMetadata = GetBitmapMetadata(stream);

                        frameResized = ReduceIncreaseImageSize(inputBitmap, resizeImageFormat, (long)oldLength, desiredSize, bitmapMetadata, frame, ref newSizeInKB);

                        if (writeToFile)
                        {
                            encoder = ResizeHelper.GetAppropriateEncoder(inputBitmap.Filename, resizeImageFormat);
                            WriteToFinalImageFile(encoder, frameResized, inputBitmap);
                        }
                    }
                }

                return newSizeInKB;
            }
            catch (Exception e)
            {
                Logging.PTLogExt("Error occured on resizing with file size - {0}", e.Message);
                return 0;
            }
        }

        /// <summary>
        /// Picks the direction by comparing the whole-KB baseline with the target. An equal
        /// baseline returns the frame as given and leaves alteredSize untouched. Otherwise the ref
        /// frame is replaced by the last accepted step, and that frame is returned.
        /// </summary>
        public static BitmapFrame ReduceIncreaseImageSize(InputBitmap inputBitmap, ResizeImageFormat imageFormat, long oldLength, int desiredSize, BitmapMetadata bmpNewMeta, BitmapFrame bitmapFrame, ref double alteredSize)
        {
            // Each search starts from the first step, also after one that gave up.
            pass = 0;
            if (oldLength == desiredSize)
            {
                Logging.PTLogExt("Size desired already achieved");
            }
            else if (oldLength > desiredSize)
            {
                ReduceImageSize(inputBitmap, imageFormat, oldLength, desiredSize, REDUCTION_RATIO, bmpNewMeta, ref bitmapFrame, ref alteredSize);
            }
            else
            {
                IncreaseImageSize(inputBitmap, imageFormat, oldLength, desiredSize, INCREASE_RATIO, bmpNewMeta, ref bitmapFrame, ref alteredSize);
            }
            pass = 0;
            
            return bitmapFrame;
        }

        /// <summary>
        /// Grows the frame by increaseRatio in area at each step (each side × sqrt(ratio)) and
        /// measures the encoded size. A step still below the target is kept and the loop goes on,
        /// and a step within the 5% window is kept and ends the search. A step above the target
        /// restores the previous size and recurses from the last kept frame with ratio 1 + 1/2^pass
        /// (1.5, 1.25, 1.125, …), after which this level stops. The search also stops once pass
        /// exceeds 10, when both sides reach 30000 pixels, or on an ArithmeticException.
        /// </summary>
        private static void IncreaseImageSize(InputBitmap inputBitmap, ResizeImageFormat imageFormat, long oldLength, double desiredSize, double increaseRatio, BitmapMetadata metadata, ref BitmapFrame bitmapFrame, ref double increasedSize)
        {
            double lastIncrease = 0;

            // The caller's starting value of -1 makes the first check true.
            while (increasedSize<desiredSize || desiredSize - increasedSize < desiredSize * STOPPING_CONDITION_RATIO)
            {
                if (pass > 10)
                {
                    break;
                }

                lastIncrease = increasedSize;

                int newImageWidth = (int)(bitmapFrame.PixelWidth * Math.Sqrt(increaseRatio));
                int newImageHeight = (int)(bitmapFrame.PixelHeight * Math.Sqrt(increaseRatio));
                if(bitmapFrame.PixelWidth>=30000 && bitmapFrame.PixelHeight >= 30000)
                {
                    pass = 0;
                    break;
                }

                double changedOutputSize;
                BitmapFrame bitmap;

                try {

                    bitmap = ResizeImage(inputBitmap.Filename, imageFormat, oldLength, bitmapFrame, newImageWidth, newImageHeight, out changedOutputSize, metadata);

                }
                catch (ArithmeticException)
                {
                    pass = 0;
                    break;
                }

                increasedSize = changedOutputSize;

                if (Math.Abs(increasedSize - desiredSize) <= desiredSize * STOPPING_CONDITION_RATIO && increasedSize < desiredSize)
                {
                    bitmapFrame = bitmap;
                    pass = 0;
                    break;
                }
                else if (increasedSize > desiredSize)
                {
                    // Example: target 500 KB, last kept 400 KB, and this step gave 800 KB. The
                    // size goes back to 400, and the next level tries 1.5× area from the 400 KB
                    // frame.
                    increasedSize = lastIncrease;
                    increaseRatio = 1 + 1 / (Math.Pow(2, ++pass));

                    IncreaseImageSize(inputBitmap, imageFormat, oldLength, desiredSize, increaseRatio, metadata, ref bitmapFrame, ref increasedSize);
                    break;
                }
                else
                {
                    bitmapFrame = bitmap;
                }
            }
            // A size under 1 KB, such as the untouched -1 when no step completed, is reported as
            // the target.
            increasedSize = increasedSize < 1 ? desiredSize : increasedSize;
        }

        /// <summary>
        /// Shrinks the frame by reductionRatio in area at each step and measures the encoded size.
        /// A step still above the target is kept and the loop continues, and a step within the 5%
        /// window below the target is kept and ends it. A step further below restores the previous
        /// size and recurses from the last kept frame with ratio 1 - 1/2^pass. The search also
        /// stops once pass exceeds 10 or when both new sides truncate to 0.
        /// </summary>
        private static void ReduceImageSize(InputBitmap inputBitmap, ResizeImageFormat imageFormat, long oldLength, double desiredSize, double reductionRatio, BitmapMetadata metadata, ref BitmapFrame bitmapFrame, ref double reducedSize)
        {
            double lastReduction = 0.0;

            Logging.PTLog($"Starting Pass {pass}. Reduced Size: {reducedSize}");

            // Continues while the size is above the target or more than 5% below it; the caller's
            // starting value of -1 makes the first check true.
            while ((reducedSize>desiredSize) || (desiredSize - reducedSize > desiredSize * STOPPING_CONDITION_RATIO))
            {
                if (pass > 10)
                {
                    break;
                }
                lastReduction = reducedSize;

                int newImageWidth = (int)(bitmapFrame.PixelWidth * Math.Sqrt(reductionRatio));
                int newImageHeight = (int)(bitmapFrame.PixelHeight * Math.Sqrt(reductionRatio));
                if (newImageWidth == 0 && newImageHeight == 0)
                {
                    pass = 0;
                    break;
                }

                double changedSize;
                
                BitmapFrame bitmap = ResizeImage(inputBitmap.Filename, imageFormat, oldLength, bitmapFrame, newImageWidth, newImageHeight
                    ,out changedSize, metadata);
                   
                reducedSize = changedSize;

                if (Math.Abs(reducedSize - desiredSize) <= desiredSize * STOPPING_CONDITION_RATIO && reducedSize < desiredSize)
                {
                    bitmapFrame = bitmap;
                    pass = 0;
                    break;
                }
                else if (reducedSize < desiredSize)
                {
                    reducedSize = lastReduction;
                    // At the first undershoot of a search, pass goes from 0 to 1, so the retry
                    // uses 0.5 again. Later undershoots give 0.75, then 0.875.
                    reductionRatio = 1 - 1 / (Math.Pow(2, ++pass));

                    Logging.PTLog($"Reducing with {reductionRatio}...");

                    // No break follows. After the nested search returns, this loop checks the size
                    // it left and may step again with the narrowed ratio.
                    ReduceImageSize(inputBitmap, imageFormat, oldLength, desiredSize, reductionRatio, metadata, ref bitmapFrame, ref reducedSize);
                }
                else
                {
                    bitmapFrame = bitmap;
                }
            }
            // As in IncreaseImageSize, a size under 1 KB is reported as the target.
            reducedSize = reducedSize < 1 ? desiredSize : reducedSize;
        }
    }
}
