/*
 * Captures an exception's type, message and full text, the current process's main module name and
 * a millisecond timestamp at construction, then appends them as a tagged text record to a file in
 * a folder under the local application data folder. The file name joins source, assembly version,
 * timestamp and extension, so it matches the static mask that the watcher and collector use to
 * find reports of this version. Construct the report first and then call SaveToFile, because the
 * file name is fixed in the constructor.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.IO;

namespace ToolboxCommon
{
    public class CrashReport
    {
        #region Members

        internal static string _ver = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        internal static string _crashMask = string.Format("*.{0}.*.crash", _ver);
        internal static string CrashReportDir = CommonDefines.AppDataFolderName;
        internal static string CrashReportFileExtension = "crash";

        string _type;
        string _source;
        string _addInfo;
        string _msg;
        string _time;
        string _filename;

        public string FileName
        {
            get
            {
                return _filename;
            }
        }
        #endregion

        #region Constructor

        public CrashReport(ref Exception e)
        {
            _type = e.GetType().ToString();
            _source = Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName);
            _addInfo = e.Message;
            _msg = e.ToString();
            // The millisecond timestamp goes into the file name, so two reports from the same
            // process in the same millisecond share a name and the second is appended to the first
            // file.
            _time = DateTime.Now.ToString("yyyy-MM-dd-HHmmss-fff");

            Logging.PTLogExt("CrashReport stats: _ver = {0}; _mask = {1}", _ver, _crashMask);
            _filename = GenerateDumpFileName();
        }

        #endregion

        #region Save crash report

        public bool SaveToFile()
        {
            bool is_success = true;
            // Same directory formula as in CrashReportWatcher and CrashReportsCollector; all three
            // must agree or saved reports are not found.
            string crash_report_dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), CrashReportDir);
            string report_file_path = Path.Combine(crash_report_dir, _filename);

            Logging.PTLogExt("Save crash of {0} to {1}", _source, report_file_path);

            try
            {
                if (!Directory.Exists(crash_report_dir))
                {
                    Directory.CreateDirectory(crash_report_dir);
                }

                StreamWriter sw = File.AppendText(report_file_path);
                sw.Write("<CrashReportData>\n");
                sw.Write("<Source>{0}</Source>\n", _source);
                sw.Write("<Version>{0}</Version>\n", _ver);
                sw.Write("<Time>{0}</Time>\n", _time);
                sw.Write("<Type>{0}</Type>\n", _type);
                sw.Write("<AdditionalInformation>{0}</AdditionalInformation>\n", _addInfo);
                sw.Write("<Message>{0}</Message>\n", _msg);
                sw.Write("</CrashReportData>\n");

                sw.Close();
            }
            catch
            {
                // Any failure, in directory creation or in writing, is logged and turned into a
                // false result instead of being thrown.
                Logging.PTLog("Unable to save '{0}' crash data to file", _source);
                is_success = false;
            }

            return is_success;
        }


        #endregion

        #region Private methods

        String GenerateDumpFileName()
        {
            return string.Format("{0}.{1}.{2}.{3}", _source, _ver, _time, CrashReportFileExtension);
        }

        #endregion

    }
}
