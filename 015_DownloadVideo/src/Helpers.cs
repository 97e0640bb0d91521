using System;
using System.Collections.Generic;

namespace DownloadVideo
{

    internal static class Helpers
    {
        public static string getString(this IDictionary<string, object> _this, string name)
        {
            object obj;
            // A missing key or a value that is not a string both yield null.
            if (_this.TryGetValue(name, out obj))
            {
                return obj as string;
            }
            return null;
        }

        public static int getInt(this IDictionary<string, object> _this, string name)
        {
            object obj;
            if (_this.TryGetValue(name, out obj))
            {
                try
                {
                    // Values that cannot be converted, such as non-numeric text or numbers out of
                    // int range, fall through to 0, the same as a missing key.
                    return Convert.ToInt32(obj);
                }
                catch { }
            }
            return 0;
        }

        public static string quote(this string _this)
        {
            // Embedded double quotes are stripped rather than escaped, so the result is always one
            // quoted token.
            return "\"" + _this.Replace("\"", "") + "\"";
        }
    }
}
