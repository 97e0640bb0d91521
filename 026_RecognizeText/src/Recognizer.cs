/*
 * Turns a bitmap into text with Tesseract once the pack for the chosen language is on disk.
 * GetText stores the image and asks the LanguageDownloader for the pack. The downloader's success
 * event then queues recognition on the thread pool, which raises OnStartRecognizing, runs a fresh
 * engine and reports the result through OnTextExtracted, giving null on failure. Download progress
 * and failure are passed on as OnDownloadChanged and OnDownloadFailed. Cancel does not stop a
 * running engine; it sets IsCancelled, which listeners check before using a result.
 */
using ToolboxCommon;
using ToolboxCommon.Controls;
using RecognizeText.Properties;
using System;
using System.Drawing;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Tesseract;

namespace RecognizeText
{
    public class Recognizer
    {
        public event Action<string> OnTextExtracted;
        public event Action<int, string> OnDownloadChanged;
        public event Action OnDownloadFailed;
        public event Action OnStartRecognizing;
        public event Action OnCancelled;
        /// <summary>
        /// Holds the image of the latest GetText call; a second call before the pack arrives
        /// replaces it.
        /// </summary>
        private Bitmap ImgSource;
        public LanguageDownloader LanguageDownloader;
        public bool IsCancelled { get; private set; }

        public Recognizer(LanguageDownloader languageDownloader)
        {
            this.LanguageDownloader = languageDownloader;
            this.LanguageDownloader.OnDownloadProgressChanged += LanguageDownloader_OnDownloadProgressChanged;
            this.LanguageDownloader.OnLanguageTrainDataDownloaded += LanguageDownloader_OnLanguageTrainDataDownloaded;
            this.LanguageDownloader.OnLanguageTrainDataFailed += LanguageDownloader_OnLanguageTrainDataFailed;
        }

        /// <summary>
        /// Reads the language from the preferences, not from LanguageDownloader.LanguageChosen.
        /// </summary>
        public static string LocalizedLanguage => new EnumToStringConverter<RecognizeLanguage>().Convert(App.Prefs.Language, typeof(RecognizeLanguage), null, null) as string;

        private void LanguageDownloader_OnLanguageTrainDataFailed(string language, Exception errorException)
        {
            MsgBox.showModal(string.Format(Strings.errDownload, language), string.Empty, MsgBoxButton.OK, MsgBoxImage.Error);
            Logging.PTLog($"An error occurred when attempting to download {App.Prefs.Language} language pack - {errorException.Message}");
            OnDownloadFailed?.Invoke();
        }

        private void LanguageDownloader_OnDownloadProgressChanged(int progressValue, string language)
        {
            // After Cancel, each further progress report calls Cancel again instead of being
            // passed on.
            if (IsCancelled)
            {
                Cancel();
                return;
            }
            OnDownloadChanged?.Invoke(progressValue, language);
        }

        public void GetText(Bitmap imgsource)
        {
            // Cleared on every new request, so cancelling an earlier run does not hide this run's
            // result.
            IsCancelled = false;
            ImgSource = imgsource;
            LanguageDownloader.DownloadTrainedData();
        }

        public void Cancel()
        {
            IsCancelled = true;
            OnCancelled?.Invoke();
            App.MainWnd.showPanel(PanelTypes.Drop);
        }

        private void LanguageDownloader_OnLanguageTrainDataDownloaded()
        {
            System.Threading.ThreadPool.QueueUserWorkItem((e) =>
            {
                OnStartRecognizing?.Invoke();

                RecognizeText(ImgSource);
            });
        }

        private void RecognizeText(Bitmap imgsource)
        {
            string recognized = null;

            // For example, JapaneseVert selects SingleBlockVertText, while Japanese falls to Auto.
            PageSegMode pageSegMode = determineLanguagePageSegMode(LanguageDownloader.LanguageChosen);

            try
            {
                // Each run loads a new engine from the current quality folder and disposes it, the
                // image and the page afterwards, so a language or quality change applies to the
                // next run.
                using (TesseractEngine tesseractEngine = new TesseractEngine(LanguageDownloader.LanguagePath, LanguageDownloader.GetLanguageText(LanguageDownloader.LanguageChosen), EngineMode.Default))
                {
                    using (Pix img = PixConverter.ToPix(imgsource))
                    {
                        using (Tesseract.Page page = tesseractEngine.Process(img, pageSegMode))
                        {
                            // recognized stays null if Tesseract throws, also when the language
                            // file does not load; listeners get null and treat it as "not converted".
                            recognized += page.GetText();
                        }
                    }
                }
            }
            catch(Exception e)
            {
                Logging.PTLogExt("Tesseract failed to convert image to text - {0}", e.Message);
            }
            OnTextExtracted?.Invoke(recognized);
        }

        private PageSegMode determineLanguagePageSegMode(RecognizeLanguage languageChosen)
        {
            switch(languageChosen)
            {
                case RecognizeLanguage.ChineseSimpleVert:
                case RecognizeLanguage.ChineseTraditionalVert:
                case RecognizeLanguage.JapaneseVert:
                case RecognizeLanguage.KoreanVert:
                    return PageSegMode.SingleBlockVertText;
                default:
                    return PageSegMode.Auto;
            }
        }
    }
}
