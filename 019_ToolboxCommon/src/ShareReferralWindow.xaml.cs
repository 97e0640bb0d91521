/*
 * Runs a single share-referral window whose show method creates it or reuses the open one. On
 * load, two thread-pool jobs start. One fetches the referral URL from the license account. The
 * other downloads localized description texts as JSON. Each pushes its UI changes back through
 * Utils.execInDispatcher. Each share button logs a click event and opens a prebuilt share or
 * mailto URL through the shell, but does nothing until _referralUrl has been filled. The copy
 * button copies the URL or, while it is empty, retries the fetch. The Got it button updates the
 * referral reminder, reloads the banner, logs and closes the window.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ToolboxCommon.Controls;
using System.Collections.Generic;
using ToolboxCommon.Properties;
using System.Threading;
using ToolboxCommon.License;
using System.Web.Script.Serialization;
using System.Net;

namespace ToolboxCommon
{
    /// <summary>
    /// Interaction logic for ShareReferralWindow.xaml
    /// </summary>
    public partial class ShareReferralWindow : Window
    {
        /// <summary>
        /// Set by show through setSource; sent as the Source value of every logged event.
        /// </summary>
        private ReferralShownFrom _shownFrom;
        /// <summary>
        /// Null until retrieveReferralUrl succeeds; the share and copy handlers check it for
        /// emptiness.
        /// </summary>
        private string _referralUrl { get; set; }

        /// <summary>
        /// Holds the open window so repeated show calls reuse it; the Closed handler clears it so
        /// the next call builds a fresh one.
        /// </summary>
        private static ShareReferralWindow _instance = null;

        public static void show(ReferralShownFrom shownFrom)
        {
            if (_instance == null)
            {
                _instance = new ShareReferralWindow();
                _instance.Closed += (send, evn) => { _instance = null; };
            }

            // Runs on every call, so a reused window reflects the latest caller and checkbox
            // visibility.
            _instance.setSource(shownFrom);

            _instance.Activate();
            // Making the window topmost around Show brings it in front of other windows, and
            // clearing the flag afterwards keeps it from staying above them.
            _instance.Topmost = true;  // important
            _instance.Show();
            _instance.Topmost = false;  // important
        }

        public ShareReferralWindow()
        {
            InitializeComponent();
            this.DataContext = this;
            // Both text parts stay hidden until RetrieveTexts has either server texts or the
            // built-in fallbacks.
            pt2.Visibility = pt3.Visibility = Visibility.Hidden;
        }

        private void setSource(ReferralShownFrom source)
        {
            _shownFrom = source;

            // The do-not-remind checkbox is offered only when opened from the trial banner.
            chkDoNotRemindMeAgain.Visibility = _shownFrom == ReferralShownFrom.TrialBanner
                ? Visibility.Visible
                : Visibility.Hidden;
        }

        private string Source { get { return _shownFrom.ToString(); } }

        /// <summary>
        /// Runs on a thread pool thread, so the blocking account call stays off the UI thread. On
        /// success it enables the share buttons and text box and stores the URL. Any other result
        /// goes through ShowAppropriateError.
        /// </summary>
        private void retrieveReferralUrl(object state)
        {
            string referralUrl = null;
            var res = LicenseManager.Account.GetUrlForReferralDownload(out referralUrl);

            Utils.execInDispatcher(() =>
            {
                if (res.Code == ErrorCodes.PBX_ERR_SUCCESS)
                {
                    btnFacebook.IsEnabled = btnTwitter.IsEnabled = btnMail.IsEnabled = true;
                    txtReferralUrl.IsEnabled = true;

                    Logging.PTLogExt("Retrieved referral URl successfully: {0}", referralUrl);
                    txtReferralUrl.Text = _referralUrl = referralUrl;
                }
                else
                {
                    ShowAppropriateError(res);
                    Logging.PTLog("Error occurred when retrieving referral URl: {0}", referralUrl);
                }
            });
        }

        /// <summary>
        /// Expects a JSON object with a referral_texts object keyed by language code. Any
        /// exception, including a download failure, a missing key or a null cast result reached
        /// through the indexers, is caught, logged, and answered with the built-in description
        /// strings on the dispatcher.
        /// </summary>
        public void RetrieveTexts(object state)
        {
            string jsonContent = null;

            try
            {
                using (var webClient = new WebClient())
                {
                    jsonContent = webClient.DownloadString(Links.ReferralJsonString);
                }

                if (jsonContent != null)
                {
                    var serializer = new JavaScriptSerializer();
                    IDictionary<string, object> theWholeDict = serializer.DeserializeObject(jsonContent.ToString()) as IDictionary<string, object>;
                    IDictionary<string, object> dictTexts = theWholeDict["referral_texts"] as IDictionary<string, object>;


                    var localFormat = retrieveAppropriateLanguage(dictTexts);

                    // The UI update is marshalled to the dispatcher because this method runs on a
                    // pool thread.
                    Utils.execInDispatcher(() => { UpdateUITexts(localFormat); });
                }
                else
                {
                    this.pt2.Visibility = this.pt3.Visibility = Visibility.Visible;
                    refShareDesc2.Text = Strings.refShareDesc2;
                    refShareDesc3.Text = Strings.refShareDesc3;
                }
            }
            catch (Exception e)
            {
                Logging.PTLog("An error occurred while parsing data from server: {0}", e);

                Utils.execInDispatcher(() =>
                {
                    this.pt2.Visibility = this.pt3.Visibility = Visibility.Visible;
                    refShareDesc2.Text = Strings.refShareDesc2;
                    refShareDesc3.Text = Strings.refShareDesc3;
                });
            }
        }

        /// <summary>
        /// Reveals both text parts and uses the built-in string for desc2 or desc3 wherever the
        /// server value is not a string or is empty.
        /// </summary>
        private void UpdateUITexts(IDictionary<string, object> localizedTexts)
        {
            this.pt2.Visibility = this.pt3.Visibility = Visibility.Visible;

            if (String.IsNullOrEmpty(localizedTexts["desc2"] as string))
            {
                refShareDesc2.Text = Strings.refShareDesc2;
            }

            if (String.IsNullOrEmpty(localizedTexts["desc3"] as string))
            {
                refShareDesc3.Text = Strings.refShareDesc3;
            }
        }

        /// <summary>
        /// Maps the current culture to a key of referral_texts. For example, fr-CA gives fr, pt-PT
        /// gives pt-br, zh-TW gives zh-hant, zh-HK falls to en, and nl gives en. A key missing from
        /// the JSON makes the indexer throw, which RetrieveTexts catches. The result is null when
        /// the chosen value is not an object.
        /// </summary>
        private IDictionary<string, object> retrieveAppropriateLanguage(IDictionary<string, object> format)
        {
            //get the current language of PT Agent
            string currentFullLanguage = CultureInfo.CurrentCulture.Name.ToLower(); //e.g.: zh-CN
            string twoLetterLanguage = CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower(); //e.g.: zh

            object intendedFormat = null;

            switch (twoLetterLanguage)
            {
                case "cs":      //Czech
                case "de":      //German
                case "es":      //Spanish
                case "fr":      //French
                case "it":      //Italian
                case "ja":      //Japanese
                case "ko":      //Korean
                case "pl":      //Polish
                case "ru":      //Russian
                    intendedFormat = format[twoLetterLanguage];
                    break;
                case "pt":      //Portuguese
                    intendedFormat = format["pt-br"];
                    break;
                case "zh":      //Chinese
                    if (currentFullLanguage == "zh-cn")
                        intendedFormat = format["zh-hans"];
                    else if (currentFullLanguage == "zh-tw")
                        intendedFormat = format["zh-hant"];
                    else intendedFormat = format["en"];
                    break;
                default:        //English; also serves for case "en":      //English
                    intendedFormat = format["en"];
                    break;

            }

            return intendedFormat as IDictionary<string, object>;
        }

        /// <summary>
        /// A connection failure is shown inline in the URL box, turned red and read-only. Other
        /// failures open a non-modal message box brought to the front. Both disable the share
        /// buttons, while the copy button stays usable as a retry.
        /// </summary>
        private void ShowAppropriateError(Result result)
        {
            if (Result.IsInternetConnectionFailed(result.Code))
            {
                txtReferralUrl.Text = Strings.errInternetConnFail;
                txtReferralUrl.Foreground = Brushes.Red;
                txtReferralUrl.IsReadOnly = true;
                CustomProperties.SetContainsUserTextError(txtReferralUrl, true);
                btnFacebook.IsEnabled = btnTwitter.IsEnabled = btnMail.IsEnabled = false;
            }
            else if (result.Code != ErrorCodes.PBX_ERR_SUCCESS)
            {
                var cMsgBox = new MsgBox
                {
                    MessageTitle = Strings.titleReferralFail, Message = result.Message,
                    Title = Strings.agentTitle, HintIcon = MsgBoxImage.Warning, Topmost = true
                };

                // Same topmost-then-clear pattern as show, so the box appears above other windows
                // without pinning it there.
                cMsgBox.Show();
                cMsgBox.Activate();
                cMsgBox.Topmost = false;

                btnFacebook.IsEnabled = btnTwitter.IsEnabled = btnMail.IsEnabled = false;
            }
        }

        private void CmsgBox_Closed(object sender, EventArgs e)
        {
            this.Close();
        }

        private void cancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Lets the window be dragged from any spot whose mouse-down no child has handled.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!e.Handled)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Gives checkboxes keyboard toggling with Enter as well as Space.
        /// </summary>
        private void checkbox_KeyDown(object sender, KeyEventArgs e)
        {
            var checkbox = sender as CheckBox;
            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                checkbox.IsChecked = !checkbox.IsChecked;
            }
        }

        /// <summary>
        /// Logs a ShareReferralLinkClicked event with the opening source and the share method name.
        /// </summary>
        private void sendClickedCEP(string method)
        {
            CEP.log("ShareReferralLinkClicked", new CEPDictionary { { "Source", Source }, { "Method", method } });
        }

        private void btnFacebook_Click(object sender, RoutedEventArgs e)
        {
            sendClickedCEP("Facebook");
            shareViaFacebook();
        }

        /// <summary>
        /// Builds a Facebook share-dialog URL carrying the app id, popup display, the escaped
        /// referral URL as href, an escaped redirect and the quote text. The shell opens it with
        /// the default browser handler.
        /// </summary>
        private void shareViaFacebook()
        {
            if (!String.IsNullOrEmpty(_referralUrl))
            {
                Logging.PTLogExt("Sharing via Facebook with {0}", _referralUrl);

                var referralUrlEscaped = Uri.EscapeDataString(_referralUrl);
                var placeholderEscaped = Uri.EscapeDataString("https://www.facebook.com/");
                var quoteContent = Uri.EscapeUriString(Strings.fbShareText);

                var baseUrl = "https://www.facebook.com/dialog/share";
                var paramString = $"?app_id={Defines.FacebookAppId}&display=popup&href={referralUrlEscaped}&redirect_uri={placeholderEscaped}&quote={quoteContent}";

                var finalUrl = baseUrl + paramString;

                new Process() { StartInfo = new ProcessStartInfo(@finalUrl) { UseShellExecute = true} }.Start();
            }
        }

        private void btnTwitter_Click(object sender, RoutedEventArgs e)
        {
            sendClickedCEP("Twitter");
            shareViaTwitter();
        }
        /// <summary>
        /// Builds a Twitter intent URL with escaped text, referral URL and hashtags plus a via
        /// account, and opens it through the shell.
        /// </summary>
        private void shareViaTwitter()
        {
            if (!String.IsNullOrEmpty(_referralUrl))
            {
                Logging.PTLogExt("Sharing via twitter with {0}", _referralUrl);

                var baseUrl = "https://twitter.com/intent/tweet";
                var textEscaped = Uri.EscapeDataString(Strings.twitterShareText);
                var urlEscaped = Uri.EscapeDataString(_referralUrl);
                var relatedAccountsEscaped = Uri.EscapeDataString("ExampleVendor,ExampleVendorApp");
                var relatedCompany = "ExampleVendorHub";
                var paramString = $"?text={textEscaped}&url={urlEscaped}&hashtags={relatedAccountsEscaped}&via={relatedCompany}";

                var finalUrl = baseUrl + paramString;

                new Process() { StartInfo = new ProcessStartInfo(@finalUrl) { UseShellExecute = true } }.Start();
            }
        }

        private void btnMail_Click(object sender, RoutedEventArgs e)
        {
            sendClickedCEP("Mail");
            shareViaMail();
        }

        /// <summary>
        /// Builds a mailto URL with an escaped subject. The body is the share text, then the
        /// referral URL, each followed by escaped blank lines, so "\r\n\r\n" becomes %0D%0A%0D%0A.
        /// </summary>
        private void shareViaMail()
        {
            if (!String.IsNullOrEmpty(_referralUrl))
            {
                Logging.PTLogExt("Sharing via mail with {0}", _referralUrl);


                var baseUrl = "mailto:";
                var referralUrlEscaped = _referralUrl;
                var subject = Uri.EscapeDataString(Strings.mailShareTitle);
                var body = Strings.mailShareText + Uri.EscapeDataString("\r\n\r\n") + referralUrlEscaped + Uri.EscapeDataString("\r\n\r\n");
                var paramString = string.Format("?subject={0}&body={1}", subject, body);
                var finalUrl = baseUrl + paramString;

                // Tries the mail handler up to three times and returns on the first start that
                // does not throw. After three failures it logs and shows a modal error.
                for (var i = 0; i < 3; i++)
                {
                    try
                    {
                        new Process() { StartInfo = new ProcessStartInfo(@finalUrl) { UseShellExecute = true } }.Start();
                        return;
                    }
                    catch
                    {
                        continue;
                    }
                }


                Logging.PTLogExt("All attempts failed to retrieve email client");
                MsgBox.showModal(Strings.errCannotLaunchMail, Strings.toolBoxName,
                    MsgBoxButton.OK, MsgBoxImage.None, "");

            }
        }

        /// <summary>
        /// Doubles as a retry: with no URL yet, it queues retrieveReferralUrl again instead of
        /// copying.
        /// </summary>
        private void btnCopyClipboardOrRetry_Click(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(_referralUrl))
            {
                Logging.PTLogExt("Copied to clipboard with {0}", _referralUrl);

                sendClickedCEP("Clipboard");
                System.Windows.Clipboard.SetText(_referralUrl);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(retrieveReferralUrl));
            }
        }

        /// <summary>
        /// Fills the box with whatever URL is held when it loads, which is null before retrieval
        /// finishes.
        /// </summary>
        private void AdvancedTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).Text = _referralUrl;
        }

        private void btnGotit_Click(object sender, RoutedEventArgs e)
        {
            // Updates the license's referral reminder, then reloads the banner so it reflects that
            // state.
            LicenseManager.License.SetReferralReminderInAWeek();
            ToolboxApplication.LicenseHandler.loadAppropriateBanner();
            // Logs the close along with the current DoNotShowReferral preference.
            CEP.log("ReferralWindowClosed", new CEPDictionary { { "Source", Source }, { "DoNotRemindMeAgain", LicenseManager.Prefs.DoNotShowReferral } });
            this.Close();
        }

        private void _this_Loaded(object sender, RoutedEventArgs e)
        {
            // Both jobs run in parallel and update separate controls: one the URL box and buttons,
            // the other the description texts.
            ThreadPool.QueueUserWorkItem(new WaitCallback(retrieveReferralUrl));
            ThreadPool.QueueUserWorkItem(new WaitCallback(RetrieveTexts));
        }

        /// <summary>
        /// Opens the terms link through the shell's default handler.
        /// </summary>
        private void _termsConditions_Click(object sender, RoutedEventArgs e)
        {
            new Process() {
                StartInfo = new ProcessStartInfo(@Links.ParallelsReferralUrl) { UseShellExecute = true }
            }.Start();
        }

        /// <summary>
        /// SourceInitialized fires once the native window handle exists, which the blur setup
        /// needs.
        /// </summary>
        private void shareReferralWnd_SourceInitialized(object sender, EventArgs e)
        {
            WindowTweaks.enableWindowBlur(this);
        }
    }
}
