/*
 * Shows the what's-new overlay after an update, listing release notes and offering a link to more
 * details. The constructor first tries the updater's JSON descriptions. For builds from 3.7 up to
 * 3.7.1 it falls back to built-in resource texts, and otherwise it hides the notes. A call to
 * proceed takes effect only after a one-second dispatcher-timer delay, and show, hide and close
 * all cancel that pending timer so a delayed proceed cannot fire later. closeOverlayOnClick tells
 * the base overlay which clicked elements count as the close or learn-more controls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;

using Agent.Properties;

using ToolboxCommon;

namespace Agent.Overlays
{
    public partial class WhatsNewOverlayPanel : OverlayPanel
    {
        /// <summary>
        /// Wait between a call to proceed and the deferred base proceed.
        /// </summary>
        private static readonly TimeSpan SHOW_DELAY = TimeSpan.FromMilliseconds(1000);

        /// <summary>
        /// Non-null only while a delayed proceed is pending; killTimer clears it so proceed can
        /// schedule again.
        /// </summary>
        DispatcherTimer _timer;
        
        public WhatsNewOverlayPanel()
        {
            InitializeComponent();

            // Get updater descriptions from registry
            string updateDescriptions = UpdaterLogic.getUpdateDescriptions("Updater");
            // Notes from the updater take priority; the resource texts are a fallback only for the
            // version range checked below.
            if (string.IsNullOrWhiteSpace(updateDescriptions) || !loadTextsFromRegistry(updateDescriptions))
            {
                Logging.LOG("Descriptions are empty or could not be loaded from registry");
                Version appVersion = Assembly.GetEntryAssembly().GetName().Version;
                if (appVersion >= System.Version.Parse("3.7") && appVersion < Version.Parse("3.7.1"))
                {
                    loadTextsFromResource();
                }
                else
                {
                    // With no notes to show, the notes panel, the subtitle and the list are
                    // collapsed together.
                    _whatsNewPanel.Visibility = _whatsNewPanel.Visibility = ptrSubTitle.Visibility = UpdateList.Visibility = Visibility.Collapsed;
                }

            }
            // Finding the placeholders in the relevant string and replace with right value
            ptrTitle.Text = ptrTitle.Text = StringSubsitution.ReplaceParams(Strings.overlayWhatsNewTitleUpdated, new string[] { });
            ptrSubTitle.Text = ptrSubTitle.Text = StringSubsitution.ReplaceParams(Strings.overlayWhatsNewSubtitle, new string[] { });
            btnLearnMore.Content = btnLearnMore.Content = Strings.learnMoreText + "...";
        }

        private bool loadTextsFromRegistry(string updateDescriptions)
        {
            try
            {
                var jss = new JavaScriptSerializer();
                // Expects a flat JSON object of string values: a version key plus one key per
                // language code.
                var upgradeData = jss.Deserialize<Dictionary<string, string>>(updateDescriptions);
                string version;
                if (upgradeData != null && upgradeData.TryGetValue("version", out version))
                {
                    var currentVersion = Utils.versionFromString(version);
                    Logging.LOGEXT(string.Format("Version extracted from XML = {0}", currentVersion));
                    Logging.LOGEXT(string.Format("Version extracted from Assembly = {0}", Assembly.GetEntryAssembly().GetName().Version));
                    // && binds tighter than ||, so notes show either for an autotest run with the
                    // what's-new debug switch or when the JSON version equals the running assembly
                    // version.
                    if (App.isAutoTestWOLicense && App.CommandLineArgs.Contains(App.dbgWhatsNewParam) ||
                        currentVersion == Assembly.GetEntryAssembly().GetName().Version)
                    {
                        string text;
                        // The current UI language is tried first, then English.
                        if (upgradeData.TryGetValue(Utils.retrieveAppropriateLanguage(), out text)
                            || upgradeData.TryGetValue("en", out text))
                        {
                            // Splitting on CR and LF with empty entries removed turns
                            // "A\r\nB\n\nC" into three lines: A, B and C.
                            UpdateList.ItemsSource = text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                            UpdateList.Visibility = Visibility.Visible;
                            Logging.LOG("Descriptions retrieved and added to list of release notes");
                            return true;
                        }
                    }                    
                }
            }
            catch (Exception e)
            {
                // Malformed JSON or an unparsable version lands here and counts as having no
                // descriptions.
                Logging.LOG(string.Format("version and download path was not in JSON correct format: {0}", e));
            }
            return false;        
        }

        private void loadTextsFromResource()
        {
            string[] texts = new[]{
                Strings.overlayWhatsNewDesc1,
                Strings.overlayWhatsNewDesc2,
                Strings.overlayWhatsNewDesc3
            };
            UpdateList.ItemsSource = texts;
            UpdateList.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Resolves resource ids to texts in input order, skipping null ids, unknown ids and empty
        /// texts; a resource value may be a static property, read with a null target, or a plain
        /// string.
        /// </summary>
        private IEnumerable<string> loadParts(string[] textIds)
        {
            var parts = new List<string>();

            var strings = ToolboxApplication.getStringsResouces();
            foreach (var textId in textIds)
            {
                if (textId == null)
                    continue;

                object val = null;
                if (!strings.TryGetValue(textId, out val))
                    continue;

                var part = val is PropertyInfo ? (val as PropertyInfo).GetValue(null) as string : val as string;
                if (string.IsNullOrEmpty(part))
                    continue;

                parts.Add(part);
            }

            return parts;
        }

        private void btnCloseClicked(object sender, RoutedEventArgs e)
        {
            closeClicked();
        }

        internal override void proceed()
        {
            // Ignored while a delayed proceed is already pending or the overlay is shown, so
            // repeated calls schedule only one tick.
            if (_timer != null || IsShown)
                return;

            _timer = new DispatcherTimer()
            {
                Interval = SHOW_DELAY,
                IsEnabled = true
            };

            // The timer is discarded before the base proceed runs, so it fires only once.
            _timer.Tick += (s, e) =>
            {
                killTimer();
                base.proceed();
            };
        }

        internal override void hide()
        {
            killTimer();
            base.hide();
        }

        internal override bool show()
        {
            // An explicit show cancels any pending delayed proceed.
            killTimer();
            return base.show();
        }

        void killTimer()
        {
            _timer?.Stop();
            _timer = null;
        }

        internal override OverlayPanels OverlayType
        {
            get
            {
                return OverlayPanels.WhatsNewView;
            }
        }

        private void btnLearnMore_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(Links.UpdateInfoUrl);
        }

        internal override bool closeOverlayOnClick(object element)
        {
            // A Border counts as the close button when its parent Grid holds a ContentPresenter
            // whose content is the close button's content, meaning the click landed in that
            // button's template. A TextBlock counts when its text matches the learn-more button's
            // caption.
            if (element is Border)
            {
                var panel = (element as Border).Parent as Grid;
                if (panel != null)
                {
                    foreach (var child in panel.Children)
                        if ((child is ContentPresenter) && (child as ContentPresenter).Content == btnClose.Content)
                            return true;
                }
            }
            else if (element is TextBlock)
                return (element as TextBlock).Text == btnLearnMore.Content.ToString();

            return false;
        }

        void onTitleCloseClick()
        {
            closeClicked();
        }

        protected override void closeClicked()
        {
            // The base close runs first, and the pending timer is cleared afterwards.
            base.closeClicked();
            killTimer();
        }
    }
}
