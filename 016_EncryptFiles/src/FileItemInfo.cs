/*
 * Holds the name, type and size of one path, all read once in the constructor. A folder's size
 * sums only the files directly inside it, and it falls back to 0 if listing them throws.
 */
using System.IO;
using System.Linq;
using ToolboxCommon;

namespace EncryptFiles {
	public class FileItemInfo {
		public bool IsDirectory { get; }

		public string FullPath { get; }

		public string FileName { get; }
		public string FileSizeString { get; }

		public long FileSize { get; }

		public FileItemInfo(string filePath) {
			this.FullPath = filePath;
			this.FileName = Path.GetFileName(filePath);
			var attr = File.GetAttributes(FullPath);
			this.IsDirectory = attr.HasFlag(FileAttributes.Directory);
			if (IsDirectory) {
				var dir = new DirectoryInfo(FullPath);
				try {
					FileSize = dir.EnumerateFiles().Sum(f => f.Length);
				}
				catch {
					FileSize = 0;
				}
			}
			else {
				var info = new FileInfo(FullPath);
				FileSize = info.Length;
			}
			FileSizeString = SizeNomination.makeString(FileSize);
		}

		//just compare ignoring case, sufficient for now
		internal bool isSame(FileItemInfo other) {
			return FullPath.Equals(other.FullPath, System.StringComparison.CurrentCultureIgnoreCase);
		}

		/// <summary>
		/// This is a culture-sensitive comparison of names only, so two files with the same name in
		/// different folders compare as 0.
		/// </summary>
		internal int compareNameWith(FileItemInfo other) {
			return FileName.CompareTo(other.FileName);
		}

	}
}
