/*
 * Works out the file paths for one recording session. It picks a final output file that doesn't
 * clash with any existing file. When audio is captured, it also creates a unique temp folder for
 * separate video and audio part files that are merged into the final file later. update must run
 * first: it sets the shared static paths and the audio part count that every other member reads.
 * Native code reads part paths through the getFileName callback, and cleanup removes files
 * according to how the recording ended.
 */
using RecordCommon.Properties;
using System;
using System.IO;
using System.Runtime.InteropServices;
using ToolboxCommon;

namespace RecordCommon
{
    internal class FilesHelper
    {
        /// <summary>
        /// Temp parts go under the per-user local application data folder, not beside the final
        /// file.
        /// </summary>
        private static readonly String RecordTempFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DradeLin", "Recording");
        internal const String DefaultResultExtension = ".mp4";

        /// <summary>
        /// Native code asks for a path by id, where 0 is the video part and n is audio part n-1;
        /// the result is the path length in characters.
        /// </summary>
        internal delegate int GetFileNameCallback(Int32 fileNameId, IntPtr buff, Int32 buffSize);

        internal static String ShortFileName { get; private set; }

        internal static String TempFileName { get; private set; }

        internal static String TempFolder { get; private set; }

        internal static String FinalFilePath { get; private set; }

        /// <summary>
        /// Number of audio part files: 0 with no audio, 2 for a mixed endpoint, otherwise 1. It
        /// stays at 1 until update runs.
        /// </summary>
        private static int _audioDevicesCount = 1;

        internal static void update(CapturEndPoint audioEndpoint)
        {
            ShortFileName = Utils.defaultFormatDateTime(Strings.recordFileName, DateTime.Now);

            if (audioEndpoint == null || audioEndpoint.DevType == AudioSourceType.NoAudio)
                _audioDevicesCount = 0;
            else
                _audioDevicesCount = audioEndpoint.isMixed ? 2 : 1;

            string finalFolder = RecordApplication.FolderPrefs.getFolderPath();

            FinalFilePath = Path.Combine(finalFolder, ShortFileName + DefaultResultExtension);

            // Appends " (1)", " (2)" and so on until the name is free; for example, if rec.mp4
            // exists the path becomes "rec (1).mp4".
            for (int attempt = 1; File.Exists(FinalFilePath); attempt++)
                FinalFilePath = Path.Combine(finalFolder, ShortFileName + String.Format(" ({0})", attempt) + DefaultResultExtension);

            if (HasAudio)
            {
                if (!Directory.Exists(RecordTempFolder))
                    Directory.CreateDirectory(RecordTempFolder);

                String tempFolder = Path.Combine(RecordTempFolder, ShortFileName);

                // The counter suffix goes only on the folder name, so part files inside it still
                // use ShortFileName as their base name.
                for (int attempt = 1; Directory.Exists(tempFolder); attempt++)
                    tempFolder = Path.Combine(RecordTempFolder, ShortFileName) + String.Format(" ({0})", attempt);

                Directory.CreateDirectory(tempFolder);
                TempFolder = tempFolder;
                TempFileName = Path.Combine(tempFolder, ShortFileName);
            }
            else
            {
                // Without audio, video is written straight to the final path, so there is no temp
                // folder and nothing to merge.
                TempFolder = Path.GetDirectoryName(FinalFilePath);
                TempFileName = FinalFilePath;
            }
        }

        internal static Boolean HasAudio => _audioDevicesCount > 0;
        /// <summary>
        /// A merge is needed exactly when audio exists, because audio and video are then recorded
        /// into separate files.
        /// </summary>
        internal static Boolean NeedMerge => HasAudio;

        internal static String getVideoPartFile()
        {
            // For example "<tempFolder>\<name>.video.mp4" when audio exists.
            if (HasAudio)
                return TempFileName + ".video" + ".mp4";
            else
                return FinalFilePath;
        }

        internal static String getAudioPartFile(int partIdx)
        {
            if (HasAudio)
                return TempFileName + String.Format(".audio{0}.mp4", partIdx);

            return null;
        }

        internal static String[] getAudioParts()
        {
            if (!HasAudio)
                return new String[0];

            String[] parts = new String[_audioDevicesCount];
            for (int i = 0; i < parts.Length; i++)
                parts[i] = getAudioPartFile(i);

            return parts;
        }

        private static int getFileNameImpl(Int32 fileNameId, IntPtr buff, Int32 buffSize)
        {
            // Maps id 0 to the video part and id k to audio part k-1.
            string fileName = (fileNameId == 0 ? getVideoPartFile() : getAudioPartFile(fileNameId - 1));

            char[] symbols = fileName.ToCharArray();
            // Copies only when the whole path fits, with buffSize counted in characters. The full
            // length is returned either way, which lets the caller size its buffer.
            if (buffSize >= symbols.Length)
                Marshal.Copy(symbols, 0, buff, symbols.Length);

            return symbols.Length;
        }

        /// <summary>
        /// The static field keeps the delegate reachable, so it is not garbage-collected while
        /// native code may still call it.
        /// </summary>
        internal static GetFileNameCallback getFileName = getFileNameImpl;

        /// <summary>
        /// Stopped keeps the final file and removes only the temp parts. Cancel and early failures
        /// remove both. MergeFailed deletes only the final file and leaves the parts. All other
        /// results leave every file in place.
        /// </summary>
        internal static void cleanup(RecordResult result = RecordResult.Stopped)
        {
            switch (result)
            {
                case RecordResult.Stopped:
                    {
                        cleanupTemporary();
                        break;
                    }
                case RecordResult.Cancelled:
                case RecordResult.Failed:
                case RecordResult.RecordInitFailed:
                case RecordResult.SelectionFailed:
                    {
                        safeDelete(FinalFilePath);
                        cleanupTemporary();
                        break;
                    }
                case RecordResult.MergeFailed:
                    {
                        safeDelete(FinalFilePath);
                        break;
                    }
                case RecordResult.RecordTerminated:
                case RecordResult.RecordSourceClosed:
                case RecordResult.AudioError:
                case RecordResult.StopFailed:
                    break;
                default:
                    break;
            }
        }

        private static void cleanupTemporary()
        {
            // With no audio, this loop does nothing, and the video part is the final file itself,
            // so it is never deleted here.
            foreach (string part in getAudioParts())
                safeDelete(part);

            if (HasAudio)
            {
                safeDelete(getVideoPartFile());

                // A non-recursive Directory.Delete succeeds only on an empty folder; any failure
                // is ignored.
                try { Directory.Delete(TempFolder); }
                catch { /*ignored*/}
            }
        }

        private static void safeDelete(String filename)
        {
            // File.Delete does not throw for a missing file; other failures, including a null
            // path, are swallowed here.
            try { File.Delete(filename); }
            catch { /*ignored*/ }
        }
    }
}
