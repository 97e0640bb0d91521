/*
 * Small file-system helpers for Windows paths. getShortName runs a path through getLongName to add
 * the extended-length prefix, asks GetShortPathNameW for the short form and strips the prefix
 * again. The other helpers delete without throwing, create a uniquely named temp directory and
 * pick a file name that does not yet exist.
 */
using Microsoft.Win32;
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace ToolboxCommon
{
    public class FileUtils
    {
        /// <summary>
        /// SetLastError lets the failure branch of getShortName read the Win32 error code with
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "GetShortPathNameW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetShortPathName([MarshalAs(UnmanagedType.LPWStr)] string longPath, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder outShortPath, int length);

        public static string getLongName(string fileName)
        {

            // Paths already prefixed, or starting with two slashes as network paths do, pass
            // unchanged; otherwise C:\data\a.txt becomes \\?\C:\data\a.txt.
            if (fileName.StartsWith(@"\\?\") || fileName.StartsWith("//") || fileName.StartsWith(@"\\"))
            {
                return fileName;
            }

            return @"\\?\" + fileName;
        }

        public static string getShortName(string fileName)
        {

            string longShortName = getLongName(fileName);

            StringBuilder shortSb = new StringBuilder(longShortName.Length + 1);

            int ret = (int)GetShortPathName(longShortName, shortSb, shortSb.Capacity);
            // A return of 0 means the call failed; any positive value is taken as success.
            if (ret > 0)
            {
                string shortName = shortSb.ToString();
                // The prefix added by getLongName is removed so callers get an ordinary path back.
                if (shortName.StartsWith(@"\\?\"))
                {
                    shortName = shortName.Substring(4);
                }
                return shortName;
            }

            // On failure the error code is logged and the original input is returned as given.
            Logging.PTLogExt("Failed to get short filename: {0}, for file \"{1}\"",
                            Marshal.GetLastWin32Error(), fileName);

            return fileName;
        }

        /// <summary>
        /// Deletes a file or directory and reports the outcome instead of throwing: an empty name
        /// or any exception gives false. A non-empty directory is removed only when
        /// removeFilesInDir is true; otherwise Directory.Delete throws and false is returned.
        /// </summary>
        public static bool safeDelete(string filename, bool itemIsDirectory = false, Boolean removeFilesInDir = false)
        {
            try
            {
                if (String.IsNullOrEmpty(filename))
                {
                    return false;
                }

                if (itemIsDirectory)
                {
                    Directory.Delete(filename, removeFilesInDir);
                }
                else
                {
                    File.Delete(filename);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

		public static String getTempDir()
		{
			String queueLogDir = Path.GetTempPath();
			String uniqueTempDir;
			// The loop ends once a fresh GUID-named directory exists under the temp path, or a failed
			// creation other than a name collision is thrown.
			while (true)
			{
				uniqueTempDir = Path.Combine(queueLogDir,
					Guid.NewGuid().ToString());

				if (Directory.Exists(uniqueTempDir))
				{
					continue;
				}
				else if (File.Exists(uniqueTempDir))
				{
					continue;
				}

				try
				{
					Directory.CreateDirectory(uniqueTempDir);
				}
				catch
				{
					// Only a name collision is retried; any other failure is passed to the caller.
					if (!FileOrDirectoryExists(uniqueTempDir))
					{
						throw;
					}
				}

				// Existence is checked instead of relying on CreateDirectory, whose collision
				// exceptions are swallowed above.
				if (Directory.Exists(uniqueTempDir))
				{
					break;
				}
			}

			return uniqueTempDir;
		}

        public static bool FileOrDirectoryExists(String name)
        {
            return (Directory.Exists(name) || File.Exists(name));
        }

		public static string createNonDuplicatedFilename(string path, string fileName)
		{
			int i = 0;
			string newFileName = string.Empty;

			do
			{
				string extension = Path.GetExtension(fileName);
				// For report.txt the candidates are report.txt, report(1).txt, report(2).txt and
				// so on; only File.Exists is checked, so a directory of the same name does not
				// count as taken.
				newFileName = Path.Combine(path, (Path.GetFileNameWithoutExtension(fileName) + (i > 0 ? "(" + i + ")" : string.Empty) + extension));

				i++;
			}
			while (File.Exists(newFileName));

			return newFileName;
		}
    }
}
