using System;
using System.Collections.Generic;
using System.Linq;

namespace FindDuplicates {
	public class DuplicatesEntityBase {
		/// <summary>
		/// Unique index of this set.
		/// </summary>
		internal int Id { get; }

		/// <summary>
		/// File size of each file.
		/// </summary>
		public Int64 Size { get; }

		/// <summary>
		/// Duplicated files of this set.
		/// </summary>
		public IReadOnlyList<FileInfo> Files { get { return this._files; } }

		protected List<FileInfo> _files = new List<FileInfo>();

		public DuplicatesEntityBase(int id, Int64 size)
			{ this.Id = id; Size = size; }

		/// <summary>
		/// Creates a copy of other <see cref="DuplicatesEntityBase"/>.
		/// </summary>
		internal DuplicatesEntityBase(DuplicatesEntityBase other) {
			this.Id = other.Id;
			this.Size = other.Size;
			foreach (var f in other.Files) {
				var file = f.createCopy();
				// Goes through the virtual addFile, so a subclass override also runs while
				// copying.
				this.addFile(file);
			}
		}

		/// <summary>
		/// Creates a <see cref="FileInfo"/> for <paramref name="fileName"/> and stores it in this <see cref="DuplicatesEntityBase"/>.
		/// </summary>
		internal void addFile(string fileName) { this.addFile(new FileInfo(fileName)); }

		protected virtual void addFile(FileInfo file) {
			this._files.Add(file);
		}

		/// <summary>
		/// Removes only the first file whose name matches; returns false if none matches.
		/// </summary>
		internal virtual bool removeFile(string fileName) {
			var file = this._files.FirstOrDefault(f => f.Filename == fileName);
			if (file == null)
				return false;
			this._files.Remove(file);
			return true;
		}
	}
}
