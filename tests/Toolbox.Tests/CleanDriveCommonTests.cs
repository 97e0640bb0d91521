/*
 * Runs a FoldersCleaner subclass over a small temporary tree to check its measuring pass and its
 * cleaning pass. TreeCleaner supplies the folder list, no delay and one file it refuses to remove.
 * makeTree writes the tree under a folder unique to each test instance, and Dispose deletes that
 * folder. The cleaning test runs calculateInternal before cleanInternal.
 */
using System;
using System.IO;
using System.Linq;
using CleanDriveCommon;
using Xunit;

namespace Toolbox.Tests
{
    public class CleanDriveCommonTests : IDisposable
    {
        class TreeCleaner : CleanerBase.FoldersCleaner
        {
            internal string[] Folders;
            internal string Refused;
            public override string[] getFoldersList() => Folders;
            /// <summary>
            /// A zero delay keeps both passes from waiting during the test.
            /// </summary>
            protected override TimeSpan generateDelay() => TimeSpan.Zero;
            public override bool canRemoveFile(string file) => file != Refused;
            public override CleanItemsType ItemType => CleanItemsType.UserTemp;
        }

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own root folder.
        /// </summary>
        readonly string _root = Path.Combine(Path.GetTempPath(), "CleanDriveTest_" + Guid.NewGuid().ToString("N"));

        string write(string relPath, int size)
        {
            var path = Path.Combine(_root, relPath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[size]);
            return path;
        }

        /// <summary>a.txt 10 B, a skipped vendor log 5 B, sub/b.bin 20 B, sub/deep/c.bin 30 B, empty sub2.</summary>
        TreeCleaner makeTree(out string top)
        {
            top = write("a.txt", 10);
            write("Parallels1.log.1", 5);
            write(Path.Combine("sub", "b.bin"), 20);
            write(Path.Combine("sub", "deep", "c.bin"), 30);
            Directory.CreateDirectory(Path.Combine(_root, "sub2"));
            // The first folder does not exist, which checks that a missing folder is skipped
            // rather than failing the pass.
            return new TreeCleaner { Folders = new[] { Path.Combine(_root, "missing"), _root } };
        }

        public void Dispose()
        {
            if (Directory.Exists(_root))
                Directory.Delete(_root, true);
        }

        [Fact]
        public void Calculation_MeasuresTreeSkippingLogsAndMissingFolders()
        {
            bool finished = false;
            var cleaner = makeTree(out _);
            cleaner.CalculationFinished += () => finished = true;
            cleaner.calculateInternal();

            Assert.True(finished);
            // 60 bytes is 10 + 20 + 30 across three files. The 5-byte log is neither measured nor
            // listed.
            Assert.Equal(60, cleaner.Size);
            Assert.Equal(3, cleaner.Files.Count);
            Assert.Equal(new[] { "sub", "sub2" }, cleaner.Directories.Select(d => Path.GetFileName(d.Name)).OrderBy(n => n));
            // The measured size is also recorded under the lower-cased root of the drive that
            // holds the tree.
            Assert.Equal(60d, cleaner.StoredDisks[Path.GetPathRoot(_root).ToLower()]);
            Assert.True(cleaner.ContainsFiles);
        }

        [Fact]
        public void Clean_DeletesAllowedFilesAndSubfolders()
        {
            bool finished = false;
            var cleaner = makeTree(out string top);
            cleaner.Refused = top;
            cleaner.calculateInternal();
            cleaner.CleanFinished += () => finished = true;
            cleaner.cleanInternal();

            Assert.True(finished);
            // 50 bytes is sub/b.bin plus sub/deep/c.bin. The refused a.txt keeps its 10 bytes as
            // the remaining size.
            Assert.Equal(50, cleaner.CleanedSize);
            Assert.Equal(10, cleaner.RemainedSize);
            Assert.True(File.Exists(top));
            Assert.True(File.Exists(Path.Combine(_root, "Parallels1.log.1")));
            // Both subfolders are removed, the empty sub2 as well, and the cleaner's own list of
            // folders is emptied too.
            Assert.Empty(Directory.GetDirectories(_root));
            Assert.Empty(cleaner.Directories);
        }
    }
}
