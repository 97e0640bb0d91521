/*
 * Tests for the OCR language pack downloader and the recognizer that uses it. The constructor
 * points both static pack folders at a fresh temporary folder, and Dispose restores the saved
 * values and deletes that folder, so no test touches the real packs. Tests drive the downloader's
 * private completion handler and the recognizer's private methods through reflection. They check
 * language codes, the rule that an empty pack does not count, the choice between the low- and
 * high-quality folders, and page segmentation.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;
using RecognizeText;
using Tesseract;
using Xunit;

namespace Toolbox.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so the constructor and Dispose wrap every test
    /// method; the paths they change are static and are shared by everything in the process.
    /// </summary>
    public class RecognizeTextTests : IDisposable
    {
        // The downloader fixes the packs' folders under the user's local application data; the
        // tests point them at a folder of their own and set them back after.
        static readonly FieldInfo LowQ = typeof(LanguageDownloader).GetField(nameof(LanguageDownloader.LowQLanguagePath));
        static readonly FieldInfo HighQ = typeof(LanguageDownloader).GetField(nameof(LanguageDownloader.HighQLanguagePath));
        /// <summary>
        /// Field initializers run before the constructor body, so these hold the folders as they
        /// were before the redirect, ready for Dispose.
        /// </summary>
        readonly object _lowQ = LowQ.GetValue(null), _highQ = HighQ.GetValue(null);
        /// <summary>
        /// The "N" format gives 32 hex digits without dashes, so every instance gets a folder name
        /// no other run shares.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "RecognizeTextTest_" + Guid.NewGuid().ToString("N"));
        readonly string _pack;

        public RecognizeTextTests()
        {
            // Only the low-quality folder is created below; the high-quality one stays absent, so
            // a lookup there finds nothing.
            LowQ.SetValue(null, Path.Combine(_dir, "Trained data"));
            HighQ.SetValue(null, Path.Combine(_dir, "tessdata_best"));
            Directory.CreateDirectory(LanguageDownloader.LowQLanguagePath);
            // A pack is named by its language code plus ".traineddata". Tests write this file and
            // a ".part" sibling beside it to simulate a download in progress or finished.
            _pack = Path.Combine(LanguageDownloader.LowQLanguagePath, "kor_vert.traineddata");
        }

        public void Dispose()
        {
            LowQ.SetValue(null, _lowQ);
            HighQ.SetValue(null, _highQ);
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void LanguageCodes_AndEnglishFallback()
        {
            Assert.Equal("chi_tra_vert", LanguageDownloader.GetLanguageText(RecognizeLanguage.ChineseTraditionalVert));
            Assert.Equal("por", LanguageDownloader.GetLanguageText(RecognizeLanguage.Portugeuse));
            // 99 is no member of the enum, so the lookup falls through to English.
            Assert.Equal("eng", LanguageDownloader.GetLanguageText((RecognizeLanguage)99));
        }

        [Fact]
        public void PackCounts_OnlyWhenNonEmpty_InTheFolderOfItsQuality()
        {
            // The false argument selects low quality; setting UseHighQuality later moves
            // LanguagePath to the high-quality folder.
            var dl = new LanguageDownloader(RecognizeLanguage.KoreanVert, false);
            Assert.False(dl.DoesLanguagedTrainedDataExist(RecognizeLanguage.KoreanVert));
            // A zero-byte pack is treated as missing; one byte is enough to count.
            File.WriteAllBytes(_pack, new byte[0]);
            Assert.False(dl.DoesLanguagedTrainedDataExist(RecognizeLanguage.KoreanVert));
            File.WriteAllBytes(_pack, new byte[] { 1 });
            Assert.True(dl.DoesLanguagedTrainedDataExist(RecognizeLanguage.KoreanVert));
            dl.UseHighQuality = true;
            Assert.Equal(LanguageDownloader.HighQLanguagePath, dl.LanguagePath);
            // The same one-byte pack does not count once the high-quality folder is searched.
            Assert.False(dl.DoesLanguagedTrainedDataExist(RecognizeLanguage.KoreanVert));
        }

        [Fact]
        public void CancelledDownload_DeletesThePackItWrote()
        {
            File.WriteAllBytes(_pack + ".part", new byte[] { 1 });
            var dl = new LanguageDownloader(RecognizeLanguage.KoreanVert, false);
            var done = false;
            dl.OnLanguageTrainDataDownloaded += () => done = true;
            // The handler is called directly with cancelled set to true and no error, in place of
            // a real network transfer.
            typeof(LanguageDownloader).GetMethod("Wc_DownloadFileCompleted", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(dl, new object[] { null, new AsyncCompletedEventArgs(null, true, null) });
            Assert.False(File.Exists(_pack + ".part"));
            Assert.False(dl.DoesLanguagedTrainedDataExist(RecognizeLanguage.KoreanVert));
            Assert.False(done);
        }

        [Fact]
        public void FinishedDownload_TakesThePackName_AndAPackThatDoesNotLoadGivesNoText()
        {
            // An empty pack sits beside a one-byte part file; on success the part file must
            // replace it, which makes the pack count.
            File.WriteAllBytes(_pack, new byte[0]);
            File.WriteAllBytes(_pack + ".part", new byte[] { 1 });
            var dl = new LanguageDownloader(RecognizeLanguage.KoreanVert, false);
            var done = false;
            dl.OnLanguageTrainDataDownloaded += () => done = true;
            typeof(LanguageDownloader).GetMethod("Wc_DownloadFileCompleted", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(dl, new object[] { null, new AsyncCompletedEventArgs(null, false, null) });
            Assert.True(done);
            Assert.True(dl.DoesLanguagedTrainedDataExist(RecognizeLanguage.KoreanVert));
            Assert.False(File.Exists(_pack + ".part"));

            // The engine can't start: a one-byte pack is no language data (and Tesseract's native
            // library is for Windows only).
            var rec = new Recognizer(dl);
            // The "none" value shows the handler ran: afterwards it must hold the null the
            // recognizer reports when the engine fails.
            var extracted = "none";
            rec.OnTextExtracted += text => extracted = text;
            typeof(Recognizer).GetMethod("RecognizeText", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(rec, new object[] { null });
            Assert.Null(extracted);
        }

        [Fact]
        public void Download_PresentPackGoesStraightOnToRecognition()
        {
            // A pack that already exists lets DownloadTrainedData raise its event without any
            // transfer. The wait lets the event arrive from another thread and limits the test to
            // five seconds.
            File.WriteAllBytes(_pack, new byte[] { 1 });
            var dl = new LanguageDownloader(RecognizeLanguage.KoreanVert, false);
            var done = new ManualResetEventSlim();
            dl.OnLanguageTrainDataDownloaded += done.Set;
            dl.DownloadTrainedData();
            Assert.True(done.Wait(5000));
        }

        [Fact]
        public void VerticalLanguages_UseVerticalSegmentation()
        {
            var rec = new Recognizer(new LanguageDownloader(RecognizeLanguage.English, false));
            // Only the vertical variant switches to single-block vertical text; the horizontal
            // form of the same language keeps automatic segmentation.
            var mode = typeof(Recognizer).GetMethod("determineLanguagePageSegMode", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal(PageSegMode.SingleBlockVertText, mode.Invoke(rec, new object[] { RecognizeLanguage.JapaneseVert }));
            Assert.Equal(PageSegMode.Auto, mode.Invoke(rec, new object[] { RecognizeLanguage.Japanese }));
        }
    }
}
