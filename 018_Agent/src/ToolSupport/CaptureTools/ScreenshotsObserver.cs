using System;
using System.Collections.Generic;
using System.IO;
using ToolboxCommon;

namespace Agent.ToolSupport.CaptureTools
{
	/// <summary>
	/// Watches the folders where screenshots taken by other means land (the Desktop and
	/// Pictures\Screenshots; the capture tools' own folder is left out, their use ends the
	/// suggestion) and reports each new image file.
	/// </summary>
	internal class ScreenshotsObserver
	{
		private static readonly string[] IMAGE_MASKS = { "*.png", "*.jpg", "*.jpeg", "*.bmp" };
		private readonly List<FileSystemWatcher> _watchers = new List<FileSystemWatcher>();

		internal event Action<string> FileDetected;

		internal static IEnumerable<string> getFolders()
		{
			var folders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			folders.Add(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
			folders.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "Screenshots"));
			folders.RemoveWhere(x => string.IsNullOrEmpty(x) || !Directory.Exists(x));
			return folders;
		}

		internal void start()
		{
			foreach (string folder in getFolders())
			{
				foreach (string mask in IMAGE_MASKS)
				{
					var watcher = new FileSystemWatcher(folder, mask) { NotifyFilter = NotifyFilters.FileName };
					watcher.Created += (s, e) => Utils.execInDispatcher(() => FileDetected?.Invoke(e.FullPath));
					watcher.Renamed += (s, e) => Utils.execInDispatcher(() => FileDetected?.Invoke(e.FullPath));
					watcher.EnableRaisingEvents = true;
					_watchers.Add(watcher);
				}
			}
		}

		internal void stop()
		{
			foreach (var watcher in _watchers)
				watcher.Dispose();
			_watchers.Clear();
		}
	}
}
