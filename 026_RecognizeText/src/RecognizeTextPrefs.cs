/*
 * Holds this tool's saved settings as dependency properties. These are the recognition language,
 * which defaults to English, whether high-quality packs are used, which defaults to false, and the
 * window size, kept as a string.
 */
using ToolboxCommon;
using System.Windows;
using System.Globalization;

namespace RecognizeText
{
   [ToolName("RecognizeText")]
   public class RecognizeTextPrefs : ToolPreferences
   {
        private static Size _defaultWindowSize = new Size(556, 450);

        public static readonly DependencyProperty LanguageProp = DependencyProperty.Register("Language", typeof(RecognizeLanguage), typeof(RecognizeTextPrefs), new UIPropertyMetadata(RecognizeLanguage.English));
        public static readonly DependencyProperty UseHighQualityLanguageProp = DependencyProperty.Register("UseHighQualityLanguage", typeof(bool), typeof(RecognizeTextPrefs), new UIPropertyMetadata(false));
        public static readonly DependencyProperty WindowSizeStrProp = DependencyProperty.Register("WindowSizeStr", typeof(string), typeof(RecognizeTextPrefs), new PropertyMetadata(_defaultWindowSize.ToString()));

        public RecognizeLanguage Language
        {
            get { return (RecognizeLanguage)GetValue(LanguageProp); }
            set { SetValue(LanguageProp, value); }
        }

        public bool UseHighQualityLanguage
        {
            get { return (bool)GetValue(UseHighQualityLanguageProp); }
            set { SetValue(UseHighQualityLanguageProp, value); }
        }

        public string WindowSizeStr
        {
            get { return GetValue(WindowSizeStrProp) as string; }
            set { SetValue(WindowSizeStrProp, value); }
        }

        /// <summary>
        /// Falls back to 556 by 450 whenever the stored string does not parse, for example when it
        /// is null or malformed, so callers get a usable size.
        /// </summary>
        public Size WindowSize
        {
            get
            {
                try
                {
                    return Size.Parse(WindowSizeStr);
                }
                catch
                {
                }
                return _defaultWindowSize;
            }
            // Written with the invariant culture so the stored text does not depend on the user's
            // number format.
            set { WindowSizeStr = value.ToString(CultureInfo.InvariantCulture); }
        }

   }
}
