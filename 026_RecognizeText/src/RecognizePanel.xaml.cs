/*
 * Drives the recognize screen. It builds one LanguageDownloader from the saved language and
 * quality, hands it to a Recognizer, and turns the recognizer's events into progress windows,
 * message boxes and panel switches. When the extract panel asks for text, a missing pack is
 * offered for download first; either way, GetTextAndRecognize passes the chosen image, or its
 * selection, to the recognizer. The recognizer's callbacks can come from thread-pool work, so most
 * handlers wrap their UI changes in Utils.execInDispatcher. Each way a run can end re-enables the
 * recognize button.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using ToolboxCommon;
using ToolboxCommon.Controls;
using RecognizeText.Properties;
using Tesseract;

namespace RecognizeText
{
    public partial class RecognizePanel : UserControl
    {
        private Recognizer _recognizer;

        /// <summary>
        /// Download and recognition get separate windows, created anew on each run; the download
        /// one stays null until a download is first accepted.
        /// </summary>
        public ProgressWindow _downloadProgressWnd;
        public ProgressWindow _recognizeProgressWnd;
        private LanguageDownloader _languageDownloader;

        /// <summary>
        /// Initializes a new instance of the RecognizePanel class.
        /// </summary>
        public RecognizePanel()
        {
            InitializeComponent();

            _languageDownloader = new LanguageDownloader(App.Prefs.Language, App.Prefs.UseHighQualityLanguage);

            _recognizer = new Recognizer(_languageDownloader);

            extractTextPanel.Visibility = Visibility.Visible;

            _recognizer.OnTextExtracted += Recognizer_OnTextExtracted;
            _recognizer.OnDownloadChanged += Recognizer_OnDownloadChanged;
            _recognizer.OnCancelled += Recognizer_OnCancelled;
            _recognizer.OnDownloadFailed += Recognizer_OnDownloadFailed;
            _recognizer.OnStartRecognizing += Recognizer_OnStartRecognizing;
        }

        public void changeQuality(bool hasHighquality)
        {
            // Takes effect on the downloader's next path or address lookup.
            _languageDownloader.UseHighQuality = hasHighquality;
        }

        private void Recognizer_OnCancelled()
        {
            extractTextPanel.btnRecognizeTxt.IsEnabled = true;
        }

        /// <summary>
        /// Closes the download window only if one was opened; the recognizer has already shown the
        /// error message box.
        /// </summary>
        private void Recognizer_OnDownloadFailed()
        {
            extractTextPanel.btnRecognizeTxt.IsEnabled = true;
            _downloadProgressWnd?.Close();
        }

        private void Recognizer_OnStartRecognizing()
        {
            Utils.execInDispatcher(() =>
            {
                resultPanel.decodedText.Text = null;
                _recognizeProgressWnd = new ProgressWindow();
                _recognizeProgressWnd.OnCancelled += _recognizeProgressWnd_OnCancelled;
                _recognizeProgressWnd.progressBar.Value = 0;
                // Recognition reports no percentage, so the bar is set to indeterminate.
                _recognizeProgressWnd.progressBar.IsIndeterminate = true;
                _recognizeProgressWnd.DownloadHeader = Strings.progressMsg;
                _recognizeProgressWnd.Show();
            });
        }

        private void _recognizeProgressWnd_OnCancelled()
        {
            _recognizer.Cancel();
        }

        private void Recognizer_OnDownloadChanged(int value, string language)
        {
            Utils.execInDispatcher(() =>
            {
                _downloadProgressWnd.progressBar.IsIndeterminate = false;
                // At 100 percent the transfer is done and the window closes; renaming the file and
                // starting recognition follow from the downloader's completion event.
                if (value >= 100)
                {
                    _downloadProgressWnd.Close();
                }
                _downloadProgressWnd.UpdateProgress(value, string.Format(Strings.downloadProgress, language, value));
            });
        }

        /// <summary>
        /// Returns false when the file cannot be read or yields no image; any exception is
        /// swallowed here.
        /// </summary>
        public bool LoadImage(string filename)
        {
            try
            {
                extractTextPanel.ImageText = Utils.FileToBitmapImage(filename);
                return extractTextPanel.ImageText is object;
            }
            catch
            {
                return false;
            }
        }

        private void Recognizer_OnTextExtracted(string textConverted)
        {
            Utils.execInDispatcher(() =>
            {
                extractTextPanel.btnRecognizeTxt.IsEnabled = true;
                // A cancelled run leaves its result unused; Cancel has already sent the main
                // window back to the drop panel.
                if (_recognizer.IsCancelled)
                {
                    return;
                }
                _downloadProgressWnd?.Close();
                _recognizeProgressWnd?.Close();
                // Null from a Tesseract failure and blank text are both reported as not converted.
                if (string.IsNullOrWhiteSpace(textConverted))
                {
                    MsgBox.showModal(Strings.errNotConverted, Strings.toolName, MsgBoxButton.OK, MsgBoxImage.Error);
                    return;
                }

                resultPanel.decodedText.Text = textConverted;
                resultPanel.btnCopyClip.IsEnabled = true;
                resultPanel.Visibility = Visibility.Visible;
                extractTextPanel.Visibility = Visibility.Collapsed;
            });
        }

        private void extractTextPanel_OnExtracted()
        {
            Utils.execInDispatcher(() =>
            {
                // The check uses the language in the preferences and the downloader's current
                // quality folder.
                if (!_languageDownloader.DoesLanguagedTrainedDataExist(App.Prefs.Language))
                {
                    string language = Recognizer.LocalizedLanguage;
                    // DefaultAction is the answer that accepts the download; any other answer
                    // re-enables the button and stops.
                    if (MsgBox.showModal(Strings.downloadLangQ, string.Format(Strings.lbldownloadRequire, language), MsgBoxButton.YesNo, MsgBoxImage.Question) == MsgBoxResult.DefaultAction)
                    {
                        _downloadProgressWnd = new ProgressWindow();
                        _downloadProgressWnd.OnCancelled += _downloadProgressWnd_OnCancelled;
                        _downloadProgressWnd.progressBar.IsIndeterminate = true;
                        _downloadProgressWnd.UpdateProgress(0, string.Format(Strings.initialDownloadMsg, language));
                        _downloadProgressWnd.Show();

                        // If the image cannot be handed to the recognizer, no download starts, so
                        // the window just opened is closed again.
                        if (!GetTextAndRecognize())
                        {
                            _downloadProgressWnd.Close();
                        }

                    }
                    else
                    {
                        extractTextPanel.btnRecognizeTxt.IsEnabled = true;
                        return;
                    }
                }
                else
                {
                    GetTextAndRecognize();
                }
            });
        }

        private void _downloadProgressWnd_OnCancelled()
        {
            Utils.execInDispatcher(() =>
            {
                extractTextPanel.btnRecognizeTxt.IsEnabled = true;
                // The downloader deletes the part of the file written once the download stops.
                _languageDownloader.CancelDownload();
            });
        }

        private bool GetTextAndRecognize()
        {
            bool success;

            // A selection on the image takes priority over the whole image.
            System.Windows.Media.Imaging.BitmapSource selectedImg = extractTextPanel.HasSelection ? extractTextPanel.SelectedImageText : extractTextPanel.ImageText;
            if (selectedImg is object)
            {
                try
                {
                    var imgSource = ImageEncoding.ConvertToBitmap(selectedImg);
                    // Returns once the downloader is queued, and the text arrives later through
                    // Recognizer_OnTextExtracted, so success here only means the work started.
                    _recognizer.GetText(imgSource);
                    success = true;
                }
                catch
                {
                    extractTextPanel.btnRecognizeTxt.IsEnabled = true;
                    MsgBox.showModal(Strings.errNotConverted, Strings.toolName, MsgBoxButton.OK, MsgBoxImage.Error);
                    success = false;
                }
            }
            else
            {
                extractTextPanel.btnRecognizeTxt.IsEnabled = true;
                MsgBox.showModal(Strings.errNotConverted, Strings.toolName, MsgBoxButton.OK, MsgBoxImage.Error);
                return false;
            }
            return success;
        }

        private void extractTextPanel_OnLanguageChanged()
        {
            // Changes only LanguageChosen; the pack for the new language is checked and fetched on
            // the next extraction.
            _recognizer.LanguageDownloader.LanguageChosen = App.Prefs.Language;
        }
    }
}
