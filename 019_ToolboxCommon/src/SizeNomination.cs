/*
 * Formats byte counts as text in gigabytes, megabytes or kilobytes, using binary multiples of 1024
 * and localized unit names.
 */
using ToolboxCommon.Properties;

namespace ToolboxCommon {
    public static class SizeNomination {
        public static readonly long MB_NUMERIC = 1024 * 1024L;
        public static readonly long GB_NUMERIC = MB_NUMERIC * 1024;
        public const  long KB_NUMERIC = 1024;
        public static readonly double MB_DENOMINATOR = MB_NUMERIC;
        public static readonly double GB_DENOMINATOR = GB_NUMERIC;
        public const double KB_DENOMINATOR = 1024;

        public static string makeString( long size ) {
            return makeString( size, "{0:0.00} {1}", Strings.gigabytes, Strings.megabytes, Strings.kilobytes );
        }

        public static string makeString( long size, string fmt, string gigabytes, string megabytes, string kilobytes ) {
            // The comparisons are strict, so exactly 1 GB falls to the megabyte branch: 1073741824
            // gives 1024.00 megabytes, while 1610612736 gives 1.50 gigabytes. Anything up to 1 MB,
            // including 0 and negative sizes, is shown in kilobytes.
            if( size > GB_NUMERIC ) {
                return string.Format( fmt, size / GB_DENOMINATOR, gigabytes );
            }
            if( size > MB_NUMERIC ) {
                return string.Format( fmt, size / MB_DENOMINATOR, megabytes );
            }

            return string.Format( fmt, size / KB_DENOMINATOR, kilobytes );
        }
    }
}
