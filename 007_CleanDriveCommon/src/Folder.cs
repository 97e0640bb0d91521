/*
 * Groups the file and directory entries of one folder. It keeps the list instances that were
 * passed in.
 */
using System.Collections.Generic;

namespace CleanDriveCommon
{
    public class Folder
    {
        public Folder(List<FileDetails> files, List<FileDetails> directories)
        {
            Files = files;
            Directories = directories;
        }
        public List<FileDetails> Files { get; set; }
        public List<FileDetails> Directories { get; set; }
    }
}
