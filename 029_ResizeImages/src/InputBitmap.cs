/*
 * Holds one image's state as plain mutable properties. InputBitmaps finds each entry by Filename,
 * ignoring letter case, and reads its validity, size and progress flags.
 */
namespace ResizeImages
{
    public class InputBitmap
    {
        #region Properties

        public string Filename { get; set; }

        public bool IsValid { get; set; }

        public int ImageWidth { get; set; }

        public int ImageHeight { get; set; }

        public double SizeInKB { get; set; }

        public double NewSizeInKB { get; set; }

        /// <summary>
        /// LoadSize sets this after loading sizes, and GetUnprocessedInputBitmaps then skips the
        /// entry.
        /// </summary>
        public bool IsProcessed { get; set; }

        public bool IsCompleted { get; set; }

        public int NewImageHeight { get; set; }

        public int NewImageWidth { get; set; }

        public bool AddedToUI { get; set; }

        public int DesiredSize { get; set; }

        #endregion
    }
}
