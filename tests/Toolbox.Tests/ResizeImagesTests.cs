/*
 * Checks the image resizer's folder scan, its shared input list, the new-size rules, output naming
 * and reading of the original size. InputBitmaps is static and shared by all tests, so both the
 * constructor and Dispose clear it. Each instance also gets its own temp folder, deleted
 * afterwards. The add helper registers InputBitmap records that carry only a name, a size and
 * validity, with no image data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ResizeImages;
using ToolboxCommon;
using Xunit;

namespace Toolbox.Tests
{
    public class ResizeImagesTests : IDisposable
    {
        readonly string _root = Path.Combine(Path.GetTempPath(), "ResizeImagesTest_" + Guid.NewGuid().ToString("N"));

        public ResizeImagesTests()
        {
            Directory.CreateDirectory(_root);
            InputBitmaps.ClearAll();
        }

        public void Dispose()
        {
            InputBitmaps.ClearAll();
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Writes a zero-filled file of the given byte count, creating its folders first.
        /// </summary>
        string write(string relPath, int size = 1)
        {
            var path = Path.Combine(_root, relPath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[size]);
            return path;
        }

        static InputBitmap add(string name, int width, int height, bool valid = true)
        {
            var ib = new InputBitmap { Filename = name, ImageWidth = width, ImageHeight = height, IsValid = valid };
            InputBitmaps.AddInputBitmap(ib);
            return ib;
        }

        [Fact]
        public void AddImages_FoldersGiveTheirImagesAtAnyDepth_FilesStay()
        {
            var a = write("a.PNG");
            var b = write(Path.Combine("sub", "deep", "b.jfif"));
            write(Path.Combine("sub", "notes.txt"));
            var single = write(Path.Combine("other", "c.txt"));

            // Folders give the image files found at any depth, matched by extension whatever its
            // case (a.PNG, b.jfif), and skip other files such as notes.txt. A file named directly
            // is kept even with a .txt extension.
            var files = ResizeHelper.ExtractImagesFromFolderRecursively(new List<string> { _root, single });
            Assert.Equal(new[] { a, b, single }.OrderBy(x => x), files.OrderBy(x => x));
            // A list holding an empty path yields null rather than a partial result.
            Assert.Null(ResizeHelper.ExtractImagesFromFolderRecursively(new List<string> { single, "" }));
        }

        [Fact]
        public void InputList_IgnoresCaseDuplicates_CountsAndProgress()
        {
            var first = add(@"C:\img\A.png", 10, 10);
            // This name differs from the first only in case, so it is ignored and the first entry
            // stays. That leaves 3 entries, 2 of them valid.
            add(@"c:\IMG\a.PNG", 20, 20);
            var second = add(@"C:\img\b.png", 10, 10);
            add(@"C:\img\c.png", 0, 0, valid: false);

            Assert.Equal(3, InputBitmaps.Count);
            Assert.Equal(2, InputBitmaps.ValidCount);
            Assert.Equal(1, InputBitmaps.InvalidCount);
            Assert.Same(first, InputBitmaps.GetInputBitmap(@"C:\IMG\a.png"));
            // The percentage is the position after the item over the count, truncated: first is 1
            // of 3, which gives 33, and second is 2 of 3, which gives 66.
            Assert.Equal(33, InputBitmaps.GetRemainingPercentagLeft(first));
            Assert.Equal(66, InputBitmaps.GetRemainingPercentagLeft(second));
            InputBitmaps.RemoveInputBitmap(@"c:\img\B.PNG");
            Assert.Equal(2, InputBitmaps.Count);
        }

        [Fact]
        public void NewSize_LockDerivesTheMissingSide_ElseItKeepsItsOwn()
        {
            var wide = add("wide.png", 400, 200);
            var tall = add("tall.png", 100, 300);
            var bad = add("bad.png", 0, 0, valid: false);

            // With the lock on and width 200, each height follows the image's ratio: 400×200
            // becomes 200×100 and 100×300 becomes 200×600. The invalid image stays 0×0.
            ResizeEngine.ProcessNewWidthHeight(true, width: 200);
            Assert.Equal((200, 100), (wide.NewImageWidth, wide.NewImageHeight));
            Assert.Equal((200, 600), (tall.NewImageWidth, tall.NewImageHeight));
            Assert.Equal((0, 0), (bad.NewImageWidth, bad.NewImageHeight));

            // With the lock off, only the given height is applied and each width keeps its
            // original value.
            ResizeEngine.ProcessNewWidthHeight(false, height: 50);
            Assert.Equal((400, 50), (wide.NewImageWidth, wide.NewImageHeight));
            Assert.Equal((100, 50), (tall.NewImageWidth, tall.NewImageHeight));

            // Locked with no size given, each image gets its original size back.
            ResizeEngine.ProcessNewWidthHeight(true);
            Assert.Equal((400, 200), (wide.NewImageWidth, wide.NewImageHeight));
            // TALL.png finds tall.png whatever the case; height 450 at the ratio 100/300 gives
            // width 150.
            Assert.Equal(150, ResizeEngine.CalculateAspectRatioWidthHeight("TALL.png", 0, 450));
        }

        [Fact]
        public void Naming_ExtensionPerFormat_FormatPerExtension_DatedFolder()
        {
            // Original is saved as .png. On reading, .JPEG maps to JPEG, .tif to TIFF, and other
            // extensions such as .bmp to PNG. The output folder name comes from the current time,
            // not from its argument.
            Assert.Equal(".jpg", ResizeEngine.addExtensionToFile(ResizeImageFormat.JPEG));
            Assert.Equal(".tiff", ResizeEngine.addExtensionToFile(ResizeImageFormat.TIFF));
            Assert.Equal(".png", ResizeEngine.addExtensionToFile(ResizeImageFormat.Original));
            Assert.Equal(ResizeImageFormat.JPEG, ResizeEngine.getImageFormatFromFilename(@"x\photo.JPEG"));
            Assert.Equal(ResizeImageFormat.TIFF, ResizeEngine.getImageFormatFromFilename("scan.tif"));
            Assert.Equal(ResizeImageFormat.PNG, ResizeEngine.getImageFormatFromFilename("old.bmp"));
            Assert.Matches(new Regex(@"^Resized images \d{4}-\d\d-\d\d \d\d\.\d\d\.\d\d$"), ResizeHelper.GetConvertedImagesFolder("ignored"));
        }

        [Fact]
        public void OriginalSize_IsWholeKilobytes_ZeroWhenMissing()
        {
            // 2047 bytes is about 1.99 KB, which is truncated to 1.0; a missing file gives 0
            // instead of an error.
            Assert.Equal(1.0, ResizeHelper.LoadOriginalImageSize(write("k.png", 2047)));
            Assert.Equal(0.0, ResizeHelper.LoadOriginalImageSize(Path.Combine(_root, "missing.png")));
        }
    }
}
