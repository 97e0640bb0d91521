/*
 * Tests HashAlgorithms against a temp file holding "123456789": hash text per checksum type,
 * description resources, cancellation and failure on a missing file. xUnit builds a new instance
 * per test, so each test gets its own file, deleted in Dispose. Instances come from
 * GetUninitializedObject, skipping constructors, so fields they would set stay empty and the
 * cancel test sets cts itself.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using VerifyChecksum;
using VerifyChecksum.Properties;
using Xunit;

namespace Toolbox.Tests
{
    public class VerifyChecksumTests : IDisposable
    {
        private readonly string _file = Path.GetTempFileName();

        public VerifyChecksumTests() => File.WriteAllText(_file, "123456789");

        public void Dispose() => File.Delete(_file);

        // The constructors read App.Prefs (a WPF Application); calculateHashAsync needs none of it.
        private static HashAlgorithms newHash() => (HashAlgorithms)FormatterServices.GetUninitializedObject(typeof(HashAlgorithms));

        /// <summary>
        /// Hashes the same bytes with the .NET algorithm and formats it as lowercase hex without
        /// dashes, the form calculateHashAsync returns.
        /// </summary>
        private static string hex(HashAlgorithm a) => BitConverter.ToString(a.ComputeHash(Encoding.ASCII.GetBytes("123456789"))).Replace("-", "").ToLower();

        [Theory]
        [InlineData(ChecksumType.MD5)]
        [InlineData(ChecksumType.SHA1)]
        [InlineData(ChecksumType.SHA256)]
        [InlineData(ChecksumType.SHA512)]
        [InlineData(ChecksumType.CRC32)]
        public async Task ComputesHexOfFileAndSetsResultBeforeCompletion(ChecksumType type)
        {
            // CryptoConfig knows the names MD5, SHA1, SHA256 and SHA512; CRC32 has none, so its
            // text is given directly.
            string expected = type == ChecksumType.CRC32 ? "cbf43926" : hex((HashAlgorithm)CryptoConfig.CreateFromName(type.ToString()));
            var hash = newHash();
            string resultInHandler = null;
            // The handler copies Result while the event fires, so Result must already be set by
            // then.
            hash.CalculationCompleted += h => resultInHandler = h.Result;
            Assert.Equal(expected, await hash.calculateHashAsync(_file, HashAlgorithms.setHashAlgorithm(type), CancellationToken.None));
            Assert.Equal(expected, resultInHandler);
        }

        [Fact]
        public void EachChecksumTypeHasItsTextUnderItsDescriptionKey()
        {
            // Each enum field's Description is a resource key; GetString gives null for a missing
            // key.
            foreach (ChecksumType type in Enum.GetValues(typeof(ChecksumType)))
                Assert.NotNull(Strings.ResourceManager.GetString(typeof(ChecksumType).GetField(type.ToString()).GetCustomAttribute<DescriptionAttribute>().Description));
        }

        [Fact]
        public async Task CancelStopsTheCalculationThatStarts()
        {
            var hash = newHash();
            typeof(HashAlgorithms).GetField("cts", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(hash, new CancellationTokenSource());
            hash.FilePath = _file;
            var canceled = new TaskCompletionSource<bool>();
            // TrySetResult keeps whichever event fires first, so true means cancellation won.
            hash.CalculationCanceled += () => canceled.TrySetResult(true);
            hash.CalculationCompleted += h => canceled.TrySetResult(false);
            hash.cancel();
            hash.start();
            Assert.True(await canceled.Task);
        }

        [Fact]
        public async Task UnreadableFileRaisesFailed()
        {
            var hash = newHash();
            HashAlgorithms failed = null;
            hash.CalculationFailed += h => failed = h;
            // A missing file returns null and raises CalculationFailed with the same instance.
            Assert.Null(await hash.calculateHashAsync(_file + ".missing", HashAlgorithms.setHashAlgorithm(ChecksumType.SHA256), CancellationToken.None));
            Assert.Same(hash, failed);
        }
    }
}
