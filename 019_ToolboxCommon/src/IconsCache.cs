/*
 * Caches shell icons for files by lowercased extension, and keeps one icon that all directories
 * share, so only the first lookup per extension calls Utils.extractIcon. Extensions on the
 * exclusion list, by default .exe and .lnk, are loaded again on every request. A null icon is
 * never stored, so it is retried next time.
 */
using System.Collections.Generic;
using System.Windows.Media;
using System.IO;
using System.Linq;

namespace ToolboxCommon
{
    public class IconsCache
    {
        public bool UseLargeIcons { get; protected set; }

        private Dictionary<string, ImageSource> _icons = new Dictionary<string, ImageSource>();
        protected string[] _doNotCahceExts;

        public IconsCache(string doNotCacheExts = ".exe;.lnk", bool useLargeIcons = true)
        {
            // E.g. " .EXE; ;.Lnk" becomes ".exe" and ".lnk", and a null list gives no exclusions.
            List<string> exts = new List<string>((doNotCacheExts ?? "").ToLower().Split(';'));
            _doNotCahceExts = exts.Select(x => x.Trim()).Where(x => x != "").ToArray();
            UseLargeIcons = useLargeIcons;
        }
        
        public ImageSource this[string fileName]
        {
            get
            {
                var ext = Path.GetExtension(fileName).ToLower();
                var isDir = false;

                try
                {
                    // GetAttributes throws for a missing path; that path is then handled as a
                    // file.
                    isDir = File.GetAttributes(fileName).HasFlag(FileAttributes.Directory);
                }
                catch { }

				ImageSource iImage;

				if ( ! isDir )
				{ 
					if ( _icons.TryGetValue( ext, out iImage ) )
					{
						return iImage;
					}
				}
				else
				{
					if (_directoryIcon != null)
						return _directoryIcon;
				}

				iImage = loadIcon(fileName);

                if (isDir)
                {
                    // Only a non-null icon is kept, so a failed directory lookup is tried again on
                    // the next call.
                    if (iImage != null)
                        _directoryIcon = iImage;
                }
                else if (iImage != null && !_doNotCahceExts.Contains( ext ) )
                    _icons[ext] = iImage;

                return iImage;
            }
        }

        public void clear()
        {
            _icons.Clear();
        }
        
        /// <summary>
        /// Static, so it is shared by every instance and is not emptied by clear().
        /// </summary>
        static ImageSource _directoryIcon;
        ImageSource loadIcon(string fileName)
        {
            return Utils.extractIcon(fileName, UseLargeIcons);
        }
    }
}
