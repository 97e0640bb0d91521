/*
 * Runs the 7-Zip command-line program as a child process to build zip archives, build
 * password-protected .pboxz archives, test passwords and extract archives, and turns its console
 * output into progress, warning and outcome events. Each public operation first needs
 * SetResultPath and throws without it; it then builds an argument string and hands it to
 * Execute7zWithArgs, which resets the per-run flags, starts the process and starts a task that
 * reads stdout as it arrives. That reader and CheckErrors set shared flags (wrong password, not an
 * archive, cannot access, waiting for a password) and collect warnings. When the process exits,
 * OnProcessFinished waits for the reader, parses any remaining output, removes partial results
 * after a failure, and raises the outcome events and Finished through the UI dispatcher. Static
 * helpers choose output folders and pick names that do not collide with existing ones.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

using ToolboxCommon;

namespace ArchiveCommon
{
    /// <summary>
    /// An instance holds the state of its latest 7-Zip run; starting another operation clears the
    /// flags and replaces the process and reader task.
    /// </summary>
    public class SevenZWrapper
    {
        #region properties
        public string TargetPath
        {
            // After a successful extraction this can differ from the value passed to
            // SetResultPath, because a lone extracted item may be moved up and ResultPath then
            // points to it.
            get { return ResultPath; }
        }

        public string TargetName
        {
            get { return Path.GetFileName(ResultPath); }
        }

        public string SourcePath
        {
            get { return SourceFullPath; }
        }

        public string SourceName
        {
            get { return Path.GetFileName(SourceFullPath); }
        }
        #endregion

        #region fields for archiving/extracting
        private string SevenZPath;
        /// <summary>
        /// Replaced by each Execute7zWithArgs call; IsRunning, Cancel, PassPassword and
        /// OnProcessFinished all act on the current one.
        /// </summary>
        private Process SevenZProcess;
        /// <summary>
        /// Set when a run starts and cleared at the end of OnProcessFinished, which waits on it
        /// before touching the rest of stdout.
        /// </summary>
        private Task OutputReadTask;
        public OperationType Type = OperationType.Unspecified;
        private string SourceFullPath;
        private string ResultPath;
        /// <summary>
        /// The last file name reported in a progress line, relative to the output folder;
        /// DeleteResultFiles removes it as the half-written file after an extraction stops.
        /// </summary>
        private string CurrentWorkFileName;
        /// <summary>
        /// From the first checked chunk that contains "error", that chunk and every chunk checked
        /// after it are appended here, and the whole text goes into FinishedEventArgs.ErrorText.
        /// </summary>
        private string ErrorLine = String.Empty;
        private bool CannotAccess = false;
        private bool IsCanceled = false;
        /// <summary>
        /// Set by OnProcessFinished; it ends the reader loop and tells a reader that starts late to
        /// parse the buffered output in one pass.
        /// </summary>
        private bool IsFinished = false;
        /// <summary>
        /// Set when the password prompt is seen and cleared by PassPassword; if it is still set
        /// when the process ends, Finished is not raised.
        /// </summary>
        private bool WaitPassword = false;
        private bool WasWrongPass = false;
        private bool NotAnArchive = false;
        public List<string> WarningMessages = new List<string>();
        #endregion

        #region fields for validating
        /// <summary>
        /// These outcome events are raised through the dispatcher from OnProcessFinished; exactly
        /// one of the four is chosen per finish, in the order wrong password, not an archive, no
        /// access, success.
        /// </summary>
        public event Action<SevenZWrapper> OnWrongPassword;
        public event Action<SevenZWrapper> OnCannotAccess;
        public event Action<SevenZWrapper> OnNotAnArchive;
        public event Action<SevenZWrapper, EventArgs> OnPasswordQuestion;
        public event Action<SevenZWrapper> OnSuccessfulCompletion;

        /// <summary>
        /// Invoked directly on the thread that parses the output, either the reader task or the
        /// finishing thread, not through the dispatcher.
        /// </summary>
        public event Action OnValidationCompleted;
        private bool ValidationCompleted = false;
        #endregion

        public class ProgressEventArgs : EventArgs
        {
            /// <summary>
            /// Percentage parsed from the progress line; currentFile stays null when the line
            /// carries no file name.
            /// </summary>
            public int progress;
            public string currentFile;

            public ProgressEventArgs(int progress)
            {
                this.progress = progress;
            }

            public ProgressEventArgs(int progress, string file)
            {
                this.progress = progress;
                this.currentFile = file;
            }
        }

        public event Action<ProgressEventArgs> ProgressChanged;

        /// <summary>
        /// GetFinishStatus chooses one of these values by a fixed priority, so a run with several
        /// flags set reports only the highest one.
        /// </summary>
        public enum FinishStatus
        {
            Ok,
            Canceled,
            WaitPassword,
            WrongPass,
            NotAnArchive,
            WithWarnings,
            NoAccess
        }

        public enum OperationType
        {
            Unspecified,
            Archiver,
            Unarchiver,
            Encrypt,
            Decrypt
        }

        public class FinishedEventArgs : EventArgs
        {
            public int ExitCode;
            public FinishStatus Status;
            public string ErrorText;

            public FinishedEventArgs(int code, string error, FinishStatus status)
            {
                ExitCode = code;
                ErrorText = error;
                Status = status;
            }

            /// <summary>
            /// Status is checked before the exit code, so a wrong password reports its own message
            /// even with a nonzero code. Otherwise a nonzero code gives "finished with errors" if
            /// targetPath exists and "failed" if not; for example ExitCode 2 with no output file
            /// gives the failed text. A cancelled run gives an empty string.
            /// </summary>
            public string getStatusText(string targetPath, StringsKeeper strings)
            {
                if (Status == FinishStatus.Canceled)
                    return "";
                else if (Status == FinishStatus.WrongPass)
                    return Properties.Strings.incorrectPassword;
                else if (Status == FinishStatus.NotAnArchive)
                    return Properties.Strings.notAnArchiveMsg;
                else if (ExitCode != 0)
                {
                    if (Exists(targetPath))
                        return strings.getByEnum(CommonStrings.finishedWithErrors);
                    else
                        return strings.getByEnum(CommonStrings.failed);
                }

                return strings.getByEnum(CommonStrings.completed);
            }
        }

        public event Action<FinishedEventArgs> Finished;

        /// <summary>
        /// pathTo7z is the executable started by every run of this instance.
        /// </summary>
        public SevenZWrapper(string pathTo7z)
        {
            SevenZPath = pathTo7z;
        }

        public void SetResultPath(string pathToResult)
        {
            ResultPath = pathToResult;
        }

        /// <summary>
        /// -bsp1 sends progress lines and -bse1 sends error messages to stdout, which is the only
        /// stream the reader parses; -sccutf-8 makes the console text UTF-8. With paths C:\a.txt
        /// and C:\b, result C:\x.zip and no password, the arguments become: a -tzip -bsp1 -bse1
        /// -sccutf-8, then "C:\x.zip" "C:\a.txt" "C:\b".
        /// </summary>
        public void Archive(string[] pathsToArchive, string password = null)
        {
            if (String.IsNullOrEmpty(ResultPath))
                throw new Exception("Not set Result path");

            string paths = "";
            Type = OperationType.Archiver;

            foreach (var path in pathsToArchive)
            {
                paths += String.Format("{0} ", QuoteArg(path));
            }

            string args = paths;
            // Placeholder {2} puts the password switch before the archive name; an empty or null
            // password leaves it out, so the archive is not encrypted.
            args = String.Format("a -tzip -bsp1 -bse1 -sccutf-8 {2} {0} {1}", 
                    QuoteArg(ResultPath), args, String.IsNullOrEmpty(password) ? "" : "-p" + QuoteArg(password));

            Execute7zWithArgs(args);
        }

        /// <summary>
        /// Same flow as Archive, but with no -t switch, so 7-Zip chooses the archive type itself;
        /// as in Archive, an empty password leaves out the -p switch.
        /// </summary>
        public void Encrypt(string[] pathsToEncrpyt, string password)
        {
            if (String.IsNullOrEmpty(ResultPath))
                throw new Exception("Not set Result path");

            string paths = "";
            Type = OperationType.Encrypt;

            foreach (var path in pathsToEncrpyt)
            {
                paths += String.Format("{0} ", QuoteArg(path));
            }

            string args = paths;
            // Compression level of 0, AES-256 Encryption and Encrypted headers
            args = String.Format("a -bsp1 -bse1 -sccutf-8 -mx0 -mhe {2} {0} {1}", 
                QuoteArg(ResultPath), args, String.IsNullOrEmpty(password) ? "" : "-p" + QuoteArg(password));

            Execute7zWithArgs(args);
        }

        /// <summary>
        /// The t command tests the archive without writing files, so a wrong password surfaces as a
        /// "Wrong password" line. The -p switch is always included here, even for an empty
        /// password, and entries under __MACOSX are skipped by -x!.
        /// </summary>
        public void ValidatePassword(string pboxzPath, string password)
        {
            if (String.IsNullOrEmpty(ResultPath))
                throw new Exception("Not set Result path");

            Type = OperationType.Decrypt;
            SourceFullPath = pboxzPath;

            string args = String.Format("t -bsp1 -bse1 -sccutf-8 -x!__MACOSX -p{0} {1}", QuoteArg(password), QuoteArg(pboxzPath));
            Execute7zWithArgs(args, true);
        }

        /// <summary>
        /// x extracts with full paths into the folder given by -o (attached with no space), and -y
        /// answers yes to 7-Zip's questions. Without a password, 7-Zip may ask for one on stdin;
        /// the reader raises OnPasswordQuestion and PassPassword sends the answer.
        /// </summary>
        public void Decrypt(string pboxzPath, string password, bool validateOnly = false)
        {
            if (String.IsNullOrEmpty(ResultPath))
                throw new Exception("Not set Result path");

            Type = OperationType.Decrypt;
            SourceFullPath = pboxzPath;

            string args = String.Format("x {0} -bsp1 -bse1 -sccutf-8 -x!__MACOSX -y {1} -o{2}", 
                QuoteArg(pboxzPath), String.IsNullOrEmpty(password) ? "" : "-p" + QuoteArg(password), QuoteArg(ResultPath));

            Execute7zWithArgs(args, validateOnly);
        }

        /// <summary>
        /// For example a"b becomes "ab", and null becomes a pair of empty quotes.
        /// </summary>
        private static string QuoteArg(string value)
        {
            // 7-Zip treats every double quote as a quoting toggle and drops it
            return "\"" + (value ?? String.Empty).Replace("\"", String.Empty) + "\"";
        }

        public bool IsRunning()
        {
            return SevenZProcess != null && !SevenZProcess.HasExited;
        }

        public void ResetPasswordState()
        {
            WasWrongPass = false;
        }

        /// <summary>
        /// IsCanceled is set only after Kill succeeds, so OnProcessFinished skips parsing the
        /// leftover output and GetFinishStatus reports Canceled. If Kill throws, the method returns
        /// without deleting anything; if no process is running, the partial results are still
        /// deleted.
        /// </summary>
        public void Cancel()
        {
            if (SevenZProcess != null && !SevenZProcess.HasExited)
            {
                try
                {
                    SevenZProcess.Kill();
                    SevenZProcess.WaitForExit(2000);
                    IsCanceled = true;
                }
                catch (Exception ex)
                {
                    Logging.PTLog("Failed to terminate  7z process. {0}", ex);
                    return;
                }
            }

            DeleteResultFiles();
        }

        /// <summary>
        /// For extraction, when the output folder holds more than one file at any depth, only the
        /// file in progress is removed; with one file or none, the whole folder goes. Say the
        /// folder holds a.txt and a partial b.txt, and the last progress line named b.txt: only
        /// b.txt is deleted. For archiving, the archive and its .tmp companion are removed.
        /// Failures are only logged.
        /// </summary>
        public void DeleteResultFiles()
        {
            try
            {
                if ((Type == OperationType.Unarchiver || Type == OperationType.Decrypt) && Directory.Exists(ResultPath))
                {
                    if (Directory.GetFiles(ResultPath, "*.*", SearchOption.AllDirectories).Length > 1)
                    {
                        if (!String.IsNullOrEmpty(CurrentWorkFileName))
                            File.Delete(Path.Combine(ResultPath, CurrentWorkFileName));
                    }
                    else
                        Directory.Delete(ResultPath, true);
                }
                else if ((Type == OperationType.Archiver || Type == OperationType.Encrypt))
                {
                    if (File.Exists(ResultPath))
                        File.Delete(ResultPath);
                    if (File.Exists(ResultPath + TMP_EXT))
                        File.Delete(ResultPath + TMP_EXT);
                }
            }
            catch (Exception ex)
            {
                Logging.PTLog("Failed to delete result archive. {0}", ex);
            }
        }

        /// <summary>
        /// Acts only once the process has exited and the target exists on disk, which rules out
        /// opening a half-written result.
        /// </summary>
        public void OpenResultPath()
        {
            if (SevenZProcess != null && SevenZProcess.HasExited && Exists(TargetPath))
                Utils.showFileInExplorer(TargetPath);
        }

        /// <summary>
        /// A folder passed as the archive finishes at once as not an archive, without starting
        /// 7-Zip; OnProcessFinished then runs on the caller's thread.
        /// </summary>
        public void Unarchive(string pathToArchive, string password = null) 
        {
            if (String.IsNullOrEmpty(ResultPath))
                throw new Exception("Not set Result path");
            Type = OperationType.Unarchiver;
            SourceFullPath = pathToArchive;

            if (Directory.Exists(pathToArchive))
            {
                NotAnArchive = true;
                // With no process run, -1 serves as the exit code, and it selects the failure
                // branch of the finish logging.
                OnProcessFinished(-1); //-1 is invalid exit code
                return;
            }

            string args = String.Format("x {0} -bsp1 -bse1 -sccutf-8 -x!__MACOSX -y {1} -o{2}", 
                QuoteArg(pathToArchive), String.IsNullOrEmpty(password) ? "" : "-p" + QuoteArg(password), QuoteArg(ResultPath));

            Execute7zWithArgs(args);
        }

        private void Execute7zWithArgs(string args, bool validateOnly=false)
        {
            // The password is masked before logging. In -p"secret" "C:\x.zip" the switch becomes
            // -p***; because -p must start the text or follow whitespace, a path such as
            // C:\my-photos is left unchanged.
            Logging.PTLogExt("Executed 7z with: " + Regex.Replace(args, @"(?<=^|\s)-p(""[^""]*""|\S*)", "-p***"));
            // These flags drive GetFinishStatus, so they are cleared here so that a new run does
            // not carry over the previous result.
            ErrorLine = "";
            IsCanceled = false;
            IsFinished = false;
            WaitPassword = false;
            WasWrongPass = false;
            NotAnArchive = false;
            CannotAccess = false;
            WarningMessages.Clear();

            SevenZProcess = new Process();
            SevenZProcess.StartInfo.FileName = SevenZPath;
            SevenZProcess.StartInfo.Arguments = args;
            SevenZProcess.StartInfo.CreateNoWindow = true;
            SevenZProcess.StartInfo.UseShellExecute = false;
            // Stdin is redirected so PassPassword can answer 7-Zip's password prompt.
            SevenZProcess.StartInfo.RedirectStandardInput = true;
            SevenZProcess.StartInfo.RedirectStandardOutput = true;
            SevenZProcess.StartInfo.RedirectStandardError = true;
            SevenZProcess.StartInfo.StandardOutputEncoding = Encoding.UTF8;

            SevenZProcess.EnableRaisingEvents = true;
            // Exited is handled on a thread-pool thread, not on the UI thread. That is why every
            // UI-facing event below is marshalled through Utils.execInDispatcher. HasExited and
            // WaitForExit raise Exited on the thread that calls them (the UI thread in IsRunning
            // and Cancel), and the handler waits for the reader, which may wait for the UI thread.
            SevenZProcess.Exited += new EventHandler((sender, e) =>{ Task.Run(() => OnProcessFinished(SevenZProcess.ExitCode)); });
            // The reader task is started only after Start, since StandardOutput is not available
            // before the process runs.
            SevenZProcess.Start();

            //start reading process output
            OutputReadTask = Task.Run(() => StreamOutput(validateOnly));
        }

        /// <summary>
        /// Chunks of output end at a line break, a backspace or a complete password prompt; each
        /// chunk goes to LookForProgressInOutput, which also runs CheckErrors on it. Any exception
        /// ends the task and is logged.
        /// </summary>
        private void StreamOutput(bool validateOnly)
        {
            try
            {
                // Stdout is read as UTF-8 to match -sccutf-8, one character at a time, so
                // that prompts with no line ending are seen as they arrive.
                StreamReader outputReader = SevenZProcess.StandardOutput;
                // If 7-Zip exited before this task started, its whole output is already buffered.
                // It is parsed in one pass instead of char by char. IsFinished tells so: reading
                // HasExited here would raise Exited on this task, and its handler waits for this
                // task.
                if (!IsCanceled && IsFinished)
                {
                    string output = outputReader.ReadToEnd();
                    CheckErrors(output);
                    return;
                }

                List<char> output_Line = new List<char>();
                while (!IsFinished)
                {
                    // When the stream cannot be read, the loop polls every 10 ms until it can or
                    // IsFinished is set.
                    if (outputReader.BaseStream.CanRead)
                    {
                        var read = outputReader.Read();
                        // -1 means 7-Zip closed its stdout; the task ends at once.
                        if (read == -1)
                            return;
                        char ch = (char)read;
                        output_Line.Add(ch);
                        
                        // The whole pending text is rebuilt on every character, so the prompt
                        // check sees it grow; the prompt matches as soon as its closing colon
                        // arrives.
                        var line = new string(output_Line.ToArray());
                        if (!String.IsNullOrEmpty(line))
                        {
                            // The password prompt ends without '\r', so it is handled as soon as
                            // its text is complete. With -bsp1, progress lines are redrawn with
                            // '\r', which is why '\r' closes a line here; so do '\n' and '\b',
                            // with which 7-Zip ends and redraws its lines outside Windows.
                            if(HandlePasswordQuestion(line) || ch == '\r' || ch == '\n' || ch == '\b')
                            {
                                if(LookForProgressInOutput(line, validateOnly) == false)
                                    IsFinished = true;

                                // Starting a fresh chunk after each match also keeps one prompt
                                // from being reported twice.
                                output_Line.Clear();
                            }
                        }
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                }

                // Capacity stays nonzero once any character was added, even after Clear. So the
                // trailing partial line is checked whenever any output was read, with the rest of
                // the output, part of which this reader may already hold in its buffer.
                if (IsFinished && output_Line.Capacity != 0)
                    CheckErrors(new string(output_Line.ToArray()) + outputReader.ReadToEnd());
            }
            catch(Exception ex)
            {
                Logging.PTLog($"Exception: {ex}");
            }
        }

        /// <summary>
        /// Every chunk goes through CheckErrors first, so flags and warnings are updated even when
        /// the chunk holds no progress.
        /// </summary>
        private bool LookForProgressInOutput(string outputLine, bool validateOnly)
        {
           CheckErrors(outputLine);

            // After a wrong password no more progress is reported for the run.
            if (WasWrongPass)
            {
                return true;
            }

            // Matches 7-Zip progress such as "45% 12 + docs\a.txt\r". Group 1 gives 45, and group 3
            // gives "docs\a.txt" as the current file, without the line's end.
            var regex = new Regex(@"(\d+)%([\s\d]*\s[+-=U]*\s([^\r\n\b]+))");
            // Only the first progress match in a chunk is reported, because each branch below
            // returns.
            foreach (Match match in regex.Matches(outputLine))
            {
                if (match.Groups.Count == 4)
                {
                    if (String.IsNullOrEmpty(match.Groups[3].Value))
                    {
                        Utils.execInDispatcher(() => { ProgressChanged?.Invoke(new ProgressEventArgs(int.Parse(match.Groups[1].Value))); });
                        return true;
                    }

                    // CurrentWorkFileName is assigned inside the dispatcher action, so it is
                    // updated on the UI thread together with the event.
                    Utils.execInDispatcher(() => 
                    {
                        // For "45% 12 + docs\a.txt", the event carries 45 and the name docs\a.txt.
                        CurrentWorkFileName = match.Groups[3].Value.TrimEnd('\r', '\n');
                        ProgressChanged?.Invoke(new ProgressEventArgs(int.Parse(match.Groups[1].Value), CurrentWorkFileName));
                    });
                    return true;
                }
            }

            return true;
        }

        /// <summary>
        /// The checks are ordered: "Wrong password" wins over anything else in the same chunk, and
        /// the archive phrases are tested before the broader "Cannot open". So "Cannot open the
        /// file as archive" sets NotAnArchive, not CannotAccess. All matches are case-sensitive,
        /// and warnings are parsed only when none of the three phrases occur.
        /// </summary>
        private void CheckErrors(string outputLine)
        {
            if (String.IsNullOrEmpty(outputLine))
                return;

            // Once ErrorLine is non-empty, every later chunk is appended whether or not it
            // mentions an error.
            if (IsErrorInOutput(outputLine) || !String.IsNullOrEmpty(ErrorLine))
               ErrorLine += outputLine;

            if (outputLine.Contains("Wrong password"))
            {
                WasWrongPass = true;
            }
            // Newer 7-Zip versions spell it "Cannot open the file as archive".
            else if (outputLine.Contains("Can not open the file as archive") || outputLine.Contains("Cannot open the file as archive"))
            {
                NotAnArchive = true;
            }
            else if (outputLine.Contains("Cannot open"))
            {
                CannotAccess = true;
            }
            else
            {
               RetrieveArchiveWarnings(outputLine);
               if (outputLine.Contains("Everything is Ok") && !ValidationCompleted)
               {
                   OnValidationCompleted?.Invoke();
               }
            }
        }

        /// <summary>
        /// Matching uses Contains on the growing text, and the caller clears that text after a
        /// match, so each prompt raises OnPasswordQuestion once.
        /// </summary>
        private bool HandlePasswordQuestion(string output)
        {
            if (output.Contains("Enter password (will not be echoed):"))
            {
                WaitPassword = true;
                Utils.execInDispatcher(() => { OnPasswordQuestion?.Invoke(this, null); });
                return true;
            }

            return false;
        }

        /// <summary>
        /// Ignored once the run is cancelled or the process has exited. WriteLine adds the newline
        /// 7-Zip waits for, and clearing WaitPassword lets Finished be raised when the run ends.
        /// </summary>
        public void PassPassword(string password)
        {
            if (IsCanceled || SevenZProcess == null || SevenZProcess.HasExited)
                return;

            WaitPassword = false;
            SevenZProcess.StandardInput.WriteLine(password);
        }

        /// <summary>
        /// Any case of "error" anywhere in the text counts, so "Errors: 1" matches, and so does a
        /// file name such as errors.log.
        /// </summary>
        private bool IsErrorInOutput(string outputLine)
        {
            if (Regex.IsMatch(outputLine, @"error", RegexOptions.IgnoreCase))
                return true;
            else
                return false;
        }

        /// <summary>
        /// The text is lower-cased first, so the constants below are lower-case and the paths in
        /// the stored messages come out lower-cased. Separator runs are removed and the text is
        /// split on CRLF. Below a "warnings for files" header, later lines are grouped into one
        /// message; elsewhere a reason line is paired with the path on the next line.
        /// </summary>
        private void RetrieveArchiveWarnings(string outputLine)
        {
            outputLine = outputLine.ToLower();
            if (Regex.IsMatch(outputLine, ZIPWARN, RegexOptions.IgnoreCase))
            {
                string[] str;
                str = outputLine.Split(new string[] { "----------------" }, StringSplitOptions.RemoveEmptyEntries);
                outputLine = "";
                outputLine = String.Concat(str);

                str = outputLine.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < str.Length; ++i)
                {
                    // The last line is never handled on its own, because each case needs a
                    // following line.
                    if (i + 1 == str.Length)
                        break;
                    
                    // Take the lines "warnings for files:", "c:\a.txt : access is denied." and
                    // "warnings: 1". The second line yields errAccessDenied with "c:\a.txt " (text
                    // before the last colon). The third line contains "warning" and stops the
                    // walk, giving one message.
                    if (str[i].Contains(ZIPWARN_FORFILES))
                    {
                        var currentList = str;
                        var factMsg = string.Empty;
                        for (int j = i; j<currentList.Length; ++j)
                        {
                            if (j + 1 == currentList.Length)
                                break;
                            if (currentList[j + 1].Contains(ZIPWARN_PROCESS_USED))
                            {
                                var last = currentList[j + 1].LastIndexOf(":");
                                var justpath = currentList[j+1].Substring(0, last);
                                factMsg += Properties.Strings.errFileInUse + "\r\n" + justpath + "\r\n\r\n";
                            }
                            else if (currentList[j + 1].Contains(ZIPWARN_ACCESS_DENIED))
                            {
                                var last = currentList[j + 1].LastIndexOf(":");
                                var justpath = currentList[j+1].Substring(0, last);
                                factMsg += Properties.Strings.errAccessDenied + "\r\n" + justpath + "\r\n\r\n";
                            }
                            // Moves the outer index past each line used here, so those lines are
                            // not parsed again as reason and path pairs.
                            i++;
                            if (currentList[j + 1].Contains(ZIPWARN))
                            {
                                break;
                            }
                        }
                        if (factMsg != string.Empty)
                        {
                            WarningMessages.Add(factMsg);
                        }
                    }
                    else if (SetAppropriateErrorMsg(str[i], str[i+1]))
                    {
                        i++;
                    }
                }
            }
        }

        private const string ZIPWARN_ACCESS_DENIED = "access is denied";
        private const string ZIPWARN_PROCESS_USED = "the process cannot access the file because it is being used by another process.";
        private const string ZIPWARN = "warning";
        private const string ZIPWARN_FORFILES = "warnings for files";

        /// <summary>
        /// Returns true when a pair was used, so the caller skips the path line; nextLine is stored
        /// as it is, with no colon trimming.
        /// </summary>
        private bool SetAppropriateErrorMsg(string line, string nextLine)
        {
            if (line.Contains(ZIPWARN_PROCESS_USED))
            {
                WarningMessages.Add(Properties.Strings.errFileInUse + "\r\n" + nextLine + "\r\n\r\n");
                return true;
            }
            else if (line.Contains(ZIPWARN_ACCESS_DENIED))
            {
                WarningMessages.Add(Properties.Strings.errAccessDenied + "\r\n" + nextLine + "\r\n\r\n");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Called on a thread-pool thread from the Exited handler, or on the caller's thread from
        /// Unarchive. IsFinished is set first so the reader loop stops; the rest of stdout is then
        /// parsed unless the run was cancelled. Partial results are deleted on a wrong password, a
        /// non-archive or an access failure.
        /// </summary>
        private void OnProcessFinished(int exitCode)
        {
            IsFinished = true;

            if (OutputReadTask != null)
            {
                OutputReadTask.Wait();

                var outputReader = SevenZProcess.StandardOutput;
                if (!IsCanceled)
                {
                    var output = outputReader.ReadToEnd();
                    CheckErrors(output);
                }
            }

            if (WasWrongPass || NotAnArchive || CannotAccess)
                DeleteResultFiles();

            Utils.execInDispatcher(new Action(() =>
            {
                if (WasWrongPass)
                    OnWrongPassword?.Invoke(this);
                else if (NotAnArchive)
                    OnNotAnArchive?.Invoke(this);
                else if (CannotAccess)
                    OnCannotAccess?.Invoke(this);
                else
                    OnSuccessfulCompletion?.Invoke(this);

                // If 7-Zip ended while its prompt was unanswered, an outcome event has been raised
                // but Finished has not.
                if (WaitPassword)
                    return;

                if (exitCode == 0)
                {
                    // Suppose D:\out\photos holds only a folder named photos. The outer folder is
                    // renamed to a GUID, so D:\out\photos is free again, and the inner folder
                    // moves there; ResultPath stays D:\out\photos, now without the extra level.
                    if (Type == OperationType.Unarchiver || Type == OperationType.Decrypt)
                        ResultPath = CheckIfOneItemInFolderAndMoveItUp(ResultPath);
                }

                var args = new FinishedEventArgs(exitCode, ErrorLine, GetFinishStatus());
                Finished?.Invoke(args);
            }));

            if (OutputReadTask != null)
                OutputReadTask.Wait();
            OutputReadTask = null;

            if (exitCode == 0)
                Logging.PTLogExt("Finished ok");
            else
                Logging.PTLog("Finished with error code: {0}. Error text: {1}", exitCode, ErrorLine);
        }

        /// <summary>
        /// Priority order: cancel, wrong password, not an archive, waiting for a password, no
        /// access, then warnings; Ok only when none apply. The exit code plays no part.
        /// </summary>
        public FinishStatus GetFinishStatus()
        {
            if (IsCanceled)
                return FinishStatus.Canceled;
            else if (WasWrongPass)
                return FinishStatus.WrongPass;
            else if (NotAnArchive)
                return FinishStatus.NotAnArchive;
            else if (WaitPassword)
                return FinishStatus.WaitPassword;
            else if (CannotAccess)
                return FinishStatus.NoAccess;
            else if (WarningMessages.Count > 0)
                return FinishStatus.WithWarnings;

            return FinishStatus.Ok;
        }

        /// <summary>
        /// Applies only when the folder has exactly one file or subfolder. It needs write access to
        /// the parent folder, and for a file also the ability to create files there. Errors are
        /// swallowed and the original path is returned.
        /// </summary>
        private string CheckIfOneItemInFolderAndMoveItUp(string path)
        {
            try
            {
                var folders = Directory.GetDirectories(path);
                var files = Directory.GetFiles(path);
                if (files != null && files.Length + folders.Length == 1)
                {    
                    var dirPath = Path.GetDirectoryName(path);
                    var pathTo = files.Length == 1 ? files[0] : folders[0];
                    var name = Path.GetFileName(pathTo);
                    var isDir = Directory.Exists(pathTo);

                    if (!Utils.hasWriteAccessToFolder(dirPath) || (!isDir && !Utils.canCreateFileInside(dirPath)))
                        return path;

                    //to avoid name conflict create temp folder then rename it to target name
                    string tmpPath = Path.Combine(dirPath, Guid.NewGuid().ToString());
                    Directory.Move(path, tmpPath);
                    pathTo = Path.Combine(tmpPath, name);
                    string movePath = CheckFileOrFolderExistAndIterateIfNeeded(Path.Combine(dirPath, name), isDir);

                    if (isDir)
                        Directory.Move(pathTo, movePath);
                    else
                        File.Move(pathTo, movePath);

                    // The temporary folder is empty after the move, so the non-recursive delete is
                    // enough.
                    Directory.Delete(tmpPath);

                    return movePath;
                }
            }
            catch (Exception)
            {
            }

            return path;
        }

        /// <summary>
        /// Null or empty input gives null. A single path gives its parent folder if writable,
        /// otherwise the Desktop. Several paths give the deepest folder shared by all their
        /// parents: C:\a\b\x.txt and C:\a\c\y.txt give C:\a, used only if it is writable and a file
        /// can be created there.
        /// </summary>
        public static string GetPathToResultArchive(string[] pathes)
        {
            if (pathes == null || pathes.Length == 0)
                return null;

            if (pathes.Length == 1)
            {
                var parentPath = Path.GetDirectoryName(pathes[0]);
                if (Utils.hasWriteAccessToFolder(parentPath))
                    return parentPath;
                else
                    return GetDefaultArchiveAndEncryptFolder();
            }
            else
            {
                string common = Path.GetDirectoryName(pathes[0]);
                foreach (string path in new ArraySegment<string>(pathes, 1, pathes.Length-1))
                    common = CommonPath(common, Path.GetDirectoryName(path));

                if (!String.IsNullOrEmpty(common) && Utils.hasWriteAccessToFolder(common) && Utils.canCreateFileInside(common))
                    return common;
            }

            return GetDefaultArchiveAndEncryptFolder();
        }

        public static string GenerateOutputPathForExtract(string archivePath)
        {
            return GenerateOutputPathForExtract(archivePath, Path.GetDirectoryName(archivePath));
        }

        /// <summary>
        /// No extension is added for decryption, so C:\docs\report.pboxz gives C:\docs\report. It
        /// gives C:\docs\report 1 if that name, or the same name plus .tmp, already exists.
        /// </summary>
        public static string GenerateOutputPathForDecrypt(string file, string outputPath = null)
        {
            string[] args = new string[] { file };
            return GenerateFullResultEncryptDecryptPath(args, (outputPath == null ? GetPathToResultArchive(args) : outputPath), false);
        }

        public static string GenerateOutputPathForEncrypt(string[] filesToEncrypt, string outputPath = null)
        {
            return GenerateFullResultEncryptDecryptPath(filesToEncrypt, (outputPath == null ? GetPathToResultArchive(filesToEncrypt) : outputPath), true);
        }

        /// <summary>
        /// One input takes its name without extension. Several take a name built from the
        /// multiFileEncryptPath string and the current time.
        /// </summary>
        public static string GenerateFullResultEncryptDecryptPath(string[] pathes, string target, bool toEncrypt)
        {
            string fullPath = target;
            if (pathes.Length == 1)
                fullPath = Path.Combine(fullPath, Path.GetFileNameWithoutExtension(pathes[0]));
            else
                fullPath = Path.Combine(fullPath, Utils.defaultFormatDateTime(Properties.Strings.multiFileEncryptPath, DateTime.Now));

            return AddExtCheckExistAndIterateIfNeeded(fullPath, toEncrypt ? SevenZWrapper.ENC_EXT : null);
        }

        public static string ENC_EXT = ".pboxz";
        public static string ZIP_EXT = ".zip";
        public static string TMP_EXT = ".tmp";
        /// <summary>
        /// Two backslashes, the start of a UNC network path; CommonPath uses it to restore that
        /// start.
        /// </summary>
        public static string NET_PREFIX = "\\\\";

        public static string TARGET_ARG_PREFIX = "--target";
        public static string SELECT_TARGET_ARG_PREFIX = "--select-target";

        /// <summary>
        /// C:\dl\pics.zip extracted into C:\dl gives the folder C:\dl\pics, or C:\dl\pics 1 if that
        /// exists.
        /// </summary>
        public static string GenerateOutputPathForExtract(string archivePath, string resultPath)
        {
            string pathTo = resultPath;
            string archiveName = Path.GetFileNameWithoutExtension(archivePath);

            //avoid rewriting existing folder
            string fullzipPath = CheckFileOrFolderExistAndIterateIfNeeded(Path.Combine(pathTo, archiveName), true);
            return fullzipPath;
        }

        public static string GenerateFullResultArchivePath(string[] paths)
        {
            return GenerateFullResultArchivePath(paths, GetPathToResultArchive(paths));
        }

        /// <summary>
        /// ["C:\a\x.txt"] with target C:\a gives C:\a\x.zip. Several inputs give C:\a\Archive.zip,
        /// or Archive 1.zip if Archive.zip or Archive.zip.tmp is taken.
        /// </summary>
        public static string GenerateFullResultArchivePath(string[] pathes, string target)
        {
            string fullPath = target;
            if (pathes.Length == 1)
                fullPath = Path.Combine(fullPath, Path.GetFileNameWithoutExtension(pathes[0]));
            else
                fullPath = Path.Combine(fullPath, "Archive");

            return AddExtCheckExistAndIterateIfNeeded(fullPath, SevenZWrapper.ZIP_EXT);
        }

        public static string GenerateFullResultArchivePath(string[] pathes, string target, string outputExt)
        {
            string fullPath = target;
            if (pathes.Length == 1)
                fullPath = Path.Combine(fullPath, Path.GetFileNameWithoutExtension(pathes[0]));
            else
                fullPath = Path.Combine(fullPath, "Archive");

            return AddExtCheckExistAndIterateIfNeeded(fullPath, outputExt);
        }


        /// <summary>
        /// For folders, all trailing dots are stripped, so C:\x\name.. becomes C:\x\name. An empty
        /// name becomes "_". Numbered names go into outputPath when it is given, otherwise next to
        /// path, with the counter before the extension: report.txt becomes report 1.txt. Names up
        /// to 99 are checked, and null is returned after that.
        /// </summary>
        public static string CheckFileOrFolderExistAndIterateIfNeeded(string path, bool isDir, string outputPath = null)
        {
            string pathTo = outputPath == null ? Path.GetDirectoryName(path) : outputPath;

            if (isDir && path.EndsWith("."))
            {
                path = Regex.Replace(path, @"\.+?$", "");
            }
            string targetName = isDir ? Path.GetFileName(path) : Path.GetFileNameWithoutExtension(path);

            if (targetName.Length == 0)
            {
                targetName = "_";
                path += targetName;
            }

            string fullzipPath = path;
            string ext = isDir ? "" : Path.GetExtension(path);
            int i = 1;
            while (SevenZWrapper.Exists(fullzipPath))
            {
                fullzipPath = String.Format("{0} {1}{2}", Path.Combine(pathTo, targetName), i++,
                    string.IsNullOrEmpty(ext) ? string.Empty : ext);

                if (i > 100)
                {
                    Logging.PTLog("Failed to generate path.");
                    return null;
                }
            }
            return fullzipPath;
        }
        /// <summary>
        /// Both the name and the name plus .tmp, the pair DeleteResultFiles removes, must be free;
        /// the counter goes before the extension, and null is returned after 99 numbered tries.
        /// </summary>
        private static string AddExtCheckExistAndIterateIfNeeded(string path, string outputExt)
        {
            string zipPath = path + outputExt;
            string fulltmpPath = zipPath + SevenZWrapper.TMP_EXT;
            int i = 1;
            while (SevenZWrapper.Exists(zipPath) || SevenZWrapper.Exists(fulltmpPath))
            {
                zipPath = String.Format("{0} {1}{2}", path, i++, outputExt);
                fulltmpPath = zipPath + SevenZWrapper.TMP_EXT;

                if (i > 100)
                {
                    Logging.PTLog("Failed to generate result archive name.");
                    return null;
                }
            }

            return zipPath;
        }

        public static bool Exists(string path)
        {
            return Directory.Exists(path) || File.Exists(path);
        }

        public static string GetDefaultArchiveAndEncryptFolder()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        }


        /// <summary>
        /// Keeps, in order, only the arguments that name an existing file or folder, so switches
        /// and missing paths drop out.
        /// </summary>
        public static string[] GetFilesFromArgs(IEnumerable<string> args)
        {
            List<string> filePathes = new List<string>();
            foreach (var arg in args)
            {
                if (SevenZWrapper.Exists(arg))
                {
                    filePathes.Add(arg);
                }
            }

            return filePathes.ToArray();
        }

        /// <summary>
        /// Compares segments case-insensitively from the start and keeps the equal ones. C:\a\b and
        /// c:\A\c give C:\a, and C:\x and D:\x give an empty string. A bare drive result gets its
        /// separator back: C:\a and C:\b give C:\. For \\srv\s\a and \\srv\s\b the leading empty
        /// segments add nothing, the result is srv\s, and the prefix makes it \\srv\s.
        /// </summary>
        private static string CommonPath(string left, string right)
        {
            bool isUncPath = false;
            if (left.StartsWith(NET_PREFIX) && right.StartsWith(NET_PREFIX))
                isUncPath = true;

            var leftParts = left.Split(Path.DirectorySeparatorChar);
            var rightParts = right.Split(Path.DirectorySeparatorChar);
            string resultPath = "";
            for (int i = 0; i < Math.Min(leftParts.Length, rightParts.Length); ++i)
            {
                if (!leftParts[i].Equals(rightParts[i], StringComparison.InvariantCultureIgnoreCase))
                    break;

                resultPath = string.IsNullOrEmpty(resultPath) ? leftParts[i] : resultPath + Path.DirectorySeparatorChar + leftParts[i];
            }

            if (resultPath.EndsWith(":"))
                resultPath += Path.DirectorySeparatorChar;

            return isUncPath ? NET_PREFIX + resultPath : resultPath;
        }
    }
}
