/*
 * A user control that lets the user choose an OCR language from a grouped combo box and an image,
 * or a region of it, through the embedded imgSelector, and tells its host about both through
 * events. Clicking Recognize logs the current preference language, disables the button and raises
 * OnExtracted. Choosing a language writes App.Prefs.Language and raises OnLanguageChanged. The
 * Loaded handler fills the combo box once and preselects the stored preference. The image
 * properties pass straight through to imgSelector.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Linq;
using System.Windows.Media;
using ToolboxCommon;

namespace RecognizeText
{
	/// <summary>
	/// Interaction logic for ExtractText.xaml
	/// </summary>
	public partial class ExtractText : UserControl
    {
		public ExtractText()
		{
			this.InitializeComponent();
		}

        private void onRecognizeClick(object sender, RoutedEventArgs e)
        {
            string eventStr = CEP.RecognizeText.ACTION_RECOGNIZE;
            CEPDictionary eventData = new CEPDictionary();
            // The language is logged as its enum name from the stored preference, not from
            // whatever the combo box currently shows.
            eventData.Add("Language", App.Prefs.Language.ToString());
            CEP.log(eventStr, eventData, null);

            btnRecognizeTxt.IsEnabled = false;

            OnExtracted?.Invoke();
        }

        /// <summary>
        /// Replaces the whole image with the selected region, so later ImageText reads return the
        /// cropped bitmap.
        /// </summary>
        private void onExportClick(object sender, RoutedEventArgs e)
        {
            ImageText = imgSelector.getSelectedImage();
        }


        /// <summary>
        /// Pairs an enum value with its display title; ToString returns the title, so the title is
        /// what appears as text.
        /// </summary>
        internal class LanguageItem
        {
            internal RecognizeLanguage Language { get; private set; }
            internal string Title { get; private set; }
            internal LanguageItem(RecognizeLanguage lang, string title)
            {
                Language = lang;
                Title = title;
            }
            public override string ToString()
            {
                return this.Title;
            }
        }

        /// <summary>
        /// Wraps a LanguageItem in a TextBlock so the combo box holds visual items that still carry
        /// their language; long titles are cut with an ellipsis.
        /// </summary>
        internal class LanguageItemText : TextBlock
        {
            internal LanguageItemText(LanguageItem item)
            {
                // FindResource throws if the key is not found anywhere up the resource chain; the
                // as-cast yields null if the resource is not a Style.
                this.Style = this.FindResource(@"UIKit.NormalText") as Style;
                this.HorizontalAlignment = HorizontalAlignment.Stretch;
                this.TextAlignment = TextAlignment.Left;
                this.TextTrimming = TextTrimming.CharacterEllipsis;
                this.Text = item.Title;
                this.LangItem = item;
            }

            internal LanguageItem LangItem { get; private set; }
        }

        public event Action OnExtracted;
        public event Action OnLanguageChanged;

        private void cmbLanguages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			// Null marker entries and any other item type fail this cast, so only real language
			// entries change the preference.
			LanguageItemText item = this.cmbLanguages.SelectedItem as LanguageItemText;
			if (item == null)
			{
				return;
			}
			App.Prefs.Language = item.LangItem.Language;
            OnLanguageChanged?.Invoke();
		}

        public BitmapSource ImageText
        {
            get { return this.imgSelector.ImageText; }
            set { this.imgSelector.ImageText = value; }
        }

        public BitmapSource SelectedImageText
        {
            get { return this.imgSelector.getSelectedImage(); }
        }

        public bool HasSelection
        {
            get { return this.imgSelector.HasSelection; }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Returns early if the list is already filled, so a second Loaded event does not add
            // duplicate entries.
            if (this.cmbLanguages.Items != null && this.cmbLanguages.Items.Count > 0)
            {
                return;
            }
            Dictionary<RecognizeLanguage, string> languages = Utils.getEnumStringsFromAssembly<RecognizeLanguage>(typeof(RecognizeLanguage).Assembly);
            List<LanguageItem> ChineseGroup = new List<LanguageItem>();
            List<LanguageItem> JapaneseGroup = new List<LanguageItem>();
            List<LanguageItem> KoreanGroup = new List<LanguageItem>();
            List<LanguageItem> OtherGroup = new List<LanguageItem>();

            foreach (KeyValuePair<RecognizeLanguage, string> lang in languages)
            {
                List<LanguageItem> group = OtherGroup;
                switch (lang.Key)
                {
                    case RecognizeLanguage.ChineseSimple:
                    case RecognizeLanguage.ChineseSimpleVert:
                    case RecognizeLanguage.ChineseTraditional:
                    case RecognizeLanguage.ChineseTraditionalVert:
                        group = ChineseGroup;
                        break;

                    case RecognizeLanguage.Japanese:
                    case RecognizeLanguage.JapaneseVert:
                        group = JapaneseGroup;
                        break;

                    case RecognizeLanguage.Korean:
                    case RecognizeLanguage.KoreanVert:
                        group = KoreanGroup;
                        break;

                    case RecognizeLanguage.English:
                        // English is skipped here and inserted at the top afterwards, so it
                        // appears exactly once.
                        continue;
                }
                group.Add(new LanguageItem(lang.Key, lang.Value));
            }

            // For example, the final order is English, then the other languages sorted by title,
            // then a null marker followed by the Chinese entries, a null marker followed by the
            // Japanese entries, and a null marker followed by the Korean entries.
            OtherGroup.Sort((x, y) =>
            {
                return x.Title.CompareTo(y.Title);
            });

            var sublists = new[] { ChineseGroup, JapaneseGroup, KoreanGroup };
            foreach (var sub in sublists)
            {
                // The marker is added even when a group is empty.
                OtherGroup.Add(null);
                OtherGroup.AddRange(sub.OrderBy(x => x.Title));
            }
            // The indexer throws KeyNotFoundException if the dictionary has no English entry.
            OtherGroup.Insert(0, new LanguageItem(RecognizeLanguage.English, languages[RecognizeLanguage.English]));

            RecognizeLanguage lang_key = App.Prefs.Language;
            Separator item_sep = this.FindResource(@"Separator") as Separator;
            foreach (LanguageItem lang in OtherGroup)
            {
                if (lang != null)
                {
                    LanguageItemText item = new LanguageItemText(lang);

                    this.cmbLanguages.Items.Add(item);
                    if (lang_key == lang.Language)
                    {
                        // Setting SelectedItem raises SelectionChanged, which writes the same
                        // language back to the preference and raises OnLanguageChanged.
                        this.cmbLanguages.SelectedItem = item;
                    }
                }
                else
                {
                    // A null item marks the boundary before the next language group.
                    this.cmbLanguages.Items.Add(null);
                }
            }
        }

        internal ImageSelector ImageSelector { get { return imgSelector; } }
    }
}
