/*
 * Fetches the Tesseract trained-data file for one chosen language into a per-user folder and
 * reports the outcome through events. DownloadTrainedData runs on the thread pool. If a non-empty
 * pack is already in the folder, it raises OnLanguageTrainDataDownloaded at once; otherwise it
 * starts an asynchronous WebClient download to a .part file. The completion handler then deletes
 * that part on cancel, reports errors through OnLanguageTrainDataFailed, or renames the part to
 * the pack's name and raises the success event. UseHighQuality picks both the source address and
 * the folder, so the two pack sets stay apart.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.IO;
using ToolboxCommon;

namespace RecognizeText
{
    public class LanguageDownloader
    {
        private const string TESSERACT_BASE_URL = "https://download.toolbox.example/toolbox-win/text_recognition/";
        private const string TESSERACT_BASE_URL_HIGH = "https://download.toolbox.example/toolbox-win/text_recognition/high/";
        
        public static readonly string LowQLanguagePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ElratixToolbox", "Trained data");
        public static readonly string HighQLanguagePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ElratixToolbox", "tessdata_best");
        public bool UseHighQuality = false;

        /// <summary>
        /// This is read anew on every use, so setting UseHighQuality later moves every following
        /// existence check, download and rename to the other folder.
        /// </summary>
        public string LanguagePath =>  UseHighQuality ? HighQLanguagePath : LowQLanguagePath;

        private const string LANG_FILES_EXT = ".traineddata";
        /// <summary>
        /// A pack is written under this suffix and takes its own name only when complete, so a
        /// download cut short is never taken for a pack.
        /// </summary>
        private const string PART_FILES_EXT = ".part";
        private const string ENG_LANG = "eng";

        /// <summary>
        /// Maps each language to the base name of its pack file; any language not listed falls back
        /// to eng in GetLanguageText.
        /// </summary>
        private static readonly Dictionary<RecognizeLanguage, string> codeToLngNames = new Dictionary<RecognizeLanguage, string>()
        {
                {RecognizeLanguage.ChineseSimple, "chi_sim"},
                {RecognizeLanguage.ChineseTraditional, "chi_tra"},
                { RecognizeLanguage.ChineseSimpleVert, "chi_sim_vert"},
                {RecognizeLanguage.ChineseTraditionalVert, "chi_tra_vert"},
                {RecognizeLanguage.Czech, "ces"},
                {RecognizeLanguage.English, ENG_LANG},
                {RecognizeLanguage.French, "fra"},
                {RecognizeLanguage.German, "deu"},
                {RecognizeLanguage.Italian, "ita"},
                {RecognizeLanguage.Japanese, "jpn"},
                {RecognizeLanguage.JapaneseVert, "jpn_vert"},
                {RecognizeLanguage.Korean, "kor"},
                {RecognizeLanguage.KoreanVert, "kor_vert"},
                {RecognizeLanguage.Polish, "pol"},
                {RecognizeLanguage.Portugeuse, "por"},
                {RecognizeLanguage.Russian, "rus"},
                {RecognizeLanguage.Spanish, "spa"}
        };

        private string TesseractURL => UseHighQuality ? TESSERACT_BASE_URL_HIGH: TESSERACT_BASE_URL;

        public event Action OnLanguageTrainDataDownloaded;
        public event Action<string, Exception> OnLanguageTrainDataFailed;
        /// <summary>
        /// Carries the download percentage and the enum name of LanguageChosen, not the pack's file
        /// code.
        /// </summary>
        public event Action<int, string> OnDownloadProgressChanged;

        public RecognizeLanguage LanguageChosen { get; set; }

        /// <summary>
        /// Holds the client of the latest download so CancelDownload can reach it; it is null until
        /// the first download starts, and until then CancelDownload does nothing.
        /// </summary>
        private WebClient _client;

        public LanguageDownloader(RecognizeLanguage language, bool useHighQuality)
        {
            LanguageChosen = language;
            this.UseHighQuality = useHighQuality;
        }

        public void DownloadTrainedData()
        {
            System.Threading.ThreadPool.QueueUserWorkItem((e) =>
            {
                // A pack that is already present skips the network and reports success straight
                // away, so callers use this same call whether or not the file is there.
                if (DoesLanguagedTrainedDataExist(LanguageChosen))
                {
                    OnLanguageTrainDataDownloaded?.Invoke();
                    return;
                }

                if (!Directory.Exists(LanguagePath))
                {
                    Directory.CreateDirectory(LanguagePath);
                }

                using (WebClient wc = new WebClient())
                {
                    _client = wc;
                    // For RecognizeLanguage.JapaneseVert the file is jpn_vert.traineddata, fetched
                    // from the base address for the current quality and written as
                    // jpn_vert.traineddata.part.
                    string filename = GetLanguageText(LanguageChosen) + LANG_FILES_EXT;
                    wc.DownloadProgressChanged += wc_DownloadProgressChanged;
                    wc.DownloadFileCompleted += Wc_DownloadFileCompleted;
                    wc.DownloadFileAsync(new Uri(TesseractURL + filename), Path.Combine(LanguagePath, filename + PART_FILES_EXT));
                }
            });
        }

        private void Wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            Utils.execInDispatcher(() =>
            {
                // The path is rebuilt from LanguageChosen and UseHighQuality as they are now, so
                // both must keep the values they had when the download started for the part file
                // to be found.
                string pack = Path.Combine(LanguagePath, GetLanguageText(LanguageChosen) + LANG_FILES_EXT);
                // A cancelled download leaves a part of the file, which goes.
                if (e.Cancelled)
                {
                    File.Delete(pack + PART_FILES_EXT);
                    return;
                }
                // An error leaves the .part file in place and raises only the failure event; the
                // name passed is the localized name of the language in the preferences, not of
                // LanguageChosen.
                if (e.Error is object)
                {
                    OnLanguageTrainDataFailed?.Invoke(Recognizer.LocalizedLanguage, e.Error);
                    return;
                }
                // An empty file left at the pack's name counts as missing and is replaced.
                File.Delete(pack);
                File.Move(pack + PART_FILES_EXT, pack);
                OnLanguageTrainDataDownloaded?.Invoke();
            });
        }

        private void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            OnDownloadProgressChanged?.Invoke(e.ProgressPercentage, LanguageChosen.ToString());
        }
        
        /// <summary>
        /// Stops the running download; its completion then deletes the part written.
        /// </summary>
        public void CancelDownload()
        {
            _client?.CancelAsync();
        }

        public bool DoesLanguagedTrainedDataExist(RecognizeLanguage language)
        {
            return LanguagePackExistsAndValid(language);
        }

        public bool LanguagePackExistsAndValid(RecognizeLanguage language)
        {
            FileInfo fileInfo = new FileInfo(Path.Combine(LanguagePath, GetLanguageText(language) + LANG_FILES_EXT));
            // A zero-length file counts as absent, so DownloadTrainedData fetches it again.
            return fileInfo.Exists && fileInfo.Length > 0;
        }

        public static string GetLanguageText(RecognizeLanguage language)
        {
            if (codeToLngNames.TryGetValue(language, out string languagePackName))
            {
                return languagePackName;
            }
            return ENG_LANG;
        }
    }
}
