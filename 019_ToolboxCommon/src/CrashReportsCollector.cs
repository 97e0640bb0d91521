/*
 * Lists this version's crash report files and filters them by one of two stored cut-off times: the
 * time reports were last observed (Fresh) or last sent (NotSent). Both cut-offs are strings in the
 * yyyy-MM-dd-HHmmss-fff format and are held by a preferences object whose registry path is the
 * tools path. A caller reads a list, which also returns the time of the read as nextCutOff, and
 * later passes that time to FixObserveState or FixSentState so that the next read returns only
 * files created at or after it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Globalization;

namespace ToolboxCommon
{
    public class CrashReportsCollector
    {
        private enum ReportTypes
        {
            NotSent,
            Fresh
        };

        /// <summary>
        /// Overrides the registry path with the shared tools path, so every instance works on the
        /// same stored cut-off values.
        /// </summary>
        private class CrashReportsCollectorPrefs : ToolPreferences
        {
            internal CrashReportsCollectorPrefs()
                : base("")
            {
            }
            protected override string getRegKeyPath()
            {
                return CommonDefines.ToolsRegPath;
            }

            /// <summary>
            /// The empty default means no cut-off has been recorded, and then every matching file
            /// counts.
            /// </summary>
            public static readonly DependencyProperty CRCLastTimeSentProp =
               DependencyProperty.Register("CRCLastTimeSent",
                                           typeof(string), typeof(CrashReportsCollectorPrefs), new PropertyMetadata(""));

            public static readonly DependencyProperty CRCLastTimeObserveProp =
               DependencyProperty.Register("CRCLastTimeObserve",
                                           typeof(string), typeof(CrashReportsCollectorPrefs), new PropertyMetadata(""));

            public string CRCLastTimeSent
            {
                get { return GetValue(CRCLastTimeSentProp) as string; }
                set
                {
                    SetValue(CRCLastTimeSentProp, value);
                }
            }

            public string CRCLastTimeObserve
            {
                get { return GetValue(CRCLastTimeObserveProp) as string; }
                set
                {
                    SetValue(CRCLastTimeObserveProp, value);
                }
            }

        }

        public static int FreshReportsCount()
        {
            // nextCutOff is discarded; counting does not move any cut-off.
            DateTime nextCutOff;
            return FreshReports(out nextCutOff).Count;
        }

        public static List<String> FreshReports(out DateTime nextCutOff)
        {
            return CrashReports(out nextCutOff, ReportTypes.Fresh);
        }

        public static int ReportsNotSentCount()
        {
            DateTime nextCutOff;
            return ReportsNotSent(out nextCutOff).Count;
        }

        public static List<String> ReportsNotSent(out DateTime nextCutOff)
        {
            return CrashReports(out nextCutOff, ReportTypes.NotSent);
        }

        static List<String> CrashReports(out DateTime nextCutOff, ReportTypes type)
        {
            string crashReportDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), CrashReport.CrashReportDir);
            string[] crashReports;
            try
            {
                // Returns full paths of the files in the crash directory that match the version
                // mask, without searching subfolders.
                crashReports = Directory.GetFiles(crashReportDir, CrashReport._crashMask);
            }
            catch // no directory or no permissions
            {
                // A missing directory or any listing error yields an empty list.
                return new List<String>();    
            }
            finally
            {
                // The finally block assigns the out value on both the normal path and the early
                // return, as C# requires for an out parameter.
                nextCutOff = DateTime.Now;
            }

            CrashReportsCollectorPrefs SenderPrefs = new CrashReportsCollectorPrefs();
            string cutOff="";

            if (type == ReportTypes.Fresh)
            {
                cutOff = SenderPrefs.CRCLastTimeObserve;
            }
            else if (type == ReportTypes.NotSent)
            {
                cutOff = SenderPrefs.CRCLastTimeSent;
            }

            List<String> result;
            
            // With no cut-off recorded, every listed file is returned.
            if (string.IsNullOrEmpty(cutOff))
            {
                result = new List<string>(crashReports);
            }
            else
            {
                result = new List<string>();

                // A stored string in any other format makes ParseExact throw FormatException, and
                // this method does not catch it.
                DateTime dtCutOff = DateTime.ParseExact(cutOff, "yyyy-MM-dd-HHmmss-fff", CultureInfo.InvariantCulture);

                foreach (var report in crashReports)
                {
                    FileInfo fi = new FileInfo(report);

                    // Inclusive comparison: with cut-off 10:00:00.000, a file created at
                    // 10:00:00.000 is kept and one created at 09:59:59.999 is dropped.
                    if (fi.CreationTime.CompareTo(dtCutOff) >= 0)
                    {
                        result.Add(report);
                    }
                }
            }
            return result;
        }

        public static void FixSentState(DateTime cutOff)
        {
            FixState(cutOff, ReportTypes.NotSent);
        }

        public static void FixObserveState(DateTime cutOff)
        {
            FixState(cutOff, ReportTypes.Fresh);
        }

        static void FixState(DateTime cutOff, ReportTypes type)
        {
            CrashReportsCollectorPrefs SenderPrefs = new CrashReportsCollectorPrefs();
            if (type == ReportTypes.NotSent)
            {
                // Written in the same format that CrashReports parses with ParseExact, so the two
                // format strings must change together.
                SenderPrefs.CRCLastTimeSent = cutOff.ToString("yyyy-MM-dd-HHmmss-fff");
            }
            else if (type == ReportTypes.Fresh)
            {
                SenderPrefs.CRCLastTimeObserve = cutOff.ToString("yyyy-MM-dd-HHmmss-fff");
            }
        }
    }
}
