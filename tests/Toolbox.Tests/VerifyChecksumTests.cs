using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using VerifyChecksum;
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

        private static string hex(HashAlgorithm a) => BitConverter.ToString(a.ComputeHash(Encoding.ASCII.GetBytes("123456789"))).Replace("-", "").ToLower();

        [Theory]
        [InlineData(ChecksumType.MD5)]
        [InlineData(ChecksumType.SHA1)]
        [InlineData(ChecksumType.SHA256)]
        [InlineData(ChecksumType.SHA512)]
        [InlineData(ChecksumType.CRC32)]
        public void ComputesHexOfFileAndSetsResultBeforeCompletion(ChecksumType type)
        {
            string expected = type == ChecksumType.CRC32 ? "cbf43926" : hex((HashAlgorithm)CryptoConfig.CreateFromName(type.ToString()));
            var hash = newHash();
            string resultInHandler = null;
            hash.CalculationCompleted += h => resultInHandler = h.Result;
            Assert.Equal(expected, hash.calculateHashAsync(_file, HashAlgorithms.setHashAlgorithm(type), CancellationToken.None).Result);
            Assert.Equal(expected, resultInHandler);
        }

        [Fact]
        public void CancelRaisesCanceledAndGivesNoResult()
        {
            var hash = newHash();
            bool canceled = false, completed = false;
            hash.CalculationCanceled += () => canceled = true;
            hash.CalculationCompleted += h => completed = true;
            Assert.Null(hash.calculateHashAsync(_file, HashAlgorithms.setHashAlgorithm(ChecksumType.MD5), new CancellationToken(true)).Result);
            Assert.True(canceled);
            Assert.False(completed);
        }

        [Fact]
        public void UnreadableFileRaisesFailed()
        {
            var hash = newHash();
            HashAlgorithms failed = null;
            hash.CalculationFailed += h => failed = h;
            Assert.Null(hash.calculateHashAsync(_file + ".missing", HashAlgorithms.setHashAlgorithm(ChecksumType.SHA256), CancellationToken.None).Result);
            Assert.Same(hash, failed);
        }
    }
}
