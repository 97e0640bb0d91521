using System.Collections.Generic;
using System.Windows.Controls;

namespace ConvertCommon
{
    /// <summary>
    /// Lookup from output file extension to format code; keys include the leading dot and match
    /// case-sensitively.
    /// </summary>
    static class OutputContainerExtension
    {
        /// <summary>
        /// Video containers use codes 0-5 and audio formats 1000 and up, so a code's range tells
        /// the two apart.
        /// </summary>
        public static IReadOnlyDictionary<string, int> ext = new Dictionary<string, int>() { { ".mp4", 0 }, { ".avi", 1 }, { ".mov", 2 }, { ".flv", 3 }, { ".wmv", 4 }, { ".mkv", 5 }, { ".aac", 1000 }, { ".ac3", 1001 }, { ".aiff", 1002 }, { ".flac", 1003 }, { ".m4a", 1004}, { ".mp3", 1006 }, { ".ogg", 1007 }, { ".wma", 1009 }, { ".wav", 1008 }, {".m4r", 1005} };
    }
}
