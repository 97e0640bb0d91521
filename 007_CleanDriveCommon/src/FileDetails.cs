/*
 * An immutable record of one file or directory entry, with a Size that can still be changed.
 */
using System;

namespace CleanDriveCommon
{
    public class FileDetails
    {
        public FileDetails(string dir, string name, long size,bool isDir)
        {
            // dir may be null. name must not be null, because ToLower is called on it. Both
            // lowercasings use the current culture.
            Parent = dir == null? null : dir.ToLower();
            Name = name;
            Size = size;
            NameLowCase = name.ToLower();
            isDirectory = isDir;
        }
        public string Name { get; private set; }
        public string NameLowCase { get; private set; }
        public long Size{ get; set; }
        public string Parent { get; private set; }
        public bool isDirectory { get; private set; }
    }
}
