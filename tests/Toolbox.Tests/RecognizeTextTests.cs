using System;
using System.IO;
using System.Reflection;
using System.Threading;
using RecognizeText;
using Tesseract;
using Xunit;

namespace Toolbox.Tests
{
    public class RecognizeTextTests : IDisposable
    {
        // The packs live under the user's local application data, as the downloader fixes them;
        // the test uses the Korean vertical pack's name and removes only what it wrote.
        readonly string _pack = Path.Combine(LanguageDownloader.LowQLanguagePath, "kor_vert.traineddata");
        readonly bool _hadPack;

        public RecognizeTextTests()
        {
            _hadPack = File.Exists(_pack);
            Directory.CreateDirectory(LanguageDownloader.LowQLanguagePath);
        }

        public void Dispose()
        {
            if (!_hadPack && File.Exists(_pack))
                File.Delete(_pack);
        }

        [Fact]
        public void LanguageCodes_AndEnglishFallback()
        {
            Assert.Equal("chi_tra_vert", LanguageDownloader.GetLanguageText(RecognizeLanguage.ChineseTraditionalVert));
            Assert.Equal("por", LanguageDownloader.GetLanguageText(RecognizeLanguage.Portugeuse));
            Assert.Equal("eng", LanguageDownloader.GetLanguageText((RecognizeLanguage)99));
        }

        [Fact]
        public void PackCounts_OnlyWhenNonEmpty_InTheFolderOfItsQuality()
        {
            if (_hadPack)
                return;
            var dl = new LanguageDownloader(RecognizeLanguage.KoreanVert, false);
            Assert.False(dl.DoesLanguagedTrainedDataExist(RecognizeLanguage.KoreanVert));
            File.WriteAllBytes(_pack, new byte[0]);
            Assert.False(dl.DoesLanguagedTrainedDataExist(RecognizeLanguage.KoreanVert));
            File.WriteAllBytes(_pack, new byte[] { 1 });
            Assert.True(dl.DoesLanguagedTrainedDataExist(RecognizeLanguage.KoreanVert));
            dl.UseHighQuality = true;
            Assert.Equal(LanguageDownloader.HighQLanguagePath, dl.LanguagePath);
            Assert.Equal(File.Exists(Path.Combine(LanguageDownloader.HighQLanguagePath, "kor_vert.traineddata")), dl.DoesLanguagedTrainedDataExist(RecognizeLanguage.KoreanVert));
        }

        [Fact]
        public void Download_PresentPackGoesStraightOnToRecognition()
        {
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
            var mode = typeof(Recognizer).GetMethod("determineLanguagePageSegMode", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal(PageSegMode.SingleBlockVertText, mode.Invoke(rec, new object[] { RecognizeLanguage.JapaneseVert }));
            Assert.Equal(PageSegMode.Auto, mode.Invoke(rec, new object[] { RecognizeLanguage.Japanese }));
        }
    }
}
