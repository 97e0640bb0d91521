/*
 * Appends timestamped lines to one log file in the user's local application data folder; every
 * process that uses it is serialized through a named system mutex. Each write takes the mutex and,
 * once the file has reached 1 MiB, rolls it over into a gzip archive before appending the line.
 * PTLogFilesCopy takes the same mutex to copy the current log and its archive. Messages sent
 * through PTLogExt are written only when a registry flag, read once at type initialization, is
 * set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using ToolboxCommon;

namespace ToolboxCommon
{
    public static class Logging
    {
        static private string _logPath = null;
        /// <summary>
        /// Read once when the class is initialized, so a change in the registry takes effect only
        /// in a new process.
        /// </summary>
        public static readonly bool IsExtendedLoggingOn = getIsExtendedLoggingOn();
        /// <summary>
        /// 1 MiB, that is 1,048,576 bytes; a file of this size or larger is archived before the
        /// next line is written.
        /// </summary>
        const int LogMaxSize = 1 * 1024 * 1024;

        static void ArchiveLogIfNeeded(string logPath)
        {
            try
            {
                FileInfo fileInfo = new FileInfo(logPath);
                // FileInfo.Length throws when the file does not exist yet; the outer catch turns
                // that into no archiving, and AppendText later creates the file.
                if (fileInfo.Length < LogMaxSize)
                    return;

                // Renaming the log to a random name in the same folder frees the log path at once.
                // The caller's append then starts a fresh file while the renamed copy is
                // compressed on a thread-pool thread.
                string tmpPath = Path.Combine(Path.GetDirectoryName(logPath), Path.GetRandomFileName());
                File.Move(logPath, tmpPath);

                System.Threading.ThreadPool.QueueUserWorkItem((o) => {
                    // Only one archive is kept: any existing <log>.gz is deleted and replaced by
                    // the newly compressed file, and then the temporary copy is removed.
                    String targetPath = logPath + ".gz";
                    try
                    {
                        if (File.Exists(targetPath))
                        {   
                            // if old archived log exists remove it
                            File.Delete(targetPath);
                        }

                        // create archived file
                        using (FileStream zipTo = new FileStream(targetPath, FileMode.CreateNew))
                        {
                            using (FileStream fromFile = new FileStream(tmpPath, FileMode.Open))
                            using (System.IO.Compression.GZipStream compressStream = new System.IO.Compression.GZipStream(zipTo, System.IO.Compression.CompressionMode.Compress))
                                fromFile.CopyTo(compressStream);
                         }

                        File.Delete(tmpPath);
                    }
                    catch (Exception) { }
                });
            }
            catch (Exception) { }
        }

        public static String PTLogFile
        {
            get 
            {
                if (_logPath == null)
                {
                    // Computed on first use and cached; concurrent first calls compute the same
                    // path.
                    _logPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "elratix_toolbox.log");
                }

                return _logPath;
            }
        }

        static private void PTLogRaw(String message)
        {
            // The mutex name is system-wide, so writers in separate processes take turns on the
            // same file.
            using (System.Threading.Mutex mutex = new System.Threading.Mutex(false, "Elratix-Toolbox-Log-Mutex"))
            {
                while (true)
                {
                    try
                    {
                        // An abandoned mutex still grants ownership, so the loop exits without
                        // a second wait.
                        mutex.WaitOne();
                        break;
                    }
                    catch (System.Threading.AbandonedMutexException) { break; }
                }
                
                // Archiving runs while the mutex is held, so only one process at a time can rename
                // a full log.
                ArchiveLogIfNeeded(PTLogFile);

                string appName = Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName);

                // The arguments are ordered so that a line reads timestamp, [application:process
                // id], message, for example "MM-dd HH:mm:ss.fff [Tool:1234] text", with the
                // timestamp in that pattern.
                var str = String.Format("{0} [{1}:{3}] {2}", DateTime.Now.ToString("MM-dd HH:mm:ss.fff"),
                                                             appName,
                                                             message,
                                                             Process.GetCurrentProcess().Id);
                // A failed write is swallowed, and the mutex is still released below.
                try
                {
                    using (var sw = System.IO.File.AppendText(PTLogFile))
                        sw.WriteLine(str);
                }
                catch (Exception) {}

                mutex.ReleaseMutex();
            }
        }

        static public void PTLog(String message)
        {
            PTLogRaw(message);
        }

        /// <summary>
        /// The message is built with String.Format, so literal braces in format must be doubled.
        /// </summary>
        static public void PTLog(String format, params object[] args)
        {
            PTLog(String.Format(format, args));
        }

        static public void PTLogStackTrace()
        {
            // StackTrace(1) skips this method's own frame, so the trace starts at the caller; it
            // is written through its ToString via the {0} placeholder.
            PTLog( "+++ Stack trace: +++\r\n{0}", new StackTrace(1) );
        }

        static public void PTLogStackTraceExt()
        {
            PTLogExt( "+++ Stack trace: +++\r\n{0}", new StackTrace(1) );
        }

        static public string[] PTLogFilesCopy( string pathTo )
        {
            List<string> logsList = new List<string>();
            // This is the same named mutex as in PTLogRaw, so no writer in any process appends to
            // or renames the log while it is being copied.
            using ( System.Threading.Mutex mutex = new System.Threading.Mutex( false, "Elratix-Toolbox-Log-Mutex" ) )
            {
                while ( true )
                {
                    try
                    {
                        mutex.WaitOne();
                        break;
                    }
                    catch ( System.Threading.AbandonedMutexException )
                    {
                        break;
                    }
                }

                try
                {
                    // Returns only the names of files actually copied: none, the log, the .gz
                    // archive, or both. File.Copy does not overwrite, so a file of the same name
                    // already in pathTo makes it throw; the finally block still releases the
                    // mutex.
                    string logFile = PTLogFile;
                    if (System.IO.File.Exists(logFile))
                    {
                        string name = Path.GetFileName(logFile);
                        System.IO.File.Copy(logFile, Path.Combine(pathTo, name));
                        logsList.Add(name);
                    }

                    logFile += ".gz";
                    if (System.IO.File.Exists(logFile))
                    {
                        string name = Path.GetFileName(logFile);
                        System.IO.File.Copy(logFile, Path.Combine(pathTo, name));
                        logsList.Add(name);
                    }
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }

            return logsList.ToArray();
        }

        static bool getIsExtendedLoggingOn()
        {
            using (RegistryKey regProductKey = Registry.CurrentUser.OpenSubKey(CommonDefines.ToolsRegPath)) {
                if (regProductKey == null)
                    return false;
                // A missing value gives null, which Convert.ToBoolean turns into false. A DWORD
                // value counts as true when it is non-zero, and a string value must parse as a
                // boolean.
                return Convert.ToBoolean(regProductKey.GetValue("ExtendedLogging"));
            }
        }
        
        static public void PTLogExt(String message)
        {
            // The overload that takes a format string formats the message before reaching this
            // check, so that cost is paid even when the flag is off.
            if (IsExtendedLoggingOn)
                PTLogRaw(message);
        }

        static public void PTLogExt(String format, params object[] args)
        {
            PTLogExt(String.Format(format, args));
        }

        [System.Diagnostics.Conditional("DEBUG")]
        static public void PTLogDbg(String message)
        {
        }

        [System.Diagnostics.Conditional("DEBUG")]
        static public void PTLogDbg(String format, params object[] args)
        {
        }
        
        static public void LOG(String message)
        {
            PTLogRaw(message);
        }

        static public void LOGEXT(String message)
        {
            PTLogExt(message);
        }

        [System.Diagnostics.Conditional("DEBUG")]
        static public void LOGDBG(String message)
        {
        }
    }
}
