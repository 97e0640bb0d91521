/*
 * Turns resource keys or literal text into display strings. OutlyingString resolves its content as
 * a resource key and falls back to the raw text. It then reads the semicolon-separated parts as a
 * format string followed by its arguments. Pluralize picks a plural suffix such as _one or _few
 * for the current UI culture, and swaps %#@name@ tokens for the matching plural resources before
 * formatting. PluralString routes its parts through Pluralize.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace ToolboxCommon
{
    [Serializable()]
    [TypeConverterAttribute(typeof(OutlyingStringTypeConverter))]
    public class OutlyingString
    {
        protected string _content;
        public OutlyingString() 
        {
            _content = null;
        }

        /// <summary>
        /// Clears the content, resolves it through prepareText and keeps the raw input when no
        /// resource came back. It then formats, using the text's own parts as arguments.
        /// </summary>
        public virtual void initFromContent(string content)
        {
            _content = null;
            prepareText(content);
            if (_content == null) _content = content;
            finalizeInit();
        }

        protected virtual void prepareText(string content)
        {
            _content = ToolboxApplication.getResouceString(content, null);
        }

        protected virtual void finalizeInit(params object[] prms)
        {
            if (_content != null)
            {
                List<string> pats = prepareParts();
                _content = pats[0];
                if (pats.Count > 1)
                {
                    pats.RemoveAt(0);
                    // Example: "Saved {0} of {1};3;5" becomes "Saved 3 of 5". Any arguments passed
                    // in replace the parts entirely.
                    _content = string.Format(_content, prms.Length > 0 ? prms : pats.ToArray());
                }
            }
        }

        /// <summary>
        /// A piece ending in a backslash is rejoined with the next piece and the backslash is
        /// dropped, so "a\;b;c" gives ["a;b", "c"]. The index does not advance after a merge, so
        /// chains of escapes collapse fully. The content must be non-null.
        /// </summary>
        protected List<string> prepareParts()
        {
            List<string> result = new List<string>(_content.Split(';'));
            for (int i = 1; i < result.Count; )
                if (result[i - 1].EndsWith(@"\"))
                {
                    string t = result[i - 1];
                    result[i - 1] = t.Substring(0, t.Length - 1) + ";" + result[i];
                    result.RemoveAt(i);
                }
                else
                    i++;

            return result;
        }

        /// <summary>
        /// Reads or replaces the content directly, with no resource lookup or formatting.
        /// </summary>
        public string Text 
        {
            get { return _content; }
            set { _content = value; }
        }
        
        /// <summary>
        /// Returns an empty string, never null, before initialization.
        /// </summary>
        public override string ToString()
        {
            if (_content != null)
                return _content;
            else
                return "";
        }
    }


    // Helper class to determine which plural suffix to use for a given locale (i.e., 'one', 'other')
    static public class Pluralize
    {
            
        /// <summary>
        /// Integral types and strings that parse as Int32 count as integers; floating-point and
        /// decimal values do not, so they get _other.
        /// </summary>
        static private bool IsInteger(object o)
        {
            switch (Type.GetTypeCode(o.GetType()))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                    return true;
                case TypeCode.String:
                    int result = 0;
                    return Int32.TryParse(o.ToString(), out result);
                default:
                    return false;
            }
        }

        static public string PluralSuffixForLocale(object value, string locale)
        {

            String plural = "_other";

            if (!IsInteger(value))
            {
                return plural;
            }

            // Values outside Int32, and Int32.MinValue, throw OverflowException. Other negative
            // values act like their magnitude, so -1 counts as one.
            int big_n = Math.Abs(Convert.ToInt32(value));

            int small_n = big_n % 10;
            int small_nn = big_n % 100;

            // Implement http://cldr.unicode.org/index/cldr-spec/plural-rules for our supported locales
            switch (locale)
            {
                case "en-US":
                case "en-GB":
                case "de-DE":
                case "it-IT":
                case "es-ES":
                    if (big_n == 1)
                    {
                        plural = "_one";
                    }
                    break;
                // Both 0 and 1 are singular in these locales.
                case "pt-BR":
                case "fr-FR":
                    if ((big_n == 0) || (big_n == 1))
                    {
                        plural = "_one";
                    }
                    break;
                case "ru-RU":
                    // Examples: 21 gives _one, 11 gives _many, 23 gives _few and 13 gives _many.
                    if (small_n == 1 &&
                        small_nn != 11)
                    {
                        plural = "_one";
                    }
                    else if ((small_n == 2 || small_n == 3 || small_n == 4) &&
                             (small_nn != 12 && small_nn != 13 && small_nn != 14))
                    {
                        plural = "_few";
                    }
                    else
                    {
                        plural = "_many";
                    }
                    break;
                // Only 1 itself is _one, so 21 gives _many, 22 gives _few and 12 gives _many.
                // Every integer matches one of the three branches, so _other never results here.
                case "pl-PL":
                    if (big_n == 1)
                    {
                        plural = "_one";
                    }
                    else if ((small_n == 2 || small_n == 3 || small_n == 4) &&
                             (small_nn != 12 && small_nn != 13 && small_nn != 14))
                    {
                        plural = "_few";
                    }
                    else if (small_n == 0 ||
                             small_n == 1 ||
                             small_n == 5 ||
                             small_n == 6 ||
                             small_n == 7 ||
                             small_n == 8 ||
                             small_n == 9 ||
                             small_nn == 12 ||
                             small_nn == 13 ||
                             small_nn == 14)
                    {
                        plural = "_many";
                    }
                    break;
                // 0, and every value from 5 upward, keep _other.
                case "cs-CZ":
                    if (big_n == 1)
                    {
                        plural = "_one";
                    }
                    else if (2 <= big_n && big_n <= 4)
                    {
                        plural = "_few";
                    }
                    break;
                // Culture names are matched exactly; any name not listed keeps _other.
                default:
                    break;
            }

            return plural;
        }

        /// <summary>
        /// The first {n} in the key's _other resource picks which argument decides the suffix, or
        /// index 0 if there is none; for "{1} of {0}" it is args[1]. Returns null when args has no
        /// such index, otherwise the resource stored under the key plus the chosen suffix.
        /// </summary>
        static private string PluralForm(string key, params object[] args)
        {

            string value = null;
            string otherLocalizedString = ToolboxApplication.getResouceString(key + "_other", null);

            Regex substitutableRegex = new Regex(@"\{(\d+)\}");

            // Note: Only looking at the first substituted variable. Currently it's the case that we
            // always have the count first in a given string set. If that changes, we need to update this.
            var substitutableMatch = substitutableRegex.Match(otherLocalizedString);
            string locale = System.Globalization.CultureInfo.CurrentUICulture.ToString();
            int substitutableInt = 0;
            if (substitutableMatch.Success)
            {
                substitutableInt = Convert.ToInt32(substitutableMatch.Groups[1].Value);
            }

            if (substitutableInt < args.Length)
            {
                var substitutableValue = args[substitutableInt];
                var pluralSuffix = PluralSuffixForLocale(substitutableValue, locale);
                value = ToolboxApplication.getResouceString(key + pluralSuffix, null);
            }

            return value;
        }

        static public string Prepare(string key, params object[] args)
        {
            string result = ToolboxApplication.getResouceString(key, null);

            if (result != null)
            {
                
                string newResult = result;
                var regex = new Regex(@"%#@(\w+)@");

                for (var match = regex.Match(result); match.Success; match = match.NextMatch())
                {
                    var k = key + "_" + match.Groups[1].ToString();
                    var r = PluralForm(k, args);
                    if (r == null)
                    {
                        newResult = result;
                        break;
                    }

                    // Every copy of the token is replaced at once. Matches come from the unchanged
                    // original, so later tokens are still found.
                    newResult = newResult.Replace(match.Value, r);
                }

                result = newResult;
            }

            return result;
        }

        /// <summary>
        /// The same arguments fill any placeholders that the plural forms brought in. A key with no
        /// resource makes String.Format throw ArgumentNullException.
        /// </summary>
        static public string Format(string key, params object[] args)
        {
            return String.Format(Prepare(key, args), args);
        }
    }

    // Pluralization wrapper type that formats '.resx'-based plural strings
    [Serializable()]
    [TypeConverterAttribute(typeof(PluralStringTypeConverter))]
    public class PluralString : OutlyingString
    {
        /// <summary>
        /// No resource lookup happens here. With two or more parts, the first is a Pluralize key
        /// and the rest are string arguments, which count as integers when they parse; "files;1"
        /// formats key files with "1". A single part stays as given.
        /// </summary>
        public override void initFromContent(string content)
        {
            _content = content;
            if (content != null)
            {
                List<string> pats = prepareParts();

                if (pats.Count > 1)
                {
                    _content = pats[0];
                    pats.RemoveAt(0);

                    _content = Pluralize.Format(_content, pats.ToArray());
                }
            }
        }

    }
}
