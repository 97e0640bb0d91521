/*
 * Tests SevenZWrapper against a real 7-Zip program: archiving, extracting, encrypting and
 * decrypting with passwords, checking passwords, cancelling, and choosing result paths. Further
 * tests cover the archive status texts, the round trip of the finished-jobs history, and
 * EncryptFiles' listed items. xUnit creates a new instance for each test, so each test gets its
 * own temporary folder, which Dispose deletes. Wrapper operations finish asynchronously, so run
 * attaches a Finished handler before starting an operation and waits on it.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using ArchiveCommon;
using Xunit;
using Status = ArchiveCommon.SevenZWrapper.FinishStatus;

namespace Toolbox.Tests
{
    /// <summary>
    /// SevenZWrapper runs Debian's 7-Zip (package 7zip, "7zz"; or p7zip's "7z"), the program that
    /// 7z.exe is on Windows.
    /// </summary>
    public class ArchiveTests : IDisposable
    {
        /// <summary>
        /// The Debian 7zz binary is preferred over p7zip's 7z. If neither file exists, the bare
        /// name "7zz" is used.
        /// </summary>
        private static readonly string SevenZ = new[] { "/usr/bin/7zz", "/usr/bin/7z" }.FirstOrDefault(File.Exists) ?? "7zz";

        /// <summary>
        /// Each instance creates a uniquely named folder under the temp path, so parallel or
        /// repeated tests never see each other's files.
        /// </summary>
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        private string file(string name, string text)
        {
            string path = Path.Combine(_dir, name);
            // This creates parent folders for nested names, such as "sub" for "sub/b.txt".
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        private static SevenZWrapper wrapper(string resultPath)
        {
            var w = new SevenZWrapper(SevenZ);
            // The result path is set before any operation starts, because that path is where the
            // operation writes its output.
            w.SetResultPath(resultPath);
            return w;
        }

        /// <summary>
        /// Starts one operation and waits for its Finished event.
        /// </summary>
        private static SevenZWrapper.FinishedEventArgs run(SevenZWrapper w, Action<SevenZWrapper> start)
        {
            // TrySetResult ignores a second Finished event instead of throwing.
            var done = new TaskCompletionSource<SevenZWrapper.FinishedEventArgs>();
            // The handler is attached before start so that an operation which finishes at once is
            // not missed.
            w.Finished += a => done.TrySetResult(a);
            start(w);
            // The wait gives up after 60 seconds, so a hung 7-Zip process fails the test instead
            // of blocking it.
            Assert.True(done.Task.Wait(60000), "7-Zip did not finish");
            return done.Task.Result;
        }

        [Fact]
        public void ArchivesTwoFilesIntoAZipInTheTargetFolder()
        {
            var paths = new[] { file("a.txt", "first"), file("sub/b.txt", "second") };
            // With two inputs the archive gets the generic name "Archive.zip" in the given folder.
            string result = SevenZWrapper.GenerateFullResultArchivePath(paths, _dir);
            Assert.Equal(Path.Combine(_dir, "Archive.zip"), result);

            var args = run(wrapper(result), w => w.Archive(paths));

            Assert.Equal(0, args.ExitCode);
            Assert.Equal(Status.Ok, args.Status);
            using (var zip = ZipFile.OpenRead(result))
            {
                // Entries are stored flat: "sub/b.txt" goes in as "b.txt", so the folder part of
                // the input path is not kept.
                Assert.Equal(new[] { "a.txt", "b.txt" }, zip.Entries.Select(x => x.FullName).OrderBy(x => x));
                using (var reader = new StreamReader(zip.GetEntry("b.txt").Open()))
                    Assert.Equal("second", reader.ReadToEnd());
            }
        }

        [Fact]
        public void ArchiveWithPasswordExtractsOnlyWithThePassword()
        {
            var paths = new[] { file("secret.txt", "hidden text") };
            // One file: the archive takes its name, beside it.
            string result = SevenZWrapper.GenerateFullResultArchivePath(paths);
            // When no folder is given, the archive is placed beside its single input.
            Assert.Equal(Path.Combine(_dir, "secret.zip"), result);
            Assert.Equal(0, run(wrapper(result), w => w.Archive(paths, "pw")).ExitCode);

            string outDir = SevenZWrapper.GenerateOutputPathForExtract(result);
            var wrong = wrapper(outDir);
            var wrongArgs = run(wrong, w => w.Unarchive(result, "other"));
            Assert.Equal(Status.WrongPass, wrongArgs.Status);
            // A failed extract leaves no output folder behind.
            Assert.False(SevenZWrapper.Exists(outDir));

            var right = wrapper(outDir);
            Assert.Equal(Status.Ok, run(right, w => w.Unarchive(result, "pw")).Status);
            // The single extracted file moves up beside the archive under a free name.
            Assert.Equal(Path.Combine(_dir, "secret 1.txt"), right.TargetPath);
            Assert.Equal("hidden text", File.ReadAllText(right.TargetPath));
            // The temporary extract folder is removed once its one file has been moved out.
            Assert.False(Directory.Exists(outDir));
        }

        [Fact]
        public void EncryptThenDecryptGivesBackTheSameBytes()
        {
            var bytes = new byte[100000];
            // The fixed seed gives the same 100000 bytes on every run, so a failure can be
            // reproduced.
            new Random(5).NextBytes(bytes);
            string binary = Path.Combine(_dir, "data.bin");
            File.WriteAllBytes(binary, bytes);
            var paths = new[] { binary, file("notes.txt", "notes") };
            string outDir = Directory.CreateDirectory(Path.Combine(_dir, "out")).FullName;

            string container = SevenZWrapper.GenerateOutputPathForEncrypt(paths, outDir);
            Assert.Equal(SevenZWrapper.ENC_EXT, Path.GetExtension(container));
            Assert.Equal(Status.Ok, run(wrapper(container), w => w.Encrypt(paths, "s3cret")).Status);
            // Encrypted headers: not even the names can be read from the container.
            Assert.DoesNotContain("notes.txt", File.ReadAllText(container));

            var validator = wrapper(SevenZWrapper.GenerateOutputPathForDecrypt(container));
            bool validated = false;
            // OnValidationCompleted is raised only when the password opens the container.
            validator.OnValidationCompleted += () => validated = true;
            run(validator, w => w.ValidatePassword(container, "s3cret"));
            Assert.True(validated);

            string target = SevenZWrapper.GenerateOutputPathForDecrypt(container, outDir);
            // Decrypting next to the container targets the container's path without its extension.
            Assert.Equal(Path.ChangeExtension(container, null), target);
            var decryptor = wrapper(target);
            Assert.Equal(Status.Ok, run(decryptor, w => w.Decrypt(container, "s3cret")).Status);
            // With more than one file, TargetPath is the folder the files were written into.
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(decryptor.TargetPath, "data.bin")));
            Assert.Equal("notes", File.ReadAllText(Path.Combine(decryptor.TargetPath, "notes.txt")));
        }

        [Fact]
        public void WrongPasswordIsToldAndWritesNothing()
        {
            var paths = new[] { file("doc.txt", "text") };
            string container = SevenZWrapper.GenerateOutputPathForEncrypt(paths);
            Assert.Equal(Path.Combine(_dir, "doc.pboxz"), container);
            run(wrapper(container), w => w.Encrypt(paths, "right"));

            string target = SevenZWrapper.GenerateOutputPathForDecrypt(container);
            var validator = wrapper(target);
            int wrongPasswordEvents = 0;
            bool validated = false;
            validator.OnWrongPassword += w => wrongPasswordEvents++;
            validator.OnValidationCompleted += () => validated = true;
            var args = run(validator, w => w.ValidatePassword(container, "wrong"));

            Assert.Equal(Status.WrongPass, args.Status);
            // The wrong-password event may be raised more than once for a single check, so only
            // "at least one" is asserted.
            Assert.True(wrongPasswordEvents > 0);
            Assert.False(validated);
            // With a null keeper, the status text comes from ArchiveCommon's own strings.
            Assert.Equal(ArchiveCommon.Properties.Strings.incorrectPassword, args.getStatusText(target, null));
            Assert.False(SevenZWrapper.Exists(target));
        }

        [Fact]
        public void AFileOrFolderThatIsNoArchiveIsToldSo()
        {
            string text = file("plain.txt", "no archive here");
            string target = SevenZWrapper.GenerateOutputPathForDecrypt(text);
            var decryptor = wrapper(target);
            bool told = false;
            decryptor.OnNotAnArchive += w => told = true;
            var args = run(decryptor, w => w.Decrypt(text, "pw"));
            Assert.Equal(Status.NotAnArchive, args.Status);
            Assert.True(told);
            Assert.Equal(ArchiveCommon.Properties.Strings.notAnArchiveMsg, args.getStatusText(target, null));
            Assert.False(SevenZWrapper.Exists(target));

            // The password check (EncryptFiles' decrypt panel) is told so too, and never validates.
            var validator = wrapper(target);
            bool validatorTold = false, validated = false;
            validator.OnNotAnArchive += w => validatorTold = true;
            validator.OnValidationCompleted += () => validated = true;
            Assert.Equal(Status.NotAnArchive, run(validator, w => w.ValidatePassword(text, "pw")).Status);
            Assert.True(validatorTold);
            Assert.False(validated);

            // A folder is not handed to 7-Zip at all.
            var folderArgs = run(wrapper(Path.Combine(_dir, "x")), w => w.Unarchive(_dir));
            // Exit code -1 means no 7-Zip process was run for the folder.
            Assert.Equal(-1, folderArgs.ExitCode);
            Assert.Equal(Status.NotAnArchive, folderArgs.Status);
        }

        [Fact]
        public void CancelWhileWaitingForAPasswordStopsTheJob()
        {
            var paths = new[] { file("doc.txt", "text") };
            string container = SevenZWrapper.GenerateOutputPathForEncrypt(paths);
            run(wrapper(container), w => w.Encrypt(paths, "pw"));

            string target = SevenZWrapper.GenerateOutputPathForDecrypt(container);
            var decryptor = wrapper(target);
            var asked = new TaskCompletionSource<bool>();
            bool finished = false;
            decryptor.OnPasswordQuestion += (w, e) => asked.TrySetResult(true);
            decryptor.Finished += a => finished = true;
            // A null password makes 7-Zip ask for one, which the wrapper reports through
            // OnPasswordQuestion.
            decryptor.Decrypt(container, null);
            Assert.True(asked.Task.Wait(60000));
            Assert.True(decryptor.IsRunning());

            decryptor.Cancel();

            // Cancel takes effect by the time it returns: the job has stopped, the status is
            // Canceled, Finished is never raised, and no target is left.
            Assert.False(decryptor.IsRunning());
            Assert.Equal(Status.Canceled, decryptor.GetFinishStatus());
            Assert.False(finished);
            Assert.False(SevenZWrapper.Exists(target));
        }

        [Fact]
        public void APasswordGivenAtThePromptFinishesTheJob()
        {
            var paths = new[] { file("doc.txt", "text") };
            string container = SevenZWrapper.GenerateOutputPathForEncrypt(paths);
            run(wrapper(container), w => w.Encrypt(paths, "pw"));

            var decryptor = wrapper(SevenZWrapper.GenerateOutputPathForDecrypt(container));
            // Answering the prompt with PassPassword lets the waiting job go on.
            decryptor.OnPasswordQuestion += (w, e) => w.PassPassword("pw");
            Assert.Equal(Status.Ok, run(decryptor, w => w.Decrypt(container, null)).Status);
            // A single decrypted file makes TargetPath the file itself, not a folder.
            Assert.Equal("text", File.ReadAllText(decryptor.TargetPath));
        }

        [Fact]
        public void CancelOfAMultiFileDecryptDeletesTheFileBeingWritten()
        {
            var paths = new[] { file("a.txt", "first"), file("b.txt", "second"), file("big.bin", "") };
            using (var big = File.OpenWrite(paths[2]))
                big.SetLength(1L << 30);
            string container = SevenZWrapper.GenerateOutputPathForEncrypt(paths);
            run(wrapper(container), w => w.Encrypt(paths, "pw"));

            string target = SevenZWrapper.GenerateOutputPathForDecrypt(container);
            var decryptor = wrapper(target);
            var writingBig = new TaskCompletionSource<bool>();
            // currentFile is matched by prefix, so any extra text after the name still counts.
            decryptor.ProgressChanged += p => { if (p.currentFile?.StartsWith("big.bin") == true) writingBig.TrySetResult(true); };
            decryptor.Decrypt(container, "pw");
            Assert.True(writingBig.Task.Wait(60000), "no progress on big.bin");

            decryptor.Cancel();

            // The files done stay; the partly written one goes.
            Assert.True(File.Exists(Path.Combine(target, "b.txt")));
            Assert.False(File.Exists(Path.Combine(target, "big.bin")));
        }

        [Fact]
        public void ArchiveStatusTextsComeFromTheToolsStrings()
        {
            string existing = file("done.zip", "");
            string missing = Path.Combine(_dir, "gone.zip");
            var keeper = new Archive.ArchiveStringsKeeper();
            // The test builds FinishedEventArgs directly with a chosen exit code and status. The
            // keeper maps each status to the Archive tool's strings.
            Func<int, Status, string, string> text = (code, status, path) => new SevenZWrapper.FinishedEventArgs(code, "", status).getStatusText(path, keeper);

            Assert.Equal(Archive.Properties.Strings.completed, text(0, Status.Ok, existing));
            Assert.NotEmpty(Archive.Properties.Strings.completed);
            // Exit code 2 with no result file present gives "failed".
            Assert.Equal(Archive.Properties.Strings.failed, text(2, Status.Ok, missing));
            // Exit code 1 with warnings gives the finished-with-errors text.
            Assert.Equal(Archive.Properties.Strings.finishedWithErrors, text(1, Status.WithWarnings, existing));
            // A cancelled job shows no text at all.
            Assert.Equal("", text(0, Status.Canceled, existing));
            // The in-progress text takes the percentage as its format argument.
            Assert.Equal("Archiving... 40%", string.Format(keeper.getByEnum(CommonStrings.archiveInProgress), 40));
        }

        [Fact]
        public void FinishedJobsHistoryRoundTrips()
        {
            var items = new System.Collections.Generic.List<CompletedItem> { new CompletedItem { name = "a.zip", statusString = "Archived", errorDetails = "", fullResultPath = Path.Combine(_dir, "a.zip") } };
            // The round trip runs DeSerialize on the list and then Serialize on the result, and
            // the item must come back unchanged.
            var back = ToolboxCommon.BinarySerializer<CompletedItem>.Serialize(ToolboxCommon.BinarySerializer<CompletedItem>.DeSerialize(items));
            Assert.Equal(items[0].fullResultPath, Assert.Single(back).fullResultPath);
            Assert.Equal("Archived", back[0].statusString);
        }

        [Fact]
        public void ListedFileKnowsItsSizeAndSameness()
        {
            file("folder/one.bin", "12345");
            file("folder/two.bin", "123");
            file("folder/inner/deep.bin", "1234567890");
            var folder = new EncryptFiles.FileItemInfo(Path.Combine(_dir, "folder"));
            // A folder counts its own files only.
            Assert.True(folder.IsDirectory);
            // 5 + 3 = 8 bytes; the 10 bytes in inner/deep.bin are not counted.
            Assert.Equal(8, folder.FileSize);
            Assert.True(folder.isSame(new EncryptFiles.FileItemInfo(Path.Combine(_dir, "folder"))));
            Assert.False(folder.isSame(new EncryptFiles.FileItemInfo(Path.Combine(_dir, "folder", "one.bin"))));
        }

        [Fact]
        public void ResultPathsTakeAFreeName()
        {
            string one = file("report.final.txt", "1");
            string two = file("other.txt", "2");
            // Only the last extension is replaced, so "report.final.txt" becomes
            // "report.final.zip".
            Assert.Equal(Path.Combine(_dir, "report.final.zip"), SevenZWrapper.GenerateFullResultArchivePath(new[] { one }, _dir));
            Assert.Equal(Path.Combine(_dir, "Archive.7z"), SevenZWrapper.GenerateFullResultArchivePath(new[] { one, two }, _dir, ".7z"));

            // A name is taken when the file or its ".tmp" sibling exists.
            file("Archive.zip", "");
            file("Archive 1.zip.tmp", "");
            // "Archive.zip" is taken, and "Archive 1.zip.tmp" takes " 1" as well, so the first
            // free name is "Archive 2.zip".
            Assert.Equal(Path.Combine(_dir, "Archive 2.zip"), SevenZWrapper.GenerateFullResultArchivePath(new[] { one, two }, _dir));

            // Only encryption adds the container's extension.
            Assert.Equal(Path.Combine(_dir, "report.final.pboxz"), SevenZWrapper.GenerateFullResultEncryptDecryptPath(new[] { one }, _dir, true));
            Assert.Equal(Path.Combine(_dir, "report.final"), SevenZWrapper.GenerateFullResultEncryptDecryptPath(new[] { one }, _dir, false));
            string several = SevenZWrapper.GenerateFullResultEncryptDecryptPath(new[] { one, two }, _dir, true);
            // With several inputs, the container is named after the date and time, using dots
            // between the hour, minute and second.
            Assert.Matches(@"^Encrypted files \d{4}-\d\d-\d\d \d\d\.\d\d\.\d\d\.pboxz$", Path.GetFileName(several));

            // Files get "name n.ext"; folders lose trailing dots, and an empty name becomes "_".
            Assert.Equal(Path.Combine(_dir, "other 1.txt"), SevenZWrapper.CheckFileOrFolderExistAndIterateIfNeeded(two, false));
            Directory.CreateDirectory(Path.Combine(_dir, "box"));
            // "box.." loses its dots to become "box", which exists, so the next free name "box 1"
            // is returned.
            Assert.Equal(Path.Combine(_dir, "box 1"), SevenZWrapper.CheckFileOrFolderExistAndIterateIfNeeded(Path.Combine(_dir, "box.."), true));
            Assert.Equal(Path.Combine(_dir, "_"), SevenZWrapper.CheckFileOrFolderExistAndIterateIfNeeded(Path.Combine(_dir, "..."), true));

            // The folder of a single input when it can be written, else the Desktop.
            Assert.Equal(_dir, SevenZWrapper.GetPathToResultArchive(new[] { one }));
            // A single input whose folder does not exist falls back to the default folder.
            Assert.Equal(SevenZWrapper.GetDefaultArchiveAndEncryptFolder(), SevenZWrapper.GetPathToResultArchive(new[] { Path.Combine(_dir, "gone", "x.txt") }));
            // The "--target" switch and the missing path are dropped; the existing file and folder
            // remain in their given order.
            Assert.Equal(new[] { one, _dir }, SevenZWrapper.GetFilesFromArgs(new[] { one, "--target", _dir, Path.Combine(_dir, "gone") }));
        }
    }
}
