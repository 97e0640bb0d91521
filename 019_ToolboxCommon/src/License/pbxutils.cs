/*
 * Wraps native License.dll helpers that convert strings between UTF-8 and UTF-16, and parses the
 * library's date strings. The conversion wrappers use a two-call pattern: the first call passes a
 * null buffer so the library writes the needed length into the ref parameter, then a StringBuilder
 * with that capacity receives the converted text.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace ToolboxCommon.License
{
    public static class PbxUtils
    {
        /// <summary>
        /// Each export takes an input string, an output buffer that may be null, and the buffer
        /// length by reference.
        /// </summary>
        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int PbxUtils_Utf8ToWstr(
                [MarshalAs(UnmanagedType.LPStr)] string inBuff,
                [MarshalAs(UnmanagedType.LPWStr)] StringBuilder outStr,
                ref uint buffLength
            );

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int PbxUtils_WStrToUtf8(
                [MarshalAs(UnmanagedType.LPWStr)] string inBuff,
                [MarshalAs(UnmanagedType.LPStr)] StringBuilder outStr,
                ref uint buffLength
            );

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int PbxUtils_MakePrettyJson(
                [MarshalAs(UnmanagedType.LPStr)] string inBuff,
                [MarshalAs(UnmanagedType.LPStr)] StringBuilder outStr,
                ref uint buffLength
            );

        /// <summary>
        /// Converts UTF-8 encoded string to UTF-16 encoded string of wchar_t type
        /// </summary>
        public static string Utf8StrToString(string utf8Str)
        {
            // Null or empty input returns an empty string without calling the library.
            if (string.IsNullOrEmpty(utf8Str))
                return "";

            uint cntChars = 0;
            PbxUtils_Utf8ToWstr(utf8Str, null, ref cntChars);
            StringBuilder str = new StringBuilder((int)cntChars);
            PbxUtils_Utf8ToWstr(utf8Str, str, ref cntChars);
            return str.ToString();
        }

        /// <summary>
        /// Converts UTF-16 encoded string of wchar_t type to UTF-8 encoded string
        /// </summary>
        public static string StringToUtf8Str(string str)
        {
            // Same two-call pattern as Utf8StrToString, in the other direction.
            if (string.IsNullOrEmpty(str))
                return "";

            uint buffSize = 0;
            PbxUtils_WStrToUtf8(str, null, ref buffSize);
            StringBuilder utf8Str = new StringBuilder((int)buffSize);
            PbxUtils_WStrToUtf8(str, utf8Str, ref buffSize);
            return utf8Str.ToString();
        }

        /// <summary>
        /// Accepts only the exact form yyyy-MM-dd HH:mm:ss in the invariant culture, treats it as
        /// UTC and returns a DateTime of kind Utc; null, empty or any other form yields null.
        /// </summary>
        public static DateTime? parseDateFromJson(string jsonDateString)
        {
            DateTime utcDate;
            if (!String.IsNullOrEmpty(jsonDateString) && DateTime.TryParseExact(jsonDateString, "yyyy-MM-dd HH:mm:ss",
                System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out utcDate))
            {
                return utcDate;
            }
            else
                return null;
        }
    }
}
