/*
 * Drives the duplicate finder and remover in a scratch folder tree under the temp directory. Each
 * test writes small files and then either runs a Listener search, waiting on its Finished or
 * Terminated event, or builds a DuplicatesEntityBase by hand and passes it to Remover. The
 * constructor creates the a/deep and b folders that every write relies on. Dispose deletes the
 * whole tree, so each test instance starts with an empty tree of its own. The last test checks
 * that every described sort and selection choice has a resource text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using FindDuplicates;
using FindDuplicates.Properties;
using System.ComponentModel;
using System.Reflection;
using Xunit;

namespace Toolbox.Tests
{
    public class FindDuplicatesTests : IDisposable
    {
        /// <summary>
        /// A random folder name for each test-class instance, so repeated or parallel runs never
        /// share files.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public FindDuplicatesTests()
        {
            // Creating a/deep also creates a; write never creates folders, so any path it is given
            // must lie under these three.
            Directory.CreateDirectory(Path.Combine(_root, "a", "deep"));
            Directory.CreateDirectory(Path.Combine(_root, "b"));
        }

        // Events come on the worker thread, as they do when no dispatcher starts the search.
        private static void start(Listener listener, List<string> paths)
        {
            SynchronizationContext.SetSynchronizationContext(null);
            listener.startFind(paths);
        }

        /// <summary>
        /// The recursive delete removes every file a test wrote, including those in a/deep.
        /// </summary>
        public void Dispose() => Directory.Delete(_root, true);

        private string write(string name, string content)
        {
            // Names such as "a/deep/two.dat" keep their forward slashes; Path.Combine accepts them
            // as they are.
            string path = Path.Combine(_root, name);
            File.WriteAllText(path, content);
            return path;
        }

        private static List<DuplicatesEntityBase> find(Listener listener, params string[] paths)
        {
            // result stays null when the search ends through Terminated rather than Finished, and
            // callers then get null.
            List<DuplicatesEntityBase> result = null;
            var done = new ManualResetEventSlim();
            // Both handlers are attached before start, so an event raised at once on the worker
            // thread is not missed.
            listener.Finished += d => { result = d; done.Set(); };
            listener.Terminated += () => done.Set();
            start(listener, paths.ToList());
            // Waits up to ten seconds for either event; a timeout fails the test instead of
            // hanging it.
            Assert.True(done.Wait(10000));
            return result;
        }

        /// <summary>
        /// Bare file names, sorted, so a set compares equal whatever order the finder listed its
        /// files in.
        /// </summary>
        private static string[] names(DuplicatesEntityBase set) => set.Files.Select(f => Path.GetFileName(f.Filename)).OrderBy(x => x).ToArray();

        [Fact]
        public void SearchFindsSetsOfSameSizeAndContentInNestedFolders()
        {
            // The three "same content" files are 12 bytes each and form one set. The two "xyz"
            // files form a 3-byte set. other.txt has the same 12-byte size but different content.
            // The two empty files and the 20-byte single file form no set.
            write("a/one.txt", "same content");
            write("a/deep/two.dat", "same content");
            string three = write("b/three", "same content");
            write("b/other.txt", "diff content");
            write("a/x.txt", "xyz");
            write("b/y.txt", "xyz");
            write("a/empty1", "");
            write("b/empty2", "");
            write("a/single.txt", "only one of its size");

            var progress = new List<double>();
            using (var listener = new Listener())
            {
                listener.ProgressChanged += progress.Add;
                // A file given beside its folder is still one file.
                var sets = find(listener, Path.Combine(_root, "a"), Path.Combine(_root, "b"), three).OrderBy(s => s.Size).ToList();

                // After sorting by Size the 3-byte set comes first and the 12-byte set second.
                // three appears only once, although it was given both directly and through folder
                // b.
                Assert.Equal(2, sets.Count);
                Assert.Equal(3, sets[0].Size);
                Assert.Equal(new[] { "x.txt", "y.txt" }, names(sets[0]));
                Assert.Equal(12, sets[1].Size);
                Assert.Equal(new[] { "one.txt", "three", "two.dat" }, names(sets[1]));
                Assert.NotEqual(sets[0].Id, sets[1].Id);
            }
            // Progress was reported at least once, never went down, and ended at 1.0 to six
            // decimal places.
            Assert.NotEmpty(progress);
            Assert.Equal(progress.OrderBy(x => x), progress);
            Assert.Equal(1.0, progress.Last(), 6);
        }

        [Fact]
        public void StopEndsTheSearchWithTerminatedAndNoSets()
        {
            // Four equal 300000-byte files give the search enough work to be stopped partway.
            for (int i = 0; i < 4; i++)
                write($"a/f{i}", new string('q', 300000));
            bool finished = false, terminated = false;
            using (var listener = new Listener())
            {
                // The first progress report calls stop from inside the event handler.
                listener.ProgressChanged += p => listener.stop();
                listener.Finished += d => finished = true;
                listener.Terminated += () => terminated = true;
                start(listener, new List<string> { _root });
                // The asserts need Terminated to have been raised, and Finished not to have been,
                // by the time terminate and Dispose return.
                listener.terminate();
            }
            Assert.True(terminated);
            Assert.False(finished);
        }

        [Fact]
        public void RemoveRechecksChangedFilesAgainstAnUnchangedCopy()
        {
            string keep = write("a/keep.txt", "content");
            string same = write("a/same.txt", "content");
            string changed = write("b/changed.txt", "content");
            string gone = write("b/gone.txt", "content");
            var set = new DuplicatesEntityBase(1, 7);
            foreach (var f in new[] { keep, same, changed, gone })
                set.addFile(f);
            // keep was added first, so it is the only file left unselected.
            foreach (var f in set.Files.Skip(1))
                f.IsSelected = true;
            // After the scan: same.txt is touched but keeps its content, changed.txt gets other content.
            File.SetLastWriteTimeUtc(same, DateTime.UtcNow.AddHours(1));
            // "CONTENT" has the same 7-byte length as before, so only a content compare tells it
            // apart from the others.
            File.WriteAllText(changed, "CONTENT");
            File.SetLastWriteTimeUtc(changed, DateTime.UtcNow.AddHours(1));
            File.Delete(gone);

            // keep is unchanged since the scan and unselected, so it is the copy the other files
            // are checked against.
            Assert.Equal(keep, Remover.findPattern(set).Filename);
            var result = new Remover().removeFiles(set);

            // Only changed.txt is reported as changed; same.txt was touched but still matches
            // keep, so it is not.
            Assert.Equal(new[] { changed }, result.Changed.Select(f => f.Filename));
            Assert.Contains(gone, result.Removed.Select(f => f.Filename));
            // Confirmed as a copy, it goes to the Recycle Bin; where there is none (here) it fails.
            Assert.Contains(same, result.Removed.Concat(result.Error).Select(f => f.Filename));
            // The unselected pattern file is neither removed nor attempted.
            Assert.DoesNotContain(keep, result.Removed.Concat(result.Error).Select(f => f.Filename));
        }

        [Fact]
        public void FindPatternPrefersUnchangedThenExistingThenUnselected()
        {
            string a = write("a/1", "c");
            string b = write("a/2", "c");
            var set = new DuplicatesEntityBase(1, 1);
            set.addFile(a);
            set.addFile(b);
            set.Files[0].IsSelected = true;
            // Touching a leaves b as the only file unchanged since addFile, so b is picked.
            File.SetLastWriteTimeUtc(a, DateTime.UtcNow.AddHours(1));
            Assert.Equal(b, Remover.findPattern(set).Filename);
            // With both files touched, the asserted pick is a.
            File.SetLastWriteTimeUtc(b, DateTime.UtcNow.AddHours(1));
            Assert.Equal(a, Remover.findPattern(set).Filename);
            // With both files gone, b is picked, the one that is not selected.
            File.Delete(a);
            File.Delete(b);
            Assert.Equal(b, Remover.findPattern(set).Filename);
            // Once every file is selected, findPattern returns null.
            set.Files[1].IsSelected = true;
            Assert.Null(Remover.findPattern(set));
        }

        [Fact]
        public void RetryResultReplacesErrorsAndAddsRemovedFiles()
        {
            string a = write("a/1", "c"), b = write("a/2", "c");
            var set = new DuplicatesEntityBase(1, 1);
            set.addFile(a);
            set.addFile(b);
            // first records both files as failed; retry, a second pass over the same set, removed
            // only Files[1].
            var first = new RemoveResults(set);
            first.Error.AddRange(set.Files);
            var retry = new RemoveResults(set);
            retry.Removed.Add(set.Files[1]);
            retry.RemovedByTool.Add(set.Files[1]);
            // Afterwards first.Error is empty, Files[0] included although the retry never reported
            // it, so the retry's errors replace the first ones rather than trimming them.
            first.combine(retry);
            Assert.Empty(first.Error);
            Assert.Equal(new[] { set.Files[1] }, first.Removed);
            // A file moved to the Recycle Bin on the retry can be restored too.
            Assert.Equal(new[] { set.Files[1] }, first.RemovedByTool);
        }

        [Fact]
        public void EachSortAndSelectionChoiceHasItsTextUnderItsDescriptionKey()
        {
            // Fields without a DescriptionAttribute are skipped; any description present must name
            // an existing string in Strings.
            foreach (var type in new[] { typeof(SelectionCriteria), typeof(SortCharacteristics), typeof(SortDirections) })
                foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    var key = field.GetCustomAttribute<DescriptionAttribute>()?.Description;
                    if (key != null)
                        Assert.NotNull(Strings.ResourceManager.GetString(key));
                }
        }
    }
}
