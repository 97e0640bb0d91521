/*
 * The languages the tool offers for recognition. Chinese, Japanese and Korean each have a separate
 * Vert value, and every other language has a single value.
 */
using System.ComponentModel;

namespace RecognizeText
{
    /// <summary>
    /// The languages text can be recognized in; each value's text is the Strings entry its
    /// Description names.
    /// </summary>
    public enum RecognizeLanguage
    {
        /// <summary>
        /// Values are numbered by position, from ChineseSimple at 0 to Spanish at 16, so inserting
        /// a value shifts the numbers of all values after it.
        /// </summary>
        [Description("lang_ChineseSimple")]
        ChineseSimple,
        [Description("lang_ChineseSimpleVert")]
        ChineseSimpleVert,
        [Description("lang_ChineseTraditional")]
        ChineseTraditional,
        [Description("lang_ChineseTraditionalVert")]
        ChineseTraditionalVert,
        [Description("lang_Czech")]
        Czech,
        [Description("lang_English")]
        English,
        [Description("lang_French")]
        French,
        [Description("lang_German")]
        German,
        [Description("lang_Italian")]
        Italian,
        [Description("lang_Japanese")]
        Japanese,
        [Description("lang_JapaneseVert")]
        JapaneseVert,
        [Description("lang_Korean")]
        Korean,
        [Description("lang_KoreanVert")]
        KoreanVert,
        [Description("lang_Polish")]
        Polish,
        [Description("lang_Portugeuse")]
        Portugeuse,
        [Description("lang_Russian")]
        Russian,
        [Description("lang_Spanish")]
        Spanish
    }
}
